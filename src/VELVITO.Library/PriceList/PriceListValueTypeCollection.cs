/*
 * Defines the entries of the price list value type dial and the dial collection that loads them.
 * Each entry holds its value type id and an array of tax type ids, which the fetch converts from a
 * stored string. Get runs the fetch in-process on the server and through the data portal
 * elsewhere.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.PriceList
{
    /// <summary>
    /// A price list value type with its tax types (10: the value includes VAT).
    /// </summary>
    [Serializable]
    public class PriceListValueTypeEntry : DialEntryBase<PriceListValueTypeEntry>
    {
        private static readonly IPropertyInfo<int> IDPriceListValueTypeProperty = RegisterProperty<int>(c => c.IDPriceListValueType);
        /// <summary>
        /// ListConverter turns the stored list string into the int array. The empty string and an
        /// empty array are registered as this property's default values.
        /// </summary>
        private static readonly IPropertyInfo<int[]> IDTaxTypeTableProperty = RegisterProperty<int[]>(c => c.IDTaxTypeTable, string.Empty, new int[0], new PropertyMetadata.Fetch() { Converter = DataConverterBase<ListConverter<int>, string, int[]>.Instance });

        public int IDPriceListValueType => ReadProperty(IDPriceListValueTypeProperty);
        public int[] IDTaxTypeTable => ReadProperty(IDTaxTypeTableProperty);

        private PriceListValueTypeEntry() { }
        private PriceListValueTypeEntry(DataMap map) : base(map) { }
        private PriceListValueTypeEntry(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The dial "PriceListValueTypesX".
    /// </summary>
    [Serializable]
    public class PriceListValueTypeCollection : DialBase<PriceListValueTypeCollection, PriceListValueTypeEntry>
    {
        public static PriceListValueTypeCollection Get(string code)
        {
            // On the server the fetch runs directly and skips the data portal. Anywhere else, the
            // data portal carries the same criteria.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new PriceListValueTypeCollection();
                result.Fetch(new Criteria(code));
                return result;
            }
            return DataPortal.Fetch<PriceListValueTypeCollection>(new Criteria(code));
        }

        protected PriceListValueTypeCollection() { }
        protected PriceListValueTypeCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
