-- Sign-in: user identification, sessions and login data (Security/IdentityFetcher).
DELIMITER //

CREATE PROCEDURE pUserIdent_LOGIN(IN Login VARCHAR(100), IN Password VARCHAR(100), OUT IDUser INT)
BEGIN
  SET IDUser = (SELECT u.IDUser FROM `User` u
                WHERE u.Login = Login AND u.PasswordHash = SHA2(Password, 256) AND u.IDState >= 0);
END //

CREATE PROCEDURE pUserIdent_PIN(IN PIN VARCHAR(20), OUT IDUser INT)
BEGIN
  SET IDUser = (SELECT u.IDUser FROM `User` u WHERE u.PIN = PIN AND u.IDState >= 0);
END //

CREATE PROCEDURE pUserIdent_SESSIONTOKEN(IN Token VARCHAR(64), OUT IDUser INT, OUT IDSession INT, OUT IDOwner INT, OUT IDBranch INT, OUT IDStock INT)
BEGIN
  SELECT s.IDUser, s.IDSession, s.IDOwner, s.IDBranch, s.IDStock
    INTO IDUser, IDSession, IDOwner, IDBranch, IDStock
  FROM `Session` s JOIN `User` u ON u.IDUser = s.IDUser
  WHERE s.Token = Token AND u.IDState >= 0;
END //

CREATE PROCEDURE pSession_I(IN IDUser INT, IN IP VARCHAR(50), IN HostName VARCHAR(100), IN SystemInfo VARCHAR(500), OUT IDSession INT)
BEGIN
  INSERT INTO `Session` (IDUser, Token, IP, HostName, SystemInfo) VALUES (IDUser, UUID(), IP, HostName, SystemInfo);
  SET IDSession = LAST_INSERT_ID();
END //

-- The user's login rows, narrowed by owner, branch and stock where they are given.
CREATE PROCEDURE pUserLogin_S(IN IDUser INT, IN IDOwner INT, IN IDBranch INT, IN IDStock INT)
BEGIN
  SELECT l.IDOwner, l.IDBranch, l.IDStock, u.UserFull, u.Debug
  FROM UserLogin l JOIN `User` u ON u.IDUser = l.IDUser
  WHERE l.IDUser = IDUser
    AND (IDOwner IS NULL OR l.IDOwner = IDOwner)
    AND (IDBranch IS NULL OR l.IDBranch = IDBranch)
    AND (IDStock IS NULL OR l.IDStock = IDStock)
  ORDER BY l.IDOwner, l.IDBranch;
END //

-- The mechanics (work sources of type 1010) of a branch.
CREATE PROCEDURE pMechanic_S(IN IDBranch INT)
BEGIN
  SELECT c.IDContact, c.Name
  FROM WorkSource w JOIN Contact c ON c.IDContact = w.IDContact
  WHERE w.IDBranch = IDBranch AND w.IDWorkSourceType = 1010 AND w.IDState >= 0
  ORDER BY c.Name;
END //

DELIMITER ;
