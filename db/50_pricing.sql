-- Price lists and price search (VELVITO.Library.PriceList), the items' VOIS codes.
-- Price value types with their role (100 partner, 200 sale, 300 purchase, 400 minimum) and tax types ("10": incl. VAT).
CREATE TABLE PriceListValueType (
  IDPriceListValueType INT PRIMARY KEY,
  Code VARCHAR(50) NULL, Name VARCHAR(200) NULL,
  IDPriceListValueRole INT NOT NULL,
  IDTaxTypeTable VARCHAR(100) NULL
);
-- A price list of a scope contact (owner or branch); with a contact role it holds only for that contact (partner, supplier).
CREATE TABLE PriceList (
  IDPriceList INT AUTO_INCREMENT PRIMARY KEY,
  IDPriceListType INT NOT NULL DEFAULT 1,
  IDContact INT NOT NULL,
  IDPriceListItemType INT NOT NULL DEFAULT 10,
  IDPriceListZone INT NOT NULL DEFAULT 10,
  IDCurrency INT NOT NULL DEFAULT 1,
  IDPriceListContactRole INT NULL, IDContactRole INT NULL,
  ValidFrom DATE NOT NULL, ValidTill DATE NULL
);
CREATE TABLE PriceListValueDetail (
  IDPriceListValueDetail INT AUTO_INCREMENT PRIMARY KEY,
  IDPriceList INT NOT NULL, IDItem INT NOT NULL, IDUnit INT NULL,
  IDPriceListValueType INT NOT NULL,
  Value DECIMAL(19,4) NOT NULL, ListPrice DECIMAL(19,4) NULL, Reward DECIMAL(19,4) NULL
);
CREATE TABLE Currency (IDCurrency INT PRIMARY KEY, Code VARCHAR(10) NOT NULL, Name VARCHAR(100) NULL, RoundValue DECIMAL(9,4) NULL);
INSERT INTO Currency (IDCurrency, Code, Name, RoundValue) VALUES (1, 'CZK', 'Czech koruna', 1), (2, 'EUR', 'Euro', 0.01);
INSERT INTO Dial (Code, TypeName) VALUES ('PriceRoundValueX', 'VELVITO.Library.Common.PriceRoundDial');
-- Codes of items and contacts in VOIS.
CREATE TABLE ItemVOIS (IDItem INT PRIMARY KEY, VOISIDItem VARCHAR(50) NOT NULL);
CREATE TABLE ContactVOIS (IDContact INT PRIMARY KEY, VOISIDContact VARCHAR(50) NOT NULL);

INSERT INTO PriceListValueType (IDPriceListValueType, Code, Name, IDPriceListValueRole, IDTaxTypeTable) VALUES
  (1, 'LIST', 'List price', 200, '10'), (2, 'PURCHASE', 'Purchase price', 300, NULL),
  (3, 'PARTNER', 'Partner price', 100, NULL), (4, 'MIN', 'Minimum price', 400, NULL), (6960, 'SERVICENC', 'Service net cost', 500, NULL);

DELIMITER //

CREATE PROCEDURE pCurrencyX_S()
BEGIN
  SELECT c.IDCurrency AS ID, c.Code, c.Name FROM Currency c ORDER BY c.IDCurrency;
END //

CREATE PROCEDURE pPriceSearchIDItemIDUnitVOIS_S(IN IDItemTable TEXT, IN IDContact INT, OUT VOISIDContact VARCHAR(50))
BEGIN
  SET VOISIDContact = (SELECT v.VOISIDContact FROM ContactVOIS v WHERE v.IDContact = IDContact);
  SELECT i.IDItem, i.IDUnit, v.VOISIDItem
  FROM JSON_TABLE(IDItemTable, '$[*]' COLUMNS (ID INT PATH '$')) t
  JOIN Item i ON i.IDItem = t.ID JOIN ItemVOIS v ON v.IDItem = i.IDItem;
END //

-- The scope of each contact: the contact itself (weight 1) and its owner (weight 2).
CREATE PROCEDURE pPriceSearchScope_S(IN IDContactTable TEXT)
BEGIN
  SELECT t.ID AS IDContactFor, c.IDContact, 1 AS ContactWeight
  FROM JSON_TABLE(IDContactTable, '$[*]' COLUMNS (ID INT PATH '$')) t JOIN Contact c ON c.IDContact = t.ID
  UNION ALL
  SELECT t.ID, c.IDOwner, 2
  FROM JSON_TABLE(IDContactTable, '$[*]' COLUMNS (ID INT PATH '$')) t JOIN Contact c ON c.IDContact = t.ID
  WHERE c.IDOwner <> c.IDContact;
END //

