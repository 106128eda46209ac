/*
 * Holds a dial of property values, where each entry carries the id and code of the property it
 * belongs to, and hands out the values of one property on request. Dials are loaded by code
 * through Get, in-process on the server or through the data portal. The base class builds entries
 * from a DataMap through ItemPropValueDialEntry.Get, and New makes the blank entries used by
 * GetNewEntry and for the placeholder value.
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
using AvalancheX.Business.FieldManager;
using System.Collections.Generic;

namespace VELVITO.Library.BELSADEX.Item
{
    [Serializable]
    public sealed class ItemPropValueDialEntry : DialEntryBase<ItemPropValueDialEntry>
    {
        #region Property definitions
        private static readonly IPropertyInfo<int> IDPropProperty = RegisterProperty<int>(p => p.IDProp);
        public int IDProp
        {
            get { return ReadProperty(IDPropProperty); }
        }
        private static readonly IPropertyInfo<string> PropCodeProperty = RegisterProperty<string>(p => p.PropCode);
        public string PropCode
        {
            get { return ReadProperty(PropCodeProperty); }
        }

        #endregion

        #region Server-side code

        /// <summary>
        /// Makes an entry with no loaded data, which is the starting point both for placeholders
        /// and for entries added through GetNewEntry.
        /// </summary>
        internal static ItemPropValueDialEntry New()
        {
            return new ItemPropValueDialEntry();
        }
        private ItemPropValueDialEntry() { }

        internal static ItemPropValueDialEntry Get(DataMap map)
        {
            return new ItemPropValueDialEntry(map);
        }

        /// <summary>
        /// Loading the values from the map is left to DialEntryBase.
        /// </summary>
        private ItemPropValueDialEntry(DataMap map) : base(map) { }

        private ItemPropValueDialEntry(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion
    }
    [Serializable]
    public sealed class ItemPropValueDial : DialBase<ItemPropValueDial, ItemPropValueDialEntry>
    {
        /// <summary>
        /// Filters by an exact, case-sensitive PropCode match into a fresh list, so adding the
        /// placeholder never changes the dial itself.
        /// </summary>
        public List<ItemPropValueDialEntry> GetPropValues(string propCode, bool addEmptyValue)
        {
            var propValues = this.Where(p => p.PropCode.Equals(propCode)).ToList();
            // The placeholder goes last, with ID int.MinValue, an empty Code and the resource name
            // for a null value; its PropCode is left unset.
            if (addEmptyValue)
            {
                var emptyProperty = ItemPropValueDialEntry.New();
                emptyProperty.SetPropertyValue("ID", int.MinValue);
                emptyProperty.SetPropertyValue("Code", string.Empty);
                emptyProperty.SetPropertyValue("Name", Resources.NullValueItemName);
                propValues.Add(emptyProperty);
            }
            return propValues;
        }
        /// <summary>
        /// Unlike the placeholder, the new entry is added to this dial before it is returned.
        /// </summary>
        public override IDialEntry GetNewEntry()
        {
            var entry = ItemPropValueDialEntry.New();
            Add(entry);
            return entry;
        }
        public static ItemPropValueDial Get(string code)
        {
            // On the server the dial fetches itself in-process. Anywhere else the call goes
            // through the data portal.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var dial = new ItemPropValueDial();
                dial.Fetch(new Criteria(code));
                return dial;
            }
            else
                return DataPortal.Fetch<ItemPropValueDial>(new Criteria(code));
        }

        #region Server-side code

        private ItemPropValueDial() { }

        private ItemPropValueDial(SerializationInfo info, StreamingContext context) : base(info, context) { }

        protected override Func<DataMap, ItemPropValueDialEntry> GetGetChildMethod()
        {
            return ItemPropValueDialEntry.Get;
        }
        #endregion
    }
}
