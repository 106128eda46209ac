/*
 * Holds an item's default unit and the indivisible amount it is sold in. Get reads it with
 * pItemUnitDefault_S and marks it old only when a row is found, so a missing row leaves it new.
 * Update writes it with pItemUnitDefault_IU.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;

namespace VELVITO.Library.Item
{
    /// <summary>The default unit of an item and the amount it is sold in multiples of.</summary>
    [Serializable]
    public sealed class ItemUnitDefault : BusinessBase<ItemUnitDefault>
    {
        private static readonly IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);
        public int IDItem { get => ReadProperty(IDItemProperty); internal set => LoadProperty(IDItemProperty, value); }

        private static readonly IPropertyInfo<int> IDUnitProperty = RegisterProperty<int>(p => p.IDUnit);
        public int IDUnit { get => ReadProperty(IDUnitProperty); set => SetProperty(IDUnitProperty, value); }

        private static readonly IPropertyInfo<decimal> IndivisibleAmountItemProperty = RegisterProperty<decimal>(p => p.IndivisibleAmountItem);
        public decimal IndivisibleAmountItem { get => ReadProperty(IndivisibleAmountItemProperty); set => SetProperty(IndivisibleAmountItemProperty, value); }

        private ItemUnitDefault() { }
        private ItemUnitDefault(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>The item's default unit; a new one when the item has none yet.</summary>
        public static ItemUnitDefault Get(int idItem, int idObjectType, bool isReadOnly, int idCatalog)
        {
            var unit = new ItemUnitDefault();
            // The item key is loaded before the fetch, so it is set even when no row comes back.
            unit.LoadProperty(IDItemProperty, idItem);
            if (unit.TryFetch("pItemUnitDefault_S", new DataMap { { "IDItem", idItem }, { "IDObjectType", idObjectType }, { "IDCatalog", idCatalog } }))
                unit.MarkOld();
            // Read-only is applied after the fetch, once all values are loaded.
            unit.IsReadOnly = isReadOnly;
            return unit;
        }

        internal void Update()
        {
            // An object with no changes writes nothing, including a fetched one that has not been
            // edited.
            if (!IsDirty) return;
            Update("pItemUnitDefault_IU");
            // Marking it old after the write makes it clean, so calling Update again writes
            // nothing until a property changes.
            MarkOld();
        }
    }
}
