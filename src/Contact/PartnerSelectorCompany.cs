/*
 * Holds one row of a company search result. A row is either loaded from a stored-procedure row and
 * marked old, or is the blank new row that the parent collection appends. ResultState is worked
 * out from IsNew and from whether IDPartner still holds Int32.MinValue, and Icon is chosen from
 * ResultState. ExistingPartner, ContactAsPartner and NewAsPartner each end with the row holding a
 * partner id and return it. The last two read IDObjectType from the parent
 * PartnerSelectorCompanyCollection, so they need the row to sit in such a collection.
 */
#region

using System;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using BRATEREX.Library.Properties;
using VELVITO.Library.Common;
using VELVITO.Library.Contact;

#endregion

namespace VELVITO.Library.BELSADEX.Contact
{
    /// <summary>
    /// Entita z uložených procedur reprezentující výstupy z dotupu k vyhledávání firemních phonebooků gpd
    /// </summary>
    [Serializable]
    public sealed class PartnerSelectorCompany : AvalancheX.BusinessBase<PartnerSelectorCompany>
    {
        #region Vlastnosti

        /// <summary>
        /// Id partnera z naší databáze - pokud partner neexistuje, pole
        /// je prázdné 
        /// </summary>
        public int IDPartner
        {
            // Callers can only read IDPartner; it changes only through SetProperty inside
            // ContactAsPartner and NewAsPartner. ResultState treats Int32.MinValue as "no
            // partner".
            get { return ReadProperty<int>(IDPartnerProperty); }
        }

        /// <summary>
        /// Id kontaktu
        /// </summary>
        public int IDContact
        {
            // Read-only to callers; NewAsPartner overwrites it with the saved partner's contact
            // id.
            get { return ReadProperty<int>(IDContactProperty); }
        }

        /// <summary>
        /// Název partnera
        /// </summary>
        public string Name
        {
            // The editable text properties go through SetProperty; NewAsPartner instead fills some
            // of them with LoadProperty.
            get { return ReadProperty(NameProperty); }
            set { SetProperty(NameProperty, value); }
        }

        /// <summary>
        /// IČO
        /// </summary>
        public string NumID
        {
            get { return ReadProperty(NumIDProperty); }
            set { SetProperty(NumIDProperty, value); }
        }

        /// <summary>
        /// DIČ
        /// </summary>
        public string NumTax
        {
            get { return ReadProperty(NumTaxProperty); }
            set { SetProperty(NumTaxProperty, value); }
        }

        /// <summary>
        /// Obec
        /// </summary>
        public string City
        {
            get { return ReadProperty(CityProperty); }
            set { SetProperty(CityProperty, value); }
        }

        /// <summary>
        /// Ulice
        /// </summary>
        public string Street
        {
            get { return ReadProperty(StreetProperty); }
            set { SetProperty(StreetProperty, value); }
        }

        /// <summary>
        /// Číslo popisné
        /// </summary>
        public string HouseNum
        {
            get { return ReadProperty(HouseNumProperty); }
            set { SetProperty(HouseNumProperty, value); }
        }

        /// <summary>
        /// PSČ
        /// </summary>
        public string ZIP
        {
            get { return ReadProperty(ZIPProperty); }
            set { SetProperty(ZIPProperty, value); }
        }

        /// <summary>
        /// Telefon
        /// </summary>
        public string Phone
        {
            get { return ReadProperty(PhoneProperty); }
            set { SetProperty(PhoneProperty, value); }
        }

        /// <summary>
        /// E-mail
        /// </summary>
        public string Email
        {
            get { return ReadProperty(EmailProperty); }
            set { SetProperty(EmailProperty, value); }
        }

        /// <summary>
        /// Stav výsledku vyhledávání
        /// </summary>
        public PartnerSelector.ResultState ResultState
        {
            // New rows give None. Old rows whose IDPartner is int.MinValue give ContactExistsOnly,
            // and all other old rows give ContactAndPartnerExists. Example: a fetched row with no
            // partner shows ContactExistsOnly, and once ContactAsPartner stores a new id it shows
            // ContactAndPartnerExists.
            get
            {
                PartnerSelector.ResultState resultState;
                if (IsNew)
                {
                    resultState = PartnerSelector.ResultState.None;
                }
                else if (!IsNew && ReadProperty<int>(IDPartnerProperty) == int.MinValue)
                {
                    resultState = PartnerSelector.ResultState.ContactExistsOnly;
                }
                else
                {
                    resultState = PartnerSelector.ResultState.ContactAndPartnerExists;
                }
                return resultState;
            }
        }

