-- Stand-in for the external VOIS system: the document lines it keeps of vehicles, found by plate.
CREATE TABLE VehicleFlowItem (
  IDFlow INT PRIMARY KEY,
  SPZ VARCHAR(20) NOT NULL,
  IDDoc INT NOT NULL, IDBranch INT NULL, DocNumber VARCHAR(50) NULL,
  DocNote TEXT NULL, DocNoteInternal TEXT NULL, DocDate DATE NOT NULL, DocKMState INT NULL,
  IDItem INT NULL, ItemCode VARCHAR(50) NULL, ItemName VARCHAR(255) NULL, UnitCode VARCHAR(20) NULL,
  Amount DECIMAL(19,4) NOT NULL DEFAULT 0, PriceTotalExclVAT DECIMAL(19,4) NULL, PriceTotalInclVAT DECIMAL(19,4) NULL
);

DELIMITER //

CREATE PROCEDURE pVECTVehicleFlowItemInfo_S(IN SPZ VARCHAR(20))
BEGIN
  SELECT v.IDFlow, v.IDDoc, v.IDBranch, v.DocNumber, v.DocNote, v.DocNoteInternal, v.DocDate, v.DocKMState,
         v.Amount, v.IDItem, v.ItemCode, v.ItemName, v.UnitCode, v.PriceTotalExclVAT, v.PriceTotalInclVAT
  FROM VehicleFlowItem v
  WHERE v.SPZ = SPZ
  ORDER BY v.DocDate DESC, v.IDFlow;
END //

DELIMITER ;
