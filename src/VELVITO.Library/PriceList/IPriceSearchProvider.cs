/*
 * Declares the hook a host registers to supply its own price search by role, and the price list
 * value role codes.
 */
using System;
using System.Collections.Generic;

namespace VELVITO.Library.PriceList
{
    /// <summary>
    /// The host's price search by role; PriceSearch reaches the registered one through ServiceProvider.
    /// </summary>
    public interface IPriceSearchProvider
    {
        /// <summary>
        /// Unlike PriceSearch.SearchByRole, this takes the price list zone as an argument.
        /// PriceSearch always passes DefaultIDPriceListZone here.
        /// </summary>
        Dictionary<Tuple<int, int>, PriceSearchValueRole> SearchByRole(PriceSearchValueRoleParamCollection priceSearchValueParamCollection, DateTime validDate, int idPriceListItemType, int idPriceListZone, PriceSearchScopeCollection priceSearchScopeCollection, PriceSearchContactRoleCollection priceSearchContactRoleCollection, int priceSearchContactRoleDenied, List<int> priceSearchTypeDenied, Dictionary<int, decimal> priceScopeParams, int idContactPartner, int idOrderingType, int idCurrency);
    }

    public enum PriceListValueRole
    {
        Partner = 100,
        Sale = 200,
        Purchase = 300,
        Ordering = 400
    }
}
