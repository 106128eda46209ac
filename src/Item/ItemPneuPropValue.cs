/*
 * Loads read-only values with an ID, code and name as a list, filtered by a property code and a
 * width, profile and dimension. Callers use the static Get overloads or GetAsync, which wrap the
 * four strings in a serializable Criteria and fetch either in process or through DataPortal. The
 * fetch hands a named database command, the criteria and ItemPneuPropValue.Get to the base fetch;
 * that factory copies a DataMap into a new item and then calls MarkOld.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.BELSADEX.Item
{
    /// <summary>
    /// Values are set only by FetchValues from a DataMap, and the public properties have no
    /// setters.
    /// </summary>
    [Serializable]
    public sealed class ItemPneuPropValue : BusinessBase<ItemPneuPropValue>
    {
        public int IDPropValue
        {
            get { return ReadProperty<int>(IDPropValueProperty); }
        }
        /// <summary>
        /// Each registered property info links a getter to the storage that ReadProperty reads.
        /// </summary>
        private static IPropertyInfo<int> IDPropValueProperty = RegisterProperty<int>(p => p.IDPropValue);
        
        public string Code
        {
            get { return ReadProperty<string>(CodeProperty); }
        }
        private static IPropertyInfo<string> CodeProperty = RegisterProperty<string>(p => p.Code);

        public string Name
        {
            get { return ReadProperty<string>(NameProperty); }
        }
        private static IPropertyInfo<string> NameProperty = RegisterProperty<string>(p => p.Name);

        internal static ItemPneuPropValue Get(DataMap map)
        {
            return new ItemPneuPropValue(map);
        }
        private ItemPneuPropValue(DataMap map) { Fetch(map); }
        private ItemPneuPropValue() { }

        private ItemPneuPropValue(SerializationInfo info, StreamingContext context) : base(info, context) { }

        private void Fetch(DataMap map)
        {
            FetchValues(map);

            MarkOld();
        }
    }
    [Serializable]
    public sealed class ItemPneuPropValueCollection : BusinessListBase<ItemPneuPropValueCollection, ItemPneuPropValue>
    {
        /// <summary>
        /// Returns a list with no items, without any data access.
        /// </summary>
        public static ItemPneuPropValueCollection Empty()
		{
			return new ItemPneuPropValueCollection();
		}

        #region Static Factory Methods
        /// <summary>
        /// Callback form that starts DataPortal.BeginFetch and hands the outcome to callback as a
        /// DataPortalResult.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<ItemPneuPropValueCollection>> callback, string propCode, string width, string profile, string dimension)
        {
            DataPortal.BeginFetch<ItemPneuPropValueCollection>(new Criteria(propCode, width, profile, dimension), callback);
        }
        public static ItemPneuPropValueCollection Get(string propCode, string width, string profile, string dimension)
        {
            return ItemPneuPropValueCollection.Get(new Criteria(propCode, width, profile, dimension));
        }
        /// <summary>
        /// On the server the list is filled directly, with no portal call; anywhere else the
        /// request goes through DataPortal.Fetch with the same criteria.
        /// </summary>
        private static ItemPneuPropValueCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var dataProvider = new ItemPneuPropValueCollection();
                
                dataProvider.Fetch(criteria);

                return dataProvider;
            }
            else
            {
                return DataPortal.Fetch<ItemPneuPropValueCollection>(criteria);
            }
        }
        public static Task<ItemPneuPropValueCollection> GetAsync(string propCode, string width, string profile, string dimension)
        {
            return DataPortal.FetchAsync<ItemPneuPropValueCollection>(new Criteria(propCode, width, profile, dimension));
        }
        #endregion

        private ItemPneuPropValueCollection() { }

        private ItemPneuPropValueCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #region Fetch Methods
        private void Fetch(Criteria criteria)
        {
            base.Fetch("pItemPneuPropValue_S", criteria, ItemPneuPropValue.Get);
        }
        /// <summary>
        /// Portal entry point. The object argument must be this class's Criteria, or the cast
        /// throws.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }
        #endregion

        /// <summary>
        /// Carries the four filter strings. The setters are private, so the values are fixed in the
        /// constructor, and the serialization constructor restores them from serialized data.
        /// </summary>
        [Serializable]
        sealed class Criteria : CriteriaBase<Criteria>
        {
            public string PropCode
            {
                get { return ReadProperty<string>(PropCodeProperty); }
                private set { LoadProperty<string>(PropCodeProperty, value); }
            }
            public string Width
            {
                get { return ReadProperty<string>(WidthProperty); }
                private set { LoadProperty<string>(WidthProperty, value); }
            }
            public string Profile
            {
                get { return ReadProperty<string>(ProfileProperty); }
                private set { LoadProperty<string>(ProfileProperty, value); }
            }
            public string Dimension
            {
                get { return ReadProperty<string>(DimensionProperty); }
                private set { LoadProperty<string>(DimensionProperty, value); }
            }
            
            private static IPropertyInfo<string> PropCodeProperty = RegisterProperty<string>(p => p.PropCode);
            private static IPropertyInfo<string> WidthProperty = RegisterProperty<string>(p => p.Width);
            private static IPropertyInfo<string> ProfileProperty = RegisterProperty<string>(p => p.Profile);
            private static IPropertyInfo<string> DimensionProperty = RegisterProperty<string>(p => p.Dimension);

            public Criteria(string propCode, string width, string profile, string dimension)
            {
                PropCode = propCode;
                Width = width;
                Profile = profile;
                Dimension = dimension;
            }
            
            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }
    }
}
