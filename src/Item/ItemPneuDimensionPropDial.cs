/*
 * Defines a dial whose entries expose read-only Width, Profile and Dimension strings. Entries are
 * made either empty by New, for GetNewEntry, or from a DataMap row by Get. The dial hands Get to
 * its base through GetGetChildMethod, so each fetched row becomes an entry. Get(code) fetches the
 * dial in process on the server and through the data portal elsewhere.
 */
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;
using System;
using System.Runtime.Serialization;


namespace VELVITO.Library.BELSADEX.Item
{
    [Serializable]
    public sealed class ItemPneuDimensionPropEntry : DialEntryBase<ItemPneuDimensionPropEntry>
    {
        #region Properties
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<string> WidthProperty = RegisterProperty<string>(p => p.Width);

        /// <summary>
        /// Read-only: no code in this class writes Width, Profile or Dimension.
        /// </summary>
        public string Width
        {
            get { return ReadProperty(WidthProperty); }
        }
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<string> ProfileProperty = RegisterProperty<string>(p => p.Profile);

        public string Profile
        {
            get { return ReadProperty(ProfileProperty); }
        }

        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<string> DimensionProperty = RegisterProperty<string>(p => p.Dimension);

        public string Dimension
        {
            get { return ReadProperty(DimensionProperty); }
        }
        #endregion

        #region Constructors

        private ItemPneuDimensionPropEntry()
        { }

        /// <summary>
        /// Used by Get(DataMap) for each fetched row; the row is passed on to the base.
        /// </summary>
        private ItemPneuDimensionPropEntry(DataMap map)
            : base(map)
        { }


        private ItemPneuDimensionPropEntry(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        #endregion

        #region Client calls

        /// <summary>
        /// Internal factories, so only this assembly creates entries, empty here or from a row
        /// below.
        /// </summary>
        internal static ItemPneuDimensionPropEntry New()
        {
            return new ItemPneuDimensionPropEntry();
        }


        internal static ItemPneuDimensionPropEntry Get(DataMap map)
        {
            return new ItemPneuDimensionPropEntry(map);
        }
        #endregion

    }

    [Serializable]
    public sealed class ItemPneuDimensionPropDial : DialBase<ItemPneuDimensionPropDial, ItemPneuDimensionPropEntry>
    {
        /// <summary>
        /// Creates an empty entry, adds it to this dial and returns it, so the caller edits an
        /// entry the dial already holds.
        /// </summary>
        public override IDialEntry GetNewEntry()
        {
            var entry = ItemPneuDimensionPropEntry.New();
            Add(entry);
            return entry;
        }

        /// <summary>
        /// On the server it fetches straight into a new instance; on a client the data portal
        /// performs the fetch with the same code criteria.
        /// </summary>
        public static ItemPneuDimensionPropDial Get(string code)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                ItemPneuDimensionPropDial item = new ItemPneuDimensionPropDial();
                item.Fetch(new Criteria(code));
                return item;
            }
            else
                return DataPortal.Fetch<ItemPneuDimensionPropDial>(new Criteria(code));
        }


        #region Constructors

        private ItemPneuDimensionPropDial() : base() { }

        private ItemPneuDimensionPropDial(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion

        /// <summary>
        /// Tells the base which method turns each fetched DataMap into an entry, here
        /// ItemPneuDimensionPropEntry.Get.
        /// </summary>
        protected override Func<DataMap, ItemPneuDimensionPropEntry> GetGetChildMethod()
        {
            return ItemPneuDimensionPropEntry.Get;
        }
    }
}
