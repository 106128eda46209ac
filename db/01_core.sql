-- Core tables: every object (contact, document, item, ...) has a row in Object; contacts, users and sessions.
CREATE TABLE Object (
  IDObject INT AUTO_INCREMENT PRIMARY KEY,
  IDObjectType INT NOT NULL,
  IDState INT NOT NULL DEFAULT 0,
  Version INT NOT NULL DEFAULT 1,
  IDUserCreate INT NULL,
  CreateTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  IDUserUpdate INT NULL,
  UpdateTime DATETIME NULL
);

-- Owners (1001), branches (1002), persons (1003), wheel stores (1004), vehicles (1200), workplaces (1300) ... ; IDContact is the IDObject.
CREATE TABLE Contact (
  IDContact INT PRIMARY KEY,
  IDObjectType INT NOT NULL,
  Name VARCHAR(200) NULL,
  IDOwner INT NULL,
  IDContactParent INT NULL,
  CONSTRAINT FK_Contact_Object FOREIGN KEY (IDContact) REFERENCES Object (IDObject)
);

-- A user is a person contact: IDUser is its IDContact.
CREATE TABLE `User` (
  IDUser INT PRIMARY KEY,
  Login VARCHAR(100) NOT NULL UNIQUE,
  PasswordHash CHAR(64) NULL,
  PIN VARCHAR(20) NULL UNIQUE,
  UserFull VARCHAR(200) NOT NULL,
  Debug TINYINT(1) NOT NULL DEFAULT 0,
  IDState INT NOT NULL DEFAULT 0,
  CONSTRAINT FK_User_Contact FOREIGN KEY (IDUser) REFERENCES Contact (IDContact)
);

-- Where a user may sign in: owner, branch and stock.
CREATE TABLE UserLogin (
  IDUser INT NOT NULL,
  IDOwner INT NOT NULL,
  IDBranch INT NOT NULL,
  IDStock INT NULL,
  PRIMARY KEY (IDUser, IDOwner, IDBranch),
  CONSTRAINT FK_UserLogin_User FOREIGN KEY (IDUser) REFERENCES `User` (IDUser)
);

CREATE TABLE `Session` (
  IDSession INT AUTO_INCREMENT PRIMARY KEY,
  IDUser INT NOT NULL,
  Token VARCHAR(64) NOT NULL UNIQUE,
  IDOwner INT NULL,
  IDBranch INT NULL,
  IDStock INT NULL,
  IP VARCHAR(50) NULL,
  HostName VARCHAR(100) NULL,
  SystemInfo VARCHAR(500) NULL,
  CreateTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  CONSTRAINT FK_Session_User FOREIGN KEY (IDUser) REFERENCES `User` (IDUser)
);

-- Work sources of a branch: mechanics (type 1010) and workplaces (other types); IDContact is the person or workplace.
CREATE TABLE WorkSource (
  IDWorkSource INT AUTO_INCREMENT PRIMARY KEY,
  IDContact INT NOT NULL,
  IDWorkSourceType INT NOT NULL,
  IDBranch INT NOT NULL,
  IDState INT NOT NULL DEFAULT 0,
  Sort INT NULL,
  IDWorkTypeList VARCHAR(500) NULL, IDVehicleKindList VARCHAR(500) NULL, ReservationWorkDaysDelay INT NULL, MaxTyreDimension INT NULL,
  CONSTRAINT FK_WorkSource_Contact FOREIGN KEY (IDContact) REFERENCES Contact (IDContact)
);

-- Flags of an object (bits), one row an object.
CREATE TABLE ObjectFlag (
  IDObject INT PRIMARY KEY,
  Flag INT NOT NULL DEFAULT 0
);

