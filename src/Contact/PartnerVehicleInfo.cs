/*
 * Represents one vehicle linked to a partner as a read-only business object built on
 * ContactVehicleInfo, with values held in registered properties. Instances come from New, which
 * copies a partner id, contact id, SPZ and selection flag from a private Criteria object into the
 * fields, or from Get, which fills the fields from a DataMap and marks the object old. The
 * contact, the partner edit object and the wheel-store collection load lazily. Their getters start
 * an asynchronous fetch and return the field as it stands, while the matching Ensure methods await
 * the same fetch and then raise a change notification. OnPropertyChanged marks a loaded contact or
 * partner read-only when a change is reported under its name.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using BRATEREX.Library.BELSADEX.Properties;
using VELVITO.Library.Contact;
using VELVITO.Library.Store;

namespace VELVITO.Library.BELSADEX.Contact
{
    [Serializable]
    public class PartnerVehicleInfo : ContactVehicleInfo
    {
        #region Business Methods

        /// <summary>
        /// Has no setter. Create fills it, and objects from Get receive it through FetchValues.
        /// </summary>
        private static readonly IPropertyInfo<int> IDPartnerProperty = RegisterProperty<int>(p => ((PartnerVehicleInfo)p).IDPartner);
        /// <summary>
        /// ID partnera
        /// </summary>
        public int IDPartner
        {
            get
            {
                return ReadProperty(IDPartnerProperty);
            }
        }

        /// <summary>
        /// The only property of this class with a public setter. It uses SetProperty, unlike the
        /// LoadProperty calls in Create.
        /// </summary>
        private static readonly IPropertyInfo<bool> IsSelectedProperty = RegisterProperty<bool>(p => ((PartnerVehicleInfo)p).IsSelected);
        public bool IsSelected
        {
            get { return ReadProperty(IsSelectedProperty); }
            set { SetProperty(IsSelectedProperty, value); }
        }

        private static readonly IPropertyInfo<int> VehicleStoredCountProperty = RegisterProperty<int>(p => ((PartnerVehicleInfo)p).VehicleStoredCount, Resources.PartnerVehicleInfo_VehicleStoredCount);
        /// <summary>
        /// Počet vozidel
        /// </summary>
        public int VehicleStoredCount
        {
            get
            {
                // Int32.MinValue serves as the empty marker and is reported as 0. For example, a
                // stored Int32.MinValue yields 0, and a stored 3 yields 3.
                int retValue = ReadProperty(VehicleStoredCountProperty);
                if (retValue == Int32.MinValue) return 0;
                return retValue;
            }
        }

        private static readonly IPropertyInfo<DateTime> VehicleStoredDateProperty = RegisterProperty<DateTime>(p => ((PartnerVehicleInfo)p).VehicleStoredDate, Resources.PartnerVehicleInfo_VehicleStoredDate);
        /// <summary>
        /// Datum uložení
        /// </summary>
        public DateTime? VehicleStoredDate
        {
            get
            {
                // DateTime.MinValue stands for no date and is turned into null. LastOrderOutDate
                // below returns its raw value, MinValue included.
                DateTime retValue = ReadProperty(VehicleStoredDateProperty);
                if (retValue == DateTime.MinValue)
                return null;

                return retValue;
            }
        }

        private static readonly IPropertyInfo<string> NoteProperty = RegisterProperty<string>(p => ((PartnerVehicleInfo)p).Note, Resources.PartnerVehicleEdit_Note);
        /// <summary>
        /// Poznámka
        /// </summary>
        public string Note
        {
            get { return ReadProperty(NoteProperty); }
        }

        private static readonly IPropertyInfo<DateTime> LastOrderOutDateProperty = RegisterProperty<DateTime>(p => ((PartnerVehicleInfo)p).LastOrderOutDate, Resources.PartnerVehicleInfo_LastOrderOutDate);
        /// <summary>
        /// Datum posledního výdejového dokladu
        /// </summary>
        public DateTime LastOrderOutDate
        {
            get { return ReadProperty(LastOrderOutDateProperty); }
        }

        private static readonly IPropertyInfo<ContactVehicle> ContactProperty = RegisterProperty<ContactVehicle>(p => ((PartnerVehicleInfo)p).Contact);
        /// <summary>
        /// Kontaktní osoba
        /// </summary>
        public ContactVehicle Contact
        {
            get
            {
                // Starts the fetch without waiting and returns the current field value, so the
                // first read can come back empty before the contact arrives.
                if (ShouldLoadPropertyAsync(ContactProperty))
                    LoadPropertyAsync(ContactProperty, () => ContactVehicle.GetAsync(IDContact));
                return ReadProperty(ContactProperty);
            }
        }

        /// <summary>
        /// Use this instead of the Contact getter when the contact must be present before
        /// continuing. It fetches by IDContact, stores the result with LoadProperty and raises a
        /// change notification for it.
        /// </summary>
        public async Task<ContactVehicle> EnsureContactLoaded()
        {
            if (ShouldLoadPropertyAsync(ContactProperty))
            {
                // The fetch runs inside the BusyBlock scope, which is disposed even if GetAsync
                // throws.
                using (BusyBlock)
                {
                    var contact = await ContactVehicle.GetAsync(IDContact);
                    LoadProperty(ContactProperty, contact);
                    OnPropertyChanged(ContactProperty);
                }
            }

            return ReadProperty(ContactProperty);
        }

        private static readonly IPropertyInfo<PartnerVehicleEdit> PartnerProperty = RegisterProperty<PartnerVehicleEdit>(p => ((PartnerVehicleInfo)p).Partner);
        /// <summary>
        /// Partner
        /// </summary>
        public PartnerVehicleEdit Partner
        {
            get
            {
                // Same lazy pattern as Contact. The PartnerVehicleEdit is also looked up by
                // IDContact.
                if (ShouldLoadPropertyAsync(PartnerProperty))
                    LoadPropertyAsync(PartnerProperty, () => PartnerVehicleEdit.GetAsync(IDContact));
                return ReadProperty(PartnerProperty);
            }
        }

        /// <summary>
        /// Awaitable form of the Partner getter. When ShouldLoadPropertyAsync reports a load is
        /// needed, it awaits the fetch, loads the field and raises a change notification. It then
        /// returns whatever the field holds.
        /// </summary>
        public async Task<PartnerVehicleEdit> EnsurePartnerLoadedAsync()
        {
            if (ShouldLoadPropertyAsync(PartnerProperty))
            {
                using (BusyBlock)
                {
                    var partner = await PartnerVehicleEdit.GetAsync(IDContact);
                    this.LoadProperty(PartnerProperty, partner);
                    this.OnPropertyChanged(PartnerProperty);
                }
            }

            return ReadProperty(PartnerProperty);
        }

        public Task<PartnerVehicleEdit> ReloadPartnerAsync()
        {
            // Clears the cached partner to default before delegating to EnsurePartnerLoadedAsync,
            // whose check then decides whether to fetch a fresh copy.
            LoadProperty(PartnerProperty, default);
            return EnsurePartnerLoadedAsync();
        }

        private static readonly IPropertyInfo<VehicleWheelStoreCollection> VehicleWheelStoreCollectionProperty = RegisterProperty<VehicleWheelStoreCollection>(p => ((PartnerVehicleInfo)p).VehicleWheelStoreCollection);
        /// <summary>
        /// Kol. sady dle RZ
        /// </summary>
        public VehicleWheelStoreCollection VehicleWheelStoreCollection
        {
            get
            {
                // The collection is keyed by the signed-in user's IDOwner and IDBranch plus
                // IDContact, so the same vehicle can yield different results for different users.
                if (ShouldLoadPropertyAsync(VehicleWheelStoreCollectionProperty))
                    LoadPropertyAsync(VehicleWheelStoreCollectionProperty, () => VehicleWheelStoreCollection.GetAsync(ApplicationContext.User.Identity.IDOwner, ApplicationContext.User.Identity.IDBranch, IDContact));
                return ReadProperty(VehicleWheelStoreCollectionProperty);
            }
        }

        public async Task<VehicleWheelStoreCollection> EnsureVehicleWheelStoreCollectionLoaded()
        {
            if (ShouldLoadPropertyAsync(VehicleWheelStoreCollectionProperty))
            {
                using (BusyBlock)
                {
                    // Uses the same three keys as the getter, so both paths load the same
                    // collection.
                    var vehicleWheelStoreCollection = await VehicleWheelStoreCollection.GetAsync(ApplicationContext.User.Identity.IDOwner, ApplicationContext.User.Identity.IDBranch, IDContact);
                    LoadProperty(VehicleWheelStoreCollectionProperty, vehicleWheelStoreCollection);
                    OnPropertyChanged(VehicleWheelStoreCollectionProperty);
                }
            }

            return ReadProperty(VehicleWheelStoreCollectionProperty);
        }

        /// <summary>
        /// Calls the base first, then matches on the literal names "Contact" and "Partner".
        /// Renaming either property without updating these strings stops the read-only marking.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == "Contact")
            {
                // FieldHasValue guards against reading a field that has not been loaded yet,
                // before setting IsReadOnly on it.
                if (FieldManager.FieldHasValue(ContactProperty))
                    ReadProperty(ContactProperty).IsReadOnly = true;
            }
            else if (propertyName == "Partner")
            {
                if (FieldManager.FieldHasValue(PartnerProperty))
                    ReadProperty(PartnerProperty).IsReadOnly = true;
            }
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Builds an object from explicit values. Unlike Get, it does not call MarkOld.
        /// </summary>
        internal static PartnerVehicleInfo New(
            int idPartner, 
            int idContact,
            string spz, 
            bool isSelected)
        {
            var item = new PartnerVehicleInfo();
            // Routes the values through Criteria, so Create receives them as one object.
            item.Create(new Criteria(idPartner, idContact, spz, isSelected));
            return item;
        }

        /// <summary>
        /// Builds an object from a data row. The private constructor calls Fetch.
        /// </summary>
        internal static PartnerVehicleInfo Get(DataMap dataMap)
        {
            return new PartnerVehicleInfo(dataMap);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Private, so callers outside the class must go through New or Get.
        /// </summary>
        private PartnerVehicleInfo()
        { /* require use of factory methods */ }

        private PartnerVehicleInfo(DataMap dataMap)
        {
            Fetch(dataMap);
        }

        /// <summary>
        /// Needed for deserialization because the class is marked Serializable.
        /// </summary>
        private PartnerVehicleInfo(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region Data Access

        /// <summary>
        /// Carries the four creation values. Its setters are private and use LoadProperty, so the
        /// values are fixed once the constructor has run.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            #region Business Methods

            private static readonly IPropertyInfo<int> IDPartnerProperty = RegisterProperty<int>(p => p.IDPartner);
            /// <summary>
            /// ID partnera
            /// </summary>
            public int IDPartner
            {
                get
                {
                    return ReadProperty(IDPartnerProperty);
                }
                private set
                {
                    LoadProperty(IDPartnerProperty, value);
                }
            }

            private static readonly IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
            /// <summary>
            /// ID kontaktu
            /// </summary>
            public int IDContact
            {
                get
                {
                    return ReadProperty(IDContactProperty);
                }
                private set
                {
                    LoadProperty(IDContactProperty, value);
                }
            }

            private static readonly IPropertyInfo<string> SPZProperty = RegisterProperty<string>(p => p.SPZ);
            /// <summary>
            /// SPZ
            /// </summary>
            public string SPZ
            {
                get
                {
                    return ReadProperty(SPZProperty);
                }
                private set
                {
                    LoadProperty(SPZProperty, value);
                }
            }

            private static readonly IPropertyInfo<bool> IsSelectedProperty = RegisterProperty<bool>(p => p.IsSelected);
            public bool IsSelected
            {
                get { return ReadProperty(IsSelectedProperty); }
                private set { LoadProperty(IsSelectedProperty, value); }
            }

            #endregion

            public Criteria(int idPartner, int idContact, string spz, bool isSelected)
            {
                this.IDPartner = idPartner;
                this.IDContact = idContact;
                this.SPZ = spz;
                this.IsSelected = isSelected;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }
        }

        /// <summary>
        /// IDContact and SPZ are stored in the properties declared on ContactVehicleInfo. IDPartner
        /// and IsSelected go into this class's own fields.
        /// </summary>
        private void Create(Criteria criteria)
        {
            LoadProperty(IDPartnerProperty, criteria.IDPartner);
            LoadProperty(ContactVehicleInfo.IDContactProperty, criteria.IDContact);
            LoadProperty(ContactVehicleInfo.SPZProperty, criteria.SPZ);
            LoadProperty(IsSelectedProperty, criteria.IsSelected);
        }

        private void Fetch(DataMap dataMap)
        {
            // Reads the field values from the DataMap first, then marks the object old.
            this.FetchValues(dataMap);
            this.MarkOld();
        }

        #endregion
    }
}
