-- Lookups and commands backed by one procedure.

-- Types of external (B2B partner) ids, and the external ids of objects.
CREATE TABLE B2BPartnerIDType (
  IDB2BPartnerIDType INT PRIMARY KEY,
  Code VARCHAR(50) NOT NULL UNIQUE,
  Name VARCHAR(100) NULL
);
CREATE TABLE NDObjectB2BPartnerID (
  IDObject INT NOT NULL,
  IDB2BPartnerIDType INT NOT NULL,
  Value VARCHAR(100) NULL,
  IDState INT NOT NULL DEFAULT 0,
  Version INT NOT NULL DEFAULT 1,
  PRIMARY KEY (IDObject, IDB2BPartnerIDType)
);
-- Partner links waiting for the transfer to B2B partners.
CREATE TABLE PartnerLinkB2BQueue (
  IDPartnerLinkB2BQueue INT AUTO_INCREMENT PRIMARY KEY,
  IDPartnerLink INT NOT NULL,
  CreateTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);
-- Countries (IDCountry of ContactCompany) with their code and the language of their contacts.
CREATE TABLE Country (IDCountry INT PRIMARY KEY, Code VARCHAR(10) NOT NULL, IDLanguage INT NULL);

DELIMITER //

-- Info rows of the documents whose ids DocIDs lists, comma separated.
CREATE PROCEDURE pDocInfo_BELSADEX_S(IN DocIDs TEXT)
BEGIN
  SELECT d.IDDoc, o.IDObjectType, o.IDState, CAST(o.IDObjectType AS CHAR) AS IDIcon, o.Version, o.CreateTime,
         u.UserFull AS CreateUserName, d.DocNumber AS Number,
         d.IDOwnerCompany, oc.Name AS OwnerCompanyName, d.IDOwnerBranch, ob.Name AS OwnerBranchName,
         cv.SPZ, (SELECT MIN(w.DateTimeFrom) FROM WorkPlan w WHERE w.IDDoc = d.IDDoc AND w.IDState >= 0) AS WorkPlanDate,
         COALESCE(rc.ContactName, cc.Name) AS CustomerName,
         dc.Name AS VehicleDriverName, vo.Name AS VehicleOwnerName,
         cv.BrandName, cv.ModelSerieName
  FROM Doc d
  JOIN Object o ON o.IDObject = d.IDDoc
  LEFT JOIN `User` u ON u.IDUser = o.IDUserCreate
  LEFT JOIN Contact oc ON oc.IDContact = d.IDOwnerCompany
  LEFT JOIN Contact ob ON ob.IDContact = d.IDOwnerBranch
  LEFT JOIN DocContactRole rc ON rc.IDDoc = d.IDDoc AND rc.IDDocContactRoleType = 3010
  LEFT JOIN Contact cc ON cc.IDContact = rc.IDContact
  LEFT JOIN DocContactRole rv ON rv.IDDoc = d.IDDoc AND rv.IDDocContactRoleType = 3200
  LEFT JOIN ContactVehicle cv ON cv.IDContact = rv.IDContact
  LEFT JOIN Partner vp ON vp.IDContact = rv.IDContact AND vp.IDObjectType = 3200 AND vp.IDOwner = d.IDOwnerCompany
  LEFT JOIN PartnerVehicleLink vl ON vl.IDPartner = vp.IDPartner
  LEFT JOIN Partner dp ON dp.IDPartner = vl.IDPartnerDriver LEFT JOIN Contact dc ON dc.IDContact = dp.IDContact
  LEFT JOIN PartnerLink ol ON ol.IDPartnerFrom = vp.IDPartner AND ol.IDPartnerLinkType = 3201
  LEFT JOIN Partner op ON op.IDPartner = ol.IDPartnerTo LEFT JOIN Contact vo ON vo.IDContact = op.IDContact
  WHERE FIND_IN_SET(d.IDDoc, REPLACE(DocIDs, ' ', '')) > 0
  ORDER BY d.IDDoc;
