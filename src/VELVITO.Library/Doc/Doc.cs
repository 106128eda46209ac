/*
 * Acts as the base business object for a document, read, saved, deleted and closed through stored
 * procedures, with virtual hooks for subclass extras. Create and Fetch both build the
 * contact-role, text and number children, look up the customer's partner and currency, build the
 * business conditions and set read-only state. Update writes the document row first, including XML
 * produced by a subclass, and then the children keyed by IDDoc. Closing runs pDoc_Close and only
 * then marks the state closed, which makes the document and its children read-only.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;

namespace VELVITO.Library.Doc
{
    /// <summary>
    /// A document: its row, flag, contact roles, texts and numbers (pDoc_S, pDoc_IU, pDoc_D, pDoc_Close).
    /// </summary>
    [Serializable]
    public abstract class Doc : BusinessBase<Doc>
    {
        /// <summary>
        /// Role type that marks the customer contact; the customer lookup, the Customer name and
        /// the required-customer rule all search for roles of this type.
        /// </summary>
        protected const int CustomerRoleType = (int)Core.ObjectTypeEnum.Customer;

        /// <summary>
        /// Registered as an insert output, so after the first save IDDoc holds the id the procedure
        /// assigned; the children below are saved under it.
        /// </summary>
        private static IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc, new PropertyMetadata.Insert { Output = typeof(int) });
        public int IDDoc => ReadProperty(IDDocProperty);

        private static IPropertyInfo<int> IDDocTypeProperty = RegisterProperty<int>(p => p.IDDocType);
        public int IDDocType => ReadProperty(IDDocTypeProperty);

        /// <summary>
        /// Defaults to 0; IsClosed treats 1 as closed and IsDocDeleted treats any negative value as
        /// deleted, and either one makes the document read-only.
        /// </summary>
        private static IPropertyInfo<int> IDStateProperty = RegisterProperty<int>(p => p.IDState, null, 0);
        public int IDState => ReadProperty(IDStateProperty);

        private static IPropertyInfo<int> IDOwnerCompanyProperty = RegisterProperty<int>(p => p.IDOwnerCompany);
        public int IDOwnerCompany => ReadProperty(IDOwnerCompanyProperty);

        private static IPropertyInfo<int> IDOwnerBranchProperty = RegisterProperty<int>(p => p.IDOwnerBranch);
        public int IDOwnerBranch => ReadProperty(IDOwnerBranchProperty);

        /// <summary>
        /// Also an insert output, so the number written by the save procedure is read back.
        /// </summary>
        private static IPropertyInfo<string> DocNumberProperty = RegisterProperty<string>(p => p.DocNumber, new PropertyMetadata.Insert { Output = typeof(string) });
        public string DocNumber => ReadProperty(DocNumberProperty);

        private static IPropertyInfo<DateTime> DocDateProperty = RegisterProperty<DateTime>(p => p.DocDate);
        public DateTime DocDate => ReadProperty(DocDateProperty);

        private static IPropertyInfo<int> IDCurrencyProperty = RegisterProperty<int>(p => p.IDCurrency);
        public int IDCurrency => ReadProperty(IDCurrencyProperty);

        private static IPropertyInfo<int> IDOrderingTypeProperty = RegisterProperty<int>(p => p.IDOrderingType);
        public int IDOrderingType => ReadProperty(IDOrderingTypeProperty);

        private static IPropertyInfo<int> IDTaxBizTypeProperty = RegisterProperty<int>(p => p.IDTaxBizType);
        public int IDTaxBizType => ReadProperty(IDTaxBizTypeProperty);

        private static IPropertyInfo<int> IDCountryProperty = RegisterProperty<int>(p => p.IDCountry);
        public int IDCountry => ReadProperty(IDCountryProperty);

        private static IPropertyInfo<decimal> PreliminaryRepairPriceProperty = RegisterProperty<decimal>(p => p.PreliminaryRepairPrice);
        public decimal PreliminaryRepairPrice
        {
            get => ReadProperty(PreliminaryRepairPriceProperty);
            set => SetProperty(PreliminaryRepairPriceProperty, value);
        }

        protected static IPropertyInfo<int> FlagProperty = RegisterProperty<int>(p => p.Flag, null, 0);
        public int Flag
        {
            get => ReadProperty(FlagProperty);
            set => SetProperty(FlagProperty, value);
        }

        /// <summary>
        /// Raw XML of subclass-specific data: Fetch parses it and passes it to FillDataFromXml, and
        /// Update rebuilds or clears it before saving.
        /// </summary>
        private static IPropertyInfo<string> XmlDataProperty = RegisterProperty<string>(p => p.XmlData);
        private string XmlData => ReadProperty(XmlDataProperty);

        /// <summary>
        /// Properties marked this way are filled by separate calls rather than from the pDoc_S row;
        /// IDContactPartner comes from LoadCustomerAsync and the children from their own Get
        /// methods.
        /// </summary>
        private static IPropertyInfo<int> IDContactPartnerProperty = RegisterProperty<int>(p => p.IDContactPartner, new PropertyMetadata.Fetch(false));
        public int IDContactPartner => ReadProperty(IDContactPartnerProperty);

        protected static IPropertyInfo<int?> IDCustomerB2BPartnerProperty = RegisterProperty<int?>(p => p.IDCustomerB2BPartner, new PropertyMetadata.Fetch(false));
        public int? IDCustomerB2BPartner => ReadProperty(IDCustomerB2BPartnerProperty);

        private static IPropertyInfo<DocBizCond> DocBizCondProperty = RegisterProperty<DocBizCond>(p => p.DocBizCond, new PropertyMetadata.Fetch(false));
        public DocBizCond DocBizCond => ReadProperty(DocBizCondProperty);

        private static IPropertyInfo<DocContactRoleCollection> DocContactRoleCollectionProperty = RegisterProperty<DocContactRoleCollection>(p => p.DocContactRoleCollection, new PropertyMetadata.Fetch(false));
        public DocContactRoleCollection DocContactRoleCollection => ReadProperty(DocContactRoleCollectionProperty);

        private static IPropertyInfo<DocTextCollection> DocTextCollectionProperty = RegisterProperty<DocTextCollection>(p => p.DocTextCollection, new PropertyMetadata.Fetch(false));
        public DocTextCollection DocTextCollection => ReadProperty(DocTextCollectionProperty);

        protected static IPropertyInfo<DocNumberCollection> DocNumberCollectionProperty = RegisterProperty<DocNumberCollection>(p => p.DocNumberCollection, new PropertyMetadata.Fetch(false));
        public DocNumberCollection DocNumberCollection => ReadProperty(DocNumberCollectionProperty);

        /// <summary>
        /// Customer has no stored value of its own; it is the target that the customer validation
        /// rule is attached to, while the getter returns the customer role's contact name, or null
        /// when no customer role exists.
        /// </summary>
        private static IPropertyInfo<string> CustomerProperty = RegisterProperty<string>(p => p.Customer, new PropertyMetadata.Fetch(false), new PropertyMetadata.TrackStatus(false, false, false));
        public string Customer => DocContactRoleCustomer?.ContactName;

        /// <summary>
        /// Returns the first role whose type is the customer type, or null when the collection has
        /// none.
        /// </summary>
        public DocContactRole DocContactRoleCustomer => DocContactRoleCollection.FirstOrDefault(r => r.IDDocContactRoleType == CustomerRoleType);

        public string DocNote
        {
            // The note is the text of type 10010; a missing text of that type reads as an empty
            // string, and setting goes through SetDocText.
            get => DocTextCollection.FirstOrDefault(t => t.IDTextType == 10010)?.Text ?? string.Empty;
            set => DocTextCollection.SetDocText(10010, value);
        }

        public bool IsClosed => IDState == 1;
        public bool IsDocDeleted => IDState < 0;
        /// <summary>
        /// Compares the document's owner branch with the branch of the signed-in user.
        /// </summary>
        public bool IsCurrentOwnerBranch => IDOwnerBranch == ApplicationContext.User.Identity.IDBranch;

        protected Doc() { }
        protected Doc(SerializationInfo info, StreamingContext context) : base(info, context) { }

        protected override void AddBusinessRules()
        {
            // The rule is bound to the Customer property, so ValidateVATNumCheck can rerun it by
            // that property's name.
            ValidationRules.AddRule(IsCustomerValid, new AvalancheX.Validation.RuleArgs(CustomerProperty));
        }

        /// <summary>
        /// Subclasses override this to make a customer mandatory; in the base class the rule always
        /// succeeds.
        /// </summary>
        protected virtual bool IsCustomerRequired => false;

        private static AvalancheX.Validation.RuleResult IsCustomerValid(object target, AvalancheX.Validation.RuleArgs e)
        {
            Doc d = (Doc)target;
            // A missing customer role and a role whose contact is int.MinValue both count as no
            // customer; for example, a document created with no customer id fails here only when
            // IsCustomerRequired is true.
            if (d.IsCustomerRequired && (d.DocContactRoleCustomer?.IDContact ?? int.MinValue) == int.MinValue)
                return BRATEREX.Library.Properties.Resources.Doc_CustomerRequired;
            return AvalancheX.Validation.RuleResult.Success;
        }

        public async Task LoadCustomerAsync()
        {
            // int.MinValue stands for "no contact". In that case no lookup runs, the row array
            // stays empty, and both IDContactPartner and _customerIDCurrency become int.MinValue.
            int idContact = DocContactRoleCustomer?.IDContact ?? int.MinValue;
            var map = new DataMap { { "IDContact", idContact }, { "IDOwnerCompany", IDOwnerCompany } };
            // The synchronous persister call is wrapped in Task.Run so the method can await it;
            // only the first returned row is read.
            var rows = idContact == int.MinValue ? new DataMap[0] : await Task.Run(() => ServiceProvider.GetService<IPersister>().Fetch(null, "pDocCustomer_S", -1, map));
            // DataValue.To converts the stored value to int before the cast.
            LoadProperty(IDContactPartnerProperty, rows.Length == 0 ? int.MinValue : (int)DataValue.To(typeof(int), rows[0]["IDContactPartner"]));
            _customerIDCurrency = rows.Length == 0 ? int.MinValue : (int)DataValue.To(typeof(int), rows[0]["IDCurrency"]);
        }

        /// <summary>
        /// This field is not carried through serialization, so it only has meaning on the side
        /// where LoadCustomerAsync ran, and until LoadDocBizCondAsync reads it.
        /// </summary>
        [NonSerialized]
        private int _customerIDCurrency = int.MinValue;

        /// <summary>The conditions of the customer: its partner and its currency (which the document takes), else the document's.</summary>
        public Task LoadDocBizCondAsync()
        {
            // The customer's currency replaces the document's only when one was found. For
            // example, a customer currency of 7 and a document currency of 5 leave IDCurrency at
            // 7, and DocBizCond is built with 7.
            if (_customerIDCurrency != int.MinValue)
                LoadProperty(IDCurrencyProperty, _customerIDCurrency);
            LoadProperty(DocBizCondProperty, DocBizCond.New(IDContactPartner, IDOrderingType, IDCurrency));
            return Task.CompletedTask;
        }

        /// <summary>Keeps the document's ordering type and currency and takes the new customer's partner.</summary>
        public Task ResolveChangedCustomerBizCondAsync()
        {
            // Rebuilds the conditions from the current ones, so only the partner changes. Starting
            // from (partner 4, ordering 2, currency 7) with a new partner 9 gives (9, 2, 7).
            // DocBizCond must already exist and LoadCustomerAsync must have run first to supply
            // the new partner.
            LoadProperty(DocBizCondProperty, DocBizCond.New(IDContactPartner, DocBizCond.IDOrderingType, DocBizCond.IDCurrency));
            return Task.CompletedTask;
        }

        public void ValidateVATNumCheck(bool force)
        {
            // Reruns the rules attached to Customer, which include the required-customer check.
            ValidationRules.CheckRules(CustomerProperty.Name);
        }

        #region Data access

        /// <summary>
        /// Builds a new document from the criteria, dated today, with a customer role, an optional
        /// supplier role, text slots 10010, 10040, 10050 and 10060, and number slot 10090.
        /// </summary>
        protected virtual void Create(Criteria criteria)
        {
            LoadProperty(IDDocTypeProperty, criteria.IDDocType);
            LoadProperty(IDOwnerBranchProperty, criteria.IDOwnerBranch);
            LoadProperty(IDOwnerCompanyProperty, criteria.IDOwnerCompany);
            LoadProperty(IDTaxBizTypeProperty, criteria.IDTaxBizType);
            LoadProperty(DocDateProperty, DateTime.Today);
            var roles = DocContactRoleCollection.New();
            // The customer role is added even when IDDocContactCustomer is int.MinValue; such a
            // role has no contact, and the validation rule treats it as no customer.
            roles.AddNew(CustomerRoleType, criteria.IDDocContactCustomer);
            // int.MinValue in the criteria means no supplier, so no role of type 3100 is added.
            if (criteria.IDDocContactSupplier != int.MinValue)
                roles.AddNew(3100, criteria.IDDocContactSupplier);
            LoadProperty(DocContactRoleCollectionProperty, roles);
            LoadProperty(DocTextCollectionProperty, DocTextCollection.New(10010, 10040, 10050, 10060));
            LoadProperty(DocNumberCollectionProperty, DocNumberCollection.New(10090));
            // Waits for the customer lookup because Create is synchronous; it must finish before
            // LoadDocBizCondAsync reads the partner and the customer currency.
            LoadCustomerAsync().Wait();
            LoadDocBizCondAsync();
            // A new document has state 0, so this leaves it editable; CheckRules then reports a
            // missing required customer straight away.
            ResolveReadOnly();
            CheckRules();
        }

        protected virtual void Fetch(FetchCriteria criteria)
        {
            // The document row is loaded first because IDDoc, IDState and XmlData, which the steps
            // below read, come from it.
            Fetch("pDoc_S", criteria);
            LoadProperty(DocContactRoleCollectionProperty, DocContactRoleCollection.Get(IDDoc));
            LoadProperty(DocTextCollectionProperty, DocTextCollection.Get(IDDoc, 10010, 10040, 10050, 10060));
            LoadProperty(DocNumberCollectionProperty, DocNumberCollection.Get(IDDoc, 10090));
            string xml = XmlData;
            // Only a non-empty XML string is parsed and handed to the subclass.
            if (!string.IsNullOrEmpty(xml))
            {
                var xmlData = new XmlDocument();
                xmlData.LoadXml(xml);
                FillDataFromXml(xmlData);
            }
            LoadCustomerAsync().Wait();
            // Unlike Create, this keeps the stored currency; only the partner comes from the
            // customer lookup, and the looked-up customer currency is not applied.
            LoadProperty(DocBizCondProperty, DocBizCond.New(IDContactPartner, IDOrderingType, IDCurrency));
            // Flow rows are loaded before ResolveReadOnly so that ResolveFlowReadOnly can reach
            // them, and MarkOld comes last so the loads above do not leave the document marked as
            // changed.
            FetchFlowCollection();
            ResolveReadOnly();
            MarkOld();
        }

        protected virtual void FetchFlowCollection() { }

        protected virtual void FillDataFromXml(XmlDocument xmlData) { }

        protected virtual bool ShouldLoadDataIntoXml() => false;

        protected virtual void LoadDataIntoXml(XmlDocument xmlData, XmlElement root) { }

        protected virtual void Update()
        {
            string xml = null;
            // When the subclass does not ask for XML, XmlData is set to null before the save;
            // otherwise a Data root element is built and filled by LoadDataIntoXml.
            if (ShouldLoadDataIntoXml())
            {
                var xmlData = new XmlDocument();
                var root = xmlData.CreateElement("Data");
                xmlData.AppendChild(root);
                LoadDataIntoXml(xmlData, root);
                xml = xmlData.OuterXml;
            }
            LoadProperty(XmlDataProperty, xml);
            // The row is saved before the children because, on insert, IDDoc is known only after
            // pDoc_IU returns it.
            Update("pDoc_IU", new DataMap { { "IDUser", ApplicationContext.User.Identity.IDUser } });
            DocContactRoleCollection.Update(IDDoc);
            DocTextCollection.Update(IDDoc);
            DocNumberCollection.Update(IDDoc);
            UpdateFlowCollection();
        }

        protected virtual void UpdateFlowCollection() { }

        protected virtual void DeleteSelf()
        {
            // Passes only IDDoc to pDoc_D.
            ServiceProvider.GetService<IPersister>().Execute("pDoc_D", new DataMap { { "IDDoc", IDDoc } });
        }

        /// <summary>Closes the document and makes it read-only.</summary>
        public async Task CloseAsync()
        {
            // The local state changes only after pDoc_Close completes; if it throws, AfterClose is
            // skipped and the document stays editable.
            await CloseCore();
            AfterClose();
        }

        /// <summary>
        /// Subclasses can pass extra procedure parameters, which are added to the map after IDDoc
        /// and IDUser.
        /// </summary>
        protected virtual Task CloseCore(ParameterMap additionalParameters = null)
        {
            var map = new DataMap { { "IDDoc", IDDoc }, { "IDUser", ApplicationContext.User.Identity.IDUser } };
            if (additionalParameters != null)
                foreach (var p in additionalParameters)
                    map.Add(p.Key, p.Value);
            return Task.Run(() => ServiceProvider.GetService<IPersister>().Execute("pDoc_Close", map));
        }

        protected virtual void AfterClose()
        {
            // Sets the value IsClosed checks, so ResolveReadOnly then locks the document and its
            // children.
            LoadProperty(IDStateProperty, 1);
            ResolveReadOnly();
        }

        protected void ResolveReadOnly()
        {
            // The read-only flag is pushed to each child collection through their own IsReadOnly
            // setters; numbers and flow go through virtual hooks so subclasses can decide
            // differently for them.
            IsReadOnly = IsClosed || IsDocDeleted;
            DocContactRoleCollection.IsReadOnly = IsReadOnly;
            DocTextCollection.IsReadOnly = IsReadOnly;
            ResolveDocNumberReadOnly();
            ResolveFlowReadOnly();
        }

        protected virtual void ResolveFlowReadOnly() { }

        protected virtual void ResolveDocNumberReadOnly()
        {
            DocNumberCollection.IsReadOnly = IsReadOnly;
        }

        /// <summary>
        /// Each portal entry casts its criteria to the type this class expects; any other criteria
        /// type throws InvalidCastException.
        /// </summary>
        protected override void DataPortalCreate(object criteria) => Create((Criteria)criteria);
        protected override void DataPortalFetch(object criteria) => Fetch((FetchCriteria)criteria);
        protected override void DataPortalUpdate() => Update();
        protected override void DataPortalDeleteSelf() => DeleteSelf();

        #endregion

        /// <summary>
        /// Carries the values Create uses; int.MinValue for IDDocContactSupplier means no supplier
        /// role.
        /// </summary>
        [Serializable]
        public class Criteria : CriteriaBase<Criteria>
        {
            private static IPropertyInfo<int> IDDocTypeProperty = RegisterProperty<int>(p => p.IDDocType);
            public int IDDocType { get => ReadProperty(IDDocTypeProperty); private set => LoadProperty(IDDocTypeProperty, value); }
            private static IPropertyInfo<int> IDOwnerBranchProperty = RegisterProperty<int>(p => p.IDOwnerBranch);
            public int IDOwnerBranch { get => ReadProperty(IDOwnerBranchProperty); private set => LoadProperty(IDOwnerBranchProperty, value); }
            private static IPropertyInfo<int> IDOwnerCompanyProperty = RegisterProperty<int>(p => p.IDOwnerCompany);
            public int IDOwnerCompany { get => ReadProperty(IDOwnerCompanyProperty); private set => LoadProperty(IDOwnerCompanyProperty, value); }
            private static IPropertyInfo<int> IDTaxBizTypeProperty = RegisterProperty<int>(p => p.IDTaxBizType);
            public int IDTaxBizType { get => ReadProperty(IDTaxBizTypeProperty); private set => LoadProperty(IDTaxBizTypeProperty, value); }
            private static IPropertyInfo<int> IDVATCalcTypeProperty = RegisterProperty<int>(p => p.IDVATCalcType);
            public int IDVATCalcType { get => ReadProperty(IDVATCalcTypeProperty); private set => LoadProperty(IDVATCalcTypeProperty, value); }
            private static IPropertyInfo<int> IDDocContactCustomerProperty = RegisterProperty<int>(p => p.IDDocContactCustomer);
            public int IDDocContactCustomer { get => ReadProperty(IDDocContactCustomerProperty); private set => LoadProperty(IDDocContactCustomerProperty, value); }
            private static IPropertyInfo<int> IDDocContactSupplierProperty = RegisterProperty<int>(p => p.IDDocContactSupplier);
            public int IDDocContactSupplier { get => ReadProperty(IDDocContactSupplierProperty); private set => LoadProperty(IDDocContactSupplierProperty, value); }

            public Criteria(int idDocType, int idOwnerBranch, int idOwnerCompany, int idTaxBizType, int idVATCalcType, int idDocContactCustomer, int idDocContactSupplier)
            {
                IDDocType = idDocType;
                IDOwnerBranch = idOwnerBranch;
                IDOwnerCompany = idOwnerCompany;
                IDTaxBizType = idTaxBizType;
                IDVATCalcType = idVATCalcType;
                IDDocContactCustomer = idDocContactCustomer;
                IDDocContactSupplier = idDocContactSupplier;
            }

            protected Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }

        [Serializable]
        public class FetchCriteria : CriteriaBase<FetchCriteria>
        {
            private static IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);
            public int IDDoc { get => ReadProperty(IDDocProperty); private set => LoadProperty(IDDocProperty, value); }

            public FetchCriteria(int id) { IDDoc = id; }
            protected FetchCriteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }
    }
}
