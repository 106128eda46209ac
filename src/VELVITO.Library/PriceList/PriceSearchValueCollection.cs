/*
 * Base for price search results keyed by a pair of ints. A derived class supplies each key's
 * candidate prices with their weights, and the scope contact of any candidate. GetFinallList uses
 * both to choose one price per key. Criteria carries all the search inputs to the fetch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;

namespace VELVITO.Library.PriceList
{
    /// <summary>
    /// The found prices of a price search; GetFinallList keeps one price a key, the one of the lowest scope weight.
    /// </summary>
    [Serializable]
    public abstract class PriceSearchValueCollection<TColl, TItem, TParamColl, TParam> : BusinessListBase<TColl, TItem>
        where TColl : PriceSearchValueCollection<TColl, TItem, TParamColl, TParam>
    {
        [Serializable]
        public class Criteria : CriteriaBase<Criteria>
        {
            public TParamColl PriceSearchValueParamList { get; private set; }
            public DateTime ValidDate { get; private set; }
            public int IDPriceListItemType { get; private set; }
            public int IDPriceListZone { get; private set; }
            public PriceSearchScopeCollection PriceSearchScopeCollection { get; private set; }
            public PriceSearchContactRoleCollection PriceSearchContactRoleCollection { get; private set; }
            public int PriceSearchContactRoleDenied { get; private set; }
            /// <summary>
            /// May be null, as SearchActualNettoByRole passes it.
            /// </summary>
            public List<int> PriceSearchTypeDenied { get; private set; }
            public int IDContactPartner { get; private set; }
            public int IDOrderingType { get; private set; }
            public int IDCurrency { get; private set; }

            public Criteria(PriceSearchScopeCollection priceSearchScopeCollection, TParamColl priceSearchValueParamList, DateTime validDate, int idPriceListItemType, int idPriceListZone, PriceSearchContactRoleCollection priceSearchContactRoleCollection, int priceSearchContactRoleDenied, List<int> priceSearchTypeDenied, int idContactPartner, int idOrderingType, int idCurrency)
            {
                PriceSearchScopeCollection = priceSearchScopeCollection;
                PriceSearchValueParamList = priceSearchValueParamList;
                ValidDate = validDate;
                IDPriceListItemType = idPriceListItemType;
                IDPriceListZone = idPriceListZone;
                PriceSearchContactRoleCollection = priceSearchContactRoleCollection;
                PriceSearchContactRoleDenied = priceSearchContactRoleDenied;
                PriceSearchTypeDenied = priceSearchTypeDenied;
                IDContactPartner = idContactPartner;
                IDOrderingType = idOrderingType;
                IDCurrency = idCurrency;
            }

            protected Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }

        protected PriceSearchValueCollection() { }
        protected PriceSearchValueCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// The candidate prices of each key with their scope weight.
        /// </summary>
        protected abstract Dictionary<Tuple<int, int>, List<Tuple<int, TItem>>> GetTopWeightList();

        /// <summary>
        /// The scope contact of a candidate is its key into priceScopeParams in GetFinallList.
        /// </summary>
        protected abstract int GetIDContactScope(TItem item);

        /// <summary>
        /// One price a key: the lowest weight wins; priceScopeParams gives other weights by scope contact.
        /// </summary>
        public Dictionary<Tuple<int, int>, TItem> GetFinallList(Dictionary<int, decimal> priceScopeParams)
        {
            // Each key's candidates are ordered by their override weight when priceScopeParams has
            // their scope contact, and by their own weight otherwise; the first one wins. For
            // example, (1, scope 7) and (2, scope 9) with {9: 0.5} order as 0.5 then 1, so the
            // scope 9 price wins. OrderBy keeps list order on ties. An empty candidate list makes
            // First throw.
            return GetTopWeightList().ToDictionary(p => p.Key, p => p.Value
                .OrderBy(l => priceScopeParams != null && priceScopeParams.TryGetValue(GetIDContactScope(l.Item2), out decimal weight) ? weight : l.Item1)
                .First().Item2);
        }
    }
}
