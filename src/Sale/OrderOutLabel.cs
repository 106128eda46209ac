/*
 * Loads a read-only set of order-out fields for one document, picked by its integer IDDoc, from
 * the procedure pOrderOutLabel_S. Three public factories start the load: a callback-based Get, a
 * Task-returning GetAsync, and a synchronous Get that delegates to the private Get(Criteria). That
 * private method builds and fills the object itself when running on the server, and otherwise
 * hands the criteria to the client data portal. The direct path and DataPortalFetch both end in
 * the private Fetch, which loads the values and then calls MarkOld. Every property is getter-only,
 * so values come only from that fetch.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;




namespace VELVITO.Library.BELSADEX.Sale
{
    #region OrderOutLabel

    [Serializable]
    public sealed partial class OrderOutLabel : AvalancheX.BusinessBase<OrderOutLabel>
    {
        /// <summary>
        /// The same pattern repeats for each field below: a static registration paired with a
        /// getter that reads through ReadProperty.
        /// </summary>
        private static IPropertyInfo<Int32> IDDocProperty = RegisterProperty<Int32>(p => p.IDDoc);
        public Int32 IDDoc
        {
            get { return ReadProperty<Int32>(IDDocProperty); }
        }

        private static IPropertyInfo<String> OrderOutNumberProperty = RegisterProperty<String>(p => p.OrderOutNumber);
        public String OrderOutNumber
        {
            get { return ReadProperty<String>(OrderOutNumberProperty); }
        }

        private static IPropertyInfo<String> CustomerNameProperty = RegisterProperty<String>(p => p.CustomerName);
        public String CustomerName
        {
            get { return ReadProperty<String>(CustomerNameProperty); }
        }

        private static IPropertyInfo<String> CustomerPhoneProperty = RegisterProperty<String>(p => p.CustomerPhone);
        public String CustomerPhone
        {
            get { return ReadProperty<String>(CustomerPhoneProperty); }
        }

        private static IPropertyInfo<String> CustomerEmailProperty = RegisterProperty<String>(p => p.CustomerEmail);
        public String CustomerEmail
        {
            get { return ReadProperty<String>(CustomerEmailProperty); }
        }

        private static IPropertyInfo<DateTime> DocDateProperty = RegisterProperty<DateTime>(p => p.DocDate);
        public DateTime DocDate
        {
            get { return ReadProperty<DateTime>(DocDateProperty); }
        }

        private static IPropertyInfo<String> SPZProperty = RegisterProperty<String>(p => p.SPZ);
        public String SPZ
        {
            get { return ReadProperty<String>(SPZProperty); }
        }

        private static IPropertyInfo<DateTime> WorkPlanDateProperty = RegisterProperty<DateTime>(p => p.WorkPlanDate);
        public DateTime WorkPlanDate
        {
            get { return ReadProperty<DateTime>(WorkPlanDateProperty); }
        }

        private static IPropertyInfo<TimeSpan> WorkPlanTimeProperty = RegisterProperty<TimeSpan>(p => p.WorkPlanTime);
        public TimeSpan WorkPlanTime
        {
            get { return ReadProperty<TimeSpan>(WorkPlanTimeProperty); }
        }

        /// <summary>
        /// Computed on each read, not stored: a date at midnight plus a WorkPlanTime of 9:30 yields
        /// that day at 09:30. DateTime addition throws ArgumentOutOfRangeException if the sum
        /// passes DateTime.MaxValue.
        /// </summary>
        public DateTime WorkPlanDateTime { get { return WorkPlanDate + WorkPlanTime; } }

        private static IPropertyInfo<String> WorkSourceNameProperty = RegisterProperty<String>(p => p.WorkSourceName);
        public String WorkSourceName
        {
            get { return ReadProperty<String>(WorkSourceNameProperty); }
        }

        private static IPropertyInfo<String> DocNoteProperty = RegisterProperty<String>(p => p.DocNote);
        public String DocNote
        {
            get { return ReadProperty<String>(DocNoteProperty); }
        }

        private static IPropertyInfo<String> InternalNoteProperty = RegisterProperty<String>(p => p.InternalNote);
        public String InternalNote
        {
            get { return ReadProperty<String>(InternalNoteProperty); }
        }

        #region Factory Methods

        /// <summary>
        /// This form always goes through the data portal, even on the server, and reports the
        /// result or error through the callback instead of returning it.
        /// </summary>
        public static void Get(EventHandler<AvalancheX.Transport.Client.DataPortalResult<OrderOutLabel>> callback, Int32 idDoc)
        {
            AvalancheX.Transport.Client.DataPortal.BeginFetch<OrderOutLabel>(new Criteria(idDoc), callback);
        }

        public static System.Threading.Tasks.Task<OrderOutLabel> GetAsync(Int32 idDoc)
        {
            return AvalancheX.Transport.Client.DataPortal.FetchAsync<OrderOutLabel>(new Criteria(idDoc));
        }

        public static OrderOutLabel Get(Int32 idDoc)
        {
            return Get(new Criteria(idDoc));
        }

        /// <summary>
        /// Checks ExecutionLocation so that a server caller skips the portal and fetches
        /// in-process. Any other location goes through DataPortal.Fetch with the same criteria.
        /// </summary>
        private static OrderOutLabel Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                OrderOutLabel label = new OrderOutLabel();
                label.Fetch(criteria);
                return label;
            }
            else
            {
                return AvalancheX.Transport.Client.DataPortal.Fetch<OrderOutLabel>(criteria);
            }
        }
        #endregion




        /// <summary>
        /// Carries the document id across the data portal. The private setter uses LoadProperty, so
        /// the id is fixed once constructed, and the SerializationInfo constructor lets the
        /// criteria be deserialized.
        /// </summary>
        [Serializable]
        private sealed class Criteria : AvalancheX.CriteriaBase<Criteria>
        {
            private static IPropertyInfo<Int32> IDDocProperty = RegisterProperty<Int32>(p => p.IDDoc);
            public Int32 IDDoc
            {
                get { return ReadProperty<Int32>(IDDocProperty); }
                private set { LoadProperty<Int32>(IDDocProperty, value); }
            }



            public Criteria(Int32 idDoc)
            {
                IDDoc = idDoc;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context) { }
        }
    }
    #endregion



    #region OrderOutLabel_PartialViewModel



    public sealed partial class OrderOutLabel
    {
        private OrderOutLabel() { }

        private OrderOutLabel(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        /// <summary>
        /// Passes the procedure name and criteria to base.Fetch. MarkOld is reached only if that
        /// call returns without throwing.
        /// </summary>
        private void Fetch(Criteria criteria)
        {
            base.Fetch("pOrderOutLabel_S", criteria);
            MarkOld();
        }

        #region DataPortal

        /// <summary>
        /// The cast accepts only the nested Criteria type. Any other object raises
        /// InvalidCastException.
        /// </summary>
        protected override void DataPortalFetch(Object criteria)
        {
            Fetch((Criteria)criteria);
        }

        #endregion
    }
    #endregion
}
