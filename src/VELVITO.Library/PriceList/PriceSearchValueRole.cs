/*
 * Holds one price a search found: its article, unit, price list, value type, role and currency,
 * its value, list price and reward, and the scope contact and contact role it came through. All
 * values are read-only. Both factories load them from a DataMap and mark the object old; the
 * second one builds that map from its arguments. PriceSearch returns these keyed by an int pair.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;

namespace VELVITO.Library.PriceList
{
    /// <summary>
    /// A price found for an item in a role: its price list, value type, unit and currency.
    /// </summary>
    [Serializable]
    public class PriceSearchValueRole : BusinessBase<PriceSearchValueRole>
    {
        static readonly IPropertyInfo<int> IDArticleProperty = RegisterProperty<int>(p => p.IDArticle);
        static readonly IPropertyInfo<int> IDUnitProperty = RegisterProperty<int>(p => p.IDUnit);
        static readonly IPropertyInfo<int> IDPriceListValueTypeProperty = RegisterProperty<int>(p => p.IDPriceListValueType);
        static readonly IPropertyInfo<int> IDPriceListValueRoleProperty = RegisterProperty<int>(p => p.IDPriceListValueRole);
        static readonly IPropertyInfo<int> IDCurrencyProperty = RegisterProperty<int>(p => p.IDCurrency);
        static readonly IPropertyInfo<int> IDPriceListProperty = RegisterProperty<int>(p => p.IDPriceList);
        static readonly IPropertyInfo<int> IDPriceListTypeProperty = RegisterProperty<int>(p => p.IDPriceListType);
        static readonly IPropertyInfo<int> IDPriceListValueDetailProperty = RegisterProperty<int>(p => p.IDPriceListValueDetail);
        static readonly IPropertyInfo<decimal> ValueProperty = RegisterProperty<decimal>(p => p.Value);
        static readonly IPropertyInfo<decimal> ListPriceProperty = RegisterProperty<decimal>(p => p.ListPrice);
        static readonly IPropertyInfo<decimal> RewardProperty = RegisterProperty<decimal>(p => p.Reward);
        static readonly IPropertyInfo<int> IDContactScopeProperty = RegisterProperty<int>(p => p.IDContactScope);
        static readonly IPropertyInfo<int> IDPriceListContactRoleProperty = RegisterProperty<int>(p => p.IDPriceListContactRole);
        static readonly IPropertyInfo<int> IDContactRoleProperty = RegisterProperty<int>(p => p.IDContactRole);

        public int IDArticle { get { return ReadProperty(IDArticleProperty); } }
        public int IDUnit { get { return ReadProperty(IDUnitProperty); } }
        public int IDPriceListValueType { get { return ReadProperty(IDPriceListValueTypeProperty); } }
        public int IDPriceListValueRole { get { return ReadProperty(IDPriceListValueRoleProperty); } }
        public int IDCurrency { get { return ReadProperty(IDCurrencyProperty); } }
        public int IDPriceList { get { return ReadProperty(IDPriceListProperty); } }
        public int IDPriceListType { get { return ReadProperty(IDPriceListTypeProperty); } }
        public int IDPriceListValueDetail { get { return ReadProperty(IDPriceListValueDetailProperty); } }
        public decimal Value { get { return ReadProperty(ValueProperty); } }
        public decimal ListPrice { get { return ReadProperty(ListPriceProperty); } }
        public decimal Reward { get { return ReadProperty(RewardProperty); } }
        /// <summary>The scope contact whose price list gave the price.</summary>
        public int IDContactScope { get { return ReadProperty(IDContactScopeProperty); } }
        public int IDPriceListContactRole { get { return ReadProperty(IDPriceListContactRoleProperty); } }
        public int IDContactRole { get { return ReadProperty(IDContactRoleProperty); } }

        /// <summary>
        /// Both factories end here: it loads the map's values and marks the result old, so a found
        /// price is neither new nor dirty.
        /// </summary>
        internal static PriceSearchValueRole Get(DataMap map)
        {
            var result = new PriceSearchValueRole();
            result.FetchValues(map);
            result.MarkOld();
            return result;
        }

        /// <summary>
        /// A price found outside the price lists (VOIS).
        /// </summary>
        public static PriceSearchValueRole Get(int idCurrency, int idArticle, int idUnit, decimal value, int idPriceListValueRole, int idPriceListType, decimal listPrice, int idPriceListValueDetail)
        {
            // Only these eight values go into the map. The price list, value type, reward, scope
            // contact and contact roles are left out.
            return Get(new DataMap().Add("IDCurrency", idCurrency).Add("IDArticle", idArticle).Add("IDUnit", idUnit).Add("Value", value)
                .Add("IDPriceListValueRole", idPriceListValueRole).Add("IDPriceListType", idPriceListType).Add("ListPrice", listPrice)
                .Add("IDPriceListValueDetail", idPriceListValueDetail));
        }

        /// <summary>
        /// With private constructors, the two Get methods are the way outside code builds a found
        /// price.
        /// </summary>
        PriceSearchValueRole() { }
        PriceSearchValueRole(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
