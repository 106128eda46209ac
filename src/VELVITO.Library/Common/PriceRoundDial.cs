using System;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Common
{
    /// <summary>
    /// The rounding step of prices in a currency (entry ID is the IDCurrency).
    /// </summary>
    [Serializable]
    public class PriceRoundEntry : DialEntryBase<PriceRoundEntry>
    {
        private static readonly IPropertyInfo<decimal> RoundValueProperty = RegisterProperty<decimal>(c => c.RoundValue);

        public decimal RoundValue => ReadProperty(RoundValueProperty);

        private PriceRoundEntry() { }
        private PriceRoundEntry(DataMap map) : base(map) { }
        private PriceRoundEntry(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The dial "PriceRoundValueX": rounds prices to the step of their currency.
    /// </summary>
    [Serializable]
    public class PriceRoundDial : DialBase<PriceRoundDial, PriceRoundEntry>
    {
        public static PriceRoundDial Get(string code)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new PriceRoundDial();
                result.Fetch(new Criteria(code));
                return result;
            }
            return DataPortal.Fetch<PriceRoundDial>(new Criteria(code));
        }

        /// <summary>
        /// The value rounded to a multiple of the step (half away from zero); a step not set leaves it as it is.
        /// </summary>
        public static decimal Round(decimal value, decimal step)
        {
            if (value == decimal.MinValue || step == decimal.MinValue || step == 0)
                return value;
            return Math.Round(value / step, MidpointRounding.AwayFromZero) * step;
        }

        /// <summary>
        /// The value rounded to the step of the currency (0.01 when the currency has none).
        /// </summary>
        public decimal Round(decimal value, int idCurrency)
        {
            decimal step = this.FirstOrDefault(e => e.ID == idCurrency)?.RoundValue ?? decimal.MinValue;
            return Round(value, step == decimal.MinValue ? 0.01m : step);
        }

        protected PriceRoundDial() { }
        protected PriceRoundDial(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    public static class BusinessCalc
    {
        /// <summary>
        /// The price with VAT (the rate as a fraction, 0.21), rounded in the currency.
        /// </summary>
        public static decimal AddVAT(PriceRoundDial priceRoundDial, decimal value, decimal vatRate, int idCurrency)
        {
            if (value == decimal.MinValue)
                return value;
            return priceRoundDial.Round(value * (1 + (vatRate == decimal.MinValue ? 0 : vatRate)), idCurrency);
        }

        /// <summary>
        /// The price without VAT, rounded in the currency.
        /// </summary>
        public static decimal RemoveVAT(PriceRoundDial priceRoundDial, decimal value, decimal vatRate, int idCurrency)
        {
            if (value == decimal.MinValue)
                return value;
            return priceRoundDial.Round(value / (1 + (vatRate == decimal.MinValue ? 0 : vatRate)), idCurrency);
        }
    }
}