END //

-- Documents whose number, vehicle plate or customer name holds the text, as <Docs><Doc IDDoc=".." IDObjectType=".."/></Docs>.
CREATE PROCEDURE pDoc_QuickSearch_BELSADEX_S(IN IDOwner INT, IN IDBranch INT, IN IDStateTable TEXT, IN IDObjectTypeTable TEXT,
  IN HasWorkPlan TINYINT(1), IN SearchedText VARCHAR(200), OUT FoundResults TEXT)
BEGIN
  DECLARE vPattern VARCHAR(202) DEFAULT CONCAT('%', SearchedText, '%');
  SELECT CONCAT('<Docs>', COALESCE(GROUP_CONCAT(CONCAT('<Doc IDDoc="', x.IDDoc, '" IDObjectType="', x.IDObjectType, '"/>') ORDER BY x.IDDoc DESC SEPARATOR ''), ''), '</Docs>')
    INTO FoundResults
  FROM (SELECT DISTINCT d.IDDoc, o.IDObjectType
        FROM Doc d
        JOIN Object o ON o.IDObject = d.IDDoc
        LEFT JOIN DocContactRole rc ON rc.IDDoc = d.IDDoc AND rc.IDDocContactRoleType = 3010
        LEFT JOIN Contact cc ON cc.IDContact = rc.IDContact
        LEFT JOIN DocContactRole rv ON rv.IDDoc = d.IDDoc AND rv.IDDocContactRoleType = 3200
        LEFT JOIN ContactVehicle cv ON cv.IDContact = rv.IDContact
        WHERE (IDOwner IS NULL OR d.IDOwnerCompany = IDOwner)
          AND (IDBranch IS NULL OR d.IDOwnerBranch = IDBranch)
          AND (IDStateTable IS NULL OR o.IDState IN (SELECT j.id FROM JSON_TABLE(IDStateTable, '$[*]' COLUMNS (id INT PATH '$')) j))
          AND (IDObjectTypeTable IS NULL OR o.IDObjectType IN (SELECT j.id FROM JSON_TABLE(IDObjectTypeTable, '$[*]' COLUMNS (id INT PATH '$')) j))
          AND (NOT HasWorkPlan OR EXISTS (SELECT 1 FROM WorkPlan w WHERE w.IDDoc = d.IDDoc AND w.IDState >= 0))
          AND (d.DocNumber LIKE vPattern OR cv.SPZ LIKE vPattern OR rc.ContactName LIKE vPattern OR cc.Name LIKE vPattern)) x;
END //

-- Stores in the goods of a line supplied by an external supplier: once, the line's amount is booked into the stock of its
-- store and the line's web shop state becomes StoredIn; answers the state.
CREATE PROCEDURE pStoreIn_SupplierExternal_I(IN IDFlow INT, IN IDUser INT, OUT B2CFlowStateCode VARCHAR(50))
BEGIN
  INSERT INTO StoreItem (IDStore, IDBranch, StoreCode, IDStoreRole, IDItem, Amount)
    SELECT f.IDStore, d.IDOwnerBranch, (SELECT s.StoreCode FROM StoreItem s WHERE s.IDStore = f.IDStore LIMIT 1),
      (SELECT s.IDStoreRole FROM StoreItem s WHERE s.IDStore = f.IDStore LIMIT 1), f.IDItem, f.Amount
    FROM Flow f JOIN Doc d ON d.IDDoc = f.IDDoc
    WHERE f.IDFlow = IDFlow AND f.IDStore IS NOT NULL AND NOT (f.B2CFlowStateCode <=> 'StoredIn')
  ON DUPLICATE KEY UPDATE Amount = StoreItem.Amount + VALUES(Amount);
  UPDATE Flow f JOIN Object o ON o.IDObject = f.IDFlow
    SET f.B2CFlowStateCode = 'StoredIn', o.Version = o.Version + 1, o.IDUserUpdate = IDUser, o.UpdateTime = NOW()
  WHERE f.IDFlow = IDFlow AND f.IDStore IS NOT NULL AND NOT (f.B2CFlowStateCode <=> 'StoredIn');
  SET B2CFlowStateCode = (SELECT f.B2CFlowStateCode FROM Flow f WHERE f.IDFlow = IDFlow);
