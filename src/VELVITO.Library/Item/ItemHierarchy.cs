/*
 * Holds an item's places in the hierarchies, one ItemHierarchy per role code, and saves them under
 * the item's id. New gives one blank place per role. Get reads the stored places from
 * pItemHierarchy_S and adds an unset place for each requested role that has none. The IDItem
 * setter stamps the item id on every place, and Update then writes the changed places through
 * pItemHierarchy_IU.
 */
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

        /// <summary>The stored places of the item, and an unset place of each of the roles it has none of.</summary>
        internal static ItemHierarchyCollection Get(int idItem, params string[] roleCodes)
        {
            var list = new ItemHierarchyCollection();
            list.Fetch("pItemHierarchy_S", new DataMap { { "IDItem", idItem } }, ItemHierarchy.Get, -1);
            // A role with no stored place gets a placeholder built from just IDItem and the role
            // code through ItemHierarchy.Get, which marks it stored rather than new. For example,
            // with only PRODUCER stored and the roles PRODUCER and CATEGORY requested, one
            // CATEGORY place with IDHierarchy at its default is added.
            foreach (var code in roleCodes.Where(c => list.All(i => i.HierarchyRoleCode != c)))
                list.Add(ItemHierarchy.Get(new DataMap { { "IDItem", idItem }, { "HierarchyRoleCode", code } }));
            return list;
        }

        internal void Update()
        {
            // Only changed places are written, so a placeholder that nobody touched is not saved.
            foreach (var i in this.Where(i => i.IsDirty)) i.Update();
        }

        /// <summary>
        /// Ignores idHierarchyType and idLanguage and passes no role codes, so it returns only the
        /// stored places and adds no placeholders.
        /// </summary>
        public static ItemHierarchyCollection Get(int idHierarchyType, int idItem, int idLanguage) => Get(idItem);

        /// <summary>
        /// Runs the same lookup on the thread pool.
        /// </summary>
        public static System.Threading.Tasks.Task<ItemHierarchyCollection> GetAsync(int idHierarchyType, int idItem, int idLanguage)
            => System.Threading.Tasks.Task.Run(() => Get(idItem));
    }

    [Serializable]
    public sealed class ItemHierarchy : BusinessBase<ItemHierarchy>
    {
        private static readonly IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);
        public int IDItem { get => ReadProperty(IDItemProperty); internal set => LoadProperty(IDItemProperty, value); }

        private static readonly IPropertyInfo<string> HierarchyRoleCodeProperty = RegisterProperty<string>(p => p.HierarchyRoleCode);
        public string HierarchyRoleCode => ReadProperty(HierarchyRoleCodeProperty);

        private static readonly IPropertyInfo<int> IDHierarchyProperty = RegisterProperty<int>(p => p.IDHierarchy);
        /// <summary>
        /// Unlike the other values, it goes through SetProperty, which makes it the value a caller
        /// changes.
        /// </summary>
        public int IDHierarchy { get => ReadProperty(IDHierarchyProperty); set => SetProperty(IDHierarchyProperty, value); }

        private static readonly IPropertyInfo<string> ParentItemNameProperty = RegisterProperty<string>(p => p.ParentItemName);
        public string ParentItemName => ReadProperty(ParentItemNameProperty);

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
            // MarkOld makes both fetched places and role placeholders count as stored.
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
