/*
 * Loads the attribute tree of an object and writes back the attributes whose selection has
 * changed. GetAsync runs DataPortal.Fetch on a thread pool task. DataPortalFetch stores IDObject
 * and calls pObjectAttributeTree_S, and GetAsync then sets IsReadOnly on each item. Update walks
 * the items, and each dirty one calls pObjectAttribute_IU with the stored IDObject and its own ID
 * as the attribute type, then marks itself old.
 */
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Common
{
    /// <summary>
    /// An attribute type of an object type and whether the object has it.
    /// </summary>
    [Serializable]
    public class ObjectAttributeTree : TreeBase<ObjectAttributeTree>
    {
        private static readonly IPropertyInfo<bool> SelectedProperty = RegisterProperty<bool>(p => p.Selected);

        public bool Selected
        {
            get => ReadProperty(SelectedProperty);
            set => SetProperty(SelectedProperty, value);
        }

        internal void Update(int idObject)
        {
            // Unchanged items make no database call.
            if (!IsDirty)
                return;
            // The node's ID is written as IDObjAttrType, so each node stands for one attribute
            // type.
            ServiceProvider.GetService<IPersister>().Execute("pObjectAttribute_IU", new DataMap().Add("IDObject", idObject).Add("IDObjAttrType", ID).Add("Selected", Selected));
            MarkOld();
        }

        private ObjectAttributeTree() { }
        private ObjectAttributeTree(DataMap map) : base(map) { }
        private ObjectAttributeTree(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The attributes of an object (pObjectAttributeTree_S); Update writes the changed ones.
    /// </summary>
    [Serializable]
    public class ObjectAttributeTreeCollection : TreeCollectionBase<ObjectAttributeTreeCollection, ObjectAttributeTree>
    {
        [Serializable]
        private class GetCriteria : CriteriaBase<GetCriteria>
        {
            public int IDObject { get; }
            public int IDObjectType { get; }
            public GetCriteria(int idObject, int idObjectType) { IDObject = idObject; IDObjectType = idObjectType; }
        }

        /// <summary>
        /// Set during the fetch and passed to every item by Update; since the setter is public,
        /// changing it also changes the object that Update writes to.
        /// </summary>
        public int IDObject { get; set; }

        public static Task<ObjectAttributeTreeCollection> GetAsync(int idObject, int idObjectType, bool isReadOnly)
        {
            return Task.Run(() =>
            {
                // The caller awaits the task; isReadOnly is set only after the fetch has returned,
                // on each item the collection enumerates.
                var result = DataPortal.Fetch<ObjectAttributeTreeCollection>(new GetCriteria(idObject, idObjectType));
                foreach (var item in result)
                    item.IsReadOnly = isReadOnly;
                return result;
            });
        }

        protected override void DataPortalFetch(object criteria)
        {
            var c = (GetCriteria)criteria;
            IDObject = c.IDObject;
            Fetch("pObjectAttributeTree_S", new DataMap().Add("IDObject", c.IDObject).Add("IDObjectType", c.IDObjectType), GetGetChildMethod(), -1);
        }

        public void Update()
        {
            // Items decide for themselves whether to write, so calling Update on an unchanged
            // collection makes no calls.
            foreach (var item in this)
                item.Update(IDObject);
        }

        private ObjectAttributeTreeCollection() { }
        private ObjectAttributeTreeCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
