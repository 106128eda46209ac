/*
 * Loads one contact's partner roles at one owner as Partner rows and writes back the changed ones.
 * Get fetches rows through pPartner_S, building each with Partner.Get, and keeps the resolved
 * owner so that Update writes under the same owner. Update calls pPartner_IUD for each changed row
 * and passes the returned id to Saved.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;

namespace VELVITO.Library.Contact
{
    /// <summary>
    /// The partner roles a contact may have at an owner (by its contact type), each Selected when the contact has it.
    /// </summary>
    [Serializable]
    public sealed class PartnerCollection : BusinessListBase<PartnerCollection, Partner>
    {
        /// <summary>
        /// The owner resolved once in Get and sent with every row that Update writes.
        /// </summary>
        private int _idOwner;

        private PartnerCollection() { }
        private PartnerCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// The roles of the contact at the owner (int.MinValue: the signed-in owner), narrowed to one partner type when
        /// given; forNew gives the unselected roles of the contact type.
        /// </summary>
        public static PartnerCollection Get(int idContact, int idContactType, int idOwner, int idPartnerType, int idPartnerLinkType, int idPartnerFrom, bool forNew)
        {
            // int.MinValue means no owner was given, so the signed-in user's owner is used, both
            // for the fetch and later for Update.
            var list = new PartnerCollection { _idOwner = idOwner != int.MinValue ? idOwner : ApplicationContext.User.Identity.IDOwner };
            list.Fetch("pPartner_S", new DataMap
            {
                { "IDContact", idContact },
                { "IDContactType", idContactType },
                { "IDOwner", list._idOwner },
                { "IDPartnerType", idPartnerType },
                { "ForNew", forNew }
            }, Partner.Get, -1);
            return list;
        }

        public int IDContact
        {
            // Write-only. Each row sends its own IDContact in Update, so every row must carry the
            // contact's id before that call.
            set { foreach (var p in this) p.IDContact = value; }
        }

        /// <summary>Writes the changed roles (pPartner_IUD); a new role that is not selected is not written.</summary>
        public void Update()
        {
            var persister = ServiceProvider.GetService<IPersister>();
            foreach (var p in this)
            {
                // Skips unchanged rows and new roles left unselected, so just showing a contact
                // type's roles writes nothing. An existing role that was unselected is still
                // written, with Selected false.
                if (!p.IsDirty || (p.IsNew && !p.Selected)) continue;
                var map = new DataMap(6)
                {
                    { "IDContact", p.IDContact },
                    { "IDObjectType", p.IDObjectType },
                    { "IDOwner", _idOwner },
                    { "Selected", p.Selected },
                    { "IDUser", ApplicationContext.User.Identity.IDUser },
                    { ("IDPartner", typeof(int)), p.IDPartner }
                };
                persister.Execute("pPartner_IUD", map);
                // The id read back from the map after Execute is loaded into the row, which is
                // then marked as stored, not new.
                p.Saved((int)map["IDPartner"]);
            }
        }
    }

    /// <summary>A partner role of a contact.</summary>
    [Serializable]
    public sealed class Partner : BusinessBase<Partner>
    {
        private static readonly IPropertyInfo<int> IDPartnerProperty = RegisterProperty<int>(p => p.IDPartner);
        public int IDPartner => ReadProperty(IDPartnerProperty);

        private static readonly IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
        public int IDContact
        {
            get => ReadProperty(IDContactProperty);
            internal set => LoadProperty(IDContactProperty, value);
        }

        private static readonly IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType);
        public int IDObjectType => ReadProperty(IDObjectTypeProperty);

        private static readonly IPropertyInfo<bool> SelectedProperty = RegisterProperty<bool>(p => p.Selected);
        public bool Selected
        {
            get => ReadProperty(SelectedProperty);
            set => SetProperty(SelectedProperty, value);
        }

        private Partner() { }
        private Partner(SerializationInfo info, StreamingContext context) : base(info, context) { }

        internal static Partner Get(DataMap row)
        {
            var p = new Partner();
            p.FetchValues(row);
            // A row with an id is a stored role. One without an id (int.MinValue) is only marked
            // clean, so it is written only after a change such as selecting it.
            if (p.IDPartner != int.MinValue) p.MarkOld(); else p.MarkClean();
            return p;
        }

        internal void Saved(int idPartner)
        {
            LoadProperty(IDPartnerProperty, idPartner);
            MarkOld();
        }
    }
}
