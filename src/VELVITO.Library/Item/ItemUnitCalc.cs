using System;
using AvalancheX.Data;
using AvalancheX.Services;

namespace VELVITO.Library.Item
{
    /// <summary>
    /// Unit conversion of an item by the ratios of its units (ItemUnit: base units in one unit).
    /// </summary>
    public static class ItemUnitCalc
    {
        /// <summary>
        /// The count in toIDUnit of fromCount in fromIDUnit; a unit without a ratio counts as the base unit.
        /// </summary>
        public static decimal ConvertUnit(int idItem, ref decimal fromCount, int fromIDUnit, int toIDUnit)
        {
            if (fromIDUnit == toIDUnit || fromIDUnit == int.MinValue || toIDUnit == int.MinValue)
                return fromCount;
            var map = new DataMap().Add("IDItem", idItem).Add("IDUnitFrom", fromIDUnit).Add("IDUnitTo", toIDUnit).Add(new DataMapping("Ratio", typeof(decimal)), null);
            ServiceProvider.GetService<IPersister>().Execute("pItemUnitRatio_S", map);
            return fromCount * (decimal)map["Ratio"];
        }

        /// <summary>
        /// As ConvertUnit; the unit roles of the two units are not needed for a conversion by ratios.
        /// </summary>
        public static decimal ConvertUnit(int idItem, ref decimal fromCount, int fromIDUnit, int toIDUnit, int fromIDUnitRole, int toIDUnitRole)
        {
            return ConvertUnit(idItem, ref fromCount, fromIDUnit, toIDUnit);
        }
    }
}
