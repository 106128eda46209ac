-- Contacts, vehicles, partner roles and texts, vehicle links, workplaces (Core.Contact, Contact/*).
INSERT INTO PartnerType (IDContactType, IDObjectType) VALUES (1200, 3200), (1003, 3010), (1003, 3100);
INSERT INTO PartnerTextType (IDTextType, Name) VALUES (10, 'Note');

DELIMITER //

-- Object row of a contact: inserted when IDObject is not set (or negative), else its version is checked and bumped.
CREATE PROCEDURE pObject_IU(INOUT IDObject INT, IN IDObjectType INT, IN IDState INT, IN IDUser INT, INOUT Version INT)
BEGIN
  IF IDObject IS NULL OR IDObject < 0 THEN
    INSERT INTO Object (IDObjectType, IDState, IDUserCreate) VALUES (IDObjectType, COALESCE(IDState, 0), IDUser);
    SET IDObject = LAST_INSERT_ID(), Version = 1;
  ELSE
    CALL pObject_U(IDObject, IDUser, Version);
    SET Version = Version + 1;
  END IF;
END //

CREATE PROCEDURE pObjectState_U(IN IDObject INT, IN IDState INT, IN IDUser INT, INOUT Version INT)
BEGIN
  UPDATE Object o SET o.IDState = IDState, o.Version = o.Version + 1, o.IDUserUpdate = IDUser, o.UpdateTime = NOW()
  WHERE o.IDObject = IDObject AND o.Version = Version;
  IF ROW_COUNT() = 0 THEN SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'The object was changed by someone else.'; END IF;
  SET Version = Version + 1;
END //

CREATE PROCEDURE pToolChangeLog_I(IN Code VARCHAR(100), IN IDUser INT)
BEGIN
  INSERT INTO ToolChangeLog (Code, IDUser) VALUES (Code, IDUser);
END //

CREATE PROCEDURE pContact_S(IN IDContact INT)
BEGIN
  SELECT c.IDContact, c.IDObjectType, o.IDState, c.Name, o.Version
  FROM Contact c JOIN Object o ON o.IDObject = c.IDContact
  WHERE c.IDContact = IDContact AND o.IDState >= 0;
END //

CREATE PROCEDURE pContact_IU(INOUT IDContact INT, IN IDObjectType INT, IN IDState INT, IN Name VARCHAR(200), IN IDUser INT, INOUT Version INT)
BEGIN
  CALL pObject_IU(IDContact, IDObjectType, IDState, IDUser, Version);
  IF EXISTS (SELECT 1 FROM Contact c WHERE c.IDContact = IDContact) THEN
    UPDATE Contact c SET c.Name = Name WHERE c.IDContact = IDContact;
  ELSE
    INSERT INTO Contact (IDContact, IDObjectType, Name) VALUES (IDContact, IDObjectType, Name);
  END IF;
END //

-- Deleting a contact marks its object deleted (state -1).
CREATE PROCEDURE pContact_D(IN IDContact INT, IN IDUser INT, IN Version INT)
BEGIN
  CALL pObjectState_U(IDContact, -1, IDUser, Version);
END //

CREATE PROCEDURE pContactVehicle_S(IN IDContact INT)
BEGIN
  SELECT c.IDContact, c.IDObjectType, o.IDState, c.Name, o.Version, v.SPZ, v.KMState
  FROM Contact c JOIN Object o ON o.IDObject = c.IDContact JOIN ContactVehicle v ON v.IDContact = c.IDContact
  WHERE c.IDContact = IDContact AND o.IDState >= 0;
END //

-- A vehicle's name is its plate; a changed KM state is dated today.
CREATE PROCEDURE pContactVehicle_IU(INOUT IDContact INT, IN IDObjectType INT, IN IDState INT, IN SPZ VARCHAR(20), IN KMState INT, IN IDUser INT, INOUT Version INT)
BEGIN
  CALL pContact_IU(IDContact, IDObjectType, IDState, SPZ, IDUser, Version);
  IF EXISTS (SELECT 1 FROM ContactVehicle v WHERE v.IDContact = IDContact) THEN
    UPDATE ContactVehicle v SET v.KMStateDate = IF(v.KMState <=> KMState, v.KMStateDate, CURDATE()), v.SPZ = SPZ, v.KMState = KMState
    WHERE v.IDContact = IDContact;
  ELSE
    INSERT INTO ContactVehicle (IDContact, SPZ, KMState, KMStateDate) VALUES (IDContact, SPZ, KMState, IF(KMState IS NULL, NULL, CURDATE()));
  END IF;
END //

CREATE PROCEDURE pContactVehicleInfo_S(IN IDContact INT)
BEGIN
  SELECT v.IDContact, v.SPZ FROM ContactVehicle v WHERE v.IDContact = IDContact;
END //

-- The roles of a contact type, with the contact's own at the owner; an existing contact without a role there has none.
CREATE PROCEDURE pPartner_S(IN IDContact INT, IN IDContactType INT, IN IDOwner INT, IN IDPartnerType INT, IN ForNew TINYINT)
BEGIN
  SELECT p.IDPartner, IDContact AS IDContact, t.IDObjectType, COALESCE(p.Selected, 0) AS Selected
  FROM PartnerType t
  LEFT JOIN Partner p ON NOT ForNew AND p.IDContact = IDContact AND p.IDObjectType = t.IDObjectType AND p.IDOwner = IDOwner
  WHERE t.IDContactType = IDContactType AND (IDPartnerType IS NULL OR t.IDObjectType = IDPartnerType)
    AND (ForNew OR EXISTS (SELECT 1 FROM Partner x WHERE x.IDContact = IDContact AND x.IDOwner = IDOwner))
  ORDER BY t.IDObjectType;
END //

-- A partner role: found by IDPartner or by contact, type and owner; inserted when missing, else its Selected is set.
CREATE PROCEDURE pPartner_IUD(IN IDContact INT, IN IDObjectType INT, IN IDOwner INT, IN Selected TINYINT, INOUT IDPartner INT)
BEGIN
  IF IDPartner IS NULL THEN
    SET IDPartner = (SELECT p.IDPartner FROM Partner p
                     WHERE p.IDContact = IDContact AND p.IDObjectType = IDObjectType AND p.IDOwner = IDOwner LIMIT 1);
  END IF;
  IF IDPartner IS NULL THEN
    INSERT INTO Partner (IDContact, IDObjectType, IDOwner, Selected) VALUES (IDContact, IDObjectType, IDOwner, Selected);
    SET IDPartner = LAST_INSERT_ID();
  ELSE
    UPDATE Partner p SET p.Selected = Selected WHERE p.IDPartner = IDPartner;
  END IF;
END //

CREATE PROCEDURE pPartnerBizCond_IU(IN IDPartner INT, IN IDObjectType INT, IN IDCurrency INT, IN IDPaymentType INT, IN IDPayType INT)
BEGIN
  REPLACE INTO PartnerBizCond (IDPartner, IDObjectType, IDCurrency, IDPaymentType, IDPayType)
  VALUES (IDPartner, IDObjectType, IDCurrency, IDPaymentType, IDPayType);
END //

CREATE PROCEDURE pPartnerText_S(IN IDContact INT)
BEGIN
  SELECT tt.IDTextType, t.Text
  FROM PartnerTextType tt LEFT JOIN PartnerText t ON t.IDContact = IDContact AND t.IDTextType = tt.IDTextType
  ORDER BY tt.IDTextType;
END //

CREATE PROCEDURE pPartnerText_IU(IN IDContact INT, IN IDTextType INT, IN Text TEXT)
BEGIN
  REPLACE INTO PartnerText (IDContact, IDTextType, Text) VALUES (IDContact, IDTextType, Text);
END //

-- A person contact (drivers).
CREATE PROCEDURE pContactPerson_IU(INOUT IDContact INT, IN IDObjectType INT, IN Name VARCHAR(200), IN FirstName VARCHAR(100), IN LastName VARCHAR(100), IN IDUser INT, INOUT Version INT)
BEGIN
  CALL pContact_IU(IDContact, IDObjectType, NULL, Name, IDUser, Version);
  REPLACE INTO ContactPerson (IDContact, FirstName, LastName) VALUES (IDContact, FirstName, LastName);
END //

-- Phone or net address of a type: an empty value deletes it, else it is inserted or updated.
CREATE PROCEDURE pContactPhone_DIU(IN IDContact INT, IN IDContactPhoneType INT, IN Value VARCHAR(50))
BEGIN
  IF COALESCE(Value, '') = '' THEN
    DELETE FROM ContactPhone WHERE ContactPhone.IDContact = IDContact AND ContactPhone.IDContactPhoneType = IDContactPhoneType;
  ELSE
    REPLACE INTO ContactPhone (IDContact, IDContactPhoneType, Value) VALUES (IDContact, IDContactPhoneType, Value);
  END IF;
END //

CREATE PROCEDURE pContactAddressNet_DIU(IN IDContact INT, IN IDContactAddressNetType INT, IN Value VARCHAR(100))
BEGIN
  IF COALESCE(Value, '') = '' THEN
    DELETE FROM ContactAddressNet WHERE ContactAddressNet.IDContact = IDContact AND ContactAddressNet.IDContactAddressNetType = IDContactAddressNetType;
  ELSE
    REPLACE INTO ContactAddressNet (IDContact, IDContactAddressNetType, Value) VALUES (IDContact, IDContactAddressNetType, Value);
  END IF;
END //

-- Owner, operator and driver of a vehicle partner (one row even when none is set).
CREATE PROCEDURE pPartnerVehicleLink_S(IN IDPartner INT)
BEGIN
  SELECT p.IDPartner,
    ol.IDPartnerTo AS IDPartnerOwner, po.IDContact AS IDContactOwner, co.IDObjectType AS IDContactTypeOwner, co.Name AS OwnerName,
    l.IDPartnerOperator, pp.IDContact AS IDContactOperator, cp.IDObjectType AS IDContactTypeOperator, cp.Name AS OperatorName,
    l.IDPartnerDriver, pd.IDContact AS IDContactDriver, cd.IDObjectType AS IDContactTypeDriver, cd.Name AS DriverName,
    d.FirstName AS DriverFirstName, d.LastName AS DriverLastName, ph.Value AS DriverPhone, em.Value AS DriverEmail, od.Version AS DriverVersion
  FROM Partner p
  LEFT JOIN PartnerVehicleLink l ON l.IDPartner = p.IDPartner
  LEFT JOIN PartnerLink ol ON ol.IDPartnerFrom = p.IDPartner AND ol.IDPartnerLinkType = 3201
  LEFT JOIN Partner po ON po.IDPartner = ol.IDPartnerTo LEFT JOIN Contact co ON co.IDContact = po.IDContact
  LEFT JOIN Partner pp ON pp.IDPartner = l.IDPartnerOperator LEFT JOIN Contact cp ON cp.IDContact = pp.IDContact
  LEFT JOIN Partner pd ON pd.IDPartner = l.IDPartnerDriver LEFT JOIN Contact cd ON cd.IDContact = pd.IDContact
  LEFT JOIN Object od ON od.IDObject = pd.IDContact
  LEFT JOIN ContactPerson d ON d.IDContact = pd.IDContact
  LEFT JOIN ContactPhone ph ON ph.IDContact = pd.IDContact AND ph.IDContactPhoneType = 2
  LEFT JOIN ContactAddressNet em ON em.IDContact = pd.IDContact AND em.IDContactAddressNetType = 1
  WHERE p.IDPartner = IDPartner;
END //

-- Saves operator and driver (removed when neither is set), the owner as the vehicle's 3201 link (moved to a new owner,
-- removed when none is set) and the vehicle's driver contact that reports and work plans read.
CREATE PROCEDURE pPartnerVehicleLink_IUD(IN IDPartner INT, IN IDPartnerOwner INT, IN IDPartnerOperator INT, IN IDPartnerDriver INT)
BEGIN
  IF IDPartnerOperator IS NULL AND IDPartnerDriver IS NULL THEN
    DELETE FROM PartnerVehicleLink WHERE PartnerVehicleLink.IDPartner = IDPartner;
  ELSE
    REPLACE INTO PartnerVehicleLink (IDPartner, IDPartnerOperator, IDPartnerDriver) VALUES (IDPartner, IDPartnerOperator, IDPartnerDriver);
  END IF;
  IF IDPartnerOwner IS NULL THEN
    DELETE FROM PartnerLink WHERE PartnerLink.IDPartnerLinkType = 3201 AND PartnerLink.IDPartnerFrom = IDPartner;
  ELSEIF EXISTS (SELECT 1 FROM PartnerLink l WHERE l.IDPartnerLinkType = 3201 AND l.IDPartnerFrom = IDPartner) THEN
    UPDATE PartnerLink l SET l.IDPartnerTo = IDPartnerOwner WHERE l.IDPartnerLinkType = 3201 AND l.IDPartnerFrom = IDPartner;
  ELSE
    INSERT INTO PartnerLink (IDPartnerLinkType, IDPartnerFrom, IDPartnerTo) VALUES (3201, IDPartner, IDPartnerOwner);
  END IF;
  UPDATE ContactVehicle v JOIN Partner p ON p.IDContact = v.IDContact
  SET v.IDContactDriver = (SELECT d.IDContact FROM Partner d WHERE d.IDPartner = IDPartnerDriver)
  WHERE p.IDPartner = IDPartner;
END //

-- Vehicles of the list, with their vehicle partner, note, stored tyres at the branch and last order at the owner.
CREATE PROCEDURE pPartnerVehicleInfo_S(IN IDContactTable TEXT, IN IDOwner INT, IN IDBranch INT)
BEGIN
  SELECT v.IDContact, v.SPZ, p.IDPartner, 0 AS IsSelected, t.Text AS Note,
    (SELECT COUNT(*) FROM FlowStoreExternal f JOIN Doc d ON d.IDDoc = f.IDDoc
      WHERE f.IDContactVehicle = v.IDContact AND f.IDStoreExternalType = 10 AND d.IDOwnerBranch = IDBranch
        AND NOT EXISTS (SELECT 1 FROM FlowStoreExternal x WHERE x.IDStoreDescriptorSource = f.IDStoreDescriptor)) AS VehicleStoredCount,
    (SELECT MAX(f.StoreTime) FROM FlowStoreExternal f JOIN Doc d ON d.IDDoc = f.IDDoc
      WHERE f.IDContactVehicle = v.IDContact AND f.IDStoreExternalType = 10 AND d.IDOwnerBranch = IDBranch
        AND NOT EXISTS (SELECT 1 FROM FlowStoreExternal x WHERE x.IDStoreDescriptorSource = f.IDStoreDescriptor)) AS VehicleStoredDate,
    (SELECT MAX(d.DocDate) FROM DocContactRole r JOIN Doc d ON d.IDDoc = r.IDDoc
      WHERE r.IDContact = v.IDContact AND r.IDDocContactRoleType = 3200 AND d.IDDocType = 10003 AND d.IDOwnerCompany = IDOwner) AS LastOrderOutDate
  FROM JSON_TABLE(IDContactTable, '$[*]' COLUMNS (ID INT PATH '$')) j
  JOIN ContactVehicle v ON v.IDContact = j.ID
  LEFT JOIN Partner p ON p.IDContact = v.IDContact AND p.IDObjectType = 3200 AND p.IDOwner = IDOwner
  LEFT JOIN PartnerText t ON t.IDContact = v.IDContact AND t.IDTextType = 10
  ORDER BY v.SPZ;
END //

-- The tyres stored (type 10) on the documents of an owner's branch (any branch when none), of one vehicle or all; a tyre
-- that a later row took over (IDStoreDescriptorSource: put back on the vehicle) is stored no more.
CREATE PROCEDURE pVehicleWheelStore_S(IN IDOwner INT, IN IDBranch INT, IN IDContact INT)
BEGIN
  SELECT f.IDStoreDescriptor, f.IDDoc, d.DocNumber, f.IDContactVehicle, v.SPZ,
    f.PneuDimension, f.PneuBrandModel, f.IDSeason, f.TreadDepth, f.StoreTime
  FROM FlowStoreExternal f
    JOIN Doc d ON d.IDDoc = f.IDDoc
    LEFT JOIN ContactVehicle v ON v.IDContact = f.IDContactVehicle
  WHERE f.IDStoreExternalType = 10 AND d.IDOwnerCompany = IDOwner
    AND NOT EXISTS (SELECT 1 FROM FlowStoreExternal x WHERE x.IDStoreDescriptorSource = f.IDStoreDescriptor)
    AND (IDBranch IS NULL OR d.IDOwnerBranch = IDBranch)
    AND (IDContact IS NULL OR f.IDContactVehicle = IDContact)
  ORDER BY v.SPZ, f.RowNumber;
END //

-- Vehicle data for an order, with its driver (or else owner) at the owner as the contact.
CREATE PROCEDURE pVehicleData_S(IN IDContactVehicle INT, IN IDOwner INT)
BEGIN
  SELECT v.IDContact AS IDContactVehicle, v.IDVehicleKind, v.KMState AS KM, v.KMStateDate, v.STKDate, v.SPZ,
    c.Name AS ContactName, ph.Value AS ContactPhone, em.Value AS ContactEmail,
    COALESCE(v.BrandName, '') AS BrandName, COALESCE(v.ModelSerieName, '') AS ModelSerieName, COALESCE(v.ModelName, '') AS ModelName
  FROM ContactVehicle v
  LEFT JOIN Partner p ON p.IDContact = v.IDContact AND p.IDObjectType = 3200 AND p.IDOwner = IDOwner
  LEFT JOIN PartnerVehicleLink l ON l.IDPartner = p.IDPartner
  LEFT JOIN PartnerLink ol ON ol.IDPartnerFrom = p.IDPartner AND ol.IDPartnerLinkType = 3201
  LEFT JOIN Partner pc ON pc.IDPartner = COALESCE(l.IDPartnerDriver, ol.IDPartnerTo)
  LEFT JOIN Contact c ON c.IDContact = pc.IDContact
  LEFT JOIN ContactPhone ph ON ph.IDContact = c.IDContact AND ph.IDContactPhoneType = 2
  LEFT JOIN ContactAddressNet em ON em.IDContact = c.IDContact AND em.IDContactAddressNetType = 1
  WHERE v.IDContact = IDContactVehicle;
END //

CREATE PROCEDURE pVehicleData_U(IN IDContactVehicle INT, IN SPZ VARCHAR(20), IN KM INT, IN KMStateDate DATE, IN STKDate DATE)
BEGIN
  UPDATE ContactVehicle v SET v.SPZ = SPZ, v.KMState = KM, v.KMStateDate = KMStateDate, v.STKDate = STKDate
  WHERE v.IDContact = IDContactVehicle;
  UPDATE Contact c SET c.Name = SPZ WHERE c.IDContact = IDContactVehicle;
END //

CREATE PROCEDURE pVehicleWorkPlaceEdit_S(IN IDContact INT)
BEGIN
  SELECT c.IDContact, c.IDObjectType, o.IDState, c.Name, o.Version,
    w.IDWorkSource, w.IDWorkSourceType, w.Sort, w.IDWorkTypeList, w.IDVehicleKindList, w.ReservationWorkDaysDelay, w.MaxTyreDimension
  FROM Contact c JOIN Object o ON o.IDObject = c.IDContact JOIN WorkSource w ON w.IDContact = c.IDContact
  WHERE c.IDContact = IDContact AND o.IDState >= 0;
END //

-- A new workplace is put under the user's first login branch (as sign-in picks it).
CREATE PROCEDURE pVehicleWorkPlaceEdit_IU(INOUT IDContact INT, IN IDObjectType INT, IN IDState INT, IN Name VARCHAR(200),
  INOUT IDWorkSource INT, IN IDWorkSourceType INT, IN Sort INT, IN IDWorkTypeList VARCHAR(500), IN IDVehicleKindList VARCHAR(500),
  IN ReservationWorkDaysDelay INT, IN MaxTyreDimension INT, IN IDUser INT, INOUT Version INT)
BEGIN
  DECLARE vOwner, vBranch INT;
  CALL pContact_IU(IDContact, IDObjectType, IDState, Name, IDUser, Version);
  IF IDWorkSource IS NULL THEN
    SELECT l.IDOwner, l.IDBranch INTO vOwner, vBranch FROM UserLogin l WHERE l.IDUser = IDUser ORDER BY l.IDOwner, l.IDBranch LIMIT 1;
    UPDATE Contact c SET c.IDOwner = vOwner, c.IDContactParent = vBranch WHERE c.IDContact = IDContact;
    INSERT INTO WorkSource (IDContact, IDWorkSourceType, IDBranch, IDState, Sort, IDWorkTypeList, IDVehicleKindList, ReservationWorkDaysDelay, MaxTyreDimension)
    VALUES (IDContact, IDWorkSourceType, vBranch, COALESCE(IDState, 0), Sort, IDWorkTypeList, IDVehicleKindList, ReservationWorkDaysDelay, MaxTyreDimension);
    SET IDWorkSource = LAST_INSERT_ID();
  ELSE
    UPDATE WorkSource w SET w.Sort = Sort, w.IDWorkTypeList = IDWorkTypeList, w.IDVehicleKindList = IDVehicleKindList,
      w.ReservationWorkDaysDelay = ReservationWorkDaysDelay, w.MaxTyreDimension = MaxTyreDimension
    WHERE w.IDWorkSource = IDWorkSource;
  END IF;
END //

CREATE PROCEDURE pWorkSource_State_U(IN IDWorkSource INT, IN IDState INT)
BEGIN
  UPDATE WorkSource w SET w.IDState = IDState WHERE w.IDWorkSource = IDWorkSource;
END //

DELIMITER ;
