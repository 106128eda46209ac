namespace VELVITO.Library.Contact
{
    /// <summary>A contact edited with its partner roles.</summary>
    public interface IPartner
    {
        PartnerCollection PartnerCollection { get; }
    }
}
