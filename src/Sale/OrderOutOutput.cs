/*
 * Represents one statistic row: a Year and Month, a Code naming the measure, an object type id and
 * a decimal Value. Name and ObjectTypeName are computed for display. Name comes from resource
 * strings keyed by Code, and ObjectTypeName comes from the ObjectTypeX dial. Rows are created only
 * through the internal Get(DataMap), which loads values with FetchValues and calls MarkOld.
 */
using System;
using VELVITO.Library;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Business.Reflection;


#region PartialPresenter
using System.Runtime.Serialization;
#endregion




namespace VELVITO.Library.BELSADEX.Sale
{
    #region OrderOutOutput

    [Serializable]
    public sealed partial class OrderOutOutput : AvalancheX.BusinessBase<OrderOutOutput>
    {
        private static IPropertyInfo<Int32> YearProperty = RegisterProperty<Int32>(p => p.Year);
        public Int32 Year
        {
            get { return ReadProperty<Int32>(YearProperty); }
        }

        private static IPropertyInfo<Int32> MonthProperty = RegisterProperty<Int32>(p => p.Month);
        public Int32 Month
        {
            get { return ReadProperty<Int32>(MonthProperty); }
        }

        private static IPropertyInfo<String> CodeProperty = RegisterProperty<String>(p => p.Code);
        public String Code
        {
            get { return ReadProperty<String>(CodeProperty); }
        }

        /// <summary>
        /// Only COUNTDOC and SUMSALESPRICE map to resource text. Any other code, including null,
        /// falls to default and is returned unchanged.
        /// </summary>
        public String Name
        {
            get
            {
                switch (Code)
                {
                    case "COUNTDOC":
                        return VECTON.Library.BELSADEX.Properties.Resources.OrderOutOutput_COUNTDOC;
                    case "SUMSALESPRICE":
                        return VECTON.Library.BELSADEX.Properties.Resources.OrderOutOutput_SUMSALESPRICE;
                    default:
                        return Code;
                }
            }
        }

        private static IPropertyInfo<Int32> IDObjectTypeProperty = RegisterProperty<Int32>(p => p.IDObjectType);
        public Int32 IDObjectType
        {
            get { return ReadProperty<Int32>(IDObjectTypeProperty); }
        }

        /// <summary>
        /// Looks up the entry whose ID equals IDObjectType in the dial named by
        /// nameof(FilterBinding.ObjectTypeX). A missing entry or a null DisplayText yields an empty
        /// string rather than null.
        /// </summary>
        public String ObjectTypeName { get { return GetContainerDial(nameof(FilterBinding.ObjectTypeX)).GetEntry("ID", IDObjectType)?.DisplayText ?? string.Empty; } }

        private static IPropertyInfo<Decimal> ValueProperty = RegisterProperty<Decimal>(p => p.Value);
        public Decimal Value
        {
            get { return ReadProperty<Decimal>(ValueProperty); }
        }
    }
    #endregion



    #region OrderOutOutput_PartialPresenter

    public sealed partial class OrderOutOutput
    {
        internal static OrderOutOutput Get(DataMap map)
        {
            return new OrderOutOutput(map);
        }

        private OrderOutOutput(DataMap map)
        {
            Fetch(map);
        }

        private OrderOutOutput() { }

        private OrderOutOutput(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        private void Fetch(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }
    }
    #endregion
}