-- Contact details shared by the areas (companies, persons, vehicles).
CREATE TABLE ContactCompany (
  IDContact INT PRIMARY KEY,
  NumID VARCHAR(20) NULL, NumTax VARCHAR(20) NULL, IDCountry INT NULL,
  Street VARCHAR(200) NULL, HouseNum VARCHAR(20) NULL, City VARCHAR(200) NULL, ZIP VARCHAR(20) NULL
);
CREATE TABLE ContactPerson (
  IDContact INT PRIMARY KEY,
  FirstName VARCHAR(100) NULL, LastName VARCHAR(100) NULL
);
-- Phones (type 1 line, 2 mobile) and net addresses (type 1 e-mail) of contacts.
CREATE TABLE ContactPhone (
  IDContact INT NOT NULL, IDContactPhoneType INT NOT NULL, Value VARCHAR(50) NOT NULL,
  PRIMARY KEY (IDContact, IDContactPhoneType)
);
CREATE TABLE ContactAddressNet (
  IDContact INT NOT NULL, IDContactAddressNetType INT NOT NULL, Value VARCHAR(100) NOT NULL,
  PRIMARY KEY (IDContact, IDContactAddressNetType)
);
-- Vehicles (contact type 1200).
CREATE TABLE ContactVehicle (
  IDContact INT PRIMARY KEY,
  SPZ VARCHAR(20) NULL, IDVehicleKind INT NULL,
  KMState INT NULL, KMStateDate DATE NULL, STKDate DATE NULL,
  BrandName VARCHAR(100) NULL, ModelSerieName VARCHAR(100) NULL, ModelName VARCHAR(100) NULL,
  IDContactDriver INT NULL
);

-- A contact's roles at an owner (customer 3010, 3100, vehicle 3200, ...).
CREATE TABLE Partner (
  IDPartner INT AUTO_INCREMENT PRIMARY KEY,
  IDContact INT NOT NULL,
  IDObjectType INT NOT NULL,
  IDOwner INT NOT NULL,
  Selected TINYINT(1) NOT NULL DEFAULT 1,
  IDState INT NOT NULL DEFAULT 0
);
-- Links between partners (vehicle to owner 3201, ...): from one partner to another.
CREATE TABLE PartnerLink (
  IDPartnerLink INT AUTO_INCREMENT PRIMARY KEY,
  IDPartnerLinkType INT NOT NULL,
  IDPartnerFrom INT NOT NULL,
  IDPartnerTo INT NOT NULL,
  ContactVOISID VARCHAR(50) NULL
);

-- Documents (orders: IDDocType 10003 workshop order, ...); IDDoc is the IDObject, state and version in Object.
CREATE TABLE Doc (
  IDDoc INT PRIMARY KEY,
  IDDocType INT NOT NULL,
  IDOwnerCompany INT NOT NULL,
  IDOwnerBranch INT NOT NULL,
  DocNumber VARCHAR(50) NULL,
  DocDate DATE NOT NULL,
  IDCurrency INT NULL, IDPayType INT NULL, IDOrderingType INT NULL, IDTaxBizType INT NULL,
  DeliveryDate DATE NULL,
  XmlData TEXT NULL, PreliminaryRepairPrice DECIMAL(19,4) NULL,
  KMState INT NULL,
  DueDate DATE NULL, IDWebShop INT NULL, IsPickup TINYINT(1) NULL,
  CONSTRAINT FK_Doc_Object FOREIGN KEY (IDDoc) REFERENCES Object (IDObject)
);
-- Contacts of a document by role (customer 3010, vehicle 3200, ...).
CREATE TABLE DocContactRole (
  IDDocContactRole INT AUTO_INCREMENT PRIMARY KEY,
  IDDoc INT NOT NULL, IDDocContactRoleType INT NOT NULL, IDContact INT NOT NULL, ContactName VARCHAR(200) NULL,
  UNIQUE (IDDoc, IDDocContactRoleType)
);
-- Texts of a document by type (10010 note, 10020 internal note, 10040 vehicle state, ...).
CREATE TABLE DocText (
  IDDoc INT NOT NULL, IDTextType INT NOT NULL, Text TEXT NULL,
  PRIMARY KEY (IDDoc, IDTextType)
);
-- Further numbers of a document by type (10090 insurance number, ...).
CREATE TABLE DocNumber (
  IDDoc INT NOT NULL, IDDocNumberType INT NOT NULL, Number VARCHAR(100) NULL,
  PRIMARY KEY (IDDoc, IDDocNumberType)
);

