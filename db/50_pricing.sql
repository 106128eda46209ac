-- Price lists and price search (VELVITO.Library.PriceList), the items' VOIS codes.
-- Price value types with their role (100 partner, 200 sale, 300 purchase, 400 minimum) and tax types ("10": incl. VAT).
-- Prices are kept without VAT (net), as the price search (SearchActualNettoByRole) hands them on.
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
  Value DECIMAL(19,4) NOT NULL, Reward DECIMAL(19,4) NULL
);
CREATE TABLE Currency (IDCurrency INT PRIMARY KEY, Code VARCHAR(10) NOT NULL, Name VARCHAR(100) NULL, RoundValue DECIMAL(9,4) NULL);
INSERT INTO Currency (IDCurrency, Code, Name, RoundValue) VALUES (1, 'CZK', 'Czech koruna', 1), (2, 'EUR', 'Euro', 0.01);
INSERT INTO Dial (Code, TypeName) VALUES ('PriceRoundValueX', 'VELVITO.Library.Common.PriceRoundDial');
-- Codes of items and contacts in VOIS.
CREATE TABLE ItemVOIS (IDItem INT PRIMARY KEY, VOISIDItem VARCHAR(50) NOT NULL);
CREATE TABLE ContactVOIS (IDContact INT PRIMARY KEY, VOISIDContact VARCHAR(50) NOT NULL);

INSERT INTO PriceListValueType (IDPriceListValueType, Code, Name, IDPriceListValueRole, IDTaxTypeTable) VALUES
  (1, 'LIST', 'List price', 200, NULL), (2, 'PURCHASE', 'Purchase price', 300, NULL),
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

-- Prices of the items valid on the date in the scope contacts' price lists, with the list price (type 1) of the same price list.
CREATE PROCEDURE pPriceSearchValue_S(IN IDItemTable TEXT, IN IDContactTable TEXT, IN ValidDate DATETIME,
  IN IDPriceListItemType INT, IN IDPriceListZone INT, IN IDCurrency INT)
BEGIN
  SELECT d.IDItem AS IDArticle, d.IDUnit, d.IDPriceListValueType, vt.IDPriceListValueRole, pl.IDCurrency, pl.IDPriceList,
    pl.IDPriceListType, d.IDPriceListValueDetail, d.Value, d.Reward, pl.IDContact AS IDContactScope,
    COALESCE((SELECT l.Value FROM PriceListValueDetail l WHERE l.IDPriceList = d.IDPriceList AND l.IDItem = d.IDItem AND l.IDPriceListValueType = 1 LIMIT 1), d.Value) AS ListPrice,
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

-- The item's prices in the price lists of the branch and its owner valid on the date, the newest first; WithNew adds
-- an empty list and purchase price to the branch's newest general price list where it has none.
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
      OR (WithNew AND vt.IDPriceListValueType IN (1, 2) AND pl.IDPriceList = (
        SELECT p3.IDPriceList FROM PriceList p3 WHERE p3.IDContact = IDBranch AND p3.IDContactRole IS NULL
          AND p3.ValidFrom <= ValidDate AND (p3.ValidTill IS NULL OR p3.ValidTill >= DATE(ValidDate))
        ORDER BY p3.ValidFrom DESC, p3.IDPriceList DESC LIMIT 1)))
  ORDER BY PriorityGroup, d.IDPriceListValueDetail IS NULL, pl.ValidFrom DESC, pl.IDPriceList DESC, vt.IDPriceListValueType;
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

-- Stock and links of items (FlowItemInfo, FlowItemFreeInfo): base units in a unit, linked items, stock of stores, supplier stock.
CREATE TABLE ItemUnit (IDItem INT NOT NULL, IDUnit INT NOT NULL, Ratio DECIMAL(19,6) NOT NULL, PRIMARY KEY (IDItem, IDUnit));
CREATE TABLE ItemLink (
  IDItemLink INT AUTO_INCREMENT PRIMARY KEY,
  IDItem INT NOT NULL, IDItemLinked INT NOT NULL, IDFlowAmountLinkType INT NOT NULL
);
CREATE TABLE StoreItem (
  IDStore INT NOT NULL, IDBranch INT NOT NULL, StoreCode VARCHAR(10) NULL, IDStoreRole INT NULL,
  IDItem INT NOT NULL, Amount DECIMAL(19,4) NOT NULL DEFAULT 0, BlockAmount DECIMAL(19,4) NOT NULL DEFAULT 0,
  PRIMARY KEY (IDStore, IDItem)
);
CREATE TABLE ItemSupplier (
  IDItem INT NOT NULL, IDSupplier INT NOT NULL, Amount DECIMAL(19,4) NULL, Descr VARCHAR(200) NULL,
  PRIMARY KEY (IDItem, IDSupplier)
);

