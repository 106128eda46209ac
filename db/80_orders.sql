-- Workshop orders: the document, its roles, texts, numbers, lines, tyres, work and mechanics.
DELIMITER //

-- The order's amount and, per type of the later documents whose lines take over its lines (Flow.IDFlowSource), their amount
-- and the latest of them with its state: 10001 order out, 10002 order in, 10004 block, 10005 storno, 10006 out (issue),
-- 10007 invoice, 10008 invoice to the customer. Deleted documents do not count.
CREATE PROCEDURE pOrderOut_State_BELSADEX_S(IN IDDoc INT)
BEGIN
  WITH s AS (
    SELECT d.IDDocType, SUM(n.Amount) AS Amount, MAX(n.IDDoc) AS IDDoc
    FROM Flow f JOIN Flow n ON n.IDFlowSource = f.IDFlow JOIN Doc d ON d.IDDoc = n.IDDoc JOIN Object o ON o.IDObject = n.IDDoc
    WHERE f.IDDoc = IDDoc AND o.IDState >= 0 GROUP BY d.IDDocType),
  t AS (SELECT s.IDDocType, s.Amount, s.IDDoc, o.IDState FROM s JOIN Object o ON o.IDObject = s.IDDoc)
  SELECT d.IDDoc, (SELECT COALESCE(SUM(f.Amount), 0) FROM Flow f WHERE f.IDDoc = d.IDDoc) AS Amount,
    COALESCE(t1.Amount, 0) AS AmountOrderOut, t1.IDDoc AS IDDocOrderOut, t1.IDState AS IDDocStateOrderOut,
    COALESCE(t2.Amount, 0) AS AmountOrderIn, t2.IDDoc AS IDDocOrderIn, t2.IDState AS IDDocStateOrderIn,
    COALESCE(t4.Amount, 0) AS AmountBlock, t4.IDDoc AS IDDocBlock, t4.IDState AS IDDocStateBlock,
    COALESCE(t5.Amount, 0) AS AmountStorno, t5.IDDoc AS IDDocStorno, t5.IDState AS IDDocStateStorno,
    COALESCE(t6.Amount, 0) AS AmountOut, t6.IDDoc AS IDDocOut, t6.IDState AS IDDocStateOut,
    COALESCE(t7.Amount, 0) AS AmountInvoice, t7.IDDoc AS IDDocInvoice, t7.IDState AS IDDocStateInvoice,
    COALESCE(t8.Amount, 0) AS AmountInvoiced, t8.IDDoc AS IDDocInvoiced, t8.IDState AS IDDocStateInvoiced
  FROM Doc d
    LEFT JOIN t t1 ON t1.IDDocType = 10001 LEFT JOIN t t2 ON t2.IDDocType = 10002 LEFT JOIN t t4 ON t4.IDDocType = 10004
    LEFT JOIN t t5 ON t5.IDDocType = 10005 LEFT JOIN t t6 ON t6.IDDocType = 10006 LEFT JOIN t t7 ON t7.IDDocType = 10007
    LEFT JOIN t t8 ON t8.IDDocType = 10008
  WHERE d.IDDoc = IDDoc;
END//

-- Before an order is saved with a new flag: the flag of a saved order is stored at once.
CREATE PROCEDURE pOrderOut_BELSADEX_Before_I(IN IDDoc INT, IN FlagNewValue INT)
BEGIN
  IF IDDoc IS NOT NULL THEN
    INSERT INTO ObjectFlag (IDObject, Flag) VALUES (IDDoc, FlagNewValue) ON DUPLICATE KEY UPDATE Flag = FlagNewValue;
  END IF;
END//

CREATE PROCEDURE pDoc_S(IN IDDoc INT)
BEGIN
  SELECT d.IDDoc, d.IDDocType, o.IDState, d.IDOwnerCompany, d.IDOwnerBranch, d.DocNumber, d.DocDate, d.IDCurrency,
         d.IDOrderingType, d.IDTaxBizType, d.XmlData, d.PreliminaryRepairPrice, COALESCE(fl.Flag, 0) AS Flag,
         c.IDCountry
  FROM Doc d JOIN Object o ON o.IDObject = d.IDDoc
  LEFT JOIN ObjectFlag fl ON fl.IDObject = d.IDDoc
  LEFT JOIN ContactCompany c ON c.IDContact = d.IDOwnerCompany
  WHERE d.IDDoc = IDDoc;
