/*
 * Loads a read-only list of sales statistics grouped by object type for a date range, with one
 * SaleStatisticsByObjectType per row of the pDW_rSaleStatistics_ByObjectType_S stored procedure.
 * Each public entry point wraps the two dates in the private Criteria. Only the synchronous Get
 * checks for server execution and fetches in process. The callback Get and GetAsync always go
 * through DataPortal, which ends in DataPortalFetch. Both routes meet in the private Fetch, which
 * adds the user's branch to the parameters.
 */
using System;
using System.Threading.Tasks;

namespace VELVITO.Library.BELSADEX.Sale
{
    using System;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;

    using AvalancheX;
    using AvalancheX.Business;
    using AvalancheX.Business.FieldManager;
    using AvalancheX.Data;
    using AvalancheX.Transport.Client;

    [Serializable]
    public sealed class SaleStatisticsByObjectTypeCollection : BusinessListBase<SaleStatisticsByObjectTypeCollection, SaleStatisticsByObjectType>
    {
        /// <summary>
        /// Carries the date range across the data portal. Its values are set only by the public
        /// constructor and restored by the serialization constructor, so other code can only read
        /// them.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static IPropertyInfo<DateTime> DateFromProperty = RegisterProperty<DateTime>(p => p.DateFrom);
            private static IPropertyInfo<DateTime> DateTillProperty = RegisterProperty<DateTime>(p => p.DateTill);

            public DateTime DateFrom
            {
                get { return ReadProperty(DateFromProperty); }
                private set { LoadProperty(DateFromProperty, value); }
            }

            public DateTime DateTill
            {
                get { return ReadProperty(DateTillProperty); }
                private set { LoadProperty(DateTillProperty, value); }
            }

            public Criteria(DateTime dateFrom, DateTime dateTill)
            {
                this.DateFrom = dateFrom;
                this.DateTill = dateTill;
            }

            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context)
            { }
        }

        /// <summary>
        /// Returns a list with no rows and runs no query, for callers that need a placeholder
        /// before any fetch.
        /// </summary>
        public static SaleStatisticsByObjectTypeCollection Empty()
        {
            return new SaleStatisticsByObjectTypeCollection();
        }

        public static void Get(EventHandler<DataPortalResult<SaleStatisticsByObjectTypeCollection>> callback, DateTime dateFrom, DateTime dateTill)
        {
            DataPortal.BeginFetch<SaleStatisticsByObjectTypeCollection>(new Criteria(dateFrom, dateTill), callback);
        }

        public static SaleStatisticsByObjectTypeCollection Get(DateTime dateFrom, DateTime dateTill)
        {
            return Get(new Criteria(dateFrom, dateTill));
        }

        /// <summary>
        /// On the server the fetch runs in process; anywhere else it goes through the data portal,
        /// which calls DataPortalFetch on the other side.
        /// </summary>
        private static SaleStatisticsByObjectTypeCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new SaleStatisticsByObjectTypeCollection();
                result.Fetch(criteria);
                return result;
            }
            else
            {
                return DataPortal.Fetch<SaleStatisticsByObjectTypeCollection>(criteria);
            }
        }

        public static Task<SaleStatisticsByObjectTypeCollection> GetAsync(DateTime dateFrom, DateTime dateTill)
        {
            return DataPortal.FetchAsync<SaleStatisticsByObjectTypeCollection>(new Criteria(dateFrom, dateTill));
        }

        private SaleStatisticsByObjectTypeCollection()
        { }

        private SaleStatisticsByObjectTypeCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        { }

        private void Fetch(Criteria criteria)
        {
            // The owner branch comes from the current user's identity, not from the caller, so
            // every query is scoped to that branch. This map is passed to criteria.GetParameters,
            // and its result becomes the procedure's parameters.
            var parameters = criteria.GetParameters(new DataMap(1) {
                { "IDOwnerBranch", ApplicationContext.User.Identity.IDBranch }
            });

            // When Common.Settings.GPDMode is set, the query goes to the connection coded VOISDW;
            // otherwise it goes to the application default. SaleStatisticsByObjectType.Get is the
            // factory called for each row.
            base.Fetch(Common.Settings.GPDMode ? "VOISDW" : ApplicationContext.DefaultConnectionStringCode, "pDW_rSaleStatistics_ByObjectType_S", -1, parameters, SaleStatisticsByObjectType.Get);
        }

        /// <summary>
        /// The data portal calls this entry point; the cast throws InvalidCastException if the
        /// object passed in is not this class's Criteria.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }
    }
}
