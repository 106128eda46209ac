using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Security;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;
using BRATEREX.Library;
using BRATEREX.Library.BELSADEX;
using VELVITO.Library.Contact;

namespace VELVITO.Library.BELSADEX.Contact
{
	[Serializable]
	public sealed class PartnerVehicleEdit : ContactVehicle, IPartner
	{
		#region Business Properties

		/// <summary>
		/// Stav KM nacteny z DB (sloupec KMState).
		/// </summary>
		private static readonly IPropertyInfo<int> KMStateOriginalProperty = RegisterProperty<int>(p => ((PartnerVehicleEdit)p).KMStateOriginal, new IPropertyMetadata[]
		{
			new PropertyMetadata.Insert(false),
			new PropertyMetadata.Update(false),
			new PropertyMetadata.TrackStatus(false, true, true),
			new PropertyMetadata.Mapping("KMState")
		});
		/// <summary>
		/// Stav KM nacteny z DB (sloupec KMState).
		/// </summary>
		public int KMStateOriginal
		{
			get { return ReadProperty(KMStateOriginalProperty); }
			private set { SetProperty(KMStateOriginalProperty, value); }
		}

		/// <summary>
		/// Priznak, ze stav KM byl pri ulozeni zvysen.
		/// </summary>
		private static readonly IPropertyInfo<bool> KMStateUpdatedProperty = RegisterProperty<bool>(p => ((PartnerVehicleEdit)p).KMStateUpdated, new IPropertyMetadata[]
		{
			new PropertyMetadata.Fetch(false),
			new PropertyMetadata.Insert(false),
			new PropertyMetadata.Update(false),
			new PropertyMetadata.TrackStatus(false, true, true)
		});
		/// <summary>
		/// Priznak, ze stav KM byl pri ulozeni zvysen.
		/// </summary>
		public bool KMStateUpdated
		{
			get { return ReadProperty(KMStateUpdatedProperty); }
			set { SetProperty(KMStateUpdatedProperty, value); }
		}

		/// <summary>
		/// Value of KM is to be required (Compulsory)
		/// </summary>
		private static readonly IPropertyInfo<bool> KMRequiredProperty = RegisterProperty<bool>(p => ((PartnerVehicleEdit)p).KMRequired, new IPropertyMetadata[]
		{
			new PropertyMetadata.Fetch(false),
			new PropertyMetadata.Insert(false),
			new PropertyMetadata.Update(false),
			new PropertyMetadata.TrackStatus(false, true, true)
		});
		/// <summary>
		/// Value of KM is to be required (Compulsory)
		/// </summary>
		public bool KMRequired
		{
			get { return ReadProperty(KMRequiredProperty); }
			set { SetProperty(KMRequiredProperty, value); }
		}

		/// <summary>
		/// Odkaz na Partnera, se kterym je spojen (= ID objektu).
		/// </summary>
		int IDPartner
		{
			// Throws when no partner is selected; with several selected, only the first one found
			// is used.
			get { return this.PartnerCollection.First(p => p.Selected).IDPartner; }
		}
		/// <summary>
		/// Seznam partneru, se kterymi je Vozidlo spojene.
		/// </summary>
		private static readonly IPropertyInfo<PartnerCollection> PartnerCollectionProperty = RegisterProperty<PartnerCollection>(p => ((PartnerVehicleEdit)p).PartnerCollection);
		/// <summary>
		/// Seznam partneru, se kterymi je Vozidlo spojene.
		/// </summary>
		public PartnerCollection PartnerCollection
		{
			get { return ReadProperty(PartnerCollectionProperty); }
		}

		/// <summary>
		/// Seznam textovych poli.
		/// </summary>
		private static readonly IPropertyInfo<PartnerTextCollection> PartnerTextCollectionProperty = RegisterProperty<PartnerTextCollection>(p => ((PartnerVehicleEdit)p).PartnerTextCollection);
		/// <summary>
		/// Seznam textovych poli.
		/// </summary>
		public PartnerTextCollection PartnerTextCollection
		{
			get { return ReadProperty(PartnerTextCollectionProperty); }
		}

