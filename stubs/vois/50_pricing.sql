-- Stand-in for the external VOIS system: its price list and price search, and its service items for an order.
CREATE TABLE VECTPriceList (
  IDFlow INT AUTO_INCREMENT PRIMARY KEY,
  IDItem INT NOT NULL, IDContactPartner INT NULL, CurrencyCode VARCHAR(10) NOT NULL, Type INT NOT NULL,
  StockCode VARCHAR(50) NULL, IDOrderingType INT NULL,
  PricePartner DECIMAL(19,4) NULL, ListPrice DECIMAL(19,4) NULL
);

DELIMITER //

-- Prices of the items for the partner, currency, type and stock (rows without a partner, stock or ordering type hold for all).
CREATE PROCEDURE pVECTPriceList_S(IN Items TEXT, IN IDContactPartner INT, IN CurrencyCode VARCHAR(10), IN Type INT,
  IN StockCode VARCHAR(50), IN IDOrderingType INT)
BEGIN
  SELECT p.IDItem, p.PricePartner, p.ListPrice, p.IDFlow
  FROM VECTPriceList p
  WHERE p.IDItem IN (SELECT t.ID FROM JSON_TABLE(Items, '$[*]' COLUMNS (ID INT PATH '$')) t)
    AND p.CurrencyCode = CurrencyCode AND p.Type = Type
    AND (p.IDContactPartner IS NULL OR p.IDContactPartner = IDContactPartner)
    AND (p.StockCode IS NULL OR p.StockCode = StockCode)
    AND (p.IDOrderingType IS NULL OR p.IDOrderingType = IDOrderingType);
END //

DELIMITER ;

-- The services VOIS offers in a sortiment at a branch (by its code), general or of one VOIS partner, under their groups.
CREATE TABLE VECTServiceItem (
  ID INT AUTO_INCREMENT PRIMARY KEY, IDParent INT NULL,
  IDItemSortiment INT NOT NULL, BranchCode VARCHAR(50) NULL, IDContact INT NULL,
  IDItem INT NOT NULL, IDCatalog INT NULL, ItemCode VARCHAR(50) NOT NULL, ItemName VARCHAR(255) NOT NULL, IDUnit INT NULL,
  ItemIDObjectType INT NOT NULL, IndivisibleAmount DECIMAL(19,4) NULL, TaxVATRate DECIMAL(9,4) NULL,
  PriceUnit DECIMAL(19,4) NULL, PriceUnitInclVAT DECIMAL(19,4) NULL, IDCurrency INT NULL
);

DELIMITER //

CREATE PROCEDURE pVECTFlowItemServiceInfo_S(IN IDItemSortiment INT, IN IDOrderingType INT, IN IDOwner INT, IN BranchCode VARCHAR(50), IN IDContact INT)
BEGIN
  SELECT s.ID, s.IDParent, s.ItemCode AS Code, s.ItemName AS Name, s.IDItem, s.IDCatalog, s.ItemCode, s.ItemName, s.IDUnit, s.ItemIDObjectType,
    s.IndivisibleAmount, 0 AS Amount, s.TaxVATRate, s.PriceUnit, s.PriceUnitInclVAT, s.IDCurrency
  FROM VECTServiceItem s
  WHERE s.IDItemSortiment = IDItemSortiment AND (s.BranchCode IS NULL OR s.BranchCode = BranchCode)
    AND (s.IDContact IS NULL OR s.IDContact = IDContact)
  ORDER BY s.ID;
END //

DELIMITER ;
