-- Work plans and work flags (Sale/WorkPlanCollection, WorkPlanUpdate, WorkPlanFlagUpdate, OrderOutOpenedForVehicleExists).
DELIMITER //

-- Plans of the branch's work sources of the given type that touch the days DateFrom..DateTill, with their document.
CREATE PROCEDURE pWorkPlan_GPD_S(IN IDOwner INT, IN IDBranch INT, IN IDWorkSourceType INT, IN DateFrom DATETIME, IN DateTill DATETIME, IN LanguageCode VARCHAR(10))
BEGIN
  SELECT w.IDWorkPlan, w.IDWorkRequirement, w.IDWorkType, w.IDWorkSource, w.Description, w.DateTimeFrom, w.DateTimeTill,
    w.IDDoc, od.IDState AS IDStateDoc, d.DocNumber, COALESCE(f.Flag, 0) AS DocFlag,
    n.Text AS DocNote, ni.Text AS DocNoteInternal, od.IDUserCreate AS IDUserCreateDoc, u.UserFull AS DocUserCreateName,
    od.CreateTime AS DocCreateTime, w.IDFlow, ofl.IDState AS IDStateFlow, fl.RowNumber,
    vr.IDContact AS IDContactVehicle, cr.IDContact AS IDContactCustomer, COALESCE(cr.ContactName, c.Name) AS CustomerName,
    v.SPZ, v.BrandName AS VehicleBrandName, dc.Name AS VehicleDriverName,
    (SELECT p.Value FROM ContactPhone p WHERE p.IDContact = dc.IDContact ORDER BY p.IDContactPhoneType DESC LIMIT 1) AS VehicleDriverPhone,
    (SELECT GROUP_CONCAT(DISTINCT l.Name ORDER BY l.Name SEPARATOR ', ') FROM FlowStoreExternal s JOIN Contact l ON l.IDContact = s.IDContactLocation
      WHERE s.IDDoc = w.IDDoc AND s.IDStoreExternalType = 10) AS StoreLocationSummary,
    v.KMState AS DocKMState,
    (w.IDFlow IS NOT NULL AND w.IDWorkPlan = (SELECT MAX(w2.IDWorkPlan) FROM WorkPlan w2 WHERE w2.IDFlow = w.IDFlow AND w2.IDState > -1)) AS IsCurrentFlowWorkPlan,
    wc.Name AS WorkSourceName, w.Name AS WorkTypeName
  FROM WorkPlan w
  JOIN WorkSource ws ON ws.IDWorkSource = w.IDWorkSource
  JOIN Contact wc ON wc.IDContact = ws.IDContact
  LEFT JOIN Doc d ON d.IDDoc = w.IDDoc
  LEFT JOIN Object od ON od.IDObject = w.IDDoc
  LEFT JOIN `User` u ON u.IDUser = od.IDUserCreate
  LEFT JOIN ObjectFlag f ON f.IDObject = w.IDDoc
  LEFT JOIN DocText n ON n.IDDoc = w.IDDoc AND n.IDTextType = 10010
  LEFT JOIN DocText ni ON ni.IDDoc = w.IDDoc AND ni.IDTextType = 10020
  LEFT JOIN Flow fl ON fl.IDFlow = w.IDFlow
  LEFT JOIN Object ofl ON ofl.IDObject = w.IDFlow
  LEFT JOIN DocContactRole cr ON cr.IDDoc = w.IDDoc AND cr.IDDocContactRoleType = 3010
  LEFT JOIN Contact c ON c.IDContact = cr.IDContact
  LEFT JOIN DocContactRole vr ON vr.IDDoc = w.IDDoc AND vr.IDDocContactRoleType = 3200
  LEFT JOIN ContactVehicle v ON v.IDContact = vr.IDContact
  LEFT JOIN Contact dc ON dc.IDContact = v.IDContactDriver
  WHERE ws.IDBranch = IDBranch AND w.IDState > -1
    AND (IDWorkSourceType IS NULL OR ws.IDWorkSourceType = IDWorkSourceType)
    AND (d.IDDoc IS NULL OR IDOwner IS NULL OR d.IDOwnerCompany = IDOwner)
    AND (DateFrom IS NULL OR w.DateTimeTill >= DATE(DateFrom))
    AND (DateTill IS NULL OR w.DateTimeFrom < DATE(DateTill) + INTERVAL 1 DAY)
  ORDER BY w.DateTimeFrom, w.IDWorkPlan;
END //

