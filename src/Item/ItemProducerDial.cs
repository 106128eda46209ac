/*
 * Offers a tree-shaped dial of producer entries and turns free search text into sorted "brand" or
 * "brand model" suggestions, drawn from its first-level entries and their children. Instances come
 * only from Get, which loads the dial by code either in-process on the server or through the data
 * portal. The base class builds each child entry through the factory returned by
 * GetGetChildMethod.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using AvalancheX.Business;
using AvalancheX.Tools;
using AvalancheX.Properties;

namespace VELVITO.Library.BELSADEX.Item
{
    [Serializable]
    public sealed class ItemProducerDial : TreeCollectionBase<ItemProducerDial, ItemProducerDialEntry>
    {
        /// <summary>
        /// Every split point of the text is tried: the head must prefix a level-1 name, and the
        /// tail, if there is one, must prefix a child name that does not contain "DOT". For "ab cd"
        /// the pairs are ("ab","cd") and ("ab cd",""), so a level-1 "Abc" with a child "Cde" yields
        /// "Abc Cde". A null searchText throws at Split, and an empty one matches every level-1
        /// name.
        /// </summary>
        public string[] GetItemBrandModelList(string searchText, int count = 100)
        {
            var splits = searchText.Split(' ');
            var parts = splits.Select((s, i) => (f: string.Join(" ", splits.Take(i + 1)), p: string.Join(" ", splits.Skip(i + 1)))).ToArray();

            var level1 = from entry in this
                            from part in parts
                            where entry.Level == 1 && entry.Name.StartsWith(part.f, StringComparison.OrdinalIgnoreCase)
                            select (entry, part);

            var level1Complete = from i in level1 where string.IsNullOrEmpty(i.part.p) select i;

            var level2 = from i in level1.Except(level1Complete)
                            from c in i.entry.ChildItems
                            where c.Name.StartsWith(i.part.p, StringComparison.OrdinalIgnoreCase) && c.Name.IndexOf("DOT", StringComparison.OrdinalIgnoreCase) < 0
                            select (i.entry, c);

            var level1Names = level1Complete.Select(i => i.entry.Name).Distinct();
            var level2Names = level2.Select(i => i.entry.Name + " " + i.c.Name).Distinct();

            var result = level1Names.Union(level2Names).OrderBy(i => i).Take(count);

            return result.ToArray();
        }

        public static ItemProducerDial Get(string code)
        {
            // On the server the dial fetches itself in-process. Anywhere else the call goes
            // through the data portal.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var dial = new ItemProducerDial();
                dial.Fetch(new Criteria(code));
                return dial;
            }
            else
                return DataPortal.Fetch<ItemProducerDial>(new Criteria(code));
        }

        #region Server-side code

        private ItemProducerDial() { }

        private ItemProducerDial(SerializationInfo info, StreamingContext context) : base(info, context) { }

        protected override Func<DataMap, ItemProducerDialEntry> GetGetChildMethod()
        {
            return ItemProducerDialEntry.Get;
        }
        #endregion
    }
}
