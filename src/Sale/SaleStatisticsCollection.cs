/*
 * Loads a read-only list of SaleStatistics rows for a date range and the current user's branch.
 * The public Get overloads and GetAsync wrap the range in a private Criteria. The callback and
 * task overloads always go through DataPortal. The synchronous Get fills the list in-process on
 * the server, and otherwise goes through DataPortal. DataPortal requests come back in through
 * DataPortalFetch, so every path ends in the private Fetch, which builds the query parameters and
 * turns each returned row into an item.
 */
using System;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.BELSADEX.Sale
{
    /// <summary>
    /// SaleStatisticsCollection (read only object).<br/>
    /// This is a generated <see cref="SaleStatisticsCollection"/> business object.
    /// </summary>
    /// <remarks>
    /// This class is a collection of <see cref="SaleStatistics"/> items.
    /// </remarks>
    [Serializable]
    public sealed class SaleStatisticsCollection : AvalancheX.BusinessListBase<SaleStatisticsCollection, SaleStatistics>
    {
        #region  Factory Methods

        /// <summary>
        /// Factory method. Loads an empty <see cref="SaleStatisticsCollection"/> collection.
        /// </summary>
        public static SaleStatisticsCollection Empty()
        {
            return new SaleStatisticsCollection();
        }

        /// <summary>
        /// Returns at once; the filled list or the error arrives later through the callback.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<SaleStatisticsCollection>> callback, DateTime dateFrom, DateTime dateTill)
        {
            DataPortal.BeginFetch<SaleStatisticsCollection>(new Criteria(dateFrom, dateTill),
                callback);
        }

        public static SaleStatisticsCollection Get(DateTime dateFrom, DateTime dateTill)
        {
            return Get(new Criteria(dateFrom, dateTill));
        }

        private static SaleStatisticsCollection Get(Criteria criteria)
        {
            // On the server location the list is filled in this process and the data portal is
            // skipped. Everywhere else the fetch goes through DataPortal.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                SaleStatisticsCollection list = new SaleStatisticsCollection();
                list.Fetch(criteria);
                return list;

            }
            return DataPortal.Fetch<SaleStatisticsCollection>(criteria);
        }

        /// <summary>
        /// Unlike the synchronous Get, there is no server shortcut here, so the fetch always passes
        /// through DataPortal.
        /// </summary>
        public static System.Threading.Tasks.Task<SaleStatisticsCollection> GetAsync(DateTime dateFrom, DateTime dateTill)
        {
            return DataPortal.FetchAsync<SaleStatisticsCollection>(new Criteria(dateFrom, dateTill));
        }

        private SaleStatisticsCollection()
        { }

        private SaleStatisticsCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// Fetches the list by a date range.
        /// </summary>
        /// <param name="criteria">The criteria.</param>
        private void Fetch(Criteria criteria)
        {
            // The map starts with only the branch key; the date range is added from the criteria
            // below.
            DataMap parameters = new DataMap(1);
            // The branch comes from the current user's identity, so two users asking for the same
            // range can get different rows.
            parameters["IDOwnerBranch"] = ApplicationContext.User.Identity.IDBranch;

            // The map returned here, not the local parameters map, is what the query receives.
            var dataMap = criteria.GetParameters(parameters);

            // SaleStatistics.Get builds each item from one row's map and marks it old.
            Fetch("pDW_rSaleStatistics_S", dataMap, SaleStatistics.Get);
        }

        #endregion  Factory Methods

        /// <summary>
        /// Carries the date range through the data portal, which is why it is serializable.
        /// </summary>
        [Serializable]
        private sealed class Criteria : AvalancheX.CriteriaBase<Criteria>
        {
            #region Properties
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
            #endregion

            #region  PropertyInfo Declarations
            private static IPropertyInfo<DateTime> DateFromProperty = RegisterProperty<DateTime>(p => p.DateFrom);
            private static IPropertyInfo<DateTime> DateTillProperty = RegisterProperty<DateTime>(p => p.DateTill);
            #endregion

            public Criteria(DateTime dateFrom, DateTime dateTill)
                : base()
            {
                this.DateFrom = dateFrom;
                this.DateTill = dateTill;
            }

            private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            { }
        }

        /// <summary>
        /// The cast expects this class's own Criteria; any other criteria object throws.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            this.Fetch((Criteria)criteria);
        }
    }
}