-- Items (articles 2001, services, ...); IDItem is the IDObject.
CREATE TABLE Item (
  IDItem INT PRIMARY KEY,
  IDCatalog INT NULL,
  IDObjectType INT NOT NULL,
  Code VARCHAR(50) NOT NULL,
  Name VARCHAR(255) NOT NULL,
  IDUnit INT NULL,
  CategoryPropCode VARCHAR(20) NULL,
  IndivisibleAmount DECIMAL(19,4) NULL,
  IDItemParent INT NULL, OptimalAmount DECIMAL(19,4) NULL, ImageFileName VARCHAR(200) NULL
);
-- Units of items (IDUnit of Item).
CREATE TABLE Unit (IDUnit INT PRIMARY KEY, Code VARCHAR(20) NOT NULL);

-- Document lines; IDFlow is the IDObject. Prices per unit and in total, without and with VAT; BuyPrice per unit.
-- IDFlowSource: the line of an earlier document that this line takes over (an order line delivered, invoiced, ...).
CREATE TABLE Flow (
  IDFlow INT PRIMARY KEY,
  IDDoc INT NOT NULL,
  RowNumber INT NOT NULL,
  IDItem INT NOT NULL,
  IDStore INT NULL,
  Amount DECIMAL(19,4) NOT NULL DEFAULT 0,
  PriceUnit DECIMAL(19,4) NULL,
  PriceTotalExclVAT DECIMAL(19,4) NULL,
  PriceTotalInclVAT DECIMAL(19,4) NULL,
  BuyPrice DECIMAL(19,4) NULL,
  FlowNote VARCHAR(500) NULL,
  AmountBackorder DECIMAL(19,4) NULL, B2CFlowStateCode VARCHAR(20) NULL, Reward DECIMAL(19,4) NULL, IDFlowSource INT NULL,
  CONSTRAINT FK_Flow_Doc FOREIGN KEY (IDDoc) REFERENCES Doc (IDDoc)
);
-- Mechanics (work sources) of a line.
CREATE TABLE FlowWorkSource (
  IDFlow INT NOT NULL, IDWorkSource INT NOT NULL,
  PRIMARY KEY (IDFlow, IDWorkSource)
);
-- Planned work of a document line: a requirement and the plan that books a work source for a time.
CREATE TABLE WorkPlan (
  IDWorkPlan INT AUTO_INCREMENT PRIMARY KEY,
  IDWorkRequirement INT NULL,
  IDState INT NOT NULL DEFAULT 0,
  IDDoc INT NULL, IDFlow INT NULL,
  IDWorkType INT NULL, IDWorkSource INT NULL,
  Code VARCHAR(50) NULL, Name VARCHAR(200) NULL, Description VARCHAR(500) NULL,
  DateTimeFrom DATETIME NULL, DateTimeTill DATETIME NULL
);
-- Tyres of a document: stored (10), on the vehicle (20), discarded (30); one row a tyre.
CREATE TABLE FlowStoreExternal (
  IDStoreDescriptor INT AUTO_INCREMENT PRIMARY KEY,
  IDDoc INT NOT NULL,
  IDContactVehicle INT NULL,
  IDStoreExternalType INT NOT NULL,
  RowNumber INT NULL,
  IDContactLocation INT NULL,
  PneuDimension VARCHAR(50) NULL, PneuBrandModel VARCHAR(100) NULL, IDSeason INT NULL,
  TreadDepth DECIMAL(9,2) NULL,
  IDStoreDescriptorSource INT NULL, Note VARCHAR(200) NULL,
  StoreTime DATETIME NULL,
  DiscTypeName VARCHAR(100) NULL, HasWheelCover TINYINT(1) NOT NULL DEFAULT 0
);

