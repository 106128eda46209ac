-- Labels: the order label and the tyre-storage labels (Sale/OrderOutLabel, Sale/OrderOutFlowStoreExternalLabel).
DELIMITER //

-- The order with its customer (3010), vehicle (3200), first work plan, mechanic and notes (10010, 10020).
CREATE PROCEDURE pOrderOutLabel_S(IN IDDoc INT)
BEGIN
  SELECT d.IDDoc, d.DocNumber AS OrderOutNumber, COALESCE(cr.ContactName, c.Name) AS CustomerName,
    (SELECT p.Value FROM ContactPhone p WHERE p.IDContact = cr.IDContact ORDER BY p.IDContactPhoneType DESC LIMIT 1) AS CustomerPhone,
    (SELECT a.Value FROM ContactAddressNet a WHERE a.IDContact = cr.IDContact AND a.IDContactAddressNetType = 1) AS CustomerEmail,
    d.DocDate, v.SPZ, DATE(w.DateTimeFrom) AS WorkPlanDate, TIME(w.DateTimeFrom) AS WorkPlanTime,
    wc.Name AS WorkSourceName, n.Text AS DocNote, i.Text AS InternalNote
  FROM Doc d
  LEFT JOIN DocContactRole cr ON cr.IDDoc = d.IDDoc AND cr.IDDocContactRoleType = 3010
  LEFT JOIN Contact c ON c.IDContact = cr.IDContact
  LEFT JOIN DocContactRole vr ON vr.IDDoc = d.IDDoc AND vr.IDDocContactRoleType = 3200
  LEFT JOIN ContactVehicle v ON v.IDContact = vr.IDContact
  LEFT JOIN WorkPlan w ON w.IDWorkPlan = (SELECT w2.IDWorkPlan FROM WorkPlan w2 WHERE w2.IDDoc = d.IDDoc AND w2.IDState > -1 ORDER BY w2.DateTimeFrom LIMIT 1)
  LEFT JOIN WorkSource ws ON ws.IDWorkSource = w.IDWorkSource
  LEFT JOIN Contact wc ON wc.IDContact = ws.IDContact
  LEFT JOIN DocText n ON n.IDDoc = d.IDDoc AND n.IDTextType = 10010
  LEFT JOIN DocText i ON i.IDDoc = d.IDDoc AND i.IDTextType = 10020
  WHERE d.IDDoc = IDDoc;
END //

-- One row a stored tyre (type 10) of the document and/or of the given descriptors (JSON array); the owner is the
-- vehicle's (its 3201 link at the document's owner), else the customer; FlowStoreExternalCount is the number of the document's stored tyres.
CREATE PROCEDURE pOrderOutFlowStoreExternal_Label_S(IN IDDoc INT, IN IDStoreDescriptorTable TEXT)
BEGIN
  SELECT v.SPZ, f.StoreTime AS StoreDate, d.DocNumber, COALESCE(o.Name, cr.ContactName, c.Name) AS VehicleOwnerName,
    f.PneuDimension, f.PneuBrandModel, f.DiscTypeName, f.HasWheelCover, f.TreadDepth,
    l.Name AS ContactLocationCode, s.Code AS SeasonCode,
    (SELECT COUNT(*) FROM FlowStoreExternal f2 WHERE f2.IDDoc = f.IDDoc AND f2.IDStoreExternalType = 10) AS FlowStoreExternalCount
  FROM FlowStoreExternal f
  JOIN Doc d ON d.IDDoc = f.IDDoc
  LEFT JOIN DocContactRole cr ON cr.IDDoc = d.IDDoc AND cr.IDDocContactRoleType = 3010
  LEFT JOIN Contact c ON c.IDContact = cr.IDContact
  LEFT JOIN DocContactRole vr ON vr.IDDoc = d.IDDoc AND vr.IDDocContactRoleType = 3200
  LEFT JOIN ContactVehicle v ON v.IDContact = COALESCE(f.IDContactVehicle, vr.IDContact)
  LEFT JOIN Contact l ON l.IDContact = f.IDContactLocation
  LEFT JOIN Hierarchy s ON s.IDHierarchy = f.IDSeason
  LEFT JOIN Partner vp ON vp.IDContact = v.IDContact AND vp.IDObjectType = 3200 AND vp.IDOwner = d.IDOwnerCompany
  LEFT JOIN PartnerLink ol ON ol.IDPartnerFrom = vp.IDPartner AND ol.IDPartnerLinkType = 3201
  LEFT JOIN Partner op ON op.IDPartner = ol.IDPartnerTo LEFT JOIN Contact o ON o.IDContact = op.IDContact
  WHERE f.IDStoreExternalType = 10
    AND (IDDoc IS NULL OR f.IDDoc = IDDoc)
    AND (IDStoreDescriptorTable IS NULL OR f.IDStoreDescriptor IN
      (SELECT j.ID FROM JSON_TABLE(IDStoreDescriptorTable, '$[*]' COLUMNS (ID INT PATH '$')) j));
END //

DELIMITER ;
