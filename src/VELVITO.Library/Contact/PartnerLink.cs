/*
 * An editable link row between two partners, with the linked contact attached as a child that is
 * loaded on demand. A link is built either from a fetched row (the DataMap constructor) or through
 * Create. Create takes every key from a Criteria and fills the owning partner's end according to
 * Direction; SetPartner fills that same end later, once the owning partner id is known. The
 * Contact property comes from the IContactLoader service, keyed by IDContactType. It is loaded
 * asynchronously on first read, synchronously through LoadContact, or as a new contact through
 * LoadContactNew. Saving is left to derived classes through Update, while DeleteSelf removes the
 * row by its id.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using VELVITO.Library.Core;

namespace VELVITO.Library.Contact
{
    /// <summary>
    /// A link between the partner the links are read for and the partner of a linked contact. The contact is
    /// loaded through the host's IContactLoader by its contact type.
    /// </summary>
    [Serializable]
    public abstract class PartnerLink : BusinessBase<PartnerLink>
    {
        /// <summary>
        /// The Insert metadata with Output set to int marks IDPartnerLink as an output of the
        /// insert.
        /// </summary>
        public static readonly IPropertyInfo<int> IDPartnerLinkProperty = RegisterProperty<int>(p => p.IDPartnerLink, new PropertyMetadata.Insert { Output = typeof(int) });
        public int IDPartnerLink => ReadProperty(IDPartnerLinkProperty);

        public static readonly IPropertyInfo<int> IDPartnerLinkTypeProperty = RegisterProperty<int>(p => p.IDPartnerLinkType);
        public int IDPartnerLinkType => ReadProperty(IDPartnerLinkTypeProperty);

        public static readonly IPropertyInfo<int> IDPartnerFromProperty = RegisterProperty<int>(p => p.IDPartnerFrom);
        public int IDPartnerFrom => ReadProperty(IDPartnerFromProperty);

        public static readonly IPropertyInfo<int> IDPartnerToProperty = RegisterProperty<int>(p => p.IDPartnerTo);
        public int IDPartnerTo => ReadProperty(IDPartnerToProperty);

        public static readonly IPropertyInfo<int> IDPartnerTypeProperty = RegisterProperty<int>(p => p.IDPartnerType);
        public int IDPartnerType => ReadProperty(IDPartnerTypeProperty);

        public static readonly IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
        public int IDContact => ReadProperty(IDContactProperty);

        public static readonly IPropertyInfo<int> IDContactTypeProperty = RegisterProperty<int>(p => p.IDContactType);
        public int IDContactType => ReadProperty(IDContactTypeProperty);

        public static readonly IPropertyInfo<PartnerLinkDirection> DirectionProperty = RegisterProperty<PartnerLinkDirection>(p => p.Direction);
        public PartnerLinkDirection Direction => ReadProperty(DirectionProperty);

        /// <summary>
        /// Unlike the other properties, this one is registered with Fetch, Insert and Update all
        /// set to false; the contact is filled only by the load methods below.
        /// </summary>
        public static readonly IPropertyInfo<Core.Contact> ContactProperty = RegisterProperty<Core.Contact>(p => p.Contact,
            new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

        /// <summary>The linked contact, loaded asynchronously on first read.</summary>
        public Core.Contact Contact
        {
            get
            {
                // The load starts only when the framework reports that it should. ReadProperty
                // follows at once without waiting, so an early read can return the value held
                // before the load ends.
                if (ShouldLoadPropertyAsync(ContactProperty))
                    LoadContactAsync();
                return ReadProperty(ContactProperty);
            }
        }

        protected virtual void LoadContactAsync()
        {
            // If no IContactLoader is registered, or it has no factory for this contact type, the
            // null check skips the load and the property keeps its current value.
            var factory = ServiceProvider.GetService<IContactLoader>()?.GetGetAsyncFactory(IDContactType);
            if (factory != null)
                LoadBasePropertyAsync<Core.Contact, Core.Contact>(ContactProperty, () => factory(IDContact));
        }

        /// <summary>Loads the linked contact now.</summary>
        public virtual void LoadContact(int idOwner = int.MinValue, bool forB2B = false)
        {
            // This is the same lookup as LoadContactAsync, but the task is waited on with
            // GetAwaiter().GetResult(). The calling thread therefore blocks, and an exception from
            // the factory is rethrown here unwrapped.
            var factory = ServiceProvider.GetService<IContactLoader>()?.GetGetAsyncFactory(IDContactType);
            if (factory != null)
                LoadProperty(ContactProperty, factory(IDContact).GetAwaiter().GetResult());
        }

        protected virtual void LoadContactNew(Criteria criteria)
        {
            // A missing loader gives null here. A contact that is not an IPartner, or null, is
            // stored as is, without any role preselected.
            var contact = ServiceProvider.GetService<IContactLoader>()?.New(IDContactType);
            if (contact is IPartner partner)
                partner.PartnerCollection.First(p => p.IDObjectType == criteria.IDPartnerType).Selected = true;
            LoadProperty(ContactProperty, contact);
        }

        /// <summary>A new link gets the collection's partner once it is known (a new company's after its save).</summary>
        internal void SetPartner(int idPartner)
        {
            // Only new links change. With Direction To and idPartner 42, IDPartnerFrom becomes 42;
            // with None or Unknown, IDPartnerTo becomes 42, and the other end is left as it was.
            if (IsNew)
                LoadProperty(Direction == PartnerLinkDirection.To ? IDPartnerFromProperty : IDPartnerToProperty, idPartner);
        }

        public abstract void Update();

        internal void DeleteSelf()
        {
            // Deletes by IDPartnerLink alone; unlike DeleteSelf in Contact, no version or user is
            // passed.
            ServiceProvider.GetService<IPersister>().Execute("pPartnerLink_D", new DataMap { { "IDPartnerLink", IDPartnerLink } });
        }

        protected PartnerLink() { }

        protected PartnerLink(DataMap map)
        {
            // MarkOld follows FetchValues so the fetched row counts as stored. SetPartner then
            // leaves it alone, since it acts only while IsNew.
            FetchValues(map);
            MarkOld();
        }

        protected PartnerLink(SerializationInfo info, StreamingContext context) : base(info, context) { }

        protected void Create(Criteria criteria)
        {
            LoadProperty(IDPartnerLinkProperty, criteria.IDPartnerLink);
            LoadProperty(IDPartnerLinkTypeProperty, criteria.IDPartnerLinkType);
            LoadProperty(DirectionProperty, criteria.Direction);
            LoadProperty(IDPartnerTypeProperty, criteria.IDPartnerType);
            LoadProperty(IDContactTypeProperty, criteria.IDContactType);
            // Same end rule as SetPartner: To puts the criteria's partner into IDPartnerFrom, and
            // any other direction puts it into IDPartnerTo.
            LoadProperty(criteria.Direction == PartnerLinkDirection.To ? IDPartnerFromProperty : IDPartnerToProperty, criteria.IDPartner);
            // Runs after IDContactType is loaded, because LoadContactNew asks the loader for a new
            // contact of that type.
            LoadContactNew(criteria);
        }

        /// <summary>
        /// Carries the values Create reads for a new link. All setters are private, so the values
        /// are fixed when the constructor runs.
        /// </summary>
        [Serializable]
        public sealed class Criteria : CriteriaBase<Criteria>
        {
            private static readonly IPropertyInfo<int> IDPartnerProperty = RegisterProperty<int>(p => p.IDPartner);
            public int IDPartner { get => ReadProperty(IDPartnerProperty); private set => LoadProperty(IDPartnerProperty, value); }

            private static readonly IPropertyInfo<int> IDPartnerLinkTypeProperty = RegisterProperty<int>(p => p.IDPartnerLinkType);
            public int IDPartnerLinkType { get => ReadProperty(IDPartnerLinkTypeProperty); private set => LoadProperty(IDPartnerLinkTypeProperty, value); }

            private static readonly IPropertyInfo<int> IDPartnerLinkProperty = RegisterProperty<int>(p => p.IDPartnerLink);
            public int IDPartnerLink { get => ReadProperty(IDPartnerLinkProperty); private set => LoadProperty(IDPartnerLinkProperty, value); }

            private static readonly IPropertyInfo<PartnerLinkDirection> DirectionProperty = RegisterProperty<PartnerLinkDirection>(p => p.Direction);
            public PartnerLinkDirection Direction { get => ReadProperty(DirectionProperty); private set => LoadProperty(DirectionProperty, value); }

            private static readonly IPropertyInfo<int> IDPartnerTypeProperty = RegisterProperty<int>(p => p.IDPartnerType);
            public int IDPartnerType { get => ReadProperty(IDPartnerTypeProperty); private set => LoadProperty(IDPartnerTypeProperty, value); }

            private static readonly IPropertyInfo<int> IDContactTypeProperty = RegisterProperty<int>(p => p.IDContactType);
            public int IDContactType { get => ReadProperty(IDContactTypeProperty); private set => LoadProperty(IDContactTypeProperty, value); }

            private static readonly IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner);
            public int IDOwner { get => ReadProperty(IDOwnerProperty); private set => LoadProperty(IDOwnerProperty, value); }

            public Criteria(int idPartner, int idPartnerLinkType, int idPartnerLink, PartnerLinkDirection direction, int idPartnerType, int idContactType, int idOwner)
            {
                IDPartner = idPartner;
                IDPartnerLinkType = idPartnerLinkType;
                IDPartnerLink = idPartnerLink;
                Direction = direction;
                IDPartnerType = idPartnerType;
                IDContactType = idContactType;
                IDOwner = idOwner;
            }

            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }
    }
}
