/*
 * Holds one row of sales totals: a year with its sales price and buy price, filled from a DataMap
 * and exposed read-only. It also offers a profit figure computed on demand.
 */
namespace VELVITO.Library.BELSADEX.Sale
{
    using System;
    using System.Runtime.Serialization;

    using AvalancheX;
    using AvalancheX.Business;
    using AvalancheX.Business.FieldManager;
    using AvalancheX.Data;

    [Serializable]
    public sealed class SaleStatisticsTotals : BusinessBase<SaleStatisticsTotals>
    {
        private static IPropertyInfo<int> YearProperty = RegisterProperty<int>(p => p.Year);
        private static IPropertyInfo<decimal> SalesPriceProperty = RegisterProperty<decimal>(p => p.SalesPrice);
        private static IPropertyInfo<decimal> BuyPriceProperty = RegisterProperty<decimal>(p => p.BuyPrice);

        public int Year
        {
            get { return ReadProperty(YearProperty); }
        }

        public decimal SalesPrice
        {
            get { return ReadProperty(SalesPriceProperty); }
        }

        public decimal BuyPrice
        {
            get { return ReadProperty(BuyPriceProperty); }
        }

        /// <summary>
        /// Profit is not stored and is recomputed on each read. For example, a SalesPrice of 150
        /// and a BuyPrice of 120 give 30, and a buy price above the sales price gives a negative
        /// value.
        /// </summary>
        public decimal Profit
        {
            get { return this.SalesPrice - this.BuyPrice; }
        }

        /// <summary>
        /// SaleStatisticsTotalsCollection's fetch receives this as its per-row factory, so each row
        /// of the procedure result becomes one instance.
        /// </summary>
        internal static SaleStatisticsTotals Get(DataMap map)
        {
            return new SaleStatisticsTotals(map);
        }

        private SaleStatisticsTotals(DataMap map)
        {
            Fetch(map);
        }

        private SaleStatisticsTotals()
        { }

        private SaleStatisticsTotals(SerializationInfo info, StreamingContext context) : base(info, context)
        { }

        private void Fetch(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }
    }
}
