/*
 * Loads OrderOutOutput rows for a date range and the current user's branch. The callback Get and
 * GetAsync send a Criteria holding both dates through the data portal, while the synchronous Get
 * fetches in-process on the server and uses the portal elsewhere. Fetch is reached directly or
 * through DataPortalFetch. It combines the criteria with IDOwnerBranch, picks the connection and
 * runs pDW_rOrderOutOutput_S, turning each row into an OrderOutOutput. Empty returns a list that
 * was never fetched.
 */
using System;
using System.Runtime.Serialization;
using VELVITO.Library;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;

#region PartialPresenter



#endregion




namespace VELVITO.Library.BELSADEX.Sale
{
    #region OrderOutOutputCollection
    [Serializable]
    public sealed partial class OrderOutOutputCollection : AvalancheX.BusinessListBase<OrderOutOutputCollection, OrderOutOutput>
    {
        /// <summary>
        /// Builds a new list without touching the database. Callers use it where an empty result is
        /// needed without a fetch.
        /// </summary>
        public static OrderOutOutputCollection Empty()
        {
            return new OrderOutOutputCollection();
        }


        #region Factory Methods


        /// <summary>
        /// Neither date is checked here or in Criteria. dateFrom and dateTill reach the procedure
        /// as given, even when dateFrom is later than dateTill.
        /// </summary>
        public static void Get(EventHandler<AvalancheX.Transport.Client.DataPortalResult<OrderOutOutputCollection>> callback, DateTime dateFrom, DateTime dateTill)
        {
            AvalancheX.Transport.Client.DataPortal.BeginFetch<OrderOutOutputCollection>(new Criteria(dateFrom, dateTill), callback);
        }

        public static OrderOutOutputCollection Get(DateTime dateFrom, DateTime dateTill)
        {
            return Get(new Criteria(dateFrom, dateTill));
        }

        /// <summary>
        /// Same split as the other factories: in-process construction and Fetch on the server,
        /// DataPortal.Fetch with the criteria anywhere else.
        /// </summary>
        private static OrderOutOutputCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                OrderOutOutputCollection obj = new OrderOutOutputCollection();
                obj.Fetch(criteria);
                return obj;
            }
            else
            {
                return AvalancheX.Transport.Client.DataPortal.Fetch<OrderOutOutputCollection>(criteria);
            }
        }

        public static System.Threading.Tasks.Task<OrderOutOutputCollection> GetAsync(DateTime dateFrom, DateTime dateTill)
        {
            return AvalancheX.Transport.Client.DataPortal.FetchAsync<OrderOutOutputCollection>(new Criteria(dateFrom, dateTill));
        }
        #endregion



        /// <summary>
        /// Holds the two range bounds for the portal trip. The private LoadProperty setters fix
        /// them at construction, and the SerializationInfo constructor allows the criteria to be
        /// deserialized.
        /// </summary>
        [Serializable]
        private sealed class Criteria : AvalancheX.CriteriaBase<Criteria>
        {
            private static IPropertyInfo<DateTime> DateFromProperty = RegisterProperty<DateTime>(p => p.DateFrom);
            public DateTime DateFrom
            {
                get { return ReadProperty<DateTime>(DateFromProperty); }
                private set { LoadProperty<DateTime>(DateFromProperty, value); }
            }

            private static IPropertyInfo<DateTime> DateTillProperty = RegisterProperty<DateTime>(p => p.DateTill);
            public DateTime DateTill
            {
                get { return ReadProperty<DateTime>(DateTillProperty); }
                private set { LoadProperty<DateTime>(DateTillProperty, value); }
            }



            public Criteria(DateTime dateFrom, DateTime dateTill)
            {
                DateFrom = dateFrom;
                DateTill = dateTill;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context) { }
        }
    }
    #endregion



    #region OrderOutOutputCollection_PartialPresenter


    public sealed partial class OrderOutOutputCollection
    {
        private OrderOutOutputCollection() { }

        private OrderOutOutputCollection(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        private void Fetch(Criteria criteria)
        {
            // GetParameters receives a one-entry map that holds the user's branch as
            // IDOwnerBranch. Its return value is what gets passed to base.Fetch below.
            var parameters = criteria.GetParameters(new DataMap(1) { { "IDOwnerBranch", ApplicationContext.User.Identity.IDBranch } });
            // In BELSADEX mode the statistics are read from the reporting connection "VOISDW";
            // otherwise the default connection is used. The procedure has to exist in whichever
            // database is chosen.
            var connectionStringCode = VELVITO.Library.Common.Settings.BELSADEXMode ? "VOISDW" : ApplicationContext.DefaultConnectionStringCode;

            // Each returned row goes through OrderOutOutput.Get, so every item in the list has
            // been loaded and marked old by its own Fetch.
            base.Fetch(connectionStringCode, "pDW_rOrderOutOutput_S", -1, parameters, OrderOutOutput.Get);
        }

        #region DataPortal

        /// <summary>
        /// Casts to this class's own Criteria. Any other criteria type throws InvalidCastException
        /// before Fetch runs.
        /// </summary>
        protected override void DataPortalFetch(Object criteria)
        {
            Fetch((Criteria)criteria);
        }

        #endregion
    }
    #endregion
}
