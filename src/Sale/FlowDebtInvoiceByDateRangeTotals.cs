/*
 * Holds one read-only totals row for debt invoices grouped by date range: a range label, a
 * currency ID, a total price and a count. Instances come only from the internal Get factory, which
 * the totals collection passes as its per-row builder. The constructor copies a DataMap row into
 * the registered fields and then marks the object old.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Security;
using AvalancheX.Validation;
using VX = VELVITO.Library.BELSADEX.Sale;
using BRATEREX.Library.BELSADEX.Properties;

namespace VELVITO.Library.BELSADEX.Sale
{
    [Serializable]
    public sealed class FlowDebtInvoiceByDateRangeTotals : BusinessBase<FlowDebtInvoiceByDateRangeTotals>
    {
        #region PropertyInfo Fields

        /// <summary>
        /// Three of the four fields register a display name from Resources; IDCurrency has none.
        /// </summary>
        private static IPropertyInfo<String> DateRangeProperty = RegisterProperty<String>(p => p.DateRange, Resources.FlowDebtInvoiceByDateRangeTotals_DateRange);
        private static IPropertyInfo<Int32> IDCurrencyProperty = RegisterProperty<Int32>(p => p.IDCurrency);
        private static IPropertyInfo<Decimal> TotalPriceProperty = RegisterProperty<Decimal>(p => p.TotalPrice, Resources.FlowDebtInvoiceByDateRangeTotals_TotalPrice);
        private static IPropertyInfo<Int32> CountProperty = RegisterProperty<Int32>(p => p.Count, Resources.FlowDebtInvoiceByDateRangeTotals_Count);

        #endregion

        #region Propertie

        /// <summary>
        /// No setters exist, so the values can only come from fetching a DataMap.
        /// </summary>
        public String DateRange
        {
            get { return ReadProperty<String>(DateRangeProperty); }
        }

        public Int32 IDCurrency
        {
            get { return ReadProperty(IDCurrencyProperty); }
        }

        public Decimal TotalPrice
        {
            get { return ReadProperty(TotalPriceProperty); }
        }

        public Int32 Count
        {
            get { return ReadProperty(CountProperty); }
        }

        #endregion

        #region Factory methods

        /// <summary>
        /// Being internal, this factory can be called only by code in this assembly, such as the
        /// collection's fetch.
        /// </summary>
        internal static FlowDebtInvoiceByDateRangeTotals Get(DataMap map)
        {
            return new FlowDebtInvoiceByDateRangeTotals(map);
        }

        #endregion

        #region Constructors

        private FlowDebtInvoiceByDateRangeTotals(DataMap map)
        {
            Fetch(map);
        }

        private FlowDebtInvoiceByDateRangeTotals()
        {
            /* require use of factory methods */
        }

        private FlowDebtInvoiceByDateRangeTotals(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            /* requires ref to serialization constructor of base type, default operator does not provide that */
        }

        #endregion

        #region Data Access

        /// <summary>
        /// FetchValues fills the registered fields from the row's columns before MarkOld runs, so
        /// the state change happens only after every value is in place.
        /// </summary>
        private void Fetch(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }

        #endregion
    }
}
