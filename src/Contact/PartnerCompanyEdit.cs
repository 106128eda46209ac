/*
 * Represents a company contact that also acts as a partner, keeping per-type partner entries in
 * PartnerCollection whose Selected flags decide which partner roles the company has. Position
 * tree, text and link collections are loaded only on first read and are saved only if they were
 * loaded. The static factories either build and fill the object directly when already running on
 * the server, or go through the DataPortal, which calls back into Create or Fetch. Update saves
 * the company first, then passes the resulting IDContact or IDPartner to each child collection, so
 * the children must be saved after the parent.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Security;
using AvalancheX.Services;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using VELVITO.Library.Contact;
using VELVITO.Library.Core;

namespace VELVITO.Library.BELSADEX.Contact
{
	[Serializable()]
	public sealed class PartnerCompanyEdit : ContactCompanyEdit, IPartner
	{
		#region Business.Properties and Fields

		#region Basic Properties

		/// <summary>
		/// Returns the IDPartner of the first selected partner entry, so at least one entry must be
		/// selected or First throws.
		/// </summary>
		public int IDPartner
		{
			get { return this.PartnerCollection.First(p => p.Selected).IDPartner; } 
		}

		/// <summary>
		/// Throws if PartnerCollection has no entry of the Customer object type.
		/// </summary>
		public bool IsCustomer
		{
			get { return this.PartnerCollection.First(i => i.IDObjectType == (int)ObjectTypeEnum.Customer).Selected; }
		}

		#region IDOwner
		private static IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => ((PartnerCompanyEdit)p).IDOwner, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

		public int IDOwner
		{
			get { return ReadProperty(IDOwnerProperty); }
			private set { LoadProperty(IDOwnerProperty, value); }
		}
		#endregion

		#region PartnerCollection

		private static IPropertyInfo<PartnerCollection> PartnerCollectionProperty = RegisterProperty<PartnerCollection>(p => ((PartnerCompanyEdit)p).PartnerCollection);

		public PartnerCollection PartnerCollection
		{
			get { return ReadProperty(PartnerCollectionProperty); }
		}
		#endregion

        #region PartnerPositionTreeCollection
        private static IPropertyInfo<PartnerPositionTreeCollection> PartnerPositionTreeCollectionProperty = RegisterProperty<PartnerPositionTreeCollection>(p => ((PartnerCompanyEdit)p).PartnerPositionTreeCollection);

        /// <summary>
        /// The first read fetches the tree for the current IDContact. Every read, not just the
        /// first, reapplies visibility from the currently selected partner types, so callers always
        /// see a filtered tree.
        /// </summary>
        public PartnerPositionTreeCollection PartnerPositionTreeCollection
        {
            get
            {
                if (!FieldManager.FieldHasValue(PartnerPositionTreeCollectionProperty))
                {
                    LoadProperty(PartnerPositionTreeCollectionProperty, PartnerPositionTreeCollection.Get(this.IDContact));
                }
                var partnerPositionTreeCollection = ReadProperty(PartnerPositionTreeCollectionProperty);
                partnerPositionTreeCollection.PartnerTypeVisibility(SelectedPartnerType());
                return partnerPositionTreeCollection;
            }
        }

        #endregion
        #region PartnerTextCollection

        private static IPropertyInfo<PartnerTextCollection> PartnerTextCollectionProperty = RegisterProperty<PartnerTextCollection>(p => ((PartnerCompanyEdit)p).PartnerTextCollection);

        public PartnerTextCollection PartnerTextCollection
        {
            get
            {
                if (!FieldManager.FieldHasValue(PartnerTextCollectionProperty))
                {
                    LoadProperty(PartnerTextCollectionProperty, PartnerTextCollection.Get(this.IDContact));
                }

                return ReadProperty(PartnerTextCollectionProperty);
            }
        }

        #endregion
        #region PartnerLinkCollection

        private static IPropertyInfo<PartnerLinkCollection> PartnerLinkCollectionProperty = RegisterProperty<PartnerLinkCollection>(p => ((PartnerCompanyEdit)p).PartnerLinkCollection);

        /// <summary>
        /// A new company gets an empty collection, because it has no stored links yet. An existing
        /// one fetches links by IDPartner, so it needs a selected partner entry.
        /// </summary>
        public PartnerLinkCollection PartnerLinkCollection
        {
            get
            {
                if (!FieldManager.FieldHasValue(PartnerLinkCollectionProperty))
                {
                    if (IsNew)
                    {
                        LoadProperty(PartnerLinkCollectionProperty, PartnerLinkCollection.New());
                    }
                    else
                    {
                        // int.MinValue cast to PartnerLinkDirection is passed as the direction
                        // argument.
                        LoadProperty(PartnerLinkCollectionProperty, PartnerLinkCollection.Get(this.IDPartner , (PartnerLinkDirection)int.MinValue));
                    }
                }

                return ReadProperty(PartnerLinkCollectionProperty);
            }
        }

        #endregion

        #region IPartners

        #region PartnerPositionTreeCollection

        /// <summary>
        /// Does the same as the PartnerPositionTreeCollection getter, but loads the tree through
        /// GetAsync so the caller is not blocked.
        /// </summary>
        public async Task<PartnerPositionTreeCollection> EnsurePartnerPositionTreeCollectionAsync()
        {
            if (!FieldManager.FieldHasValue(PartnerPositionTreeCollectionProperty))
            {
                LoadProperty(PartnerPositionTreeCollectionProperty, await PartnerPositionTreeCollection.GetAsync(IDContact));
            }

            var partnerPositionTreeCollection = ReadProperty(PartnerPositionTreeCollectionProperty);
            partnerPositionTreeCollection.PartnerTypeVisibility(this.SelectedPartnerType());

            return partnerPositionTreeCollection;
        }

        #endregion

        #region PartnerCollection

        /// <summary>
        /// idObjectType must match an entry in PartnerCollection, or the Selected assignment throws
        /// a NullReferenceException.
        /// </summary>
        public async Task SetPartnerAsync(int idObjectType, bool selected)
        {
            // Nutné pokud nebyla kolce aktuálně k/dispozici
            await this.EnsurePartnerPositionTreeCollectionAsync();

            this.PartnerCollection.FirstOrDefault(i => i.IDObjectType == idObjectType).Selected = selected;
        }

        #endregion
        #endregion
        /// <summary>
        /// Keeps the position tree's visibility in step with the partner roles whenever a partner
        /// entry's Selected flag changes. Changes to other properties are ignored.
        /// </summary>
        protected override void OnChildChanged(ChildChangedEventArgs e)
		{
            base.OnChildChanged(e);

            if (e.ChildObject is Partner && e.PropertyChangedArgs.PropertyName == "Selected")
            {
                this.PartnerPositionTreeCollection.PartnerTypeVisibility(this.SelectedPartnerType());
            }
        }

        /// <summary>
        /// Collects the IDObjectType of each selected entry, in collection order. For example,
        /// types 1 (selected), 2 (not selected) and 3 (selected) give [1, 3]. Remove only has an
        /// effect when an earlier selected entry carries the same type as a later unselected one.
        /// </summary>
        private List<int> SelectedPartnerType()
        {
            List<int> selectPartnerTypes = new List<int>();
            foreach (var partner in this.PartnerCollection)
            {
                if (partner.Selected)
                {
                    selectPartnerTypes.Add(partner.IDObjectType);
                }
                else
                {
                    selectPartnerTypes.Remove(partner.IDObjectType);
                }
            }

            return selectPartnerTypes;
        }

        #endregion

        #endregion

        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();
        }

        #region Factory Methods

        /// <summary>
        /// Passes string.Empty and int.MinValue to mean "not supplied", so Create leaves the
        /// matching defaults from base.Create untouched.
        /// </summary>
        public static new PartnerCompanyEdit New()
        {
            return New(new CriteriaCreate(string.Empty, int.MinValue, int.MinValue, int.MinValue));
        }

        /// <summary>
        /// Like New(), but stores idOwner, which Create passes on when loading PartnerCollection.
        /// </summary>
        public static PartnerCompanyEdit NewForB2B(int idOwner)
        {
            return New(new CriteriaCreate(string.Empty, int.MinValue, int.MinValue, idOwner));
        }

        /// <summary>
        /// Prefills NumID and IDCountry and preselects the partner of type idPartnerType. That type
        /// must exist in the loaded PartnerCollection.
        /// </summary>
        public static PartnerCompanyEdit New(string numID, int idCountry, int idPartnerType)
        {
            return New(new CriteriaCreate(numID, idCountry, idPartnerType, int.MinValue));
        }

        /// <summary>
        /// When already on the server, the object is built in-process without a DataPortal round
        /// trip. Otherwise DataPortal.Create routes the criteria to DataPortalCreate.
        /// </summary>
        private static PartnerCompanyEdit New(CriteriaCreate criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                PartnerCompanyEdit obj = new PartnerCompanyEdit();
                obj.Create(criteria);
                return obj;
            }

            return DataPortal.Create<PartnerCompanyEdit>(criteria);

        }

        public static Task<PartnerCompanyEdit> NewAsync(string numID, int idCountry, int idPartnerType)
        {
            return NewAsync(new CriteriaCreate(numID, idCountry, idPartnerType, int.MinValue));
        }

        /// <summary>
        /// On the server the same in-process creation runs on a pool thread via Task.Run. Elsewhere
        /// the DataPortal's async create is used.
        /// </summary>
        private static Task<PartnerCompanyEdit> NewAsync(CriteriaCreate criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                return Task.Run(() =>
                {
                    PartnerCompanyEdit obj = new PartnerCompanyEdit();
                    obj.Create(criteria);
                    return obj;
                });
            }
            else
            {
                return DataPortal.CreateAsync<PartnerCompanyEdit>(criteria);
            }
        }

        public static PartnerCompanyEdit Get(int idContact, int idOwner)
        {
            return Get(new ContactCompany.FetchCriteria(idContact, false, idOwner));
        }

        public static PartnerCompanyEdit Get(int idContact)
        {
            return Get(new ContactCompany.FetchCriteria(idContact));
        }

        /// <summary>
        /// Uses the same server/DataPortal split as New(CriteriaCreate). On the client,
        /// DataPortalFetch receives the criteria.
        /// </summary>
        private static PartnerCompanyEdit Get(ContactCompany.FetchCriteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var obj = new PartnerCompanyEdit();
                obj.Fetch(criteria);
                return obj;
            }

            return DataPortal.Fetch<PartnerCompanyEdit>(criteria);
        }

        /// <summary>
        /// Callback style fetch; the owner is always left at its default here.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<PartnerCompanyEdit>> completed, int idContact)
        {
            DataPortal.BeginFetch<PartnerCompanyEdit>(new ContactCompany.FetchCriteria(idContact), completed);
        }

        public static Task<PartnerCompanyEdit> GetAsync(int idContact)
        {
            return GetAsync(new ContactCompany.FetchCriteria(idContact));
        }

        private static Task<PartnerCompanyEdit> GetAsync(ContactCompany.FetchCriteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                return Task.Run(() =>
                {
                    var obj = new PartnerCompanyEdit();
                    obj.Fetch(criteria);
                    return obj;
                });
            }
            else
            {
                return DataPortal.FetchAsync<PartnerCompanyEdit>(criteria);
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Private constructors force callers through the factory methods. The serialization
        /// constructor restores state through the base class.
        /// </summary>
        private PartnerCompanyEdit() { }

        private PartnerCompanyEdit(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion

        #region Data Access

        /// <summary>
        /// Carries the creation arguments through the DataPortal. Empty NumID and int.MinValue
        /// values mean "not supplied".
        /// </summary>
        [Serializable()]
        private sealed class CriteriaCreate : CriteriaBase<CriteriaCreate>
        {
            #region Business.Properties and Fields

            #region NumID

            private static IPropertyInfo<string> NumIDProperty = RegisterProperty<string>(p => p.NumID);

            public string NumID
            {
                get { return ReadProperty(NumIDProperty); }
                private set { LoadProperty(NumIDProperty, value); }
            }
            #endregion

            #region IDCountry

            private static IPropertyInfo<int> IDCountryProperty = RegisterProperty<int>(p => p.IDCountry);

            public int IDCountry
            {
                get { return ReadProperty(IDCountryProperty); }
                private set { LoadProperty(IDCountryProperty, value); }
            }
            #endregion

            #region IDPartnerType

            private static IPropertyInfo<int> IDPartnerTypeProperty = RegisterProperty<int>(p => p.IDPartnerType);

            public int IDPartnerType
            {
                get { return ReadProperty(IDPartnerTypeProperty); }
                private set { LoadProperty(IDPartnerTypeProperty, value); }
            }
            #endregion

            #region IDOwner

            private static IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner);

            public int IDOwner
            {
                get { return ReadProperty(IDOwnerProperty); }
                private set { LoadProperty(IDOwnerProperty, value); }
            }

            #endregion

            #endregion

            #region Constructors

            public CriteriaCreate(string numID, int idCountry, int idPartnerType, int idOwner)
            {
                this.NumID = numID;
                this.IDCountry = idCountry;
                this.IDPartnerType = idPartnerType;
                this.IDOwner = idOwner;
            }

            private CriteriaCreate(SerializationInfo info, StreamingContext context) : base(info, context) { }

            #endregion
        }

        /// <summary>
        /// base.Create runs first so the defaults exist before selected fields are overwritten.
        /// IDOwner is copied unconditionally, so it stays int.MinValue when no owner was given. For
        /// example, New("123", int.MinValue, 4) sets NumID to "123", keeps the default country and
        /// selects partner type 4.
        /// </summary>
        private void Create(CriteriaCreate criteria)
        {
            base.Create();

            this.IDOwner = criteria.IDOwner;

            if (!String.IsNullOrEmpty(criteria.NumID))
            {
                base.NumID = criteria.NumID;
            }

            if (criteria.IDCountry != int.MinValue)
            {
                base.IDCountry = criteria.IDCountry;
            }

            // The partner collection is keyed by IDContact and IDObjectType, which base.Create has
            // just set. The final argument is true here and false in Fetch.
            LoadProperty(PartnerCollectionProperty, PartnerCollection.Get(this.IDContact, this.IDObjectType, this.IDOwner, int.MinValue, int.MinValue, int.MinValue, true));

            if (criteria.IDPartnerType != int.MinValue)
            {
                // Throws if no partner entry has the requested type.
                this.PartnerCollection.First(p => p.IDObjectType == criteria.IDPartnerType).Selected = true;
            }
        }

        /// <summary>
        /// base.Fetch has to run first, because the partner collection lookup uses the IDContact
        /// and IDObjectType that it loads.
        /// </summary>
        protected override void Fetch(ContactCompany.FetchCriteria criteria)
        {
            base.Fetch(criteria);

            this.IDOwner = criteria.IDOwner;

            LoadProperty(PartnerCollectionProperty, PartnerCollection.Get(this.IDContact, this.IDObjectType, this.IDOwner, int.MinValue, int.MinValue, int.MinValue, false));

            // Called after all loading, so the fetched object ends in the state that Update and
            // DeleteSelf check through IsDirty and IsNew.
            this.MarkOld();
        }

        /// <summary>
        /// The IDs are copied after base.Update, so a newly saved contact's ID reaches its
        /// children. Lazily loaded collections are saved only when present, since an unloaded
        /// collection cannot have been edited. The link collection uses IDPartner, which needs a
        /// selected partner entry.
        /// </summary>
        public override void Update()
        {
            if (!this.IsDirty)
            {
                return;
            }

            base.Update();

            this.PartnerCollection.IDContact = this.IDContact;
            this.PartnerCollection.Update();

            if (FieldManager.FieldHasValue(PartnerPositionTreeCollectionProperty))
            {
                this.PartnerPositionTreeCollection.IDContact = this.IDContact;
                this.PartnerPositionTreeCollection.Update();
            }

            if (FieldManager.FieldHasValue(PartnerTextCollectionProperty))
            {
                this.PartnerTextCollection.IDContact = this.IDContact;
                this.PartnerTextCollection.Update();
            }

            if (FieldManager.FieldHasValue(PartnerLinkCollectionProperty))
            {
                this.PartnerLinkCollection.IDPartner = this.IDPartner;
                this.PartnerLinkCollection.Update();
            }

            // Runs only after the company and every loaded child have been saved, using the first
            // selected partner's ID.
            PartnerVehicleOwnerB2BQueue.Execute(this.IDPartner);

            this.MarkOld();
        }

        /// <summary>
        /// Returns without deleting when the object is new, since nothing is stored for it, or when
        /// it is not dirty. After a delete, MarkNew makes the instance count as unsaved again.
        /// </summary>
        internal void DeleteSelf()
        {
            if (!this.IsDirty || this.IsNew)
            {
                return;
            }

            base.DeleteSelf();

            this.MarkNew();
        }

        #region DataPortal

        protected override void DataPortalCreate(object criteria)
        {
            this.Create((CriteriaCreate)criteria);
        }

        protected override void DataPortalFetch(object criteria)
        {
            this.Fetch((ContactCompany.FetchCriteria)criteria);
        }

        /// <summary>
        /// The transaction is completed only if Update finishes without throwing. The company row,
        /// the child collections and the queue call therefore commit or roll back together.
        /// </summary>
        protected override void DataPortalUpdate()
        {
            using (var ctx = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                this.Update();

                ctx.Complete();
            }
        }

        /// <summary>
        /// Wraps DeleteSelf in a transaction in the same way, so an exception leaves the deletion
        /// uncommitted.
        /// </summary>
        protected override void DataPortalDeleteSelf()
        {
            using (var ctx = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                this.DeleteSelf();

                ctx.Complete();
            }
        }

        #endregion

        #endregion
    }
}
