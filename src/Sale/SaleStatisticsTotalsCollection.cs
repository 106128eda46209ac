/*
 * Loads the sales totals list for a date range, with one SaleStatisticsTotals per row returned by
 * the pDW_rSaleStatisticsTotals_S stored procedure. A private Criteria carries the two dates. The
 * synchronous Get fetches in process on the server and through DataPortal elsewhere. The callback
 * Get and GetAsync always use DataPortal, which calls DataPortalFetch. Unlike
 * SaleStatisticsByObjectTypeCollection, Fetch here names no connection code.
 */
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
    public sealed class SaleStatisticsTotalsCollection : BusinessListBase<SaleStatisticsTotalsCollection, SaleStatisticsTotals>
    {
        /// <summary>
        /// Date range wrapper sent through the data portal; settable only through its constructor.
        /// It is a separate nested type from the identically shaped Criteria of the by-object-type
        /// list, so the two are not interchangeable.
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
        /// Gives an empty list without querying, usable as a default value before any fetch.
        /// </summary>
        public static SaleStatisticsTotalsCollection Empty()
        {
            return new SaleStatisticsTotalsCollection();
        }

        public static void Get(EventHandler<DataPortalResult<SaleStatisticsTotalsCollection>> callback, DateTime dateFrom, DateTime dateTill)
        {
            DataPortal.BeginFetch<SaleStatisticsTotalsCollection>(new Criteria(dateFrom, dateTill), callback);
        }

        public static SaleStatisticsTotalsCollection Get(DateTime dateFrom, DateTime dateTill)
        {
            return Get(new Criteria(dateFrom, dateTill));
        }

        /// <summary>
        /// Server execution fetches directly; other locations route through the data portal, which
        /// ends in DataPortalFetch.
        /// </summary>
        private static SaleStatisticsTotalsCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new SaleStatisticsTotalsCollection();
                result.Fetch(criteria);
                return result;
            }
            else
            {
                return DataPortal.Fetch<SaleStatisticsTotalsCollection>(criteria);
            }
        }

        public static Task<SaleStatisticsTotalsCollection> GetAsync(DateTime dateFrom, DateTime dateTill)
        {
            return DataPortal.FetchAsync<SaleStatisticsTotalsCollection>(new Criteria(dateFrom, dateTill));
        }

        private SaleStatisticsTotalsCollection()
        { }

        private SaleStatisticsTotalsCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        { }

        private void Fetch(Criteria criteria)
        {
            // Adds the current user's branch so callers cannot ask for totals of another branch.
            // criteria.GetParameters receives this map and returns the parameters passed on to the
            // procedure.
            var parameters = criteria.GetParameters(new DataMap(1) {
                { "IDOwnerBranch", ApplicationContext.User.Identity.IDBranch }
            });

            // This base.Fetch overload takes the procedure name first and the row factory before
            // -1, an argument order that differs from the by-object-type fetch.
            // SaleStatisticsTotals.Get builds each row.
            base.Fetch("pDW_rSaleStatisticsTotals_S", parameters, SaleStatisticsTotals.Get, -1);
        }

        /// <summary>
        /// Called by the data portal; the cast to this class's Criteria throws InvalidCastException
        /// if any other object arrives.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }
    }
}
