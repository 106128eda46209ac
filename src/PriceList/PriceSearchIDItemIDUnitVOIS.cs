/*
 * Holds one read-only result row with an item id, a unit id and a string item code, filled from a
 * DataMap row. The collection's Fetch passes Get as its row reader, so each row goes through Get,
 * then the private constructor, then Fetch, which loads the values and then calls MarkOld. The
 * static constructor registers the three property infos that the getters read.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.BELSADEX.PriceList
{
    [Serializable]
    public sealed class PriceSearchIDItemIDUnitVOIS : BusinessBase<PriceSearchIDItemIDUnitVOIS>
    {
        /// <summary>
        /// The properties have getters only, so their values enter solely through FetchValues in
        /// Fetch.
        /// </summary>
        public int IDItem
        {
            get { return ReadProperty(IDItemProperty); }
        }
        public int IDUnit
        {
            get { return ReadProperty(IDUnitProperty); }
        }
        public string VOISIDItem
        {
            get { return ReadProperty(VOISIDItemProperty); }
        }

        protected override void AddBusinessRules()
        {
        }

        /// <summary>
        /// The three static fields have no initializers, so these assignments are the only values
        /// they ever get, and they are made before any getter can run.
        /// </summary>
        static PriceSearchIDItemIDUnitVOIS()
        {
            //register properties

            IDItemProperty = RegisterProperty<int>(p => p.IDItem, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
            IDUnitProperty = RegisterProperty<int>(p => p.IDUnit, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
            VOISIDItemProperty = RegisterProperty<string>(p => p.VOISIDItem, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        }
        static IPropertyInfo<int> IDItemProperty;
        static IPropertyInfo<int> IDUnitProperty;
        static IPropertyInfo<string> VOISIDItemProperty;


        /// <summary>
        /// The collection's Fetch passes this method as its row reader, so it runs once for each
        /// row the procedure returns.
        /// </summary>
        internal static PriceSearchIDItemIDUnitVOIS Get(DataMap map)
        {
            return new PriceSearchIDItemIDUnitVOIS(map);
        }

        PriceSearchIDItemIDUnitVOIS(DataMap map)
        {
            this.Fetch(map);
        }
        private PriceSearchIDItemIDUnitVOIS()
        {
        }

        PriceSearchIDItemIDUnitVOIS(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// MarkOld comes last, after every property has its value from the map.
        /// </summary>
        void Fetch(DataMap map)
        {
            //load values from map into properties
            this.FetchValues(map);

            //mark old
            this.MarkOld();
        }
    }
}