		/// <summary>
		/// Specificke polozky vztazene k zakazce.
		/// </summary>
		private static readonly IPropertyInfo<PartnerVehicleLink> PartnerVehicleLinkProperty = RegisterProperty<PartnerVehicleLink>(p => ((PartnerVehicleEdit)p).PartnerVehicleLink);
		/// <summary>
		/// Specificke polozky vztazene k zakazce.
		/// </summary>
		public PartnerVehicleLink PartnerVehicleLink
		{
			get { return ReadProperty(PartnerVehicleLinkProperty); }
		}

		/// <summary>
		/// Obecná FlowInfo pro Partnera vázaná k Vozidlu.
		/// </summary>
		private static readonly IPropertyInfo<PartnerVehicleFlowItemInfoCollection> PartnerVehicleFlowItemInfoCollectionProperty = RegisterProperty<PartnerVehicleFlowItemInfoCollection>(p => ((PartnerVehicleEdit)p).PartnerVehicleFlowItemInfoCollection);
		/// <summary>
		/// Obecná FlowInfo pro Partnera vázaná k Vozidlu.
		/// </summary>
		public PartnerVehicleFlowItemInfoCollection PartnerVehicleFlowItemInfoCollection
		{
			get { return ReadProperty(PartnerVehicleFlowItemInfoCollectionProperty); }
		}

		/// <summary>
		/// Poznamka.
		/// </summary>
		private static readonly IPropertyInfo<string> NoteProperty = RegisterProperty<string>(p => ((PartnerVehicleEdit)p).Note, BRATEREX.Library.BELSADEX.Properties.Resources.PartnerVehicleEdit_Note, new IPropertyMetadata[]
		{
			new PropertyMetadata.Fetch(false),
			new PropertyMetadata.Insert(false),
			new PropertyMetadata.Update(false),
			new PropertyMetadata.TrackStatus(false, false, false)
		});
		/// <summary>
		/// Poznamka.
		/// </summary>
		public string Note
		{
			// Note reads and writes the text entry of type 10; it throws if the loaded text
			// collection has no such entry.
			get { return PartnerTextCollection.First(p => p.IDTextType == 10).Text; }
			set
			{
				this.PartnerTextCollection.First(p => p.IDTextType == 10).Text = value;
				// Note is not backed by its own field, so the change is raised manually for
				// bindings and rules to see it.
				OnPropertyChanged(NoteProperty);
			}
		}

		#endregion

		#region Business Methods

		/// <summary>
		/// Indicates read-only state of the business object.
		/// </summary>
		/// <value type="bool">Read-only state.</value>
		public override bool IsReadOnly
		{
			get { return base.IsReadOnly; }
			set
			{
				base.IsReadOnly = value;
				// Read-only state is pushed down to the child collections so they cannot be edited
				// while the vehicle is locked; the flow info collection is not included.
				this.PartnerCollection.IsReadOnly = this.IsReadOnly;
				this.PartnerTextCollection.IsReadOnly = this.IsReadOnly;
				this.PartnerVehicleLink.IsReadOnly = this.IsReadOnly;
			}
		}

		/// <summary>
		/// List of all selected partner types
		/// </summary>
		private List<int> SelectedPartnerType()
		{
			List<int> selectedPartnerType = new List<int>();
			foreach (Partner item in PartnerCollection)
			{
				if (item.Selected)
				{
					selectedPartnerType.Add(item.IDObjectType);
				}
				else
				{
					selectedPartnerType.Remove(item.IDObjectType);
				}
			}
			return selectedPartnerType;
		}

		/// <summary>
		/// Prida pravidla pro platnost objektu.
		/// </summary>
		protected override void AddBusinessRules()
		{
			base.AddBusinessRules();
			// Priority 0 lets the required check run before the minimum check at priority 1 on the
			// same property.
			this.ValidationRules.AddRule(KMRequiredRule, new RuleArgs(KMStateProperty), 0);
			this.ValidationRules.AddRule(KMStateMinValue, new RuleArgs(KMStateProperty), 1);
			// These flags feed KMStateMinValue and KMRequiredRule, so changing any of them
			// re-checks KMState.
			this.ValidationRules.AddDependentProperty(KMStateOriginalProperty, KMStateProperty);
			this.ValidationRules.AddDependentProperty(KMRequiredProperty, KMStateProperty);
			this.ValidationRules.AddDependentProperty(KMStateUpdatedProperty, KMStateProperty);
		}

