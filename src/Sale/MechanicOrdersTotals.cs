/*
 * One read-only row of mechanic order totals per month and mechanic. A factory builds it from a
 * DataMap, Fetch copies the map's values into the registered properties, and MarkOld then flags it
 * as an existing object rather than a new one. Every property has a getter only, so nothing
 * changes a row after loading.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Data;

namespace VELVITO.Library.BELSADEX.Sale
{
    [Serializable()]
    public sealed class MechanicOrdersTotals : BusinessBase<MechanicOrdersTotals>
    {
        public int Year
        {
            get { return this.ReadProperty(YearProperty); }
        }

        public int Month
        {
            get { return this.ReadProperty(MonthProperty); }
        }

        public string MonthYear
        {
            // Built from Month and Year without zero padding, so month 3 starts the text with "3/"
            // and month 11 with "11/".
            get { return this.Month.ToString() + "/" + this.Year.ToString(); }
        }

        public string MechanicName
        {
            get { return this.ReadProperty(MechanicNameProperty); }
        }

        public decimal PriceUser
        {
            get { return this.ReadProperty(PriceUserProperty); }
        }

        /// <summary>
        /// Used by the collection's fetch as the factory for each returned row.
        /// </summary>
        internal static MechanicOrdersTotals Get(DataMap map)
        {
            return new MechanicOrdersTotals(map);
        }

        #region DataPortal

        private MechanicOrdersTotals(DataMap map)
        {
            Fetch(map);
        }

        private MechanicOrdersTotals()
        { /* Require use of factory method */ }

        #region Csla.Generator Boilerplate

        private MechanicOrdersTotals(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        private static IPropertyInfo<int> YearProperty = RegisterProperty<int>(p => p.Year);
        private static IPropertyInfo<int> MonthProperty = RegisterProperty<int>(p => p.Month);
        private static IPropertyInfo<string> MechanicNameProperty = RegisterProperty<string>(p => p.MechanicName);
        private static IPropertyInfo<decimal> PriceUserProperty = RegisterProperty<decimal>(p => p.PriceUser);
        #endregion

        private void Fetch(DataMap map)
        {
            this.FetchValues(map);
            // Without this the freshly loaded row would still count as new.
            this.MarkOld();
        }
        #endregion
    }
}
