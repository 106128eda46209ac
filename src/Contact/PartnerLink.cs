/*
 * Extends the base partner link so that a linked contact of the vehicle type is handled as a
 * PartnerVehicleEdit, both when loading an existing link and when building a new one. For other
 * contact types the base behaviour is used. Update saves the linked contact first, then copies its
 * partner ID to the From or To side chosen by Direction, then saves the link row only if the link
 * itself changed.
 */
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Data;
using System;
using System.Linq;
using System.Runtime.Serialization;
using VELVITO.Library.Contact;
using VELVITO.Library.Core;

namespace VELVITO.Library.BELSADEX.Contact
{
    [Serializable()]
    public sealed class PartnerLink : VELVITO.Library.Contact.PartnerLink, ILogChange
    {
        #region Properties and Fields

        #region ContactVOISID

        private static IPropertyInfo<string> ContactVOISIDProperty = RegisterProperty<string>(p => ((PartnerLink)p).ContactVOISID);

        public string ContactVOISID
        {
            get { return ReadProperty(ContactVOISIDProperty); }
            set { SetProperty(ContactVOISIDProperty, value); }
        }

        #endregion

        protected override void LoadContactAsync()
        {
            if (this.IDContactType == (int)ContactTypeEnum.Vehicle)
            {
                this.LoadBasePropertyAsync<Core.Contact, PartnerVehicleEdit>(PartnerLink.ContactProperty, () => PartnerVehicleEdit.GetAsync(this.IDContact));
            }
            else
            {
                base.LoadContactAsync();
            }
        }

        /// <summary>
        /// Both parameters are ignored; this starts the same load as LoadContactAsync.
        /// </summary>
        public override void LoadContact(int idOwner = int.MinValue, bool forB2B = false)
        {
            this.LoadContactAsync();
        }

        /// <summary>
        /// A new vehicle gets its owner set from IDPartnerTo, or -1 when IDPartnerTo is unset
        /// (int.MinValue), and has the partner type from the criteria preselected. Other contact
        /// types are left to the base, which returns before the selection step.
        /// </summary>
        protected override void LoadContactNew(PartnerLink.Criteria criteria)
        {
            Core.Contact contact = null;
            if (IDContactType == (int)ContactTypeEnum.Vehicle)
            {
                contact = PartnerVehicleEdit.New(null, criteria.IDPartnerType);
                ((PartnerVehicleEdit)contact).PartnerVehicleLink.SetOwner(this.IDPartnerTo != int.MinValue ? this.IDPartnerTo : -1);
            }
            else
            {
                base.LoadContactNew(criteria);
                return;
            }

            ((IPartner)contact).PartnerCollection.First(p => p.IDObjectType == criteria.IDPartnerType).Selected = true;

            this.LoadProperty(PartnerLink.ContactProperty, contact);
        }

        #region Customs

        /// <summary>
        /// True only for a vehicle whose contact is already loaded and whose stored owner differs
        /// from IDPartnerTo. The FieldHasValue check keeps the getter from reading Contact before
        /// it has been loaded.
        /// </summary>
        public bool IsVehicleAnotherOwner
        {
            get
            {
                return (
                    this.IDContactType == (int)ContactTypeEnum.Vehicle 
                    && this.FieldManager.FieldHasValue(PartnerLink.ContactProperty) 
                    && ((PartnerVehicleEdit)this.Contact).PartnerVehicleLink.IDPartnerOwner != this.IDPartnerTo
                    );
            }
        }

        #endregion

        public LogType LogType
        {
            get { return LogType.Change; }
        }

        #endregion

        #region Data Access

        internal static PartnerLink New(int idPartner, int idPartnerLinkType, int idPartnerLink, PartnerLinkDirection direction, int idPartnerType, int idContactType, int idOwner)
        {
            PartnerLink obj = new PartnerLink();
            obj.Create(new VELVITO.Library.Contact.PartnerLink.Criteria(idPartner, idPartnerLinkType, idPartnerLink, direction, idPartnerType, idContactType, idOwner));
            return obj;
        }

        internal static PartnerLink Get(DataMap map)
        {
            return new PartnerLink(map);
        }

        #endregion

        #region Constructors

        private PartnerLink(DataMap map) : base(map) { }
        private PartnerLink() { }

        #endregion


        #region Serialization

        private PartnerLink(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion

        #region Data Access

        /// <summary>
        /// The contact is saved before the link so that its partner entries have IDs. A new vehicle
        /// link first makes IDPartnerTo the vehicle's owner. The link row is written only when the
        /// link itself is dirty, so changes that exist only in the contact do not rewrite it.
        /// </summary>
        public override void Update()
        {
            if (!this.IsDirty)
            {
                return;
            }

            if (this.IDContactType == (int)ContactTypeEnum.Vehicle && this.IsNew)
            {
                ((PartnerVehicleEdit)this.Contact).PartnerVehicleLink.IDPartnerOwner = this.IDPartnerTo;
            }

            this.Contact.Update();

            // Throws if the contact has no partner entry of IDPartnerType.
            var idPartner = ((IPartner)this.Contact).PartnerCollection.First(p => p.IDObjectType == this.IDPartnerType).IDPartner;
            if (this.Direction == PartnerLinkDirection.To)
            {
                this.LoadProperty(PartnerLink.IDPartnerToProperty, idPartner);
            }
            else
            {
                this.LoadProperty(PartnerLink.IDPartnerFromProperty, idPartner);
            }

            this.LoadProperty(PartnerLink.IDContactProperty, this.Contact.IDContact);

            if (this.IsSelfDirty)
            {
                base.Update("pPartnerLink_BELSADEX_I");
            }

            this.MarkOld();
        }

        #endregion

    }
}
