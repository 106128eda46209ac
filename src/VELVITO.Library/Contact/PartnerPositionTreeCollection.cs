/*
 * Loads the positions available to one contact as a flat list of rows that carry parent ids. It
 * shows or hides them by the partner types the caller passes and writes back the changed Selected
 * flags. Get fetches in place when already on the server and through DataPortal otherwise, while
 * GetAsync always goes through DataPortal; both end in Fetch, which records the contact id before
 * reading pPartnerPositionTree_S. Update hands that stored id to each position, and a position
 * writes itself only when its own values changed. IsVisible is kept outside the registered
 * properties and stays false until PartnerTypeVisibility runs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Contact
{
    /// <summary>
    /// Positions a partner can hold, as a tree by parent, each with the contact's Selected flag; a position
    /// belongs to a partner type and is visible while a role of that type is selected.
    /// </summary>
    [Serializable]
    public sealed class PartnerPositionTreeCollection : BusinessListBase<PartnerPositionTreeCollection, PartnerPositionTree>
    {
        /// <summary>
        /// Set by Fetch and also by callers, so Update writes the positions for whichever contact
        /// id was set last.
        /// </summary>
        private int _idContact;
        public int IDContact
        {
            get { return _idContact; }
            set { _idContact = value; }
        }

        public void PartnerTypeVisibility(List<int> partnerTypes)
        {
            // An item is visible exactly when its IDPartnerType is in the list. For example, with
            // types 3 and 5 passed, a position of type 4 is hidden. A null list throws as soon as
            // the collection has an item.
            foreach (var item in this)
                item.IsVisible = partnerTypes.Contains(item.IDPartnerType);
        }

        public void Update()
        {
            foreach (var item in this)
                item.Update(_idContact);
        }

        public static PartnerPositionTreeCollection Get(int idContact)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new PartnerPositionTreeCollection();
                result.Fetch(idContact);
                return result;
            }
            // The int is boxed as the criteria and unboxed again by the cast in DataPortalFetch,
            // so any other criteria type fails there.
            return DataPortal.Fetch<PartnerPositionTreeCollection>(idContact);
        }

        public static Task<PartnerPositionTreeCollection> GetAsync(int idContact)
        {
            return DataPortal.FetchAsync<PartnerPositionTreeCollection>(idContact);
        }

        private PartnerPositionTreeCollection() { }

        private PartnerPositionTreeCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        private void Fetch(int idContact)
        {
            _idContact = idContact;
            Fetch("pPartnerPositionTree_S", new DataMap { { "IDContact", idContact } }, PartnerPositionTree.Get);
        }

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((int)criteria);
        }
    }

    [Serializable]
    public sealed class PartnerPositionTree : BusinessBase<PartnerPositionTree>
    {
        private static readonly IPropertyInfo<int> IDPartnerPositionProperty = RegisterProperty<int>(p => p.IDPartnerPosition);
        public int IDPartnerPosition => ReadProperty(IDPartnerPositionProperty);

        private static readonly IPropertyInfo<int> IDPartnerPositionParentProperty = RegisterProperty<int>(p => p.IDPartnerPositionParent);
        public int IDPartnerPositionParent => ReadProperty(IDPartnerPositionParentProperty);

        private static readonly IPropertyInfo<int> IDPartnerTypeProperty = RegisterProperty<int>(p => p.IDPartnerType);
        public int IDPartnerType => ReadProperty(IDPartnerTypeProperty);

        private static readonly IPropertyInfo<string> NameProperty = RegisterProperty<string>(p => p.Name);
        public string Name => ReadProperty(NameProperty);

        private static readonly IPropertyInfo<bool> SelectedProperty = RegisterProperty<bool>(p => p.Selected);
        public bool Selected
        {
            get { return ReadProperty(SelectedProperty); }
            set { SetProperty(SelectedProperty, value); }
        }

        /// <summary>
        /// A plain field rather than a registered property, so the setter raises the change
        /// notification itself.
        /// </summary>
        private bool _isVisible;
        public bool IsVisible
        {
            get { return _isVisible; }
            internal set
            {
                // Setting the same value again returns early and raises no PropertyChanged.
                if (_isVisible == value) return;
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        internal static PartnerPositionTree Get(DataMap map) => new PartnerPositionTree(map);

        private PartnerPositionTree(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }

        private PartnerPositionTree(SerializationInfo info, StreamingContext context) : base(info, context) { }

        internal void Update(int idContact)
        {
            // Positions without changes of their own are skipped and cause no procedure call.
            if (!IsSelfDirty) return;
            Update("pPartnerPositionTree_IU", new DataMap { { "IDContact", idContact } });
            // MarkOld runs after the write, so a later Update skips this position until Selected
            // changes again.
            MarkOld();
        }
    }
}
