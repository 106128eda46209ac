namespace VELVITO.Library.B2B
{
    /// <summary>
    /// What the external id list of NDObjectB2BPartnerIDCollection names: external ids or object ids;
    /// ByVOIS (ObjectB2BPartnerIDCollection): object ids, for their VOIS ids.
    /// </summary>
    public enum ObjectB2BPartnerIDSelectMode
    {
        B2BPartnerID,
        ObjectID,
        ByVOIS
    }
}
