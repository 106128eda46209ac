/*
 * Loads price values for a list of articles, either in-process on the server or through
 * DataPortal.Fetch elsewhere. Fetch first tries a stored procedure on the VOIS store and runs the
 * base fetch only when FetchFromVOIS reports that the VOIS path does not apply. The VOIS path maps
 * article ids to VOIS item ids and sends one query for branch, partner, currency, role and
 * ordering type. It then adds a value per returned row and, except for the ordering role, sends
 * any article still missing to the base fetch.
 */
using AvalancheX;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using VELVITO.Library.BELSADEX.Contact;
using VELVITO.Library.PriceList;

namespace VELVITO.Library.BELSADEX.PriceList
{
	[Serializable]
	public sealed class PriceSearchValueRoleVOISCollection : PriceSearchValueRoleCollection
	{
		protected override Dictionary<Tuple<int, int>, List<Tuple<int, PriceSearchValueRole>>> GetTopWeightList()
		{
			return base.GetTopWeightList();
		}

		public static PriceSearchValueRoleVOISCollection Get(PriceSearchScopeCollection priceSearchScopeCollection, PriceSearchValueRoleParamCollection priceSearchValueParamCollection, DateTime validDate, int idPriceListItemType, int idPriceListZone, PriceSearchContactRoleCollection priceSearchContactRoleCollection, int priceSearchContactRoleDenied, List<int> priceSearchTypeDenied, int idContactPartner, int idOrderingType, int idCurrency)
		{
			return Get(new Criteria(priceSearchScopeCollection, priceSearchValueParamCollection, validDate, idPriceListItemType, idPriceListZone, priceSearchContactRoleCollection, priceSearchContactRoleDenied, priceSearchTypeDenied, idContactPartner, idOrderingType, idCurrency));
		}

