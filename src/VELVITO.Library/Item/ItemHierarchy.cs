using System;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;

namespace VELVITO.Library.Item
{
    /// <summary>The places of an item in the hierarchies, one a role.</summary>
    [Serializable]
    public sealed class ItemHierarchyCollection : BusinessListBase<ItemHierarchyCollection, ItemHierarchy>
    {
        private ItemHierarchyCollection() { }
        private ItemHierarchyCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        internal int IDItem { set { foreach (var i in this) i.IDItem = value; } }

        internal static ItemHierarchyCollection New(params string[] roleCodes)
        {
            var list = new ItemHierarchyCollection();
            foreach (var code in roleCodes) list.Add(ItemHierarchy.New(code));
            return list;
        }

        internal static ItemHierarchyCollection Get(int idItem)
        {
            var list = new ItemHierarchyCollection();
            list.Fetch("pItemHierarchy_S", new DataMap { { "IDItem", idItem } }, ItemHierarchy.Get, -1);
            return list;
        }

        internal void Update()
        {
            foreach (var i in this.Where(i => i.IsDirty)) i.Update();
        }
    }

    [Serializable]
    public sealed class ItemHierarchy : BusinessBase<ItemHierarchy>
    {
        private static readonly IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);
        public int IDItem { get => ReadProperty(IDItemProperty); internal set => LoadProperty(IDItemProperty, value); }

        private static readonly IPropertyInfo<string> HierarchyRoleCodeProperty = RegisterProperty<string>(p => p.HierarchyRoleCode);
        public string HierarchyRoleCode => ReadProperty(HierarchyRoleCodeProperty);

        private static readonly IPropertyInfo<int> IDHierarchyProperty = RegisterProperty<int>(p => p.IDHierarchy);
        public int IDHierarchy { get => ReadProperty(IDHierarchyProperty); set => SetProperty(IDHierarchyProperty, value); }

        private ItemHierarchy() { }
        private ItemHierarchy(SerializationInfo info, StreamingContext context) : base(info, context) { }

        internal static ItemHierarchy New(string roleCode)
        {
            var item = new ItemHierarchy();
            item.LoadProperty(HierarchyRoleCodeProperty, roleCode);
            return item;
        }

        internal static ItemHierarchy Get(DataMap row)
        {
            var item = new ItemHierarchy();
            item.FetchValues(row);
            item.MarkOld();
            return item;
        }

        internal void Update()
        {
            Update("pItemHierarchy_IU");
            MarkOld();
        }
    }
}
