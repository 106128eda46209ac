/*
 * Edits a company contact on top of the shared contact base, adding identification and tax
 * numbers, country, address and a phone list. Create sets the object type to 1005 and an empty
 * phone list before it calls the base creation. Fetch loads the company row through
 * pContactCompanyEdit_S and then loads the phones by the IDContact that the row supplied. Update
 * writes only the company's own fields through pContactCompanyEdit_IU and leaves the phone list
 * alone.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;

namespace VELVITO.Library.Contact
{
    /// <summary>
    /// A company contact: registration and tax numbers, country, address and phones
    /// (pContactCompanyEdit_S, pContactCompanyEdit_IU).
    /// </summary>
    [Serializable]
    public class ContactCompanyEdit : Core.Contact
    {
        /// <summary>
        /// Create stamps this object type id on a new company.
        /// </summary>
        public const int ObjectTypeCompany = 1005;

        private static readonly IPropertyInfo<string> NumIDProperty = RegisterProperty<string>(p => ((ContactCompanyEdit)p).NumID);
        public string NumID
        {
            get { return ReadProperty(NumIDProperty); }
            set { SetProperty(NumIDProperty, value); }
        }

        private static readonly IPropertyInfo<string> NumTaxProperty = RegisterProperty<string>(p => ((ContactCompanyEdit)p).NumTax);
        public string NumTax
        {
            get { return ReadProperty(NumTaxProperty); }
            set { SetProperty(NumTaxProperty, value); }
        }

        private static readonly IPropertyInfo<int> IDCountryProperty = RegisterProperty<int>(p => ((ContactCompanyEdit)p).IDCountry);
        public int IDCountry
        {
            get { return ReadProperty(IDCountryProperty); }
            set { SetProperty(IDCountryProperty, value); }
        }

        private static readonly IPropertyInfo<string> StreetProperty = RegisterProperty<string>(p => ((ContactCompanyEdit)p).Street);
        public string Street
        {
            get { return ReadProperty(StreetProperty); }
            set { SetProperty(StreetProperty, value); }
        }

        private static readonly IPropertyInfo<string> HouseNumProperty = RegisterProperty<string>(p => ((ContactCompanyEdit)p).HouseNum);
        public string HouseNum
        {
            get { return ReadProperty(HouseNumProperty); }
            set { SetProperty(HouseNumProperty, value); }
        }

        private static readonly IPropertyInfo<string> CityProperty = RegisterProperty<string>(p => ((ContactCompanyEdit)p).City);
        public string City
        {
            get { return ReadProperty(CityProperty); }
            set { SetProperty(CityProperty, value); }
        }

        private static readonly IPropertyInfo<string> ZipProperty = RegisterProperty<string>(p => ((ContactCompanyEdit)p).Zip);
        public string Zip
        {
            get { return ReadProperty(ZipProperty); }
            set { SetProperty(ZipProperty, value); }
        }

        /// <summary>
        /// The three false metadata flags keep the phone list out of the property mapping for
        /// fetch, insert and update; Create and Fetch fill it explicitly.
        /// </summary>
        private static readonly IPropertyInfo<ContactPhoneCollection> ContactPhoneCollectionProperty = RegisterProperty<ContactPhoneCollection>(p => ((ContactCompanyEdit)p).ContactPhoneCollection,
            new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public ContactPhoneCollection ContactPhoneCollection => ReadProperty(ContactPhoneCollectionProperty);

        protected ContactCompanyEdit() { }

        protected ContactCompanyEdit(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Create is hidden with new rather than overridden, so a call made through the base type
        /// reaches base.Create directly and skips the type and phone setup.
        /// </summary>
        protected new void Create()
        {
            // The type and the phone list are set before base.Create runs.
            LoadProperty(IDObjectTypeProperty, ObjectTypeCompany);
            LoadProperty(ContactPhoneCollectionProperty, ContactPhoneCollection.New());
            base.Create();
        }

        protected virtual void Fetch(ContactCompany.FetchCriteria criteria)
        {
            Fetch("pContactCompanyEdit_S", criteria);
            // This must follow the row fetch, because IDContact is read from the loaded row; the
            // new list replaces whatever the property held before.
            LoadProperty(ContactPhoneCollectionProperty, ContactPhoneCollection.Get(IDContact));
        }

        /// <summary>Writes the company row when it changed; a new company gets its IDContact here.</summary>
        public override void Update()
        {
            // Only the company's own changes trigger a write. MarkOld runs in every case, so an
            // unchanged object is also marked as saved.
            if (IsSelfDirty)
                UpdateContact("pContactCompanyEdit_IU");
            MarkOld();
        }
    }
}
