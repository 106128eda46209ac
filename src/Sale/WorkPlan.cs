#region Using

using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Authentication;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using static AvalancheX.Business.FieldManager.PropertyMetadata;
using AvalancheX.Data;

using BRATEREX.Library.BELSADEX.Doc;
using BRATEREX.Library.BELSADEX.Properties;

#endregion


namespace VELVITO.Library.BELSADEX.Sale
{
    /// <summary>
    /// Reprezentuje plán práce pre prodejní nabídku.
    /// </summary>
    [Serializable]
    public sealed class WorkPlan : VELVITO.Library.Contact.WorkPlan
    {
        #region Variables, Constants

        /// <summary>
        /// Bit of DocFlag that marks the km state as updated. It shares DocFlag with the bits that
        /// WorkFlagSupport reads and writes for WorkFlag, so neither side may clear the other's
        /// bits.
        /// </summary>
        internal const int DocKMStateUpdatedFlag = 0x100000;

        private static IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => ((WorkPlan)p).IDDoc, new TrackStatus(false, false, false));

        private static IPropertyInfo<int> IDStateDocProperty = RegisterProperty<int>(p => ((WorkPlan)p).IDStateDoc, new TrackStatus(false, false, false));

        private static IPropertyInfo<string> DocNumberProperty = RegisterProperty<string>(p => ((WorkPlan)p).DocNumber, BRATEREX.Library.BELSADEX.Properties.Resources.WorkPlan_DocNumber, new TrackStatus(false, false, false));

        private static IPropertyInfo<int> DocFlagProperty = RegisterProperty<int>(p => ((WorkPlan)p).DocFlag, string.Empty, 0, new TrackStatus(false, false, false));

        private static IPropertyInfo<string> DocNoteProperty = RegisterProperty<string>(p => ((WorkPlan)p).DocNote, BRATEREX.Library.BELSADEX.Properties.Resources.WorkPlan_DocNote, new TrackStatus(false, false, false)); // Poznámka pro zákazníka

        private static IPropertyInfo<string> DocNoteInternalProperty = RegisterProperty<string>(p => ((WorkPlan)p).DocNoteInternal, new TrackStatus(false, false, false)); // interní poznámka o plánu práce (např. poznámka pro anonymního zákazníka)

        private static IPropertyInfo<int> IDUserCreateDocProperty = RegisterProperty<int>(p => ((WorkPlan)p).IDUserCreateDoc, new TrackStatus(false, false, false));

        private static IPropertyInfo<string> DocUserCreateNameProperty = RegisterProperty<string>(p => ((WorkPlan)p).DocUserCreateName, BRATEREX.Library.BELSADEX.Properties.Resources.WorkPlan_IDUserCreateDoc, new TrackStatus(false, false, false));

        private static IPropertyInfo<DateTime> DocCreateTimeProperty = RegisterProperty<DateTime>(p => ((WorkPlan)p).DocCreateTime, BRATEREX.Library.BELSADEX.Properties.Resources.WorkPlan_DocCreateTime, new TrackStatus(false, false, false));

        private static IPropertyInfo<int> IDFlowProperty = RegisterProperty<int>(p => ((WorkPlan)p).IDFlow, new TrackStatus(false, false, false));

        private static IPropertyInfo<int> IDStateFlowProperty = RegisterProperty<int>(p => ((WorkPlan)p).IDStateFlow, new TrackStatus(false, false, false));

        private static IPropertyInfo<int> RowNumberProperty = RegisterProperty<int>(p => ((WorkPlan)p).RowNumber, new TrackStatus(false, false, false));

        private static IPropertyInfo<int> IDContactVehicleProperty = RegisterProperty<int>(p => ((WorkPlan)p).IDContactVehicle, new TrackStatus(false, false, false));

        private static IPropertyInfo<int> IDContactCustomerProperty = RegisterProperty<int>(p => ((WorkPlan)p).IDContactCustomer, new TrackStatus(false, false, false));

        private static IPropertyInfo<string> CustomerNameProperty = RegisterProperty<string>(p => ((WorkPlan)p).CustomerName, BRATEREX.Library.BELSADEX.Properties.Resources.WorkPlan_CustomerName);

        private static IPropertyInfo<string> SPZProperty = RegisterProperty<string>(p => ((WorkPlan)p).SPZ, BRATEREX.Library.BELSADEX.Properties.Resources.WorkPlan_SPZ);

