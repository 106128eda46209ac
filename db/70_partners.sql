-- Partners: owner settings, position tree, company lookup, partner links, company partner.
CREATE TABLE OwnerSetting (
  IDOwner INT NOT NULL, Code VARCHAR(100) NOT NULL, Value INT NULL,
  PRIMARY KEY (IDOwner, Code)
);
-- Positions a partner can hold (tree by parent, by partner type) and those a contact holds.
CREATE TABLE PartnerPosition (
  IDPartnerPosition INT AUTO_INCREMENT PRIMARY KEY,
  IDPartnerPositionParent INT NULL, IDPartnerType INT NOT NULL, Name VARCHAR(200) NOT NULL
);
CREATE TABLE ContactPartnerPosition (
  IDContact INT NOT NULL, IDPartnerPosition INT NOT NULL,
  PRIMARY KEY (IDContact, IDPartnerPosition)
);

-- Partner roles of companies (customer).
INSERT INTO PartnerType (IDContactType, IDObjectType) VALUES (1005, 3010);

DELIMITER //

CREATE PROCEDURE pOwnerSetting_S(IN IDOwner INT, IN Code VARCHAR(100))
BEGIN
  SELECT s.Value FROM OwnerSetting s WHERE s.IDOwner = IDOwner AND s.Code = Code;
END //

CREATE PROCEDURE pPartnerPositionTree_S(IN IDContact INT)
BEGIN
  SELECT p.IDPartnerPosition, p.IDPartnerPositionParent, p.IDPartnerType, p.Name, (c.IDContact IS NOT NULL) AS Selected
  FROM PartnerPosition p
  LEFT JOIN ContactPartnerPosition c ON c.IDPartnerPosition = p.IDPartnerPosition AND c.IDContact = IDContact
  ORDER BY p.IDPartnerPosition;
END //

CREATE PROCEDURE pPartnerPositionTree_IU(IN IDContact INT, IN IDPartnerPosition INT, IN Selected TINYINT)
BEGIN
  IF Selected THEN
    INSERT IGNORE INTO ContactPartnerPosition (IDContact, IDPartnerPosition) VALUES (IDContact, IDPartnerPosition);
  ELSE
    DELETE FROM ContactPartnerPosition WHERE ContactPartnerPosition.IDContact = IDContact AND ContactPartnerPosition.IDPartnerPosition = IDPartnerPosition;
  END IF;
END //

-- Companies with the registration number in the country, with the owner's partner of the type when there is one.
CREATE PROCEDURE xPartnerSelectorCompany_S(IN IDOwner INT, IN IDObjectType INT, IN IDCountry INT, IN NumID VARCHAR(20))
BEGIN
  SELECT (SELECT MIN(p.IDPartner) FROM Partner p WHERE p.IDContact = c.IDContact AND p.IDOwner = IDOwner AND p.IDObjectType = IDObjectType AND p.IDState >= 0) AS IDPartner,
         c.IDContact, c.Name, cc.NumID, cc.NumTax, cc.City, cc.Street, cc.HouseNum, cc.ZIP,
         (SELECT ph.Value FROM ContactPhone ph WHERE ph.IDContact = c.IDContact AND ph.IDContactPhoneType = 1) AS Phone,
         (SELECT an.Value FROM ContactAddressNet an WHERE an.IDContact = c.IDContact AND an.IDContactAddressNetType = 1) AS Email
  FROM ContactCompany cc JOIN Contact c ON c.IDContact = cc.IDContact JOIN Object o ON o.IDObject = c.IDContact
  WHERE cc.NumID = NumID AND cc.IDCountry = IDCountry AND o.IDState >= 0
  ORDER BY c.Name, c.IDContact;
END //

-- Links of a partner: those to it (direction None, 0) and those from it (To, 1); the other side's partner and contact.
CREATE PROCEDURE pPartnerLink_GPD_S(IN IDPartner INT, IN Direction INT)
BEGIN
  SELECT l.IDPartnerLink, l.IDPartnerLinkType, l.IDPartnerFrom, l.IDPartnerTo, l.ContactVOISID,
         IF(l.IDPartnerTo = IDPartner, 0, 1) AS Direction,
         p.IDObjectType AS IDPartnerType, c.IDContact, c.IDObjectType AS IDContactType
  FROM PartnerLink l
  JOIN Partner p ON p.IDPartner = IF(l.IDPartnerTo = IDPartner, l.IDPartnerFrom, l.IDPartnerTo)
  JOIN Contact c ON c.IDContact = p.IDContact
  JOIN Object o ON o.IDObject = c.IDContact AND o.IDState >= 0
  WHERE (l.IDPartnerTo = IDPartner OR l.IDPartnerFrom = IDPartner)
    AND (Direction IS NULL OR IF(l.IDPartnerTo = IDPartner, 0, 1) = Direction)
  ORDER BY l.IDPartnerLink;