DELIMITER //

CREATE PROCEDURE pItemUnitRatio_S(IN IDItem INT, IN IDUnitFrom INT, IN IDUnitTo INT, OUT Ratio DECIMAL(19,6))
BEGIN
  SET Ratio = COALESCE((SELECT u.Ratio FROM ItemUnit u WHERE u.IDItem = IDItem AND u.IDUnit = IDUnitFrom), 1)
    / COALESCE((SELECT u.Ratio FROM ItemUnit u WHERE u.IDItem = IDItem AND u.IDUnit = IDUnitTo), 1);
END //

-- Items (by ids, or by catalogs, code prefix, supplier and item types) with their linked items below them: stock of the
-- branch (of all branches with IsFreeAll; of one store with IDStore), of the stores DE, JI and PH, supplier stock and the
-- branch's list price (without VAT) in the item's unit. IsInStock keeps the items with free stock.
CREATE PROCEDURE pFlowItemInfo_BELSADEX_S(IN IDLanguage INT, IN IsInStock TINYINT, IN IsFreeAll TINYINT, IN SupplierStore TINYINT,
  IN SadaAllow TINYINT, IN IDUnitRole INT, IN IDBranch INT, IN IDStore INT, IN IDTaxRule INT, IN VATDate DATETIME,
  IN IDItemTable TEXT, IN IDCatalogTable TEXT, IN Code VARCHAR(100), IN IDSupplier INT, IN IDItemTypeTable TEXT)