END//

CREATE PROCEDURE pDoc_IU(INOUT IDDoc INT, OUT DocNumber VARCHAR(50), IN IDDocType INT, IN IDOwnerCompany INT, IN IDOwnerBranch INT, IN DocDate DATE,
  IN IDCurrency INT, IN IDOrderingType INT, IN IDTaxBizType INT, IN XmlData TEXT, IN PreliminaryRepairPrice DECIMAL(19,4),
  IN Flag INT, IN IDUser INT)
BEGIN
  IF IDDoc IS NULL THEN
    INSERT INTO Object (IDObjectType, IDUserCreate) VALUES (IDDocType, IDUser);
    SET IDDoc = LAST_INSERT_ID();
    SET DocNumber = CONCAT(YEAR(CURDATE()), LPAD(IDDoc, 6, '0'));
    INSERT INTO Doc (IDDoc, IDDocType, IDOwnerCompany, IDOwnerBranch, DocNumber, DocDate, IDCurrency, IDOrderingType, IDTaxBizType, XmlData, PreliminaryRepairPrice)
    VALUES (IDDoc, IDDocType, IDOwnerCompany, IDOwnerBranch, DocNumber, COALESCE(DocDate, CURDATE()),
            IDCurrency, IDOrderingType, IDTaxBizType, XmlData, PreliminaryRepairPrice);
  ELSE
    UPDATE Doc d SET d.IDCurrency = IDCurrency, d.IDOrderingType = IDOrderingType, d.IDTaxBizType = IDTaxBizType,
      d.XmlData = COALESCE(XmlData, d.XmlData), d.PreliminaryRepairPrice = PreliminaryRepairPrice WHERE d.IDDoc = IDDoc;
    UPDATE Object o SET o.Version = o.Version + 1, o.IDUserUpdate = IDUser, o.UpdateTime = NOW() WHERE o.IDObject = IDDoc;
  END IF;
  -- The odometer of the order's vehicle data is the document's KM state.
  IF ExtractValue(XmlData, '/Data/VehicleData/@KM') <> '' THEN
    UPDATE Doc d SET d.KMState = ExtractValue(XmlData, '/Data/VehicleData/@KM') WHERE d.IDDoc = IDDoc;
  END IF;
  INSERT INTO ObjectFlag (IDObject, Flag) VALUES (IDDoc, COALESCE(Flag, 0)) ON DUPLICATE KEY UPDATE Flag = COALESCE(Flag, 0);
END//

CREATE PROCEDURE pDoc_D(IN IDDoc INT)
BEGIN
  DELETE ws FROM FlowWorkSource ws JOIN Flow f ON f.IDFlow = ws.IDFlow WHERE f.IDDoc = IDDoc;
  DELETE w FROM WorkPlan w WHERE w.IDDoc = IDDoc;
  DELETE s FROM FlowStoreExternal s WHERE s.IDDoc = IDDoc;
  DELETE o FROM Object o JOIN Flow f ON f.IDFlow = o.IDObject WHERE f.IDDoc = IDDoc;
  DELETE f FROM Flow f WHERE f.IDDoc = IDDoc;
  DELETE r FROM DocContactRole r WHERE r.IDDoc = IDDoc;
  DELETE t FROM DocText t WHERE t.IDDoc = IDDoc;
  DELETE n FROM DocNumber n WHERE n.IDDoc = IDDoc;
  DELETE fl FROM ObjectFlag fl WHERE fl.IDObject = IDDoc;
  DELETE d FROM Doc d WHERE d.IDDoc = IDDoc;
  DELETE o FROM Object o WHERE o.IDObject = IDDoc;
END//

CREATE PROCEDURE pDoc_Close(IN IDDoc INT, IN IDUser INT, IN Flag INT)
BEGIN
  UPDATE Object o SET o.IDState = 1, o.Version = o.Version + 1, o.IDUserUpdate = IDUser, o.UpdateTime = NOW() WHERE o.IDObject = IDDoc;
  UPDATE Object o JOIN Flow f ON f.IDFlow = o.IDObject SET o.IDState = 1 WHERE f.IDDoc = IDDoc AND o.IDState = 0;
  UPDATE WorkPlan w SET w.IDState = 1 WHERE w.IDDoc = IDDoc AND w.IDState = 0;
  IF Flag IS NOT NULL THEN
    INSERT INTO ObjectFlag (IDObject, Flag) VALUES (IDDoc, Flag) ON DUPLICATE KEY UPDATE Flag = Flag;
  END IF;
