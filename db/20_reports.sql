-- Sales reports and dashboard (src/Sale): they sum and list the workshop orders (Doc 10003) and their lines.
CREATE TABLE PayType (
  IDPayType INT PRIMARY KEY,
  Name VARCHAR(100) NOT NULL
);
INSERT INTO PayType (IDPayType, Name) VALUES (1, 'Bank transfer'), (2, 'Cash'), (3, 'Card');
-- Object types (the plain dial "ObjectTypeX").
CREATE TABLE ObjectType (
  IDObjectType INT PRIMARY KEY,
  Code VARCHAR(50) NOT NULL,
  Name VARCHAR(200) NOT NULL
);
INSERT INTO ObjectType (IDObjectType, Code, Name) VALUES
  (1001, 'OWNER', 'Owner'), (1002, 'BRANCH', 'Branch'), (1003, 'PERSON', 'Person'), (1200, 'VEHICLE', 'Vehicle'),
  (2001, 'ARTICLE', 'Article'), (10003, 'ORDEROUT', 'Workshop order');
-- Web shops (Doc.IDWebShop) with their logos (the dial "ContactWebShopSettingDialX").
CREATE TABLE ContactWebShopSetting (
  IDWebShop INT PRIMARY KEY,
  Name VARCHAR(200) NOT NULL,
  Logo VARCHAR(500) NULL,
  LogoBin BLOB NULL
);
INSERT INTO Dial (Code, TypeName) VALUES ('ContactWebShopSettingDialX', 'VELVITO.Library.Contact.ContactWebShopSettingDial');

DELIMITER //

CREATE PROCEDURE pObjectTypeX_S()
BEGIN
  SELECT t.IDObjectType AS ID, t.Code, t.Name FROM ObjectType t ORDER BY t.IDObjectType;
END //

CREATE PROCEDURE pContactWebShopSettingDialX_S()
BEGIN
  SELECT w.IDWebShop AS ID, w.Name AS Code, w.Name, w.Logo, w.LogoBin FROM ContactWebShopSetting w ORDER BY w.Name;
END //

-- Unpaid documents of the branch past their due date, by days overdue and currency.
CREATE PROCEDURE pFlowDebtInvoice_ByDateRangeTotals_S(IN IDOwnerBranch INT)
BEGIN
  SELECT CASE WHEN x.Days <= 30 THEN '0-30' WHEN x.Days <= 60 THEN '31-60' WHEN x.Days <= 90 THEN '61-90' ELSE '90+' END AS DateRange,
         x.IDCurrency, SUM(x.Price) AS TotalPrice, COUNT(*) AS Count
  FROM (SELECT d.IDDoc, d.IDCurrency, DATEDIFF(CURDATE(), d.DueDate) AS Days,
               (SELECT COALESCE(SUM(f.PriceTotalInclVAT), 0) FROM Flow f WHERE f.IDDoc = d.IDDoc) AS Price
        FROM Doc d JOIN Object o ON o.IDObject = d.IDDoc
        WHERE d.IDOwnerBranch = IDOwnerBranch AND d.DueDate < CURDATE() AND o.IDState = 0) x
  GROUP BY DateRange, x.IDCurrency
  ORDER BY MIN(x.Days), x.IDCurrency;
END //

-- Line totals (without VAT) of the branch's orders per month and mechanic of the line.
CREATE PROCEDURE pDW_rMechanicOrders_Totals_S(IN IDOwnerBranch INT, IN DateFrom DATETIME, IN DateTill DATETIME)
BEGIN
  SELECT YEAR(d.DocDate) AS Year, MONTH(d.DocDate) AS Month, c.Name AS MechanicName, SUM(COALESCE(f.PriceTotalExclVAT, 0)) AS PriceUser
  FROM Doc d JOIN Object o ON o.IDObject = d.IDDoc
    JOIN Flow f ON f.IDDoc = d.IDDoc
    JOIN FlowWorkSource fw ON fw.IDFlow = f.IDFlow
    JOIN WorkSource w ON w.IDWorkSource = fw.IDWorkSource
    JOIN Contact c ON c.IDContact = w.IDContact
  WHERE d.IDOwnerBranch = IDOwnerBranch AND d.IDDocType = 10003 AND o.IDState >= 0
    AND d.DocDate BETWEEN DATE(DateFrom) AND DATE(DateTill)
  GROUP BY Year, Month, c.IDContact, c.Name
  ORDER BY Year, Month, c.Name;
