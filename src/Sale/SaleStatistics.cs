using System;
using AvalancheX.Data;
using BRATEREX.Library.BELSADEX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;

namespace VELVITO.Library.BELSADEX.Sale
{
    /// <summary>
    /// SaleStatistics (read only object).<br/>
    /// This is a generated <see cref="SaleStatistics"/> business object.
    /// </summary>
    /// <remarks>
    /// This class contains one or more private <see cref="FieldManager.IPropertyInfo"/> fields that store the values declared as Properties.
    /// </remarks>
    [Serializable]
    public sealed class SaleStatistics : AvalancheX.BusinessBase<SaleStatistics>
    {
        #region Properties

        /// <summary>
        /// Gets the Year.
        /// </summary>
        /// <value>The Year.</value>
        public int Year
        {
            get { return ReadProperty(YearProperty); }
        }

        /// <summary>
        /// Gets the Month.
        /// </summary>
        /// <value>The Month.</value>
        public int Month
        {
            get { return ReadProperty(MonthProperty); }
        }

        /// <summary>
        /// Gets the SalesPrice.
        /// </summary>
        /// <value>The SalesPrice.</value>
        public decimal SalesPrice
        {
            get { return ReadProperty(SalesPriceProperty); }
        }

        /// <summary>
        /// Gets the BuyPrice.
        /// </summary>
        /// <value>The BuyPrice.</value>
        public decimal BuyPrice
        {
            get { return ReadProperty(BuyPriceProperty); }
        }

        /// <summary>
        /// Gets the Profit.
        /// </summary>
        /// <value>The Profit.</value>
        public decimal Profit
        {
            // Profit is worked out on every read and is never stored or fetched. For example,
            // SalesPrice 1200.50 minus BuyPrice 950.25 gives 250.25. The result is negative when
            // the buy price is higher.
            get { return SalesPrice-BuyPrice; }
        }

        #endregion

        #region PropertyInfo declaration
        private static IPropertyInfo<int> YearProperty = RegisterProperty<int>(p => p.Year, BRATEREX.Library.BELSADEX.Properties.Resources.SaleStatistics_Year);
        private static IPropertyInfo<int> MonthProperty = RegisterProperty<int>(p => p.Month, BRATEREX.Library.BELSADEX.Properties.Resources.SaleStatistics_Month);
        private static IPropertyInfo<decimal> SalesPriceProperty = RegisterProperty<decimal>(p => p.SalesPrice, BRATEREX.Library.BELSADEX.Properties.Resources.SaleStatistics_SalesPrice);
        /// <summary>
        /// Unlike the other properties, BuyPrice is registered without a resource-based display
        /// name.
        /// </summary>
        private static IPropertyInfo<decimal> BuyPriceProperty = RegisterProperty<decimal>(p => p.BuyPrice);
        #endregion

        #region Constructors
        /// <summary>
        /// The instance is filled from a single result row. It is used as the item factory in
        /// SaleStatisticsCollection.Fetch.
        /// </summary>
        internal static SaleStatistics Get(DataMap map)
        { return new SaleStatistics(map); }
        private SaleStatistics(DataMap map)
        { Fetch(map); }

        private SaleStatistics()
        { }

        private SaleStatistics(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }

        private void Fetch(DataMap map)
        {
            this.FetchValues(map);

            // The item is marked as old because it holds fetched data. It is not a new object to
            // be saved.
            MarkOld();
        }
        #endregion
    }
}