END //

-- Queues the links from the partner whose type the table (a JSON array) lists.
CREATE PROCEDURE pPartnerLink_B2BQueue_I(IN IDPartnerLinkTypeTable TEXT, IN IDPartnerFrom INT)
BEGIN
  INSERT INTO PartnerLinkB2BQueue (IDPartnerLink)
  SELECT l.IDPartnerLink FROM PartnerLink l
  WHERE l.IDPartnerFrom = IDPartnerFrom
    AND l.IDPartnerLinkType IN (SELECT j.id FROM JSON_TABLE(IDPartnerLinkTypeTable, '$[*]' COLUMNS (id INT PATH '$')) j);
END //

-- Queues the links of the vehicles (3201, vehicle to owner) that the partner owns.
CREATE PROCEDURE pPartnerVehicleOwner_B2BQueue_I(IN IDPartner INT)
BEGIN
  INSERT INTO PartnerLinkB2BQueue (IDPartnerLink)
  SELECT l.IDPartnerLink FROM PartnerLink l WHERE l.IDPartnerLinkType = 3201 AND l.IDPartnerTo = IDPartner;
END //

-- The service items (2010, 2011) of a (vehicle) catalogue entry.
CREATE PROCEDURE pVehicleService_ID_S(IN IDCatalog INT)
BEGIN
  SELECT i.IDItem FROM Item i WHERE i.IDCatalog = IDCatalog AND i.IDObjectType IN (2010, 2011) ORDER BY i.IDItem;
END //

-- External ids: those listed in the XML by type code and value (SelectMode B2BPartnerID) or by type code and object id (ObjectID).
CREATE PROCEDURE pNDObjectB2BPartnerID_S(IN B2BPartnerIDsXml TEXT, IN SelectMode VARCHAR(20), IN IncludeDeleted TINYINT(1))
BEGIN
  DECLARE i INT DEFAULT 1;
  DECLARE n INT DEFAULT ExtractValue(B2BPartnerIDsXml, 'count(/B2BPartnerIDList/*)');
  DROP TEMPORARY TABLE IF EXISTS tB2BPartnerID;
  CREATE TEMPORARY TABLE tB2BPartnerID (Code VARCHAR(50), Value VARCHAR(100));
  WHILE i <= n DO
    INSERT INTO tB2BPartnerID VALUES (ExtractValue(B2BPartnerIDsXml, '/B2BPartnerIDList/*[$i]/Code'), ExtractValue(B2BPartnerIDsXml, '/B2BPartnerIDList/*[$i]/Value'));
    SET i = i + 1;
  END WHILE;
  SELECT DISTINCT b.IDObject, b.IDState, b.Version, b.IDB2BPartnerIDType, t.Code AS B2BPartnerTypeCode, b.Value
  FROM NDObjectB2BPartnerID b
  JOIN B2BPartnerIDType t ON t.IDB2BPartnerIDType = b.IDB2BPartnerIDType
  JOIN tB2BPartnerID x ON x.Code = t.Code AND IF(SelectMode = 'ObjectID', x.Value = b.IDObject, x.Value = b.Value)
  WHERE IncludeDeleted OR b.IDState >= 0
  ORDER BY b.IDObject, b.IDB2BPartnerIDType;
  DROP TEMPORARY TABLE tB2BPartnerID;
END //


