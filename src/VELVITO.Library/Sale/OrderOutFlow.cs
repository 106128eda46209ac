/*
 * Represents the lines of an order and saves them. A new line takes its item data from pItemInfo_S
 * and a negative temporary ID from a counter shared in the process. On save, pFlow_IU returns the
 * real id, which is written back into ID where mechanics read it. The collection's Update deletes
 * removed lines first, then saves each dirty line. AddNew numbers a line through the parent order
 * and then calls the order's OnFlowAdded with just that line.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;

namespace VELVITO.Library.Sale
{
    /// <summary>A line of an order out with its item; ID is negative until the first save.</summary>
    [Serializable]
    public sealed class OrderOutFlow : BusinessBase<OrderOutFlow>
    {
        /// <summary>
        /// Static, so shared by all orders in the process; each new line decrements it, giving -1,
        /// -2 and so on.
        /// </summary>
        private static int _lastNewID;

        /// <summary>
        /// The property is mapped to the IDFlow column of the rows and parameters.
        /// </summary>
        private static IPropertyInfo<int> IDProperty = RegisterProperty<int>(p => p.ID, new PropertyMetadata.Mapping("IDFlow"));
        public int ID => ReadProperty(IDProperty);

        private static IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);
        public int IDItem => ReadProperty(IDItemProperty);

        private static IPropertyInfo<int> IDStoreProperty = RegisterProperty<int>(p => p.IDStore);
        public int IDStore => ReadProperty(IDStoreProperty);

        private static IPropertyInfo<int> RowNumberProperty = RegisterProperty<int>(p => p.RowNumber);
        public int RowNumber => ReadProperty(RowNumberProperty);

        private static IPropertyInfo<decimal> AmountProperty = RegisterProperty<decimal>(p => p.Amount);
        public decimal Amount
        {
            get => ReadProperty(AmountProperty);
            set => SetProperty(AmountProperty, value);
        }

        /// <summary>The amount that the free stock of the line's store does not cover, as the line's save finds it (pFlow_IU).</summary>
        private static IPropertyInfo<decimal> AmountBackorderProperty = RegisterProperty<decimal>(p => p.AmountBackorder, new PropertyMetadata.Insert { Output = typeof(decimal) }, new PropertyMetadata.Update { Output = typeof(decimal) });
        /// <summary>
        /// There is no setter; the value comes from loaded rows and from the save's output
        /// parameter.
        /// </summary>
        public decimal AmountBackorder => ReadProperty(AmountBackorderProperty);

        private static IPropertyInfo<decimal> StorePriceProperty = RegisterProperty<decimal>(p => p.StorePrice);
        public decimal StorePrice
        {
            get => ReadProperty(StorePriceProperty);
            set => SetProperty(StorePriceProperty, value);
        }

        /// <summary>Sets the store price as loaded data, also on a read-only line.</summary>
        public void SetStorePrice(decimal value)
        {
            // Loading instead of SetProperty is what lets this pass a read-only line; the
            // notification is raised explicitly so listeners still see the change.
            LoadProperty(StorePriceProperty, value);
            OnPropertyChanged(StorePriceProperty);
        }

        private static IPropertyInfo<string> FlowNoteProperty = RegisterProperty<string>(p => p.FlowNote);
        public string FlowNote
        {
            get => ReadProperty(FlowNoteProperty);
            set => SetProperty(FlowNoteProperty, value);
        }

        private static IPropertyInfo<string> ItemCodeProperty = RegisterProperty<string>(p => p.ItemCode);
        public string ItemCode => ReadProperty(ItemCodeProperty);

        private static IPropertyInfo<string> ItemNameProperty = RegisterProperty<string>(p => p.ItemName);
        public string ItemName => ReadProperty(ItemNameProperty);

        private static IPropertyInfo<string> ItemDescriptionProperty = RegisterProperty<string>(p => p.ItemDescription);
        public string ItemDescription => ReadProperty(ItemDescriptionProperty);

        private static IPropertyInfo<int> ItemIDObjectTypeProperty = RegisterProperty<int>(p => p.ItemIDObjectType);
        public int ItemIDObjectType => ReadProperty(ItemIDObjectTypeProperty);

        private static IPropertyInfo<string> CategoryPropCodeProperty = RegisterProperty<string>(p => p.CategoryPropCode);
        public string CategoryPropCode => ReadProperty(CategoryPropCodeProperty);

        /// <summary>Service items (object type 2002): work done by mechanics.</summary>
        public bool IsServiceItem => ItemIDObjectType == Common.ObjectType.Service;
        /// <summary>
        /// Mechanics apply only to service lines, and every line counts as a main line.
        /// </summary>
        public bool IsFlowWorkSourceRelevant => IsServiceItem;
        public bool CanSearchServiceNC => IsServiceItem;
        public bool IsMainFlow => true;

        /// <summary>The note comes with the line, so its text is always loaded.</summary>
        public void EnsureFlowTextCollectionLoaded() { }

        /// <summary>
        /// Completes at once, as there is nothing to load.
        /// </summary>
        public Task EnsureFlowTextCollectionLoadedAsync() => Task.CompletedTask;

        internal static OrderOutFlow New(int idItem, int idStore, int rowNumber)
        {
            var f = new OrderOutFlow();
            // First() throws when the item id returns no row. The item columns are filled first,
            // so the id, store and row number set next replace whatever the row held for them.
            f.FetchValues(ServiceProvider.GetService<IPersister>().Fetch(null, "pItemInfo_S", -1, new DataMap { { "IDItem", idItem } }).First());
            // Pre-decrement: the first new line in the process gets -1.
            f.LoadProperty(IDProperty, --_lastNewID);
            f.LoadProperty(IDStoreProperty, idStore);
            f.LoadProperty(RowNumberProperty, rowNumber);
            return f;
        }

        internal static OrderOutFlow Get(DataMap row)
        {
            var f = new OrderOutFlow();
            f.FetchValues(row);
            f.MarkOld();
            return f;
        }

        internal void Update(int idDoc)
        {
            // Lines without changes are not written.
            if (!IsDirty) return;
            // IDFlow is an int output parameter: int.MinValue for a new line, the saved id
            // otherwise. The value the procedure leaves in it is read back below.
            var map = new DataMap { { ("IDFlow", typeof(int)), IsNew ? int.MinValue : ID }, { "IDDoc", idDoc } };
            Update("pFlow_IU", map);
            // A temporary negative id is replaced by the saved one here; a mechanic holding this
            // line copies it when it is saved.
            LoadProperty(IDProperty, (int)map["IDFlow"]);
            MarkOld();
        }

        internal void DeleteSelf()
        {
            ServiceProvider.GetService<IPersister>().Execute("pFlow_D", new DataMap { { "IDFlow", ID } });
        }

        private OrderOutFlow() { }
        private OrderOutFlow(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public sealed class OrderOutFlowCollection : BusinessListBase<OrderOutFlowCollection, OrderOutFlow>
    {
        public new bool IsReadOnly
        {
            get => base.IsReadOnly;
            // Read-only is pushed to every line present, so lines cannot be edited one by one
            // either.
            set { base.IsReadOnly = value; foreach (var f in this) f.IsReadOnly = value; }
        }

        /// <summary>A new line of the item, numbered after the order's last row; the order prices the added line.</summary>
        public OrderOutFlow AddNew(int idItem, int idStore)
        {
            // Lines cannot be added to a read-only collection.
            if (IsReadOnly) throw new InvalidOperationException();
            // The collection must have an OrderOut parent, or the cast throws.
            var order = (OrderOut)Parent;
            var f = OrderOutFlow.New(idItem, idStore, order.GetNewRowNumber());
            Add(f);
            // A separate collection holds only the new line, so the order reacts to the added line
            // alone. Items.Add puts it there without the collection's own Add.
            var added = new OrderOutFlowCollection();
            added.Items.Add(f);
            order.OnFlowAdded(added);
            return f;
        }

        internal static OrderOutFlowCollection New() => new OrderOutFlowCollection();

        internal static OrderOutFlowCollection Get(int idDoc)
        {
            var c = new OrderOutFlowCollection();
            c.Fetch("pFlow_S", new DataMap { { "IDDoc", idDoc } }, OrderOutFlow.Get);
            return c;
        }

        internal void Update(int idDoc)
        {
            // Deletes run first, and the list is cleared so a second Update does not delete again.
            foreach (var f in DeletedList) f.DeleteSelf();
            DeletedList.Clear();
            // Each line saves itself only when dirty, and new lines receive their real ids here.
            foreach (var f in this) f.Update(idDoc);
        }

        private OrderOutFlowCollection() { }
    }
}
