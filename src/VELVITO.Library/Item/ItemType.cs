namespace VELVITO.Library.Item
{
    /// <summary>
    /// Item object types: a mileage description groups the services of a service interval.
    /// </summary>
    public enum ItemType
    {
        MileageDescription = 2100
    }
}
