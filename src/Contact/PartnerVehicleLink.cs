/*
 * Keeps one partner's links to an owner, operator and driver, each as a partner id and a contact
 * id, plus the driver's name, phone and email. When a changed object is saved and a driver name is
 * set, Update first writes the driver through a chain of stored procedures: contact person,
 * partner, business conditions when a driver is required, phone and email. Each call's output ids
 * feed the next call. When a driver is required, the driver is then copied into the owner fields,
 * and only after that is the link row itself written. Validation requires an owner, or a driver
 * last name and phone when the driver is required. Factory methods build the object in place on
 * the server and go through the data portal elsewhere.
 */
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;
using System;
using System.Collections;
using System.Runtime.Serialization;
using BRATEREX.Library.Properties;
using VELVITO.Library.Core;

namespace VELVITO.Library.BELSADEX.Contact
{
    /// <summary>
    /// Serializable so the data portal can move it between tiers; the RunLocal attribute names the
    /// Create operation.
    /// </summary>
    [Serializable]
    [RunLocal(DataPortalOperation.Create)]
    public sealed class PartnerVehicleLink : BusinessBase<PartnerVehicleLink>, ILogChange
    {
        /// <summary>
        /// Private, so instances come only from the New and Get factories or the data portal.
        /// </summary>
        PartnerVehicleLink()
        {
        }

