using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Catalog
{
    /// <summary>A place in a hierarchy (producer, sortiment) that an item can be put in.</summary>
    [Serializable]
    public sealed class ItemHierarchyDialEntry : DialEntryBase<ItemHierarchyDialEntry>
    {
        private static readonly IPropertyInfo<string> HierarchyRoleCodeProperty = RegisterProperty<string>(c => c.HierarchyRoleCode);

        /// <summary>The role of the hierarchy: PRODUCER or CATEGORY (sortiment).</summary>
        public string HierarchyRoleCode => ReadProperty(HierarchyRoleCodeProperty);

        private ItemHierarchyDialEntry() { }
        private ItemHierarchyDialEntry(DataMap map) : base(map) { }
        private ItemHierarchyDialEntry(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public static ItemHierarchyDialEntry New() => new ItemHierarchyDialEntry();
    }

    /// <summary>
    /// The dial "ItemHierarchyDialX": the places of the producer and sortiment hierarchies.
    /// </summary>
    [Serializable]
    public sealed class ItemHierarchyDial : DialBase<ItemHierarchyDial, ItemHierarchyDialEntry>
    {
        public static ItemHierarchyDial Get(string code)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new ItemHierarchyDial();
                result.Fetch(new Criteria(code));
                return result;
            }
            return DataPortal.Fetch<ItemHierarchyDial>(new Criteria(code));
        }

        private ItemHierarchyDial() { }
        private ItemHierarchyDial(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
