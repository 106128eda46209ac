/*
 * Searches company records for a given object type, selection mode, NumID and country, and holds
 * one PartnerSelectorCompany per result. Fetch first copies the criteria into fields. If the
 * country is unset or NumID is empty it stops with an empty list; otherwise it loads rows for the
 * current owner and appends one blank new row. OnGetState and OnSetState carry those fields across
 * serialization, so IDObjectType is still there when rows read it through Parent. The static Get
 * and GetAsync methods fetch directly on the server or go through DataPortal, passing a Criteria
 * that holds the four search values.
 */
#region

using System;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Transport.Client;

#endregion

namespace VELVITO.Library.BELSADEX.Contact
{
    /// <summary>
    /// Entita z uložených procedur reprezentující výstupy z dotupu k vyhledávání firemních phonebooků gpd
    /// </summary>
    [Serializable]
    public sealed class PartnerSelectorCompanyCollection : AvalancheX.BusinessListBase<PartnerSelectorCompanyCollection, PartnerSelectorCompany>
    {
        #region Vlastnosti

        /// <summary>
        /// Typ partnera v naší databázi
        /// </summary>
        private int _idObjectType;
        /// <summary>
        /// Rows read this through Parent in ContactAsPartner and NewAsPartner; it is set only by
        /// Fetch or by OnSetState.
        /// </summary>
        public int IDObjectType
        {
            get { return _idObjectType; }
        }

        /// <summary>
        /// Mód výběru
        /// </summary>
        private int _mode;

        /// <summary>
        /// IČ organizace je defaultně
        /// </summary>
        private string _numID;

        /// <summary>
        /// Default country, 
        /// </summary>
        private int _idCountry;
        /// <summary>
        /// Set only by Fetch or OnSetState. Int32.MinValue here means Fetch loaded nothing.
        /// </summary>
        public int IDCountry
        {
            get { return _idCountry; }
        }
        #endregion

        #region Vlastní rozšíření logiky

        /// <summary>
        /// Přidání řádku
        /// </summary>
        /// <returns>Nová instance přidaná do kolekce</returns>
        private PartnerSelectorCompany AddItem()
        {
            // The blank row starts with the searched NumID. It is new, so its ResultState is None.
            var item = PartnerSelectorCompany.New();
            item.NumID = _numID;

            Add(item);
            return item;
        }
        #endregion       
        #region CSP Části

        #region Static methods

        /// <summary>
        /// Načtení existující kolekce.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<PartnerSelectorCompanyCollection>> callback, int idObjectType, PartnerSelector.SelectionMode mode,
                               string numID, int idCountry)
        {
            // Callback variant; it always goes through DataPortal, which passes its result to the
            // callback.
            var criteria = new Criteria(idObjectType, mode, numID, idCountry);
            DataPortal.BeginFetch(criteria, callback);
        }

        /// <summary>
        /// Načtení existující kolekce.
        /// </summary>
        public static PartnerSelectorCompanyCollection Get(int idObjectType, PartnerSelector.SelectionMode mode, string numID, int idCountry)
        {
            // Synchronous variant; it wraps the arguments in Criteria and uses the private Get
            // below.
            return Get(new Criteria(idObjectType, mode, numID, idCountry));
        }

        /// <summary>
        /// Načtení existující kolekce.
        /// </summary>
        private static PartnerSelectorCompanyCollection Get(Criteria criteria)
        {
            // On the server Fetch is called directly; elsewhere DataPortal.Fetch sends the same
            // criteria.
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
            {
                var result = new PartnerSelectorCompanyCollection();
                result.Fetch(criteria);
                return result;
            }
            return DataPortal.Fetch<PartnerSelectorCompanyCollection>(criteria);
        }

        /// <summary>
        /// Načtení existující kolekce.
        /// </summary>
        public static System.Threading.Tasks.Task<PartnerSelectorCompanyCollection> GetAsync(int idObjectType, PartnerSelector.SelectionMode mode, string numID, int idCountry)
        {
            // Wraps the arguments in Criteria for the private GetAsync below.
            return GetAsync(new Criteria(idObjectType, mode, numID, idCountry));
        }

        /// <summary>
        /// Načtení existující kolekce.
        /// </summary>
        private static System.Threading.Tasks.Task<PartnerSelectorCompanyCollection> GetAsync(Criteria criteria)
        {
            // On the server the fetch runs on the thread pool through Task.Run. Elsewhere
            // DataPortal.FetchAsync does it, and the same criteria go to both.
            return AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server
                ? System.Threading.Tasks.Task.Run(() =>
                {
                    var result = new PartnerSelectorCompanyCollection();
                    result.Fetch(criteria);
                    return result;
                })
                : DataPortal.FetchAsync<PartnerSelectorCompanyCollection>(criteria);
        }
        #endregion

        #region Konstruktory

        /// <summary>Defaultní konstruktor</summary>
        private PartnerSelectorCompanyCollection()
        { /* Použijte "Get" */ }

        /// <summary>Jediný konstruktor pro deserialization po přenosu mezi klientem a aplikačním serverem</summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Streaming context</param>
        private PartnerSelectorCompanyCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
        #endregion

        #region Data Access