END//

-- The customer as partner at the owner, by its contact id as the price search takes it (its customer role 3010 first), and the
-- currency of its business conditions.
CREATE PROCEDURE pDocCustomer_S(IN IDContact INT, IN IDOwnerCompany INT)
BEGIN
  SELECT p.IDContact AS IDContactPartner, b.IDCurrency FROM Partner p
  LEFT JOIN PartnerBizCond b ON b.IDPartner = p.IDPartner AND b.IDObjectType = p.IDObjectType
  WHERE p.IDContact = IDContact AND p.IDOwner = IDOwnerCompany ORDER BY p.IDObjectType = 3010 DESC, p.IDPartner LIMIT 1;
END//

CREATE PROCEDURE pDocContactRole_S(IN IDDoc INT)
BEGIN
  SELECT r.IDDocContactRole, r.IDDocContactRoleType, r.IDContact, c.IDObjectType AS IDContactType, COALESCE(r.ContactName, c.Name) AS ContactName
  FROM DocContactRole r LEFT JOIN Contact c ON c.IDContact = r.IDContact WHERE r.IDDoc = IDDoc;
END//

CREATE PROCEDURE pDocContactRole_IU(IN IDDoc INT, IN IDDocContactRoleType INT, IN IDContact INT, IN ContactName VARCHAR(200))
BEGIN
  IF IDContact IS NULL THEN
    DELETE r FROM DocContactRole r WHERE r.IDDoc = IDDoc AND r.IDDocContactRoleType = IDDocContactRoleType;
  ELSE
    INSERT INTO DocContactRole (IDDoc, IDDocContactRoleType, IDContact, ContactName) VALUES (IDDoc, IDDocContactRoleType, IDContact, ContactName)
    ON DUPLICATE KEY UPDATE IDContact = VALUES(IDContact), ContactName = VALUES(ContactName);
  END IF;
END//

CREATE PROCEDURE pDocText_S(IN IDDoc INT)
BEGIN
  SELECT t.IDTextType, t.Text FROM DocText t WHERE t.IDDoc = IDDoc;
END//

CREATE PROCEDURE pDocText_IU(IN IDDoc INT, IN IDTextType INT, IN Text TEXT)
BEGIN
  INSERT INTO DocText (IDDoc, IDTextType, Text) VALUES (IDDoc, IDTextType, Text) ON DUPLICATE KEY UPDATE Text = VALUES(Text);
END//

CREATE PROCEDURE pDocNumber_S(IN IDDoc INT)
BEGIN
  SELECT n.IDDocNumberType, n.Number FROM DocNumber n WHERE n.IDDoc = IDDoc;
END//

CREATE PROCEDURE pDocNumber_IU(IN IDDoc INT, IN IDDocNumberType INT, IN Number VARCHAR(100))
BEGIN
  INSERT INTO DocNumber (IDDoc, IDDocNumberType, Number) VALUES (IDDoc, IDDocNumberType, Number) ON DUPLICATE KEY UPDATE Number = VALUES(Number);
END//

CREATE PROCEDURE pItemInfo_S(IN IDItem INT)
BEGIN
  SELECT i.IDItem, i.Code AS ItemCode, i.Name AS ItemName, CONCAT(i.Code, ' ', i.Name) AS ItemDescription,
         i.IDObjectType AS ItemIDObjectType, i.CategoryPropCode
  FROM Item i WHERE i.IDItem = IDItem;
END//

CREATE PROCEDURE pFlow_S(IN IDDoc INT)
BEGIN
  SELECT f.IDFlow, f.RowNumber, f.IDItem, f.IDStore, f.Amount, f.AmountBackorder, f.BuyPrice AS StorePrice, f.FlowNote,
         i.Code AS ItemCode, i.Name AS ItemName, CONCAT(i.Code, ' ', i.Name) AS ItemDescription,
         i.IDObjectType AS ItemIDObjectType, i.CategoryPropCode
  FROM Flow f JOIN Item i ON i.IDItem = f.IDItem WHERE f.IDDoc = IDDoc ORDER BY f.RowNumber;
