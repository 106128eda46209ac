using System;
using AvalancheX.Data;
using BRATEREX.Library.BELSADEX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;

namespace VELVITO.Library.BELSADEX.Sale
{
    /// <summary>
    /// SaleStatisticsByObjectType (read only object).<br/>
    /// This is a generated <see cref="SaleStatisticsByObjectType"/> business object.
    /// </summary>
    /// <remarks>
    /// This class contains one or more private <see cref="FieldManager.IPropertyInfo"/> fields that store the values declared as Properties.
    /// </remarks>
    [Serializable]
    public sealed class SaleStatisticsByObjectType : AvalancheX.BusinessBase<SaleStatisticsByObjectType>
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
        /// Gets the Month Name.
        /// </summary>
        /// <value>The Month Name.</value>
        public string MonthName
        {
            // The name follows the current UI culture, so it changes with the user's language.
            // GetMonthName accepts only 1 to 13 and throws ArgumentOutOfRangeException for any
            // other Month, including 0.
            get { return System.Globalization.DateTimeFormatInfo.GetInstance(System.Globalization.CultureInfo.CurrentUICulture).GetMonthName(this.Month); }
        }
        /// <summary>
        /// Gets the IDObjectType.
        /// </summary>
        /// <value>The IDObjectType.</value>
        public int IDObjectType
        {
            get { return ReadProperty(IDObjectTypeProperty); }
        }

        /// <summary>
        /// Gets the SalesPrice.
        /// </summary>
        /// <value>The SalesPrice.</value>
        public decimal SalesPrice
        {
            get { return ReadProperty(SalesPriceProperty); }
        }

        #endregion

        #region PropertyInfo declaration
        private static IPropertyInfo<int> YearProperty = RegisterProperty<int>(p => p.Year, BRATEREX.Library.BELSADEX.Properties.Resources.SaleStatistics_Year);
        private static IPropertyInfo<int> MonthProperty = RegisterProperty<int>(p => p.Month, BRATEREX.Library.BELSADEX.Properties.Resources.SaleStatistics_Month);
        /// <summary>
        /// IDObjectType has no display name resource, unlike Year, Month and SalesPrice.
        /// </summary>
        private static IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType);
        private static IPropertyInfo<decimal> SalesPriceProperty = RegisterProperty<decimal>(p => p.SalesPrice, BRATEREX.Library.BELSADEX.Properties.Resources.SaleStatistics_SalesPrice);
        #endregion

        #region Constructors
        /// <summary>
        /// The instance is filled from a single result row of the by-object-type sale statistics
        /// fetch.
        /// </summary>
        internal static SaleStatisticsByObjectType Get(DataMap map)
        { return new SaleStatisticsByObjectType(map); }
        private SaleStatisticsByObjectType(DataMap map)
        { Fetch(map); }

        private SaleStatisticsByObjectType()
        { }

        private SaleStatisticsByObjectType(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }

        private void Fetch(DataMap map)
        {
            this.FetchValues(map);

            // The item is marked as old once its values are loaded, so it is not treated as new.
            MarkOld();
        }
        #endregion
    }
}
