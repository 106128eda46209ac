/*
 * Holds a read-only snapshot of amounts and linked document references for one outgoing order,
 * loaded by document id. Every public property has only a getter, so values enter the object only
 * through the fetch, never through callers. Callers get an instance through the static factories.
 * Each factory either builds the object in place when already running on the server or goes
 * through DataPortal, which calls back into DataPortalCreate or DataPortalFetch. Both routes end
 * in the same private Create or Fetch, and both end with MarkOld.
 */
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;

using BRATEREX.Library.BELSADEX.Properties;
using BRATEREX.Library.Properties;

namespace VELVITO.Library.BELSADEX.Sale
{
    /// <summary>
    /// No business rules are added and no update or delete overrides appear here, so after loading
    /// the object only reports values.
    /// </summary>
    [Serializable]
    [RunLocal]
    public sealed class OrderOutState : BusinessBase<OrderOutState>
    {
        #region Business Methods

        /// <summary>
        /// IDDoc is registered without a resource display name. In this file only properties of the
        /// form Amount… pass a resource name.
        /// </summary>
        private static IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);
        public int IDDoc
        {
            get { return ReadProperty(IDDocProperty); }
        }

        private static IPropertyInfo<decimal> AmountProperty = RegisterProperty<decimal>(p => p.Amount, BRATEREX.Library.Properties.Resources.FlowItem_Amount);
        public decimal Amount
        {
            get { return ReadProperty(AmountProperty); }
        }

        /// <summary>
        /// From here the properties come in sets of three: an amount, the id of the linked
        /// document, and that document's state id. There are seven sets: OrderOut, OrderIn, Block,
        /// Storno, Out, Invoice and Invoiced. Amount above has no id or state pair.
        /// </summary>
        private static IPropertyInfo<decimal> AmountOrderOutProperty = RegisterProperty<decimal>(p => p.AmountOrderOut, BRATEREX.Library.Properties.Resources.ContactStoreType_OrderOutAmount);
        public decimal AmountOrderOut
        {
            get { return ReadProperty(AmountOrderOutProperty); }
        }

        private static IPropertyInfo<int> IDDocOrderOutProperty = RegisterProperty<int>(p => p.IDDocOrderOut);
        public int IDDocOrderOut
        {
            get { return ReadProperty(IDDocOrderOutProperty); }
        }

        private static IPropertyInfo<int> IDDocStateOrderOutProperty = RegisterProperty<int>(p => p.IDDocStateOrderOut);
        public int IDDocStateOrderOut
        {
            get { return ReadProperty(IDDocStateOrderOutProperty); }
        }

        private static IPropertyInfo<decimal> AmountOrderInProperty = RegisterProperty<decimal>(p => p.AmountOrderIn, BRATEREX.Library.Properties.Resources.ContactStoreType_OrderInAmount);
        public decimal AmountOrderIn
        {
            get { return ReadProperty(AmountOrderInProperty); }
        }

        private static IPropertyInfo<int> IDDocOrderInProperty = RegisterProperty<int>(p => p.IDDocOrderIn);
        public int IDDocOrderIn
        {
            get { return ReadProperty(IDDocOrderInProperty); }
        }

        private static IPropertyInfo<int> IDDocStateOrderInProperty = RegisterProperty<int>(p => p.IDDocStateOrderIn);
        public int IDDocStateOrderIn
        {
            get { return ReadProperty(IDDocStateOrderInProperty); }
        }

        /// <summary>
        /// The Block, Storno and Invoiced labels come from the BELSADEX resources, while the other
        /// amount labels come from the shared library resources.
        /// </summary>
        private static IPropertyInfo<decimal> AmountBlockProperty = RegisterProperty<decimal>(p => p.AmountBlock, BRATEREX.Library.BELSADEX.Properties.Resources.OrderOutState_AmountBlock);
        public decimal AmountBlock
        {
            get { return ReadProperty(AmountBlockProperty); }
        }

        private static IPropertyInfo<int> IDDocBlockProperty = RegisterProperty<int>(p => p.IDDocBlock);
        public int IDDocBlock
        {
            get { return ReadProperty(IDDocBlockProperty); }
        }

        private static IPropertyInfo<int> IDDocStateBlockProperty = RegisterProperty<int>(p => p.IDDocStateBlock);
        public int IDDocStateBlock
        {
            get { return ReadProperty(IDDocStateBlockProperty); }
        }

        private static IPropertyInfo<decimal> AmountStornoProperty = RegisterProperty<decimal>(p => p.AmountStorno, BRATEREX.Library.BELSADEX.Properties.Resources.OrderOutState_AmountStorno);
        public decimal AmountStorno
        {
            get { return ReadProperty(AmountStornoProperty); }
        }

        private static IPropertyInfo<int> IDDocStornoProperty = RegisterProperty<int>(p => p.IDDocStorno);
        public int IDDocStorno
        {
            get { return ReadProperty(IDDocStornoProperty); }
        }

        private static IPropertyInfo<int> IDDocStateStornoProperty = RegisterProperty<int>(p => p.IDDocStateStorno);
        public int IDDocStateStorno
        {
            get { return ReadProperty(IDDocStateStornoProperty); }
        }

        private static IPropertyInfo<decimal> AmountOutProperty = RegisterProperty<decimal>(p => p.AmountOut, BRATEREX.Library.Properties.Resources.OrderOutFlow_AmountOut);
        public decimal AmountOut
        {
            get { return ReadProperty(AmountOutProperty); }
        }

        private static IPropertyInfo<int> IDDocOutProperty = RegisterProperty<int>(p => p.IDDocOut);
        public int IDDocOut
        {
            get { return ReadProperty(IDDocOutProperty); }
        }