        /// <summary>
        /// Deserialization constructor; all state is restored by the base class.
        /// </summary>
        PartnerVehicleLink(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        
        void Create()
        {
            // Runs every rule once, so the broken-rule state matches the starting values before
            // any edit.
            ValidationRules.CheckRules();
        }

        void Fetch(Criteria criteria)
        {
            // Loads the properties from the stored procedure using the criteria's IDPartner;
            // MarkOld then marks the object as existing, so a later save updates rather than
            // inserts.
            Fetch("pPartnerVehicleLink_S", criteria);
            MarkOld();
        }

        internal void Update()
        {
            // With nothing changed, no procedure runs at all, including the driver chain below.
            if (!IsDirty) return;

            // DriverName is derived from the last and first names, so an empty driver (both names
            // null or blank) skips the whole driver chain and only the link row can be written.
            if (!string.IsNullOrEmpty(DriverName))
            {
                var persister = ServiceProvider.GetService<IPersister>();

                // IDContact and Version are typed in/out entries: the current values go in and the
                // procedure's results are read back from the same map after Execute.
                var args = new DataMap(7)
                {
                    { "FirstName", DriverFirstName },
                    { "LastName", DriverLastName },
                    { "Name", DriverName },
                    { "IDObjectType", 1003 },
                    { "IDUser", ApplicationContext.User.Identity.IDUser },
                    { ("IDContact", typeof(int)), IDContactDriver },
                    { ("Version", typeof(int)), DriverVersion }
                };

                persister.Execute("pContactPerson_IU", args);
                // The returned contact id is needed by the partner, phone and email calls that
                // follow, so these reads must come before them.
                IDContactDriver = (int)args["IDContact"];
                DriverVersion = (int)args["Version"];

                // The partner's object type depends on DriverRequired; IDPartner is sent as null
                // and read back after the call into IDPartnerDriver.
                args = new DataMap(6)
                {
                    { "IDContact", IDContactDriver },
                    { "IDObjectType", DriverRequired ? (int)ObjectTypeEnum.Customer : 3100 },
                    { "IDOwner", ApplicationContext.User.Identity.IDOwner },
                    { "Selected", 1 },
                    { "IDUser", ApplicationContext.User.Identity.IDUser },
                    { ("IDPartner", typeof(int)), null }
                };

                persister.Execute("pPartner_IUD", args);
                IDPartnerDriver = (int)args["IDPartner"];

                // Business conditions are written only for a required driver, which is then about
                // to become the owner.
                if (DriverRequired)
                {
                    args = new DataMap(5)
                    {
                        { "IDPartner", IDPartnerDriver },
                        { "IDObjectType", (int)ObjectTypeEnum.Customer },
                        { "IDCurrency", 1 },
                        { "IDPaymentType", 1 },
                        { "IDPayType", 2 }
                    };

                    persister.Execute("pPartnerBizCond_IU", args);
                }

                // An empty phone sends nothing, so any phone already stored for the contact is
                // left as it is.
                if (!string.IsNullOrEmpty(DriverPhone))
                {
                    args = new DataMap(4)
                    {
                        { "IDContact", IDContactDriver },
                        { "IDContactPhoneType", 2 },
                        { "Value", DriverPhone },
                        { "IDUser", ApplicationContext.User.Identity.IDUser }
                    };

                    persister.Execute("pContactPhone_DIU", args);
                }

                // An empty email is skipped in the same way as the phone.
                if (!string.IsNullOrEmpty(DriverEmail))
                {
                    args = new DataMap(4)
                    {
                        { "IDContact", IDContactDriver },
                        { "IDContactAddressNetType", 1 },
                        { "Value", DriverEmail },
                        { "IDUser", ApplicationContext.User.Identity.IDUser }
                    };

                    persister.Execute("pContactAddressNet_DIU", args);
                }

                // The owner fields are set before the link row is written below, so that save
                // already carries the driver as owner. Afterwards IDPartnerOwner is no longer
                // int.MinValue, so DriverRequired stays true on the next save only if
                // IDContactOwner is 4.
                if (DriverRequired)
                {
                    IDPartnerOwner = IDPartnerDriver;
                    IDContactOwner = IDContactDriver;
                    IDContactTypeOwner = 1003;
                    OwnerName = DriverName;
                }
            }

            // The link row is written only when this object's own properties changed, not merely
            // because IsDirty was true.
            if (IsSelfDirty) Update("pPartnerVehicleLink_IUD");

            // Marks the object as existing after the save, so the next save goes down the update
            // path again.
            MarkOld();
        }

        protected override void DataPortalCreate(object criteria)
        {
            Create();
        }

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        protected override void DataPortalUpdate()
        {
            // The whole driver chain and the link save run in one scope. Complete is reached only
            // if Update returns normally, so an exception from any procedure skips it.
            using (var scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                scope.Complete();
            }
        }

        #region Business Props & Methods

        /// <summary>
        /// Key of the link; the internal setter keeps it out of callers' reach, and GetIDContact's
        /// log entries are keyed by it.
        /// </summary>
        static readonly IPropertyInfo<int> IDPartnerProperty = RegisterProperty<int>(p => p.IDPartner);
        public int IDPartner
        {
            get { return ReadProperty<int>(IDPartnerProperty); }
            internal set { SetProperty<int>(IDPartnerProperty, value); }
        }

        /// <summary>
        /// Changes to the owner partner are logged with IDPartner as key, and GetIDContact supplies
        /// the matching contact id.
        /// </summary>
        static readonly IPropertyInfo<int> IDPartnerOwnerProperty = RegisterProperty<int>(p => p.IDPartnerOwner, Resources.ContactVehicle_IDContactOwner, new LogHistory("PARTNERVEHICLELINK.IDCONTACTOWNER", IDPartnerProperty, GetIDContact));
        public int IDPartnerOwner
        {
            get { return ReadProperty<int>(IDPartnerOwnerProperty); }
            set { SetProperty<int>(IDPartnerOwnerProperty, value); }
        }

        /// <summary>
        /// IDContactOwner, IDContactTypeOwner and OwnerName travel with IDPartnerOwner: RemoveOwner
        /// and the driver copy in Update always set all four together.
        /// </summary>
        static readonly IPropertyInfo<int> IDContactOwnerProperty = RegisterProperty<int>(p => p.IDContactOwner, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false), new PropertyMetadata.TrackStatus(false, false, false));
        public int IDContactOwner
        {
            get { return ReadProperty<int>(IDContactOwnerProperty); }
            set { SetProperty<int>(IDContactOwnerProperty, value); }
        }

