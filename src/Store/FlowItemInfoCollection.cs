/*
 * Loads item information for store flows, either for a list of item IDs or for a list of catalog
 * IDs with optional item code, contact, item type and store filters. Every public overload wraps
 * its arguments in a Criteria together with the current DateTimeSupport.CESTNow time, and turns a
 * null vatDate into DateTime.MinValue. The callback overloads use BeginFetch. The synchronous ones
 * fetch in-process when already on the server and through the DataPortal otherwise, and GetAsync
 * always uses the DataPortal. Each fetched row becomes a FlowItemInfo through the method returned
 * by GetGetChildMethod.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Threading.Tasks;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Transport.Client;


namespace VELVITO.Library.BELSADEX.Store
{
    [Serializable]
    public sealed partial class FlowItemInfoCollection : FlowItemInfoCollectionBase<FlowItemInfoCollection, FlowItemInfo>
    {
        #region Factory methods

        /// <summary>
        /// Item-list variant with a callback. Here isInStock, isFreeAll and supplierStore are
        /// required, while the catalog variant makes them optional.
        /// </summary>
        public static void Get(
            EventHandler<DataPortalResult<FlowItemInfoCollection>> callback,
            Int32[] idItemList,
			int idUnitRole
			, int idContactPartner
			, int idBranch
			, int idPriceListValueRole
			, bool isInStock
			, bool isFreeAll
            , bool supplierStore
			, Int32 idStore = int.MinValue
			, Boolean rewardAllow = false
			, Decimal rewardMultiple = decimal.MinValue
			, Boolean sadaAllow = false
			, Int32 idOrderingType = int.MinValue
			, Int32 idCurrency = int.MinValue
			, Int32 idTaxRule = int.MinValue
			, DateTime? vatDate = null
			)
        {
            // The Criteria arguments follow the constructor's order rather than this parameter
            // list: idStore moves ahead of isInStock.
            DataPortal.BeginFetch<FlowItemInfoCollection>
            (
                new Criteria(DateTimeSupport.CESTNow,
                    idItemList,
                    idUnitRole, idContactPartner, idBranch, idPriceListValueRole, idStore, isInStock, isFreeAll, supplierStore, rewardAllow, rewardMultiple, sadaAllow, idOrderingType, idCurrency, idTaxRule, vatDate == null ? DateTime.MinValue : vatDate.Value
                ),
                callback
            );
        }

        /// <summary>
        /// Catalog variant: only the callback, the array, idUnitRole, idBranch and
        /// idPriceListValueRole are required. The third value is idBranch here but idContactPartner
        /// in the item-list variant. For example, Get(cb, ids, 1, 2, 3) binds to this overload
        /// because the item-list one needs four more arguments, so 2 is read as the branch.
        /// </summary>
        public static void Get(
            EventHandler<DataPortalResult<FlowItemInfoCollection>> callback,
            Int32[] idCatalogList,
			int idUnitRole
			,int idBranch
			,int idPriceListValueRole
            , string itemCode = ""
			, int idContactPartner = int.MinValue
			, int idContactSupplier = int.MinValue
			, int idContactMediator = int.MinValue
			, int[] idItemTypeTable = null
			, int idStore = int.MinValue
			, bool isInStock = false
			, bool isFreeAll = false
			, bool supplierStore = false
			, Boolean rewardAllow = false
			, Decimal rewardMultiple = decimal.MinValue
			, Boolean sadaAllow = false
			, Int32 idOrderingType = int.MinValue
			, Int32 idCurrency = int.MinValue
			, Int32 idTaxRule = int.MinValue
			, DateTime? vatDate = null
			)
        {
            // Here idUnitRole is passed after idPriceListValueRole, and idItemTypeTable may stay
            // null.
            DataPortal.BeginFetch<FlowItemInfoCollection>
            (
                new Criteria(
                    DateTimeSupport.CESTNow,
                    idCatalogList,
                    itemCode, idContactPartner, idContactSupplier, idContactMediator, idBranch, idPriceListValueRole, idUnitRole, idItemTypeTable, idStore, isInStock, isFreeAll, supplierStore, rewardAllow, rewardMultiple, sadaAllow, idOrderingType, idCurrency, idTaxRule, vatDate == null ? DateTime.MinValue : vatDate.Value
                ),
                callback
            );
        }

        /// <summary>
        /// Synchronous item-list variant; it returns only after the fetch has finished.
        /// </summary>
        public static FlowItemInfoCollection Get(
            Int32[] idItemList,
			int idUnitRole
			,int idContactPartner
			,int idBranch
			,int idPriceListValueRole
			,bool isInStock
			,bool isFreeAll
            , bool supplierStore
			,Int32 idStore = int.MinValue
			,Boolean rewardAllow = false
			,Decimal rewardMultiple = decimal.MinValue
			,Boolean sadaAllow = false
			,Int32 idOrderingType = int.MinValue
			,Int32 idCurrency = int.MinValue
			,Int32 idTaxRule = int.MinValue
			, DateTime? vatDate = null            
            )
        {
            // The timestamp is taken when the factory runs, not when the data is read on the
            // server.
            return Get(new Criteria(DateTimeSupport.CESTNow, idItemList, idUnitRole, idContactPartner, idBranch, idPriceListValueRole, idStore, isInStock, isFreeAll, supplierStore, rewardAllow, rewardMultiple, sadaAllow, idOrderingType, idCurrency, idTaxRule, vatDate == null ? DateTime.MinValue : vatDate.Value));
        }

        public static FlowItemInfoCollection Get(
            Int32[] idCatalogList,
			int idUnitRole
			,int idBranch
			,int idPriceListValueRole
            ,string itemCode = ""
			, int idContactPartner = int.MinValue
			, int idContactSupplier = int.MinValue
			, int idContactMediator = int.MinValue
			, int[] idItemTypeTable = null
			, int idStore = int.MinValue
			, bool isInStock = false
			, bool isFreeAll = false
			,bool supplierStore = false
			,Boolean rewardAllow = false
			,Decimal rewardMultiple = decimal.MinValue
			,Boolean sadaAllow = false
			,Int32 idOrderingType = int.MinValue
			,Int32 idCurrency = int.MinValue
			,Int32 idTaxRule = int.MinValue
			,DateTime? vatDate = null
            )
        {
            return Get(new Criteria(DateTimeSupport.CESTNow, idCatalogList,
                itemCode, idContactPartner, idContactSupplier, idContactMediator, idBranch, idPriceListValueRole, idUnitRole, idItemTypeTable, idStore, isInStock, isFreeAll, supplierStore, rewardAllow, rewardMultiple, sadaAllow, idOrderingType, idCurrency, idTaxRule, vatDate == null ? DateTime.MinValue : vatDate.Value));
        }

        /// <summary>
        /// On the server the new list is filled directly with Fetch. Elsewhere, DataPortal.Fetch
        /// moves the same criteria to where data access runs.
        /// </summary>
        private static FlowItemInfoCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                FlowItemInfoCollection result = new FlowItemInfoCollection();
                result.Fetch(criteria);
                return result;
            }
            else
            {
                return DataPortal.Fetch<FlowItemInfoCollection>(criteria);
            }
        }

        /// <summary>
        /// Takes the same arguments as the synchronous item-list Get, but returns a task from the
        /// DataPortal in every execution location.
        /// </summary>
        public static Task<FlowItemInfoCollection> GetAsync(
            Int32[] idItemList,
			int idUnitRole
			, int idContactPartner
			, int idBranch
			, int idPriceListValueRole
			, bool isInStock
			, bool isFreeAll
            , bool supplierStore
			, int idStore = int.MinValue
			, Boolean rewardAllow = false
			, Decimal rewardMultiple = decimal.MinValue
			, Boolean sadaAllow = false
			, Int32 idOrderingType = int.MinValue
			, Int32 idCurrency = int.MinValue
			, Int32 idTaxRule = int.MinValue
			, DateTime? vatDate = null
			)
        {
            return GetAsync(new Criteria(DateTimeSupport.CESTNow, idItemList, idUnitRole, idContactPartner, idBranch, idPriceListValueRole, idStore, isInStock, isFreeAll, supplierStore, rewardAllow, rewardMultiple, sadaAllow, idOrderingType, idCurrency, idTaxRule, vatDate == null ? DateTime.MinValue : vatDate.Value));
        }

        /// <summary>
        /// Async catalog variant with the same defaults as the synchronous one. Filters left at
        /// their defaults pass int.MinValue, false, the default item code or null through to
        /// Criteria unchanged.
        /// </summary>
        public static Task<FlowItemInfoCollection> GetAsync(
            Int32[] idCatalogList,
			int idUnitRole
			, int idBranch
			, int idPriceListValueRole
            ,string itemCode = ""
			, int idContactPartner = int.MinValue
			, int idContactSupplier = int.MinValue
			, int idContactMediator = int.MinValue
			, int[] idItemTypeTable = null
			, int idStore = int.MinValue
			, bool isInStock = false
			, bool isFreeAll = false
			, bool supplierStore = false
			, Boolean rewardAllow = false
			, Decimal rewardMultiple = decimal.MinValue
			, Boolean sadaAllow = false
			, Int32 idOrderingType = int.MinValue
			, Int32 idCurrency = int.MinValue
			, Int32 idTaxRule = int.MinValue
			, DateTime? vatDate = null
            )
        {
            return GetAsync(new Criteria(DateTimeSupport.CESTNow, idCatalogList,
                itemCode, idContactPartner, idContactSupplier, idContactMediator, idBranch, idPriceListValueRole, idUnitRole, idItemTypeTable, idStore, isInStock, isFreeAll, supplierStore, rewardAllow, rewardMultiple, sadaAllow, idOrderingType, idCurrency, idTaxRule, vatDate == null ? DateTime.MinValue : vatDate.Value));
        }

        /// <summary>
        /// Unlike Get(Criteria), this has no server shortcut.
        /// </summary>
        private static Task<FlowItemInfoCollection> GetAsync(Criteria criteria)
        {
            return DataPortal.FetchAsync<FlowItemInfoCollection>(criteria);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Private by default, so the factories above are the only way to create a list.
        /// </summary>
        FlowItemInfoCollection()
        {
            /* require use of factory methods */
        }

        FlowItemInfoCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            /* requires ref to serialization constructor of base type, default operator does not provide that */
        }

        #endregion

        /// <summary>
        /// The base class calls this to get the factory for each row, so every element is built by
        /// FlowItemInfo.Get from its DataMap.
        /// </summary>
        protected override Func<DataMap, FlowItemInfo> GetGetChildMethod()
        {
            return FlowItemInfo.Get;
        }
    }
}
