using System;
using System.Runtime.Serialization;
using AvalancheX.Data;
using AvalancheX.Tools;

namespace VELVITO.Library.Catalog
{
    /// <summary>A place in a hierarchy (producer, sortiment) that an item can be put in.</summary>
    [Serializable]
    public sealed class ItemHierarchyDialEntry : DialEntryBase<ItemHierarchyDialEntry>
    {
        private ItemHierarchyDialEntry() { }
        private ItemHierarchyDialEntry(DataMap map) : base(map) { }
        private ItemHierarchyDialEntry(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public static ItemHierarchyDialEntry New() => new ItemHierarchyDialEntry();
    }
}
