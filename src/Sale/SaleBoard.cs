using System;
using System.Collections.Generic;
using System.Data.Common;
using BRATEREX.Library.BELSADEX;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using FieldManager = AvalancheX.Business.FieldManager;

namespace VELVITO.Library.BELSADEX.Sale
{
    /// <summary>
    /// This is a generated <see cref="SaleBoard" /> business object.
    /// This class is a root object.
    /// </summary>
    /// <remarks>
    /// This class contains one or more private <see cref="FieldManager.IPropertyInfo" /> fields that store the values declared as Properties.
    /// </remarks>
    [Serializable]
    public sealed class SaleBoard : AvalancheX.BusinessBase<SaleBoard>
    {
        #region Properties

        /// <summary>
        /// Gets or sets the IDWebShopOrderOutFlowOpenedTotals.
        /// </summary>
        /// <value>The IDWebShopOrderOutFlowOpenedTotals.</value>
        public int IDWebShopOrderOutFlowOpenedTotals
        {
            #region PropertyInfo declaration
            // This value has no change callback, unlike the web shop list below. Setting it does
            // not clear or reload any collection.
            get { return ReadProperty(IDWebShopOrderOutFlowOpenedTotalsProperty); }
            set { SetProperty(IDWebShopOrderOutFlowOpenedTotalsProperty, value); }
            #endregion
        }
        public int[] IDWebShopListOrderOutFlowOpened
        {
            #region PropertyInfo declaration
            get { return ReadProperty(IDWebShopListOrderOutFlowOpenedProperty); }
            // The change callback clears the cached open orders by web shop collection. Without
            // it, a new shop list would keep showing totals for the old one.
            set { SetProperty(IDWebShopListOrderOutFlowOpenedProperty, value, OnIDWebShopListOrderOutFlowOpenedChanged); }
            #endregion
        }
        /// <summary>
        /// Gets or sets the MechanicOrdersTotalsDateFrom.
        /// </summary>
        /// <value>The start of the mechanic orders totals date range.</value>
        public DateTime MechanicOrdersTotalsDateFrom
        {
            #region PropertyInfo declaration
            get { return ReadProperty(MechanicOrdersTotalsDateFromProperty); }
            // The setter is private so that the range only changes through
            // SetMechanicOrdersTotalsDateRange, which also clears the cached collection.
            private set { SetProperty(MechanicOrdersTotalsDateFromProperty, value); }
            #endregion
        }

        /// <summary>
        /// Gets or sets the MechanicOrdersTotalsDateTill.
        /// </summary>
        /// <value>The end of the mechanic orders totals date range.</value>
        public DateTime MechanicOrdersTotalsDateTill
        {
            #region PropertyInfo declaration
            get { return ReadProperty(MechanicOrdersTotalsDateTillProperty); }
            private set { SetProperty(MechanicOrdersTotalsDateTillProperty, value); }
            #endregion
        }

        /// <summary>
        /// Gets or sets the OrderOutOutputDateFrom.
        /// </summary>
        /// <value>The start of the order out output date range.</value>
        public DateTime OrderOutOutputDateFrom
        {
            #region PropertyInfo declaration
            get { return ReadProperty(OrderOutOutputDateFromProperty); }
            // The setter is private so that the range only changes through
            // SetOrderOutOutputDateRange, which also clears the cached collection.
            private set { SetProperty(OrderOutOutputDateFromProperty, value); }
            #endregion
        }

        /// <summary>
        /// Gets or sets the OrderOutOutputDateTill.
        /// </summary>
        /// <value>The end of the order out output date range.</value>
        public DateTime OrderOutOutputDateTill
        {
            #region PropertyInfo declaration
            get { return ReadProperty(OrderOutOutputDateTillProperty); }
            private set { SetProperty(OrderOutOutputDateTillProperty, value); }
            #endregion
        }

        /// <summary>
        /// Gets or sets the SaleStatisticsDateFrom.
        /// </summary>
        /// <value>The start of the sale statistics date range.</value>
        public DateTime SaleStatisticsDateFrom
        {
            #region PropertyInfo declaration
            get { return ReadProperty(SaleStatisticsDateFromProperty); }
            // The setter is private so that the range only changes through
            // SetSaleStatisticsDateRange, which also clears the cached collection.
            private set { SetProperty(SaleStatisticsDateFromProperty, value); }
            #endregion
        }