END //

-- Open orders of the branch by work flag (document flag bits 0x1F): planned from today on, else by age (7, 30, 90 days, older).
CREATE PROCEDURE pOrderOut_OpenedByFlagTotals_S(IN IDBranch INT)
BEGIN
  SELECT x.DocFlag,
         SUM(x.Planned) AS Plan,
         SUM(NOT x.Planned AND x.Age <= 7) AS Week,
         SUM(NOT x.Planned AND x.Age > 7 AND x.Age <= 30) AS Month,
         SUM(NOT x.Planned AND x.Age > 30 AND x.Age <= 90) AS Quarter,
         SUM(NOT x.Planned AND x.Age > 90) AS Older
  FROM (SELECT COALESCE(fl.Flag, 0) & 0x1F AS DocFlag, DATEDIFF(CURDATE(), d.DocDate) AS Age,
               EXISTS (SELECT 1 FROM WorkPlan wp WHERE wp.IDDoc = d.IDDoc AND wp.IDState >= 0 AND wp.DateTimeFrom >= CURDATE()) AS Planned
        FROM Doc d JOIN Object o ON o.IDObject = d.IDDoc
          LEFT JOIN ObjectFlag fl ON fl.IDObject = d.IDDoc
        WHERE d.IDOwnerBranch = IDBranch AND d.IDDocType = 10003 AND o.IDState = 0) x
  GROUP BY x.DocFlag
  ORDER BY x.DocFlag;
END //

-- Per month and item object type: the number of orders (COUNTDOC) and their sales without VAT (SUMSALESPRICE).
CREATE PROCEDURE pDW_rOrderOutOutput_S(IN IDOwnerBranch INT, IN DateFrom DATETIME, IN DateTill DATETIME)
BEGIN
  SELECT YEAR(d.DocDate) AS Year, MONTH(d.DocDate) AS Month, k.Code, i.IDObjectType,
         CASE k.Code WHEN 'COUNTDOC' THEN COUNT(DISTINCT d.IDDoc) ELSE SUM(COALESCE(f.PriceTotalExclVAT, 0)) END AS Value
  FROM Doc d JOIN Object o ON o.IDObject = d.IDDoc
    JOIN Flow f ON f.IDDoc = d.IDDoc
    JOIN Item i ON i.IDItem = f.IDItem
    JOIN (SELECT 'COUNTDOC' AS Code UNION ALL SELECT 'SUMSALESPRICE') k
  WHERE d.IDOwnerBranch = IDOwnerBranch AND d.IDDocType = 10003 AND o.IDState >= 0
    AND d.DocDate BETWEEN DATE(DateFrom) AND DATE(DateTill)
  GROUP BY Year, Month, k.Code, i.IDObjectType
  ORDER BY Year, Month, k.Code, i.IDObjectType;
END //

-- Sales (line totals without VAT) and buy prices (unit buy price times amount) of the branch's orders per month.
CREATE PROCEDURE pDW_rSaleStatistics_S(IN IDOwnerBranch INT, IN DateFrom DATETIME, IN DateTill DATETIME)
BEGIN
  SELECT YEAR(d.DocDate) AS Year, MONTH(d.DocDate) AS Month,
         SUM(COALESCE(f.PriceTotalExclVAT, 0)) AS SalesPrice, SUM(COALESCE(f.BuyPrice, 0) * f.Amount) AS BuyPrice
  FROM Doc d JOIN Object o ON o.IDObject = d.IDDoc JOIN Flow f ON f.IDDoc = d.IDDoc
  WHERE d.IDOwnerBranch = IDOwnerBranch AND d.IDDocType = 10003 AND o.IDState >= 0
    AND d.DocDate BETWEEN DATE(DateFrom) AND DATE(DateTill)
  GROUP BY Year, Month
  ORDER BY Year, Month;