        /// <summary>
        /// The four fields are added after the base state. Their names must match the ones
        /// OnSetState looks for.
        /// </summary>
        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);
            info.AddValue("_idObjectType", _idObjectType);
            info.AddValue("_mode", _mode);
            info.AddValue("_numID", _numID);
            info.AddValue("_idCountry", _idCountry);
        }

        /// <summary>
        /// The name set is read before the base state is restored. Each field is set only if its
        /// name is present, so a missing entry leaves that field at its default.
        /// </summary>
        protected override void OnSetState(SerializationInfo info)
        {
            var names = info.GetNameSet();
            base.OnSetState(info);

            if (names.Contains("_idObjectType"))
                _idObjectType = info.GetValue<int>("_idObjectType");
            if (names.Contains("_mode"))
                _mode = info.GetValue<int>("_mode");
            if (names.Contains("_numID"))
                _numID = info.GetValue<string>("_numID");
            if (names.Contains("_idCountry"))
                _idCountry = info.GetValue<int>("_idCountry");            
        }

        /// <summary>
        /// Zavolá DataPortal pro načtení
        /// </summary>
        /// <param name="criteria">Parametry na načtení kolekce</param>
        private void Fetch(Criteria criteria)
        {
            //Načtení state
            _idObjectType = criteria.IDObjectType;
            // Mode is kept as an int and is not used again in the code here.
            _mode = (int)criteria.Mode;
            _numID = criteria.NumID;
            _idCountry = criteria.IDCountry;

            // Example: an idCountry of Int32.MinValue or a numID of "" returns an empty collection
            // with no blank row. IDObjectType is still set, because the fields were filled above.
            if (_idCountry == Int32.MinValue || String.IsNullOrEmpty(_numID))
                return;

            // The owner comes from the current identity. Each result row becomes a
            // PartnerSelectorCompany through Get and is therefore marked old.
            Fetch("xPartnerSelectorCompany_S", new DataMap { { "IDOwner", AvalancheX.ApplicationContext.User.Identity.IDOwner }, 
                { "IDObjectType", _idObjectType }, { "IDCountry", _idCountry }, { "NumID", _numID }}, (data) => { return PartnerSelectorCompany.Get(data); });

            // The blank row is appended after all fetched rows, so it is always last.
            AddItem();
        }
        #endregion

        #region DataPortal server side
        
        /// <summary>
        /// Čtení z DataPortal
        /// </summary>
        /// <param name="criteria"></param>        
        protected override void DataPortalFetch(Object criteria)
        {
            // Server-side entry point. Any criteria that is not a Criteria fails the cast with
            // InvalidCastException.
            Fetch((Criteria)criteria);
        }
        #endregion

        #region Kriteria

        /// <summary>
        /// Kriteria načtení entity
        /// </summary>
        [Serializable]
        public sealed class Criteria : AvalancheX.CriteriaBase<Criteria>
        {
            #region Vlastnosti

            /// <summary>
            /// IDObjectType
            /// </summary>
            public int IDObjectType
            {
                get { return ReadProperty<int>(IDObjectTypeProperty); }
                private set { LoadProperty<int>(IDObjectTypeProperty, value); }
            }

            /// <summary>
            /// Mod pro načtení selekce
            /// </summary>
            public PartnerSelector.SelectionMode Mode
            {
                get { return ReadProperty<PartnerSelector.SelectionMode>(ModeProperty); }
                private set { LoadProperty<PartnerSelector.SelectionMode>(ModeProperty, value); }
            }

            /// <summary>
            /// IČO pro načtení selekce
            /// </summary>
            public string NumID
            {
                get { return ReadProperty<string>(NumIDProperty); }
                private set { LoadProperty<string>(NumIDProperty, value); }
            }

            /// <summary>
            /// Fetch treats Int32.MinValue as "no country" and then loads nothing.
            /// </summary>
            public int IDCountry
            {
                get { return ReadProperty<int>(IDCountryProperty); }
                private set { LoadProperty<int>(IDCountryProperty, value); }
            }
            #endregion
            #region Property metadata

            /// <summary>
            /// IDObjectType
            /// </summary>
            private static IPropertyInfo<int> IDObjectTypeProperty =
                RegisterProperty<int>(p => p.IDObjectType);

            /// <summary>
            /// Mode
            /// </summary>
            private static IPropertyInfo<PartnerSelector.SelectionMode> ModeProperty =
                RegisterProperty<PartnerSelector.SelectionMode>(p => p.Mode);

            /// <summary>
            /// IČO
            /// </summary>
            private static IPropertyInfo<string> NumIDProperty =
                RegisterProperty<string>(p => p.NumID);

            private static IPropertyInfo<int> IDCountryProperty =
                RegisterProperty<int>(p => p.IDCountry);

            #endregion

            #region CSP Části

            #region Konstruktory

            /// <summary>Kriteria s parametry</summary>
            public Criteria(
                int idObjectType, PartnerSelector.SelectionMode mode, string numID, int idCountry)
            {
                // The private setters use LoadProperty, so the four values can be set only here or
                // restored through the deserialization constructor.
                IDObjectType = idObjectType;
                Mode = mode;
                NumID = numID;
                IDCountry = idCountry;
            }

            /// <summary>Jediný konstruktor pro deserialization po přenosu mezi klientem a aplikačním serverem</summary>
            /// <param name="info">Serialization info</param>
            /// <param name="context">Streaming context</param>
            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            { }
            #endregion
            #endregion
        }
        #endregion
        #endregion

    }
}
