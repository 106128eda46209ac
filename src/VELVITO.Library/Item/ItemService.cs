/*
 * Loads an item's service record and inserts it once if it was not stored yet. GetAsync fetches
 * through DataPortal, and the fetch notes in _isStored whether pItemService_S found a row. Update
 * inserts through pItemService_I only when no row existed, then sets the flag so that later calls
 * do nothing.
 */
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Item
{
    /// <summary>
    /// The service record of an item (ItemService); saving one not stored yet writes it.
    /// </summary>
    [Serializable]
    public class ItemService : BusinessBase<ItemService>
    {
        /// <summary>
        /// True when the fetch found a row or an insert has run; New leaves it false, so the first
        /// Update inserts.
        /// </summary>
        private bool _isStored;
        private static readonly IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);

        public int IDItem
        {
            get => ReadProperty(IDItemProperty);
            set => LoadProperty(IDItemProperty, value);
        }

        public static ItemService New(int idItem)
        {
            var result = new ItemService();
            result.IDItem = idItem;
            return result;
        }

        public static Task<ItemService> GetAsync(int idItem)
        {
            return DataPortal.FetchAsync<ItemService>(idItem);
        }

        protected override void DataPortalFetch(object criteria)
        {
            IDItem = (int)criteria;
            _isStored = TryFetch("pItemService_S", new DataMap().Add("IDItem", IDItem));
        }

        /// <summary>
        /// Never writes over a stored record; it only inserts a missing one.
        /// </summary>
        public void Update()
        {
            if (_isStored)
                return;
            Update("pItemService_I");
            _isStored = true;
            MarkOld();
        }

        private ItemService() { }
        private ItemService(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
