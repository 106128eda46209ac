/*
 * Tree entry for item producers whose constructors only pass a DataMap or serialized data on to
 * TreeBase; the internal Get builds one from a map.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX.Business;
using AvalancheX.Data;
using AvalancheX.Tools;

namespace VELVITO.Library.BELSADEX.Item
{
    [Serializable]
    public sealed class ItemProducerDialEntry : TreeBase<ItemProducerDialEntry>
    {
        internal static ItemProducerDialEntry Get(DataMap map)
        {
            return new ItemProducerDialEntry(map);
        }
        private ItemProducerDialEntry(DataMap map) : base(map) { }
        private ItemProducerDialEntry() { }
        private ItemProducerDialEntry(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
