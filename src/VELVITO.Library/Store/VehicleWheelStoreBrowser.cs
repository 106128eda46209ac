using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;

namespace VELVITO.Library.Store
{
    /// <summary>The tyres stored at a branch of an owner, by vehicle.</summary>
    [Serializable]
    public class VehicleWheelStoreBrowser : BusinessListBase<VehicleWheelStoreBrowser, VehicleWheelStoreBrowserItem>
    {
        protected VehicleWheelStoreBrowser() { }
        protected VehicleWheelStoreBrowser(SerializationInfo info, StreamingContext context) : base(info, context) { }

        [Serializable]
        protected class Criteria : CriteriaBase<Criteria>
        {
            private static readonly IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(c => c.IDOwner);
            public int IDOwner => ReadProperty(IDOwnerProperty);

            private static readonly IPropertyInfo<int> IDBranchProperty = RegisterProperty<int>(c => c.IDBranch);
            public int IDBranch => ReadProperty(IDBranchProperty);

            public Criteria(int idOwner, int idBranch)
            {
                LoadProperty(IDOwnerProperty, idOwner);
                LoadProperty(IDBranchProperty, idBranch);
            }
        }

        protected void Fetch(Criteria criteria) => Fetch("pVehicleWheelStore_S", criteria, VehicleWheelStoreBrowserItem.Get);
    }

    [Serializable]
    public sealed class VehicleWheelStoreBrowserItem : BusinessBase<VehicleWheelStoreBrowserItem>
    {
        private static readonly IPropertyInfo<int> IDStoreDescriptorProperty = RegisterProperty<int>(p => p.IDStoreDescriptor);
        public int IDStoreDescriptor => ReadProperty(IDStoreDescriptorProperty);

        private static readonly IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);
        public int IDDoc => ReadProperty(IDDocProperty);

        private static readonly IPropertyInfo<string> DocNumberProperty = RegisterProperty<string>(p => p.DocNumber);
        public string DocNumber => ReadProperty(DocNumberProperty);

        private static readonly IPropertyInfo<int> IDContactVehicleProperty = RegisterProperty<int>(p => p.IDContactVehicle);
        public int IDContactVehicle => ReadProperty(IDContactVehicleProperty);

        private static readonly IPropertyInfo<string> SPZProperty = RegisterProperty<string>(p => p.SPZ);
        public string SPZ => ReadProperty(SPZProperty);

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

        private VehicleWheelStoreBrowserItem() { }
        private VehicleWheelStoreBrowserItem(SerializationInfo info, StreamingContext context) : base(info, context) { }

        internal static VehicleWheelStoreBrowserItem Get(DataMap row)
        {
            var item = new VehicleWheelStoreBrowserItem();
            item.FetchValues(row);
            item.MarkOld();
            return item;
        }
    }
}