BEGIN
  DECLARE vOwner INT DEFAULT (SELECT c.IDOwner FROM Contact c WHERE c.IDContact = IDBranch);
  WITH s AS (
    SELECT si.IDItem, SUM(si.Amount) AS StoreAmount, SUM(si.BlockAmount) AS BlockAmount FROM StoreItem si
    WHERE (IsFreeAll OR si.IDBranch = IDBranch) AND (IDStore IS NULL OR si.IDStore = IDStore) GROUP BY si.IDItem),
  r AS (
    SELECT i.IDItem AS ID, NULL AS IDParent, i.IDItem, NULL AS IDFlowAmountLinkType FROM Item i LEFT JOIN s ON s.IDItem = i.IDItem
    WHERE (IF(IDItemTable IS NOT NULL, i.IDItem IN (SELECT t.ID FROM JSON_TABLE(IDItemTable, '$[*]' COLUMNS (ID INT PATH '$')) t),
        i.IDCatalog IN (SELECT t.ID FROM JSON_TABLE(IDCatalogTable, '$[*]' COLUMNS (ID INT PATH '$')) t)
        AND (Code IS NULL OR Code = '' OR i.Code LIKE CONCAT(Code, '%'))
        AND (IDItemTypeTable IS NULL OR i.IDObjectType IN (SELECT t.ID FROM JSON_TABLE(IDItemTypeTable, '$[*]' COLUMNS (ID INT PATH '$')) t))
        AND (IDSupplier IS NULL OR EXISTS (SELECT 1 FROM ItemSupplier x WHERE x.IDItem = i.IDItem AND x.IDSupplier = IDSupplier))))
      AND (NOT IsInStock OR s.StoreAmount - s.BlockAmount > 0)),
  n AS (
    SELECT ID, IDParent, IDItem, IDFlowAmountLinkType FROM r
    UNION ALL
    SELECT -l.IDItemLink, r.IDItem, l.IDItemLinked, l.IDFlowAmountLinkType FROM r JOIN ItemLink l ON l.IDItem = r.IDItem)
  SELECT n.ID, n.IDParent, n.IDItem, n.IDFlowAmountLinkType, i.IDCatalog, i.Code, i.Name, i.Code AS ItemCode, i.Name AS ItemName,
    i.IDUnit, i.IndivisibleAmount, i.IDObjectType AS ItemIDObjectType, s.StoreAmount, s.BlockAmount, s.StoreAmount - s.BlockAmount AS FreeAmount,
    (SELECT SUM(x.Amount) FROM StoreItem x WHERE x.IDItem = n.IDItem AND x.StoreCode = 'DE') AS AmountDE,
    (SELECT SUM(x.Amount) FROM StoreItem x WHERE x.IDItem = n.IDItem AND x.StoreCode = 'JI') AS AmountJI,
    (SELECT SUM(x.Amount) FROM StoreItem x WHERE x.IDItem = n.IDItem AND x.StoreCode = 'PH') AS AmountPH,
    tx.TaxRate AS TaxVATRate, d.Value * COALESCE(ut.Ratio, 1) / COALESCE(uf.Ratio, 1) AS PriceUnitExclVAT,
    ROUND(d.Value * COALESCE(ut.Ratio, 1) / COALESCE(uf.Ratio, 1) * (1 + COALESCE(tx.TaxRate, 0)), 2) AS PriceUnitInclVAT,
    pl.IDCurrency, pl.IDPriceList, pl.IDPriceListType, d.IDPriceListValueDetail, d.Reward, h.Name AS ItemProducer,
    sup.IDSupplier, sc.Name AS SupplierName, sup.Amount AS SupplierStoreAmount, sup.Descr AS SupplierStoreDescr
  FROM n
  JOIN Item i ON i.IDItem = n.IDItem
  LEFT JOIN s ON s.IDItem = n.IDItem
  LEFT JOIN ItemTax tx ON tx.IDItem = n.IDItem AND tx.IDTaxCategory = 1
  LEFT JOIN PriceListValueDetail d ON d.IDPriceListValueDetail = (
    SELECT d2.IDPriceListValueDetail FROM PriceListValueDetail d2 JOIN PriceList p2 ON p2.IDPriceList = d2.IDPriceList
    WHERE d2.IDItem = n.IDItem AND d2.IDPriceListValueType = 1 AND p2.IDContact IN (IDBranch, vOwner) AND p2.IDContactRole IS NULL
      AND p2.ValidFrom <= NOW() AND (p2.ValidTill IS NULL OR p2.ValidTill >= CURDATE())
    ORDER BY p2.IDContact = IDBranch DESC, p2.ValidFrom DESC, d2.IDPriceListValueDetail DESC LIMIT 1)
  LEFT JOIN PriceList pl ON pl.IDPriceList = d.IDPriceList
  LEFT JOIN ItemUnit ut ON ut.IDItem = n.IDItem AND ut.IDUnit = COALESCE(i.IDUnit, d.IDUnit)
  LEFT JOIN ItemUnit uf ON uf.IDItem = n.IDItem AND uf.IDUnit = COALESCE(d.IDUnit, i.IDUnit)
  LEFT JOIN ItemHierarchy ih ON ih.IDItem = n.IDItem AND ih.HierarchyRoleCode = 'PRODUCER'
  LEFT JOIN Hierarchy h ON h.IDHierarchy = ih.IDHierarchy
  LEFT JOIN ItemSupplier sup ON (SupplierStore OR IDSupplier IS NOT NULL) AND sup.IDItem = n.IDItem AND sup.IDSupplier = (
    SELECT x.IDSupplier FROM ItemSupplier x WHERE x.IDItem = n.IDItem AND (IDSupplier IS NULL OR x.IDSupplier = IDSupplier) ORDER BY x.Amount DESC LIMIT 1)
  LEFT JOIN Contact sc ON sc.IDContact = sup.IDSupplier
  ORDER BY n.IDParent IS NOT NULL, i.Code, n.ID;
END //

DELIMITER ;

DELIMITER //

-- Items of the given types with free stock in the branch's stores of the store role, under their group items (type 2100),
-- with the list price in the item's unit.
CREATE PROCEDURE pFlowItemFreeInfo_S(IN IDStoreRole INT, IN IDItemTypeTable TEXT, IN IDTaxRule INT, IN VATDate DATETIME,
  IN IDOwner INT, IN IDBranch INT, IN IDLanguage INT)