        private static IPropertyInfo<string> VehicleBrandNameProperty = RegisterProperty<string>(p => ((WorkPlan)p).VehicleBrandName);

        private static IPropertyInfo<string> VehicleDriverNameProperty = RegisterProperty<string>(p => ((WorkPlan)p).VehicleDriverName, BRATEREX.Library.BELSADEX.Properties.Resources.WorkPlan_VehicleDriverName, new TrackStatus(false, false, false));

        private static IPropertyInfo<string> VehicleDriverPhoneProperty = RegisterProperty<string>(p => ((WorkPlan)p).VehicleDriverPhone, BRATEREX.Library.BELSADEX.Properties.Resources.WorkPlan_VehicleDriverPhone, new TrackStatus(false, false, false));

        private static IPropertyInfo<string> StoreLocationSummaryProperty = RegisterProperty<string>(p => ((WorkPlan)p).StoreLocationSummary, BRATEREX.Library.BELSADEX.Properties.Resources.WorkPlan_StoreLocationSummary, new TrackStatus(false, false, false));

        private static IPropertyInfo<int> DocKMStateProperty = RegisterProperty<int>(p => ((WorkPlan)p).DocKMState, new TrackStatus(false, false, false)); // aktuální kilometry auta

        private static IPropertyInfo<bool> IsCurrentFlowWorkPlanProperty = RegisterProperty<bool>(p => ((WorkPlan)p).IsCurrentFlowWorkPlan, new TrackStatus(false, false, false));

        private static IPropertyInfo<string> WorkSourceNameProperty = RegisterProperty<string>(p => ((WorkPlan)p).WorkSourceName);

        private static IPropertyInfo<string> WorkTypeNameProperty = RegisterProperty<string>(p => ((WorkPlan)p).WorkTypeName);

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the work plan document ID.
        /// </summary>
        public int IDDoc
        {
            get { return ReadProperty(IDDocProperty); }
            set { SetProperty(IDDocProperty, value); }
        }

        /// <summary>
        /// Gets or sets the document state.
        /// </summary>
        public int IDStateDoc
        {
            get { return ReadProperty(IDStateDocProperty); }
            set { SetProperty(IDStateDocProperty, value); }
        }

        /// <summary>
        /// Gets or sets the document number.
        /// </summary>
        public string DocNumber
        {
            get { return ReadProperty(DocNumberProperty); }
            set { SetProperty(DocNumberProperty, value); }
        }

        /// <summary>
        /// Gets or sets the document flags.
        /// </summary>
        public int DocFlag
        {
            get { return ReadProperty(DocFlagProperty); }
            set { SetProperty(DocFlagProperty, value); }
        }

        /// <summary>
        /// Gets or sets the work flag.
        /// </summary>
        public DocFlag WorkFlag
        {
            // WorkFlag is not stored on its own: it is read from and written into the DocFlag
            // bits. Changing it therefore marks DocFlag dirty and raises the DocFlag notification.
            get { return WorkFlagSupport.GetWorkFlag(DocFlag); }
            set { DocFlag = WorkFlagSupport.SetWorkFlag(DocFlag, value); }
        }

        /// <summary>
        /// Gets or sets a note for customer.
        /// </summary>
        public string DocNote
        {
            get { return ReadProperty(DocNoteProperty); }
            set { SetProperty(DocNoteProperty, value); }
        }

        /// <summary>
        /// Gets or sets an internal note about the work plan (e.g. note for anonymous customer).
        /// </summary>
        public string DocNoteInternal
        {
            get { return ReadProperty(DocNoteInternalProperty); }
            set { SetProperty(DocNoteInternalProperty, value); }
        }

        /// <summary>
        /// Gets or sets the IDUserCreateDoc.
        /// </summary> 
        public int IDUserCreateDoc
        {
            get { return ReadProperty(IDUserCreateDocProperty); }
            set { SetProperty(IDUserCreateDocProperty, value); }
        }

        /// <summary>
        /// Gets or sets the DocUserCreateName.
        /// </summary> 
        public string DocUserCreateName
        {
            get { return ReadProperty(DocUserCreateNameProperty); }
            set { SetProperty(DocUserCreateNameProperty, value); }
        }

