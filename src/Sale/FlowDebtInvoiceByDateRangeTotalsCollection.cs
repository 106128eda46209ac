/*
 * Loads the debt invoice date-range totals for the branch of the signed-in user. Get picks its
 * path by where it runs: on the server it builds and fills the list directly, and elsewhere it
 * asks the DataPortal, whose fetch ends in DataPortalFetch and the same private Fetch. Each row of
 * the stored procedure result becomes one FlowDebtInvoiceByDateRangeTotals through its Get
 * factory.
 */
using System;
using System.Threading.Tasks;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Data;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.BELSADEX.Sale
{
    [Serializable]
    public sealed class FlowDebtInvoiceByDateRangeTotalsCollection : BusinessListBase<FlowDebtInvoiceByDateRangeTotalsCollection, FlowDebtInvoiceByDateRangeTotals>
    {
        /// <summary>
        /// Returns a new list that is never fetched, for callers that need a list without a
        /// database call.
        /// </summary>
        public static FlowDebtInvoiceByDateRangeTotalsCollection Empty()
        {
            return new FlowDebtInvoiceByDateRangeTotalsCollection();
        }

        #region Factory methods

        public static void Get(EventHandler<DataPortalResult<FlowDebtInvoiceByDateRangeTotalsCollection>> callback)
        {
            DataPortal.BeginFetch<FlowDebtInvoiceByDateRangeTotalsCollection>(callback);
        }

        public static FlowDebtInvoiceByDateRangeTotalsCollection Get()
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                FlowDebtInvoiceByDateRangeTotalsCollection result = new FlowDebtInvoiceByDateRangeTotalsCollection();
                result.Fetch();
                return result;
            }
            else
            {
                return DataPortal.Fetch<FlowDebtInvoiceByDateRangeTotalsCollection>();
            }
        }

        /// <summary>
        /// Unlike Get, this always goes through the DataPortal, even on the server.
        /// </summary>
        public static Task<FlowDebtInvoiceByDateRangeTotalsCollection> GetAsync()
        {
            return DataPortal.FetchAsync<FlowDebtInvoiceByDateRangeTotalsCollection>();
        }

        #endregion

        #region Constructors

        private FlowDebtInvoiceByDateRangeTotalsCollection()
        {
            /* require use of factory methods */
        }

        private FlowDebtInvoiceByDateRangeTotalsCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            /* requires ref to serialization constructor of base type, default operator does not provide that */
        }

        #endregion

        #region Data Access

        private void Fetch()
        {
            // The branch comes from the current identity rather than from an argument, so the
            // result depends on who is signed in.
            DataMap criteria = new DataMap
            {
                { "IDOwnerBranch", ApplicationContext.User.Identity.IDBranch }
            };

            Fetch("pFlowDebtInvoice_ByDateRangeTotals_S"
                    , criteria
                    , FlowDebtInvoiceByDateRangeTotals.Get
                    , -1);
        }

        /// <summary>
        /// The criteria object is ignored; only the user's branch filters the query.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch();
        }

        #endregion
    }
}
