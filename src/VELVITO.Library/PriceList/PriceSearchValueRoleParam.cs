/*
 * Carries the (item, price role) pairs that the role price search is asked for, singly and as a
 * list. A single pair is built only by Get, which loads both values and marks the param old, since
 * it only serves as search input. The list can be built from ready params or from tuples that are
 * turned into params first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;

namespace VELVITO.Library.PriceList
{
    /// <summary>
    /// An item and the price role asked for it.
    /// </summary>
    [Serializable]
    public class PriceSearchValueRoleParam : BusinessBase<PriceSearchValueRoleParam>
    {
        static readonly IPropertyInfo<int> IDArticleProperty = RegisterProperty<int>(p => p.IDArticle);
        static readonly IPropertyInfo<int> IDPriceListValueRoleProperty = RegisterProperty<int>(p => p.IDPriceListValueRole);

        public int IDArticle { get { return ReadProperty(IDArticleProperty); } }
        public int IDPriceListValueRole { get { return ReadProperty(IDPriceListValueRoleProperty); } }

        internal static PriceSearchValueRoleParam Get(int idArticle, int idPriceListValueRole)
        {
            // Both values are loaded rather than set, and there are no setters, so a pair cannot
            // change after it is built.
            var result = new PriceSearchValueRoleParam();
            result.LoadProperty(IDArticleProperty, idArticle);
            result.LoadProperty(IDPriceListValueRoleProperty, idPriceListValueRole);
            result.MarkOld();
            return result;
        }

        PriceSearchValueRoleParam() { }
        PriceSearchValueRoleParam(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class PriceSearchValueRoleParamCollection : BusinessListBase<PriceSearchValueRoleParamCollection, PriceSearchValueRoleParam>
    {
        public static PriceSearchValueRoleParamCollection Get(IEnumerable<PriceSearchValueRoleParam> items)
        {
            var result = new PriceSearchValueRoleParamCollection();
            // The items are copied into a list first, so a lazy sequence is enumerated exactly
            // once.
            result.AddRange(items.ToList());
            return result;
        }

        /// <summary>
        /// Pairs of (IDItem, IDPriceListValueRole).
        /// </summary>
        public static PriceSearchValueRoleParamCollection Get(List<Tuple<int, int>> itemRoles)
        {
            // Item1 is the item id and Item2 the price role id. Duplicate pairs stay as separate
            // params; the role price fetch collapses them in its set of asked pairs.
            return Get(itemRoles.Select(p => PriceSearchValueRoleParam.Get(p.Item1, p.Item2)));
        }

        PriceSearchValueRoleParamCollection() { }
        PriceSearchValueRoleParamCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
