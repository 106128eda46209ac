/*
 * Holds the object type code of a vehicle work place, taken from ObjectTypeBELSADEX, and its state
 * New as 0.
 */
namespace VELVITO.Library.BELSADEX.Shared
{
    public static class Enums
    {
        public enum ObjectType
        {
            VehicleWorkPlace = VELVITO.Library.Core.ObjectTypeBELSADEX.VehicleWorkPlace
        }

        public enum VehicleWorkPlaceState
        {
            New = 0
        }
    }
}