BEGIN
  WITH f AS (
    SELECT si.IDItem, MIN(si.IDStore) AS IDStore, SUM(si.Amount - si.BlockAmount) AS AmountFree
    FROM StoreItem si JOIN Item i ON i.IDItem = si.IDItem
    WHERE si.IDBranch = IDBranch AND (IDStoreRole IS NULL OR si.IDStoreRole = IDStoreRole)
      AND (IDItemTypeTable IS NULL OR i.IDObjectType IN (SELECT t.ID FROM JSON_TABLE(IDItemTypeTable, '$[*]' COLUMNS (ID INT PATH '$')) t))
    GROUP BY si.IDItem HAVING SUM(si.Amount - si.BlockAmount) > 0),
  n AS (
    SELECT f.IDItem, f.IDStore, f.AmountFree FROM f
    UNION
    SELECT g.IDItem, NULL, NULL FROM Item g WHERE g.IDObjectType = 2100 AND g.IDItem IN (SELECT i.IDItemParent FROM f JOIN Item i ON i.IDItem = f.IDItem))
  SELECT i.IDItem AS ID, i.IDItemParent AS IDParent, i.Code, i.Name, i.IDItem, i.IDCatalog, n.IDStore, i.Code AS ItemCode, i.Name AS ItemName,
    i.IDUnit, i.IDObjectType AS ItemIDObjectType, COALESCE(i.IndivisibleAmount, -1) AS IndivisibleAmount, 0 AS Amount, n.AmountFree,
    COALESCE(i.OptimalAmount, -1) AS OptimalAmount, d.Value * COALESCE(ut.Ratio, 1) / COALESCE(uf.Ratio, 1) AS PriceUnit, pl.IDCurrency, i.ImageFileName
  FROM n JOIN Item i ON i.IDItem = n.IDItem
  LEFT JOIN PriceListValueDetail d ON d.IDPriceListValueDetail = (
    SELECT d2.IDPriceListValueDetail FROM PriceListValueDetail d2 JOIN PriceList p2 ON p2.IDPriceList = d2.IDPriceList
    WHERE d2.IDItem = n.IDItem AND d2.IDPriceListValueType = 1 AND p2.IDContact IN (IDBranch, IDOwner) AND p2.IDContactRole IS NULL
      AND p2.ValidFrom <= NOW() AND (p2.ValidTill IS NULL OR p2.ValidTill >= CURDATE())
    ORDER BY p2.IDContact = IDBranch DESC, p2.ValidFrom DESC, d2.IDPriceListValueDetail DESC LIMIT 1)
  LEFT JOIN PriceList pl ON pl.IDPriceList = d.IDPriceList
  LEFT JOIN ItemUnit ut ON ut.IDItem = i.IDItem AND ut.IDUnit = COALESCE(i.IDUnit, d.IDUnit)
  LEFT JOIN ItemUnit uf ON uf.IDItem = i.IDItem AND uf.IDUnit = COALESCE(d.IDUnit, i.IDUnit)
  ORDER BY i.IDObjectType <> 2100, i.Code;
END //

DELIMITER ;