        /// <summary>
        /// Identifikátor ikony podle stavu výsledku
        /// </summary>
        public string Icon
        {
            get
            {
                // The starting value is returned only if ResultState matches none of the three
                // cases below; each defined state has its own icon identifier.
                string icon = "ID:0016";
                switch (ResultState)
                {
                    case PartnerSelector.ResultState.None:
                        icon = "ID:7284";
                        break;
                    case PartnerSelector.ResultState.ContactExistsOnly:
                        icon = "ID:0524";
                        break;
                    case PartnerSelector.ResultState.ContactAndPartnerExists:
                        icon = "ID:0521";
                        break;
                }
                return icon;
            }
        }
        #endregion

        #region Vlastní logika
        
        /// <summary>
        /// Použije existujícího partnera
        /// </summary>
        public int ExistingPartner()
        {            
            // Changes no data. It raises change notifications so that bindings re-read the ids and
            // the state, then returns the partner id that is already loaded.
            OnPropertyChanged("IDPartner");
            OnPropertyChanged("IDContact");
            OnPropertyChanged("ResultState");

            return IDPartner;
        }

        /// <summary>
        /// Přidá kontakt jako partnera
        /// </summary>
        public int ContactAsPartner()
        {
            // Creates a partner for this row's contact. The owner and user come from the current
            // identity, the object type comes from the parent collection, and the currency,
            // payment and pay settings come from the owner's default business conditions. The call
            // returns the new partner id.
            int idPartner = PartnerInsert.Execute(
                ApplicationContext.User.Identity.IDOwner, 
                IDContact, 
                ((PartnerSelectorCompanyCollection)Parent).IDObjectType,
                ApplicationContext.User.Identity.IDUser,
                OwnerSetting.OwnerBizCond_CurrencyDefault(),
                OwnerSetting.OwnerBizCond_PaymentDefault(),
                OwnerSetting.OwnerBizCond_PayDefault()
                );

            // Storing a real id changes ResultState from ContactExistsOnly to
            // ContactAndPartnerExists. IDContact and ResultState are not stored values that
            // SetProperty touches here, so their notifications are raised by hand.
            SetProperty(IDPartnerProperty, idPartner);
            OnPropertyChanged("IDContact");
            OnPropertyChanged("ResultState");

            return IDPartner;
        }

        /// <summary>
        /// Uloží nového partnera a převezme jeho údaje
        /// </summary>
        public int NewAsPartner(Object obj)
        {
            // The object type chosen for the search decides which of the saved company's partners
            // is used below.
            int idObjectType = (Parent as PartnerSelectorCompanyCollection).IDObjectType;

            // obj must be a PartnerCompanyEdit. Its Save result, not obj itself, is read from here
            // on.
            PartnerCompanyEdit saved = ((PartnerCompanyEdit)obj).Save() as PartnerCompanyEdit;
            
            // Takes the first partner in the saved company whose IDObjectType equals the
            // collection's.
            Partner partner = saved.PartnerCollection
                .Where(pc => pc.IDObjectType == idObjectType).FirstOrDefault();

            int idpartner = partner.IDPartner;
            int idcontact = partner.IDContact;

            // Address fields and the phone are copied from the saved company with LoadProperty.
            // The phone is the ContactPhoneCollection entry under the key "LINE". NumID, NumTax
            // and Email are not copied.
            LoadProperty(NameProperty, saved.Name);
            LoadProperty(StreetProperty, saved.Street);
            LoadProperty(HouseNumProperty, saved.HouseNum);
            LoadProperty(CityProperty, saved.City);
            LoadProperty(ZIPProperty, saved.Zip);
            LoadProperty(PhoneProperty, saved.ContactPhoneCollection["LINE"]);

            // The ids are stored before MarkOld so that the row already holds them when it stops
            // counting as new.
            SetProperty(IDPartnerProperty, idpartner);
            SetProperty(IDContactProperty, idcontact);
            MarkOld();

            // IDPartner is now set and the row is no longer new, so it reports partner and contact exist.
            OnPropertyChanged("ResultState");

            return idpartner;
        }
        #endregion