        static readonly IPropertyInfo<int> IDContactTypeOwnerProperty = RegisterProperty<int>(p => p.IDContactTypeOwner, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false), new PropertyMetadata.TrackStatus(false, false, false));
        public int IDContactTypeOwner
        {
            get { return ReadProperty<int>(IDContactTypeOwnerProperty); }
            set { SetProperty<int>(IDContactTypeOwnerProperty, value); }
        }

        static readonly IPropertyInfo<string> OwnerNameProperty = RegisterProperty<string>(p => p.OwnerName, Resources.ContactVehicle_IDContactOwner, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false), new PropertyMetadata.TrackStatus(false, false, false));
        public string OwnerName
        {
            get { return ReadProperty<string>(OwnerNameProperty); }
            set { SetProperty<string>(OwnerNameProperty, value); }
        }

        /// <summary>
        /// Operator partner id, logged like the owner, with IDContactOperator as its contact.
        /// </summary>
        static readonly IPropertyInfo<int> IDPartnerOperatorProperty = RegisterProperty<int>(p => p.IDPartnerOperator, new LogHistory("PARTNERVEHICLELINK.IDCONTACTOPERATOR", IDPartnerProperty, GetIDContact));
        public int IDPartnerOperator
        {
            get { return ReadProperty<int>(IDPartnerOperatorProperty); }
            set { SetProperty<int>(IDPartnerOperatorProperty, value); }
        }

        static readonly IPropertyInfo<int> IDContactOperatorProperty = RegisterProperty<int>(p => p.IDContactOperator, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false), new PropertyMetadata.TrackStatus(false, false, false));
        public int IDContactOperator
        {
            get { return ReadProperty<int>(IDContactOperatorProperty); }
            set { SetProperty<int>(IDContactOperatorProperty, value); }
        }
        
        static readonly IPropertyInfo<int> IDContactTypeOperatorProperty = RegisterProperty<int>(p => p.IDContactTypeOperator, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false), new PropertyMetadata.TrackStatus(false, false, false));
        public int IDContactTypeOperator
        {
            get { return ReadProperty<int>(IDContactTypeOperatorProperty); }
            set { SetProperty<int>(IDContactTypeOperatorProperty, value); }
        }

        static readonly IPropertyInfo<string> OperatorNameProperty = RegisterProperty<string>(p => p.OperatorName, Resources.ContactVehicle_IDContactOperator, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false), new PropertyMetadata.TrackStatus(false, false, false));
        public string OperatorName
        {
            get { return ReadProperty<string>(OperatorNameProperty); }
            set { SetProperty<string>(OperatorNameProperty, value); }
        }

        /// <summary>
        /// Driver partner id, also logged; Update fills it from pPartner_IUD's output.
        /// </summary>
        static readonly IPropertyInfo<int> IDPartnerDriverProperty = RegisterProperty<int>(p => p.IDPartnerDriver, new LogHistory("PARTNERVEHICLELINK.IDCONTACTDRIVER", IDPartnerProperty, GetIDContact));
        public int IDPartnerDriver
        {
            get { return ReadProperty<int>(IDPartnerDriverProperty); }
            set { SetProperty<int>(IDPartnerDriverProperty, value); }
        }

        static readonly IPropertyInfo<int> IDContactDriverProperty = RegisterProperty<int>(p => p.IDContactDriver, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false), new PropertyMetadata.TrackStatus(false, false, false));
        public int IDContactDriver
        {
            get { return ReadProperty<int>(IDContactDriverProperty); }
            set { SetProperty<int>(IDContactDriverProperty, value); }
        }
        
        static readonly IPropertyInfo<int> IDContactTypeDriverProperty = RegisterProperty<int>(p => p.IDContactTypeDriver, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false), new PropertyMetadata.TrackStatus(false, false, false));
        public int IDContactTypeDriver
        {
            get { return ReadProperty<int>(IDContactTypeDriverProperty); }
            set { SetProperty<int>(IDContactTypeDriverProperty, value); }
        }

        /// <summary>
        /// Set only by the first and last name setters; it also raises a change for DriverDesc,
        /// which has no stored value of its own.
        /// </summary>
        static readonly IPropertyInfo<string> DriverNameProperty = RegisterProperty<string>(p => p.DriverName, Resources.ContactVehicle_IDContactDriver, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false), new PropertyMetadata.TrackStatus(false, false, false));
        public string DriverName
        {
            get { return ReadProperty<string>(DriverNameProperty); }
            private set
            {
                SetProperty<string>(DriverNameProperty, value);
                OnPropertyChanged(DriverDescProperty.Name);
            }
        }

        static readonly IPropertyInfo<string> DriverFirstNameProperty = RegisterProperty<string>(p => p.DriverFirstName, Resources.ContactVehicle_DriverName, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public string DriverFirstName
        {
            get { return ReadProperty<string>(DriverFirstNameProperty); }
            set
            {
                SetProperty<string>(DriverFirstNameProperty, value);
                // Joins last name then first name. Example: last "Doe" and first "Jane" give "Doe
                // Jane"; with first null, Join yields "Doe " and Trim leaves "Doe"; with both null
                // the result is "", which skips the driver chain.
                DriverName = string.Join(" ", DriverLastName, DriverFirstName).Trim();
            }
        }

        static readonly IPropertyInfo<string> DriverLastNameProperty = RegisterProperty<string>(p => p.DriverLastName, Resources.ContactPerson_LastName, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public string DriverLastName
        {
            get { return ReadProperty<string>(DriverLastNameProperty); }
            set
            {
                SetProperty<string>(DriverLastNameProperty, value);
                // Same derivation as in DriverFirstName, so changing either name keeps DriverName
                // current.
                DriverName = string.Join(" ", DriverLastName, DriverFirstName).Trim();
            }
        }

        static readonly IPropertyInfo<string> DriverPhoneProperty = RegisterProperty<string>(p => p.DriverPhone, Resources.ContactVehicle_DriverPhone, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public string DriverPhone
        {
            get { return ReadProperty<string>(DriverPhoneProperty); }
            set
            {
                SetProperty<string>(DriverPhoneProperty, value);
                // DriverDesc includes the phone, so its listeners are told about the change too.
                OnPropertyChanged(DriverDescProperty.Name);
            }
        }

        static readonly IPropertyInfo<string> DriverEmailProperty = RegisterProperty<string>(p => p.DriverEmail, Resources.ContactVehicle_DriverEmail, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public string DriverEmail
        {
            get { return ReadProperty<string>(DriverEmailProperty); }
            set
            {
                SetProperty<string>(DriverEmailProperty, value);
                OnPropertyChanged(DriverDescProperty.Name);
            }
        }

        /// <summary>
        /// Computed only: Fetch, Insert and Update are all off. Example: name "Doe Jane", no phone
        /// and an email set gives "Doe Jane, " followed by the email.
        /// </summary>
        static readonly IPropertyInfo<string> DriverDescProperty = RegisterProperty<string>(p => p.DriverDesc, Resources.ContactVehicle_IDContactDriver, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public string DriverDesc
        {
            get { return DriverName + (!string.IsNullOrEmpty(DriverPhone) ? ", " + DriverPhone : string.Empty) + (!string.IsNullOrEmpty(DriverEmail) ? ", " + DriverEmail : string.Empty); }
        }

        /// <summary>
        /// Version sent to pContactPerson_IU and replaced by the value it returns.
        /// </summary>
        static readonly IPropertyInfo<int> DriverVersionProperty = RegisterProperty<int>(p => p.DriverVersion, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false), new PropertyMetadata.TrackStatus(false, false, false));
        public int DriverVersion
        {
            get { return ReadProperty<int>(DriverVersionProperty); }
            private set { SetProperty<int>(DriverVersionProperty, value); }
        }

        /// <summary>
        /// ILogChange member; the logged change type is always Update.
        /// </summary>
        public LogType LogType
        {
            get { return LogType.Update; }
        }
        
        public bool CanRemoveOwner()
        {
            // int.MinValue marks "no owner" here; a read-only object can never drop its owner.
            return !IsReadOnly
                && IDPartnerOwner != int.MinValue;
        }

        public void RemoveOwner()
        {
            // Resets all four owner fields together. IDPartnerOwner is cleared first, so if the
            // OwnerName change reaches OnPropertyChanged, the nested RemoveOwner call returns at
            // once.
            if (!CanRemoveOwner()) return;

            IDPartnerOwner = int.MinValue;
            IDContactOwner = int.MinValue;
            IDContactTypeOwner = int.MinValue;
            OwnerName = string.Empty;
        }

        /// <summary>
        /// Marks the object old before setting the owner, so a save updates the existing link and
        /// does not insert a new one, and the new owner still counts as a change to save.
        /// </summary>
        public void SetOwner(int idPartner)
        {
            MarkOld();
            IDPartnerOwner = idPartner;
        }

        static object GetIDContact(object obj, IPropertyInfo propertyInfo)
        {
            // Maps each logged partner property to its paired contact id. Any other property name
            // gives null.
            var link = (PartnerVehicleLink)obj;
            switch (propertyInfo.Name)
            {
                case "IDPartnerOwner": return link.IDContactOwner;
                case "IDPartnerOperator": return link.IDContactOperator;
                case "IDPartnerDriver": return link.IDContactDriver;
            }
            return null;
        }

        #endregion

        #region Validation Rules

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // Clearing the owner name is how a caller removes the owner; the ids are reset through
            // RemoveOwner.
            if (propertyName == OwnerNameProperty.Name && string.IsNullOrEmpty(OwnerName)) RemoveOwner();
        }

        protected override void AddBusinessRules()
        {
            // The owner is required only when there is no driver last name (see
            // ValidateOwnerOrDriverRequired).
            ValidationRules.AddRule(ValidateOwnerOrDriverRequired, new RuleArgs(IDPartnerOwnerProperty));

            // Length limits: 200 for each name, 50 for phone and email.
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(DriverFirstNameProperty, 200));
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(DriverLastNameProperty, 200));
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(DriverPhoneProperty, 50));
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(DriverEmailProperty, 50));

            // Last name and phone are required only when DriverRequired is true.
            ValidationRules.AddRule(ValidateOwnerOrDriverRequired, new RuleArgs(DriverLastNameProperty), 1);
            ValidationRules.AddRule(ValidateOwnerOrDriverRequired, new RuleArgs(DriverPhoneProperty), 1);
            // The phone needs a plus sign, 1 to 3 digits, then three groups of three digits, each
            // group optionally preceded by one space. Example: "+12 345 678 901" and
            // "+12345678901" match, and "12 345 678 901" fails for lack of the plus sign.
            ValidationRules.AddRule(CommonRules.RegExMatch, new CommonRules.RegExRuleArgs(DriverPhoneProperty, "^\\+\\d{1,3} ?[0-9]{3} ?[0-9]{3} ?[0-9]{3}$", CommonRules.RegExRuleArgs.NullResultOptions.Success), 2);
            ValidationRules.AddRule(CommonRules.RegExMatch, new CommonRules.RegExRuleArgs(DriverEmailProperty, CommonRules.RegExPatterns.EmailPattern, CommonRules.RegExRuleArgs.NullResultOptions.Success), 1);

            // DriverRequired reads IDPartnerOwner and IDContactOwner, and OwnerRequired reads
            // DriverLastName, so these pairs tie the owner fields to the driver fields they
            // decide.
            ValidationRules.AddDependentProperty(IDPartnerOwnerProperty, DriverLastNameProperty, true);
            ValidationRules.AddDependentProperty(IDPartnerOwnerProperty, DriverPhoneProperty);
            ValidationRules.AddDependentProperty(IDContactOwnerProperty, DriverLastNameProperty);
            ValidationRules.AddDependentProperty(IDContactOwnerProperty, DriverPhoneProperty);
        }

        protected override void OnErrorsChanged(string propertyName)
        {
            base.OnErrorsChanged(propertyName);

            // OwnerName has no rules of its own, so errors on IDPartnerOwner are also announced
            // for OwnerName.
            if (propertyName == IDPartnerOwnerProperty.Name) OnErrorsChanged(OwnerNameProperty.Name) ;
        }

        protected override IEnumerable GetErrors(string propertyName)
        {
            // Errors asked for OwnerName are the IDPartnerOwner errors, matching the redirect in
            // OnErrorsChanged.
            if (propertyName == OwnerNameProperty.Name) return base.GetErrors(IDPartnerOwnerProperty.Name);
            return base.GetErrors(propertyName);
        }

        /// <summary>
        /// DriverRequired is true when no owner is set or IDContactOwner is 4; OwnerRequired is
        /// true when the driver last name is empty.
        /// </summary>
        bool DriverRequired { get { return IDPartnerOwner == int.MinValue || IDContactOwner == 4; } }
        bool OwnerRequired { get { return string.IsNullOrEmpty(DriverLastName); } }

        /// <summary>
        /// Shared by three rules. For IDPartnerOwner it demands a value only when OwnerRequired;
        /// for the driver fields only when DriverRequired. Example: after RemoveOwner,
        /// DriverRequired is true, so an empty DriverLastName fails; once DriverLastName is "Doe",
        /// an owner is no longer required.
        /// </summary>
        static RuleResult ValidateOwnerOrDriverRequired(object target, RuleArgs e)
        {
            RuleResult result = RuleResult.Success;

            var obj = target as PartnerVehicleLink;
            if (obj != null)
            {
                if (e.PropertyName == IDPartnerOwnerProperty.Name)
                {
                    if (obj.OwnerRequired) return CommonRules.ValueRequired<int>(target, e);
                }
                else if (obj.DriverRequired) return CommonRules.ValueRequired<string>(target, e);
            }

            return result;
        }

        #endregion

        #region Factory Methods

        public static PartnerVehicleLink New()
        {
            // On the server it builds and runs Create directly; elsewhere the data portal handles
            // it, and DataPortalCreate calls the same Create.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var obj = new PartnerVehicleLink();
                obj.Create();
                return obj;
            }

            return DataPortal.Create<PartnerVehicleLink>();
        }

        /// <summary>
        /// Asynchronous fetch; the result or error arrives through the callback.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<PartnerVehicleLink>> callback, int idPartner)
        {
            DataPortal.BeginFetch<PartnerVehicleLink>(new Criteria(idPartner), callback);
        }

        public static PartnerVehicleLink Get(int idPartner)
        {
            return Get(new Criteria(idPartner));
        }

        /// <summary>
        /// Same split as New: a direct Fetch on the server, the data portal elsewhere, which ends
        /// in DataPortalFetch.
        /// </summary>
        static PartnerVehicleLink Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var obj = new PartnerVehicleLink();
                obj.Fetch(criteria);
                return obj;
            }

            return DataPortal.Fetch<PartnerVehicleLink>(criteria);
        }

        #endregion

        #region Data Access

        /// <summary>
        /// Serializable criteria that carries the partner id through the data portal to Fetch.
        /// </summary>
        [Serializable]
        sealed class Criteria : CriteriaBase<Criteria>
        {
            static readonly IPropertyInfo<int> IDPartnerProperty = RegisterProperty<int>(p => p.IDPartner);
            public int IDPartner
            {
                get { return ReadProperty<int>(IDPartnerProperty); }
                // Uses LoadProperty, so setting the id at construction does not count as an edit.
                private set { LoadProperty<int>(IDPartnerProperty, value); }
            }

            public Criteria(int idPartner)
            {
                IDPartner = idPartner;
            }

            Criteria(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }
        }

        #endregion
    }
}
