/*
 * Answers a price search by role by loading the matching price rows through
 * PriceSearchValueRoleVOISCollection, then reducing them to a dictionary keyed by a pair of ints.
 */
using System;
using System.Collections.Generic;
using VELVITO.Library.PriceList;

namespace VELVITO.Library.BELSADEX.PriceList
{
    public sealed class PriceSearchProvider : IPriceSearchProvider
    {
        public Dictionary<Tuple<int, int>, PriceSearchValueRole> SearchByRole(PriceSearchValueRoleParamCollection priceSearchValueParamCollection, DateTime validDate, int idPriceListItemType, int idPriceListZone, PriceSearchScopeCollection priceSearchScopeCollection, PriceSearchContactRoleCollection priceSearchContactRoleCollection, int priceSearchContactRoleDenied, List<int> priceSearchTypeDenied, Dictionary<int, decimal> priceScopeParams, int idContactPartner, int idOrderingType, int idCurrency)
        {
            // Every argument except priceScopeParams goes to Get, but in a different order: the
            // scope collection comes first, ahead of the value-param collection, and the
            // contact-role arguments follow the zone.
            var searchResult = VELVITO.Library.BELSADEX.PriceList.PriceSearchValueRoleVOISCollection.Get(priceSearchScopeCollection, priceSearchValueParamCollection, validDate, idPriceListItemType, idPriceListZone, priceSearchContactRoleCollection, priceSearchContactRoleDenied, priceSearchTypeDenied, idContactPartner, idOrderingType, idCurrency);
            // GetFinallList, inherited from the generic base type, reduces
            // the raw search rows to the final dictionary using priceScopeParams.
            return searchResult.GetFinallList(priceScopeParams);
        }
    }
}