-- Partner roles a contact type may have (vehicle 1200: 3200, ...).
CREATE TABLE PartnerType (
  IDContactType INT NOT NULL, IDObjectType INT NOT NULL,
  PRIMARY KEY (IDContactType, IDObjectType)
);
-- Texts of a partner contact by type (10 note, ...); the types are in PartnerTextType.
CREATE TABLE PartnerTextType (IDTextType INT PRIMARY KEY, Name VARCHAR(100) NOT NULL);
CREATE TABLE PartnerText (
  IDContact INT NOT NULL, IDTextType INT NOT NULL, Text TEXT NULL,
  PRIMARY KEY (IDContact, IDTextType)
);
-- Operator and driver (partners) of a vehicle partner; its owner is its 3201 PartnerLink.
CREATE TABLE PartnerVehicleLink (
  IDPartner INT PRIMARY KEY,
  IDPartnerOperator INT NULL, IDPartnerDriver INT NULL
);
-- Business conditions of a partner role.
CREATE TABLE PartnerBizCond (
  IDPartner INT NOT NULL, IDObjectType INT NOT NULL,
  IDCurrency INT NULL, IDPaymentType INT NULL, IDPayType INT NULL,
  PRIMARY KEY (IDPartner, IDObjectType)
);
-- Changes of the data behind dials, by dial code.
CREATE TABLE ToolChangeLog (
  IDToolChangeLog INT AUTO_INCREMENT PRIMARY KEY,
  Code VARCHAR(100) NOT NULL, IDUser INT NULL, ChangeTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- Dial codes with a class of their own (full type name); a code not listed is a plain dial of ID, Code, Name.
CREATE TABLE Dial (
  Code VARCHAR(100) PRIMARY KEY,
  TypeName VARCHAR(300) NOT NULL
);

-- Settings of a branch (IDBranch: a contact of type 1002) and the catalogs it sells from.
CREATE TABLE ContactBranchInfo (
  IDBranch INT PRIMARY KEY,
  IDAnonymous INT NULL, IDAnonymousVOIS INT NULL, StockCode VARCHAR(50) NULL,
  LabelPrinterHostName VARCHAR(100) NULL, LabelPrinterPort INT NULL,
  IDCatalogDefault INT NULL, ObjectPrintQueueHostName VARCHAR(100) NULL
);
CREATE TABLE ContactBranchCatalog (
  IDBranch INT NOT NULL, IDCatalog INT NOT NULL,
  PRIMARY KEY (IDBranch, IDCatalog)
);

-- Item properties (tyres: Sirka width, Profil profile, RafekPneu rim), their values, and the values of items.
CREATE TABLE Prop (
  IDProp INT AUTO_INCREMENT PRIMARY KEY,
  Code VARCHAR(50) NOT NULL UNIQUE,
  Name VARCHAR(200) NULL
);
CREATE TABLE PropValue (
  IDPropValue INT AUTO_INCREMENT PRIMARY KEY,
  IDProp INT NOT NULL,
  Code VARCHAR(50) NOT NULL,
  Name VARCHAR(200) NULL,
  UNIQUE (IDProp, Code)
);
CREATE TABLE ItemPropValue (
  IDItem INT NOT NULL, IDPropValue INT NOT NULL,
  PRIMARY KEY (IDItem, IDPropValue)
);

-- Hierarchies by role: PRODUCER (brand, its models), CATEGORY (sortiment); and the places of items in them.
CREATE TABLE Hierarchy (
  IDHierarchy INT AUTO_INCREMENT PRIMARY KEY,
  IDParent INT NULL,
  HierarchyRoleCode VARCHAR(20) NOT NULL,
  Code VARCHAR(50) NULL,
  Name VARCHAR(200) NOT NULL
);
CREATE TABLE ItemHierarchy (
  IDItem INT NOT NULL, HierarchyRoleCode VARCHAR(20) NOT NULL, IDHierarchy INT NULL,
  PRIMARY KEY (IDItem, HierarchyRoleCode)
);
-- Further codes of items by type (5 catalog code, 6 origin code) and their tax rates by category (1 VAT).
CREATE TABLE ItemCode (
  IDItem INT NOT NULL, IDItemCodeType INT NOT NULL, Value VARCHAR(100) NULL,
  PRIMARY KEY (IDItem, IDItemCodeType)
);
CREATE TABLE ItemTax (
  IDItem INT NOT NULL, IDTaxCategory INT NOT NULL, TaxRate DECIMAL(9,4) NOT NULL,
  PRIMARY KEY (IDItem, IDTaxCategory)
);
