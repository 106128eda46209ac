/*
 * Reads the id and plate of a vehicle contact as one owner sees it, through pContactVehicleInfo_S.
 * Get calls the stored procedure in process rather than through the data portal, marks the result
 * old, and exposes getters only.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;

namespace VELVITO.Library.Contact
{
    /// <summary>Read-only facts of a vehicle contact.</summary>
    [Serializable]
    public class ContactVehicleInfo : BusinessBase<ContactVehicleInfo>
    {
        public static readonly IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
        public int IDContact => ReadProperty(IDContactProperty);

        public static readonly IPropertyInfo<string> SPZProperty = RegisterProperty<string>(p => p.SPZ);
        public string SPZ => ReadProperty(SPZProperty);

        protected ContactVehicleInfo() { }
        protected ContactVehicleInfo(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>The vehicle as the owner sees it.</summary>
        public static ContactVehicleInfo Get(int idContact, int idOwner)
        {
            var item = new ContactVehicleInfo();
            // Both ids are passed as given, and idOwner selects the owner's view of the vehicle.
            item.Fetch("pContactVehicleInfo_S", new DataMap { { "IDContact", idContact }, { "IDOwner", idOwner } });
            // Marks the result as loaded rather than new.
            item.MarkOld();
            return item;
        }
    }
}
