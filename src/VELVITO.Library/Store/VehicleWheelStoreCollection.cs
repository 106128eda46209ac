using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Data;

namespace VELVITO.Library.Store
{
    /// <summary>The tyres of a vehicle stored at an owner's branch.</summary>
    [Serializable]
    public sealed class VehicleWheelStoreCollection : BusinessListBase<VehicleWheelStoreCollection, VehicleWheelStoreBrowserItem>
    {
        private VehicleWheelStoreCollection() { }
        private VehicleWheelStoreCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public static Task<VehicleWheelStoreCollection> GetAsync(int idOwner, int idBranch, int idContact) => Task.Run(() =>
        {
            var list = new VehicleWheelStoreCollection();
            list.Fetch("pVehicleWheelStore_S", new DataMap { { "IDOwner", idOwner }, { "IDBranch", idBranch }, { "IDContact", idContact } }, VehicleWheelStoreBrowserItem.Get, -1);
            return list;
        });
    }
}
