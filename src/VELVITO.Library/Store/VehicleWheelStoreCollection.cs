using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;

namespace VELVITO.Library.Store
{
    /// <summary>The tyres of a vehicle stored at an owner's branch.</summary>
    [Serializable]
    public sealed class VehicleWheelStoreCollection : BusinessListBase<VehicleWheelStoreCollection, VehicleWheelStore>
    {
        private VehicleWheelStoreCollection() { }
        private VehicleWheelStoreCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public static Task<VehicleWheelStoreCollection> GetAsync(int idOwner, int idBranch, int idContact) => Task.Run(() =>
        {
            var list = new VehicleWheelStoreCollection();
            list.Fetch("pVehicleWheelStore_S", new DataMap { { "IDOwner", idOwner }, { "IDBranch", idBranch }, { "IDContact", idContact } }, VehicleWheelStore.Get, -1);
            return list;
        });
    }

    [Serializable]
    public sealed class VehicleWheelStore : BusinessBase<VehicleWheelStore>
    {
        private static readonly IPropertyInfo<int> IDStoreDescriptorProperty = RegisterProperty<int>(p => p.IDStoreDescriptor);
        public int IDStoreDescriptor => ReadProperty(IDStoreDescriptorProperty);

        private static readonly IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);
        public int IDDoc => ReadProperty(IDDocProperty);

        private static readonly IPropertyInfo<string> PneuDimensionProperty = RegisterProperty<string>(p => p.PneuDimension);
        public string PneuDimension => ReadProperty(PneuDimensionProperty);

        private static readonly IPropertyInfo<string> PneuBrandModelProperty = RegisterProperty<string>(p => p.PneuBrandModel);
        public string PneuBrandModel => ReadProperty(PneuBrandModelProperty);

        private static readonly IPropertyInfo<int> IDSeasonProperty = RegisterProperty<int>(p => p.IDSeason);
        public int IDSeason => ReadProperty(IDSeasonProperty);

        private static readonly IPropertyInfo<decimal> TreadDepthProperty = RegisterProperty<decimal>(p => p.TreadDepth);
        public decimal TreadDepth => ReadProperty(TreadDepthProperty);

        private static readonly IPropertyInfo<DateTime> StoreTimeProperty = RegisterProperty<DateTime>(p => p.StoreTime);
        public DateTime StoreTime => ReadProperty(StoreTimeProperty);

        private VehicleWheelStore() { }
        private VehicleWheelStore(SerializationInfo info, StreamingContext context) : base(info, context) { }

        internal static VehicleWheelStore Get(DataMap row)
        {
            var item = new VehicleWheelStore();
            item.FetchValues(row);
            item.MarkOld();
            return item;
        }
    }
}
