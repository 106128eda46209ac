/*
 * Represents one editable vehicle record with SPZ, KM and its state date, and the STK date, plus
 * read-only contact and model fields shown alongside. Get and GetAsync wrap the two IDs in a
 * Criteria, and Fetch loads the record with pVehicleData_S, runs the rules and marks the object
 * old. The internal Update later saves it through pVehicleData_U. KMOriginal holds the last loaded
 * or saved KM and is the floor of the KM minimum rule. KMRequired, KMUpdated and SkipSPZValidation
 * are never loaded or saved and only switch validation.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Transport.Client;
using static AvalancheX.Validation.CommonRules;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml;
using VECTON.Library;
using Validation = AvalancheX.Validation;

namespace VELVITO.Library.BELSADEX.Contact
{
    /// <summary>
    /// VehicleData Business Object
    /// </summary>
    [Serializable]
    public sealed partial class VehicleData : BusinessBase<VehicleData>
    {
        #region Properties

        /// <summary>
        /// Marked with Key metadata and given no setter, so its value comes only from the fetch.
        /// </summary>
        private static IPropertyInfo<int> IDContactVehicleProperty = RegisterProperty<int>(p => p.IDContactVehicle, new PropertyMetadata.Key());
        public int IDContactVehicle
        {
            get => ReadProperty(IDContactVehicleProperty);
        }

        private static IPropertyInfo<string> SPZProperty = RegisterProperty<string>(p => p.SPZ, VECTON.Library.GPD.Properties.Resources.VehicleData_SPZ);
        public string SPZ
        {
            get => ReadProperty(SPZProperty);
            set => SetProperty(SPZProperty, value);
        }

        /// <summary>
        /// Excluded from insert and update, so it is loaded by the fetch but never written back,
        /// hence the getter only.
        /// </summary>
        private static IPropertyInfo<int> IDVehicleKindProperty = RegisterProperty<int>(p => p.IDVehicleKind, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public int IDVehicleKind
        {
            get => ReadProperty(IDVehicleKindProperty);
        }

        private static IPropertyInfo<int> KMProperty = RegisterProperty<int>(p => p.KM, VECTON.Library.GPD.Properties.Resources.VehicleData_KM);
        public int KM
        {
            get => ReadProperty(KMProperty);
            set => SetProperty(KMProperty, value);
        }

        /// <summary>
        /// Maps to the same KM column, so after a fetch KM and KMOriginal hold the same stored
        /// value; it is never written to the database, and Update advances it to the saved KM.
        /// </summary>
        private static IPropertyInfo<int> KMOriginalProperty = RegisterProperty<int>(p => p.KMOriginal,
            new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false),
            new PropertyMetadata.TrackStatus(false, true, true), 
            new PropertyMetadata.Mapping("KM"));
        public int KMOriginal
        {
            get => ReadProperty(KMOriginalProperty);
            private set => SetProperty(KMOriginalProperty, value);
        }

        /// <summary>
        /// Not fetched or saved; Update sets it to true after a save, which lets KMMinValue accept
        /// a KM equal to KMOriginal.
        /// </summary>
        private static IPropertyInfo<bool> KMUpdatedProperty = RegisterProperty<bool>(p => p.KMUpdated, 
            new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false),
            new PropertyMetadata.TrackStatus(false, true, true));
        public bool KMUpdated
        {
            get => ReadProperty(KMUpdatedProperty);
            set => SetProperty(KMUpdatedProperty, value);
        }

        /// <summary>
        /// Not fetched or saved; when true, KMRequiredRule demands a value and KMMinValue also
        /// rejects a KM equal to KMOriginal until a save has set KMUpdated.
        /// </summary>
        private static IPropertyInfo<bool> KMRequiredProperty = RegisterProperty<bool>(p => p.KMRequired,
            new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false),
            new PropertyMetadata.TrackStatus(false, true, true));
        public bool KMRequired
        {
            get => ReadProperty(KMRequiredProperty);
            set => SetProperty(KMRequiredProperty, value);
        }

        private static IPropertyInfo<DateTime> KMStateDateProperty = RegisterProperty<DateTime>(p => p.KMStateDate, VECTON.Library.Properties.Resources.ContactVehicle_KMStateDate);
        public DateTime KMStateDate
        {
            get => ReadProperty(KMStateDateProperty);
            private set => SetProperty(KMStateDateProperty, value);
        }

        private static IPropertyInfo<DateTime> STKDateProperty = RegisterProperty<DateTime>(p => p.STKDate, VECTON.Library.GPD.Properties.Resources.VehicleData_STKDate);
        public DateTime STKDate
        {
            get => ReadProperty(STKDateProperty);
            set => SetProperty(STKDateProperty, value);
        }

        /// <summary>
        /// The contact and model values are fetched for display but excluded from insert and
        /// update, so they expose only getters.
        /// </summary>
        private static IPropertyInfo<string> ContactNameProperty = RegisterProperty<string>(p => p.ContactName, VECTON.Library.GPD.Properties.Resources.VehicleData_ContactName,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));

        private static IPropertyInfo<string> ContactPhoneProperty = RegisterProperty<string>(p => p.ContactPhone, VECTON.Library.GPD.Properties.Resources.VehicleData_ContactPhone,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));

        private static IPropertyInfo<string> ContactEmailProperty = RegisterProperty<string>(p => p.ContactEmail,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));

        private static IPropertyInfo<string> BrandNameProperty = RegisterProperty<string>(p => p.BrandName, VECTON.Library.GPD.Properties.Resources.VehicleData_BrandName,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));

        private static IPropertyInfo<string> ModelSerieNameProperty = RegisterProperty<string>(p => p.ModelSerieName, VECTON.Library.GPD.Properties.Resources.VehicleData_ModelSerieName,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));

        private static IPropertyInfo<string> ModelNameProperty = RegisterProperty<string>(p => p.ModelName, VECTON.Library.GPD.Properties.Resources.VehicleData_ModelName,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));

        public string ContactName
        {
            get => ReadProperty(ContactNameProperty);
        }

        public string ContactPhone
        {
            get => ReadProperty(ContactPhoneProperty);
        }

        public string ContactEmail
        {
            get => ReadProperty(ContactEmailProperty);
        }

        public string BrandName
        {
            get => ReadProperty(BrandNameProperty);
        }

        public string ModelSerieName
        {
            get => ReadProperty(ModelSerieNameProperty);
        }

        public string ModelName
        {
            get => ReadProperty(ModelNameProperty);
        }

        /// <summary>
        /// Not fetched or saved; when true, all three SPZ rules return Success without checking the
        /// value.
        /// </summary>
        private static IPropertyInfo<bool> SkipSPZValidationProperty = RegisterProperty<bool>(p => p.SkipSPZValidation,
            new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false),
            new PropertyMetadata.TrackStatus(false, true, true));
        public bool SkipSPZValidation
        {
            get => ReadProperty(SkipSPZValidationProperty);
            set => SetProperty(SkipSPZValidationProperty, value);
        }

        public string FullModelName
        {
            get
            {
                // Trims each part, drops blank ones and joins the rest with a comma and a space;
                // for example "Brand", " " and "Model" give "Brand, Model".
                var parts = new[] { this.BrandName, this.ModelSerieName, this.ModelName }.Select(i => i.Trim()).Where(i => !string.IsNullOrWhiteSpace(i));
                return string.Join(", ", parts);
            }
        }

        public string FullName
        {
            // For example SPZ "ABC1234" with model text "Brand, Model" gives "ABC1234 Brand,
            // Model".
            get => SPZ + " " + this.FullModelName;
        }

        public bool IsSTKExpired
        {
            // DateTime.MinValue means no STK date and never counts as expired; otherwise the STK
            // counts as expired from its own date onward, so an STK date of today already returns
            // true.
            get => this.STKDate != DateTime.MinValue && DateTime.Today >= this.STKDate.Date;
        }

        #endregion

        #region Factory Methods

        private VehicleData() { /* require use of factory methods */ }

        /// <summary>
        /// Returns a blank instance without any fetch, ending with MarkOld as Fetch and Update do.
        /// </summary>
        internal static VehicleData Empty()
        {
            var obj = new VehicleData();
            obj.MarkOld();
            return obj;
        }

        /// <summary>
        /// Fetches in the current process without the data portal; GetAsync goes through
        /// DataPortal.FetchAsync, which reaches Fetch via DataPortalFetch.
        /// </summary>
        internal static VehicleData Get(int idContactVehicle, int idOwner)
        {
            var obj = new VehicleData();
            obj.Fetch(new Criteria(idContactVehicle, idOwner));
            return obj;
        }

        public static Task<VehicleData> GetAsync(int idContactVehicle, int idOwner)
        {
            return DataPortal.FetchAsync<VehicleData>(new Criteria(idContactVehicle, idOwner));
        }

        #endregion

        #region Data Access

        private void Fetch(Criteria criteria)
        {
            this.Fetch("pVehicleData_S", criteria);

            // Rules run right after loading, so broken rules on the fetched values are known
            // before the object is returned; MarkOld comes last.
            this.CheckRules();
            this.MarkOld();
        }

        internal void Update()
        {
            if (!this.IsDirty) return;

            if (this.IsSelfDirty)
            {
                base.Update("pVehicleData_U");

                // After the save, the new KM becomes the floor for KMMinValue and KMUpdated allows
                // an equal value; for example KM edited from 1000 to 1200 and saved leaves
                // KMOriginal at 1200, so 1200 then passes and 1150 fails.
                this.KMOriginal = this.KM;
                this.KMUpdated = true;
            }          

            this.MarkOld();
        }

        protected override void OnPropertyChanged(IPropertyInfo propertyInfo)
        {
            base.OnPropertyChanged(propertyInfo);

            // Each KM change stamps KMStateDate with DateTimeSupport.CESTToday; SPZ and STK date
            // changes re-raise notifications for the computed FullName and IsSTKExpired, which
            // have no registered properties of their own.
            if (propertyInfo == KMProperty)
                KMStateDate = DateTimeSupport.CESTToday;

            if (propertyInfo == SPZProperty)
                OnPropertyChanged(nameof(FullName));

            if (propertyInfo == STKDateProperty)
                OnPropertyChanged(nameof(IsSTKExpired));

        }

        internal bool ShouldLoadDataIntoXml()
        {
            // True when the field manager reports KM or the KMUpdated flag as dirty.
            return this.FieldManager.IsFieldDirty(KMProperty) || this.FieldManager.IsFieldDirty(KMUpdatedProperty);
        }

        internal void LoadDataIntoXml(XmlDocument xmlData, XmlElement vehicleData)
        {
            // int.MinValue is treated as no KM, so the attribute is left out; XmlConvert writes
            // the number in culture-invariant form.
            if (this.KM != int.MinValue)
                vehicleData.SetAttribute("KM", XmlConvert.ToString(this.KM));
        }

        protected override void AddBusinessRules()
        {
            // SPZ must be 5 to 8 characters of uppercase letters and digits: "AB12" fails the
            // length check and "ab1234" fails the pattern.
            ValidationRules.AddRule(SPZMinLength, new MinLengthRuleArgs(SPZProperty, 5), 0);
            ValidationRules.AddRule(SPZMaxLength, new MaxLengthRuleArgs(SPZProperty, 8), 1);
            ValidationRules.AddRule(SPZRegExMatch, new RegExRuleArgs(SPZProperty, @"^[A-Z0-9]+$"), 2);

            ValidationRules.AddRule(KMRequiredRule, new Validation.RuleArgs(KMProperty), 0);
            ValidationRules.AddRule(KMMinValue, new Validation.RuleArgs(KMProperty), 1);

            // These flags feed the KM and SPZ rules, so changing any of them re-runs the rules of
            // the property it is tied to.
            ValidationRules.AddDependentProperty(KMOriginalProperty, KMProperty);
            ValidationRules.AddDependentProperty(KMUpdatedProperty, KMProperty);
            ValidationRules.AddDependentProperty(KMRequiredProperty, KMProperty);

            ValidationRules.AddDependentProperty(SkipSPZValidationProperty, SPZProperty);
        }

        /// <summary>
        /// Each SPZ wrapper returns Success when SkipSPZValidation is set and otherwise delegates
        /// to the matching common rule.
        /// </summary>
        private static Validation.RuleResult SPZMinLength(object target, Validation.RuleArgs e)
            => ((VehicleData)target).SkipSPZValidation ? Validation.RuleResult.Success : StringMinLength(target, e);

        private static Validation.RuleResult SPZMaxLength(object target, Validation.RuleArgs e)
            => ((VehicleData)target).SkipSPZValidation ? Validation.RuleResult.Success : StringMaxLength(target, e);

        private static Validation.RuleResult SPZRegExMatch(object target, Validation.RuleArgs e)
            => ((VehicleData)target).SkipSPZValidation ? Validation.RuleResult.Success : RegExMatch(target, e);

        private static Validation.RuleResult KMRequiredRule(object target, Validation.RuleArgs e)
        {
            var obj = (VehicleData)target;

            // When KM is not required, the rule passes whatever the value.
            return !obj.KMRequired ? true : ValueRequired<int>(target, e);
        }

        private static Validation.RuleResult KMMinValue(object target, Validation.RuleArgs e)
        {
            var obj = (VehicleData)target;

            // The floor is KMOriginal, or 0 when KMOriginal is int.MinValue; invalidIfEqual also
            // rejects a KM equal to the floor while KM is required and not yet saved. For example
            // KMOriginal 5000 with KMRequired set and KMUpdated clear rejects 5000 and accepts
            // 5001.
            int kmOriginal = obj.KMOriginal, minValue = kmOriginal == int.MinValue ? 0 : kmOriginal;
            bool invalidIfEqual = obj.KMRequired && !obj.KMUpdated;

            var ruleArgs = new MinValueRuleArgs<int>(e.PropertyInfo, minValue, invalidIfEqual);

            // On failure, the resource message is formatted with the floor value.
            return MinValue<int>(target, ruleArgs).Result
                ? (Validation.RuleResult)true : string.Format(VECTON.Library.GPD.Properties.Resources.VehicleData_KMMinValueRule, minValue);
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Serialization constructor used when the object is deserialized, as when it returns
        /// across the data portal.
        /// </summary>
        private VehicleData(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion

        #region DataPortal

        protected override void DataPortalFetch(object criteria)
        {
            // The cast requires the criteria to be this class's Criteria; any other type throws
            // InvalidCastException.
            Fetch((Criteria)criteria);
        }
        #endregion
    }
}
