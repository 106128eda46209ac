/*
 * Fetches mechanic order totals for a date range as a list of MechanicOrdersTotals rows. The
 * static Get methods wrap the two dates in a Criteria. The synchronous path runs Fetch in place on
 * the server and goes through DataPortal elsewhere, while the callback and Task variants always
 * use the portal, which calls back into DataPortalFetch. Fetch adds the current user's branch as
 * IDOwnerBranch, lets the criteria produce the parameters, and runs pDW_rMechanicOrders_Totals_S
 * on the connection chosen by Settings.BELSADEXMode.
 */
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;
using VELVITO.Library.Common;

namespace VELVITO.Library.BELSADEX.Sale
{
    [Serializable()]
    public sealed class MechanicOrdersTotalsCollection : BusinessListBase<MechanicOrdersTotalsCollection, MechanicOrdersTotals>
    {
        /// <summary>
        /// Holds the date range; values are set only in the constructor, and nothing here checks
        /// that DateFrom comes before DateTill.
        /// </summary>
        [Serializable()]
        private sealed class Criteria : CriteriaBase<MechanicOrdersTotalsCollection.Criteria>
        {
            public DateTime DateFrom
            {
                get { return this.ReadProperty(DateFromProperty); }
                private set { this.LoadProperty(DateFromProperty, value); }
            }

            public DateTime DateTill
            {
                get { return this.ReadProperty(DateTillProperty); }
                private set { this.LoadProperty(DateTillProperty, value); }
            }

            #region Business Methods

            public Criteria(DateTime dateFrom, DateTime dateTill)
            {
                DateFrom = dateFrom;
                DateTill = dateTill;
            }

            #endregion

            #region Csla.Generator Boilerplate

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }

            private static IPropertyInfo<DateTime> DateFromProperty = RegisterProperty<DateTime>(p => p.DateFrom);
            private static IPropertyInfo<DateTime> DateTillProperty = RegisterProperty<DateTime>(p => p.DateTill);
            #endregion
        }

        /// <summary>
        /// Returns a list with no rows and without any database call.
        /// </summary>
        public static MechanicOrdersTotalsCollection Empty()
        {
            return new MechanicOrdersTotalsCollection();
        }

        public static void Get(EventHandler<DataPortalResult<MechanicOrdersTotalsCollection>> callback, DateTime dateFrom, DateTime dateTill)
        {
            DataPortal.BeginFetch<MechanicOrdersTotalsCollection>(new Criteria(dateFrom, dateTill), callback);
        }

        public static MechanicOrdersTotalsCollection Get(DateTime dateFrom, DateTime dateTill)
        {
            return MechanicOrdersTotalsCollection.Get(new Criteria(dateFrom, dateTill));
        }

        /// <summary>
        /// Backs the synchronous public Get; on the server it skips the portal round trip and
        /// fetches directly.
        /// </summary>
        private static MechanicOrdersTotalsCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                MechanicOrdersTotalsCollection result = new MechanicOrdersTotalsCollection();
                result.Fetch(criteria);
                return result;
            }
            else
            {
                return DataPortal.Fetch<MechanicOrdersTotalsCollection>(criteria);
            }
        }

        /// <summary>
        /// Goes through the portal even when already running on the server.
        /// </summary>
        public static Task<MechanicOrdersTotalsCollection> GetAsync(DateTime dateFrom, DateTime dateTill)
        {
            return DataPortal.FetchAsync<MechanicOrdersTotalsCollection>(new Criteria(dateFrom, dateTill));
        }

        #region DataPortal

        private MechanicOrdersTotalsCollection()
        { /* Require use of factory method */ }

        #region Csla.Generator Boilerplate

        private MechanicOrdersTotalsCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

        private void Fetch(Criteria criteria)
        {
            // The owner branch is not part of the criteria: it comes from ApplicationContext.User
            // at fetch time, not from the caller's arguments.
            DataMap map = new DataMap(1);
            map.Add("IDOwnerBranch", ApplicationContext.User.Identity.IDBranch);
            DataMap prms = criteria.GetParameters(map);
            // In BELSADEX mode the totals come from the separate VOISDW data source; otherwise
            // they come from the default connection.
            var connectionStringCode = Settings.BELSADEXMode ? "VOISDW" : ApplicationContext.DefaultConnectionStringCode;
            // Each returned row becomes a MechanicOrdersTotals through its Get factory.
            base.Fetch(connectionStringCode, "pDW_rMechanicOrders_Totals_S", -1, prms, MechanicOrdersTotals.Get);
        }

        /// <summary>
        /// Casts to this class's Criteria, so any other criteria object throws
        /// InvalidCastException.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }
        #endregion
    }
}
