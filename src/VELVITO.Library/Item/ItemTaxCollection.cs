/*
 * Reads the tax rates of an item in one tax category from pItemTax_S into a list of ItemTax
 * entries whose rate cannot be set. ArticleEdit takes the first rate in the list as its VAT rate.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;

namespace VELVITO.Library.Item
{
    /// <summary>
    /// Only VAT, with the value 1, is defined; ArticleEdit passes it as the tax category id.
    /// </summary>
    public enum TaxCategoryType { VAT = 1 }

    /// <summary>The tax rates of an item in a tax category.</summary>
    [Serializable]
    public sealed class ItemTaxCollection : BusinessListBase<ItemTaxCollection, ItemTax>
    {
        private ItemTaxCollection() { }
        private ItemTaxCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// With isNew true nothing is fetched and the list stays empty, as for an article that is
        /// not stored yet.
        /// </summary>
        public static ItemTaxCollection Get(int idItem, int taxCategory, bool isNew, bool isReadOnly)
        {
            var list = new ItemTaxCollection { IsReadOnly = isReadOnly };
            if (!isNew)
                list.Fetch("pItemTax_S", new DataMap { { "IDItem", idItem }, { "IDTaxCategory", taxCategory } }, ItemTax.Get, -1);
            return list;
        }
    }

    [Serializable]
    public sealed class ItemTax : BusinessBase<ItemTax>
    {
        private static readonly IPropertyInfo<decimal> TaxRateProperty = RegisterProperty<decimal>(p => p.TaxRate);
        public decimal TaxRate => ReadProperty(TaxRateProperty);

        private ItemTax() { }
        private ItemTax(SerializationInfo info, StreamingContext context) : base(info, context) { }

        internal static ItemTax Get(DataMap row)
        {
            var item = new ItemTax();
            item.FetchValues(row);
            item.MarkOld();
            return item;
        }
    }
}
