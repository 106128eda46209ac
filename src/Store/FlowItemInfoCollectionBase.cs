/*
 * Loads a tree-shaped collection of flow item rows through a stored procedure, then prices those
 * rows. A caller builds a nested Criteria, either from explicit item ids or from catalog, code,
 * supplier and item-type filters, and DataPortalFetch hands it to Fetch. Fetch copies the reward,
 * price-role, branch and stamp settings onto the collection and passes the filters to the base
 * Fetch. Unless the result is a single item, it then looks up net prices per distinct item and
 * writes them onto the matching rows. OnGetState and OnSetState carry the copied settings across
 * serialization, so they must stay in step with what Fetch sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.Serialization;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Data;
using AvalancheX.Tools;

using VELVITO.Library;
using VELVITO.Library.Core;
using VELVITO.Library.Item;
using VELVITO.Library.PriceList;

namespace VELVITO.Library.BELSADEX.Store
{
  [Serializable()]
  public abstract class FlowItemInfoCollectionBase<T, C>
    : TreeCollectionBase<T, C>
    where T : FlowItemInfoCollectionBase<T, C>
    where C : FlowItemInfoBase<C>
  {

    #region " fields "

    /// <summary>
    /// Set only by Fetch or OnSetState. When true, Fetch also copies the looked-up Reward onto each
    /// priced row.
    /// </summary>
    protected bool _rewardAllow;
    public bool RewardAllow
    {
      get
      {
        return _rewardAllow;
      }
    }

    /// <summary>
    /// decimal.MinValue marks the value as never set. The getter turns that mark into 10 instead of
    /// exposing it.
    /// </summary>
    protected decimal _rewardMultiple = decimal.MinValue;
    public decimal RewardMultiple
    {
      get
      {
        // An unset multiple reads as 10. A value loaded by Fetch or OnSetState, even 0, is
        // returned unchanged.
        if (_rewardMultiple == decimal.MinValue) return 10;
        return _rewardMultiple;
      }
    }

    /// <summary>
    /// int.MinValue means no role was loaded. Fetch compares this field with the Purchase role to
    /// decide whether to build a contact-role collection for the price search.
    /// </summary>
    protected int _idPriceListValueRole = int.MinValue;
    public int IDPriceListValueRole
    {
      get
      {
        return _idPriceListValueRole;
      }
    }

    public DateTime GetStamp { get; protected set; }

    public int IDBranch { get; protected set; }

    #endregion " fields "

    #region " - properties "

    /// <summary>
    /// Three-state answer: null for an empty collection, true for a single row, otherwise whether
    /// exactly one row is a root. For example, one root with four children gives true, and two
    /// roots give false.
    /// </summary>
    public bool? IsOnlyOneItem
    {
      get {
        if (this.Count == 0) return null;
        if (this.Count == 1) return true;
        // Roots are rows whose IDParent is int.MinValue. Select(p => p.ID) leaves the count
        // unchanged, so this simply counts root rows.
        return this.Where(p => p.IDParent.Equals(int.MinValue)).Select(p => p.ID).Count().Equals(1);
      }
    }

    /// <summary>
    /// Set at the end of Fetch. It is true when the criteria carried a supplier contact other than
    /// int.MinValue.
    /// </summary>
    public bool CollectionContainsSupplierData { get; protected set; }

    #endregion  " properties "

    #region " constructors "

    /// <summary>
    /// Protected so that instances are created only through subclasses or the data portal, which
    /// then calls DataPortalFetch.
    /// </summary>
    protected FlowItemInfoCollectionBase()
    {
      /* require use of factory method */
    }

    /// <summary>
    /// Needed so the base class can rebuild the list from serialized state. The extra fields are
    /// restored afterwards in OnSetState.
    /// </summary>
    protected FlowItemInfoCollectionBase(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      /* used on de-serialization */
    }

    #endregion " constructors "

    #region " - state management "

    /// <summary>
    /// The key strings here must match the names checked in OnSetState, which looks them up with
    /// nameof. Renaming a field without changing its key would silently stop that value from being
    /// restored.
    /// </summary>
    protected override void OnGetState(SerializationInfo info)
    {
      base.OnGetState(info);

      info.AddValue("_rewardAllow", _rewardAllow);
      info.AddValue("_rewardMultiple", _rewardMultiple);
      info.AddValue("_idPriceListValueRole", _idPriceListValueRole);
      info.AddValue("GetStamp", GetStamp);
      info.AddValue("IDBranch", IDBranch);
      info.AddValue("CollectionContainsSupplierData", CollectionContainsSupplierData);
    }

    protected override void OnSetState(SerializationInfo info)
    {
      base.OnSetState(info);

      // The name set lets each value be read only when its key is present. A state that lacks a
      // key leaves that field at its default, such as the MinValue markers.
      SerializationInfoExtensions.NameSet nameSet = info.GetNameSet();

      if (nameSet.Contains(nameof(_rewardAllow)))
        _rewardAllow = info.GetBoolean("_rewardAllow");
      if (nameSet.Contains(nameof(_rewardMultiple)))
        _rewardMultiple = info.GetValue<decimal>("_rewardMultiple");
      if (nameSet.Contains(nameof(_idPriceListValueRole)))
        _idPriceListValueRole = info.GetValue<int>("_idPriceListValueRole");
      if (nameSet.Contains(nameof(GetStamp)))
        GetStamp = info.GetValue<DateTime>("GetStamp");
      if (nameSet.Contains(nameof(IDBranch)))
        IDBranch = info.GetValue<int>("IDBranch");
      if (nameSet.Contains(nameof(CollectionContainsSupplierData)))
        CollectionContainsSupplierData = info.GetBoolean("CollectionContainsSupplierData");

    }

    #endregion " - state management "

    #region " criteria "

    /// <summary>
    /// Immutable parameter bag for Fetch. Each property is registered with the base so it
    /// serializes with the criteria, and private setters mean only the constructors assign values.
    /// </summary>
    [Serializable]
    protected class Criteria
        : CriteriaBase<Criteria>
    {

      //GENERAL
      //--------------------
      public DateTime GetStamp
      {
        get { return ReadProperty(GetStampProperty); }
        private set { LoadProperty(GetStampProperty, value); }
      }
      private static IPropertyInfo<DateTime> GetStampProperty = RegisterProperty<DateTime>(p => p.GetStamp);

      //ATTRIBUTE CATALOG LOOKUP
      //--------------------
      public int[] IDCatalogList
      {
        get { return ReadProperty(IDCatalogListProperty); }
        private set { LoadProperty(IDCatalogListProperty, value); }
      }
      private static IPropertyInfo<int[]> IDCatalogListProperty = RegisterProperty<int[]>(p => p.IDCatalogList);

      public string ItemCode
      {
        get { return ReadProperty(ItemCodeProperty); }
        private set { LoadProperty(ItemCodeProperty, value); }
      }
      private static IPropertyInfo<string> ItemCodeProperty = RegisterProperty<string>(p => p.ItemCode);
      //--------------------
      public int IDContactPartner
      {
        get { return ReadProperty(IDContactPartnerProperty); }
        private set { LoadProperty(IDContactPartnerProperty, value); }
      }
      private static IPropertyInfo<int> IDContactPartnerProperty = RegisterProperty<int>(p => p.IDContactPartner);
      //--------------------
      public int IDContactSupplier
      {
        get { return ReadProperty(IDContactSupplierProperty); }
        private set { LoadProperty(IDContactSupplierProperty, value); }
      }
      private static IPropertyInfo<int> IDContactSupplierProperty = RegisterProperty<int>(p => p.IDContactSupplier);

      public int IDContactMediator
      {
        get { return ReadProperty(IDContactMediatorProperty); }
        private set { LoadProperty(IDContactMediatorProperty, value); }
      }
      private static IPropertyInfo<int> IDContactMediatorProperty = RegisterProperty<int>(p => p.IDContactMediator);
      //--------------------
      public int IDBranch
      {
        get { return ReadProperty(IDBranchProperty); }
        private set { LoadProperty(IDBranchProperty, value); }
      }
      private static IPropertyInfo<int> IDBranchProperty = RegisterProperty<int>(p => p.IDBranch);

      public int IDPriceListValueRole
      {
        get { return ReadProperty(IDPriceListValueRoleProperty); }
        private set { LoadProperty(IDPriceListValueRoleProperty, value); }
      }
      private static IPropertyInfo<int> IDPriceListValueRoleProperty = RegisterProperty<int>(p => p.IDPriceListValueRole);
      //--------------------
      public string SupplierCode
      {
        get { return ReadProperty(SupplierCodeProperty); }
        private set { LoadProperty(SupplierCodeProperty, value); }
      }
      private static IPropertyInfo<string> SupplierCodeProperty = RegisterProperty<string>(p => p.SupplierCode);
      //--------------------

      public int IDUnitRole
      {
        get { return ReadProperty(IDUnitRoleProperty); }
        private set { LoadProperty(IDUnitRoleProperty, value); }
      }
      private static IPropertyInfo<int> IDUnitRoleProperty = RegisterProperty<int>(p => p.IDUnitRole);
      //--------------------
      public int[] IDItemTypeTable
      {
        get { return ReadProperty(IDItemTypeTableProperty); }
        private set { LoadProperty(IDItemTypeTableProperty, value); }
      }
      private static IPropertyInfo<int[]> IDItemTypeTableProperty = RegisterProperty<int[]>(p => p.IDItemTypeTable);
      //--------------------

      public int IDStore
      {
        get { return ReadProperty(IDStoreProperty); }
        private set { LoadProperty(IDStoreProperty, value); }
      }
      private static IPropertyInfo<int> IDStoreProperty = RegisterProperty<int>(p => p.IDStore);
      //--------------------

      public bool IsInStock
      {
        get { return ReadProperty(IsInStockProperty); }
        private set { LoadProperty(IsInStockProperty, value); }
      }
      private static IPropertyInfo<bool> IsInStockProperty = RegisterProperty<bool>(p => p.IsInStock);
      //--------------------
      public bool IsFreeAll
      {
        get { return ReadProperty(IsFreeAllProperty); }
        private set { LoadProperty(IsFreeAllProperty, value); }
      }
      private static IPropertyInfo<bool> IsFreeAllProperty = RegisterProperty<bool>(p => p.IsFreeAll);
      //--------------------
      public bool SupplierStore
      {
        get { return ReadProperty(SupplierStoreProperty); }
        private set { LoadProperty(SupplierStoreProperty, value); }
      }
      private static IPropertyInfo<bool> SupplierStoreProperty = RegisterProperty<bool>(p => p.SupplierStore);

      //FLOW ITEM TABLE LOOKUP
      //--------------------
      public int[] IDItemList
      {
        get { return ReadProperty(IDItemListProperty); }
        private set { LoadProperty(IDItemListProperty, value); }
      }
      private static IPropertyInfo<int[]> IDItemListProperty = RegisterProperty<int[]>(p => p.IDItemList);
      //--------------------
      public bool RewardAllow
      {
        get { return ReadProperty(RewardAllowProperty); }
        private set { LoadProperty(RewardAllowProperty, value); }
      }
      private static IPropertyInfo<bool> RewardAllowProperty = RegisterProperty<bool>(p => p.RewardAllow);
      //--------------------
      public decimal RewardMultiple
      {
        get { return ReadProperty(RewardMultipleProperty); }
        private set { LoadProperty(RewardMultipleProperty, value); }
      }
      private static IPropertyInfo<decimal> RewardMultipleProperty = RegisterProperty<decimal>(p => p.RewardMultiple);
      //--------------------
      public bool SadaAllow
      {
        get { return ReadProperty(SadaAllowProperty); }
        private set { LoadProperty(SadaAllowProperty, value); }
      }
      private static IPropertyInfo<bool> SadaAllowProperty = RegisterProperty<bool>(p => p.SadaAllow);
      //--------------------

      public int IDOrderingType
      {
        get { return ReadProperty(IDOrderingTypeProperty); }
        private set { LoadProperty(IDOrderingTypeProperty, value); }
      }
      private static IPropertyInfo<int> IDOrderingTypeProperty = RegisterProperty<int>(p => p.IDOrderingType);

      public int IDCurrency
      {
        get { return ReadProperty(IDCurrencyProperty); }
        private set { LoadProperty(IDCurrencyProperty, value); }
      }
      private static IPropertyInfo<int> IDCurrencyProperty = RegisterProperty<int>(p => p.IDCurrency);

      public int IDTaxRule
      {
        get { return ReadProperty(IDTaxRuleProperty); }
        private set { LoadProperty(IDTaxRuleProperty, value); }
      }
      private static IPropertyInfo<int> IDTaxRuleProperty = RegisterProperty<int>(p => p.IDTaxRule);

      public DateTime VATDate
      {
        get { return ReadProperty(VATDateProperty); }
        private set { LoadProperty(VATDateProperty, value); }
      }
      private static IPropertyInfo<DateTime> VATDateProperty = RegisterProperty<DateTime>(p => p.VATDate);

      #region " constructors "

      /// <summary>
      /// Criteria for a lookup by explicit item ids. The catalog, code, supplier, mediator and
      /// item-type properties are not assigned here, so Fetch takes its IDItemList branch whenever
      /// idItemList is not null.
      /// </summary>
      public Criteria(DateTime getStamp, int[] idItemList, int idUnitRole, int idContactPartner, int idBranch, int idPriceListValueRole, int idStore, bool isInStock, bool isFreeAll, bool supplierStore, bool rewardAllow, decimal rewardMultiple, bool sadaAllow, int idOrderingType, int idCurrency, int idTaxRule, DateTime vatDate)
        : base()
      {
        GetStamp = getStamp;
        IDItemList = idItemList;
        IDUnitRole = idUnitRole;
        IDContactPartner = idContactPartner;
        IDBranch= idBranch;
        IDPriceListValueRole = idPriceListValueRole;
        IDStore = idStore;
        IsInStock = isInStock;
        IsFreeAll = isFreeAll;
        SupplierStore = supplierStore;
        RewardAllow = rewardAllow;
        RewardMultiple = rewardMultiple;
        SadaAllow = sadaAllow;
        IDOrderingType = idOrderingType;
        IDCurrency = idCurrency;
        IDTaxRule = idTaxRule;
        VATDate = vatDate;
        
      }

      /// <summary>
      /// Criteria for a filtered lookup. IDItemList is left unassigned, which sends Fetch down its
      /// catalog, code and supplier branch. Only this constructor supplies the supplier and
      /// mediator used for the purchase-role price search.
      /// </summary>
      public Criteria(DateTime getStamp, int[] idCatalogList, string itemCode, int idContactPartner, int idContactSupplier, int idContactMediator, int idBranch, int idPriceListValueRole, int idUnitRole, int[] idItemTypeTable, int idStore, bool isInStock, bool isFreeAll, bool supplierStore, bool rewardAllow, decimal rewardMultiple, bool sadaAllow, int idOrderingType, int idCurrency, int idTaxRule, DateTime vatDate)
        : base()
      {
        GetStamp = getStamp;
        IDCatalogList = idCatalogList;
        ItemCode = itemCode;
        IDContactPartner = idContactPartner;
        IDContactSupplier = idContactSupplier;
        IDContactMediator = idContactMediator;
        IDBranch = idBranch;
        IDPriceListValueRole = idPriceListValueRole;
        IDUnitRole = idUnitRole;
        IDItemTypeTable = idItemTypeTable;
        IDStore = idStore;
        IsInStock = isInStock;
        IsFreeAll = isFreeAll;
        SupplierStore = supplierStore;
        RewardAllow = rewardAllow;
        RewardMultiple = rewardMultiple;
        SadaAllow = sadaAllow;
        IDOrderingType = idOrderingType;
        IDCurrency = idCurrency;
        IDTaxRule = idTaxRule;
        VATDate = vatDate;
      }

      /// <summary>
      /// Deserialization constructor. The base restores the registered property values.
      /// </summary>
      public Criteria(SerializationInfo info, StreamingContext context)  : base(info, context)
      {
      }
      #endregion " constructors "
    }

    #endregion " criteria "

    #region " data access "

    /// <summary>
    /// Order matters here. The settings are copied first, the rows are loaded next, and pricing
    /// runs last, because pricing reads _idPriceListValueRole and _rewardAllow from this
    /// collection, not from the criteria.
    /// </summary>
    protected virtual void Fetch(Criteria criteria)
    {
      // All loading and price writes happen inside the scope returned by CollectionChangedBatch,
      // which is disposed when the block exits, including on an exception.
      using (CollectionChangedBatch(false))
      {
        _rewardAllow = criteria.RewardAllow;
        _rewardMultiple = criteria.RewardMultiple;
        _idPriceListValueRole = criteria.IDPriceListValueRole;
        IDBranch = criteria.IDBranch;
        GetStamp = criteria.GetStamp;

        ServiceProvider.GetService<IPersister>();

        // The current language id is sent with the filters.
        int idLanguage = LanguageSupport.GetIDLanguage();

        DataMap dm = new DataMap();
        dm.Add("IDLanguage", idLanguage);
        dm.Add("IsInStock", criteria.IsInStock);
        dm.Add("IsFreeAll", criteria.IsFreeAll);
        dm.Add("SupplierStore", criteria.SupplierStore);
        dm.Add("SadaAllow", criteria.SadaAllow);
        dm.Add("IDUnitRole", criteria.IDUnitRole);
        // Uses the IDBranch property that was copied from the criteria just above.
        dm.Add("IDBranch", IDBranch);
        dm.Add("IDStore", criteria.IDStore);
        dm.Add("IDTaxRule", criteria.IDTaxRule);
        dm.Add("VATDate", criteria.VATDate);
        
        // Exactly one lookup mode is sent. Explicit item ids take precedence, and the catalog,
        // code and supplier filters are sent only when no id list is given.
        if (criteria.IDItemList != null)
        {
          dm.Add("IDItemTable", criteria.IDItemList);
        }
        else
        {
          dm.Add("IDCatalogTable", criteria.IDCatalogList);
          // The raw item code is passed through SearchStringConverter before it goes to the
          // procedure as Code.
          dm.Add("Code", DataConverterBase<SearchStringConverter, string, string>.Instance.ConvertTarget(criteria.ItemCode));
          dm.Add("IDSupplier", criteria.IDContactSupplier);
          // The item-type filter is added only when it holds at least one id, so a null or empty
          // array sends no such key.
          if (criteria.IDItemTypeTable != null && (criteria.IDItemTypeTable.Count() > 0))
          {
            dm.Add("IDItemTypeTable", criteria.IDItemTypeTable);
          }
        }

        // Fills the collection from the named procedure, building each row with the child factory
        // method the base returns.
        base.Fetch("pFlowItemInfo_BELSADEX_S", dm, base.GetGetChildMethod(), -1);
        
        CollectionContainsSupplierData = !(criteria.IDContactSupplier == int.MinValue);

        // IsOnlyOneItem is computed from the rows, so a change is announced after loading in case
        // the answer changed.
        OnPropertyChanged("IsOnlyOneItem");
        // Pricing runs when the result is empty or has more than one root. A single-item result
        // keeps the prices as loaded. An empty result yields no item ids, so the block below does
        // nothing.
        if ((IsOnlyOneItem ?? false) == false)
        {
          // Only root rows and rows linked with the Minus amount type are priced. Duplicate item
          // ids are collapsed so each item is searched once.
          List<int> distinctItems = this.Where(p => p.IDParent == int.MinValue || p.IDFlowAmountLinkType == (int)FlowAmountLinkType.Minus).Select(l => l.IDItem).Distinct().ToList();
          if (distinctItems.Count > 0)
          {
            // The price scope is taken from the first entry returned for the criteria's branch.
            PriceSearchScopeCollection priceSearchScopeCollection = PriceSearch.SearchScopeForContact(new List<int>() { criteria.IDBranch }).First().Value;
            PriceSearchContactRoleCollection priceSearchContactRoleCollection = null;
            // Supplier and mediator roles take part only in a purchase-price search. For any other
            // role, null is passed instead.
            if (_idPriceListValueRole.Equals((int)PriceListValueRole.Purchase))
              priceSearchContactRoleCollection = PriceSearch.SearchContactRoleCollection(criteria.IDContactSupplier, criteria.IDContactMediator);

            // Each search key pairs an item id with this collection's price role. Results come
            // back keyed by that pair, and Item1 is used below to find the rows.
            foreach (var priceSearchValueRole in PriceSearch.SearchActualNettoByRole(distinctItems.Select(l => new Tuple<int, int>(l, _idPriceListValueRole)).ToList(), priceSearchScopeCollection, priceSearchContactRoleCollection, 0, criteria.IDContactPartner, criteria.IDOrderingType, criteria.IDCurrency))
            {
              // Every row matching both the item id and the root-or-Minus filter receives the same
              // price data, so repeated rows for one item stay consistent.
              foreach (C item in this.Where(p => p.IDItem == priceSearchValueRole.Key.Item1 && (p.IDParent == int.MinValue || p.IDFlowAmountLinkType == (int)FlowAmountLinkType.Minus)))
              {
                decimal buyQuantity = 1;
                decimal priceQuantity = 1;
                // ConvertUnit gets the price's unit and the row's unit. It returns the price
                // quantity and may change buyQuantity through ref, and the ratio of the two
                // rescales the price.
                priceQuantity = ItemUnitCalc.ConvertUnit(item.IDItem, ref buyQuantity, priceSearchValueRole.Value.IDUnit, item.IDUnit, int.MinValue, int.MinValue);
                // For example, if after the call buyQuantity is 1 and priceQuantity is 6, a
                // searched value of 12 becomes a unit price of 2 in the row's unit.
                item.PriceUnitExclVAT = priceSearchValueRole.Value.Value * (buyQuantity / priceQuantity);
                item.IDCurrency = priceSearchValueRole.Value.IDCurrency;
                item.IDPriceList = priceSearchValueRole.Value.IDPriceList;
                item.IDPriceListType = priceSearchValueRole.Value.IDPriceListType;
                item.IDPriceListValueDetail = priceSearchValueRole.Value.IDPriceListValueDetail;
                // When rewards are not allowed, the row keeps whatever Reward it was loaded with.
                if (_rewardAllow)
                  item.Reward = priceSearchValueRole.Value.Reward;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// The data portal passes the criteria as object. Anything other than this class's Criteria
    /// fails the cast with an InvalidCastException before any loading starts.
    /// </summary>
    protected override void DataPortalFetch(object criteria)
    {
      Fetch((Criteria)criteria);
    }

    #endregion " data access "

  }

}
