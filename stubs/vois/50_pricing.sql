-- Stand-in for the external VOIS system: its price list and its price search procedure.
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
