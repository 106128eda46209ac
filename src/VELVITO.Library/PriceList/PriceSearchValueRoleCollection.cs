/*
 * Fetches role-based prices for a set of (item, price role) pairs over the contacts of a search
 * scope, keeping only those the criteria allow. Get either fills the collection in process when
 * already on the server, or goes through the data portal, which reaches the same Fetch via
 * DataPortalFetch. Fetch remembers the scope in a non-serialized field. GetTopWeightList later
 * reads that field to give each kept price the weight of the scope contact it came from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.PriceList
{
    /// <summary>
    /// The core price search by role over the price lists of the scope contacts.
    /// </summary>
    [Serializable]
    public class PriceSearchValueRoleCollection : PriceSearchValueCollection<PriceSearchValueRoleCollection, PriceSearchValueRole, PriceSearchValueRoleParamCollection, PriceSearchValueRoleParam>
    {
        /// <summary>
        /// Being NonSerialized, the scope is null in any copy that crossed the data portal, and
        /// there every weight in GetTopWeightList falls back to 0.
        /// </summary>
        [NonSerialized]
        PriceSearchScopeCollection _scope;

        protected PriceSearchValueRoleCollection() { }
        protected PriceSearchValueRoleCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        internal static PriceSearchValueRoleCollection Get(Criteria criteria)
        {
            // On the server the collection is built and filled directly, so no data portal round
            // trip is made.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new PriceSearchValueRoleCollection();
                result.Fetch(criteria);
                return result;
            }
            return DataPortal.Fetch<PriceSearchValueRoleCollection>(criteria);
        }

        /// <summary>
        /// Keeps the prices of the asked (item, role) pairs whose price list is general or of one of the given contact
        /// roles (not the denied one), and whose price list type is not denied.
        /// </summary>
        protected virtual void Fetch(Criteria criteria)
        {
            _scope = criteria.PriceSearchScopeCollection;
            var parameters = criteria.PriceSearchValueParamList;
            // With no asked pairs the procedure is not called and the collection stays empty.
            if (parameters == null || parameters.Count == 0)
                return;
            // The procedure is queried by item ids only, so it can return roles that were not
            // asked; this set of exact pairs filters them. Example: asking (5, 1) and (7, 2)
            // queries items 5 and 7, and a returned row (5, 2) is dropped.
            var asked = new HashSet<Tuple<int, int>>(parameters.Select(p => Tuple.Create(p.IDArticle, p.IDPriceListValueRole)));
            var rows = ServiceProvider.GetService<IPersister>().Fetch(null, "pPriceSearchValue_S", -1, new DataMap()
                .Add("IDItemTable", parameters.Select(p => p.IDArticle).Distinct().ToArray())
                .Add("IDContactTable", _scope.Select(p => p.IDContact).ToArray())
                .Add("ValidDate", criteria.ValidDate)
                .Add("IDPriceListItemType", criteria.IDPriceListItemType)
                .Add("IDPriceListZone", criteria.IDPriceListZone)
                .Add("IDCurrency", criteria.IDCurrency));
            using (CollectionChangedBatch(false))
            {
                foreach (var value in rows.Select(PriceSearchValueRole.Get))
                {
                    if (!asked.Contains(Tuple.Create(value.IDArticle, value.IDPriceListValueRole)))
                        continue;
                    // A contact role of int.MinValue marks a general price list, which always
                    // passes. A role-bound price is kept only if its role is not the denied one
                    // and the criteria list that role for the same contact; a null role collection
                    // drops every role-bound price.
                    if (value.IDPriceListContactRole != int.MinValue && (value.IDPriceListContactRole == criteria.PriceSearchContactRoleDenied || criteria.PriceSearchContactRoleCollection == null
                        || !criteria.PriceSearchContactRoleCollection.Any(r => r.IDPriceListContactRole == value.IDPriceListContactRole && r.IDContact == value.IDContactRole)))
                        continue;
                    // A null denied-type list denies no type.
                    if (criteria.PriceSearchTypeDenied != null && criteria.PriceSearchTypeDenied.Contains(value.IDPriceListType))
                        continue;
                    Add(value);
                }
            }
        }

        /// <summary>
        /// Groups the kept prices by (item, role) and pairs each with the ContactWeight of its
        /// scope contact, ascending. A price whose scope contact is not found, or any price when
        /// the scope is null, gets weight 0; OrderBy is stable, so equal weights keep fetch order.
        /// </summary>
        protected override Dictionary<Tuple<int, int>, List<Tuple<int, PriceSearchValueRole>>> GetTopWeightList()
        {
            return this.GroupBy(p => Tuple.Create(p.IDArticle, p.IDPriceListValueRole)).ToDictionary(g => g.Key, g => g
                .Select(p => Tuple.Create(_scope?.FirstOrDefault(s => s.IDContact == p.IDContactScope)?.ContactWeight ?? 0, p))
                .OrderBy(p => p.Item1).ToList());
        }

        protected override int GetIDContactScope(PriceSearchValueRole item)
        {
            return item.IDContactScope;
        }

        /// <summary>
        /// The criteria must be a Criteria instance, or the cast throws.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }
    }
}
