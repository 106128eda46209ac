/*
 * The base contact record with its create, fetch, save and delete steps. A new contact gets a
 * temporary negative id from a counter shared by all contacts in the process, so several unsaved
 * contacts get different ids. The DataPortal overrides run saves and deletes inside a transaction
 * scope. UpdateContact sends the version together with the user and reads the version back after
 * the procedure, so the next save or delete sends the new value. Derived contacts can pass their
 * own procedure to UpdateContact or override Update and Fetch.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Core
{
    /// <summary>
    /// The base of every contact (Object + Contact rows); IDContact is negative until the first save.
    /// </summary>
    [Serializable]
    public class Contact : BusinessBase<Contact>
    {
        /// <summary>
        /// Static, so one count is shared by every contact type; it starts at 0.
        /// </summary>
        protected static int _lastNewIDContact;

        public static readonly IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact, new PropertyMetadata.Insert() { Output = typeof(int) });
        public int IDContact => ReadProperty(IDContactProperty);

        public static readonly IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType);
        public int IDObjectType => ReadProperty(IDObjectTypeProperty);

        public static readonly IPropertyInfo<int> IDStateProperty = RegisterProperty<int>(p => p.IDState);
        public int IDState => ReadProperty(IDStateProperty);

        public static readonly IPropertyInfo<string> NameProperty = RegisterProperty<string>(p => p.Name);
        public string Name
        {
            get => ReadProperty(NameProperty);
            set => SetProperty(NameProperty, value);
        }

        public static readonly IPropertyInfo<int> VersionProperty = RegisterProperty<int>(p => p.Version);
        public int Version => ReadProperty(VersionProperty);

        protected Contact() { }
        protected Contact(SerializationInfo info, StreamingContext context) : base(info, context) { }

        protected void Create()
        {
            // The pre-decrement gives the first new contact -1 and the second -2, so within the
            // process no new id repeats and none collides with a positive stored id.
            LoadProperty(IDContactProperty, --_lastNewIDContact);
            CheckRules();
        }

        protected virtual void Fetch(Criteria criteria)
        {
            Fetch("pContact_S", criteria);
            MarkOld();
        }

        /// <summary>Saves the contact through the given procedure (IDUser and Version in/out added).</summary>
        protected void UpdateContact(string procedure)
        {
            var map = new DataMap(2)
            {
                { "IDUser", ApplicationContext.User.Identity.IDUser },
                { ("Version", typeof(int)), Version }
            };
            // Version goes in under the typed key, and after Update returns the new value is read
            // from the same map entry.
            Update(procedure, map);
            LoadProperty(VersionProperty, (int)map["Version"]);
        }

        public virtual void Update()
        {
            // Only a changed contact calls the procedure, but MarkOld runs either way, so a clean
            // contact is still marked saved.
            if (IsSelfDirty) UpdateContact("pContact_IU");
            MarkOld();
        }

        protected void DeleteSelf()
        {
            ServiceProvider.GetService<IPersister>().Execute("pContact_D", new DataMap
            {
                { "IDContact", IDContact },
                { "Version", Version },
                { "IDUser", ApplicationContext.User.Identity.IDUser }
            });
        }

        /// <summary>
        /// The message names the runtime type and the id; a contact with id 12 gives the type name
        /// followed by ": contact 12 not found."
        /// </summary>
        protected void ThrowNotFound() => throw new DataNotFoundException(GetType().Name + ": contact " + IDContact + " not found.");

        protected override void DataPortalCreate(object criteria) => Create();
        protected override void DataPortalFetch(object criteria) => Fetch((Criteria)criteria);

        protected override void DataPortalUpdate()
        {
            // Complete is reached only when Update returns normally; if Update throws, the scope
            // is disposed without Complete.
            using (var ts = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                ts.Complete();
            }
        }

        protected override void DataPortalDeleteSelf()
        {
            // Same pattern as DataPortalUpdate: Complete runs only after DeleteSelf returns.
            using (var ts = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                DeleteSelf();
                ts.Complete();
            }
        }

        /// <summary>
        /// Not sealed and with a protected deserialization constructor, so derived contacts can
        /// extend the criteria.
        /// </summary>
        [Serializable]
        public class Criteria : CriteriaBase<Criteria>
        {
            private static readonly IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
            public int IDContact
            {
                get => ReadProperty(IDContactProperty);
                private set => LoadProperty(IDContactProperty, value);
            }

            public Criteria(int idContact) { IDContact = idContact; }
            protected Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }
    }
}
