using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;

namespace VELVITO.Library.Item
{
    /// <summary>A hierarchy node of an item by role (PRODUCER, SEASON, ...).</summary>
    [Serializable]
    public sealed class ItemHierarchy : BusinessBase<ItemHierarchy>
    {
        private static IPropertyInfo<string> HierarchyRoleCodeProperty = RegisterProperty<string>(p => p.HierarchyRoleCode);
        public string HierarchyRoleCode => ReadProperty(HierarchyRoleCodeProperty);

        private static IPropertyInfo<int> IDHierarchyProperty = RegisterProperty<int>(p => p.IDHierarchy);
        public int IDHierarchy => ReadProperty(IDHierarchyProperty);

        private static IPropertyInfo<string> ParentItemNameProperty = RegisterProperty<string>(p => p.ParentItemName);
        public string ParentItemName => ReadProperty(ParentItemNameProperty);

        internal static ItemHierarchy Get(DataMap row)
        {
            var h = new ItemHierarchy();
            h.FetchValues(row);
            h.MarkOld();
            return h;
        }

        private ItemHierarchy() { }
        private ItemHierarchy(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>The hierarchy nodes of an item (pItemHierarchy_S).</summary>
    [Serializable]
    public sealed class ItemHierarchyCollection : BusinessListBase<ItemHierarchyCollection, ItemHierarchy>
    {
        public static ItemHierarchyCollection Get(int idHierarchyType, int idItem, int idLanguage)
        {
            var c = new ItemHierarchyCollection();
            c.Fetch("pItemHierarchy_S", new DataMap { { "IDItem", idItem } }, ItemHierarchy.Get);
            return c;
        }

        public static Task<ItemHierarchyCollection> GetAsync(int idHierarchyType, int idItem, int idLanguage)
            => Task.Run(() => Get(idHierarchyType, idItem, idLanguage));

        private ItemHierarchyCollection() { }
    }
}