        /// <summary>
        /// Gets or sets the create time.
        /// </summary>
        public DateTime DocCreateTime
        {
            get { return ReadProperty(DocCreateTimeProperty); }
            set { SetProperty(DocCreateTimeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the IDFlow.
        /// </summary>
        public int IDFlow
        {
            get { return ReadProperty(IDFlowProperty); }
            set { SetProperty(IDFlowProperty, value); }
        }

        /// <summary>
        /// Gets or sets the IDStateFlow.
        /// </summary>
        public int IDStateFlow
        {
            get { return ReadProperty(IDStateFlowProperty); }
            set { SetProperty(IDStateFlowProperty, value); }
        }

        /// <summary> 
        /// Gets or sets the order. 
        /// </summary> 
        public int RowNumber
        {
            get { return ReadProperty(RowNumberProperty); }
            set { SetProperty(RowNumberProperty, value); }
        }

        /// <summary>
        /// Gets or sets the IDContactVehicle
        /// </summary>
        public int IDContactVehicle
        {
            get { return ReadProperty(IDContactVehicleProperty); }
            set { SetProperty(IDContactVehicleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the IDContactCustomer
        /// </summary>
        public int IDContactCustomer
        {
            get { return ReadProperty(IDContactCustomerProperty); }
            set { SetProperty(IDContactCustomerProperty, value); }
        }


        /// <summary>
        /// Gets or sets the customer name. 
        /// </summary> 
        public string CustomerName
        {
            get { return ReadProperty(CustomerNameProperty); }
            set { SetProperty(CustomerNameProperty, value); }
        }

        /// <summary>
        /// Gets or sets the licence plate. 
        /// </summary> 
        public string SPZ
        {
            get { return ReadProperty(SPZProperty); }
            set { SetProperty(SPZProperty, value); }
        }

        /// <summary>
        /// Gets or sets the vehicle brand. 
        /// </summary> 
        public string VehicleBrandName
        {
            get { return ReadProperty(VehicleBrandNameProperty); }
            set { SetProperty(VehicleBrandNameProperty, value); }
        }

        public string VehicleDriverName
        {
            get { return ReadProperty(VehicleDriverNameProperty); }
            set { SetProperty(VehicleDriverNameProperty, value); }
        }

        public string VehicleDriverPhone
        {
            get { return ReadProperty(VehicleDriverPhoneProperty); }
            set { SetProperty(VehicleDriverPhoneProperty, value); }
        }

        public string StoreLocationSummary
        {
            get { return ReadProperty(StoreLocationSummaryProperty); }
            set { SetProperty(StoreLocationSummaryProperty, value); }
        }
        /// <summary>
        /// Gets or sets the km state of the car.
        /// </summary>
        public int DocKMState
        {
            get { return ReadProperty(DocKMStateProperty); }
            set { SetProperty(DocKMStateProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the km state has been updated during the work plan.
        /// </summary>
        public bool DocKMStateUpdated
        {
            // True only when bit 0x100000 is set; the other bits of DocFlag, including those read
            // through WorkFlag, do not affect it.
            get { return (DocFlag & DocKMStateUpdatedFlag) == DocKMStateUpdatedFlag; }
            // The setter treats int.MinValue in DocFlag as "no flags" and starts from 0, so an
            // unset flag field does not keep its sign bit when this bit is added or removed.
            // Example: DocFlag int.MinValue with value true gives 0x100000, not int.MinValue |
            // 0x100000.
            set { DocFlag = value ? (DocFlag == int.MinValue ? 0 : DocFlag) | DocKMStateUpdatedFlag : (DocFlag == int.MinValue ? 0 : DocFlag) & ~DocKMStateUpdatedFlag; }
        }

        /// <summary>
        /// Gets the work source name.
        /// </summary>
        public string WorkSourceName
        {
            get { return ReadProperty(WorkSourceNameProperty); }
        }

        /// <summary>
        /// Gets the work type name.
        /// </summary>
        public string WorkTypeName
        {
            get { return ReadProperty(WorkTypeNameProperty); }
        }

        /// <summary>
        /// Gets the contact description.
        /// </summary>
        public string ContactDescription
        {
            get
            {
                        // Null or empty parts are skipped so there are no stray separators.
                        // Example: SPZ "1A2 3456", no customer name and brand "Skoda" give "1A2
                        // 3456, Skoda".
                        return IsAnonymousCustomer ? DocNoteInternal : string.Join(", ", new[] { SPZ, CustomerName, VehicleBrandName }.Where(i => !string.IsNullOrEmpty(i)));
            }
        }

        /// <summary>
        /// Gets the full contact description.
        /// </summary>
        public string FullContactDescription
        {
            get
            {
                return IsAnonymousCustomer ? DocNoteInternal : string.Join(", ", new[] { SPZ, CustomerName, VehicleBrandName }.Where(i => !string.IsNullOrEmpty(i)));
            }
        }

        /// <summary>
        /// Vrací popis plánu práce převedený na jeden řádek (jen pokud je definován)
        /// </summary>
        public string SingleLineDescription
        {
            get
            {
                if (!string.IsNullOrEmpty(Description))
                {
                    // Environment.NewLine is replaced first and then any lone '\n' or '\r'. This
                    // way text with foreign line endings also ends up on one line; a "\r\n" pair
                    // on Windows becomes a single space.
                    return Description.Replace(Environment.NewLine, " ").Replace('\n', ' ').Replace('\r', ' ');
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the full description.
        /// </summary>
        public string FullDescription
        {
            get
            {
                // Lines that are null or empty are left out, so a plan with no source name starts
                // with the contact line.
                return string.Join(Environment.NewLine, new[]
                {
                        this.WorkSourceName,
                        this.ContactDescription,
                        this.FullWorkName
                    }.Where(i => !string.IsNullOrEmpty(i)));
            }
        }

        /// <summary>
        /// Gets the full name of the work - so called worktype and description.
        /// </summary>
        public string FullWorkName
        {
            get
            {
                // When there is no description, only the work type name is shown, without a
                // trailing dash.
                return !string.IsNullOrEmpty(Description) ? WorkTypeName + " – " + SingleLineDescription : WorkTypeName;
            }
        }

        /// <summary>
        /// indicating whether the document has store location summary.
        /// </summary>
        public bool HasStoreLocationSummary
        {
            get { return !string.IsNullOrEmpty(StoreLocationSummary); }
        }

        /// <summary>
        /// indicating whether the document has anonymous customer.
        /// </summary>
        public bool IsAnonymousCustomer
        {
            // Customer contact ID 4 marks the anonymous customer. For that customer the contact
            // text comes from DocNoteInternal instead of the vehicle and customer fields.
            get { return IDContactCustomer == 4; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the current flow is the work plan flow.
        /// </summary>
        public bool IsCurrentFlowWorkPlan
        {
            get { return ReadProperty(IsCurrentFlowWorkPlanProperty); }
            set { SetProperty(IsCurrentFlowWorkPlanProperty, value); }
        }

        #endregion

        #region Static Factory Methods

        internal static WorkPlan New()
        {
            // int.MinValue as the ID marks a plan that has not been saved yet.
            return New(new Criteria(int.MinValue));
        }

        internal static WorkPlan New(int idWorkPlan)
        {
            return New(new Criteria(idWorkPlan));
        }

        /// <summary>
        /// Every new instance goes through Create so that the base defaults and the zero state IDs
        /// are set.
        /// </summary>
        private static WorkPlan New(Criteria criteria)
        {
            var result = new WorkPlan();
            result.Create(criteria);
            return result;
        }

        internal static WorkPlan Get(DataMap map)
        {
            return new WorkPlan(map);
        }

        private WorkPlan(DataMap map)
            : base(map)
        {
        }

        #endregion

        #region Business Methods

        public int LabelID
        {
            get { return GetLabelID(); }
            set { SetWorkFlag(value); }
        }

        public int StatusID
        {
            // Status is 0 when the plan is read-only, 1 when it is editable but
            // IsCurrentFlowWorkPlan is false, and 3 when it is editable and IsCurrentFlowWorkPlan
            // is true. The value is derived, so the setter ignores what it is given.
            get { return !this.IsReadOnly ? !this.IsCurrentFlowWorkPlan ? 1 : 3 : 0; }
            set { }
        }

        /// <summary>
        /// Gets a value indicating whether the work plan is simple work plan.
        /// </summary>
        public bool IsSimpleWorkPlan
        {
            // Only work types 100 and 4000 count as simple. They control whether LabelID can be
            // used at all.
            get { return this.IDWorkType == 100 || this.IDWorkType == 4000 ? true : false; }
        }

        /// <summary>
        ///  Gets a value indicating whether the value of the DocNote property has changed.
        /// </summary>
        public bool HasDocNoteChanged
        {
            get { return this.FieldManager.IsFieldDirty(DocNoteProperty); }
        }

        /// <summary>
        ///  Gets a value indicating whether the value of the IDWorkSource property has changed.
        /// </summary>
        public bool HasIDWorkSourceChanged
        {
            get { return this.FieldManager.IsFieldDirty(IDWorkSourceProperty); }
        }

        /// <summary>
        /// Gets a value indicating whether the value of the WorkFlag property has changed.
        /// </summary>
        public bool HasWorkFlagChanged
        {
            // WorkFlag is kept inside DocFlag, so this also reports true when only the km-state
            // bit changed.
            get { return this.FieldManager.IsFieldDirty(DocFlagProperty); }
        }

        private int GetLabelID()
        {
            // Simple work plans have no label and always report -1. Other plans expose the
            // WorkFlag bits as an int.
            return this.IsSimpleWorkPlan ? -1 : (int)this.WorkFlag;
        }

        private void SetWorkFlag(int labelID)
        {
            // Setting a label on a simple work plan is ignored, so the setter does not round-trip
            // the value for those plans.
            if (!this.IsSimpleWorkPlan)
                this.WorkFlag = (DocFlag)labelID;
        }

        public override bool CanWriteProperty(string propertyName)
        {
            // DocFlag is always writable, even on a read-only plan. This lets WorkFlag and
            // DocKMStateUpdated change it whatever the base class rules are.
            return propertyName == "DocFlag" ? true : base.CanWriteProperty(propertyName);
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // Properties derived from the changed field raise their own change notifications so
            // that bindings refresh. If a new derived property is added, its source field has to
            // be listed here too.
            if (propertyName == "DocFlag")
            {
                OnPropertyChanged("WorkFlag");
            }
            else if (propertyName == "CustomerName" || propertyName == "SPZ" || propertyName == "VehicleBrandName")
            {
                OnPropertyChanged("ContactDescription");
                OnPropertyChanged("FullContactDescription");
            }
            else if (propertyName == "IsReadOnly" || propertyName == "IsCurrentFlowWorkPlan")
                OnPropertyChanged("StatusID");
        }
        
        /// <summary>
        /// Marks the plán práce as saved.
        /// </summary>
        public void MarkAsSaved(int idWorkPlan, int idWorkRequirement, int idDoc, int idStateDoc, int idFlow, int idStateFlow, int rowNumber, int idContactCustomer)
        {
            // The keys assigned on save are loaded without change tracking or rule checks, so they
            // do not mark the object dirty. The base call then records the work plan and
            // requirement IDs.
            LoadProperty(IDDocProperty, idDoc);
            LoadProperty(IDStateDocProperty, idStateDoc);
            LoadProperty(IDFlowProperty, idFlow);
            LoadProperty(IDStateFlowProperty, idStateFlow);
            LoadProperty(RowNumberProperty, rowNumber);
            LoadProperty(IDContactCustomerProperty, idContactCustomer);
            
            base.MarkAsSaved(idWorkPlan, idWorkRequirement);
            // An empty property name tells listeners that all properties may have changed, because
            // several keys were replaced at once.
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Sets the id plánu práce.
        /// </summary>
        public void SetIDWorkPlan(int idWorkPlan)
        {
            // Loaded without change tracking, so assigning the ID does not by itself mark the plan
            // dirty.
            this.LoadProperty(IDWorkPlanProperty, idWorkPlan);
        }

        #endregion

        #region Constructors

        private WorkPlan()
        { /* Require use of factory methods */
        }

        private WorkPlan(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region " Factory Methods "

        /// <summary>
        /// Creates a new instance of the class.
        /// </summary>
        protected override void Create(Criteria criteria)
        {
            base.Create(criteria);
            // Both state IDs start at 0, not int.MinValue. The read-only rule in Fetch treats 0 as
            // "no state".
            this.LoadProperty(IDStateDocProperty, 0);
            this.LoadProperty(IDStateFlowProperty, 0);
        }

        /// <summary>
        /// Fetches information from a DataMap.
        /// </summary>
        protected override void Fetch(DataMap map)
        {
            base.Fetch(map);
            // A flow state other than int.MinValue or 0 makes the fetched plan read-only. Create
            // sets IDStateFlow to 0, so a new plan stays writable until it is fetched with a real
            // state.
            this.IsReadOnly = this.IDStateFlow != int.MinValue && this.IDStateFlow != 0;
            // Marks the object as loaded from storage so it is not saved as new. This runs after
            // IsReadOnly is assigned.
            this.MarkOld();
        }

        #endregion
    }
}
