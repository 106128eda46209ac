namespace VELVITO.Library.Core
{
    /// <summary>
    /// Object types of contacts.
    /// </summary>
    public enum ContactTypeEnum
    {
        Vehicle = 1200
    }
}