END //

CREATE PROCEDURE pDW_rSaleStatistics_ByObjectType_S(IN IDOwnerBranch INT, IN DateFrom DATETIME, IN DateTill DATETIME)
BEGIN
  SELECT YEAR(d.DocDate) AS Year, MONTH(d.DocDate) AS Month, i.IDObjectType, SUM(COALESCE(f.PriceTotalExclVAT, 0)) AS SalesPrice
  FROM Doc d JOIN Object o ON o.IDObject = d.IDDoc JOIN Flow f ON f.IDDoc = d.IDDoc JOIN Item i ON i.IDItem = f.IDItem
  WHERE d.IDOwnerBranch = IDOwnerBranch AND d.IDDocType = 10003 AND o.IDState >= 0
    AND d.DocDate BETWEEN DATE(DateFrom) AND DATE(DateTill)
  GROUP BY Year, Month, i.IDObjectType
  ORDER BY Year, Month, i.IDObjectType;
END //

CREATE PROCEDURE pDW_rSaleStatisticsTotals_S(IN IDOwnerBranch INT, IN DateFrom DATETIME, IN DateTill DATETIME)
BEGIN
  SELECT YEAR(d.DocDate) AS Year,
         SUM(COALESCE(f.PriceTotalExclVAT, 0)) AS SalesPrice, SUM(COALESCE(f.BuyPrice, 0) * f.Amount) AS BuyPrice
  FROM Doc d JOIN Object o ON o.IDObject = d.IDDoc JOIN Flow f ON f.IDDoc = d.IDDoc
  WHERE d.IDOwnerBranch = IDOwnerBranch AND d.IDDocType = 10003 AND o.IDState >= 0
    AND d.DocDate BETWEEN DATE(DateFrom) AND DATE(DateTill)
  GROUP BY Year
  ORDER BY Year;
END //

-- Web-shop lines (with a B2C state) of the branch's open orders; of the listed web shops when a list is given.
CREATE PROCEDURE pOrderOutFlow_OpenedByWebShop_S(IN IDBranch INT, IN IDWebShopTable TEXT)
BEGIN
  SELECT d.IDDoc, d.DocNumber, COALESCE(fl.Flag, 0) AS DocFlag, i.Name AS ItemName, f.Amount, d.DeliveryDate,
         (SELECT MIN(wp.DateTimeFrom) FROM WorkPlan wp WHERE wp.IDDoc = d.IDDoc AND wp.IDState >= 0) AS WorkPlanDateFrom,
         f.B2CFlowStateCode, COALESCE(d.IsPickup, 0) AS IsPickup, d.IDWebShop,
         cr.IDContact AS IDCustomer, COALESCE(cr.ContactName, cc.Name) AS CustomerName, cv.SPZ AS VehicleSPZ, f.Reward
  FROM Doc d JOIN Object o ON o.IDObject = d.IDDoc
    JOIN Flow f ON f.IDDoc = d.IDDoc
    JOIN Item i ON i.IDItem = f.IDItem
    LEFT JOIN ObjectFlag fl ON fl.IDObject = d.IDDoc
    LEFT JOIN DocContactRole cr ON cr.IDDoc = d.IDDoc AND cr.IDDocContactRoleType = 3010
    LEFT JOIN Contact cc ON cc.IDContact = cr.IDContact
    LEFT JOIN DocContactRole vr ON vr.IDDoc = d.IDDoc AND vr.IDDocContactRoleType = 3200
    LEFT JOIN ContactVehicle cv ON cv.IDContact = vr.IDContact
  WHERE d.IDOwnerBranch = IDBranch AND d.IDDocType = 10003 AND o.IDState = 0 AND f.B2CFlowStateCode IS NOT NULL
    AND (IDWebShopTable IS NULL OR d.IDWebShop IN (SELECT j.ID FROM JSON_TABLE(IDWebShopTable, '$[*]' COLUMNS (ID INT PATH '$')) j))
  ORDER BY d.IDDoc, f.RowNumber;
