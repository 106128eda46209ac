namespace VELVITO.Library.Core
{
    /// <summary>Object types of the BELSADEX module.</summary>
    public enum ObjectTypeBELSADEX
    {
        VehicleWorkPlace = 1300
    }
}
