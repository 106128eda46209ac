/*
 * Loads the service-flow item rows for one item assortment, ordering type, currency, owner,
 * branch, customer, tax rule and VAT date into a tree collection, and in tyre-service mode prices
 * them. A caller goes through a static Get method, which builds a Criteria and either runs Fetch
 * in place on the server or sends it through the DataPortal, which comes back through
 * DataPortalFetch. Fetch reshapes the criteria parameters for the stored procedure and picks the
 * VOIS or the other procedure by Settings.BELSADEXMode. If Settings.TyreServiceMode is set, it
 * then overwrites prices and currency on the loaded rows from a price search.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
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
using VELVITO.Library.B2B;
using VELVITO.Library.Core;
using VELVITO.Library.Item;
using VELVITO.Library.Common;
using VELVITO.Library.PriceList;

namespace VELVITO.Library.BELSADEX.Sale
{
    [Serializable()]
    public sealed class FlowItemServiceInfoCollection : TreeCollectionBase<FlowItemServiceInfoCollection, FlowItemServiceInfo>
    {
        /// <summary>
        /// Serializable criteria carrying the eight filter values; every setter is private, so they
        /// are set only through the constructor, and Fetch turns them into stored-procedure
        /// parameters through GetParameters.
        /// </summary>
        [Serializable()]
        private class Criteria : CriteriaBase<FlowItemServiceInfoCollection.Criteria>
        {
            public int IDItemSortiment
            {
                get { return this.ReadProperty(IDItemSortimentProperty); }
                private set { this.LoadProperty(IDItemSortimentProperty, value); }
            }

            public int IDOrderingType
            {
                get { return this.ReadProperty(IDOrderingTypeProperty); }
                private set { this.LoadProperty(IDOrderingTypeProperty, value); }
            }

            public int IDCurrency
            {
                get { return this.ReadProperty(IDCurrencyProperty); }
                private set { this.LoadProperty(IDCurrencyProperty, value); }
            }

            public int IDOwner
            {
                get { return this.ReadProperty(IDOwnerProperty); }
                private set { this.LoadProperty(IDOwnerProperty, value); }
            }

            public int IDBranch
            {
                get { return this.ReadProperty(IDBranchProperty); }
                private set { this.LoadProperty(IDBranchProperty, value); }
            }

            public int IDContactCustomer
            {
                get { return this.ReadProperty(IDContactCustomerProperty); }
                private set { this.LoadProperty(IDContactCustomerProperty, value); }
            }

            public int IDTaxRule
            {
                get { return this.ReadProperty(IDTaxRuleProperty); }
                private set { this.LoadProperty(IDTaxRuleProperty, value); }
            }

            public DateTime VATDate
            {
                get { return this.ReadProperty(VATDateProperty); }
                private set { this.LoadProperty(VATDateProperty, value); }
            }

            #region Business Methods

            public Criteria(int idItemSortiment, int idOrderingType, int idCurrency, int idOwner, int idBranch, int idContactCustomer, int idTaxRule, DateTime vatDate)
            {
                IDItemSortiment = idItemSortiment;
                IDOrderingType = idOrderingType;
                IDCurrency = idCurrency;
                IDOwner = idOwner;
                IDBranch = idBranch;
                IDContactCustomer = idContactCustomer;
                IDTaxRule = idTaxRule;
                VATDate = vatDate;
            }

            #endregion

            #region Csla.Generator Boilerplate

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }

            /// <summary>
            /// Fetch looks parameter mappings up by the names IDCurrency, IDBranch,
            /// IDContactCustomer, IDTaxRule and VATDate, which match the property names registered
            /// here.
            /// </summary>
            private static IPropertyInfo<int> IDItemSortimentProperty = RegisterProperty<int>(p => p.IDItemSortiment);
            private static IPropertyInfo<int> IDOrderingTypeProperty = RegisterProperty<int>(p => p.IDOrderingType);
            private static IPropertyInfo<int> IDCurrencyProperty = RegisterProperty<int>(p => p.IDCurrency);
            private static IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner);
            private static IPropertyInfo<int> IDBranchProperty = RegisterProperty<int>(p => p.IDBranch);
            private static IPropertyInfo<int> IDContactCustomerProperty = RegisterProperty<int>(p => p.IDContactCustomer);
            private static IPropertyInfo<int> IDTaxRuleProperty = RegisterProperty<int>(p => p.IDTaxRule);
            private static IPropertyInfo<DateTime> VATDateProperty = RegisterProperty<DateTime>(p => p.VATDate);
            #endregion
        }

        /// <summary>
        /// Returns a collection with no rows and without any database call.
        /// </summary>
        public static FlowItemServiceInfoCollection Empty()
        {
            return new FlowItemServiceInfoCollection();
        }

        /// <summary>
        /// Callback-based fetch through the DataPortal; the result or error arrives in the callback
        /// rather than as a return value.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<FlowItemServiceInfoCollection>> callback, int idItemSortiment, int idOrderingType, int idCurrency, int idOwner, int idBranch, int idContactCustomer, int idTaxRule, DateTime vatDate)
        {
            DataPortal.BeginFetch<FlowItemServiceInfoCollection>(new FlowItemServiceInfoCollection.Criteria(idItemSortiment, idOrderingType, idCurrency, idOwner, idBranch, idContactCustomer, idTaxRule, vatDate), callback);
        }

        /// <summary>
        /// On the server the fetch runs in this process without a portal round trip; elsewhere the
        /// criteria go through DataPortal.Fetch, which reaches Fetch via DataPortalFetch.
        /// </summary>
        public static FlowItemServiceInfoCollection Get(int idItemSortiment, int idOrderingType, int idCurrency, int idOwner, int idBranch, int idContactCustomer, int idTaxRule, DateTime vatDate)
        {
            FlowItemServiceInfoCollection.Criteria criteria = new FlowItemServiceInfoCollection.Criteria(idItemSortiment, idOrderingType, idCurrency, idOwner, idBranch, idContactCustomer, idTaxRule, vatDate);
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                FlowItemServiceInfoCollection result = new FlowItemServiceInfoCollection();
                result.Fetch(criteria);
                return result;
            }
            else
            {
                return DataPortal.Fetch<FlowItemServiceInfoCollection>(criteria);
            }
        }

        /// <summary>
        /// Task-based variant; it goes through the DataPortal even when already running on the
        /// server.
        /// </summary>
        public static Task<FlowItemServiceInfoCollection> GetAsync(int idItemSortiment, int idOrderingType, int idCurrency, int idOwner, int idBranch, int idContactCustomer, int idTaxRule, DateTime vatDate)
        {
            return DataPortal.FetchAsync<FlowItemServiceInfoCollection>(new FlowItemServiceInfoCollection.Criteria(idItemSortiment, idOrderingType, idCurrency, idOwner, idBranch, idContactCustomer, idTaxRule, vatDate));
        }

        #region DataPortal

        private FlowItemServiceInfoCollection()
        { /* Require use of factory method */ }

        #region Csla.Generator Boilerplate

        private FlowItemServiceInfoCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

        /// <summary>
        /// Builds the parameter map from the criteria, reshapes it, runs the list procedure and
        /// then optionally reprices the rows. The three First lookups throw if the map lacks
        /// IDCurrency, IDBranch or IDContactCustomer, while IDTaxRule and VATDate may be absent.
        /// </summary>
        private void Fetch(Criteria criteria)
        {
            var map = criteria.GetParameters();

            //vymena nazvov parametrov pri DW volani
            var mapKeys = map.Keys.Cast<DataMapping>();
            var dataMapIDCurrency = mapKeys.First(i => i.Name == "IDCurrency");
            var dataMapIDBranch = mapKeys.First(i => i.Name == "IDBranch");
            // The branch is sent to the procedure as a code looked up from its ID, not as the ID
            // itself.
            var branchCode = ContactIdentSelect.Execute(criteria.IDBranch);
            var dataMapIDContactCustomer = mapKeys.First(i => i.Name == "IDContactCustomer");
            var idContactCustomerValue = criteria.IDContactCustomer;
            var dataMapIDTaxRule = mapKeys.FirstOrDefault(i => i.Name == "IDTaxRule");
            var dataMapVATDate = mapKeys.FirstOrDefault(i => i.Name == "VATDate");

            // In BELSADEX mode the customer ID is translated to its VOIS partner number; if no
            // number is found it becomes int.MinValue.
            if (Settings.BELSADEXMode && idContactCustomerValue != int.MinValue)
            {
                idContactCustomerValue = this.GetVOISIDContact(idContactCustomerValue);
            }

            // IDCurrency is removed in both modes and not re-added, so the list procedure gets no
            // currency, though the criteria value is still used by the price search below. The
            // contact is re-added under the name IDContact, so in BELSADEX mode it carries the
            // translated number.
            map.Remove(dataMapIDCurrency);
            map.Remove(dataMapIDBranch);
            map.Add("BranchCode", branchCode);
            map.Remove(dataMapIDContactCustomer);
            map.Add("IDContact", idContactCustomerValue);
            // The VOIS procedure takes no tax rule or VAT date, so both are dropped in BELSADEX
            // mode only.
            if (Settings.BELSADEXMode)
            {
                if (dataMapIDTaxRule != null) map.Remove(dataMapIDTaxRule);
                if (dataMapVATDate != null) map.Remove(dataMapVATDate);
            }

            // Both branches build each row with FlowItemServiceInfo.Get; the VOIS branch names its
            // connection and passes -1, while the other uses the shorter base overload.
            if (Settings.BELSADEXMode)
                base.Fetch("VOIS", "pVECTFlowItemServiceInfo_S", -1, map, FlowItemServiceInfo.Get);
            else
                base.Fetch("pFlowItemServiceInfo_S", map, FlowItemServiceInfo.Get);

            if (Settings.TyreServiceMode)
            {
                // Groups collection change notifications for the price rewrite below.
                using (CollectionChangedBatch(false))
                {
                    // itemList is a deferred query, so it is re-evaluated against the collection
                    // each time it is enumerated: once for the ID list and again for every price
                    // result.
                    var itemList = this.Where(IsPriceableItem);
                    var itemIDsList = itemList.Select(l => l.IDItem).Distinct().ToList();

                    // With no priceable rows the price search is skipped entirely.
                    if (itemIDsList.Count > 0)
                    {
                        var idPriceListValueRole = (int)PriceListValueRole.Sale;

                        PriceListValueTypeCollection priceListValueTypeCol = (PriceListValueTypeCollection)ToolSupport.GetDial("PriceListValueTypesX");

                        // Only the first scope found for the branch is used; First throws if the
                        // search returns none.
                        var priceSearchScopeCol = PriceSearch.SearchScopeForContact(new List<int>() { criteria.IDBranch }).First().Value;

                        PriceSearchContactRoleCollection priceSearchContactRoleCol = null;
                        if (idPriceListValueRole == (int)PriceListValueRole.Partner)
                        {
                            priceSearchContactRoleCol = PriceSearch.SearchContactRoleCollection(int.MinValue, int.MinValue);
                        }

                        // One request per distinct item, each paired with the sale role; the
                        // customer passed here is the ID from the criteria, not the VOIS number
                        // substituted into the map.
                        var priceSearchValueRoleCol = PriceSearch.SearchActualNettoByRole(itemIDsList.Select(l => Tuple.Create(l, idPriceListValueRole)).ToList(), priceSearchScopeCol, priceSearchContactRoleCol, 0, criteria.IDContactCustomer, criteria.IDOrderingType, criteria.IDCurrency);

                        foreach (var priceSearchValueRole in priceSearchValueRoleCol)
                        {
                            // Every priceable row of the same item gets the same price, whatever
                            // its place in the tree.
                            foreach (FlowItemServiceInfo item in itemList.Where(p => p.IDItem == priceSearchValueRole.Key.Item1))
                            {
                                decimal unitRatioItem = 1;
                                decimal unitRatio = 1;
                                // ConvertUnit returns one ratio and may also update unitRatioItem
                                // through ref; the price is scaled by unitRatioItem / unitRatio,
                                // so a value of 10 with unitRatioItem 1 and unitRatio 2 gives 5.
                                unitRatio = ItemUnitCalc.ConvertUnit(item.IDItem, ref unitRatioItem, priceSearchValueRole.Value.IDUnit, item.IDUnit);

                                var priceListValueType = priceListValueTypeCol.FirstOrDefault(p => p.IDPriceListValueType == priceSearchValueRole.Value.IDPriceListValueType);

                                // If the price's value type lists VAT among its tax types, the
                                // price goes to PriceUnitInclVAT, otherwise to PriceUnit; an
                                // unknown value type is treated as excluding VAT.
                                if (priceListValueType != null && priceListValueType.IDTaxTypeTable.Contains((int)TaxType.VAT))
                                    item.PriceUnitInclVAT = priceSearchValueRole.Value.Value * (unitRatioItem / unitRatio);
                                else
                                    item.PriceUnit = priceSearchValueRole.Value.Value * (unitRatioItem / unitRatio);

                                // The row's currency is replaced by the currency reported with the
                                // price found.
                                item.IDCurrency = priceSearchValueRole.Value.IDCurrency;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Translates a contact ID to its VOIS partner number. It queries partner IDs filtered on
        /// VOIS.IDCONTACT with the ID as invariant-culture text, keeps only the entry whose
        /// IDObject equals the ID, and parses its Value. NumberStyles.None accepts digits only, so
        /// "1234" gives 1234, while a missing entry, an empty value, a sign or surrounding spaces
        /// give int.MinValue.
        /// </summary>
        private int GetVOISIDContact(int idContact)
        {
            CultureInfo IC = CultureInfo.InvariantCulture;
            List<Tuple<string, string>> filterRules = new List<Tuple<string, string>>(1);
            filterRules.Add(Tuple.Create("VOIS.IDCONTACT", idContact.ToString(IC)));

            ObjectB2BPartnerIDCollection idCollection = ObjectB2BPartnerIDCollection.Get(filterRules, ObjectB2BPartnerIDSelectMode.ByVOIS, exactFilterRule: false, supportPaging: true);
            ObjectB2BPartnerID partnerID = idCollection.FirstOrDefault(i => i.IDObject == idContact);
            string idContactB2B = partnerID?.Value ?? string.Empty;
            int result;
            if (int.TryParse(idContactB2B, NumberStyles.None, IC, out result) == false) return int.MinValue;
            return result;
        }

        /// <summary>
        /// Casts to this class's Criteria, so any other criteria object throws
        /// InvalidCastException.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        /// <summary>
        /// Gives the base class the same row factory that Fetch passes to base.Fetch.
        /// </summary>
        protected override Func<DataMap, FlowItemServiceInfo> GetGetChildMethod()
        {
            return FlowItemServiceInfo.Get;
        }

        #region Private method
        /// <summary>
        /// Accepts rows that are not mileage descriptions and are either top-level (IDParent is
        /// int.MinValue) or direct children of a mileage description; a child of any other row is
        /// left unpriced.
        /// </summary>
        private bool IsPriceableItem(FlowItemServiceInfo p)
        {
            return p.ItemIDObjectType != (int)ItemType.MileageDescription &&
                (p.IDParent == int.MinValue || this.GetItem(p.IDParent).ItemIDObjectType == (int)ItemType.MileageDescription);
        }

        #endregion

        #endregion
    }
}
