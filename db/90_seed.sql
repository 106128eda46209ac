-- The smallest seed that lets the example sign in: owner 1, branch 2 with two mechanics, user "demo" (the person 5; password "demo",
-- PIN 1234).
INSERT INTO Object (IDObject, IDObjectType) VALUES (1, 1001), (2, 1002), (3, 1003), (4, 1003), (5, 1003);
INSERT INTO Contact (IDContact, IDObjectType, Name, IDOwner, IDContactParent) VALUES
  (1, 1001, 'Demo Owner', 1, NULL), (2, 1002, 'Demo Branch', 1, 1), (3, 1003, 'Jan Novák', 1, 2), (4, 1003, 'Petr Svoboda', 1, 2),
  (5, 1003, 'Demo User', 1, 2);
INSERT INTO WorkSource (IDContact, IDWorkSourceType, IDBranch) VALUES (3, 1010, 2), (4, 1010, 2);
INSERT INTO `User` (IDUser, Login, PasswordHash, PIN, UserFull) VALUES (5, 'demo', SHA2('demo', 256), '1234', 'Demo User');
INSERT INTO UserLogin (IDUser, IDOwner, IDBranch, IDStock) VALUES (5, 1, 2, NULL);