-- Identifying codes of contacts (a branch's code in VOIS).
CREATE TABLE ContactIdent (IDContact INT PRIMARY KEY, Ident VARCHAR(50) NOT NULL);
INSERT INTO Dial (Code, TypeName) VALUES ('PriceListValueTypesX', 'VELVITO.Library.PriceList.PriceListValueTypeCollection');

DELIMITER //

CREATE PROCEDURE pContactIdent_S(IN IDContact INT, OUT Ident VARCHAR(50))
BEGIN
  SET Ident = (SELECT ci.Ident FROM ContactIdent ci WHERE ci.IDContact = IDContact);
END //

CREATE PROCEDURE pPriceListValueTypesX_S()
BEGIN
  SELECT vt.IDPriceListValueType AS ID, vt.Code, vt.Name, vt.IDPriceListValueType, vt.IDTaxTypeTable FROM PriceListValueType vt;
END //

-- External ids of a type code whose external id (SelectMode B2BPartnerID) or object id (otherwise) is the value, or starts with it.
CREATE PROCEDURE pObjectB2BPartnerID_S(IN Code VARCHAR(50), IN Value VARCHAR(100), IN SelectMode VARCHAR(20), IN ExactFilterRule TINYINT)
BEGIN
  SELECT b.IDObject, t.Code AS B2BPartnerTypeCode, b.Value
  FROM NDObjectB2BPartnerID b JOIN B2BPartnerIDType t ON t.IDB2BPartnerIDType = b.IDB2BPartnerIDType
  WHERE t.Code = Code AND b.IDState >= 0
    AND IF(SelectMode = 'B2BPartnerID', b.Value LIKE IF(ExactFilterRule, Value, CONCAT(Value, '%')), b.IDObject LIKE IF(ExactFilterRule, Value, CONCAT(Value, '%')))
  ORDER BY b.IDObject;
END //

-- The services of a sortiment (CATEGORY hierarchy) under their mileage descriptions (type 2100), with the list price of the
-- branch of the code (without VAT) and with VAT, in the item's unit.
CREATE PROCEDURE pFlowItemServiceInfo_S(IN IDItemSortiment INT, IN IDOrderingType INT, IN IDOwner INT, IN BranchCode VARCHAR(50),
  IN IDContact INT, IN IDTaxRule INT, IN VATDate DATETIME)
BEGIN
  DECLARE vBranch INT DEFAULT (SELECT ci.IDContact FROM ContactIdent ci WHERE ci.Ident = BranchCode);
  WITH s AS (
    SELECT ih.IDItem FROM ItemHierarchy ih WHERE ih.HierarchyRoleCode = 'CATEGORY' AND ih.IDHierarchy = IDItemSortiment),
  n AS (
    SELECT s.IDItem FROM s
    UNION
    SELECT i.IDItemParent FROM s JOIN Item i ON i.IDItem = s.IDItem JOIN Item g ON g.IDItem = i.IDItemParent WHERE g.IDObjectType = 2100)
  SELECT i.IDItem AS ID, i.IDItemParent AS IDParent, i.Code, i.Name, i.IDItem, i.IDCatalog, i.Code AS ItemCode, i.Name AS ItemName, i.IDUnit,
    i.IDObjectType AS ItemIDObjectType, i.IndivisibleAmount, 0 AS Amount, tx.TaxRate AS TaxVATRate, i.OptimalAmount,
    d.Value * COALESCE(ut.Ratio, 1) / COALESCE(uf.Ratio, 1) AS PriceUnit,
    ROUND(d.Value * COALESCE(ut.Ratio, 1) / COALESCE(uf.Ratio, 1) * (1 + COALESCE(tx.TaxRate, 0)), 2) AS PriceUnitInclVAT, pl.IDCurrency, i.ImageFileName
  FROM n JOIN Item i ON i.IDItem = n.IDItem
  LEFT JOIN ItemTax tx ON tx.IDItem = i.IDItem AND tx.IDTaxCategory = 1
  LEFT JOIN PriceListValueDetail d ON d.IDPriceListValueDetail = (
    SELECT d2.IDPriceListValueDetail FROM PriceListValueDetail d2 JOIN PriceList p2 ON p2.IDPriceList = d2.IDPriceList
    WHERE d2.IDItem = i.IDItem AND d2.IDPriceListValueType = 1 AND p2.IDContact IN (vBranch, IDOwner) AND p2.IDContactRole IS NULL
      AND p2.ValidFrom <= NOW() AND (p2.ValidTill IS NULL OR p2.ValidTill >= CURDATE())
    ORDER BY p2.IDContact = vBranch DESC, p2.ValidFrom DESC, d2.IDPriceListValueDetail DESC LIMIT 1)
  LEFT JOIN PriceList pl ON pl.IDPriceList = d.IDPriceList
  LEFT JOIN ItemUnit ut ON ut.IDItem = i.IDItem AND ut.IDUnit = COALESCE(i.IDUnit, d.IDUnit)
  LEFT JOIN ItemUnit uf ON uf.IDItem = i.IDItem AND uf.IDUnit = COALESCE(d.IDUnit, i.IDUnit)
  ORDER BY i.IDObjectType <> 2100, i.Code;
END //

DELIMITER ;

-- Service items (ServiceItemLite): catalogs of owners, owners' currency, item texts, object attributes, service records, B2B queue.
CREATE TABLE Catalog (IDCatalog INT AUTO_INCREMENT PRIMARY KEY, IDOwner INT NOT NULL, Code VARCHAR(50) NULL, Name VARCHAR(200) NULL);
CREATE TABLE ContactOwnerInfo (IDOwner INT PRIMARY KEY, IDCurrency INT NULL);
CREATE TABLE ItemText (
  IDItem INT NOT NULL, IDLanguage INT NOT NULL DEFAULT 0, IDTextType INT NOT NULL, Text TEXT NULL,
  PRIMARY KEY (IDItem, IDLanguage, IDTextType)
);
CREATE TABLE ItemTextType (IDTextType INT PRIMARY KEY, Name VARCHAR(100) NOT NULL);
INSERT INTO ItemTextType (IDTextType, Name) VALUES (1, 'Perex');
CREATE TABLE ObjAttrType (IDObjAttrType INT PRIMARY KEY, IDParent INT NULL, IDObjectType INT NULL, Code VARCHAR(50) NULL, Name VARCHAR(200) NULL);
CREATE TABLE ObjectAttribute (IDObject INT NOT NULL, IDObjAttrType INT NOT NULL, PRIMARY KEY (IDObject, IDObjAttrType));
CREATE TABLE ItemService (IDItem INT PRIMARY KEY);
CREATE TABLE ItemB2BQueue (IDItemB2BQueue INT AUTO_INCREMENT PRIMARY KEY, IDItem INT NOT NULL, CreateTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP);
INSERT INTO ObjAttrType (IDObjAttrType, Code, Name) VALUES (1, 'ONLINE', 'Available online');
INSERT INTO Dial (Code, TypeName) VALUES ('CatalogDialX', 'VELVITO.Library.Item.CatalogDial'), ('ContactOwnerInfoDialX', 'VELVITO.Library.Contact.ContactOwnerInfoDial');

DELIMITER //

CREATE PROCEDURE pCatalogDialX_S()
BEGIN
  SELECT c.IDCatalog AS ID, c.Code, c.Name, c.IDOwner FROM Catalog c ORDER BY c.IDCatalog;
END //

CREATE PROCEDURE pContactOwnerInfoDialX_S()
BEGIN
  SELECT c.IDContact AS ID, c.Name AS Code, c.Name, o.IDCurrency
  FROM Contact c LEFT JOIN ContactOwnerInfo o ON o.IDOwner = c.IDContact WHERE c.IDObjectType = 1001;
END //

-- The services (2010, 2011) and mileage descriptions (2100) of the owner's catalogs, with perex, VAT rate and online flag.
CREATE PROCEDURE pServiceItemLite_S(IN IDOwner INT, IN IDBranch INT, IN IDLanguage INT)
BEGIN
  SELECT i.IDItem AS ID, i.IDItemParent AS IDParent, i.Code, i.Name, i.IDItem, i.IDCatalog, i.IDObjectType, o.IDState, NULL AS IDArchetype,
    i.IDUnit, o.Version, IDLanguage AS IDLanguage, NULL AS IDWarrantyType, tt.Text AS Perex, tx.TaxRate AS VATRate,
    EXISTS (SELECT 1 FROM ObjectAttribute a WHERE a.IDObject = i.IDItem AND a.IDObjAttrType = 1) AS Online
  FROM Item i JOIN Object o ON o.IDObject = i.IDItem JOIN Catalog c ON c.IDCatalog = i.IDCatalog
  LEFT JOIN ItemText tt ON tt.IDItem = i.IDItem AND tt.IDLanguage = COALESCE(IDLanguage, 0) AND tt.IDTextType = 1
  LEFT JOIN ItemTax tx ON tx.IDItem = i.IDItem AND tx.IDTaxCategory = 1
  WHERE c.IDOwner = IDOwner AND i.IDObjectType IN (2010, 2011, 2100) AND o.IDState >= 0
  ORDER BY i.IDObjectType <> 2100, i.Code;
END //

-- Writes an item's code, name and catalog; Version is the new version.
CREATE PROCEDURE pItem_IU(IN IDItem INT, IN IDCatalog INT, IN IDObjectType INT, IN Code VARCHAR(50), IN Name VARCHAR(255),
  IN IDUser INT, IN ModifyTime DATETIME, INOUT Version INT)
BEGIN
  UPDATE Item i SET i.Code = Code, i.Name = Name, i.IDCatalog = IDCatalog, i.IDObjectType = IDObjectType WHERE i.IDItem = IDItem;
  UPDATE Object o SET o.Version = o.Version + 1, o.IDUserUpdate = IDUser, o.UpdateTime = ModifyTime WHERE o.IDObject = IDItem;
  SET Version = (SELECT o.Version FROM Object o WHERE o.IDObject = IDItem);
END //

CREATE PROCEDURE pItemB2BQueue_I(IN IDItem INT)
BEGIN
  INSERT INTO ItemB2BQueue (IDItem) VALUES (IDItem);
END //

-- The item's text of each text type, empty where it has none.
CREATE PROCEDURE pItemText_S(IN IDItem INT, IN IDLanguage INT)
BEGIN
  SELECT tt.IDTextType, t.Text
  FROM ItemTextType tt LEFT JOIN ItemText t ON t.IDItem = IDItem AND t.IDLanguage = COALESCE(IDLanguage, 0) AND t.IDTextType = tt.IDTextType
  ORDER BY tt.IDTextType;
END //

CREATE PROCEDURE pItemText_IU(IN IDItem INT, IN IDLanguage INT, IN IDTextType INT, IN Text TEXT)
BEGIN
  INSERT INTO ItemText (IDItem, IDLanguage, IDTextType, Text) VALUES (IDItem, COALESCE(IDLanguage, 0), IDTextType, Text)
    ON DUPLICATE KEY UPDATE Text = VALUES(Text);
END //

-- The attribute types of the object type with the object's ones selected.
CREATE PROCEDURE pObjectAttributeTree_S(IN IDObject INT, IN IDObjectType INT)
BEGIN
  SELECT t.IDObjAttrType AS ID, t.IDParent, t.Code, t.Name, a.IDObject IS NOT NULL AS Selected
  FROM ObjAttrType t LEFT JOIN ObjectAttribute a ON a.IDObjAttrType = t.IDObjAttrType AND a.IDObject = IDObject
  WHERE t.IDObjectType IS NULL OR t.IDObjectType = IDObjectType ORDER BY t.IDObjAttrType;
END //

CREATE PROCEDURE pObjectAttribute_IU(IN IDObject INT, IN IDObjAttrType INT, IN Selected TINYINT)
BEGIN
  IF Selected THEN
    INSERT IGNORE INTO ObjectAttribute (IDObject, IDObjAttrType) VALUES (IDObject, IDObjAttrType);
  ELSE
    DELETE FROM ObjectAttribute WHERE ObjectAttribute.IDObject = IDObject AND ObjectAttribute.IDObjAttrType = IDObjAttrType;
  END IF;
END //

CREATE PROCEDURE pItemProp_S(IN IDItem INT)
BEGIN
  SELECT p.IDProp, p.Code AS PropCode, v.IDPropValue
  FROM ItemPropValue iv JOIN PropValue v ON v.IDPropValue = iv.IDPropValue JOIN Prop p ON p.IDProp = v.IDProp
  WHERE iv.IDItem = IDItem ORDER BY p.Code;
END //

-- Sets the item's value of a property (the value replaces the one it had).
CREATE PROCEDURE pItemPropValue_IU(IN IDItem INT, IN IDProp INT, IN IDPropValue INT)
BEGIN
  DELETE iv FROM ItemPropValue iv JOIN PropValue v ON v.IDPropValue = iv.IDPropValue WHERE iv.IDItem = IDItem AND v.IDProp = IDProp;
  INSERT INTO ItemPropValue (IDItem, IDPropValue) VALUES (IDItem, IDPropValue);
END //

CREATE PROCEDURE pItemService_S(IN IDItem INT)
BEGIN
  SELECT s.IDItem FROM ItemService s WHERE s.IDItem = IDItem;
END //

CREATE PROCEDURE pItemService_I(IN IDItem INT)
BEGIN
  INSERT IGNORE INTO ItemService (IDItem) VALUES (IDItem);
END //

DELIMITER ;
