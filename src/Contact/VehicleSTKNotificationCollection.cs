/*
 * Loads the list of VehicleSTKNotification rows for one STK date. Each public Get wraps the date
 * in a private Criteria. The synchronous path fetches in-process on the server and otherwise goes
 * through DataPortal.Fetch, while the callback path always uses DataPortal.BeginFetch. Fetching
 * runs pVehicleSTKNotification_S with the criteria and builds each item with
 * VehicleSTKNotification.Get.
 */
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.BELSADEX.Contact
{
    [Serializable]
    public sealed class VehicleSTKNotificationCollection : BusinessListBase<VehicleSTKNotificationCollection, VehicleSTKNotification>
    {
        #region Factory Methods

        /// <summary>
        /// The result or error arrives in the callback rather than as a return value.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<VehicleSTKNotificationCollection>> callback, DateTime stkDate)
        {
            DataPortal.BeginFetch<VehicleSTKNotificationCollection>(new Criteria(stkDate), callback);
        }

        public static VehicleSTKNotificationCollection Get(DateTime stkDate)
        {
            return Get(new Criteria(stkDate));
        }

        private static VehicleSTKNotificationCollection Get(Criteria criteria)
        {
            // On the server the list is built and filled in place, with no DataPortal call.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new VehicleSTKNotificationCollection();
                result.Fetch(criteria);
                return result;
            }
            else
                return DataPortal.Fetch<VehicleSTKNotificationCollection>(criteria);
        }

        #endregion

        #region Constructors

        private VehicleSTKNotificationCollection()
        { /* Require use of factory methods */ }

        private VehicleSTKNotificationCollection(SerializationInfo info, StreamingContext context)
            :
                base(info, context)
        {
        }
        #endregion

        #region Data Access

        private void Fetch(Criteria criteria)
        {
            Fetch("pVehicleSTKNotification_S", criteria, VehicleSTKNotification.Get);
        }

        /// <summary>
        /// Casts the criteria directly, so any object other than this class's Criteria throws
        /// InvalidCastException.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        #endregion

        #region Nested Criteria

        /// <summary>
        /// Carries only the date, and its setter is private, so the value is fixed once the
        /// constructor runs.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            #region Properties

            private static readonly IPropertyInfo<DateTime> STKDateProperty = RegisterProperty<DateTime>(p => p.STKDate);

            public DateTime STKDate
            {
                get { return ReadProperty(STKDateProperty); }
                private set { LoadProperty(STKDateProperty, value); }
            }

            #endregion

            #region Constructors

            public Criteria(DateTime stkDate)
            {
                STKDate = stkDate;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                :
                    base(info, context)
            {
            }
            #endregion
        }
        #endregion
    }
}
