/*
 * Holds the links of one partner and saves them as a group. Setting IDPartner stores the id and
 * passes it to every link, but only new links take it. Derived lists supply the partner type, link
 * type and direction for each contact type, build new items through AddNew and load rows through
 * Fetch; DataPortalFetch hands its Criteria on to that Fetch. Update runs the deletions of removed
 * links before it saves the remaining ones.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;

namespace VELVITO.Library.Contact
{
    /// <summary>
    /// The links of a partner. Contact types the list does not map get no partner type, link type or direction.
    /// </summary>
    [Serializable]
    public abstract class PartnerLinkCollectionBase<TList, TItem> : BusinessListBase<TList, TItem>
        where TList : PartnerLinkCollectionBase<TList, TItem>
        where TItem : PartnerLink
    {
        /// <summary>
        /// Starts at int.MinValue, the same value the default lookups below return.
        /// </summary>
        protected int _idPartner = int.MinValue;

        /// <summary>The partner the links belong to; new links take it.</summary>
        public int IDPartner
        {
            get { return _idPartner; }
            set
            {
                _idPartner = value;
                // Every item gets the value, but SetPartner ignores links that are not new, so
                // fetched links keep their stored ends.
                foreach (var item in this)
                    item.SetPartner(value);
            }
        }

        protected virtual int GetPartnerType(int idContactType) => int.MinValue;

        protected virtual PartnerLinkDirection GetPartnerLinkDirection(int idContactType) => PartnerLinkDirection.Unknown;

        protected virtual int GetPartnerLinkType(int idContactType) => int.MinValue;

        public abstract TItem AddNew(int idContactType, PartnerLinkDirection direction = PartnerLinkDirection.Unknown,
            int idPartnerLink = int.MinValue, int idPartnerLinkType = int.MinValue, int idPartnerType = int.MinValue, int idOwner = int.MinValue);

        protected abstract Func<DataMap, TItem> GetGetChildMethod();

        protected abstract void Fetch(Criteria criteria);

        /// <summary>Deletes the removed links, then saves the others.</summary>
        public virtual void Update()
        {
            // Deletions run first, and DeletedList is cleared only after all of them, so a second
            // Update does not delete the same rows again. If a DeleteSelf throws, the list is not
            // cleared and none of the remaining items is saved.
            foreach (var item in DeletedList)
                item.DeleteSelf();
            DeletedList.Clear();
            foreach (var item in this)
                item.Update();
        }

        protected PartnerLinkCollectionBase() { }

        protected PartnerLinkCollectionBase(SerializationInfo info, StreamingContext context) : base(info, context) { }

        protected void Create() { }

        /// <summary>
        /// Any criteria that is not this nested Criteria type fails the cast with
        /// InvalidCastException.
        /// </summary>
        protected override void DataPortalFetch(object criteria) => Fetch((Criteria)criteria);

        [Serializable]
        public sealed class Criteria : CriteriaBase<Criteria>
        {
            private static readonly IPropertyInfo<int> IDPartnerProperty = RegisterProperty<int>(p => p.IDPartner);
            public int IDPartner { get => ReadProperty(IDPartnerProperty); private set => LoadProperty(IDPartnerProperty, value); }

            private static readonly IPropertyInfo<PartnerLinkDirection> DirectionProperty = RegisterProperty<PartnerLinkDirection>(p => p.Direction);
            public PartnerLinkDirection Direction { get => ReadProperty(DirectionProperty); private set => LoadProperty(DirectionProperty, value); }

            public Criteria(int idPartner, PartnerLinkDirection direction)
            {
                IDPartner = idPartner;
                Direction = direction;
            }

            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }
    }
}
