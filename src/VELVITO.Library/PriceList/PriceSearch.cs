using System;
using System.Collections.Generic;
using System.Linq;
using AvalancheX.Data;
using AvalancheX.Services;

namespace VELVITO.Library.PriceList
{
    /// <summary>
    /// Price search: by role through the host's registered IPriceSearchProvider, or the core search when none is.
    /// </summary>
    public static class PriceSearch
    {
        public const int DefaultIDPriceListZone = 10;

        public static Dictionary<Tuple<int, int>, PriceSearchValueRole> SearchByRole(PriceSearchValueRoleParamCollection priceSearchValueParamCollection, DateTime validDate, int idPriceListItemType, PriceSearchScopeCollection priceSearchScopeCollection, PriceSearchContactRoleCollection priceSearchContactRoleCollection, int priceSearchContactRoleDenied, List<int> priceSearchTypeDenied, Dictionary<int, decimal> priceScopeParams, int idContactPartner, int idOrderingType, int idCurrency)
        {
            var provider = ServiceProvider.GetService<IPriceSearchProvider>();
            if (provider != null)
                return provider.SearchByRole(priceSearchValueParamCollection, validDate, idPriceListItemType, DefaultIDPriceListZone, priceSearchScopeCollection, priceSearchContactRoleCollection, priceSearchContactRoleDenied, priceSearchTypeDenied, priceScopeParams, idContactPartner, idOrderingType, idCurrency);
            return PriceSearchValueRoleCollection.Get(new PriceSearchValueRoleCollection.Criteria(priceSearchScopeCollection, priceSearchValueParamCollection, validDate, idPriceListItemType, DefaultIDPriceListZone, priceSearchContactRoleCollection, priceSearchContactRoleDenied, priceSearchTypeDenied, idContactPartner, idOrderingType, idCurrency))
                .GetFinallList(priceScopeParams);
        }

        /// <summary>
        /// The prices valid now of the (IDItem, IDPriceListValueRole) pairs, keyed by the pair.
        /// </summary>
        public static Dictionary<Tuple<int, int>, PriceSearchValueRole> SearchActualNettoByRole(List<Tuple<int, int>> itemRoles, PriceSearchScopeCollection priceSearchScopeCollection, PriceSearchContactRoleCollection priceSearchContactRoleCollection, int priceSearchContactRoleDenied, int idContactPartner, int idOrderingType, int idCurrency)
        {
            return SearchByRole(PriceSearchValueRoleParamCollection.Get(itemRoles), DateTime.Now, 10, priceSearchScopeCollection, priceSearchContactRoleCollection, priceSearchContactRoleDenied, null, null, idContactPartner, idOrderingType, idCurrency);
        }

        /// <summary>
        /// The scope of each contact that exists: itself and its owner.
        /// </summary>
        public static Dictionary<int, PriceSearchScopeCollection> SearchScopeForContact(List<int> idContactList)
        {
            var rows = ServiceProvider.GetService<IPersister>().Fetch(null, "pPriceSearchScope_S", -1, new DataMap().Add("IDContactTable", idContactList.ToArray()));
            var result = new Dictionary<int, PriceSearchScopeCollection>();
            foreach (var row in rows)
            {
                int idContact = Convert.ToInt32(row["IDContactFor"]);
                if (!result.TryGetValue(idContact, out var scope))
                    result.Add(idContact, scope = PriceSearchScopeCollection.New());
                scope.Add(PriceSearchScope.Get(row));
            }
            return result;
        }

        public static PriceSearchScopeCollection SearchScopeForContact(int idContact)
        {
            return SearchScopeForContact(new List<int>() { idContact }).First().Value;
        }

        /// <summary>
        /// The contact roles of a supplier (30) and a mediator (40), each when set.
        /// </summary>
        public static PriceSearchContactRoleCollection SearchContactRoleCollection(int idContactSupplier, int idContactMediator)
        {
            return PriceSearchContactRoleCollection.New(Tuple.Create(30, idContactSupplier), Tuple.Create(40, idContactMediator));
        }
    }
}
