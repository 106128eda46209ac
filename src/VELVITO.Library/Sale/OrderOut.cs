/*
 * Base for order documents whose lines live in an OrderOutFlowCollection held in a registered
 * property. The document base drives the overrides: create or fetch the line collection, save it
 * under the document id, and pass the read-only state to it. Row numbers for new lines come from
 * GetNewRowNumber, and the debt-payment members always report none.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;

namespace VELVITO.Library.Sale
{
    /// <summary>An order out: a document with lines (pFlow_S, pFlow_IU, pFlow_D).</summary>
    [Serializable]
    public abstract class OrderOut : VELVITO.Library.Doc.Doc
    {
        protected Int32[] _nonAnonymousDocTypes;

        /// <summary>
        /// Lazily becomes an empty array, so unless a subclass sets doc types, no order requires a
        /// customer.
        /// </summary>
        public virtual Int32[] NonAnonymousDocTypes => _nonAnonymousDocTypes ?? (_nonAnonymousDocTypes = new Int32[0]);

        protected override bool IsCustomerRequired => NonAnonymousDocTypes.Contains(IDDocType);

        private static IPropertyInfo<OrderOutFlowCollection> FlowCollectionProperty = RegisterProperty<OrderOutFlowCollection>(p => ((OrderOut)p).FlowCollection, new PropertyMetadata.Fetch(false));
        public OrderOutFlowCollection FlowCollection => ReadProperty(FlowCollectionProperty);

        /// <summary>Workshop orders carry no debt-payment lines.</summary>
        public OrderOutFlowCollection FlowForDebtPaymentCollection => null;
        public bool HasFlowForDebtPaymentCollection => false;

        public int RowNumberStep => 10;

        /// <summary>
        /// A new row number is 10 past the highest one. Example: rows 10 and 30 give 40, and an
        /// empty order gives 10. Using the maximum instead of the count keeps numbers unique after
        /// lines are removed.
        /// </summary>
        public virtual Int32 GetNewRowNumber() => (FlowCollection.Count == 0 ? 0 : FlowCollection.Max(f => f.RowNumber)) + RowNumberStep;

        /// <summary>Called when lines were added, with the lines of the order.</summary>
        public virtual void OnFlowAdded(OrderOutFlowCollection collection) { }

        protected override void Create(Criteria criteria)
        {
            // The line collection is in place before base.Create runs.
            LoadProperty(FlowCollectionProperty, OrderOutFlowCollection.New());
            base.Create(criteria);
        }

        protected override void FetchFlowCollection()
        {
            LoadProperty(FlowCollectionProperty, OrderOutFlowCollection.Get(IDDoc));
        }

        protected override void UpdateFlowCollection()
        {
            FlowCollection.Update(IDDoc);
        }

        protected override void ResolveFlowReadOnly()
        {
            // The collection's own setter passes the flag on to each line.
            FlowCollection.IsReadOnly = IsReadOnly;
        }

        protected OrderOut() { }
        protected OrderOut(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