		private static RuleResult KMRequiredRule(Object target, RuleArgs e)
		{
			// When KM is not required an empty reading is accepted.
			if (!((PartnerVehicleEdit)target).KMRequired)
			{
				return true;
			}
			return CommonRules.ValueRequired<Int32>(target, e);
		}

		private static RuleResult KMStateMinValue(Object target, RuleArgs e)
		{
			PartnerVehicleEdit t = (PartnerVehicleEdit)target;
			Int32 kmStateOriginal = t.KMStateOriginal;
			// Int32.MinValue marks a reading that was never stored, so the floor falls back to 0;
			// any stored value, even 0, is the floor itself. Example: stored 125000 gives a floor
			// of 125000, so entering 124900 fails.
			Int32 minValue = (kmStateOriginal == Int32.MinValue ? 0 : kmStateOriginal);
			// The floor only applies once a reading exists and the last save raised it; while the
			// stored value is 0 or the last save did not increase it, MinValue is told the value
			// may still be updated.
			Boolean canUpdate = (kmStateOriginal == 0 || !t.KMStateUpdated);
			Boolean kmRequired = t.KMRequired;

			CommonRules.MinValueRuleArgs<Int32> args = new CommonRules.MinValueRuleArgs<Int32>(e.PropertyInfo, minValue, canUpdate);
			// The minimum check only runs when KM is required; otherwise any value passes,
			// including one below the stored reading.
			if (kmRequired && !CommonRules.MinValue<Int32>(target, args).Result)
			{
				return string.Format(BRATEREX.Library.BELSADEX.Properties.Resources.PartnerVehicleEdit_KMMinValueRule, minValue);
			}
			return true;
		}

		#region Factory Methods

		/// <summary>
		/// Factory method. Vytvoří instanci Vozidlo.
		/// </summary>
		/// <param name="spz">SPZ vozidla, pokud neni null nebo empty</param>
		/// <param name="idPartnerType">ID typu partnera, se kterym chceme vozidlo svazat</param>
		/// <returns>Instance Vozidlo.</returns>
		public static PartnerVehicleEdit New(String spz, Int32 idPartnerType)
		{
			return New(new CreateCriteria(spz, idPartnerType));
		}

		private static PartnerVehicleEdit New(CreateCriteria criteria)
		{
			// On the server the object is built directly, avoiding another pass through the data
			// portal.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				PartnerVehicleEdit item = new PartnerVehicleEdit();
				item.Create(criteria);
				return item;
			}
			else
			{
				return DataPortal.Create<PartnerVehicleEdit>(criteria);
			}
		}

		/// <summary>
		/// Asynchronni factory method. Vytvoří instanci Vozidlo.
		/// </summary>
		/// <param name="spz">SPZ vozidla, pokud neni null nebo empty</param>
		/// <param name="idPartnerType">ID typu partnera, se kterym chceme vozidlo svazat</param>
		/// <returns>Asynchronni instance Vozidlo.</returns>
		public static Task<PartnerVehicleEdit> NewAsync(String spz, Int32 idPartnerType)
		{
			return DataPortal.CreateAsync<PartnerVehicleEdit>(new CreateCriteria(spz, idPartnerType));
		}

		/// <summary>
		/// Factory method, vytvoří a nastaví vlastnosti instance odpovídající zdroji seznamu.
		/// </summary>
		/// <param name="idContact">ID Vozidlo.</param>
		/// <returns>Instance Vozidlo.</returns>
		public static PartnerVehicleEdit Get(Int32 idContact)
		{
			return Get(new VELVITO.Library.Core.Contact.Criteria(idContact));
		}