END //

-- The branch's orders planned in the date range (first work plan), with or without a vehicle, of the listed work flags
-- (the document flag bits 0x1F) when a list is given.
CREATE PROCEDURE pOrderOutServiceInfo_S(IN IDBranch INT, IN WorkPlanDateFrom DATETIME, IN WorkPlanDateTo DATETIME, IN HasVehicle TINYINT(1), IN WorkFlagTable TEXT)
BEGIN
  SELECT x.IDDoc, x.DocNumber AS DocNum, x.IDPayType, pt.Name AS PayTypeName, cv.SPZ,
         DATE(x.PlanFrom) AS WorkPlanDate, TIME(x.PlanFrom) AS WorkPlanTime,
         COALESCE(cr.ContactName, cc.Name) AS CustomerName, dc.Name AS VehicleDriverName,
         (SELECT p.Value FROM ContactPhone p WHERE p.IDContact = dc.IDContact ORDER BY p.IDContactPhoneType DESC LIMIT 1) AS VehicleDriverPhone,
         oc.Name AS VehicleOwnerName, COALESCE(cv.BrandName, '') AS BrandName, COALESCE(cv.ModelSerieName, '') AS ModelSerieName,
         (SELECT GROUP_CONCAT(DISTINCT s.PneuDimension ORDER BY s.PneuDimension SEPARATOR ', ') FROM FlowStoreExternal s
           WHERE s.IDDoc = x.IDDoc AND s.IDStoreExternalType = 10) AS StoreOutDescription,
         (SELECT GROUP_CONCAT(DISTINCT fw.IDWorkSource ORDER BY fw.IDWorkSource) FROM Flow f JOIN FlowWorkSource fw ON fw.IDFlow = f.IDFlow
           WHERE f.IDDoc = x.IDDoc) AS IDFlowWorkSourceList,
         (SELECT GROUP_CONCAT(DISTINCT i.Code ORDER BY i.Code SEPARATOR ', ') FROM Flow f JOIN Item i ON i.IDItem = f.IDItem
           WHERE f.IDDoc = x.IDDoc) AS CatalogCodes,
         t.Text AS DocNote,
         (SELECT COALESCE(SUM(f.AmountBackorder), 0) FROM Flow f WHERE f.IDDoc = x.IDDoc) AS AmountBackorder
  FROM (SELECT d.IDDoc, d.IDOwnerCompany, d.DocNumber, d.IDPayType, COALESCE(fl.Flag, 0) & 0x1F AS WorkFlag,
               (SELECT MIN(wp.DateTimeFrom) FROM WorkPlan wp WHERE wp.IDDoc = d.IDDoc AND wp.IDState >= 0) AS PlanFrom
        FROM Doc d JOIN Object o ON o.IDObject = d.IDDoc LEFT JOIN ObjectFlag fl ON fl.IDObject = d.IDDoc
        WHERE d.IDOwnerBranch = IDBranch AND d.IDDocType = 10003 AND o.IDState >= 0) x
    LEFT JOIN PayType pt ON pt.IDPayType = x.IDPayType
    LEFT JOIN DocContactRole cr ON cr.IDDoc = x.IDDoc AND cr.IDDocContactRoleType = 3010
    LEFT JOIN Contact cc ON cc.IDContact = cr.IDContact
    LEFT JOIN DocContactRole vr ON vr.IDDoc = x.IDDoc AND vr.IDDocContactRoleType = 3200
    LEFT JOIN ContactVehicle cv ON cv.IDContact = vr.IDContact
    LEFT JOIN Contact dc ON dc.IDContact = cv.IDContactDriver
    LEFT JOIN Partner vp ON vp.IDContact = cv.IDContact AND vp.IDObjectType = 3200 AND vp.IDOwner = x.IDOwnerCompany
    LEFT JOIN PartnerLink ol ON ol.IDPartnerFrom = vp.IDPartner AND ol.IDPartnerLinkType = 3201
    LEFT JOIN Partner op ON op.IDPartner = ol.IDPartnerTo LEFT JOIN Contact oc ON oc.IDContact = op.IDContact
    LEFT JOIN DocText t ON t.IDDoc = x.IDDoc AND t.IDTextType = 10010
  WHERE (WorkPlanDateFrom IS NULL OR DATE(x.PlanFrom) >= DATE(WorkPlanDateFrom))
    AND (WorkPlanDateTo IS NULL OR DATE(x.PlanFrom) <= DATE(WorkPlanDateTo))
    AND (HasVehicle IS NULL OR (vr.IDContact IS NOT NULL) = HasVehicle)
    AND (WorkFlagTable IS NULL OR x.WorkFlag IN (SELECT j.ID FROM JSON_TABLE(WorkFlagTable, '$[*]' COLUMNS (ID INT PATH '$')) j))
  ORDER BY x.PlanFrom, x.IDDoc;