        /// <summary>
        /// Gets or sets the SaleStatisticsDateTill.
        /// </summary>
        /// <value>The end of the sale statistics date range.</value>
        public DateTime SaleStatisticsDateTill
        {
            #region PropertyInfo declaration
            get { return ReadProperty(SaleStatisticsDateTillProperty); }
            private set { SetProperty(SaleStatisticsDateTillProperty, value); }
            #endregion
        }

        /// <summary>
        /// Gets the FlowDebtInvoiceByDateRange Totals List.
        /// </summary>
        /// <value>The flow debt invoice by date range totals list.</value>
        public FlowDebtInvoiceByDateRangeTotalsCollection FlowDebtInvoiceByDateRangeTotalsCollection
        {
            get
            {
                // The collection is read lazily: the first read starts an asynchronous load and
                // returns whatever is stored now, which may still be null. Later reads return the
                // loaded list without fetching again.
                if (ShouldLoadPropertyAsync(FlowDebtInvoiceByDateRangeTotalsCollectionProperty))
                    LoadPropertyAsync(FlowDebtInvoiceByDateRangeTotalsCollectionProperty, FlowDebtInvoiceByDateRangeTotalsCollection.GetAsync);

                return ReadProperty(FlowDebtInvoiceByDateRangeTotalsCollectionProperty);
            }
        }

        /// <summary>
        /// Gets the Mechanic Order Totals List.
        /// </summary>
        /// <value>The mechanic order totals list.</value>
        public MechanicOrdersTotalsCollection MechanicOrdersTotalsCollection
        {
            get
            {
                // The date range is read when the load starts, not when this getter is first
                // declared. A range changed through SetMechanicOrdersTotalsDateRange is therefore
                // picked up on the next load.
                if (ShouldLoadPropertyAsync(MechanicOrdersTotalsCollectionProperty))
                    LoadPropertyAsync(MechanicOrdersTotalsCollectionProperty, () => MechanicOrdersTotalsCollection.GetAsync(MechanicOrdersTotalsDateFrom, MechanicOrdersTotalsDateTill));

                return ReadProperty(MechanicOrdersTotalsCollectionProperty);
            }
        }

        /// <summary>
        /// Gets the Order Out Flow Opened by Web Shop List.
        /// </summary>
        /// <value>The order out flow opened by web shop list.</value>
        public OrderOutFlowOpenedByWebShopCollection OrderOutFlowOpenedByWebShopCollection
        {
            get
            {
                // The web shop id list is passed as it stands when the load starts. Its setter
                // clears this collection, so each new list leads to a fresh load on the next read.
                if (ShouldLoadPropertyAsync(OrderOutFlowOpenedByWebShopCollectionProperty))
                    LoadPropertyAsync(OrderOutFlowOpenedByWebShopCollectionProperty, () => OrderOutFlowOpenedByWebShopCollection.GetAsync(IDWebShopListOrderOutFlowOpened));

                return ReadProperty(OrderOutFlowOpenedByWebShopCollectionProperty);
            }
        }

        /// <summary>
        /// Gets the Order Out By Flag Totals List.
        /// </summary>
        /// <value>The order out by flag totals list.</value>
        public OrderOutOpenedByFlagTotalsCollection OrderOutOpenedByFlagTotalsCollection
        {
            get
            {
                // No filter is passed here, so this collection loads once per board. It is only
                // reloaded if something clears the stored value.
                if (ShouldLoadPropertyAsync(OrderOutOpenedByFlagTotalsCollectionProperty))
                    LoadPropertyAsync(OrderOutOpenedByFlagTotalsCollectionProperty, OrderOutOpenedByFlagTotalsCollection.GetAsync);

                return ReadProperty(OrderOutOpenedByFlagTotalsCollectionProperty);
            }
        }

        /// <summary>
        /// Gets the Order Out By Date Range List.
        /// </summary>
        /// <value>The order out by date range list.</value>
        public OrderOutOutputCollection OrderOutOutputCollection
        {
            get
            {
                // This loader takes the order out output date range as it is when the load starts,
                // so the range must be set before the collection is cleared.
                if (ShouldLoadPropertyAsync(OrderOutOutputCollectionProperty))
                    LoadPropertyAsync(OrderOutOutputCollectionProperty, () => OrderOutOutputCollection.GetAsync(OrderOutOutputDateFrom, OrderOutOutputDateTill));

                return ReadProperty(OrderOutOutputCollectionProperty);
            }
        }

