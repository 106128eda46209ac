namespace VELVITO.Library.Core
{
    /// <summary>
    /// Object types of partner roles.
    /// </summary>
    public enum ObjectTypeEnum
    {
        Customer = 3010
    }
}