END //

-- Free one-hour terms of the workplaces (work sources not of type 1010) of a branch (any branch when none is given)
-- that take the work type, vehicle kind and tyre size asked for
-- from DateTimeFrom to DateTimeTill: a term is free when no work plan of the workplace overlaps it. TermsCount caps
-- the terms found; TotalCount is their number; Page (from 1) and PageSize page them.
CREATE PROCEDURE pWorkTerm_BELSADEX_S(IN IDWorkType INT, IN IDVehicleKind INT, IN TyreDimension INT, IN DateTimeFrom DATETIME, IN DateTimeTill DATETIME,
  IN TermsCount INT, IN Page INT, IN PageSize INT, IN IDBranch INT, OUT TotalCount INT)
BEGIN
  CREATE OR REPLACE TEMPORARY TABLE tWorkTerm AS
    WITH RECURSIVE h (T) AS (SELECT DateTimeFrom UNION ALL SELECT h.T + INTERVAL 1 HOUR FROM h WHERE h.T + INTERVAL 2 HOUR <= DateTimeTill)
    SELECT ROW_NUMBER() OVER (ORDER BY h.T, w.IDWorkSource) AS N, w.IDBranch, w.IDWorkSource, h.T AS DateTimeFrom, h.T + INTERVAL 1 HOUR AS DateTimeTill
    FROM h JOIN WorkSource w ON w.IDWorkSourceType <> 1010 AND w.IDState >= 0 AND (IDBranch IS NULL OR w.IDBranch = IDBranch)
      AND (IDWorkType IS NULL OR w.IDWorkTypeList IS NULL OR JSON_CONTAINS(w.IDWorkTypeList, CAST(IDWorkType AS CHAR)))
      AND (IDVehicleKind IS NULL OR w.IDVehicleKindList IS NULL OR JSON_CONTAINS(w.IDVehicleKindList, CAST(IDVehicleKind AS CHAR)))
      AND (TyreDimension IS NULL OR w.MaxTyreDimension IS NULL OR TyreDimension <= w.MaxTyreDimension)
    WHERE h.T + INTERVAL 1 HOUR <= DateTimeTill
      AND NOT EXISTS (SELECT 1 FROM WorkPlan wp WHERE wp.IDWorkSource = w.IDWorkSource AND wp.IDState >= 0
                      AND wp.DateTimeFrom < h.T + INTERVAL 1 HOUR AND wp.DateTimeTill > h.T);
  IF TermsCount IS NOT NULL THEN DELETE FROM tWorkTerm WHERE N > TermsCount; END IF;
  SET TotalCount = (SELECT COUNT(*) FROM tWorkTerm);
  SELECT t.IDBranch, t.IDWorkSource, t.DateTimeFrom, t.DateTimeTill FROM tWorkTerm t
  WHERE PageSize IS NULL OR t.N > (COALESCE(Page, 1) - 1) * PageSize AND t.N <= COALESCE(Page, 1) * PageSize
  ORDER BY t.N;
  DROP TEMPORARY TABLE tWorkTerm;
END //

DELIMITER ;