-- Lines of the documents of a vehicle (role 3200), of one owner unless IDOwner is NULL; newest document first.
CREATE PROCEDURE pPartnerVehicleFlowItemInfo_S(IN IDContactVehicle INT, IN IDOwner INT, IN IDLanguage INT)
BEGIN
  SELECT f.IDFlow, d.IDDoc, d.IDOwnerBranch AS IDBranch, d.DocNumber, tn.Text AS DocNote, ti.Text AS DocNoteInternal,
         d.DocDate, d.KMState AS DocKMState, f.Amount, f.IDItem, i.Code AS ItemCode, i.Name AS ItemName, un.Code AS UnitCode,
         f.PriceTotalExclVAT, f.PriceTotalInclVAT
  FROM DocContactRole r
  JOIN Doc d ON d.IDDoc = r.IDDoc
  JOIN Flow f ON f.IDDoc = d.IDDoc
  JOIN Item i ON i.IDItem = f.IDItem
  LEFT JOIN Unit un ON un.IDUnit = i.IDUnit
  LEFT JOIN DocText tn ON tn.IDDoc = d.IDDoc AND tn.IDTextType = 10010
  LEFT JOIN DocText ti ON ti.IDDoc = d.IDDoc AND ti.IDTextType = 10020
  WHERE r.IDDocContactRoleType = 3200 AND r.IDContact = IDContactVehicle
    AND (IDOwner IS NULL OR d.IDOwnerCompany = IDOwner)
  ORDER BY d.DocDate DESC, d.IDDoc DESC, f.RowNumber;
END //


-- Vehicle partners (3200) whose vehicle's technical inspection (STK) falls on the date: the vehicle, its driver
-- (PartnerVehicleLink) and owner (its 3201 link) with the code and language of the owner's country, the partner's owner
-- company and the branch that keeps the vehicle.
CREATE PROCEDURE pVehicleSTKNotification_S(IN STKDate DATE)
BEGIN
  SELECT cv.IDContact AS IDVehicle, cv.SPZ, cv.STKDate,
         (SELECT p.Value FROM ContactPhone p WHERE p.IDContact = dp.IDContact ORDER BY p.IDContactPhoneType DESC LIMIT 1) AS VehicleDriverPhone,
         (SELECT a.Value FROM ContactAddressNet a WHERE a.IDContact = dp.IDContact AND a.IDContactAddressNetType = 1) AS VehicleDriverEmail,
         op.IDContact AS IDVehicleOwner,
         (SELECT MIN(x.Value) FROM NDObjectB2BPartnerID x WHERE x.IDObject = op.IDContact AND x.IDState >= 0) AS VehicleOwnerB2BID,
         oc.Name AS VehicleOwnerName, ope.FirstName AS VehicleOwnerFirstName, ope.LastName AS VehicleOwnerLastName,
         IF(occ.IDContact IS NULL, NULL, oc.Name) AS VehicleOwnerCompanyName, occ.NumID AS VehicleOwnerNumID, oco.Code AS VehicleOwnerCountryCode,
         (SELECT a.Value FROM ContactAddressNet a WHERE a.IDContact = op.IDContact AND a.IDContactAddressNetType = 1) AS VehicleOwnerEmail,
         (SELECT p.Value FROM ContactPhone p WHERE p.IDContact = op.IDContact ORDER BY p.IDContactPhoneType DESC LIMIT 1) AS VehicleOwnerPhone,
         vp.IDOwner AS IDOwnerCompany, b.Name AS OwnerBranchName,
         (SELECT p.Value FROM ContactPhone p WHERE p.IDContact = b.IDContact AND p.IDContactPhoneType = 1) AS OwnerBranchPhone,
         oco.IDLanguage
  FROM ContactVehicle cv
  JOIN Contact c ON c.IDContact = cv.IDContact
  JOIN Partner vp ON vp.IDContact = cv.IDContact AND vp.IDObjectType = 3200 AND vp.IDState >= 0
  LEFT JOIN Contact b ON b.IDContact = c.IDContactParent
  LEFT JOIN PartnerVehicleLink vl ON vl.IDPartner = vp.IDPartner
  LEFT JOIN Partner dp ON dp.IDPartner = vl.IDPartnerDriver
  LEFT JOIN PartnerLink ol ON ol.IDPartnerFrom = vp.IDPartner AND ol.IDPartnerLinkType = 3201
  LEFT JOIN Partner op ON op.IDPartner = ol.IDPartnerTo
  LEFT JOIN Contact oc ON oc.IDContact = op.IDContact
  LEFT JOIN ContactPerson ope ON ope.IDContact = op.IDContact
  LEFT JOIN ContactCompany occ ON occ.IDContact = op.IDContact
  LEFT JOIN Country oco ON oco.IDCountry = occ.IDCountry
  WHERE cv.STKDate = STKDate
  ORDER BY cv.SPZ, vp.IDOwner;