END //

-- Writes a link; an existing link of the same partners and type is kept (its VOIS id updated).
CREATE PROCEDURE pPartnerLink_BELSADEX_I(INOUT IDPartnerLink INT, IN IDPartnerLinkType INT, IN IDPartnerFrom INT, IN IDPartnerTo INT, IN ContactVOISID VARCHAR(50))
BEGIN
  IF IDPartnerLink IS NULL THEN
    SET IDPartnerLink = (SELECT MIN(l.IDPartnerLink) FROM PartnerLink l
                         WHERE l.IDPartnerLinkType = IDPartnerLinkType AND l.IDPartnerFrom = IDPartnerFrom AND l.IDPartnerTo = IDPartnerTo);
  END IF;
  IF IDPartnerLink IS NULL THEN
    INSERT INTO PartnerLink (IDPartnerLinkType, IDPartnerFrom, IDPartnerTo, ContactVOISID) VALUES (IDPartnerLinkType, IDPartnerFrom, IDPartnerTo, ContactVOISID);
    SET IDPartnerLink = LAST_INSERT_ID();
  ELSE
    UPDATE PartnerLink l SET l.ContactVOISID = ContactVOISID WHERE l.IDPartnerLink = IDPartnerLink;
  END IF;
END //

CREATE PROCEDURE pPartnerLink_D(IN IDPartnerLink INT)
BEGIN
  DELETE FROM PartnerLink WHERE PartnerLink.IDPartnerLink = IDPartnerLink;
END //

CREATE PROCEDURE pContactCompanyEdit_S(IN IDContact INT)
BEGIN
  SELECT c.IDContact, c.IDObjectType, o.IDState, c.Name, o.Version,
         cc.NumID, cc.NumTax, cc.IDCountry, cc.Street, cc.HouseNum, cc.City, cc.ZIP AS Zip
  FROM Contact c JOIN Object o ON o.IDObject = c.IDContact JOIN ContactCompany cc ON cc.IDContact = c.IDContact
  WHERE c.IDContact = IDContact AND o.IDState >= 0;
END //

-- Inserts a company (IDContact below zero) or updates it; the version goes up by one.
CREATE PROCEDURE pContactCompanyEdit_IU(INOUT IDContact INT, INOUT Version INT, IN IDObjectType INT, IN Name VARCHAR(200),
  IN NumID VARCHAR(20), IN NumTax VARCHAR(20), IN IDCountry INT, IN Street VARCHAR(200), IN HouseNum VARCHAR(20),
  IN City VARCHAR(200), IN Zip VARCHAR(20), IN IDUser INT)
BEGIN
  CALL pContact_IU(IDContact, IDObjectType, NULL, Name, IDUser, Version);
  INSERT INTO ContactCompany (IDContact, NumID, NumTax, IDCountry, Street, HouseNum, City, ZIP)
    VALUES (IDContact, NumID, NumTax, IDCountry, Street, HouseNum, City, Zip)
    ON DUPLICATE KEY UPDATE NumID = VALUES(NumID), NumTax = VALUES(NumTax), IDCountry = VALUES(IDCountry),
      Street = VALUES(Street), HouseNum = VALUES(HouseNum), City = VALUES(City), ZIP = VALUES(ZIP);
END //

CREATE PROCEDURE pContactPhone_S(IN IDContact INT)
BEGIN
  SELECT CASE p.IDContactPhoneType WHEN 1 THEN 'LINE' WHEN 2 THEN 'MOBILE' END AS Code, p.Value
  FROM ContactPhone p WHERE p.IDContact = IDContact ORDER BY p.IDContactPhoneType;
END //

-- Makes a contact a partner of the owner with business conditions.
CREATE PROCEDURE pPartnerInsert_I(IN IDOwner INT, IN IDContact INT, IN IDObjectType INT, IN IDUser INT,
  IN IDCurrency INT, IN IDPaymentType INT, IN IDPayType INT, OUT IDPartner INT)
BEGIN
  INSERT INTO Partner (IDContact, IDObjectType, IDOwner, Selected) VALUES (IDContact, IDObjectType, IDOwner, 1);
  SET IDPartner = LAST_INSERT_ID();
  INSERT INTO PartnerBizCond (IDPartner, IDObjectType, IDCurrency, IDPaymentType, IDPayType)
    VALUES (IDPartner, IDObjectType, IDCurrency, IDPaymentType, IDPayType);
END //

DELIMITER ;
