/*
 * Fetches the per-flag open-order totals for the current user's branch. Get() fetches in-process
 * on the server and through the client data portal elsewhere, while the callback Get and GetAsync
 * always use the portal. No criteria object is involved: DataPortalFetch ignores its argument and
 * calls Fetch. Fetch reads IDBranch from the user identity and builds each row with
 * OrderOutOpenedByFlagTotals.Get.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using VELVITO.Library;




namespace VELVITO.Library.BELSADEX.Sale
{
    #region OrderOutOpenedByFlagTotalsCollection
    [Serializable]
    public sealed partial class OrderOutOpenedByFlagTotalsCollection : AvalancheX.BusinessListBase<OrderOutOpenedByFlagTotalsCollection, OrderOutOpenedByFlagTotals>
    {
        /// <summary>
        /// Returns a new list with no fetch and no database access, for callers that need an empty
        /// collection.
        /// </summary>
        public static OrderOutOpenedByFlagTotalsCollection Empty()
        {
            return new OrderOutOpenedByFlagTotalsCollection();
        }


        #region Factory Methods


        public static void Get(EventHandler<AvalancheX.Transport.Client.DataPortalResult<OrderOutOpenedByFlagTotalsCollection>> callback)
        {
            AvalancheX.Transport.Client.DataPortal.BeginFetch<OrderOutOpenedByFlagTotalsCollection>(callback);
        }

        public static OrderOutOpenedByFlagTotalsCollection Get()
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                OrderOutOpenedByFlagTotalsCollection obj = new OrderOutOpenedByFlagTotalsCollection();
                obj.Fetch();
                return obj;
            }
            else
            {
                return AvalancheX.Transport.Client.DataPortal.Fetch<OrderOutOpenedByFlagTotalsCollection>();
            }
        }

        public static System.Threading.Tasks.Task<OrderOutOpenedByFlagTotalsCollection> GetAsync()
        {
            return AvalancheX.Transport.Client.DataPortal.FetchAsync<OrderOutOpenedByFlagTotalsCollection>();
        }
        #endregion
    }
    #endregion



    #region OrderOutOpenedByFlagTotalsCollection_PartialPresenter


    public sealed partial class OrderOutOpenedByFlagTotalsCollection
    {
        private OrderOutOpenedByFlagTotalsCollection() { }

        private OrderOutOpenedByFlagTotalsCollection(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        private void Fetch()
        {
            // The branch is read from ApplicationContext.User.Identity when the fetch runs, so the
            // rows depend on the identity present on the side where Fetch executes.
            var parameters = new DataMap(1) { { "IDBranch", ApplicationContext.User.Identity.IDBranch } };

            base.Fetch("pOrderOut_OpenedByFlagTotals_S", parameters, OrderOutOpenedByFlagTotals.Get);
        }

        #region DataPortal

        protected override void DataPortalFetch(Object criteria)
        {
            Fetch();
        }

        #endregion
    }
    #endregion
}