-- Prices of the items valid on the date in the scope contacts' price lists.
CREATE PROCEDURE pPriceSearchValue_S(IN IDItemTable TEXT, IN IDContactTable TEXT, IN ValidDate DATETIME,
  IN IDPriceListItemType INT, IN IDPriceListZone INT, IN IDCurrency INT)
BEGIN
  SELECT d.IDItem AS IDArticle, d.IDUnit, d.IDPriceListValueType, vt.IDPriceListValueRole, pl.IDCurrency, pl.IDPriceList,
    pl.IDPriceListType, d.IDPriceListValueDetail, d.Value, d.ListPrice, d.Reward, pl.IDContact AS IDContactScope,
    pl.IDPriceListContactRole, pl.IDContactRole
  FROM PriceListValueDetail d
  JOIN PriceList pl ON pl.IDPriceList = d.IDPriceList
  JOIN PriceListValueType vt ON vt.IDPriceListValueType = d.IDPriceListValueType
  WHERE d.IDItem IN (SELECT t.ID FROM JSON_TABLE(IDItemTable, '$[*]' COLUMNS (ID INT PATH '$')) t)
    AND pl.IDContact IN (SELECT t.ID FROM JSON_TABLE(IDContactTable, '$[*]' COLUMNS (ID INT PATH '$')) t)
    AND pl.ValidFrom <= ValidDate AND (pl.ValidTill IS NULL OR pl.ValidTill >= DATE(ValidDate))
    AND (IDPriceListItemType IS NULL OR pl.IDPriceListItemType = IDPriceListItemType)
    AND (IDPriceListZone IS NULL OR pl.IDPriceListZone = IDPriceListZone)
    AND (IDCurrency IS NULL OR pl.IDCurrency = IDCurrency)
  ORDER BY pl.ValidFrom DESC, d.IDPriceListValueDetail DESC;
END //

CREATE PROCEDURE pPriceRoundValueX_S()
BEGIN
  SELECT c.IDCurrency AS ID, c.Code, c.Name, c.RoundValue FROM Currency c ORDER BY c.IDCurrency;
END //

-- The item's prices in the price lists of the branch and its owner valid on the date; WithNew adds an empty
-- list and purchase price to each general price list of the branch that has none.
CREATE PROCEDURE pPriceListItemDetail_S(IN IDBranch INT, IN IDItem INT, IN ValidDate DATETIME, IN WithNew TINYINT)
BEGIN
  SELECT d.IDPriceListValueDetail, pl.IDPriceList, vt.IDPriceListValueType, d.Value, pl.IDCurrency,
    pl.IDContactRole AS IDPositionPartner, pl.IDContact = IDBranch AS Editable, IF(pl.IDContact = IDBranch, 1, 2) AS PriorityGroup,
    cu.Code AS ValueDescr, FIND_IN_SET('10', vt.IDTaxTypeTable) > 0 AS InclVAT, t.TaxRate AS VATRate
  FROM PriceList pl
  JOIN Contact b ON b.IDContact = IDBranch
  CROSS JOIN PriceListValueType vt
  LEFT JOIN PriceListValueDetail d ON d.IDPriceList = pl.IDPriceList AND d.IDItem = IDItem AND d.IDPriceListValueType = vt.IDPriceListValueType
  LEFT JOIN Currency cu ON cu.IDCurrency = pl.IDCurrency
  LEFT JOIN ItemTax t ON t.IDItem = IDItem AND t.IDTaxCategory = 1
  WHERE pl.IDContact IN (IDBranch, b.IDOwner) AND pl.ValidFrom <= ValidDate AND (pl.ValidTill IS NULL OR pl.ValidTill >= DATE(ValidDate))
    AND (d.IDPriceListValueDetail IS NOT NULL
      OR (WithNew AND pl.IDContact = IDBranch AND pl.IDContactRole IS NULL AND vt.IDPriceListValueType IN (1, 2)))
  ORDER BY PriorityGroup, pl.IDPriceList, vt.IDPriceListValueType;
END //

CREATE PROCEDURE pPriceListValueDetail_IU(INOUT IDPriceListValueDetail INT, IN IDPriceList INT, IN IDItem INT, IN IDPriceListValueType INT, IN Value DECIMAL(19,4))
BEGIN
  IF IDPriceListValueDetail IS NULL THEN
    INSERT INTO PriceListValueDetail (IDPriceList, IDItem, IDUnit, IDPriceListValueType, Value)
      SELECT IDPriceList, IDItem, i.IDUnit, IDPriceListValueType, Value FROM Item i WHERE i.IDItem = IDItem;
    SET IDPriceListValueDetail = LAST_INSERT_ID();
  ELSE
    UPDATE PriceListValueDetail d SET d.Value = Value WHERE d.IDPriceListValueDetail = IDPriceListValueDetail;
  END IF;
END //

DELIMITER ;