		private static PartnerVehicleEdit Get(VELVITO.Library.Core.Contact.Criteria criteria)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				PartnerVehicleEdit item = new PartnerVehicleEdit();
				item.Fetch(criteria);
				return item;
			}
			else
			{
				return DataPortal.Fetch<PartnerVehicleEdit>(criteria);
			}
		}

		/// <summary>
		/// Factory method with asynchronous callback.
		/// </summary>
		/// <param name="completed">Callback method that is called after asynchronous factory method call is finished.</param>
		/// <param name="idContact">Ze seznamu vybrané ID Vozidlo.</param>
		public static void Get(EventHandler<DataPortalResult<PartnerVehicleEdit>> completed, Int32 idContact)
		{
			DataPortal.BeginFetch<PartnerVehicleEdit>(new VELVITO.Library.Core.Contact.Criteria(idContact), completed);
		}

		/// <summary>
		/// Asynchronous factory metho, vytvoří a nastaví vlastnosti instance odpovídající zdroji seznamu.
		/// </summary>
		/// <param name="idContact">ID Vozidlo.</param>
		/// <returns>Asynchronni instance Vozidlo.</returns>
		public static Task<PartnerVehicleEdit> GetAsync(Int32 idContact)
		{
			return DataPortal.FetchAsync<PartnerVehicleEdit>(new VELVITO.Library.Core.Contact.Criteria(idContact));
		}
		#endregion

		#endregion

		#region Criteria

		/// <summary>
		/// Criteria used for creating new Vozidlo instance.
		/// </summary>
		[Serializable]
		private sealed class CreateCriteria : CriteriaBase<CreateCriteria>
		{
			private static readonly IPropertyInfo<string> SPZProperty = RegisterProperty<string>(p => p.SPZ);
			public string SPZ
			{
				get { return ReadProperty(SPZProperty); }
				private set { LoadProperty(SPZProperty, value); }
			}

			private static readonly IPropertyInfo<int> IDPartnerTypeProperty = RegisterProperty<int>(p => p.IDPartnerType);
			public int IDPartnerType
			{
				get { return ReadProperty(IDPartnerTypeProperty); }
				private set { LoadProperty(IDPartnerTypeProperty, value); }
			}

			public CreateCriteria(String spz, Int32 idPartnerType)
			{
				this.SPZ = spz;
				this.IDPartnerType = idPartnerType;
			}

			private CreateCriteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
		}

		#endregion

		#region Pŕípojné

		#region Constructor

		private PartnerVehicleEdit() { }
		/// <summary>
		/// Constroctor for Serialization
		/// </summary>
		private PartnerVehicleEdit(SerializationInfo info, StreamingContext context) : base(info, context) { }
		#endregion

		#region Data Access

		private void Create(CreateCriteria criteria)
		{
			this.Create();
			if (!string.IsNullOrEmpty(criteria.SPZ))
			{
				this.SPZ = criteria.SPZ;
			}
			// A new vehicle starts with a stored reading of 0, so KMStateMinValue sets a floor of
			// 0 and lets the value be updated.
			this.LoadProperty(KMStateOriginalProperty, 0);

			// The final true asks for the partner list used for new vehicles, while Fetch passes
			// false.
			this.LoadProperty(PartnerCollectionProperty, PartnerCollection.Get(this.IDContact, this.IDObjectType, Int32.MinValue, Int32.MinValue, Int32.MinValue, Int32.MinValue, true));
			if (criteria.IDPartnerType != Int32.MinValue)
			{
				// Preselects the requested partner type; throws if the collection has no partner
				// of that type.
				this.PartnerCollection.First(p => p.IDObjectType == criteria.IDPartnerType).Selected = true;
			}

			this.LoadProperty(PartnerTextCollectionProperty, PartnerTextCollection.Get(this.IDContact));

			this.LoadProperty(PartnerVehicleLinkProperty, Contact.PartnerVehicleLink.New());

			this.LoadProperty(PartnerVehicleFlowItemInfoCollectionProperty, Contact.PartnerVehicleFlowItemInfoCollection.New(this.IDContact));

			// Rules are checked once all children are loaded, because the KM rules read the flags
			// set above.
			this.CheckRules();
		}

		protected override void Fetch(VELVITO.Library.Core.Contact.Criteria criteria)
		{
			base.Fetch(criteria);

			this.LoadProperty(PartnerCollectionProperty, PartnerCollection.Get(this.IDContact, this.IDObjectType, Int32.MinValue, Int32.MinValue, Int32.MinValue, Int32.MinValue, false));

			this.LoadProperty(PartnerTextCollectionProperty, PartnerTextCollection.Get(this.IDContact));

			// Needs a selected partner in the loaded collection, otherwise IDPartner throws here.
			this.LoadProperty(PartnerVehicleLinkProperty, Contact.PartnerVehicleLink.Get(this.IDPartner));

			this.LoadProperty(PartnerVehicleFlowItemInfoCollectionProperty, Contact.PartnerVehicleFlowItemInfoCollection.Get(this.IDContact, this.SPZ, Int32.MinValue, false));

			// The access check runs after the partner collection is loaded, because it looks at
			// the partner types present.
			this.CheckDataAccessScope();
			this.MarkOld();
		}

		/// <summary>
		/// Ulozi a reinicializuje objekt.
		/// </summary>
		public override void Update()
		{
			if (!this.IsDirty)
			{
				return;
			}
			// Only the vehicle's own fields affect KM tracking; a save caused by dirty child
			// collections leaves KMStateOriginal and KMStateUpdated as they were.
			if (this.IsSelfDirty)
			{
				// Compare against the reading loaded from the database before overwriting it, so
				// KMStateUpdated records whether this save raised the odometer. Example: stored
				// 50000, entered 50200 gives true; entered 50000 gives false.
				Boolean kmStateUpdated = (this.KMState > this.KMStateOriginal);
				// After this the stored reading becomes the new floor for KMStateMinValue on later
				// edits of the same instance.
				this.KMStateOriginal = this.KMState;
				this.KMStateUpdated = kmStateUpdated;
			}

			// The base save must run first so a new vehicle has its IDContact before the partner
			// and text collections are pointed at it.
			base.Update();

			// Children are saved with the contact ID taken after the base save, because on insert
			// the ID only exists from that point.
			this.PartnerCollection.IDContact = this.IDContact;
			this.PartnerCollection.Update();

			// The text collection and link are saved only when they have been loaded; a field
			// never loaded is skipped rather than saved empty.
			if (this.FieldManager.FieldHasValue(PartnerTextCollectionProperty))
			{
				this.PartnerTextCollection.IDContact = this.IDContact;
				this.PartnerTextCollection.Update();
			}

			if (this.FieldManager.FieldHasValue(PartnerVehicleLinkProperty))
			{
				// IDPartner takes the first selected partner, so saving throws when no partner in
				// the collection is selected.
				this.PartnerVehicleLink.IDPartner = this.IDPartner;
				this.PartnerVehicleLink.Update();
			}

			// The B2B queue is signalled for the selected partner after all parts are written,
			// inside the same transaction opened by DataPortalUpdate.
			PartnerLinkB2BQueue.Execute(new Int32[] { PartnerLinkCollection.PartnerLinkTypeVehicle }, this.IDPartner);
			this.MarkOld();
		}

		internal void DeleteSelf()
		{
			// Nothing is deleted for a new object or one with no changes.
			if (!this.IsDirty || this.IsNew)
			{
				return;
			}

			base.DeleteSelf();
			// After deletion the object is marked new so a later save inserts it again instead of
			// updating a missing row.
			this.MarkNew();
		}

		private Boolean IsDataAccessScope()
		{
			// With DataAccessScope set to Owner, a vehicle is visible only when one of its
			// partners has object type 3200; any other setting or none allows all.
			if (ApplicationContext.ConfigurationManager.GetValue<String>("DataAccessScope", String.Empty) == "Owner")
			{
				return this.PartnerCollection.Any(i => i.IDObjectType == PartnerLinkCollection.PartnerTypeVehicle);
			}

			return true;
		}

		private void CheckDataAccessScope()
		{
			if (IsDataAccessScope() == false)
			{
				ThrowNotFound();
			}
		}

		#endregion

		#region Data Portal

		// called to create a new object
		protected override void DataPortalCreate(object criteria)
		{
			this.Create((CreateCriteria)criteria);
		}

		// called when retrieving an existing object
		protected override void DataPortalFetch(object criteria)
		{
			this.Fetch((VELVITO.Library.Core.Contact.Criteria)criteria);
		}

		// called when updating an object
		protected override void DataPortalUpdate()
		{
			// Main record, children and queue signal are committed together; an exception before
			// Complete rolls all of them back.
			using (var ts = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
			{
				this.Update();
				ts.Complete();
			}
		}

		protected override void DataPortalDeleteSelf()
		{
			using (var ts = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
			{
				this.DeleteSelf();
				ts.Complete();
			}
		}
		#endregion

		#endregion
	}
}
