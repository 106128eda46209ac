namespace VELVITO.Library.Contact
{
    /// <summary>
    /// Direction of a link seen from the partner the links are read for: To goes from that partner to the
    /// linked contact, None from the linked contact to that partner.
    /// </summary>
    public enum PartnerLinkDirection
    {
        None = 0,
        To = 1,
        Unknown = 2
    }
}