		private static PriceSearchValueRoleVOISCollection Get(Criteria criteria)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				var result = new PriceSearchValueRoleVOISCollection();
				result.Fetch(criteria);
				return result;
			}
			else
			{
				return DataPortal.Fetch<PriceSearchValueRoleVOISCollection>(criteria);
			}
		}

		private PriceSearchValueRoleVOISCollection()
		{
		}

		/// <summary>
		/// Hands deserialization data to the base so the runtime can rebuild a serialized instance.
		/// </summary>
		private PriceSearchValueRoleVOISCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		protected override void Fetch(PriceSearchValueCollection<PriceSearchValueRoleCollection, PriceSearchValueRole, PriceSearchValueRoleParamCollection, PriceSearchValueRoleParam>.Criteria baseCriteria)
		{
			// A true result means the request was handled, even when nothing was added. Because of
			// this, an empty parameter list never reaches base.Fetch.
			if (!FetchFromVOIS(baseCriteria))
			{
				base.Fetch(baseCriteria);
			}
		}

		private bool FetchFromVOIS(PriceSearchValueCollection<PriceSearchValueRoleCollection, PriceSearchValueRole, PriceSearchValueRoleParamCollection, PriceSearchValueRoleParam>.Criteria baseCriteria)
		{
			Criteria criteria = baseCriteria as Criteria;
			PriceSearchValueRoleParamCollection priceSearchValueParamCollection = criteria.PriceSearchValueParamList;
			if (priceSearchValueParamCollection == null || priceSearchValueParamCollection.Count == 0)
			{
				return true;
			}
			// Each flag is true only when every parameter carries that role, so a mix of roles
			// leaves all three false.
			bool hasValueRoleSale = priceSearchValueParamCollection.All((PriceSearchValueRoleParam p) =>
			{
				return p.IDPriceListValueRole == (int)PriceListValueRole.Sale;
			});
			bool hasValueRolePartner = priceSearchValueParamCollection.All((PriceSearchValueRoleParam p) =>
			{
				return p.IDPriceListValueRole == (int)PriceListValueRole.Partner;
			});
			bool hasValueRoleOrdering = priceSearchValueParamCollection.All((PriceSearchValueRoleParam p) =>
			{
				return p.IDPriceListValueRole == (int)PriceListValueRole.Ordering;
			});
			// VOIS is used only for item type 10 in the default zone, with a single uniform role
			// and no denied search types. Any other request returns false and goes to the base
			// fetch.
			if (criteria.IDPriceListItemType != 10 || criteria.IDPriceListZone != PriceSearch.DefaultIDPriceListZone || !(hasValueRoleSale || hasValueRolePartner || hasValueRoleOrdering) || (criteria.PriceSearchTypeDenied != null))
			{
				return false;
			}
			// int.MinValue marks an unset currency, which falls back to id 1.
			int idCurrency = (criteria.IDCurrency != int.MinValue ? criteria.IDCurrency : 1);
			// The branch is the scope contact with the lowest ContactWeight. First throws if the
			// scope is empty.
			int idBranch = criteria.PriceSearchScopeCollection.OrderBy(p => p.ContactWeight).First().IDContact;
			int idContactPartner = int.MinValue;
			if (!hasValueRolePartner)
			{
				// For roles other than partner, a partner id that is unset or equal to 4 stays
				// int.MinValue.
				if (criteria.IDContactPartner != int.MinValue && criteria.IDContactPartner != 4)
				{
					idContactPartner = criteria.IDContactPartner;
				}
			}
			else
			{
				// For the partner role, the partner is the contact with role 20. First throws if
				// no such contact exists.
				idContactPartner = criteria.PriceSearchContactRoleCollection.First(p => p.IDPriceListContactRole == 20).IDContact;
			}
			int[] idItemList = priceSearchValueParamCollection.Select(p => p.IDArticle).ToArray();
			var voisIDItemIDUnitCollection = PriceSearchIDItemIDUnitVOISCollection.Get(idItemList, idContactPartner);
			DataMap dataMap = new DataMap();
			// Keys are VOIS item ids parsed as integers. int.Parse throws on text that is not
			// numeric, and ToDictionary throws on duplicate keys.
			var searchParams = voisIDItemIDUnitCollection.ToDictionary(p => int.Parse(p.VOISIDItem), l => l);
			// When no article maps to a VOIS item, the query is skipped and every article goes to
			// the missing-article step.
			if (searchParams.Count() > 0)
			{
				var contactBranchInfoEntry = (ToolSupport.GetDial("ContactBranchInfoDialGPDX") as ContactBranchInfoDial).First(p => p.ID == idBranch);
				dataMap.Add("Items", searchParams.Select(p => p.Key).ToArray());
				if (!hasValueRolePartner)
				{
					if (!string.IsNullOrEmpty(voisIDItemIDUnitCollection.VOISIDContact))
					{
						dataMap.Add("IDContactPartner", int.Parse(voisIDItemIDUnitCollection.VOISIDContact));
					}
					else if (contactBranchInfoEntry.IDAnonymousVOIS != int.MinValue)
					{
						dataMap.Add("IDContactPartner", contactBranchInfoEntry.IDAnonymousVOIS);
					}
					else
					{
						throw new Exception("Missing VOIS.IDAnonymous setting!");
					}
				}
				else
				{
					// For the partner role there is no anonymous fallback. With no VOIS contact
					// the method returns false before adding anything, so base.Fetch handles all
					// articles.
					if (!string.IsNullOrEmpty(voisIDItemIDUnitCollection.VOISIDContact))
					{
						dataMap.Add("IDContactPartner", int.Parse(voisIDItemIDUnitCollection.VOISIDContact));
					}
					else
					{
						return false;
					}
				}
				string currencyCode = ToolSupport.GetDial("CurrencyX").GetEntry("ID", idCurrency).Code;
				if (hasValueRolePartner && (currencyCode == "EUR"))
				{
					currencyCode = "EURNAK";
				}
				dataMap.Add("CurrencyCode", currencyCode);
				// The Type value sent to VOIS follows the role: sale 1, partner 2, ordering 306.
				dataMap.Add("Type", (hasValueRoleSale ? 1 : (hasValueRolePartner ? 2 : 306)));
				dataMap.Add("StockCode", contactBranchInfoEntry.StockCode);
				if (criteria.IDOrderingType != int.MinValue)
				{
					dataMap.Add("IDOrderingType", criteria.IDOrderingType);
				}
				IPersister persister = ServiceProvider.GetService<IPersister>();
				// Calls pVECTPriceList_S on the VOIS store and reads four columns from each
				// returned row.
				var searchResult = persister.Fetch("VOIS", "pVECTPriceList_S", -1, new DataMapping[] { "IDItem", "PricePartner", "ListPrice", "IDFlow" }, dataMap);
				using (CollectionChangedBatch(false))
				{
					for (int i = 0; i < searchResult.Length; i++)
					{
						var dm = searchResult[i];
						int idItemVOIS = (int)dm["IDItem"];
						// Rows whose item id was not requested are ignored.
						var voisIDItemIDUnit = (searchParams.ContainsKey(idItemVOIS) ? searchParams[idItemVOIS] : null);
						if (voisIDItemIDUnit != null)
						{
							decimal valuePartner, valueList;
							int idFlow;
							// A row is added only when both prices are decimal and IDFlow is an
							// int. Any other row is dropped, and its article counts as not found
							// below.
							if (dm["PricePartner"] is decimal)
							{
								valuePartner = (decimal)dm["PricePartner"];
								if (dm["ListPrice"] is decimal)
								{
									valueList = (decimal)dm["ListPrice"];
									if (dm["IDFlow"] is int)
									{
										idFlow = (int)dm["IDFlow"];
										// The flow id is stored negated, so an IDFlow of 7 becomes
										// -7. The argument before the list price is 2 for the
										// partner role and 1 otherwise.
										Add(PriceSearchValueRole.Get(idCurrency, voisIDItemIDUnit.IDItem, voisIDItemIDUnit.IDUnit, valuePartner, (hasValueRoleSale ? (int)PriceListValueRole.Sale : ((hasValueRolePartner ? (int)PriceListValueRole.Partner : (int)PriceListValueRole.Ordering))), (hasValueRolePartner ? 2 : 1), valueList, -idFlow));
									}
								}
							}
						}
					}
				}
			}
			// For the ordering role, articles VOIS did not return stay missing and are not
			// retried.
			if (!hasValueRoleOrdering)
			{
				// An article counts as not found when no value already in this collection has its
				// IDArticle.
				var notFoundValueRoleParamCollection = priceSearchValueParamCollection.Where(p => this.FirstOrDefault(l => l.IDArticle == p.IDArticle) == null);
				if (notFoundValueRoleParamCollection.Count() > 0)
				{
					// The resolved idCurrency is passed instead of criteria.IDCurrency, so an
					// unset currency reaches the base fetch as 1.
					base.Fetch(new Criteria(criteria.PriceSearchScopeCollection, PriceSearchValueRoleParamCollection.Get(notFoundValueRoleParamCollection), criteria.ValidDate, criteria.IDPriceListItemType, criteria.IDPriceListZone, criteria.PriceSearchContactRoleCollection, criteria.PriceSearchContactRoleDenied, criteria.PriceSearchTypeDenied, criteria.IDContactPartner, criteria.IDOrderingType, idCurrency));
				}
			}
			// Returns true even if some articles are still without a value.
			return true;
		}
	}
}