-- Inserts (no IDWorkPlan) or updates the plan of a document line; tells whether its work source is
-- booked by another plan at that time and whether the line has more plans.
CREATE PROCEDURE pFlowWorkPlan_IU(IN IDDoc INT, IN IDUser INT, IN IDFlow INT, IN RowNumber INT, IN IDWorkRequirement INT,
  INOUT IDWorkPlan INT, IN IDWorkType INT, IN Code VARCHAR(50), IN Name VARCHAR(200), IN Description VARCHAR(500),
  IN IDWorkSource INT, IN DateTimeFrom DATETIME, IN DateTimeTill DATETIME, IN IDState INT,
  OUT HasConflict TINYINT(1), OUT HasMoreFlowWorkPlans TINYINT(1))
BEGIN
  IF IDWorkPlan IS NULL THEN
    INSERT INTO WorkPlan (IDWorkRequirement, IDState, IDDoc, IDFlow, IDWorkType, IDWorkSource, Code, Name, Description, DateTimeFrom, DateTimeTill)
    VALUES (IDWorkRequirement, COALESCE(IDState, 0), IDDoc, IDFlow, IDWorkType, IDWorkSource, Code, Name, Description, DateTimeFrom, DateTimeTill);
    SET IDWorkPlan = LAST_INSERT_ID();
  ELSE
    UPDATE WorkPlan w SET w.IDWorkRequirement = IDWorkRequirement, w.IDState = COALESCE(IDState, 0), w.IDDoc = IDDoc, w.IDFlow = IDFlow,
      w.IDWorkType = IDWorkType, w.IDWorkSource = IDWorkSource, w.Code = Code, w.Name = Name, w.Description = Description,
      w.DateTimeFrom = DateTimeFrom, w.DateTimeTill = DateTimeTill
    WHERE w.IDWorkPlan = IDWorkPlan;
  END IF;
  SET HasConflict = EXISTS (SELECT 1 FROM WorkPlan w WHERE w.IDWorkSource = IDWorkSource AND w.IDWorkPlan <> IDWorkPlan
    AND w.IDState > -1 AND w.DateTimeFrom < DateTimeTill AND w.DateTimeTill > DateTimeFrom);
  SET HasMoreFlowWorkPlans = IDFlow IS NOT NULL AND (SELECT COUNT(*) FROM WorkPlan w WHERE w.IDFlow = IDFlow AND w.IDState > -1) > 1;
END //

-- Writes a text of a document; an empty text deletes it.
CREATE PROCEDURE pDocText_IUD(IN IDDoc INT, IN IDTextType INT, IN Text TEXT)
BEGIN
  IF Text IS NULL OR Text = '' THEN
    DELETE t FROM DocText t WHERE t.IDDoc = IDDoc AND t.IDTextType = IDTextType;
  ELSE
    INSERT INTO DocText (IDDoc, IDTextType, Text) VALUES (IDDoc, IDTextType, Text) ON DUPLICATE KEY UPDATE Text = VALUES(Text);
  END IF;
END //

-- Records a change of an object: next version, who and when; refused when the version read is no longer current.
CREATE PROCEDURE pObject_U(IN IDObject INT, IN IDUser INT, IN Version INT)
BEGIN
  UPDATE Object o SET o.Version = o.Version + 1, o.IDUserUpdate = IDUser, o.UpdateTime = NOW()
  WHERE o.IDObject = IDObject AND o.Version = Version;
  IF ROW_COUNT() = 0 THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'The object has been changed by another user.';
  END IF;
END //

-- Before an order's new flag is written: the same step as the order's own save (db/80_orders.sql).
CREATE PROCEDURE pOrderOut_GPD_Before_I(IN IDDoc INT, IN FlagNewValue INT)
BEGIN
  CALL pOrderOut_BELSADEX_Before_I(IDDoc, FlagNewValue);
END //

-- Sets the whole flag of an object.
CREATE PROCEDURE pObjectFlag_Reset(IN IDObject INT, IN Flag INT)
BEGIN
  INSERT INTO ObjectFlag (IDObject, Flag) VALUES (IDObject, Flag) ON DUPLICATE KEY UPDATE Flag = VALUES(Flag);
END //

-- The latest open (state 0) workshop order of the vehicle in the branch: its id and "number (date)".
CREATE PROCEDURE pOrderOutOpened_ForVehicle_Exists(IN IDContactVehicle INT, IN IDBranch INT, OUT IDDoc INT, OUT DocData VARCHAR(255))
BEGIN
  SELECT d.IDDoc, CONCAT(d.DocNumber, ' (', DATE_FORMAT(d.DocDate, '%d.%m.%Y'), ')') INTO IDDoc, DocData
  FROM Doc d
  JOIN Object o ON o.IDObject = d.IDDoc
  JOIN DocContactRole r ON r.IDDoc = d.IDDoc AND r.IDDocContactRoleType = 3200
  WHERE r.IDContact = IDContactVehicle AND d.IDOwnerBranch = IDBranch AND d.IDDocType = 10003 AND o.IDState = 0
  ORDER BY d.DocDate DESC, d.IDDoc DESC LIMIT 1;
END //

DELIMITER ;