END //

-- The dial "B2BPartnerIDTypeX".
CREATE PROCEDURE pB2BPartnerIDTypeX_S()
BEGIN
  SELECT t.IDB2BPartnerIDType AS ID, t.Code, t.Name FROM B2BPartnerIDType t ORDER BY t.Code;
END //

-- Tyre sizes of items ("205/55 R16") whose digits (width, profile, rim without R: "2055516") begin with PropString.
CREATE PROCEDURE pItemPneuDimension_S(IN PropString VARCHAR(50))
BEGIN
  SELECT DISTINCT CONCAT(w.Code, '/', f.Code, ' ', r.Code) AS PropText
  FROM ItemPropValue iw
    JOIN PropValue w ON w.IDPropValue = iw.IDPropValue JOIN Prop pw ON pw.IDProp = w.IDProp AND pw.Code = 'Sirka'
    JOIN ItemPropValue iff ON iff.IDItem = iw.IDItem JOIN PropValue f ON f.IDPropValue = iff.IDPropValue JOIN Prop pf ON pf.IDProp = f.IDProp AND pf.Code = 'Profil'
    JOIN ItemPropValue ir ON ir.IDItem = iw.IDItem JOIN PropValue r ON r.IDPropValue = ir.IDPropValue JOIN Prop pr ON pr.IDProp = r.IDProp AND pr.Code = 'RafekPneu'
  WHERE CONCAT(w.Code, f.Code, TRIM(LEADING 'R' FROM r.Code)) LIKE CONCAT(COALESCE(PropString, ''), '%')
  ORDER BY PropText;
END //

-- Values of the property PropCode that tyres of the size have (a size part not given does not narrow).
CREATE PROCEDURE pItemPneuPropValue_S(IN PropCode VARCHAR(50), IN Width VARCHAR(50), IN Profile VARCHAR(50), IN Dimension VARCHAR(50))
BEGIN
  SELECT DISTINCT v.IDPropValue, v.Code, v.Name
  FROM PropValue v
    JOIN Prop p ON p.IDProp = v.IDProp AND p.Code = PropCode
    JOIN ItemPropValue iv ON iv.IDPropValue = v.IDPropValue
  WHERE (COALESCE(Width, '') = '' OR EXISTS (SELECT 1 FROM ItemPropValue x JOIN PropValue xv ON xv.IDPropValue = x.IDPropValue JOIN Prop xp ON xp.IDProp = xv.IDProp AND xp.Code = 'Sirka' WHERE x.IDItem = iv.IDItem AND xv.Code = Width))
    AND (COALESCE(Profile, '') = '' OR EXISTS (SELECT 1 FROM ItemPropValue x JOIN PropValue xv ON xv.IDPropValue = x.IDPropValue JOIN Prop xp ON xp.IDProp = xv.IDProp AND xp.Code = 'Profil' WHERE x.IDItem = iv.IDItem AND xv.Code = Profile))
    AND (COALESCE(Dimension, '') = '' OR EXISTS (SELECT 1 FROM ItemPropValue x JOIN PropValue xv ON xv.IDPropValue = x.IDPropValue JOIN Prop xp ON xp.IDProp = xv.IDProp AND xp.Code = 'RafekPneu' WHERE x.IDItem = iv.IDItem AND xv.Code = Dimension))
  ORDER BY v.Code;
END //

DELIMITER ;
