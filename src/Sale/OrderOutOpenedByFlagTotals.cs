/*
 * Holds one row of counts for a single DocFlag value, split into five buckets (Plan, Week, Month,
 * Quarter, Older), plus a Total derived from them. Instances are built only through the internal
 * Get(DataMap), which the totals collection passes as its row factory. The private constructor
 * loads values from the map with FetchValues and then calls MarkOld. Each property is registered
 * with a display string from VECTON.Library.BELSADEX.Properties.Resources and exposes only a
 * getter.
 */
using System;
using System.Runtime.Serialization;
using VELVITO.Library;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;




namespace VELVITO.Library.BELSADEX.Sale
{
    #region OrderOutOpenedByFlagTotals

    [Serializable]
    public sealed partial class OrderOutOpenedByFlagTotals : AvalancheX.BusinessBase<OrderOutOpenedByFlagTotals>
    {
        private static IPropertyInfo<Int32> DocFlagProperty = RegisterProperty<Int32>(p => p.DocFlag, VECTON.Library.BELSADEX.Properties.Resources.OrderOutOpenedByFlagTotals_DocFlag);
        public Int32 DocFlag
        {
            get { return ReadProperty<Int32>(DocFlagProperty); }
        }

        private static IPropertyInfo<Int32> PlanProperty = RegisterProperty<Int32>(p => p.Plan, VECTON.Library.BELSADEX.Properties.Resources.OrderOutOpenedByFlagTotals_Plan);
        public Int32 Plan
        {
            get { return ReadProperty<Int32>(PlanProperty); }
        }

        private static IPropertyInfo<Int32> WeekProperty = RegisterProperty<Int32>(p => p.Week, VECTON.Library.BELSADEX.Properties.Resources.OrderOutOpenedByFlagTotals_Week);
        public Int32 Week
        {
            get { return ReadProperty<Int32>(WeekProperty); }
        }

        private static IPropertyInfo<Int32> MonthProperty = RegisterProperty<Int32>(p => p.Month, VECTON.Library.BELSADEX.Properties.Resources.OrderOutOpenedByFlagTotals_Month);
        public Int32 Month
        {
            get { return ReadProperty<Int32>(MonthProperty); }
        }

        private static IPropertyInfo<Int32> QuarterProperty = RegisterProperty<Int32>(p => p.Quarter, VECTON.Library.BELSADEX.Properties.Resources.OrderOutOpenedByFlagTotals_Quarter);
        public Int32 Quarter
        {
            get { return ReadProperty<Int32>(QuarterProperty); }
        }

        private static IPropertyInfo<Int32> OlderProperty = RegisterProperty<Int32>(p => p.Older, VECTON.Library.BELSADEX.Properties.Resources.OrderOutOpenedByFlagTotals_Older);
        public Int32 Older
        {
            get { return ReadProperty<Int32>(OlderProperty); }
        }

        private static IPropertyInfo<Int32> TotalProperty = RegisterProperty<Int32>(p => p.Total, VECTON.Library.BELSADEX.Properties.Resources.OrderOutOpenedByFlagTotals_Total);
        public Int32 Total
        {
            // Summed from the five bucket properties on every read rather than read through
            // TotalProperty. For example, Plan 2, Week 3, Month 0, Quarter 1 and Older 4 give 10.
            get { return Plan + Week + Month + Quarter + Older; }
        }
    }
    #endregion



    #region OrderOutOpenedByFlagTotals_PartialViewModel


    public sealed partial class OrderOutOpenedByFlagTotals
    {
        /// <summary>
        /// Row factory whose shape matches the delegate the collection's fetch takes. It returns a
        /// new instance loaded from the given map on every call.
        /// </summary>
        internal static OrderOutOpenedByFlagTotals Get(DataMap map)
        {
            return new OrderOutOpenedByFlagTotals(map);
        }

        private OrderOutOpenedByFlagTotals(DataMap map)
        {
            Fetch(map);
        }

        private OrderOutOpenedByFlagTotals() { }

        private OrderOutOpenedByFlagTotals(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        /// <summary>
        /// Loads from the map through FetchValues, then calls MarkOld. If FetchValues throws,
        /// MarkOld is skipped and the constructor fails.
        /// </summary>
        private void Fetch(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }
    }
    #endregion
}
