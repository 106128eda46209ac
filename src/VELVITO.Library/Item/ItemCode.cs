/*
 * Holds an item's extra codes, one ItemCode per code type, and saves them once the item id is
 * known. New makes one blank code per given type, and Get reads the stored codes from pItemCode_S.
 * After the parent item is saved, the IDItem setter stamps that id on every code, and Update then
 * writes the changed codes through pItemCode_IU.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;

namespace VELVITO.Library.Item
{
    /// <summary>The further codes of an item, one a code type (5 catalog, 6 origin).</summary>
    [Serializable]
    public sealed class ItemCodeCollection : BusinessListBase<ItemCodeCollection, ItemCode>
    {
        private ItemCodeCollection() { }
        private ItemCodeCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Write-only: copies the id onto every code in the list, so on a new item's codes it must
        /// run before Update.
        /// </summary>
        internal int IDItem { set { foreach (var i in this) i.IDItem = value; } }

        /// <summary>
        /// For example, New(5, 6) gives two codes with no value, one of type 5 and one of type 6.
        /// </summary>
        internal static ItemCodeCollection New(params int[] idItemCodeTypes)
        {
            var list = new ItemCodeCollection();
            foreach (var type in idItemCodeTypes) list.Add(ItemCode.New(type));
            return list;
        }

        internal static ItemCodeCollection Get(int idItem)
        {
            var list = new ItemCodeCollection();
            list.Fetch("pItemCode_S", new DataMap { { "IDItem", idItem } }, ItemCode.Get, -1);
            return list;
        }

        /// <summary>
        /// Only changed codes are written, because ItemCode.Update writes without checking itself.
        /// </summary>
        internal void Update()
        {
            foreach (var i in this.Where(i => i.IsDirty)) i.Update();
        }
    }

    [Serializable]
    public sealed class ItemCode : BusinessBase<ItemCode>
    {
        private static readonly IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);
        public int IDItem { get => ReadProperty(IDItemProperty); internal set => LoadProperty(IDItemProperty, value); }

        private static readonly IPropertyInfo<int> IDItemCodeTypeProperty = RegisterProperty<int>(p => p.IDItemCodeType);
        public int IDItemCodeType => ReadProperty(IDItemCodeTypeProperty);

        private static readonly IPropertyInfo<string> ValueProperty = RegisterProperty<string>(p => p.Value);
        public string Value { get => ReadProperty(ValueProperty); set => SetProperty(ValueProperty, value); }

        private ItemCode() { }
        private ItemCode(SerializationInfo info, StreamingContext context) : base(info, context) { }

        internal static ItemCode New(int idItemCodeType)
        {
            var item = new ItemCode();
            item.LoadProperty(IDItemCodeTypeProperty, idItemCodeType);
            return item;
        }

        /// <summary>
        /// MarkOld after loading makes a fetched code count as stored rather than new.
        /// </summary>
        internal static ItemCode Get(DataMap row)
        {
            var item = new ItemCode();
            item.FetchValues(row);
            item.MarkOld();
            return item;
        }

        internal void Update()
        {
            // Writes all of the code's values through pItemCode_IU, whether or not they changed,
            // then marks the code stored.
            Update("pItemCode_IU");
            MarkOld();
        }
    }
}
