/*
 * Loads the service items for the current user's owner, branch and language as a tree, then sets
 * each priced item's list price from a sale-role price search. The synchronous Get runs Fetch
 * in-process on the server and goes through the data portal elsewhere, which reaches Fetch via
 * DataPortalFetch. Fetch loads the rows first, then, inside a collection-change batch, picks the
 * items to price, searches netto prices in the owner contact's currency, and writes each price
 * into every row with that item id, converted to the row's unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;
using VELVITO.Library.Contact;
using VELVITO.Library.Core;
using VELVITO.Library.Item;
using VELVITO.Library.PriceList;

namespace VELVITO.Library.BELSADEX.Item
{
	/// <summary>
	/// Collection of ServiceItemLite objects.
	/// </summary>
	[Serializable]
	public sealed class ServiceItemLiteCollection : TreeCollectionBase<ServiceItemLiteCollection, ServiceItemLite>
	{

		#region Factory methods

		/// <summary>
		/// Gets collection via asynchronous data portal call.
		/// </summary>
		/// <param name="callback"></param>
		public static void Get(EventHandler<DataPortalResult<ServiceItemLiteCollection>> callback)
        {
            DataPortal.BeginFetch(callback);
        }

		/// <summary>
		/// Gets collection via synchronous data portal call.
		/// </summary>
		public static ServiceItemLiteCollection Get()
        {
            // On the server the fetch runs in-process; any other location goes through the data
            // portal, which ends in DataPortalFetch and so in the same Fetch.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new ServiceItemLiteCollection();
                result.Fetch();
                return result;
            }
            else
                return DataPortal.Fetch<ServiceItemLiteCollection>();
        }

        /// <summary>
        /// Gets collection via asynchronous data portal call.
        /// </summary>
        public static Task<ServiceItemLiteCollection> GetAsync()
        {
            // Unlike Get, this method always goes through the data portal, even when already
            // running on the server.
            return DataPortal.FetchAsync<ServiceItemLiteCollection>();
        }

		#endregion

		#region Constructors

		private ServiceItemLiteCollection() { }

		/// <summary>
		/// Serialization extended constructor
		/// </summary>
		/// <param name="info">SerializationInfo</param>
		/// <param name="context">StreamingContext</param>
		private ServiceItemLiteCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

		#region Factory methods implementation

		private void Fetch()
		{
			// Owner and branch come from the current user's identity, and the language id comes
			// from LanguageSupport.
			DataMap serviceItemLiteDataMap = new DataMap
			{
				{"IDOwner", ApplicationContext.User.Identity.IDOwner},
				{"IDBranch", ApplicationContext.User.Identity.IDBranch},
                {"IDLanguage", LanguageSupport.GetIDLanguage()},
			};
			// ServiceItemLite.Get builds one child per row. All pricing below works on the rows
			// loaded here.
			base.Fetch("pServiceItemLite_S", serviceItemLiteDataMap, map => ServiceItemLite.Get(map));


            using (this.CollectionChangedBatch(false))
            {
                // An item is priced when its row is not a MileageDescription and it is either a
                // root (IDParent equals Int32.MinValue) or a direct child of a MileageDescription.
                // Distinct keeps each IDItem once even if several rows share it. The query is
                // deferred, so it is evaluated again each time it is enumerated.
                var services = this
                .Where(p => p.IDObjectType != (int)ItemType.MileageDescription && (p.IDParent == Int32.MinValue || GetItem(p.IDParent).IDObjectType == (int)ItemType.MileageDescription))
                .Select(p => p.IDItem).Distinct();

                // When no item qualifies, no price search is made and no price is set.
                if (services.Count() > 0)
                {
                    int idPriceListValueRole = (int)PriceListValueRole.Sale;
                    // The currency used for the search comes from the owner's contact entry,
                    // looked up by ID in the ContactOwnerInfoDialX dial.
                    var contact = ToolSupport.GetDial<ContactOwnerInfoDial>("ContactOwnerInfoDialX").GetEntry(
                        "ID",
                        ApplicationContext.User.Identity.IDOwner);
                    PriceListValueTypeCollection priceListValueTypes =
                        ToolSupport.GetDial<PriceListValueTypeCollection>("PriceListValueTypesX");

                    // Only the first entry of the scope result for the user's branch is used.
                    PriceSearchScopeCollection priceSearchScopeCollection =
                        PriceSearch.SearchScopeForContact(new List<int>() { ApplicationContext.User.Identity.IDBranch }).First().Value;
                    PriceSearchContactRoleCollection priceSearchContactRoleCollection = null;

                    // Each request pairs an item id with the sale role. Each result's key carries
                    // that pair back, so Key.Item1 is the item id.
                    foreach (var priceSearchValueRole in
                        PriceSearch.SearchActualNettoByRole(
                            services.Select(l => Tuple.Create(l, idPriceListValueRole)).ToList(),
                            priceSearchScopeCollection,
                            priceSearchContactRoleCollection,
                            0,
                            int.MinValue,
                            int.MinValue,
                            contact.IDCurrency
                            ))
                    {
                        // Every row with the matching item id gets the price, so an item that
                        // appears under several parents is priced in each place.
                        foreach (var serviceItem in this.Where(p => p.IDItem == priceSearchValueRole.Key.Item1))
                        {
                            decimal fromDifferenceCount = decimal.One;
                            decimal toDifferenceCount = decimal.One;
                            // ConvertUnit takes fromDifferenceCount by ref and returns the target
                            // count. The ratio from/to then scales the price from the price's unit
                            // to the row's unit. For example, if from stays 1 and the call returns
                            // 10, a ListPrice of 50 becomes 50 × (1/10) = 5.
                            toDifferenceCount = ItemUnitCalc.ConvertUnit(serviceItem.IDItem, ref fromDifferenceCount, priceSearchValueRole.Value.IDUnit, serviceItem.IDUnit);
                            var priceListValueType =
                                    priceListValueTypes.FirstOrDefault(
                                        p => p.IDPriceListValueType == priceSearchValueRole.Value.IDPriceListValueType);
                            // The price is stored as VAT-inclusive only when its value type is
                            // found and its tax table contains VAT. If the type id is not found,
                            // the price goes to the exclusive field.
                            if (priceListValueType != null && priceListValueType.IDTaxTypeTable.Contains((int)Common.TaxType.VAT))
                            {
                                serviceItem.ListPriceInclVATInternal = (priceSearchValueRole.Value.ListPrice) * (fromDifferenceCount / toDifferenceCount);
                            }
                            else
                            {
                                serviceItem.ListPriceInternal = (priceSearchValueRole.Value.ListPrice) * (fromDifferenceCount / toDifferenceCount);
                            }
                        }
                    }
                }
            }
		}

		/// <summary>
		/// The criteria argument is ignored, because Fetch takes all its inputs from the current
		/// user and language.
		/// </summary>
		protected override void DataPortalFetch(object criteria)
		{
			Fetch();
		}

		/// <summary>
		/// Gives the tree base the same row factory that Fetch passes to base.Fetch.
		/// </summary>
		protected override Func<DataMap, ServiceItemLite> GetGetChildMethod()
        {
            return ServiceItemLite.Get;
        }

		#endregion
	}

}