        /// <summary>
        /// Gets the Sale Statistics By Date Range List.
        /// </summary>
        /// <value>The sale statistics by object type list.</value>
        public SaleStatisticsByObjectTypeCollection SaleStatisticsByObjectTypeCollection
        {
            get
            {
                // This loader takes the sale statistics date range as it is when the load starts,
                // so the range must be set before the collection is cleared.
                if (ShouldLoadPropertyAsync(SaleStatisticsByObjectTypeCollectionProperty))
                    LoadPropertyAsync(SaleStatisticsByObjectTypeCollectionProperty, () => SaleStatisticsByObjectTypeCollection.GetAsync(SaleStatisticsDateFrom, SaleStatisticsDateTill));

                return ReadProperty(SaleStatisticsByObjectTypeCollectionProperty);
            }
        }
        #endregion

        #region Private Fields
        /// <summary>
        /// Every filter property is registered with the same TrackStatus(false, false, false)
        /// metadata.
        /// </summary>
        private static IPropertyInfo<int> IDWebShopOrderOutFlowOpenedTotalsProperty = RegisterProperty<int>(p => p.IDWebShopOrderOutFlowOpenedTotals, new FieldManager.IPropertyMetadata[] { new FieldManager.PropertyMetadata.TrackStatus(false, false, false) });
        private static IPropertyInfo<int[]> IDWebShopListOrderOutFlowOpenedProperty = RegisterProperty<int[]>(p => p.IDWebShopListOrderOutFlowOpened, new FieldManager.IPropertyMetadata[] { new FieldManager.PropertyMetadata.TrackStatus(false, false, false) });
        private static IPropertyInfo<DateTime> MechanicOrdersTotalsDateFromProperty = RegisterProperty<DateTime>(p => p.MechanicOrdersTotalsDateFrom, new FieldManager.IPropertyMetadata[] { new FieldManager.PropertyMetadata.TrackStatus(false, false, false) });
        private static IPropertyInfo<DateTime> MechanicOrdersTotalsDateTillProperty = RegisterProperty<DateTime>(p => p.MechanicOrdersTotalsDateTill, new FieldManager.IPropertyMetadata[] { new FieldManager.PropertyMetadata.TrackStatus(false, false, false) });
        private static IPropertyInfo<DateTime> OrderOutOutputDateFromProperty = RegisterProperty<DateTime>(p => p.OrderOutOutputDateFrom, new FieldManager.IPropertyMetadata[] { new FieldManager.PropertyMetadata.TrackStatus(false, false, false) });
        private static IPropertyInfo<DateTime> OrderOutOutputDateTillProperty = RegisterProperty<DateTime>(p => p.OrderOutOutputDateTill, new FieldManager.IPropertyMetadata[] { new FieldManager.PropertyMetadata.TrackStatus(false, false, false) });
        private static IPropertyInfo<DateTime> SaleStatisticsDateFromProperty = RegisterProperty<DateTime>(p => p.SaleStatisticsDateFrom, new FieldManager.IPropertyMetadata[] { new FieldManager.PropertyMetadata.TrackStatus(false, false, false) });
        private static IPropertyInfo<DateTime> SaleStatisticsDateTillProperty = RegisterProperty<DateTime>(p => p.SaleStatisticsDateTill, new FieldManager.IPropertyMetadata[] { new FieldManager.PropertyMetadata.TrackStatus(false, false, false) });
        #endregion

        #region PropertyInfo declaration