END//

-- A line of a store is on backorder by its amount that the store's free stock of the item does not cover.
CREATE PROCEDURE pFlow_IU(INOUT IDFlow INT, IN IDDoc INT, IN RowNumber INT, IN IDItem INT, IN IDStore INT, IN Amount DECIMAL(19,4),
  IN StorePrice DECIMAL(19,4), IN FlowNote VARCHAR(500), OUT AmountBackorder DECIMAL(19,4))
BEGIN
  -- The free stock of the store that the order's earlier lines of the item have not taken.
  SET AmountBackorder = IF(IDStore IS NULL, NULL, GREATEST(COALESCE(Amount, 0) - GREATEST(
    COALESCE((SELECT s.Amount - s.BlockAmount FROM StoreItem s WHERE s.IDStore = IDStore AND s.IDItem = IDItem), 0)
    - COALESCE((SELECT SUM(f.Amount) FROM Flow f WHERE f.IDDoc = IDDoc AND f.IDItem = IDItem AND f.IDStore = IDStore
        AND f.RowNumber < RowNumber), 0), 0), 0));
  IF IDFlow IS NULL THEN
    INSERT INTO Object (IDObjectType) VALUES (9000);
    SET IDFlow = LAST_INSERT_ID();
    INSERT INTO Flow (IDFlow, IDDoc, RowNumber, IDItem, IDStore, Amount, BuyPrice, FlowNote, AmountBackorder)
    VALUES (IDFlow, IDDoc, RowNumber, IDItem, IDStore, COALESCE(Amount, 0), StorePrice, FlowNote, AmountBackorder);
  ELSE
    UPDATE Flow f SET f.RowNumber = RowNumber, f.Amount = COALESCE(Amount, 0), f.BuyPrice = StorePrice, f.FlowNote = FlowNote,
      f.AmountBackorder = AmountBackorder
    WHERE f.IDFlow = IDFlow;
  END IF;
END//

CREATE PROCEDURE pFlow_D(IN IDFlow INT)
BEGIN
  DELETE ws FROM FlowWorkSource ws WHERE ws.IDFlow = IDFlow;
  DELETE w FROM WorkPlan w WHERE w.IDFlow = IDFlow;
  DELETE f FROM Flow f WHERE f.IDFlow = IDFlow;
  DELETE o FROM Object o WHERE o.IDObject = IDFlow;
END//

CREATE PROCEDURE pItemIDByCode_S(IN ItemCodeTable TEXT, IN IDCatalog INT)
BEGIN
  SELECT i.Code AS ItemCode, i.IDItem FROM Item i
  JOIN JSON_TABLE(ItemCodeTable, '$[*]' COLUMNS (Code VARCHAR(50) COLLATE utf8mb4_czech_ci PATH '$')) j ON j.Code = i.Code
  WHERE IDCatalog IS NULL OR i.IDCatalog = IDCatalog;
END//

CREATE PROCEDURE pPriceListValueType_S()
BEGIN
  SELECT t.IDPriceListValueType, t.IDPriceListValueRole FROM PriceListValueType t;
END//

-- Tyres of the document and those of the vehicle's latest earlier document (the sources).
CREATE PROCEDURE pFlowStoreExternal_S(IN IDDoc INT, IN IDContactVehicle INT)
BEGIN
  SELECT f.* FROM FlowStoreExternal f WHERE f.IDDoc = IDDoc
  UNION ALL
  SELECT f.* FROM FlowStoreExternal f WHERE f.IDContactVehicle = IDContactVehicle AND f.IDDoc =
    (SELECT MAX(x.IDDoc) FROM FlowStoreExternal x WHERE x.IDContactVehicle = IDContactVehicle AND (IDDoc IS NULL OR x.IDDoc < IDDoc));
END//

CREATE PROCEDURE pFlowStoreExternal_IU(INOUT IDStoreDescriptor INT, IN IDDoc INT, IN IDContactVehicle INT, IN IDStoreExternalType INT,
  IN RowNumber INT, IN IDContactLocation INT, IN PneuDimension VARCHAR(50), IN PneuBrandModel VARCHAR(100), IN IDSeason INT,
  IN TreadDepth DECIMAL(9,2), IN IDStoreDescriptorSource INT, IN Note VARCHAR(200))
