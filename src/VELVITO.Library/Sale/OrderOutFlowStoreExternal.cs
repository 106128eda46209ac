/*
 * Manages the tyres of a vehicle as one order sees them. Fetched rows can belong to another
 * document; those count as sources because their IDDoc differs from the collection's, and only
 * rows of the collection's own document are ever saved or deleted. Swap copies a source into a new
 * own row of the opposite type. Its IDStoreDescriptorSource links back to the source, so the
 * source is no longer pending. The summaries read only the tyres the vehicle has after the order.
 * Update deletes removed own rows, then saves own rows with the vehicle contact from the order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using VELVITO.Library.Store;

namespace VELVITO.Library.Sale
{
    /// <summary>
    /// A tyre of an order: stored (10), on the vehicle (20) or discarded (30). Tyres of the vehicle's latest
    /// earlier order are the sources; this order's own tyres are made from them (swap) or added.
    /// </summary>
    [Serializable]
    public sealed class OrderOutFlowStoreExternal : BusinessBase<OrderOutFlowStoreExternal>
    {
        /// <summary>
        /// For a row made by Swap this holds the source's descriptor until the first save, where
        /// int.MinValue is sent and the new descriptor replaces it.
        /// </summary>
        private static IPropertyInfo<int> IDStoreDescriptorProperty = RegisterProperty<int>(p => p.IDStoreDescriptor);
        public int IDStoreDescriptor => ReadProperty(IDStoreDescriptorProperty);

        private static IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);
        public int IDDoc => ReadProperty(IDDocProperty);

        private static IPropertyInfo<int> IDContactVehicleProperty = RegisterProperty<int>(p => p.IDContactVehicle);
        public int IDContactVehicle => ReadProperty(IDContactVehicleProperty);

        private static IPropertyInfo<int> IDStoreExternalTypeProperty = RegisterProperty<int>(p => p.IDStoreExternalType);
        public int IDStoreExternalType => ReadProperty(IDStoreExternalTypeProperty);

        private static IPropertyInfo<int> RowNumberProperty = RegisterProperty<int>(p => p.RowNumber);
        public int RowNumber => ReadProperty(RowNumberProperty);

        private static IPropertyInfo<int> IDContactLocationProperty = RegisterProperty<int>(p => p.IDContactLocation);
        public int IDContactLocation
        {
            get => ReadProperty(IDContactLocationProperty);
            set => SetProperty(IDContactLocationProperty, value);
        }

        private static IPropertyInfo<string> PneuDimensionProperty = RegisterProperty<string>(p => p.PneuDimension);
        public string PneuDimension
        {
            get => ReadProperty(PneuDimensionProperty);
            set => SetProperty(PneuDimensionProperty, value);
        }

        private static IPropertyInfo<string> PneuBrandModelProperty = RegisterProperty<string>(p => p.PneuBrandModel);
        public string PneuBrandModel
        {
            get => ReadProperty(PneuBrandModelProperty);
            set => SetProperty(PneuBrandModelProperty, value);
        }

        private static IPropertyInfo<int> IDSeasonProperty = RegisterProperty<int>(p => p.IDSeason);
        public int IDSeason
        {
            get => ReadProperty(IDSeasonProperty);
            set => SetProperty(IDSeasonProperty, value);
        }

        private static IPropertyInfo<decimal> TreadDepthProperty = RegisterProperty<decimal>(p => p.TreadDepth);
        public decimal TreadDepth
        {
            get => ReadProperty(TreadDepthProperty);
            set => SetProperty(TreadDepthProperty, value);
        }

        private static IPropertyInfo<DateTime> StoreTimeProperty = RegisterProperty<DateTime>(p => p.StoreTime);
        public DateTime StoreTime => ReadProperty(StoreTimeProperty);

        private static IPropertyInfo<int> IDStoreDescriptorSourceProperty = RegisterProperty<int>(p => p.IDStoreDescriptorSource);
        public int IDStoreDescriptorSource => ReadProperty(IDStoreDescriptorSourceProperty);

        private static IPropertyInfo<string> NoteProperty = RegisterProperty<string>(p => p.Note);
        public string Note => ReadProperty(NoteProperty);

        /// <summary>
        /// The tyre must sit in an OrderOutFlowStoreExternalCollection; the members below that use
        /// it fail otherwise.
        /// </summary>
        private OrderOutFlowStoreExternalCollection Collection => (OrderOutFlowStoreExternalCollection)Parent;

        public bool IsStoreExternalType => IDStoreExternalType == 10;
        public bool IsVehicleExternalType => IDStoreExternalType == 20;
        public bool IsDiscardedExternalType => IDStoreExternalType == 30;

        /// <summary>A tyre of an earlier order of the vehicle.</summary>
        public bool IsStoreDescriptorSource => IDDoc != Collection.IDDoc;

        /// <summary>A source tyre not yet taken over by this order.</summary>
        public bool IsStoreDescriptorPending => IsStoreDescriptorSource && !Collection.Any(i => i.IDStoreDescriptorSource == IDStoreDescriptor);

        /// <summary>
        /// Only pending sources that are stored or on the vehicle can be swapped, and only in an
        /// editable collection. Example: after a swap the new row's IDStoreDescriptorSource equals
        /// the source's descriptor, so the source is no longer pending and cannot be swapped again.
        /// </summary>
        public bool CanSwap() => !Collection.IsReadOnly && IsStoreDescriptorPending && (IsStoreExternalType || IsVehicleExternalType);

        /// <summary>
        /// Takes the source tyre over: a stored one goes on the vehicle, one from the vehicle into the store. Until saved as a row
        /// of its own, the tyre keeps the source's store descriptor, which tells it from a tyre sold on the order.
        /// </summary>
        public void Swap()
        {
            var c = Collection;
            // A stored tyre (10) gives a tyre on the vehicle (20), and any other type gives a
            // stored one (10). Swap does not check CanSwap itself.
            var t = c.AddNew(IsStoreExternalType ? 20 : 10);
            t.LoadProperty(IDStoreDescriptorProperty, IDStoreDescriptor);
            // This link takes the source out of the actual tyres, so the vehicle counts the tyre
            // once, through the new row.
            t.LoadProperty(IDStoreDescriptorSourceProperty, IDStoreDescriptor);
            t.PneuDimension = PneuDimension;
            t.PneuBrandModel = PneuBrandModel;
            t.IDSeason = IDSeason;
            t.TreadDepth = TreadDepth;
            // Only a tyre going into the store gets a location, the collection's default store.
            if (t.IsStoreExternalType)
                t.IDContactLocation = c.GetIDContactLocation();
        }

        public Task SwapAsync()
        {
            Swap();
            return Task.CompletedTask;
        }

        public void Discard(string note)
        {
            // Both values go through SetProperty. Type 30 takes the tyre out of the stored and
            // vehicle summaries and out of CanSwap.
            SetProperty(NoteProperty, note);
            SetProperty(IDStoreExternalTypeProperty, 30);
        }

        public Task DiscardAsync(string note)
        {
            Discard(note);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Source tyres cannot be deleted, only this order's own rows.
        /// </summary>
        public bool CanDeleteOrderOutFlowStoreExternal() => !Collection.IsReadOnly && !IsStoreDescriptorSource;

        /// <summary>
        /// Update deletes a removed row from the database only if it belongs to this document.
        /// </summary>
        public void DeleteOrderOutFlowStoreExternal() => Collection.Remove(this);

        /// <summary>
        /// The tyre is not marked old, so Update inserts it with an int.MinValue descriptor.
        /// </summary>
        internal static OrderOutFlowStoreExternal New(int idDoc, int idContactVehicle, int idStoreExternalType, int rowNumber)
        {
            var t = new OrderOutFlowStoreExternal();
            t.LoadProperty(IDDocProperty, idDoc);
            t.LoadProperty(IDContactVehicleProperty, idContactVehicle);
            t.LoadProperty(IDStoreExternalTypeProperty, idStoreExternalType);
            t.LoadProperty(RowNumberProperty, rowNumber);
            return t;
        }

        internal static OrderOutFlowStoreExternal Get(DataMap row)
        {
            var t = new OrderOutFlowStoreExternal();
            t.FetchValues(row);
            t.MarkOld();
            return t;
        }

        internal void SetIDDoc(int idDoc) => LoadProperty(IDDocProperty, idDoc);

        /// <summary>
        /// The vehicle contact is refreshed on every own row before the dirty check, so rows
        /// without changes get it too.
        /// </summary>
        internal void Update(int idContactVehicle)
        {
            LoadProperty(IDContactVehicleProperty, idContactVehicle);
            if (!IsDirty) return;
            // The same output pattern as order lines: int.MinValue for a new row, and the
            // procedure's value is read back as the descriptor.
            var map = new DataMap { { ("IDStoreDescriptor", typeof(int)), IsNew ? int.MinValue : IDStoreDescriptor } };
            Update("pFlowStoreExternal_IU", map);
            LoadProperty(IDStoreDescriptorProperty, (int)map["IDStoreDescriptor"]);
            MarkOld();
        }

        internal void DeleteSelf()
        {
            ServiceProvider.GetService<IPersister>().Execute("pFlowStoreExternal_D", new DataMap { { "IDStoreDescriptor", IDStoreDescriptor } });
        }

        private OrderOutFlowStoreExternal() { }
        private OrderOutFlowStoreExternal(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public sealed class OrderOutFlowStoreExternalCollection : BusinessListBase<OrderOutFlowStoreExternalCollection, OrderOutFlowStoreExternal>
    {
        /// <summary>
        /// int.MinValue marks unset values. A collection made by New has no vehicle until Get sets
        /// one, or until Update finds one on the order.
        /// </summary>
        private int _idDoc = int.MinValue, _idDefaultStore = int.MinValue, _idContactVehicle = int.MinValue;

        public int IDDoc
        {
            get => _idDoc;
            set
            {
                // Rows are picked by the old id before it changes, so own rows follow the new one
                // and sources stay sources. Example: changing 0 to 512 moves rows of document 0 to
                // 512, while rows of document 480 keep it.
                foreach (var t in this.Where(i => i.IDDoc == _idDoc)) t.SetIDDoc(value);
                _idDoc = value;
            }
        }

        public new bool IsReadOnly
        {
            get => base.IsReadOnly;
            set { base.IsReadOnly = value; foreach (var t in this) t.IsReadOnly = value; }
        }

        /// <summary>
        /// Each read opens a new batch, which the caller must dispose to end it.
        /// </summary>
        public IDisposable BatchBlock => CollectionChangedBatch();

        /// <summary>
        /// True once the order has any row of its own, for example after a swap or AddNew.
        /// </summary>
        public bool HasDocOwnFlowItems => this.Any(i => !i.IsStoreDescriptorSource);

        /// <summary>The tyres of the type that the vehicle has after this order: own ones and sources not taken over.</summary>
        private IEnumerable<OrderOutFlowStoreExternal> Actual(int idStoreExternalType)
            => this.Where(i => i.IDStoreExternalType == idStoreExternalType && (!i.IsStoreDescriptorSource || i.IsStoreDescriptorPending));

        public bool HasActualFlowItems(int idStoreExternalType) => Actual(idStoreExternalType).Any();

        /// <summary>
        /// Groups by the trimmed dimension and brand text. Example: two "205/55 R16 X" and one
        /// "195/65 R15 Y" give "2x 205/55 R16 X, 1x 195/65 R15 Y".
        /// </summary>
        public string GetSimpleSummary(int idStoreExternalType)
            => string.Join(", ", Actual(idStoreExternalType).GroupBy(i => (i.PneuDimension + " " + i.PneuBrandModel).Trim()).Select(g => g.Count() + "x " + g.Key));

        /// <summary>
        /// A tread depth of decimal.MinValue means none and adds nothing. Other depths use the
        /// invariant culture with at most one decimal: 7.50 gives "7.5 mm", 8 gives "8 mm".
        /// </summary>
        public string GetDetailedSummary(int idStoreExternalType)
            => string.Join(", ", Actual(idStoreExternalType).Select(i => (i.PneuDimension + " " + i.PneuBrandModel).Trim() + (i.TreadDepth != decimal.MinValue ? " " + i.TreadDepth.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + " mm" : "")));

        /// <summary>
        /// Distinct descriptions, without counts.
        /// </summary>
        public string GetPneuDescriptionSummary(int idStoreExternalType)
            => string.Join(", ", Actual(idStoreExternalType).Select(i => (i.PneuDimension + " " + i.PneuBrandModel).Trim()).Distinct());

        public string GetStoreLocationSummary(int idStoreExternalType)
        {
            // Store names come from the order's owner branch, or the user's branch when there is
            // no OrderOut parent. Unset locations are skipped, and an id with no matching store is
            // shown as its number.
            var stores = StoreInfoDial.Get((Parent as OrderOut)?.IDOwnerBranch ?? ApplicationContext.User.Identity.IDBranch);
            return string.Join(", ", Actual(idStoreExternalType).Select(i => i.IDContactLocation).Where(i => i != int.MinValue).Distinct()
                .Select(id => stores.FirstOrDefault(s => s.ID == id)?.Name ?? id.ToString()));
        }

        /// <summary>
        /// This is the default store given when the collection was created.
        /// </summary>
        public int GetIDContactLocation() => _idDefaultStore;

        public OrderOutFlowStoreExternal AddNew(int idStoreExternalType)
        {
            if (IsReadOnly) throw new InvalidOperationException();
            // With an OrderOut parent, tyres are numbered like the order's lines. Otherwise a new
            // tyre is 10 past the highest tyre row, or 10 when there are none.
            int rowNumber = (Parent as OrderOut)?.GetNewRowNumber() ?? (this.Select(i => i.RowNumber).DefaultIfEmpty(0).Max() + 10);
            // The new tyre belongs to the collection's current document and vehicle.
            var t = OrderOutFlowStoreExternal.New(_idDoc, _idContactVehicle, idStoreExternalType, rowNumber);
            Add(t);
            return t;
        }

        public Task<OrderOutFlowStoreExternal> AddNewAsync(int idStoreExternalType) => Task.FromResult(AddNew(idStoreExternalType));

        public static OrderOutFlowStoreExternalCollection New(int idDoc, int idDefaultStore)
            => new OrderOutFlowStoreExternalCollection { _idDoc = idDoc, _idDefaultStore = idDefaultStore };

        public static Task<OrderOutFlowStoreExternalCollection> NewAsync(int idDoc, int idDefaultStore) => Task.FromResult(New(idDoc, idDefaultStore));

        public static OrderOutFlowStoreExternalCollection Get(int idDoc, int idDefaultStore, int idContactVehicle)
        {
            var c = New(idDoc, idDefaultStore);
            c._idContactVehicle = idContactVehicle;
            c.Fetch("pFlowStoreExternal_S", new DataMap { { "IDDoc", idDoc }, { "IDContactVehicle", idContactVehicle } }, OrderOutFlowStoreExternal.Get);
            return c;
        }

        public static Task<OrderOutFlowStoreExternalCollection> GetAsync(int idDoc, int idDefaultStore, int idContactVehicle)
            => Task.Run(() => Get(idDoc, idDefaultStore, idContactVehicle));

        public void Update()
        {
            // Only removed own rows are deleted; removed sources are simply dropped from the list.
            foreach (var t in DeletedList.Where(i => i.IDDoc == _idDoc)) t.DeleteSelf();
            DeletedList.Clear();
            // The vehicle is the contact of the order's role type 3200 when present, and otherwise
            // the one given to Get.
            int idContactVehicle = (Parent as OrderOut)?.DocContactRoleCollection.FirstOrDefault(r => r.IDDocContactRoleType == 3200)?.IDContact ?? _idContactVehicle;
            // Each own row takes that vehicle contact and saves itself if dirty.
            foreach (var t in this.Where(i => i.IDDoc == _idDoc)) t.Update(idContactVehicle);
        }

        private OrderOutFlowStoreExternalCollection() { }
    }
}