        #region Property metadata

        /// <summary>
        /// IDPartner
        /// </summary>
        private static IPropertyInfo<int> IDPartnerProperty =
            RegisterProperty<int>(p => p.IDPartner, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

        /// <summary>
        /// IDContact
        /// </summary>
        private static IPropertyInfo<int> IDContactProperty =
            RegisterProperty<int>(p => p.IDContact);

        /// <summary>
        /// Název kontaktu
        /// </summary>
        private static IPropertyInfo<string> NameProperty =
            RegisterProperty<string>(p => p.Name, Resources.ContactCompany_Name);

        /// <summary>
        /// IČO
        /// </summary>
        private static IPropertyInfo<string> NumIDProperty =
            RegisterProperty<string>(p => p.NumID, Resources.ContactCompany_NumID);

        /// <summary>
        /// DIČ
        /// </summary>
        private static IPropertyInfo<string> NumTaxProperty =
            RegisterProperty<string>(p => p.NumTax, Resources.ContactCompany_NumTax);

        /// <summary>
        /// Obec
        /// </summary>
        private static IPropertyInfo<string> CityProperty =
            RegisterProperty<string>(p => p.City, Resources.ContactCompany_City);

        /// <summary>
        /// Ulice
        /// </summary>
        private static IPropertyInfo<string> StreetProperty =
            RegisterProperty<string>(p => p.Street, Resources.ContactCompany_Street);

        /// <summary>
        /// Číslo popisné
        /// </summary>
        private static IPropertyInfo<string> HouseNumProperty =
            RegisterProperty<string>(p => p.HouseNum);

        /// <summary>
        /// PSČ
        /// </summary>
        private static IPropertyInfo<string> ZIPProperty =
            RegisterProperty<string>(p => p.ZIP);

        /// <summary>
        /// Phone
        /// </summary>
        private static IPropertyInfo<string> PhoneProperty =
            RegisterProperty<string>(p => p.Phone, Resources.PartnerSelector_Phone);

        /// <summary>
        /// E-mail
        /// </summary>
        private static IPropertyInfo<string> EmailProperty =
            RegisterProperty<string>(p => p.Email, Resources.ContactAddressNet_Value);

        #endregion

        #region CSP Části

        #region Konstruktory

        /// <summary>
        /// For internal factory Create.
        /// </summary>
        internal static PartnerSelectorCompany New()
        {
            // Create only checks validation rules. The row stays new, so its ResultState is None
            // until one of the actions settles it.
            var obj = new PartnerSelectorCompany();
            obj.Create();
            return obj;
        }

        /// <summary>
        /// DataPortal internal method
        /// </summary>
        internal static PartnerSelectorCompany Get(DataMap map)
        {
            // Builds a row from one data row; the constructor fetches it at once.
            return new PartnerSelectorCompany(map);
        }
        private PartnerSelectorCompany(DataMap map)
        {
            Fetch(map);
        }       

        /// <summary>
        /// Private, so rows come only from New or Get.
        /// </summary>
        private PartnerSelectorCompany()
        { }

        /// <summary>
        /// Konstruktor pro deserializaci
        /// </summary>        
        private PartnerSelectorCompany(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
        #endregion

        #region Data Access

        /// <summary>
        /// Validation rules are checked right away, so a blank row shows its rule state before
        /// anything is typed.
        /// </summary>
        private void Create()
        {
            ValidationRules.CheckRules();
        }
        private void Fetch(DataMap map)
        {
            // FetchValues copies the row's columns into the properties. MarkOld then makes the row
            // count as existing, so ResultState is never None for fetched rows.
            FetchValues(map);

            MarkOld();
        }        
        #endregion
        #endregion
    }
}