BEGIN
  IF IDStoreDescriptor IS NULL THEN
    INSERT INTO FlowStoreExternal (IDDoc, IDContactVehicle, IDStoreExternalType, RowNumber, IDContactLocation, PneuDimension, PneuBrandModel,
      IDSeason, TreadDepth, StoreTime, IDStoreDescriptorSource, Note)
    VALUES (IDDoc, IDContactVehicle, IDStoreExternalType, RowNumber, IDContactLocation, PneuDimension, PneuBrandModel,
      IDSeason, TreadDepth, IF(IDStoreExternalType = 10, NOW(), NULL), IDStoreDescriptorSource, Note);
    SET IDStoreDescriptor = LAST_INSERT_ID();
  ELSE
    UPDATE FlowStoreExternal f SET f.IDStoreExternalType = IDStoreExternalType, f.RowNumber = RowNumber, f.IDContactLocation = IDContactLocation,
      f.PneuDimension = PneuDimension, f.PneuBrandModel = PneuBrandModel, f.IDSeason = IDSeason, f.TreadDepth = TreadDepth, f.Note = Note
    WHERE f.IDStoreDescriptor = IDStoreDescriptor;
  END IF;
END//

CREATE PROCEDURE pFlowStoreExternal_D(IN IDStoreDescriptor INT)
BEGIN
  DELETE f FROM FlowStoreExternal f WHERE f.IDStoreDescriptor = IDStoreDescriptor;
END//

CREATE PROCEDURE pFlowWork_S(IN IDDoc INT)
BEGIN
  SELECT w.IDWorkPlan, w.IDFlow, w.IDState, f.RowNumber, w.DateTimeFrom
  FROM WorkPlan w LEFT JOIN Flow f ON f.IDFlow = w.IDFlow WHERE w.IDDoc = IDDoc AND w.IDState > -1;
END//

CREATE PROCEDURE pFlowWork_D(IN IDWorkPlan INT)
BEGIN
  DELETE w FROM WorkPlan w WHERE w.IDWorkPlan = IDWorkPlan;
END//

CREATE PROCEDURE pFlowWorkSource_S(IN IDDoc INT)
BEGIN
  SELECT ws.IDFlow, ws.IDWorkSource FROM FlowWorkSource ws JOIN Flow f ON f.IDFlow = ws.IDFlow WHERE f.IDDoc = IDDoc;
END//

CREATE PROCEDURE pFlowWorkSource_I(IN IDFlow INT, IN IDWorkSource INT)
BEGIN
  INSERT IGNORE INTO FlowWorkSource (IDFlow, IDWorkSource) VALUES (IDFlow, IDWorkSource);
END//

CREATE PROCEDURE pFlowWorkSource_D(IN IDFlow INT, IN IDWorkSource INT)
BEGIN
  DELETE ws FROM FlowWorkSource ws WHERE ws.IDFlow = IDFlow AND ws.IDWorkSource = IDWorkSource;
END//

CREATE PROCEDURE pWorkSourceDialX_S()
BEGIN
  SELECT w.IDWorkSource AS ID, w.IDContact, w.IDWorkSourceType, w.IDBranch, c.Name, w.IDState FROM WorkSource w
  JOIN Contact c ON c.IDContact = w.IDContact ORDER BY w.Sort, c.Name;
END//

-- Vehicle kinds (1210 car, 1220 van, 1230 truck) with their wheel counts.
CREATE PROCEDURE pVehicleKindDialX_S()
BEGIN
  SELECT 1210 AS ID, 'Car' AS Name, 4 AS WheelCount UNION ALL SELECT 1220, 'Van', 4 UNION ALL SELECT 1230, 'Truck', 6;
END//

-- Wheel stores (contacts 1004; 1300 is the workshop workplace) of a branch; the first is the default store of vehicle wheels.
CREATE PROCEDURE pStoreInfo_S(IN IDBranch INT)
BEGIN
  SELECT c.IDContact AS ID, c.Name FROM Contact c WHERE c.IDObjectType = 1004 AND c.IDContactParent = IDBranch ORDER BY c.IDContact;
END//

DELIMITER ;

INSERT INTO Dial (Code, TypeName) VALUES ('WorkSourceDialX', 'VELVITO.Library.Contact.WorkSourceDial'), ('VehicleKindDialX', 'VELVITO.Library.Contact.VehicleKindDial');
