/*
 * Holds one read-only row of document summary data, built from a DataMap that DocInfoCollection's
 * fetch hands in for each row. Each public property only reads a statically registered property
 * field and none has a setter, so values can enter only through Fetch during construction. Get
 * calls the private constructor, which calls Fetch, and Fetch loads the map and then calls
 * MarkOld. The serialization constructor passes its arguments to the base and loads nothing
 * itself.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using BRATEREX.Library.BELSADEX.Properties;

namespace VELVITO.Library.BELSADEX.Doc
{
    /// <summary>
    /// Displays common information about documents. (Read Only object.)
    /// </summary>
    [Serializable]
    public sealed class DocInfo : BusinessBase<DocInfo>
    {
        #region Properties

        /// <summary>
        /// The lambda ties this static field to the IDDoc property, so one registration serves
        /// every instance. No label argument is passed here, just as for IDOwnerCompany and
        /// IDOwnerBranch, while the other properties each get a resource label.
        /// </summary>
        private static readonly IPropertyInfo<int> IDDocProperty =
            RegisterProperty<int>(p => p.IDDoc);
        /// <summary>
        /// Id dokumentu
        /// </summary>
        public int IDDoc => ReadProperty(IDDocProperty);

        /// <summary>
        /// This label comes from the fully qualified BRATEREX.Library.Properties.Resources, while
        /// IDState and several others use the Resources imported from the BELSADEX properties
        /// namespace. These are two separate resource sets, so a new label has to exist in
        /// whichever set its line names.
        /// </summary>
        private static readonly IPropertyInfo<int> IDObjectTypeProperty =
            RegisterProperty<int>(p => p.IDObjectType, BRATEREX.Library.Properties.Resources.DocInfo_IDType);
        /// <summary>
        /// Typ objektu dokumentu
        /// </summary>
        public int IDObjectType => ReadProperty(IDObjectTypeProperty);

        /// <summary>
        /// Uses the imported BELSADEX Resources, unlike the fully qualified set on IDObjectType
        /// just above.
        /// </summary>
        private static readonly IPropertyInfo<int> IDStateProperty =
            RegisterProperty<int>(p => p.IDState, Resources.DocInfo_IDState);
        /// <summary>
        /// Stav dokumentu
        /// </summary>
        public int IDState => ReadProperty(IDStateProperty);

        private static readonly IPropertyInfo<string> IDIconProperty =
            RegisterProperty<string>(p => p.IDIcon, BRATEREX.Library.Properties.Resources.DocInfo_IDIcon);
        /// <summary>
        /// Ikona dokumentu
        /// </summary>
        public string IDIcon => ReadProperty(IDIconProperty);

        private static readonly IPropertyInfo<int> VersionProperty =
            RegisterProperty<int>(p => p.Version, BRATEREX.Library.Properties.Resources.DocInfo_Version);
        /// <summary>
        /// Verze dokumentu
        /// </summary>
        public int Version => ReadProperty(VersionProperty);

        /// <summary>
        /// CreateTime is a non-nullable DateTime, so reading it never yields null.
        /// </summary>
        private static readonly IPropertyInfo<DateTime> CreateTimeProperty =
            RegisterProperty<DateTime>(p => p.CreateTime, Resources.DocInfo_CreateTime);
        /// <summary>
        /// Čas vytvoření
        /// </summary>
        public DateTime CreateTime => ReadProperty(CreateTimeProperty);

        private static readonly IPropertyInfo<string> CreateUserNameProperty =
            RegisterProperty<string>(p => p.CreateUserName, Resources.DocInfo_CreateUserName);
        /// <summary>
        /// Jméno tvůrce dokumentu
        /// </summary>
        public string CreateUserName => ReadProperty(CreateUserNameProperty);

        /// <summary>
        /// Number is held as a string, not a numeric type, so whatever text the row carries is kept
        /// as it comes.
        /// </summary>
        private static readonly IPropertyInfo<string> NumberProperty =
            RegisterProperty<string>(p => p.Number, BRATEREX.Library.Properties.Resources.DocInfo_Number);
        /// <summary>
        /// Číslo dokumentu
        /// </summary>
        public string Number => ReadProperty(NumberProperty);

        private static readonly IPropertyInfo<int> IDOwnerCompanyProperty =
            RegisterProperty<int>(p => p.IDOwnerCompany);
        /// <summary>
        /// Id firmy majitele
        /// </summary>
        public int IDOwnerCompany => ReadProperty(IDOwnerCompanyProperty);

        private static readonly IPropertyInfo<string> OwnerCompanyNameProperty =
            RegisterProperty<string>(p => p.OwnerCompanyName, BRATEREX.Library.Properties.Resources.DocInfo_OwnerCompanyName);
        /// <summary>
        /// Jméno majitele
        /// </summary>
        public string OwnerCompanyName => ReadProperty(OwnerCompanyNameProperty);

        private static readonly IPropertyInfo<int> IDOwnerBranchProperty =
            RegisterProperty<int>(p => p.IDOwnerBranch);
        /// <summary>
        /// Id provozovny majitele
        /// </summary>
        public int IDOwnerBranch => ReadProperty(IDOwnerBranchProperty);

        private static readonly IPropertyInfo<string> OwnerBranchNameProperty =
            RegisterProperty<string>(p => p.OwnerBranchName, BRATEREX.Library.Properties.Resources.DocInfo_OwnerBranchName);
        /// <summary>
        /// Jmeno majitele
        /// </summary>
        public string OwnerBranchName => ReadProperty(OwnerBranchNameProperty);

        /// <summary>
        /// SPZ is registered and read like the other string properties, with its label from the
        /// imported Resources.
        /// </summary>
        private static readonly IPropertyInfo<string> SPZProperty =
            RegisterProperty<string>(p => p.SPZ, Resources.DocInfo_SPZ);
        /// <summary>
        /// SPZ
        /// </summary>
        public string SPZ => ReadProperty(SPZProperty);

        /// <summary>
        /// WorkPlanDate is also a non-nullable DateTime, like CreateTime.
        /// </summary>
        private static readonly IPropertyInfo<DateTime> WorkPlanDateProperty =
            RegisterProperty<DateTime>(p => p.WorkPlanDate, Resources.DocInfo_WorkPlanDate);
        /// <summary>
        /// Datum
        /// </summary>
        public DateTime WorkPlanDate => ReadProperty(WorkPlanDateProperty);

        private static readonly IPropertyInfo<string> CustomerNameProperty =
            RegisterProperty<string>(p => p.CustomerName, Resources.DocInfo_CustomerName);
        /// <summary>
        /// Jméno zákazníka
        /// </summary>
        public string CustomerName => ReadProperty(CustomerNameProperty);

        private static readonly IPropertyInfo<string> VehicleDriverNameProperty =
            RegisterProperty<string>(p => p.VehicleDriverName, Resources.DocInfo_VehicleDriverName);
        /// <summary>
        /// Jméno řidiče
        /// </summary>
        public string VehicleDriverName => ReadProperty(VehicleDriverNameProperty);

        private static readonly IPropertyInfo<string> VehicleOwnerNameProperty =
            RegisterProperty<string>(p => p.VehicleOwnerName, Resources.DocInfo_VehicleOwnerName);
        /// <summary>
        /// Jméno vlastníka
        /// </summary>
        public string VehicleOwnerName => ReadProperty(VehicleOwnerNameProperty);

        private static readonly IPropertyInfo<string> BrandNameProperty =
            RegisterProperty<string>(p => p.BrandName, Resources.DocInfo_BrandName);
        /// <summary>
        /// Jméno značky
        /// </summary>
        public string BrandName => ReadProperty(BrandNameProperty);

        private static readonly IPropertyInfo<string> ModelSerieNameProperty =
            RegisterProperty<string>(p => p.ModelSerieName, Resources.DocInfo_ModelSerieName);
        /// <summary>
        /// Jmeno modelové řady
        /// </summary>
        public string ModelSerieName => ReadProperty(ModelSerieNameProperty);

        #endregion

        #region Factory methods

        /// <summary>
        /// Should be called only by DocInfoCollection.
        /// </summary>
        /// <param name="map"></param>
        /// <returns></returns>
        internal static DocInfo Get(DataMap map)
        {
            // Internal, so code outside this assembly cannot create a DocInfo. The collection's
            // fetch passes each row's map here, one call per row.
            return new DocInfo(map);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Private, so new instances come only through Get or through the serialization
        /// constructor.
        /// </summary>
        private DocInfo(DataMap map)
        {
            Fetch(map);
        }

        /// <summary>
        /// Serialization extended constructor
        /// </summary>
        /// <param name="info">SerializationInfo</param>
        /// <param name="context">StreamingContext</param>
        private DocInfo(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
        #endregion

        #region Data Access

        /// <summary>
        /// Fetch is the only place where this object's values get loaded. No property here has a
        /// setter.
        /// </summary>
        private void Fetch(DataMap map)
        {
            // Hands the whole row map to the base FetchValues. This is the only path by which the
            // registered read-only properties receive values.
            FetchValues(map);
            // MarkOld runs after the values are loaded, so the state it sets applies to a fully
            // filled object.
            MarkOld();
        }

        #endregion
    }
}
