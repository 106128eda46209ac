/*
 * Holds the contacts attached to a document by role, each one a child saved with
 * pDocContactRole_IU under the document's id. New roles look up the contact's type and name with
 * pContact_S. Fetched roles are read from pDocContactRole_S rows and marked old, so a save writes
 * only roles that were added or changed. The collection passes its read-only setting to every role
 * it holds and to roles added later.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;

namespace VELVITO.Library.Doc
{
    /// <summary>A contact of a document in a role (customer 3010, supplier 3100, vehicle 3200).</summary>
    [Serializable]
    public sealed class DocContactRole : BusinessBase<DocContactRole>
    {
        private static IPropertyInfo<int> IDDocContactRoleTypeProperty = RegisterProperty<int>(p => p.IDDocContactRoleType);
        public int IDDocContactRoleType => ReadProperty(IDDocContactRoleTypeProperty);

        private static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
        public int IDContact => ReadProperty(IDContactProperty);

        private static IPropertyInfo<int> IDContactTypeProperty = RegisterProperty<int>(p => p.IDContactType);
        public int IDContactType => ReadProperty(IDContactTypeProperty);

        private static IPropertyInfo<string> ContactNameProperty = RegisterProperty<string>(p => p.ContactName);
        public string ContactName => ReadProperty(ContactNameProperty);

        /// <summary>
        /// These three values go through SetProperty, unlike the loads in New and Get.
        /// </summary>
        public void SetContact(int idContact, int idContactType, string contactName)
        {
            SetProperty(IDContactTypeProperty, idContactType);
            SetProperty(ContactNameProperty, contactName);
            SetProperty(IDContactProperty, idContact);
        }

        /// <summary>A role of the contact, with the contact's type and name (pContact_S).</summary>
        internal static DocContactRole New(int idDocContactRoleType, int idContact)
        {
            var r = new DocContactRole();
            r.LoadProperty(IDDocContactRoleTypeProperty, idDocContactRoleType);
            r.LoadProperty(IDContactProperty, idContact);
            // int.MinValue means no contact, so no lookup runs; that case and an id that returns
            // no row both leave the type and name at their defaults.
            var contact = idContact == int.MinValue ? null : ServiceProvider.GetService<IPersister>().Fetch(null, "pContact_S", -1, new DataMap { { "IDContact", idContact } }).FirstOrDefault();
            if (contact != null)
            {
                r.LoadProperty(IDContactTypeProperty, (int)DataValue.To(typeof(int), contact["IDObjectType"]));
                r.LoadProperty(ContactNameProperty, contact["Name"] as string);
            }
            return r;
        }

        internal static DocContactRole Get(DataMap row)
        {
            var r = new DocContactRole();
            // MarkOld after filling from the row means an untouched fetched role is skipped by
            // Update.
            r.FetchValues(row);
            r.MarkOld();
            return r;
        }

        internal void Update(int idDoc)
        {
            // Clean roles are skipped, so only new or changed roles reach the procedure; MarkOld
            // afterwards keeps a second save from writing them again.
            if (!IsDirty) return;
            Update("pDocContactRole_IU", new DataMap { { "IDDoc", idDoc } });
            MarkOld();
        }

        private DocContactRole() { }
        private DocContactRole(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public sealed class DocContactRoleCollection : BusinessListBase<DocContactRoleCollection, DocContactRole>
    {
        /// <summary>
        /// Declared with new, so the loop over the roles runs only when the property is set through
        /// a DocContactRoleCollection reference, as Doc.ResolveReadOnly does.
        /// </summary>
        public new bool IsReadOnly
        {
            get => base.IsReadOnly;
            set { base.IsReadOnly = value; foreach (var r in this) r.IsReadOnly = value; }
        }

        public DocContactRole AddNew(int idDocContactRoleType, int idContact)
        {
            var r = DocContactRole.New(idDocContactRoleType, idContact);
            // A new role copies the collection's current read-only setting, so a role added to a
            // closed document is read-only too.
            r.IsReadOnly = IsReadOnly;
            Add(r);
            return r;
        }

        public Task<DocContactRole> AddNewAsync(int idDocContactRoleType, bool suppressReadOnly)
        {
            // Adds a role of the given type with no contact, so New makes no pContact_S lookup.
            // The work is synchronous and is returned as a completed task, with SuppressReadOnly
            // taken from the caller.
            var r = DocContactRole.New(idDocContactRoleType, int.MinValue);
            r.IsReadOnly = IsReadOnly;
            r.SuppressReadOnly = suppressReadOnly;
            Add(r);
            return Task.FromResult(r);
        }

        internal static DocContactRoleCollection New() => new DocContactRoleCollection();

        internal static DocContactRoleCollection Get(int idDoc)
        {
            var c = new DocContactRoleCollection();
            c.Fetch("pDocContactRole_S", new DataMap { { "IDDoc", idDoc } }, DocContactRole.Get);
            return c;
        }

        internal void Update(int idDoc)
        {
            foreach (var r in this) r.Update(idDoc);
        }

        private DocContactRoleCollection() { }
    }
}
