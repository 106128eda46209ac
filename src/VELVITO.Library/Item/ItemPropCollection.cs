/*
 * Loads an item's property values from pItemProp_S and writes back the changed ones. The
 * collection remembers the item id it was fetched for. Update passes that id to each ItemProp,
 * which writes its IDProp and chosen IDPropValue through pItemPropValue_IU only when the value
 * changed.
 */
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Item
{
    /// <summary>
    /// A property of an item and its value (Prop, PropValue, ItemPropValue).
    /// </summary>
    [Serializable]
    public class ItemProp : BusinessBase<ItemProp>
    {
        private static readonly IPropertyInfo<int> IDPropProperty = RegisterProperty<int>(p => p.IDProp);
        private static readonly IPropertyInfo<string> PropCodeProperty = RegisterProperty<string>(p => p.PropCode);
        private static readonly IPropertyInfo<int> IDPropValueProperty = RegisterProperty<int>(p => p.IDPropValue);

        public int IDProp => ReadProperty(IDPropProperty);
        public string PropCode => ReadProperty(PropCodeProperty);

        /// <summary>
        /// The only value a caller sets; IDProp and PropCode come from the fetched row.
        /// </summary>
        public int IDPropValue
        {
            get => ReadProperty(IDPropValueProperty);
            set => SetProperty(IDPropValueProperty, value);
        }

        internal static ItemProp Get(DataMap map)
        {
            var result = new ItemProp();
            result.FetchValues(map);
            result.MarkOld();
            return result;
        }

        /// <summary>
        /// Skips an unchanged property. Otherwise it writes only the item, property and value ids,
        /// leaving PropCode out, then marks the property stored.
        /// </summary>
        internal void Update(int idItem)
        {
            if (!IsDirty)
                return;
            ServiceProvider.GetService<IPersister>().Execute("pItemPropValue_IU", new DataMap().Add("IDItem", idItem).Add("IDProp", IDProp).Add("IDPropValue", IDPropValue));
            MarkOld();
        }

        private ItemProp() { }
        private ItemProp(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The property values of an item (pItemProp_S); Update writes the changed ones.
    /// </summary>
    [Serializable]
    public class ItemPropCollection : BusinessListBase<ItemPropCollection, ItemProp>
    {
        [Serializable]
        private class Criteria : CriteriaBase<Criteria>
        {
            public int IDItem { get; }
            public Criteria(int idItem) { IDItem = idItem; }
        }

        public int IDItem { get; set; }

        /// <summary>
        /// The properties of a new item: none yet.
        /// </summary>
        public static ItemPropCollection New(int idItem, int idLanguage)
        {
            // idLanguage is not used; the list starts empty and only remembers the item id.
            return new ItemPropCollection { IDItem = idItem };
        }

        /// <summary>
        /// Only idItem reaches the fetch; idLanguage and idArchetype are not passed on.
        /// </summary>
        public static Task<ItemPropCollection> GetAsync(int idItem, int idLanguage, int idArchetype)
        {
            return DataPortal.FetchAsync<ItemPropCollection>(new Criteria(idItem));
        }

        protected override void DataPortalFetch(object criteria)
        {
            // IDItem is kept before fetching so that a later Update writes under the same item.
            IDItem = ((Criteria)criteria).IDItem;
            Fetch("pItemProp_S", new DataMap().Add("IDItem", IDItem), ItemProp.Get);
        }

        public void Update()
        {
            foreach (var prop in this)
                prop.Update(IDItem);
        }

        private ItemPropCollection() { }
        private ItemPropCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
