-- Dials: the class of a dial code (pDial_S) and the rows of each dial (p{Code}_S).
INSERT INTO Dial (Code, TypeName) VALUES
  ('ContactBranchInfoDialGPDX', 'VELVITO.Library.BELSADEX.Contact.ContactBranchInfoDial'),
  ('ItemProducerDialX', 'VELVITO.Library.BELSADEX.Item.ItemProducerDial'),
  ('ItemPneuDimensionPropDialX', 'VELVITO.Library.BELSADEX.Item.ItemPneuDimensionPropDial'),
  ('ItemTyrePropValueDialX', 'VELVITO.Library.BELSADEX.Item.ItemPropValueDial'),
  ('ItemHierarchyDialX', 'VELVITO.Library.Catalog.ItemHierarchyDial');

DELIMITER //
CREATE PROCEDURE pDial_S(IN Code VARCHAR(100))
BEGIN
  SELECT d.TypeName FROM Dial d WHERE d.Code = Code;
END //

-- Every branch with its settings and catalogs (a delimited list).
CREATE PROCEDURE pContactBranchInfoDialGPDX_S()
BEGIN
  SELECT c.IDContact AS ID, c.Name AS Code, c.Name, i.IDAnonymous, i.IDAnonymousVOIS, i.StockCode,
    i.LabelPrinterHostName, i.LabelPrinterPort, i.IDCatalogDefault, i.ObjectPrintQueueHostName,
    (SELECT GROUP_CONCAT(bc.IDCatalog ORDER BY bc.IDCatalog) FROM ContactBranchCatalog bc WHERE bc.IDBranch = c.IDContact) AS IDCatalogList
  FROM Contact c LEFT JOIN ContactBranchInfo i ON i.IDBranch = c.IDContact
  WHERE c.IDObjectType = 1002;
END //

-- Brands (roots) and their models.
CREATE PROCEDURE pItemProducerDialX_S()
BEGIN
  SELECT h.IDHierarchy AS ID, h.IDParent, h.Code, h.Name FROM Hierarchy h
  WHERE h.HierarchyRoleCode = 'PRODUCER' ORDER BY h.Name;
END //

CREATE PROCEDURE pItemTyrePropValueDialX_S()
BEGIN
  SELECT v.IDPropValue AS ID, v.Code, v.Name, v.IDProp, p.Code AS PropCode
  FROM PropValue v JOIN Prop p ON p.IDProp = v.IDProp ORDER BY p.Code, v.Code;
END //

-- The tyre sizes that items have: width, profile and rim.
CREATE PROCEDURE pItemPneuDimensionPropDialX_S()
BEGIN
  SELECT DISTINCT w.Code AS Width, f.Code AS Profile, r.Code AS Dimension
  FROM ItemPropValue iw
    JOIN PropValue w ON w.IDPropValue = iw.IDPropValue JOIN Prop pw ON pw.IDProp = w.IDProp AND pw.Code = 'Sirka'
    JOIN ItemPropValue iff ON iff.IDItem = iw.IDItem JOIN PropValue f ON f.IDPropValue = iff.IDPropValue JOIN Prop pf ON pf.IDProp = f.IDProp AND pf.Code = 'Profil'
    JOIN ItemPropValue ir ON ir.IDItem = iw.IDItem JOIN PropValue r ON r.IDPropValue = ir.IDPropValue JOIN Prop pr ON pr.IDProp = r.IDProp AND pr.Code = 'RafekPneu'
  ORDER BY r.Code, CAST(w.Code AS DECIMAL(9,2)), CAST(f.Code AS DECIMAL(9,2));
END //
DELIMITER ;

-- An article (Item of type 2001), its places in the hierarchies, codes, default unit and VAT.
DELIMITER //
CREATE PROCEDURE pArticleEdit_S(IN IDItem INT)
BEGIN
  SELECT i.IDItem, i.IDCatalog, i.IDObjectType, i.Code, i.Name FROM Item i WHERE i.IDItem = IDItem;
END //

