/*
 * Extends the base outgoing-order document with vehicle mileage, external tyre-storage rows,
 * planned work and mechanic assignments; most of these features are switched on only for document
 * type 10003. Create and Fetch first let the base class load the document, then build the child
 * collections and vehicle data, store them with LoadProperty, and set their read-only state.
 * Update writes the base document first and then every loaded child collection. Before that, it
 * calls a stored procedure when the flag changed and rewrites the note summary. Property and child
 * change handlers re-raise the computed properties that depend on them, and the _settingKMState
 * guard keeps SetKMState from counting as a direct mileage edit. Order lines are added through
 * AddOrderOutFlowAsync, which sends criteria through the data portal to Execute, where the lines
 * are saved in one transaction.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml;
using BRATEREX.Library.BELSADEX.Doc;
using BRATEREX.Library.BELSADEX.Properties;
using VELVITO.Library.Common;
using VELVITO.Library.Contact;
using VELVITO.Library.Doc;
using VELVITO.Library.BELSADEX.Contact;
using VELVITO.Library.BELSADEX.Extensions;
using VELVITO.Library.BELSADEX.Sale;
using VELVITO.Library.Item;
using VELVITO.Library.PriceList;
using VELVITO.Library.Sale;
using VELVITO.Library.Store;

namespace VELVITO.Library.BELSADEX.Sale
{
    [Serializable]
    public sealed class OrderOut : VELVITO.Library.Sale.OrderOut
    {
        /// <summary>
        /// Item codes passed to AddOrderOutFlowByCodeAsync and compared with OrderOutFlow.ItemCode
        /// to tell whether a discarding or store-out line is already on the document.
        /// </summary>
        private const String DiscardingItemCode = "VYRAD";
        private const String StoreOutItemCode = "VYSKL";

        /// <summary>
        /// Load-only value: its metadata turns off fetch, insert, update and status tracking.
        /// LoadDefaultIDStoreVehicleWheels fills it in Create and Fetch before the store-external
        /// collection factories receive it.
        /// </summary>
        private static IPropertyInfo<int> DefaultIDStoreVehicleWheelsProperty = RegisterProperty<int>(p => ((OrderOut)p).DefaultIDStoreVehicleWheels, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false), new PropertyMetadata.TrackStatus(false, false, false));
        public int DefaultIDStoreVehicleWheels
        {
            get { return ReadProperty(DefaultIDStoreVehicleWheelsProperty); }
        }

        /// <summary>
        /// Entered mileage, with Int32.MinValue meaning no value. FillDataFromXml loads it from the
        /// VehicleData KM attribute rather than through fetch metadata. It is tracked as dirty,
        /// which IsKMStateValid relies on.
        /// </summary>
        private static IPropertyInfo<int> KMStateProperty = RegisterProperty<int>(p => ((OrderOut)p).KMState, Resources.OrderOut_KMState, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false), new PropertyMetadata.TrackStatus(true, true, false));
        public int KMState
        {
            get { return ReadProperty(KMStateProperty); }
            set { SetProperty(KMStateProperty, value); }
        }

        /// <summary>
        /// True only while SetKMState runs. OnPropertyChanged then skips copying KMState into
        /// VehicleData, OnChildChanged skips marking the mileage updated, and IsKMStateValid skips
        /// its check. Being NonSerialized, it is false after the object crosses the data portal.
        /// </summary>
        [NonSerialized]
        private Boolean _settingKMState;

        private static IPropertyInfo<OrderOutFlowStoreExternalCollection> OrderOutFlowStoreExternalCollectionProperty = RegisterProperty<OrderOutFlowStoreExternalCollection>(p => ((OrderOut)p).OrderOutFlowStoreExternalCollection);
        public OrderOutFlowStoreExternalCollection OrderOutFlowStoreExternalCollection
        {
            get { return ReadProperty(OrderOutFlowStoreExternalCollectionProperty); }
        }

        private static IPropertyInfo<FlowWorkCollection> FlowWorkCollectionProperty = RegisterProperty<FlowWorkCollection>(p => ((OrderOut)p).FlowWorkCollection);
        public FlowWorkCollection FlowWorkCollection
        {
            get { return ReadProperty(FlowWorkCollectionProperty); }
        }

        private static IPropertyInfo<FlowWorkSourceCollection> FlowWorkSourceCollectionProperty = RegisterProperty<FlowWorkSourceCollection>(p => ((OrderOut)p).FlowWorkSourceCollection);
        public FlowWorkSourceCollection FlowWorkSourceCollection
        {
            get { return ReadProperty(FlowWorkSourceCollectionProperty); }
        }

        /// <summary>
        /// Create always loads a new state; Fetch reads the stored state only when flow work is
        /// enabled.
        /// </summary>
        private static IPropertyInfo<OrderOutState> OrderOutStateProperty = RegisterProperty<OrderOutState>(p => ((OrderOut)p).OrderOutState, new PropertyMetadata.TrackStatus(false, false, true));
        public OrderOutState OrderOutState
        {
            get { return ReadProperty(OrderOutStateProperty); }
        }

        private static IPropertyInfo<VehicleData> VehicleDataProperty = RegisterProperty<VehicleData>(p => ((OrderOut)p).VehicleData);
        public VehicleData VehicleData
        {
            get { return ReadProperty(VehicleDataProperty); }
        }

        /// <summary>
        /// Cache filled on first use of MechanicWorkSourceDial; NonSerialized, so it is rebuilt
        /// after transfer.
        /// </summary>
        [NonSerialized]
        private WorkSourceDial _mechanicWorkSourceDial;

        /// <summary>
        /// Document types listed here require a non-anonymous customer. The array is built once per
        /// instance and AllowAnonymousCustomer may later replace it with a shorter one.
        /// </summary>
        public override Int32[] NonAnonymousDocTypes
        {
            get
            {
                if (_nonAnonymousDocTypes == null)
                {
                    _nonAnonymousDocTypes = new Int32[]
                    {
                        10036
                    };
                }
                return _nonAnonymousDocTypes;
            }
        }

        /// <summary>
        /// Only a positive AmountBackorder counts; lines with zero or negative backorder are
        /// ignored.
        /// </summary>
        public Boolean HasOrderOutFlowWithAmountBackorder
        {
            get { return FlowCollection.Any(i => i.AmountBackorder > Decimal.Zero); }
        }

        public Boolean HasFlowWork
        {
            get { return IsFlowWorkEnabled && FlowWorkCollection.Count > 0; }
        }

        /// <summary>
        /// Runs after lines are added. It first applies the role-based minimum prices, then, for
        /// the distinct items of lines flagged CanSearchServiceNC, looks up the actual net price of
        /// type 6960 in the owner branch scope. It assigns that price to StorePrice of every line
        /// with the same item. This assignment comes after FetchMinPrice, so for those lines the
        /// net price is the last value written. If no line qualifies, the second search is skipped.
        /// </summary>
        public override void OnFlowAdded(OrderOutFlowCollection collection)
        {
            FetchMinPrice(collection);

            Int32[] idItemList = collection.Where(p => p.CanSearchServiceNC).Select(p => p.IDItem).Distinct().ToArray();
            if (idItemList.Count() > 0)
            {
                var priceSearchList = PriceSearch.SearchActualNettoByType(idItemList.Select(p => new Tuple<Int32, Int32>(p, 6960)).ToList(), PriceSearch.SearchScopeForContact(IDOwnerBranch));
                foreach (var serviceNC in priceSearchList)
                {
                    foreach (var orderOutFlow in collection.Where(p => p.IDItem == serviceNC.Key.Item1))
                        orderOutFlow.StorePrice = serviceNC.Value.Value;
                }
            }
        }

        /// <summary>
        /// Minimum prices are applied only while IDState is 0; FetchFlowCollection calls this after
        /// the base lines load.
        /// </summary>
        internal void FetchMinPrice()
        {
            if (IDState == 0)
                FetchMinPrice(FlowCollection);
        }

        /// <summary>
        /// Asks for role 400 prices for each distinct item, at the current CEST time, with the
        /// owner branch scope, partner, ordering type and currency. A result of Decimal.MinValue or
        /// zero is skipped, so those lines keep their price. Otherwise every line with that item
        /// gets SetStorePrice with the found value.
        /// </summary>
        private void FetchMinPrice(OrderOutFlowCollection collection)
        {
            foreach (var result in PriceSearch.SearchByRole(PriceSearchValueRoleParamCollection.Get(collection.Select(p => new Tuple<Int32, Int32>(p.IDItem, 400)).Distinct().ToList()), DateTimeSupport.CESTNow, 10, PriceSearch.SearchScopeForContact(IDOwnerBranch), null, 0, null, null, IDContactPartner, IDOrderingType, IDCurrency))
                if (result.Value.Value != Decimal.MinValue && result.Value.Value != Decimal.Zero)
                    foreach (var x in collection.Where(p => p.IDItem == result.Key.Item1))
                        x.SetStorePrice(result.Value.Value);
        }

        /// <summary>
        /// Returns (code, message, other order ID). The result is (0, empty, Int32.MinValue) unless
        /// the document is type 10003 in state 0, has a vehicle contact, and another opened order
        /// exists for it. In that case the code is 2 for an unsaved document and 1 for a saved one,
        /// the message names the vehicle and result.Item3, and the third value is result.Item2.
        /// </summary>
        public async Task<(Int32, String, Int32)> OpenedForVehicleExistsAsync()
        {
            if (IDDocType == 10003 && IDState == 0)
            {
                Int32 idContact = DocContactRoleVehicle != null ? DocContactRoleVehicle.IDContact : Int32.MinValue;
                if (idContact != Int32.MinValue)
                {
                    var result = await OrderOutOpenedForVehicleExists.ExecuteAsync(idContact, IDOwnerBranch);
                    if (result.Item1)
                    {
                        String msg = String.Format(Resources.OrderOutOpened_ForVehicle_Exists, DocContactRoleVehicle.ContactName, result.Item3);
                        return (IsNew ? 2 : 1, msg, result.Item2);
                    }
                }
            }
            return (0, String.Empty, Int32.MinValue);
        }

        /// <summary>
        /// Drops only the current document type from this instance's list, so the Customer rule
        /// stops demanding a named customer; the rule is rerun at once to clear any existing error.
        /// Example: for type 10036 the list becomes empty.
        /// </summary>
        public void AllowAnonymousCustomer()
        {
            _nonAnonymousDocTypes = NonAnonymousDocTypes.Where(i => i != IDDocType).ToArray();
            ValidationRules.CheckRules(nameof(Customer));
        }

        /// <summary>
        /// KMUpdated is computed against the previous KMState before it is overwritten. Example:
        /// 120000 to 125000 gives true, 120000 to 118000 gives false, and from Int32.MinValue any
        /// real value gives true. The guard flag keeps the handlers from treating these writes as
        /// direct edits, and VehicleData receives both values explicitly.
        /// </summary>
        public void SetKMState(Int32 kmState)
        {
            _settingKMState = true;
            KMUpdated = kmState > KMState;
            KMState = kmState;
            VehicleData.KM = kmState;
            VehicleData.KMUpdated = KMUpdated;
            _settingKMState = false;
        }

        /// <summary>
        /// Keeps the document's flag and the VehicleData flag in step; LoadDataIntoXml reads the
        /// document's flag.
        /// </summary>
        public void SetKMUpdated(Boolean kmUpdated)
        {
            KMUpdated = kmUpdated;
            VehicleData.KMUpdated = kmUpdated;
        }

        /// <summary>
        /// Kept as the WorkPlan.DocKMStateUpdatedFlag bit in the object flags through
        /// ObjectFlagSupport, not in a field of its own.
        /// </summary>
        private Boolean KMUpdated
        {
            get { return ObjectFlagSupport.Check(this, WorkPlan.DocKMStateUpdatedFlag); }
            set { ObjectFlagSupport.Set(this, WorkPlan.DocKMStateUpdatedFlag, value); }
        }

        /// <summary>
        /// The first call clones the container dial "WorkSourceDialX", keeping entries of work
        /// source type 1010 that belong to the owner branch, and caches the clone.
        /// GetSelectedMechanicWorkSourceDial reads the cached field directly, so this getter must
        /// have run first; CanSetOrderOutFlowWorkSource calls it.
        /// </summary>
        public WorkSourceDial MechanicWorkSourceDial
        {
            get
            {
                if (_mechanicWorkSourceDial == null)
                {
                    WorkSourceDial lWorkSourceDial = GetContainerDial("WorkSourceDialX") as WorkSourceDial;
                    _mechanicWorkSourceDial = lWorkSourceDial.GetClone(false, i => i.IDWorkSourceType == 1010 && i.IDBranch == IDOwnerBranch);
                }
                return _mechanicWorkSourceDial;
            }
        }

        /// <summary>
        /// This flag and the two below all test document type 10003. Create and Fetch use them to
        /// decide whether each collection is built at all, and the Resolve...ReadOnly methods use
        /// them for editability.
        /// </summary>
        public Boolean IsOrderOutFlowStoreExternalEnabled
        {
            get { return IDDocType == 10003; }
        }

        public Boolean IsFlowWorkEnabled
        {
            get { return IDDocType == 10003; }
        }

        public Boolean IsFlowWorkSourceEnabled
        {
            get { return IDDocType == 10003; }
        }

        /// <summary>
        /// True when an editable document with flow work has a line marked IsFlowWorkSourceRelevant
        /// that has no FlowWorkSource carrying its ID. OnChildChanged re-raises it when the line or
        /// source collections change.
        /// </summary>
        public Boolean IsFlowWorkSourceRequired
        {
            get { return !IsReadOnly && IsFlowWorkEnabled && FlowCollection.Any(f => f.IsFlowWorkSourceRelevant && !FlowWorkSourceCollection.Any(fw => fw.IDFlow == f.ID)); }
        }

        public Boolean IsOrderOutFlowWithAmountBackorderConfirmRequired
        {
            get { return IDDocType == 10003 && HasOrderOutFlowWithAmountBackorder; }
        }

        /// <summary>
        /// Needed only on an editable document that has no storage line yet. For ordering type
        /// 2011, rows of store-external types 20 or 30 trigger it; for other ordering types, rows
        /// of type 10 do. A null collection counts as having no rows.
        /// </summary>
        public Boolean IsStoreInOrderOutFlowRequired
        {
            get
            {
                if (!IsReadOnly && !HasStoreInOrderOutFlow)
                {
                    if (DocBizCond.IDOrderingType == 2011)
                        return (OrderOutFlowStoreExternalCollection?.HasActualFlowItems(20) ?? false) || (OrderOutFlowStoreExternalCollection?.HasActualFlowItems(30) ?? false);
                    return OrderOutFlowStoreExternalCollection?.HasActualFlowItems(10) ?? false;
                }
                return false;
            }
        }

        /// <summary>
        /// Finds a storage line by its item name containing either fixed word, ignoring case, not
        /// by item code. A null FlowCollection gives false.
        /// </summary>
        private Boolean HasStoreInOrderOutFlow
        {
            get
            {
                return FlowCollection?.Any(i => i.ItemName.IndexOf("uskladnění", StringComparison.OrdinalIgnoreCase) >= 0
                                             || i.ItemName.IndexOf("úschova", StringComparison.OrdinalIgnoreCase) >= 0) ?? false;
            }
        }

        /// <summary>
        /// For ordering types other than 2011, any storage-type row is enough. For 2011, a
        /// vehicle-type row whose StoreTime is set (not DateTime.MinValue) is needed.
        /// </summary>
        public Boolean CanAddStoreInOrderOutFlow()
        {
            if (!IsReadOnly && !IsBusy)
            {
                if (DocBizCond.IDOrderingType != 2011 && (OrderOutFlowStoreExternalCollection?.Any(i => i.IsStoreExternalType) ?? false))
                    return true;
                if (DocBizCond.IDOrderingType == 2011)
                    return OrderOutFlowStoreExternalCollection?.Any(i => i.IsVehicleExternalType && i.StoreTime != DateTime.MinValue) ?? false;
            }
            return false;
        }

        /// <summary>
        /// Offered when the current line, or any line, is a service item, and the mechanic dial
        /// exists. Reading MechanicWorkSourceDial here also fills the cache that
        /// GetSelectedMechanicWorkSourceDial needs.
        /// </summary>
        public Boolean CanSetOrderOutFlowWorkSource(OrderOutFlow currentOrderOutFlow)
        {
            if (!IsBusy && IsValid && IsFlowWorkSourceEnabled)
            {
                if (currentOrderOutFlow?.IsServiceItem == true || FlowCollection.Any(i => i.IsServiceItem))
                    return MechanicWorkSourceDial != null;
            }
            return false;
        }

        public ParameterMap GetOrderOutFlowWorkSourceParams(OrderOutFlow currentOrderOutFlow)
        {
            return ShowMechanicWorkSourceList(currentOrderOutFlow);
        }

        private WorkSourceDial GetSelectedMechanicWorkSourceDial(OrderOutFlow currentOrderOutFlow)
        {
            Int32 currentIDFlow = currentOrderOutFlow?.IsServiceItem == true ? currentOrderOutFlow.ID : Int32.MinValue;
            IEnumerable<FlowWorkSource> flowWorkSourceCollection = currentIDFlow != Int32.MinValue ? FlowWorkSourceCollection.Where(i => i.IDFlow == currentIDFlow) : Enumerable.Empty<FlowWorkSource>();
            Int32[] idWorkSourceList = flowWorkSourceCollection.Select(i => i.IDWorkSource).ToArray();
            WorkSourceDial workSourceDial = IsClosed ? _mechanicWorkSourceDial.GetClone(false, i => idWorkSourceList.Contains(i.ID)) : _mechanicWorkSourceDial.GetClone(false, i => i.IsSelectable);
            foreach (WorkSourceEntry workSourceEntry in workSourceDial.Where(i => i.IsSelected))
                workSourceEntry.IsSelected = false;
            foreach (WorkSourceEntry workSourceEntry in workSourceDial.Where(i => idWorkSourceList.Contains(i.ID)))
                workSourceEntry.IsSelected = true;
            return workSourceDial;
        }

        /// <summary>
        /// Targets: a service line with more than one service line on the document gives Current
        /// and All; a single service line gives Current only; no service line gives All. The title
        /// is the item name only for a service line. The chosen target string comes back through
        /// SetSelectedFlowWorkSource.
        /// </summary>
        private ParameterMap ShowMechanicWorkSourceList(OrderOutFlow currentOrderOutFlow)
        {
            Boolean isService = currentOrderOutFlow?.IsServiceItem ?? false;
            string[] lTargetList = isService ? (FlowCollection.Count(i => i.IsServiceItem) > 1 ? new String[] { "Current", "All" } : new String[] { "Current" }) : new String[] { "All" };
            String lTitle = isService ? currentOrderOutFlow.ItemName : null;
            WorkSourceDial workSourceDial = GetSelectedMechanicWorkSourceDial(currentOrderOutFlow);
            workSourceDial.IsReadOnly = IsClosed;
            return new ParameterMap(3)
            {
                { "TargetList", lTargetList },
                { "Title", lTitle },
                { "WorkSourceList", workSourceDial }
            };
        }

        /// <summary>
        /// "Current" means the current line if it is a service item, "All" means every service
        /// line, and any other target or an empty result changes nothing. The chosen IDs replace
        /// the links of those lines: unchosen pairs are removed and missing pairs are added.
        /// Example: lines {5,6}, chosen {11}, existing (5,11),(5,12) removes (5,12) and adds
        /// (6,11).
        /// </summary>
        public void SetSelectedFlowWorkSource(OrderOutFlow currentOrderOutFlow, String target, Int32[] idWorkSourceList)
        {
            Int32[] idFlowList = new Int32[0];
            switch (target)
            {
                case "Current": idFlowList = currentOrderOutFlow?.IsServiceItem == true ? new Int32[] { currentOrderOutFlow.ID } : new Int32[0]; break;
                case "All": idFlowList = FlowCollection.Where(i => i.IsServiceItem).Select(i => i.ID).ToArray(); break;
            }
            if (idFlowList.Length > 0)
            {
                FlowWorkSourceCollection lFlowWorkSourceCollection = FlowWorkSourceCollection;
                // Both lists are built with ToArray before Remove and AddNew run, so the queries
                // never enumerate the collection while it changes.
                FlowWorkSource[] lFlowWorkSourceDeleteList = lFlowWorkSourceCollection.Where(i => idFlowList.Contains(i.IDFlow) && !idWorkSourceList.Contains(i.IDWorkSource)).ToArray();
                (Int32 IDFlow, Int32 IDWorkSource)[] lFlowWorkSourceAddList = idFlowList.SelectMany(i => idWorkSourceList, (int idFlow, int idWorkSource) => (idFlow, idWorkSource)).Where(i => !lFlowWorkSourceCollection.Any(f => (f.IDFlow, f.IDWorkSource) == i)).ToArray();
                foreach (FlowWorkSource flowWorkSource in lFlowWorkSourceDeleteList)
                    lFlowWorkSourceCollection.Remove(flowWorkSource);
                foreach ((Int32 IDFlow, Int32 IDWorkSource) in lFlowWorkSourceAddList)
                    lFlowWorkSourceCollection.AddNew(IDFlow, IDWorkSource);
            }
        }

        /// <summary>
        /// Alternative item descriptions are blocked for document types 10012 and 10013 and
        /// whenever the document is read-only, busy or invalid.
        /// </summary>
        public Boolean CanItemDescrAlt(OrderOutFlow currentOrderOutFlow)
        {
            return !IsReadOnly && !IsBusy && IsValid && IDDocType != 10012 && IDDocType != 10013;
        }

        private static IPropertyInfo<ContactVehicleInfo> VehicleProperty = RegisterProperty<ContactVehicleInfo>(c => ((OrderOut)c).Vehicle);

        /// <summary>
        /// The vehicle is the first contact role of type 3200; this returns null when the document
        /// has none.
        /// </summary>
        public DocContactRole DocContactRoleVehicle
        {
            get { return DocContactRoleCollection.FirstOrDefault(dcr => dcr.IDDocContactRoleType == 3200); }
        }

        /// <summary>
        /// Loaded on demand. When the field has no value, this loads ContactVehicleInfo for the
        /// vehicle contact and owner company, or null when there is no vehicle contact.
        /// OnChildChanged loads null into it when the vehicle contact changes.
        /// </summary>
        public ContactVehicleInfo Vehicle
        {
            get
            {
                if (!FieldManager.FieldHasValue(VehicleProperty))
                {
                    if (DocContactRoleVehicle != null && DocContactRoleVehicle.IDContact != Int32.MinValue)
                        LoadProperty(VehicleProperty, ContactVehicleInfo.Get(DocContactRoleVehicle.IDContact, IDOwnerCompany));
                    else
                        LoadProperty<ContactVehicleInfo>(VehicleProperty, null);
                }
                return ReadProperty<ContactVehicleInfo>(VehicleProperty);
            }
        }

        /// <summary>
        /// Int32.MinValue marks a role without a contact, so a role that exists but is empty counts
        /// as no vehicle.
        /// </summary>
        public Boolean HasDocContactRoleVehicle
        {
            get { return (DocContactRoleVehicle?.IDContact ?? Int32.MinValue) != Int32.MinValue; }
        }

        /// <summary>
        /// WorkFlag is derived from Flag, so it is re-raised with it. A KMState change is copied
        /// into VehicleData.KM unless SetKMState is running, because that method sets KM itself.
        /// Replacing the store-external collection refreshes the summaries.
        /// </summary>
        protected override void OnPropertyChanged(String propertyName)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(Flag):
                    {
                        OnPropertyChanged(nameof(WorkFlag));
                        break;
                    }
                case nameof(KMState):
                    {
                        if (!_settingKMState)
                            VehicleData.KM = KMState;
                        break;
                    }
                case nameof(OrderOutFlowStoreExternalCollection):
                    {
                        RaiseFlowStoreSummaryChanged();
                        break;
                    }
                default: break;
            }
        }

        /// <summary>
        /// Reacts by the type of the changed child; for collection events lPropertyName is empty.
        /// </summary>
        protected override void OnChildChanged(ChildChangedEventArgs e)
        {
            base.OnChildChanged(e);
            String lPropertyName = e.PropertyChangedArgs?.PropertyName ?? String.Empty;
            switch (e.ChildObject)
            {
                // A new vehicle contact makes the old mileage and vehicle info meaningless. They
                // are reset with LoadProperty, so neither becomes dirty or runs rules, and the
                // dependent properties are then raised by hand.
                case DocContactRole dcr when dcr.IDDocContactRoleType == 3200 && lPropertyName == nameof(DocContactRole.IDContact):
                    {
                        LoadProperty(KMStateProperty, Int32.MinValue); OnPropertyChanged(KMStateProperty.Name);
                        LoadProperty<ContactVehicleInfo>(VehicleProperty, null); OnPropertyChanged(VehicleProperty);
                        OnPropertyChanged(nameof(DocContactRoleVehicle));
                        OnPropertyChanged(nameof(HasDocContactRoleVehicle));
                        break;
                    }
                // Any KM edit made directly on VehicleData marks the mileage as updated, so
                // LoadDataIntoXml will emit the VehicleData element. SetKMState decides the flag itself.
                case VehicleData vd:
                    {
                        if (lPropertyName == nameof(VehicleData.KM) && !_settingKMState)
                            KMUpdated = true;
                        break;
                    }
                // Only structural changes (CollectionChangedArgs set) matter here, not edits
                // inside a source.
                case FlowWorkSourceCollection flowWorkSourceCollection when e.CollectionChangedArgs != null:
                    {
                        OnPropertyChanged(nameof(IsFlowWorkSourceRequired));
                        break;
                    }
                case OrderOutFlowCollection orderOutFlowCollection when e.CollectionChangedArgs != null:
                    {
                        OnPropertyChanged(nameof(IsFlowWorkSourceRequired));
                        OnPropertyChanged(nameof(IsStoreInOrderOutFlowRequired));
                        break;
                    }
                // Only these five row properties feed the storage requirement and the summaries,
                // so other edits are ignored.
                case OrderOutFlowStoreExternal orderOutFlowStoreExternal:
                    {
                        if (lPropertyName == nameof(OrderOutFlowStoreExternal.PneuDimension)
                            || lPropertyName == nameof(OrderOutFlowStoreExternal.PneuBrandModel)
                            || lPropertyName == nameof(OrderOutFlowStoreExternal.IDContactLocation)
                            || lPropertyName == nameof(OrderOutFlowStoreExternal.IDStoreExternalType)
                            || lPropertyName == nameof(OrderOutFlowStoreExternal.IsStoreDescriptorPending))
                        {
                            OnPropertyChanged(nameof(IsStoreInOrderOutFlowRequired));
                            RaiseFlowStoreSummaryChanged();
                        }
                        break;
                    }
                // Add, Remove, Replace and Reset refresh the requirement and summaries. Move and
                // property changes bubbling up with no collection action fall through without
                // effect.
                case OrderOutFlowStoreExternalCollection orderOutFlowStoreExternalCollection:
                    {
                        switch (e.CollectionChangedArgs?.Action)
                        {
                            case var action when action == NotifyCollectionChangedAction.Add
                                              || action == NotifyCollectionChangedAction.Remove
                                              || action == NotifyCollectionChangedAction.Replace:
                            case NotifyCollectionChangedAction.Reset:
                                {
                                    OnPropertyChanged(nameof(IsStoreInOrderOutFlowRequired));
                                    RaiseFlowStoreSummaryChanged();
                                    break;
                                }
                        }
                        break;
                    }
                default: break;
            }
        }

        /// <summary>
        /// Raises the four summary properties that GetFlowStoreSummary and
        /// GetFlowStoreLocationSummary compute from the store-external collection.
        /// </summary>
        private void RaiseFlowStoreSummaryChanged()
        {
            OnPropertyChanged(nameof(StoreFlowStoreSummary));
            OnPropertyChanged(nameof(StoreFlowStoreLocationSummary));
            OnPropertyChanged(nameof(VehicleFlowStoreSummary));
            OnPropertyChanged(nameof(DiscardedFlowStoreSummary));
        }

        /// <summary>
        /// When work is planned, the flag with the in-repair work bit set travels to the base close
        /// as an additional parameter. Afterwards it is stored locally with LoadProperty, so the
        /// object does not become dirty. Example: callers passing null get a new one-entry map.
        /// </summary>
        protected override async Task CloseCore(ParameterMap additionalParameters = null)
        {
            if (IsFlowWorkEnabled && HasFlowWork)
            {
                Int32 lFlag = WorkFlagSupport.SetWorkFlag(Flag, DocFlag.dfWorkInRepair);
                additionalParameters = additionalParameters ?? new ParameterMap(1);
                additionalParameters.Add(nameof(Flag), lFlag);
                await base.CloseCore(additionalParameters);
                LoadProperty(FlagProperty, lFlag);
            }
            else
                await base.CloseCore(additionalParameters);
        }

        /// <summary>
        /// Once the base close finishes, flow work entries still in state 0 move to state 1, but
        /// only if the collection was loaded. After that, the vehicle role and each child
        /// collection have their read-only state resolved again against the document.
        /// </summary>
        protected override void AfterClose()
        {
            base.AfterClose();
            if (FieldManager.FieldHasValue(FlowWorkCollectionProperty))
            {
                foreach (FlowWork flowWork in FlowWorkCollection.Where(i => i.IDState == 0))
                    flowWork.SetIDState(1);
            }
            ResolveDocContactRoleVehicleReadOnly();
            ResolveOrderOutFlowStoreExternalCollectionReadOnly();
            ResolveFlowWorkCollectionReadOnly();
            ResolveFlowWorkSourceCollectionReadOnly();
        }

        /// <summary>
        /// Sets SuppressReadOnly on the vehicle role only when it carries a contact.
        /// </summary>
        private void ResolveDocContactRoleVehicleReadOnly()
        {
            if (HasDocContactRoleVehicle)
                DocContactRoleVehicle.SuppressReadOnly = true;
        }

        /// <summary>
        /// For type 10003 with document numbers present, only the current owner branch may edit
        /// them; every other case uses the base rule.
        /// </summary>
        protected override void ResolveDocNumberReadOnly()
        {
            if (IDDocType == 10003 && FieldManager.FieldExists(DocNumberCollectionProperty))
                DocNumberCollection.IsReadOnly = !IsCurrentOwnerBranch;
            else
                base.ResolveDocNumberReadOnly();
        }

        /// <summary>
        /// This and the two resolvers below make a loaded collection read-only when the document is
        /// read-only or the feature is off for this document type; unloaded collections are left
        /// alone.
        /// </summary>
        private void ResolveOrderOutFlowStoreExternalCollectionReadOnly()
        {
            if (FieldManager.FieldHasValue(OrderOutFlowStoreExternalCollectionProperty))
                OrderOutFlowStoreExternalCollection.IsReadOnly = IsReadOnly || !IsOrderOutFlowStoreExternalEnabled;
        }

        private void ResolveFlowWorkCollectionReadOnly()
        {
            if (FieldManager.FieldHasValue(FlowWorkCollectionProperty))
                FlowWorkCollection.IsReadOnly = IsReadOnly || !IsFlowWorkEnabled;
        }

        private void ResolveFlowWorkSourceCollectionReadOnly()
        {
            if (FieldManager.FieldHasValue(FlowWorkSourceCollectionProperty))
                FlowWorkSourceCollection.IsReadOnly = IsReadOnly || !IsFlowWorkSourceEnabled;
        }

        /// <summary>
        /// The vehicle is locked once the collection holds rows owned by this document; a null
        /// collection leaves it editable.
        /// </summary>
        public Boolean CanEditVehicle
        {
            get { return !(OrderOutFlowStoreExternalCollection?.HasDocOwnFlowItems ?? false); }
        }

        /// <summary>
        /// Store-external type 10 backs the two Store summaries, 20 the Vehicle summary and 30 the
        /// Discarded summary.
        /// </summary>
        public String StoreFlowStoreSummary
        {
            get { return GetFlowStoreSummary(10); }
        }

        public String StoreFlowStoreLocationSummary
        {
            get { return GetFlowStoreLocationSummary(10); }
        }

        public String VehicleFlowStoreSummary
        {
            get { return GetFlowStoreSummary(20); }
        }

        public String DiscardedFlowStoreSummary
        {
            get { return GetFlowStoreSummary(30); }
        }

        /// <summary>
        /// Returns an empty string when the collection field is not loaded, so the summary getters
        /// never fail on documents without the feature.
        /// </summary>
        private String GetFlowStoreSummary(Int32 idStoreExternalType)
        {
            if (!FieldManager.FieldHasValue(OrderOutFlowStoreExternalCollectionProperty))
                return String.Empty;
            return OrderOutFlowStoreExternalCollection.GetSimpleSummary(idStoreExternalType);
        }

        private String GetFlowStoreLocationSummary(Int32 idStoreExternalType)
        {
            if (!FieldManager.FieldHasValue(OrderOutFlowStoreExternalCollectionProperty))
                return String.Empty;
            return OrderOutFlowStoreExternalCollection.GetStoreLocationSummary(idStoreExternalType);
        }

        /// <summary>
        /// Update calls this before the base save, so the rewritten note is saved with the
        /// document. Everything from the first "\r\nUsklad:" onward is cut, or the whole note if it
        /// starts with "Usklad:". A new type-10 summary is then appended. Example: "Ok\r\nUsklad:
        /// A" with summary "B" becomes "Ok\r\nUsklad: B"; "Usklad: A" with an empty summary becomes
        /// "". The result goes to document text type 10010.
        /// </summary>
        private void UpdateDocNoteFlowStoreSummary()
        {
            if (FieldManager.FieldHasValue(OrderOutFlowStoreExternalCollectionProperty))
            {
                String oldDocNote = DocNote;
                String detailedSummary = OrderOutFlowStoreExternalCollection.GetDetailedSummary(10);

                Int32 summaryMarkerStartIndex = oldDocNote.IndexOf("\r\nUsklad:");
                String oldDocNoteWithoutSummary = summaryMarkerStartIndex >= 0 ? oldDocNote.Substring(0, summaryMarkerStartIndex) :
                                                  oldDocNote.StartsWith("Usklad:") ? String.Empty :
                                                  oldDocNote;

                String newDocNote = String.IsNullOrEmpty(detailedSummary) ? oldDocNoteWithoutSummary :
                                    String.IsNullOrWhiteSpace(oldDocNoteWithoutSummary) ? "Usklad: " + detailedSummary :
                                    oldDocNoteWithoutSummary + "\r\nUsklad: " + detailedSummary;

                DocTextCollection.SetDocText(10010, newDocNote);
            }
        }

        /// <summary>
        /// Only saved documents change. Initial, on-hold and finished work all become started; any
        /// other work state, and every new document, is left as it is.
        /// </summary>
        public void UpdateWorkFlagToStarted()
        {
            if (!IsNew)
            {
                switch (WorkFlag)
                {
                    case DocFlag.dfWorkInitial:
                    case DocFlag.dfWorkOnHold:
                    case DocFlag.dfWorkFinished:
                        {
                            WorkFlag = DocFlag.dfWorkStart;
                            break;
                        }
                    default: break;
                }
            }
        }

        private void LoadDefaultIDStoreVehicleWheels()
        {
            LoadProperty(DefaultIDStoreVehicleWheelsProperty, StoreInfoDial.GetDefaultIDStoreVehicleWheels(IDOwnerBranch));
        }

        /// <summary>
        /// Swapping is allowed only when no store-external row belongs to this document's IDDoc, so
        /// every row comes from earlier documents. A null collection also allows it.
        /// </summary>
        public Boolean CanSwapOrderOutFlowStoreExternalCollection()
        {
            if (!IsReadOnly && IsValid && !IsBusy)
            {
                if (!(OrderOutFlowStoreExternalCollection?.Any(i => i.IDDoc == IDDoc) ?? false))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The swappable rows are captured before new rows are added, so new rows are never
        /// swapped. Vehicle-type rows (20) are then created from the tyre lines. Of the vehicle
        /// rows that are not descriptor sources, the first wheelCount in comparer order are kept
        /// and the rest discarded. wheelCount comes from the vehicle kind entry, or 4 when the
        /// entry is missing or its count is Int32.MinValue. Example: 4 old plus 4 new rows on a
        /// 4-wheel kind keeps the 4 new ones and discards the 4 old.
        /// </summary>
        public void SwapOrderOutFlowStoreExternalCollection()
        {
            if (!CanSwapOrderOutFlowStoreExternalCollection())
                return;
            var c = OrderOutFlowStoreExternalCollection;
            OrderOutFlowStoreExternal[] swappableItems = c.Where(i => i.CanSwap()).ToArray();
            VehicleKindDialEntry vehicleKindDialEntry = ((VehicleKindDial)GetContainerDial("VehicleKindDialX")).GetEntry(nameof(VehicleKindDialEntry.ID), VehicleData.IDVehicleKind);
            Int32 wheelCount = vehicleKindDialEntry != null && vehicleKindDialEntry.WheelCount != Int32.MinValue ? vehicleKindDialEntry.WheelCount : 4;

            foreach (OrderOutFlowStoreExternal orderOutFlowStoreExternal in swappableItems)
                orderOutFlowStoreExternal.Swap();

            AddOrderOutFlowStoreExternalFromFlowOrderOut(20);

            foreach (OrderOutFlowStoreExternal orderOutFlowStoreExternal in c.Where(i => i.IDStoreExternalType == 20 && !i.IsStoreDescriptorSource).OrderBy(i => i, VehicleOrderOutFlowStoreExternalComparer.Default).Skip(wheelCount).ToArray())
                orderOutFlowStoreExternal.Discard(BRATEREX.Library.Properties.Resources.OrderOutFlowStoreExternal_Discarded);
        }

        /// <summary>
        /// Same steps as SwapOrderOutFlowStoreExternalCollection, run inside the collection's
        /// BatchBlock; the vehicle kind dial comes from ToolSupport.GetDialAsync instead of the
        /// container.
        /// </summary>
        public async Task SwapOrderOutFlowStoreExternalCollectionAsync()
        {
            if (!CanSwapOrderOutFlowStoreExternalCollection())
                return;
            using (OrderOutFlowStoreExternalCollection.BatchBlock)
            {
                var c = OrderOutFlowStoreExternalCollection;
                OrderOutFlowStoreExternal[] swappableItems = c.Where(i => i.CanSwap()).ToArray();
                VehicleKindDialEntry vehicleKindDialEntry = ((VehicleKindDial)(await ToolSupport.GetDialAsync("VehicleKindDialX"))).GetEntry(nameof(VehicleKindDialEntry.ID), VehicleData.IDVehicleKind);
                Int32 wheelCount = vehicleKindDialEntry != null && vehicleKindDialEntry.WheelCount != Int32.MinValue ? vehicleKindDialEntry.WheelCount : 4;

                foreach (OrderOutFlowStoreExternal orderOutFlowStoreExternal in swappableItems)
                    await orderOutFlowStoreExternal.SwapAsync();

                await AddOrderOutFlowStoreExternalFromFlowOrderOutAsync(20);

                foreach (OrderOutFlowStoreExternal orderOutFlowStoreExternal in c.Where(i => i.IDStoreExternalType == 20 && !i.IsStoreDescriptorSource).OrderBy(i => i, VehicleOrderOutFlowStoreExternalComparer.Default).Skip(wheelCount).ToArray())
                    await orderOutFlowStoreExternal.DiscardAsync(BRATEREX.Library.Properties.Resources.OrderOutFlowStoreExternal_Discarded);
            }
        }

        /// <summary>
        /// True when the document is editable, not busy, and at least one row allows deletion; a
        /// null collection gives false.
        /// </summary>
        public Boolean CanResetOrderOutFlowStoreExternalCollection()
        {
            if (!IsReadOnly && !IsBusy)
                return OrderOutFlowStoreExternalCollection?.Any(i => i.CanDeleteOrderOutFlowStoreExternal()) == true;
            return false;
        }

        /// <summary>
        /// Deletable rows are captured first and then deleted inside one BatchBlock.
        /// </summary>
        public void ResetOrderOutFlowStoreExternalCollection()
        {
            if (!CanResetOrderOutFlowStoreExternalCollection())
                return;
            OrderOutFlowStoreExternal[] deletableItems = OrderOutFlowStoreExternalCollection.Where(i => i.CanDeleteOrderOutFlowStoreExternal()).ToArray();
            using (OrderOutFlowStoreExternalCollection.BatchBlock)
            {
                foreach (OrderOutFlowStoreExternal orderOutFlowStore in deletableItems)
                    orderOutFlowStore.DeleteOrderOutFlowStoreExternal();
            }
        }

        /// <summary>
        /// Only store-external types 10 and 20 can be created from lines, and only on an editable
        /// document with at least one tyre source line.
        /// </summary>
        public Boolean CanAddOrderOutFlowStoreExternalFromFlowOrderOut(Int32 idStoreExternalType)
        {
            if (idStoreExternalType == 10 || idStoreExternalType == 20)
            {
                if (!IsReadOnly)
                    return FlowCollection.Any(IsSourceForOrderOutStoreExternal);
            }
            return false;
        }

        /// <summary>
        /// A source line is a main line for item object type 2001 with category code "PNEU" that is
        /// not a service item.
        /// </summary>
        private static Boolean IsSourceForOrderOutStoreExternal(OrderOutFlow orderOutFlow)
        {
            return orderOutFlow.IsMainFlow
                   && orderOutFlow.ItemIDObjectType == 2001
                   && !orderOutFlow.IsServiceItem
                   && orderOutFlow.CategoryPropCode == "PNEU";
        }

        /// <summary>
        /// Creates one row per unit of Amount. Example: amount 4 gives 4 rows, and 2.5 gives 3
        /// because the loop runs while i is below the amount. Only storage-type (10) rows get the
        /// collection's contact location. Dimension is the item name, brand the PRODUCER parent
        /// name or empty, and season the SEASON hierarchy ID or Int32.MinValue. The hierarchy is
        /// read once per line.
        /// </summary>
        public void AddOrderOutFlowStoreExternalFromFlowOrderOut(Int32 idStoreExternalType)
        {
            Boolean isStoreExternalType = idStoreExternalType == 10;
            Int32 idContactLocation = isStoreExternalType ? OrderOutFlowStoreExternalCollection.GetIDContactLocation() : Int32.MinValue;

            foreach (OrderOutFlow orderOutFlow in FlowCollection.Where(IsSourceForOrderOutStoreExternal).ToArray())
            {
                String itemName = orderOutFlow.ItemName;
                ItemHierarchyCollection itemHierarchyCollection = ItemHierarchyCollection.Get(1, orderOutFlow.IDItem, 1);
                String producer = itemHierarchyCollection.FirstOrDefault(i => i.HierarchyRoleCode == "PRODUCER")?.ParentItemName ?? String.Empty;
                Int32 idSeason = itemHierarchyCollection.FirstOrDefault(i => i.HierarchyRoleCode == "SEASON")?.IDHierarchy ?? Int32.MinValue;
                for (Int32 i = 0; i < orderOutFlow.Amount; i++)
                {
                    OrderOutFlowStoreExternal orderOutFlowStoreExternal = OrderOutFlowStoreExternalCollection.AddNew(idStoreExternalType);
                    if (isStoreExternalType)
                        orderOutFlowStoreExternal.IDContactLocation = idContactLocation;
                    orderOutFlowStoreExternal.PneuDimension = itemName;
                    orderOutFlowStoreExternal.PneuBrandModel = producer;
                    orderOutFlowStoreExternal.IDSeason = idSeason;
                }
            }
        }

        /// <summary>
        /// Same as AddOrderOutFlowStoreExternalFromFlowOrderOut, but reads the hierarchy and adds
        /// rows through their async counterparts.
        /// </summary>
        public async Task AddOrderOutFlowStoreExternalFromFlowOrderOutAsync(Int32 idStoreExternalType)
        {
            Boolean isStoreExternalType = idStoreExternalType == 10;
            Int32 idContactLocation = isStoreExternalType ? OrderOutFlowStoreExternalCollection.GetIDContactLocation() : Int32.MinValue;

            foreach (OrderOutFlow orderOutFlow in FlowCollection.Where(IsSourceForOrderOutStoreExternal).ToArray())
            {
                String itemName = orderOutFlow.ItemName;
                ItemHierarchyCollection itemHierarchyCollection = await ItemHierarchyCollection.GetAsync(1, orderOutFlow.IDItem, 1);
                String producer = itemHierarchyCollection.FirstOrDefault(i => i.HierarchyRoleCode == "PRODUCER")?.ParentItemName ?? String.Empty;
                Int32 idSeason = itemHierarchyCollection.FirstOrDefault(i => i.HierarchyRoleCode == "SEASON")?.IDHierarchy ?? Int32.MinValue;
                for (Int32 i = 0; i < orderOutFlow.Amount; i++)
                {
                    OrderOutFlowStoreExternal orderOutFlowStoreExternal = await OrderOutFlowStoreExternalCollection.AddNewAsync(idStoreExternalType);
                    if (isStoreExternalType)
                        orderOutFlowStoreExternal.IDContactLocation = idContactLocation;
                    orderOutFlowStoreExternal.PneuDimension = itemName;
                    orderOutFlowStoreExternal.PneuBrandModel = producer;
                    orderOutFlowStoreExternal.IDSeason = idSeason;
                }
            }
        }

        /// <summary>
        /// Needs a discarded row that is not a descriptor source; the collection is dereferenced
        /// without a null check, which the IsOrderOutFlowStoreExternalEnabled gate precedes.
        /// </summary>
        public Boolean CanAddDiscardingOrderOutFlow()
        {
            if (!IsReadOnly && !IsBusy && IsOrderOutFlowStoreExternalEnabled)
                return OrderOutFlowStoreExternalCollection.Any(i => i.IsDiscardedExternalType && !i.IsStoreDescriptorSource);
            return false;
        }

        /// <summary>
        /// Requires a non-empty code and permission to execute AddGeneralItemOrderOutFlow.
        /// </summary>
        public Boolean CanAddGeneralItemOrderOutFlow(String itemCode)
        {
            return !IsReadOnly && !IsBusy && !String.IsNullOrEmpty(itemCode) && CanExecuteMethod("AddGeneralItemOrderOutFlow");
        }

        /// <summary>
        /// Checks the method permission with the second argument true, then adds one unit with an
        /// empty note. tryFind is false, so it always creates a new line.
        /// </summary>
        public Task<OrderOut> AddGeneralItemOrderOutFlowAsync(String itemCode)
        {
            CanExecuteMethod("AddGeneralItemOrderOutFlow", true);
            return AddOrderOutFlowByCodeAsync(itemCode, Decimal.One, String.Empty, false);
        }

        /// <summary>
        /// The note lists the discarded (type 30) tyres. tryFind is true, so an existing VYRAD line
        /// only gets its note refreshed.
        /// </summary>
        public Task<OrderOut> AddDiscardingOrderOutFlowAsync()
        {
            return AddOrderOutFlowByCodeAsync(DiscardingItemCode, Decimal.One, OrderOutFlowStoreExternalCollection.GetPneuDescriptionSummary(30), true);
        }

        /// <summary>
        /// Needs customer and vehicle contacts, no VYSKL line yet, and a loaded collection with a
        /// storage row whose descriptor is pending.
        /// </summary>
        public Boolean CanAddStoreOutOrderOutFlow()
        {
            if (!IsReadOnly && !IsBusy && IsOrderOutFlowStoreExternalEnabled
                && DocContactRoleCustomer != null && DocContactRoleCustomer.IDContact != Int32.MinValue
                && DocContactRoleVehicle != null && DocContactRoleVehicle.IDContact != Int32.MinValue)
            {
                if (!FlowCollection.Any(i => i.ItemCode == StoreOutItemCode) && FieldManager.FieldHasValue(OrderOutFlowStoreExternalCollectionProperty))
                    return OrderOutFlowStoreExternalCollection.Any(i => i.IsStoreExternalType && i.IsStoreDescriptorPending);
            }
            return false;
        }

        public Task<OrderOut> AddStoreOutOrderOutFlowAsync()
        {
            return AddOrderOutFlowByCodeAsync(StoreOutItemCode, Decimal.One, OrderOutFlowStoreExternalCollection.GetSimpleSummary(10), true);
        }

        /// <summary>
        /// Resolves the item ID by exact code and throws AvalancheException when the code is not
        /// found. With tryFind and an existing line, only its note is replaced after its texts
        /// load, the amount stays untouched, and this instance is returned. Otherwise the line goes
        /// through AddOrderOutFlowAsync, whose returned document comes from the data portal, so
        /// callers should continue with the returned object.
        /// </summary>
        private async Task<OrderOut> AddOrderOutFlowByCodeAsync(String itemCode, Decimal amount, String flowNote, Boolean tryFind)
        {
            using (BusyBlock)
            {
                Int32 idItem = (await ItemIDByCodeSelect.ExecuteAsync(1, new String[] { itemCode }, Int32.MinValue)).FirstOrDefault(i => i.ItemCode == itemCode)?.IDItem ?? Int32.MinValue;
                if (idItem != Int32.MinValue)
                {
                    OrderOutFlow flow = tryFind ? FlowCollection.FirstOrDefault(i => i.IDItem == idItem) : null;
                    if (flow == null)
                        return await AddOrderOutFlowAsync(new AddOrderOutFlowData[] { AddOrderOutFlowData.Get(idItem, Int32.MinValue, tryFind ? OrderOutFlowItemAction.TryFind : OrderOutFlowItemAction.New, amount, OrderOutFlowAmountAction.Set, flowNote) });
                    await flow.EnsureFlowTextCollectionLoadedAsync();
                    flow.FlowNote = flowNote;
                    return this;
                }
                else
                    throw new AvalancheException(String.Format(Resources.OrderOut_ItemNotFound, itemCode), ExceptionReportMode.ShowArgument);
            }
        }

        /// <summary>
        /// Deletion is allowed only once every discarded row is gone, apart from descriptor-source
        /// rows, and a VYRAD line exists.
        /// </summary>
        public Boolean CanDeleteDiscardingOrderOutFlow()
        {
            if (!IsReadOnly && !IsBusy && IsOrderOutFlowStoreExternalEnabled)
            {
                if (FlowCollection.Any(i => i.ItemCode == DiscardingItemCode))
                    return OrderOutFlowStoreExternalCollection.All(i => !i.IsDiscardedExternalType || i.IsStoreDescriptorSource);
            }
            return false;
        }

        /// <summary>
        /// Removes only the first VYRAD line; without one, nothing happens.
        /// </summary>
        public void DeleteDiscardingOrderOutFlow()
        {
            OrderOutFlow orderOutFlow = FlowCollection.FirstOrDefault(i => i.ItemCode == DiscardingItemCode);
            if (orderOutFlow != null)
                FlowCollection.Remove(orderOutFlow);
        }

        #region GetNewRowNumber

        /// <summary>
        /// The next row number is the highest RowNumber across lines, debt-payment lines,
        /// store-external rows and flow work, counting only loaded collections, plus RowNumberStep.
        /// Example: highest 30 and step 10 give 40; with everything empty the result is
        /// RowNumberStep.
        /// </summary>
        public override Int32 GetNewRowNumber()
        {
            var result = 0;

            if (FlowCollection.Count != 0)
            {
                foreach (var f in FlowCollection)
                {
                    var maxRow = FlowCollection.Max(q => q.RowNumber);
                    if (maxRow > result)
                        result = maxRow;
                }
            }
            if (HasFlowForDebtPaymentCollection && FlowForDebtPaymentCollection.Count != 0)
            {
                foreach (var f in FlowForDebtPaymentCollection)
                {
                    var maxRow = FlowForDebtPaymentCollection.Max(q => q.RowNumber);
                    if (maxRow > result)
                        result = maxRow;
                }
            }
            if (FieldManager.FieldHasValue(OrderOutFlowStoreExternalCollectionProperty) && OrderOutFlowStoreExternalCollection.Count != 0)
            {
                foreach (var f in OrderOutFlowStoreExternalCollection)
                {
                    var maxRow = OrderOutFlowStoreExternalCollection.Max(q => q.RowNumber);
                    if (maxRow > result)
                        result = maxRow;
                }
            }
            if (FieldManager.FieldHasValue(FlowWorkCollectionProperty) && FlowWorkCollection.Count != 0)
            {
                foreach (var f in FlowWorkCollection)
                {
                    var maxRow = FlowWorkCollection.Max(q => q.RowNumber);
                    if (maxRow > result)
                        result = maxRow;
                }
            }

            return result + RowNumberStep;
        }

        #endregion

        /// <summary>
        /// A missing element, attribute or empty value yields Int32.MinValue. LoadProperty keeps
        /// KMState clean, and XmlConvert.ToInt32 throws on non-integer text.
        /// </summary>
        protected override void FillDataFromXml(XmlDocument xmlData)
        {
            base.FillDataFromXml(xmlData);

            String lKMAttribValue = xmlData.DocumentElement["VehicleData"]?.Attributes["KM"]?.Value;
            Int32 lKMState = String.IsNullOrEmpty(lKMAttribValue) ? Int32.MinValue : XmlConvert.ToInt32(lKMAttribValue);
            LoadProperty(KMStateProperty, lKMState);
        }

        /// <summary>
        /// XML is produced when the base needs it, when the vehicle role is dirty, or when
        /// VehicleData itself asks for it.
        /// </summary>
        protected override Boolean ShouldLoadDataIntoXml()
        {
            if (!base.ShouldLoadDataIntoXml())
            {
                if (!(DocContactRoleVehicle?.IsDirty ?? false))
                    return VehicleData.ShouldLoadDataIntoXml();
            }
            return true;
        }

        /// <summary>
        /// The VehicleData element is written only when the mileage-updated flag is set.
        /// </summary>
        protected override void LoadDataIntoXml(XmlDocument xmlData, XmlElement root)
        {
            base.LoadDataIntoXml(xmlData, root);

            if (KMUpdated)
            {
                XmlElement lVehicleDataElement = xmlData.CreateElement("VehicleData");
                root.AppendChild(lVehicleDataElement);
                VehicleData.LoadDataIntoXml(xmlData, lVehicleDataElement);
            }
        }

        /// <summary>
        /// Reads the document text of type 10040 and returns an empty string when it is missing.
        /// The setter throws InvalidOperationException when that text entry does not exist and
        /// stores null as empty. It writes only on a real change, lifting read-only for the write
        /// and restoring the previous SuppressReadOnly in finally even if the write throws.
        /// </summary>
        public String DocVehicleState
        {
            get
            {
                String lDocVehicleState = String.Empty;
                DocText lDocVehicleStateText = DocTextCollection.FirstOrDefault(dt => dt.IDTextType == 10040);
                if (lDocVehicleStateText != null)
                    lDocVehicleState = lDocVehicleStateText.Text;

                return lDocVehicleState;
            }
            set
            {
                DocText lDocVehicleStateText = DocTextCollection.FirstOrDefault(dt => dt.IDTextType == 10040);
                if (lDocVehicleStateText != null)
                {
                    if (value == null)
                        value = String.Empty;

                    if (lDocVehicleStateText.Text != value)
                    {
                        Boolean suppressReadOnly = lDocVehicleStateText.SuppressReadOnly;
                        try
                        {
                            lDocVehicleStateText.SuppressReadOnly = true;
                            lDocVehicleStateText.Text = value;
                            OnPropertyChanged(nameof(DocVehicleState));
                        }
                        finally
                        {
                            lDocVehicleStateText.SuppressReadOnly = suppressReadOnly;
                        }
                    }
                }
                else
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Same read and write pattern as DocVehicleState, using document text type 10050.
        /// </summary>
        public String DocVehicleRepair
        {
            get
            {
                String lDocVehicleRepair = String.Empty;
                DocText lDocVehicleRepairText = DocTextCollection.FirstOrDefault(dt => dt.IDTextType == 10050);
                if (lDocVehicleRepairText != null)
                    lDocVehicleRepair = lDocVehicleRepairText.Text;

                return lDocVehicleRepair;
            }
            set
            {
                DocText lDocVehicleRepairText = DocTextCollection.FirstOrDefault(dt => dt.IDTextType == 10050);
                if (lDocVehicleRepairText != null)
                {
                    if (value == null)
                        value = String.Empty;

                    if (lDocVehicleRepairText.Text != value)
                    {
                        Boolean suppressReadOnly = lDocVehicleRepairText.SuppressReadOnly;
                        try
                        {
                            lDocVehicleRepairText.SuppressReadOnly = true;
                            lDocVehicleRepairText.Text = value;
                            OnPropertyChanged(nameof(DocVehicleRepair));
                        }
                        finally
                        {
                            lDocVehicleRepairText.SuppressReadOnly = suppressReadOnly;
                        }
                    }
                }
                else
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Same read and write pattern as DocVehicleState, using document text type 10060.
        /// </summary>
        public String DocVehicleDamage
        {
            get
            {
                String lDocVehicleDamage = String.Empty;
                DocText lDocVehicleDamageText = DocTextCollection.FirstOrDefault(dt => dt.IDTextType == 10060);
                if (lDocVehicleDamageText != null)
                    lDocVehicleDamage = lDocVehicleDamageText.Text;

                return lDocVehicleDamage;
            }
            set
            {
                DocText lDocVehicleDamageText = DocTextCollection.FirstOrDefault(dt => dt.IDTextType == 10060);
                if (lDocVehicleDamageText != null)
                {
                    if (value == null)
                        value = String.Empty;

                    if (lDocVehicleDamageText.Text != value)
                    {
                        Boolean suppressReadOnly = lDocVehicleDamageText.SuppressReadOnly;
                        try
                        {
                            lDocVehicleDamageText.SuppressReadOnly = true;
                            lDocVehicleDamageText.Text = value;
                            OnPropertyChanged(nameof(DocVehicleDamage));
                        }
                        finally
                        {
                            lDocVehicleDamageText.SuppressReadOnly = suppressReadOnly;
                        }
                    }
                }
                else
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Same pattern applied to the document number of type 10090; the setter throws when that
        /// number entry does not exist.
        /// </summary>
        public String InsuranceNumber
        {
            get
            {
                String lInsuranceNumber = String.Empty;
                DocNumber lInsuranceDocNumber = DocNumberCollection.FirstOrDefault(dn => dn.IDDocNumberType == 10090);
                if (lInsuranceDocNumber != null)
                    lInsuranceNumber = lInsuranceDocNumber.Number;

                return lInsuranceNumber;
            }
            set
            {
                DocNumber lInsuranceDocNumber = DocNumberCollection.FirstOrDefault(dn => dn.IDDocNumberType == 10090);
                if (lInsuranceDocNumber != null)
                {
                    if (value == null)
                        value = String.Empty;

                    if (lInsuranceDocNumber.Number != value)
                    {
                        Boolean suppressReadOnly = lInsuranceDocNumber.SuppressReadOnly;
                        try
                        {
                            lInsuranceDocNumber.SuppressReadOnly = true;
                            lInsuranceDocNumber.Number = value;
                            OnPropertyChanged(nameof(InsuranceNumber));
                        }
                        finally
                        {
                            lInsuranceDocNumber.SuppressReadOnly = suppressReadOnly;
                        }
                    }
                }
                else
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Requires document type 10003 and a vehicle role carrying a contact.
        /// </summary>
        public Boolean CanAddVehicleAcceptanceProtocol()
        {
            if (IDDocType != 10003)
                return false;

            return (DocContactRoleVehicle != null && DocContactRoleVehicle.IDContact != Int32.MinValue);
        }

        /// <summary>
        /// Warns only for type 10003 in country 185 with a vehicle contact when no preliminary
        /// repair price is set (Decimal.MinValue).
        /// </summary>
        public bool WarningAddPreliminaryPrice()
        {
            if (IDDocType != 10003)
                return false;
            return IDCountry == 185 && PreliminaryRepairPrice == Decimal.MinValue &&
                (DocContactRoleVehicle != null && DocContactRoleVehicle.IDContact != Int32.MinValue);
        }

        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();
            // The mileage rule is bound to KMStateProperty, so it runs when KMState changes or
            // when the rules for that property are checked.
            ValidationRules.AddRule(IsKMStateValid, new RuleArgs(KMStateProperty));
        }

        /// <summary>
        /// Fails when, outside SetKMState, a dirty and set KMState for a document with a vehicle of
        /// known KM is not above VehicleData.KMOriginal. Example: original 120000 rejects an
        /// entered 120000 and accepts 120001.
        /// </summary>
        private static RuleResult IsKMStateValid(Object target, RuleArgs e)
        {
            OrderOut oo = target as OrderOut;
            if (!oo._settingKMState && oo.FieldManager.IsFieldDirty(KMStateProperty) && oo.KMState != Int32.MinValue && oo.HasDocContactRoleVehicle && oo.VehicleData.KM != Int32.MinValue && oo.KMState <= oo.VehicleData.KMOriginal)
                return Resources.OrderOut_IsKMStateValid;
            return RuleResult.Success;
        }

        /// <summary>
        /// Every factory passes 20 as the VAT calculation type; the overloads differ only in
        /// whether contact IDs are given.
        /// </summary>
        public new static Task<OrderOut> NewAsync(Int32 idDocType, Int32 idOwnerBranch, Int32 idOwnerCompany, Int32 idTaxBizType)
        {
            return DataPortal.CreateAsync<OrderOut>(new CriteriaExt(idDocType, idOwnerBranch, idOwnerCompany, idTaxBizType, 20));
        }

        public static Task<OrderOut> NewAsync(Int32 idDocType, Int32 idOwnerBranch, Int32 idOwnerCompany, Int32 idTaxBizType, Int32 idDocContactCustomer, Int32 idDocContactSupplier, Int32 idDocContactVehicle)
        {
            return DataPortal.CreateAsync<OrderOut>(new CriteriaExt(idDocType, idOwnerBranch, idOwnerCompany, idTaxBizType, 20, idDocContactCustomer, idDocContactSupplier, idDocContactVehicle));
        }

        public new static OrderOut New(Int32 idDocType, Int32 idOwnerBranch, Int32 idOwnerCompany, Int32 idTaxBizType)
        {
            return New(new CriteriaExt(idDocType, idOwnerBranch, idOwnerCompany, idTaxBizType, 20));
        }

        public static OrderOut New(Int32 idDocType, Int32 idOwnerBranch, Int32 idOwnerCompany, Int32 idTaxBizType, Int32 idDocContactCustomer, Int32 idDocContactSupplier, Int32 idDocContactVehicle)
        {
            return New(new CriteriaExt(idDocType, idOwnerBranch, idOwnerCompany, idTaxBizType, 20, idDocContactCustomer, idDocContactSupplier, idDocContactVehicle));
        }

        /// <summary>
        /// On the server the object is built and Create runs in-process; anywhere else the call
        /// goes through the data portal.
        /// </summary>
        private static OrderOut New(CriteriaExt criteria)
        {
            switch (ApplicationContext.ExecutionLocation)
            {
                case ApplicationContext.ExecutionLocations.Server:
                    {
                        OrderOut oo = new OrderOut();
                        oo.Create(criteria);
                        return oo;
                    }
                default:
                    return DataPortal.Create<OrderOut>(criteria);
            }
        }

        public static new Task<OrderOut> GetAsync(Int32 idOrderOut)
        {
            return DataPortal.FetchAsync<OrderOut>(new FetchCriteria(idOrderOut));
        }

        public static new OrderOut Get(Int32 idOrderOut)
        {
            return Get(new FetchCriteria(idOrderOut));
        }

        /// <summary>
        /// On the server Fetch runs in-process on a new instance; anywhere else the call goes
        /// through the data portal.
        /// </summary>
        private static OrderOut Get(FetchCriteria criteria)
        {
            switch (ApplicationContext.ExecutionLocation)
            {
                case ApplicationContext.ExecutionLocations.Server:
                    {
                        OrderOut oo = new OrderOut();
                        oo.Fetch(criteria);
                        return oo;
                    }
                default:
                    return DataPortal.Fetch<OrderOut>(criteria);
            }
        }

        /// <summary>
        /// Adds the vehicle contact to the base criteria; Int32.MinValue, the default, means Create
        /// adds no vehicle role.
        /// </summary>
        [Serializable]
        private sealed class CriteriaExt : OrderOut.Criteria
        {
            private static IPropertyInfo<Int32> IDDocContactVehicleProperty = RegisterProperty<Int32>(p => ((CriteriaExt)p).IDDocContactVehicle);
            public Int32 IDDocContactVehicle
            {
                get { return ReadProperty(IDDocContactVehicleProperty); }
                private set { LoadProperty(IDDocContactVehicleProperty, value); }
            }

            public CriteriaExt(Int32 idDocType, Int32 idOwnerBranch, Int32 idOwnerCompany, Int32 idTaxBizType, Int32 idVATCalcType, Int32 idDocContactCustomer = Int32.MinValue, Int32 idDocContactSupplier = Int32.MinValue, Int32 idDocContactVehicle = Int32.MinValue)
                : base(idDocType, idOwnerBranch, idOwnerCompany, idTaxBizType, idVATCalcType, idDocContactCustomer, idDocContactSupplier)
            {
                IDDocContactVehicle = idDocContactVehicle;

            }

            private CriteriaExt(SerializationInfo info, StreamingContext context) : base(info, context)
            { }
        }

        /// <summary>
        /// Puts rows that are new and have no store descriptor first, then sorts by descending
        /// TreadDepth. Skip(wheelCount) in the swap methods therefore discards established rows
        /// with the shallowest tread.
        /// </summary>
        private class VehicleOrderOutFlowStoreExternalComparer : IComparer<OrderOutFlowStoreExternal>
        {
            public Int32 Compare(OrderOutFlowStoreExternal x, OrderOutFlowStoreExternal y)
            {
                Boolean xIsNotPlanned = x.IsNew && x.IDStoreDescriptor == Int32.MinValue;
                Boolean yIsNotPlanned = y.IsNew && y.IDStoreDescriptor == Int32.MinValue;
                Int32 notPlannedComparison = xIsNotPlanned.CompareTo(yIsNotPlanned);
                Int32 treadDepthComparison = x.TreadDepth.CompareTo(y.TreadDepth);
                if (notPlannedComparison == 0)
                    return -treadDepthComparison;
                else
                    return -notPlannedComparison;
            }

            public VehicleOrderOutFlowStoreExternalComparer()
            {
            }

            public static VehicleOrderOutFlowStoreExternalComparer Default { get; } = new VehicleOrderOutFlowStoreExternalComparer();
        }

        /// <summary>
        /// With no lines and no debt-payment lines, the business conditions are reloaded outright.
        /// Otherwise they are resolved against the existing lines. The B2B partner is then cleared
        /// and the VAT number check rerun for the new customer.
        /// </summary>
        public async Task SetDocContactRoleCustomerAsync(Int32 idContact, Int32 idContactType, String contactName)
        {
            DocContactRoleCustomer.SetContact(idContact, idContactType, contactName);
            await LoadCustomerAsync();
            if (FlowCollection.Count == 0 && (!HasFlowForDebtPaymentCollection || FlowForDebtPaymentCollection.Count == 0))
                await LoadDocBizCondAsync();
            else
                await ResolveChangedCustomerBizCondAsync();
            LoadProperty(IDCustomerB2BPartnerProperty, null);
            ValidateVATNumCheck(true);
            OnPropertyChanged(nameof(Customer));
        }

        /// <summary>
        /// Loads the collection and vehicle data before changing the contact. When the vehicle is
        /// unchanged, the kmUpdated argument is ignored and the current flag kept. The collection
        /// is replaced only when the contact changed: empty for a cleared contact, the vehicle's
        /// rows otherwise, and null when the feature is off. VehicleData is always replaced.
        /// </summary>
        public async Task SetDocContactRoleVehicleAsync(Int32 idContact, Int32 idContactType, String contactName, Boolean kmUpdated, Boolean kmRequired)
        {
            using (BusyBlock)
            {
                var docContactRoleVehicle = DocContactRoleVehicle ?? await DocContactRoleCollection.AddNewAsync(3200, true);
                Int32 currentIDContact = DocContactRoleVehicle?.IDContact ?? Int32.MinValue;
                Boolean hasIDContactVehicleChanged = idContact != currentIDContact;

                OrderOutFlowStoreExternalCollection orderOutFlowStoreExternalCollection = IsOrderOutFlowStoreExternalEnabled && hasIDContactVehicleChanged
                    ? (idContact == Int32.MinValue ? await OrderOutFlowStoreExternalCollection.NewAsync(IDDoc, DefaultIDStoreVehicleWheels) : await OrderOutFlowStoreExternalCollection.GetAsync(IDDoc, DefaultIDStoreVehicleWheels, idContact))
                    : null;

                VehicleData lVehicleData = idContact != Int32.MinValue ? await VehicleData.GetAsync(idContact, IDOwnerCompany) : VehicleData.Empty();

                docContactRoleVehicle.SuppressReadOnly = true;
                docContactRoleVehicle.SetContact(idContact, idContactType, contactName);

                kmUpdated = hasIDContactVehicleChanged ? kmUpdated : KMUpdated;
                lVehicleData.KMUpdated = kmUpdated;
                lVehicleData.KMRequired = kmRequired;
                lVehicleData.SkipSPZValidation = true;
                // Document read-only is lifted only around the flag write, so KMUpdated can be set
                // even on a read-only document.
                SuppressReadOnly = true;
                KMUpdated = kmUpdated;
                SuppressReadOnly = false;

                if (hasIDContactVehicleChanged)
                {
                    LoadProperty(OrderOutFlowStoreExternalCollectionProperty, orderOutFlowStoreExternalCollection);
                    OnPropertyChanged(nameof(OrderOutFlowStoreExternalCollection));
                }

                LoadProperty(VehicleDataProperty, lVehicleData);
                OnPropertyChanged(nameof(VehicleData));
            }
        }

        /// <summary>
        /// True when none of the given bits is set in the current work flag.
        /// </summary>
        public Boolean CanSetWorkFlag(DocFlag workFlag)
        {
            return (WorkFlag & workFlag) == DocFlag.dfUnknown;
        }

        public void SetWorkFlag(DocFlag workFlag)
        {
            WorkFlag = workFlag;
        }

        /// <summary>
        /// Stored inside Flag through WorkFlagSupport; setting it changes Flag, which
        /// OnPropertyChanged reports as a WorkFlag change too.
        /// </summary>
        public DocFlag WorkFlag
        {
            get { return WorkFlagSupport.GetWorkFlag(Flag); }
            set { Flag = WorkFlagSupport.SetWorkFlag(Flag, value); }
        }

        public Boolean IsWorkFlagVisible
        {
            get { return IsFlowWorkEnabled && !IsDocDeleted; }
        }

        /// <summary>
        /// Uses the earliest flow work start; with no entries or no collection it gives
        /// DateTime.MinValue, and WorkPlanTime gives TimeSpan.Zero.
        /// </summary>
        public DateTime WorkPlanDate
        {
            get { return FlowWorkCollection?.OrderBy(i => i.DateTimeFrom).FirstOrDefault()?.DateTimeFrom.Date ?? DateTime.MinValue; }
        }

        public TimeSpan WorkPlanTime
        {
            get { return FlowWorkCollection?.OrderBy(i => i.DateTimeFrom).FirstOrDefault()?.DateTimeFrom.TimeOfDay ?? TimeSpan.Zero; }
        }

        public FlowWork FirstFlowWork
        {
            get { return FlowWorkCollection?.OrderBy(i => i.DateTimeFrom).FirstOrDefault(); }
        }

        /// <summary>
        /// Private, so instances come only from the New and Get factories or the data portal.
        /// </summary>
        private OrderOut()
        { }

        private OrderOut(SerializationInfo info, StreamingContext context) : base(info, context)
        { }

        /// <summary>
        /// After the base lines load, texts are loaded for lines that need them, and minimum prices
        /// apply only to documents in state 0.
        /// </summary>
        protected override void FetchFlowCollection()
        {
            base.FetchFlowCollection();
            foreach (var orderOutFlow in FlowCollection)
            {
                if (OrderOutFlowExtensions.ShouldFetchFlowText(orderOutFlow))
                    orderOutFlow.EnsureFlowTextCollectionLoaded();
            }
            FetchMinPrice();
        }

        /// <summary>
        /// The base Create runs first so IDDoc, document type and contacts exist. The default wheel
        /// store is loaded before the collection factories receive it. Collections exist only for
        /// enabled features, and vehicle data is read only when a vehicle contact is present.
        /// Read-only is resolved last, once all fields hold values.
        /// </summary>
        protected override void Create(VELVITO.Library.Doc.Doc.Criteria criteriaBase)
        {
            CriteriaExt criteria = (CriteriaExt)criteriaBase;

            base.Create(criteriaBase);

            if (criteria.IDDocContactVehicle != Int32.MinValue)
                DocContactRoleCollection.AddNew(3200, criteria.IDDocContactVehicle);

            LoadDefaultIDStoreVehicleWheels();
            OrderOutFlowStoreExternalCollection orderOutFlowStoreExternalCollection =
                IsOrderOutFlowStoreExternalEnabled ? OrderOutFlowStoreExternalCollection.New(IDDoc, DefaultIDStoreVehicleWheels) : null;
            FlowWorkCollection flowWorkCollection =
                IsFlowWorkEnabled ? FlowWorkCollection.New(IDDoc) : null;
            FlowWorkSourceCollection flowWorkSourceCollection = IsFlowWorkSourceEnabled ? FlowWorkSourceCollection.New() : null;
            VehicleData vehicleData = HasDocContactRoleVehicle ? VehicleData.Get(DocContactRoleVehicle.IDContact, IDOwnerCompany) : VehicleData.Empty();
            if (HasDocContactRoleVehicle)
            {
                vehicleData.KMUpdated = KMUpdated;
                vehicleData.SkipSPZValidation = true;
            }

            LoadProperty(OrderOutFlowStoreExternalCollectionProperty, orderOutFlowStoreExternalCollection);
            LoadProperty(FlowWorkCollectionProperty, flowWorkCollection);
            LoadProperty(FlowWorkSourceCollectionProperty, flowWorkSourceCollection);
            LoadProperty(OrderOutStateProperty, OrderOutState.New());
            LoadProperty(VehicleDataProperty, vehicleData);

            ResolveDocContactRoleVehicleReadOnly();
            ResolveOrderOutFlowStoreExternalCollectionReadOnly();
            ResolveFlowWorkCollectionReadOnly();
            ResolveFlowWorkSourceCollectionReadOnly();
        }

        /// <summary>
        /// Mirrors Create, except that the store-external rows are fetched for the vehicle contact
        /// and the order state is read only when flow work is enabled. MarkOld at the end leaves
        /// the fetched object neither new nor dirty.
        /// </summary>
        protected override void Fetch(FetchCriteria fetchCriteria)
        {
            base.Fetch(fetchCriteria);

            LoadDefaultIDStoreVehicleWheels();
            Int32 idContact = DocContactRoleVehicle?.IDContact ?? Int32.MinValue;
            OrderOutFlowStoreExternalCollection orderOutFlowStoreExternalCollection = IsOrderOutFlowStoreExternalEnabled
                ? (idContact == Int32.MinValue ? OrderOutFlowStoreExternalCollection.New(IDDoc, DefaultIDStoreVehicleWheels) : OrderOutFlowStoreExternalCollection.Get(IDDoc, DefaultIDStoreVehicleWheels, idContact))
                : null;
            FlowWorkCollection flowWorkCollection = IsFlowWorkEnabled ? FlowWorkCollection.Get(IDDoc) : null;
            FlowWorkSourceCollection flowWorkSourceCollection = IsFlowWorkSourceEnabled ? FlowWorkSourceCollection.Get(IDDoc) : null;

            VehicleData lVehicleData = HasDocContactRoleVehicle ? VehicleData.Get(DocContactRoleVehicle.IDContact, IDOwnerCompany) : VehicleData.Empty();
            if (HasDocContactRoleVehicle)
            {
                lVehicleData.KMUpdated = KMUpdated;
                lVehicleData.SkipSPZValidation = true;
            }

            LoadProperty(OrderOutFlowStoreExternalCollectionProperty, orderOutFlowStoreExternalCollection);
            LoadProperty(FlowWorkCollectionProperty, flowWorkCollection);
            LoadProperty(FlowWorkSourceCollectionProperty, flowWorkSourceCollection);
            LoadProperty(OrderOutStateProperty, IsFlowWorkEnabled ? OrderOutState.Get(IDDoc) : OrderOutState.New());
            LoadProperty(VehicleDataProperty, lVehicleData);

            ResolveDocContactRoleVehicleReadOnly();
            ResolveOrderOutFlowStoreExternalCollectionReadOnly();
            ResolveFlowWorkCollectionReadOnly();
            ResolveFlowWorkSourceCollectionReadOnly();

            MarkOld();
        }

        /// <summary>
        /// Exits early when nothing is dirty. For type 10003 with a dirty flag, the stored
        /// procedure receives IDDoc and the new flag, with Int32.MinValue sent as 0, before
        /// anything else is written. The note summary is rebuilt before the base save. After
        /// base.Update, each loaded collection takes the document's IDDoc and saves, followed by
        /// VehicleData.
        /// </summary>
        protected override void Update()
        {
            if (!IsDirty)
                return;
            if (IDDocType == 10003 && FieldManager.IsFieldDirty(FlagProperty))
            {
                var p = ServiceProvider.GetService<IPersister>();
                var m = new DataMap(2)
                {
                    { "IDDoc", IDDoc },
                    { "FlagNewValue", Flag != Int32.MinValue ? Flag : 0 },
                };
                p.Execute("pOrderOut_BELSADEX_Before_I", m, -1, true);
            }

            UpdateDocNoteFlowStoreSummary();

            base.Update();

            if (FieldManager.FieldHasValue(OrderOutFlowStoreExternalCollectionProperty))
            {
                OrderOutFlowStoreExternalCollection.IDDoc = IDDoc;
                OrderOutFlowStoreExternalCollection.Update();
            }
            if (FieldManager.FieldHasValue(FlowWorkCollectionProperty))
            {
                FlowWorkCollection.IDDoc = IDDoc;
                FlowWorkCollection.Update();
            }
            if (FieldManager.FieldHasValue(FlowWorkSourceCollectionProperty))
            {
                FlowWorkSourceCollection.Update();
            }
            if (FieldManager.FieldHasValue(VehicleDataProperty))
            {
                VehicleData.Update();
            }

            MarkOld();
        }

        /// <summary>
        /// Child collections are emptied and saved before the base document is deleted.
        /// </summary>
        protected override void DeleteSelf()
        {
            if (FieldManager.FieldHasValue(OrderOutFlowStoreExternalCollectionProperty))
            {
                OrderOutFlowStoreExternalCollection.Clear();
                OrderOutFlowStoreExternalCollection.Update();
            }

            if (FieldManager.FieldHasValue(FlowWorkCollectionProperty))
            {
                FlowWorkCollection.Clear();
                FlowWorkCollection.Update();
            }

            if (FieldManager.FieldHasValue(FlowWorkSourceCollectionProperty))
            {
                FlowWorkSourceCollection.Clear();
                FlowWorkSourceCollection.Update();
            }
            base.DeleteSelf();
        }

        /// <summary>
        /// Runs behind the data portal. Work source auto-linking is on only when the feature and
        /// owner setting allow it and the dial has a selectable entry for the current user's
        /// contact. Each entry reuses an existing line for TryFind or adds one, sets its amount,
        /// and sets a note only when one is given. Inside one transaction the document is saved,
        /// links are added to the new lines, and the document is saved again if still savable.
        /// </summary>
        private void Execute(AddOrderOutFlowCriteria criteria)
        {
            OrderOutFlowCollection lOrderOutFlowCollection = FlowCollection;
            FlowWorkSourceCollection lFlowWorkSourceCollection = IsFlowWorkSourceEnabled ? FlowWorkSourceCollection : null;
            WorkSourceDial lWorkSourceDial = IsFlowWorkSourceEnabled && OwnerSetting.OwnerDoc_AddFlowWorkSourceOnAddFlow(Int32.MinValue) ? (WorkSourceDial)ToolSupport.GetDial("WorkSourceDialX") : null;
            Int32 idUser = ApplicationContext.User.Identity.IDUser;
            Int32 idWorkSource = lWorkSourceDial?.FirstOrDefault(i => i.IDContact == idUser && i.IsSelectable)?.ID ?? Int32.MinValue;
            Boolean lAddFlowWorkSource = idWorkSource != Int32.MinValue;
            List<OrderOutFlow> lAddedOrderOutFlowList = new List<OrderOutFlow>(criteria.Data.Length);

            IChangeLogger lChangeLogger = ServiceProvider.GetService<IChangeLogger>();

            foreach (AddOrderOutFlowData lAddOrderOutFlowDataItem in criteria.Data)
            {
                Int32 idItem = lAddOrderOutFlowDataItem.IDItem;
                Boolean lTryFind = lAddOrderOutFlowDataItem.ItemAction == OrderOutFlowItemAction.TryFind;
                OrderOutFlow orderOutFlow = lTryFind ? lOrderOutFlowCollection.FirstOrDefault(i => i.IDItem == idItem) : null;
                if (orderOutFlow == null)
                    orderOutFlow = lOrderOutFlowCollection.AddNew(idItem, lAddOrderOutFlowDataItem.IDStore);

                // Evaluated before the amount changes. A line qualifies when it is new or has no
                // work source yet, so reused lines that already have a mechanic are not linked
                // twice.
                Boolean isFlowWorkSourceRelevant = lAddFlowWorkSource && orderOutFlow.IsFlowWorkSourceRelevant && (orderOutFlow.IsNew || !lFlowWorkSourceCollection.Any(i => i.IDFlow == orderOutFlow.ID));
                orderOutFlow.Amount = GetOrderOutFlowAmount(orderOutFlow, lAddOrderOutFlowDataItem);
                orderOutFlow.EnsureFlowTextCollectionLoaded();
                if (!String.IsNullOrEmpty(lAddOrderOutFlowDataItem.FlowNote))
                    orderOutFlow.FlowNote = lAddOrderOutFlowDataItem.FlowNote;

                if (isFlowWorkSourceRelevant)
                    lAddedOrderOutFlowList.Add(orderOutFlow);
            }

            if (lChangeLogger != null)
                lChangeLogger.Track(this);
            if (IsSavable)
            {
                using (ITransactionScope ts = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
                {
                    Update();

                    if (lAddFlowWorkSource)
                        SetFlowWorkSource(lAddedOrderOutFlowList, idWorkSource);
                    if (IsSavable)
                        Update();
                    ts.Complete();
                }
            }
        }

        /// <summary>
        /// Int32-style empty value Decimal.MinValue counts as zero. Add: existing 2 plus 3 gives 5;
        /// Set: 3 gives 3. Any other action throws NotImplementedException.
        /// </summary>
        private Decimal GetOrderOutFlowAmount(OrderOutFlow orderOutFlow, AddOrderOutFlowData data)
        {
            Decimal oldValue = orderOutFlow.Amount == Decimal.MinValue ? Decimal.Zero : orderOutFlow.Amount;
            switch (data.AmountAction)
            {
                case OrderOutFlowAmountAction.Add: return oldValue + data.Amount;
                case OrderOutFlowAmountAction.Set: return data.Amount;
                default: throw new NotImplementedException(data.AmountAction.ToString());
            }
        }

        private void SetFlowWorkSource(List<OrderOutFlow> orderOutFlowList, Int32 idWorkSource)
        {
            foreach (OrderOutFlow orderOutFlow in orderOutFlowList)
                FlowWorkSourceCollection.AddNew(orderOutFlow.ID, idWorkSource);
        }

        /// <summary>
        /// Only AddOrderOutFlowCriteria is handled; any other criteria throws
        /// NotSupportedException.
        /// </summary>
        protected override void DataPortalExecute(object criteria)
        {
            switch (criteria)
            {
                case AddOrderOutFlowCriteria addOrderOutFlowCriteria:
                    Execute(addOrderOutFlowCriteria);
                    break;
                default: throw new NotSupportedException();
            }
        }

        [Serializable]
        private sealed class AddOrderOutFlowCriteria : CriteriaBase<AddOrderOutFlowCriteria>
        {
            private static IPropertyInfo<AddOrderOutFlowData[]> DataProperty = RegisterProperty<AddOrderOutFlowData[]>(p => p.Data);
            public AddOrderOutFlowData[] Data
            {
                get { return ReadProperty(DataProperty); }
                private set { LoadProperty(DataProperty, value); }
            }

            public AddOrderOutFlowCriteria(AddOrderOutFlowData[] data)
            {
                Data = data;
            }

            private AddOrderOutFlowCriteria(SerializationInfo info, StreamingContext context) : base(info, context)
            { }
        }

        /// <summary>
        /// A null array throws at once. The document stays busy during the portal call, and the
        /// result is the instance returned by the portal, not this one.
        /// </summary>
        public async Task<OrderOut> AddOrderOutFlowAsync(AddOrderOutFlowData[] data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            using (BusyBlock)
            {
                return await DataPortal.ExecuteAsync<OrderOut>(this, new AddOrderOutFlowCriteria(data));
            }
        }
    }
}
