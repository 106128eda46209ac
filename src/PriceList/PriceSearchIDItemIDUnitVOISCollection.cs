/*
 * Loads the item, unit and item-code rows for an array of item ids, optionally for one contact, by
 * running the stored procedure pPriceSearchIDItemIDUnitVOIS_S. The public Get wraps its arguments
 * in Criteria. The private Get runs Fetch in place when already executing on the server; otherwise
 * it calls DataPortal.Fetch, which comes back through DataPortalFetch to the same Fetch. Fetch
 * keeps the contact id and, when a contact is given, reads the contact's code back from an output
 * parameter. OnGetState and OnSetState carry both contact values across serialization.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.BELSADEX.PriceList
{
    [Serializable]
    public sealed class PriceSearchIDItemIDUnitVOISCollection : BusinessListBase<PriceSearchIDItemIDUnitVOISCollection, PriceSearchIDItemIDUnitVOIS>
    {
        public int IDContact { get; private set; }
        public string VOISIDContact { get; private set; }

        /// <summary>
        /// The new modifier hides a member named Criteria inherited from the base list type, so
        /// inside this class Criteria means this nested type.
        /// </summary>
        [Serializable]
        new sealed class Criteria : CriteriaBase<Criteria>
        {
            static IPropertyInfo<Int32[]> IDItemTableProperty = RegisterProperty<Int32[]>(p => p.IDItemTable);
            static IPropertyInfo<Int32> IDContactProperty = RegisterProperty<Int32>(p => p.IDContact);

            public Int32[] IDItemTable { get { return ReadProperty<Int32[]>(IDItemTableProperty); } private set { LoadProperty<Int32[]>(IDItemTableProperty, value); } }
            public Int32 IDContact { get { return ReadProperty<Int32>(IDContactProperty); } private set { LoadProperty<Int32>(IDContactProperty, value); } }

            public Criteria(Int32[] idItemTable, Int32 idContact)
            {
                this.IDItemTable = idItemTable;
                this.IDContact = idContact;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }
        }

        public static PriceSearchIDItemIDUnitVOISCollection Get(Int32[] idItemTable, Int32 idContact)
        {
            return Get(new Criteria(idItemTable, idContact));
        }

        /// <summary>
        /// On the server Fetch runs directly on a new list without going through the portal;
        /// elsewhere DataPortal.Fetch takes the criteria and ends in DataPortalFetch.
        /// </summary>
        static PriceSearchIDItemIDUnitVOISCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                PriceSearchIDItemIDUnitVOISCollection result = new PriceSearchIDItemIDUnitVOISCollection();
                result.Fetch(criteria);
                return result;
            }
            return DataPortal.Fetch<PriceSearchIDItemIDUnitVOISCollection>(criteria);
        }

        PriceSearchIDItemIDUnitVOISCollection()
        {
        }

        PriceSearchIDItemIDUnitVOISCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);

            info.AddValue("IDContact", IDContact);
            info.AddValue("VOISIDContact", VOISIDContact);
        }

        /// <summary>
        /// Each key is read only if it is present. State written without a key leaves that property
        /// at its default, which is 0 for IDContact and null for VOISIDContact.
        /// </summary>
        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);

            SerializationInfoExtensions.NameSet nameSet = info.GetNameSet();
            if (nameSet.Contains("IDContact"))
            {
                IDContact = info.GetValue<Int32>("IDContact");
            }
            if (nameSet.Contains("VOISIDContact"))
            {
                VOISIDContact = info.GetValue<String>("VOISIDContact");
            }
        }

        void Fetch(Criteria criteria)
        {
            IDContact = criteria.IDContact;
            DataMap parameters = new DataMap(3);
            // Int32.MinValue means no contact. In that case neither IDContact nor the
            // VOISIDContact output is sent, and VOISIDContact stays null; for example, Get(new[] {
            // 5, 7 }, Int32.MinValue) sends only IDItemTable.
            if (IDContact != Int32.MinValue)
            {
                // The output slot is typed string with size 50 and starts as null; it is read back
                // after the fetch.
                parameters
                .Add("IDContact", this.IDContact)
                .Add(new DataMapping("VOISIDContact", new OutputMapping(typeof(string), 50)), null);
            }
            parameters
            .Add("IDItemTable", criteria.IDItemTable);

            base.Fetch("pPriceSearchIDItemIDUnitVOIS_S", parameters, PriceSearchIDItemIDUnitVOIS.Get);

            // The same check as above guards the read, so the output entry is looked up only when
            // it was added; the as string cast turns a non-string value into null.
            if (IDContact != Int32.MinValue)
            {
                this.VOISIDContact = parameters["VOISIDContact"] as string;
            }
        }

        protected override void DataPortalFetch(object criteria)
        {
            this.Fetch((Criteria)criteria);
        }
    }
}
