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

-- Owners (1001), branches (1002), persons (1003), vehicles (1200), workplaces ... ; IDContact is the IDObject.
CREATE TABLE Contact (
  IDContact INT PRIMARY KEY,
  IDObjectType INT NOT NULL,
  Name VARCHAR(200) NULL,
  IDOwner INT NULL,
  IDContactParent INT NULL,
  CONSTRAINT FK_Contact_Object FOREIGN KEY (IDContact) REFERENCES Object (IDObject)
);

CREATE TABLE `User` (
  IDUser INT AUTO_INCREMENT PRIMARY KEY,
  Login VARCHAR(100) NOT NULL UNIQUE,
  PasswordHash CHAR(64) NULL,
  PIN VARCHAR(20) NULL UNIQUE,
  UserFull VARCHAR(200) NOT NULL,
  Debug TINYINT(1) NOT NULL DEFAULT 0,
  IDState INT NOT NULL DEFAULT 0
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

-- Work sources of a branch: mechanics (type 1) and workplaces (other types); IDContact is the person or workplace.
CREATE TABLE WorkSource (
  IDWorkSource INT AUTO_INCREMENT PRIMARY KEY,
  IDContact INT NOT NULL,
  IDWorkSourceType INT NOT NULL,
  IDBranch INT NOT NULL,
  IDState INT NOT NULL DEFAULT 0,
  Sort INT NULL,
  CONSTRAINT FK_WorkSource_Contact FOREIGN KEY (IDContact) REFERENCES Contact (IDContact)
);