CREATE PROCEDURE pArticleEdit_IU(INOUT IDItem INT, IN IDCatalog INT, IN IDObjectType INT, IN Code VARCHAR(50), IN Name VARCHAR(255), IN IDUser INT)
BEGIN
  IF IDItem IS NULL THEN
    INSERT INTO Object (IDObjectType, IDUserCreate) VALUES (IDObjectType, IDUser);
    SET IDItem = LAST_INSERT_ID();
    INSERT INTO Item (IDItem, IDCatalog, IDObjectType, Code, Name) VALUES (IDItem, IDCatalog, IDObjectType, Code, Name);
  ELSE
    UPDATE Item i SET i.IDCatalog = IDCatalog, i.Code = Code, i.Name = Name WHERE i.IDItem = IDItem;
    UPDATE Object o SET o.Version = o.Version + 1, o.IDUserUpdate = IDUser, o.UpdateTime = NOW() WHERE o.IDObject = IDItem;
  END IF;
END //

CREATE PROCEDURE pArticleEdit_D(IN IDItem INT)
BEGIN
  DELETE FROM ItemHierarchy WHERE ItemHierarchy.IDItem = IDItem;
  DELETE FROM ItemCode WHERE ItemCode.IDItem = IDItem;
  DELETE FROM ItemTax WHERE ItemTax.IDItem = IDItem;
  DELETE FROM PriceListValueDetail WHERE PriceListValueDetail.IDItem = IDItem;
  DELETE FROM Item WHERE Item.IDItem = IDItem;
  DELETE FROM Object WHERE Object.IDObject = IDItem;
END //

-- The places of the producer and sortiment hierarchies that an article can be put in.
CREATE PROCEDURE pItemHierarchyDialX_S()
BEGIN
  SELECT h.IDHierarchy AS ID, h.Code, h.Name, h.HierarchyRoleCode FROM Hierarchy h ORDER BY h.HierarchyRoleCode, h.Name;
END //

CREATE PROCEDURE pItemHierarchy_S(IN IDItem INT)
BEGIN
  SELECT ih.IDItem, ih.HierarchyRoleCode, ih.IDHierarchy, h.Name AS ParentItemName
  FROM ItemHierarchy ih LEFT JOIN Hierarchy h ON h.IDHierarchy = ih.IDHierarchy WHERE ih.IDItem = IDItem;
END //

CREATE PROCEDURE pItemHierarchy_IU(IN IDItem INT, IN HierarchyRoleCode VARCHAR(20), IN IDHierarchy INT)
BEGIN
  INSERT INTO ItemHierarchy (IDItem, HierarchyRoleCode, IDHierarchy) VALUES (IDItem, HierarchyRoleCode, IDHierarchy)
  ON DUPLICATE KEY UPDATE IDHierarchy = VALUES(IDHierarchy);
END //

CREATE PROCEDURE pItemCode_S(IN IDItem INT)
BEGIN
  SELECT c.IDItem, c.IDItemCodeType, c.Value FROM ItemCode c WHERE c.IDItem = IDItem;
END //

CREATE PROCEDURE pItemCode_IU(IN IDItem INT, IN IDItemCodeType INT, IN Value VARCHAR(100))
BEGIN
  INSERT INTO ItemCode (IDItem, IDItemCodeType, Value) VALUES (IDItem, IDItemCodeType, Value)
  ON DUPLICATE KEY UPDATE Value = VALUES(Value);
END //

CREATE PROCEDURE pItemUnitDefault_S(IN IDItem INT)
BEGIN
  SELECT i.IDItem, i.IDUnit, i.IndivisibleAmount AS IndivisibleAmountItem FROM Item i WHERE i.IDItem = IDItem;
END //

CREATE PROCEDURE pItemUnitDefault_IU(IN IDItem INT, IN IDUnit INT, IN IndivisibleAmountItem DECIMAL(19,4))
BEGIN
  UPDATE Item i SET i.IDUnit = IDUnit, i.IndivisibleAmount = IndivisibleAmountItem WHERE i.IDItem = IDItem;
END //

CREATE PROCEDURE pItemTax_S(IN IDItem INT, IN IDTaxCategory INT)
BEGIN
  SELECT t.TaxRate FROM ItemTax t WHERE t.IDItem = IDItem AND t.IDTaxCategory = IDTaxCategory;
END //
DELIMITER ;