        /// <summary>
        /// The collection properties carry no metadata. They are filled only by the lazy loaders in
        /// the getters or cleared by the Set methods.
        /// </summary>
        private static IPropertyInfo<FlowDebtInvoiceByDateRangeTotalsCollection> FlowDebtInvoiceByDateRangeTotalsCollectionProperty = RegisterProperty<FlowDebtInvoiceByDateRangeTotalsCollection>(p => p.FlowDebtInvoiceByDateRangeTotalsCollection);
        private static IPropertyInfo<MechanicOrdersTotalsCollection> MechanicOrdersTotalsCollectionProperty = RegisterProperty<MechanicOrdersTotalsCollection>(p => p.MechanicOrdersTotalsCollection);
        private static IPropertyInfo<OrderOutFlowOpenedByWebShopCollection> OrderOutFlowOpenedByWebShopCollectionProperty = RegisterProperty<OrderOutFlowOpenedByWebShopCollection>(p => p.OrderOutFlowOpenedByWebShopCollection);
        private static IPropertyInfo<OrderOutOpenedByFlagTotalsCollection> OrderOutOpenedByFlagTotalsCollectionProperty = RegisterProperty<OrderOutOpenedByFlagTotalsCollection>(p => p.OrderOutOpenedByFlagTotalsCollection);
        private static IPropertyInfo<OrderOutOutputCollection> OrderOutOutputCollectionProperty = RegisterProperty<OrderOutOutputCollection>(p => p.OrderOutOutputCollection);
        private static IPropertyInfo<SaleStatisticsByObjectTypeCollection> SaleStatisticsByObjectTypeCollectionProperty = RegisterProperty<SaleStatisticsByObjectTypeCollection>(p => p.SaleStatisticsByObjectTypeCollection);
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="SaleBoard"/> class
        /// </summary>
        private SaleBoard()
        {
            // The board is created already marked as old, so it is never treated as a new object
            // waiting to be inserted.
            MarkOld();
        }

        private SaleBoard(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
        #endregion

        /// <summary>
        /// The order matters here: store both dates, clear the cached list, then raise the change.
        /// The next read then starts a load with the new range. No check is made that dateFrom is
        /// before dateTill.
        /// </summary>
        public void SetMechanicOrdersTotalsDateRange(DateTime dateFrom, DateTime dateTill)
        {
            MechanicOrdersTotalsDateFrom = dateFrom;
            MechanicOrdersTotalsDateTill = dateTill;
            // LoadProperty stores null without going through SetProperty, so the board's own
            // change handling does not run for this reset.
            LoadProperty(MechanicOrdersTotalsCollectionProperty, default(MechanicOrdersTotalsCollection));
            // Bound views re-read the property after this notification, and that read starts the
            // reload with the new range.
            OnPropertyChanged(s => s.MechanicOrdersTotalsCollection);
        }
        /// <summary>
        /// This follows the same order as SetMechanicOrdersTotalsDateRange: dates first, then
        /// clear, then notify. The range is not checked.
        /// </summary>
        public void SetOrderOutOutputDateRange(DateTime dateFrom, DateTime dateTill)
        {
            OrderOutOutputDateFrom = dateFrom;
            OrderOutOutputDateTill = dateTill;
            LoadProperty(OrderOutOutputCollectionProperty, default(OrderOutOutputCollection));
            OnPropertyChanged(s => s.OrderOutOutputCollection);
        }

        /// <summary>
        /// This follows the same order as SetMechanicOrdersTotalsDateRange: dates first, then
        /// clear, then notify. The range is not checked.
        /// </summary>
        public void SetSaleStatisticsDateRange(DateTime dateFrom, DateTime dateTill)
        {
            SaleStatisticsDateFrom = dateFrom;
            SaleStatisticsDateTill = dateTill;
            LoadProperty(SaleStatisticsByObjectTypeCollectionProperty, default(SaleStatisticsByObjectTypeCollection));
            OnPropertyChanged(s => s.SaleStatisticsByObjectTypeCollection);
        }

        /// <summary>
        /// Both values are ignored. Any assignment that reaches this callback clears the cached
        /// list and raises the change notification.
        /// </summary>
        private void OnIDWebShopListOrderOutFlowOpenedChanged(int[] oldValue, int[] newValue)
        {
            LoadProperty(OrderOutFlowOpenedByWebShopCollectionProperty, default(OrderOutFlowOpenedByWebShopCollection));
            OnPropertyChanged(s => s.OrderOutFlowOpenedByWebShopCollection);
        }

        #region Factory Methods

        /// <summary>
        /// Factory method. Creates a new <see cref="SaleBoard" /> object.
        /// </summary>
        public static SaleBoard Get()
        {
            // Every call returns a new board with empty caches. Each collection loads separately
            // when it is first read.
            return new SaleBoard();
        }
        #endregion
    }
}
