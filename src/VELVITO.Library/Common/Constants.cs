namespace VELVITO.Library.Common
{
    /// <summary>
    /// Price list value types (PriceListValueType table).
    /// </summary>
    public static class PriceListValueType
    {
        public const int ListPrice = 1;
        public const int PurchasePrice = 2;
    }

    /// <summary>
    /// Attribute types of objects (ObjAttrType table).
    /// </summary>
    public static class ObjAttrType
    {
        public const int ItemOnlineAvailable = 1;
    }

    /// <summary>
    /// Object types of items: Service is work done by mechanics (no list price in the owner's currency), not one of the
    /// service items of a catalog (FlowItemTypeID), which have one.
    /// </summary>
    public static class ObjectType
    {
        public const int Service = 2002;
    }

    /// <summary>
    /// Item object types of the lines that a service order offers.
    /// </summary>
    public enum FlowItemTypeID
    {
        ServiceItemWithCalculation = 2010,
        ServiceItemWithoutCalculation = 2011,
        GroupItem = 2100
    }

    /// <summary>
    /// Tax types of a price list value type (IDTaxTypeTable).
    /// </summary>
    public enum TaxType
    {
        VAT = 10
    }
}