        private static IPropertyInfo<int> IDDocStateOutProperty = RegisterProperty<int>(p => p.IDDocStateOut);
        public int IDDocStateOut
        {
            get { return ReadProperty(IDDocStateOutProperty); }
        }

        private static IPropertyInfo<decimal> AmountInvoiceProperty = RegisterProperty<decimal>(p => p.AmountInvoice, BRATEREX.Library.Properties.Resources.OrderOutFlow_AmountInvoice);
        public decimal AmountInvoice
        {
            get { return ReadProperty(AmountInvoiceProperty); }
        }

        private static IPropertyInfo<int> IDDocInvoiceProperty = RegisterProperty<int>(p => p.IDDocInvoice);
        public int IDDocInvoice
        {
            get { return ReadProperty(IDDocInvoiceProperty); }
        }

        private static IPropertyInfo<int> IDDocStateInvoiceProperty = RegisterProperty<int>(p => p.IDDocStateInvoice);
        public int IDDocStateInvoice
        {
            get { return ReadProperty(IDDocStateInvoiceProperty); }
        }

        private static IPropertyInfo<decimal> AmountInvoicedProperty = RegisterProperty<decimal>(p => p.AmountInvoiced, BRATEREX.Library.BELSADEX.Properties.Resources.OrderOutState_AmountInvoiced);
        public decimal AmountInvoiced
        {
            get { return ReadProperty(AmountInvoicedProperty); }
        }

        private static IPropertyInfo<int> IDDocInvoicedProperty = RegisterProperty<int>(p => p.IDDocInvoiced);
        public int IDDocInvoiced
        {
            get { return ReadProperty(IDDocInvoicedProperty); }
        }

        private static IPropertyInfo<int> IDDocStateInvoicedProperty = RegisterProperty<int>(p => p.IDDocStateInvoiced);
        public int IDDocStateInvoiced
        {
            get { return ReadProperty(IDDocStateInvoicedProperty); }
        }

        /// <summary>
        /// The constructor is private so that instances come only from New and Get.
        /// </summary>
        private OrderOutState()
        { }

        /// <summary>
        /// Deserialization uses this constructor when the object crosses the data portal.
        /// </summary>
        private OrderOutState(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        protected override void AddBusinessRules()
        {
        }
        #endregion

        #region Access to Database & Services

        public static OrderOutState New()
        {
            // On the server the object is built and initialised directly, which skips a data
            // portal round trip. Elsewhere DataPortal.Create ends up in DataPortalCreate, which
            // calls the same Create.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var ret = new OrderOutState();
                ret.Create();
                return ret;
            }
            else
            {
                return DataPortal.Create<OrderOutState>();
            }
        }

        /// <summary>
        /// This is the callback-style asynchronous fetch. It always goes through the data portal,
        /// whatever the execution location, and reports the object or an error through the
        /// callback.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<OrderOutState>> callback, int idDoc)
        {
            DataPortal.BeginFetch<OrderOutState>(new Criteria(idDoc), callback);
        }

        /// <summary>
        /// The public overload wraps the id in Criteria so that the synchronous and portal paths
        /// share one fetch signature.
        /// </summary>
        public static OrderOutState Get(int idDoc)
        {
            return Get(new Criteria(idDoc));
        }

        private static OrderOutState Get(Criteria criteria)
        {
            // This uses the same location switch as New. On the server, Fetch runs in process;
            // otherwise DataPortal.Fetch routes to DataPortalFetch.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var ret = new OrderOutState();
                ret.Fetch(criteria);
                return ret;
            }
            else
            {
                return DataPortal.Fetch<OrderOutState>(criteria);
            }
        }

        /// <summary>
        /// The task-based variant always uses the data portal, unlike the synchronous Get, which
        /// short-circuits on the server.
        /// </summary>
        public static Task<OrderOutState> GetAsync(int idDoc)
        {
            return DataPortal.FetchAsync<OrderOutState>(new Criteria(idDoc));
        }

        private void Create()
        {
            // A fresh instance is marked old rather than new, so it carries no pending insert
            // state. It simply holds default values, such as 0 for every id and amount.
            MarkOld();
        }

        /// <summary>
        /// The fetched values come from the stored procedure "pOrderOut_State_BELSADEX_S" keyed by
        /// the criteria's IDDoc. Any field the procedure does not return keeps its default, so 0
        /// for both ids and amounts.
        /// </summary>
        private void Fetch(Criteria criteria)
        {
            // The criteria's IDDoc is the only key passed to the procedure.
            TryFetch("pOrderOut_State_BELSADEX_S", criteria);

            // Marking old after loading states that the values match stored data.
            MarkOld();
        }
        #endregion     
   
        #region Data Access

        /// <summary>
        /// Criteria carries the single document id across the data portal. It is serializable and
        /// has its own serialization constructor for that reason.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);
            public int IDDoc
            {
                get { return ReadProperty(IDDocProperty); }
                // The setter is private and uses LoadProperty, so the id is set once in the
                // constructor and cannot be changed by holders of the criteria.
                private set { LoadProperty(IDDocProperty, value); }
            }

            public Criteria(int idDoc)
            {
                IDDoc = idDoc;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            { }
        }

        /// <summary>
        /// The criteria argument is ignored, because creation needs no input.
        /// </summary>
        protected override void DataPortalCreate(object criteria)
        {
            Create();
        }

        protected override void DataPortalFetch(object criteria)
        {
            // The cast assumes the portal was called with this class's Criteria, as every Get
            // overload here does. Any other criteria type would throw an InvalidCastException.
            Fetch((Criteria)criteria);
        }
        #endregion
    }
}
