/*
 * Represents one item row offered on a selling flow, built from a DataMap; only Amount and the
 * selection flag can be edited, and only on selectable items. OnPropertyChanged keeps Amount and
 * selection in step with each other. Validation rules require Amount to be non-negative and a
 * whole multiple of IndivisibleAmount. After a fetch, FetchValues replaces an OptimalAmount of -1
 * with 4. FlowItemFreeInfoCollection creates instances through the internal Get factory.
 */
using System;
using System.Linq.Expressions;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Tools;
using AvalancheX.Validation;

namespace VELVITO.Library.BELSADEX.Sale
{
	/// <summary>
	/// Information for an item on the selling flow.
	/// </summary>
	[Serializable]
	public sealed class FlowItemFreeInfo : TreeBase<FlowItemFreeInfo>
	{
		#region Static Members

		/// <summary>
		/// Only Amount has a public setter and OptimalAmount a private one; every other property
		/// registered here is exposed read-only.
		/// </summary>
		private static IPropertyInfo<int>			IDItemProperty					= RegisterProperty<int>(p => p.IDItem);
		private static IPropertyInfo<int>			IDCatalogProperty				= RegisterProperty<int>(p => p.IDCatalog, BRATEREX.Library.Properties.Resources.Item_IDCatalog);
		private static IPropertyInfo<int>			IDStoreProperty					= RegisterProperty<int>(p => p.IDStore, BRATEREX.Library.Properties.Resources.FlowItemRestStore_IDStore);
		private static IPropertyInfo<string>		ItemCodeProperty				= RegisterProperty<string>(p => p.ItemCode, BRATEREX.Library.Properties.Resources.OrderOutItem_Code);
		private static IPropertyInfo<string>		ItemNameProperty				= RegisterProperty<string>(p => p.ItemName, BRATEREX.Library.Properties.Resources.OrderOutItem_Name);
		private static IPropertyInfo<int>			IDUnitProperty					= RegisterProperty<int>(p => p.IDUnit, BRATEREX.Library.Properties.Resources.Item_IDUnit);
		private static IPropertyInfo<int>			ItemIDObjectTypeProperty		= RegisterProperty<int>(p => p.ItemIDObjectType);
		private static IPropertyInfo<decimal>		IndivisibleAmountProperty		= RegisterProperty<decimal>(p => p.IndivisibleAmount, BRATEREX.Library.Properties.Resources.FlowItem_IndivisibleAmount);
		private static IPropertyInfo<decimal>		AmountProperty					= RegisterProperty<decimal>(p => p.Amount, BRATEREX.Library.GPD.Properties.Resources.FlowItemServiceInfo_Amount);
		private static IPropertyInfo<decimal>		AmountFreeProperty				= RegisterProperty<decimal>(p => p.AmountFree);
		private static IPropertyInfo<decimal>		OptimalAmountProperty			= RegisterProperty<decimal>(p => p.OptimalAmount, new PropertyMetadata.TrackStatus(false, false, false));
		private static IPropertyInfo<decimal>		PriceUnitProperty				= RegisterProperty<decimal>(p => p.PriceUnit, BRATEREX.Library.Properties.Resources.FlowItemInfo_PriceUnit);
		private static IPropertyInfo<int>			IDCurrencyProperty				= RegisterProperty<int>(p => p.IDCurrency, BRATEREX.Library.Properties.Resources.FlowItemInfo_IDCurrency);
		private static IPropertyInfo<string>		ImageFileNameProperty			= RegisterProperty<string>(p => p.ImageFileName);
		#endregion Static Members
		
		#region Members Properties

		#region IDItem

		public int IDItem
		{
			get { return ReadProperty(IDItemProperty); }
		}
		#endregion IDItem

		public int IDCatalog
		{
			get { return ReadProperty(IDCatalogProperty); }
		}
		public int IDStore
		{
			get { return ReadProperty(IDStoreProperty); }
		}
		public string ItemCode
		{
			get { return this.ReadProperty(ItemCodeProperty); }
		}
		public string ItemName
		{
			get { return this.ReadProperty(ItemNameProperty); }
		}
		public int IDUnit
		{
			get { return this.ReadProperty(IDUnitProperty); }
		}
		public int ItemIDObjectType
		{get { return ReadProperty(ItemIDObjectTypeProperty); }
		}
		public decimal IndivisibleAmount
		{
			get { return this.ReadProperty(IndivisibleAmountProperty); }
		}
		#region Amount

		public decimal Amount
		{
			get { return this.ReadProperty(AmountProperty); }
			set	{ this.SetProperty(AmountProperty, value); }
		}
		public decimal AmountFree
		{
			get { return this.ReadProperty(AmountFreeProperty); }
		}
		#endregion Amount

		#region OptimalAmount

		public decimal OptimalAmount
		{
			get { return this.ReadProperty(OptimalAmountProperty); }
			private set { this.SetProperty(OptimalAmountProperty, value); }
		}
		#endregion OptimalAmount

		public decimal PriceUnit
		{
			get { return ReadProperty(PriceUnitProperty); }
		}
		public int IDCurrency
		{
			get { return ReadProperty(IDCurrencyProperty); }
		}
		public string ImageFileName
		{
			get { return ReadProperty(ImageFileNameProperty); }
		}
		/// <summary>
		/// Joins the configured ArticleImageUrl value and ImageFileName by plain string
		/// concatenation, so the configured value must already end with any separator it needs. If
		/// either part is null or empty, the result is an empty string rather than a partial URL.
		/// </summary>
		public string ImageUrl
		{
			get {
				string articleImageUrl = ApplicationContext.ConfigurationManager.GetValue<string>("ArticleImageUrl");

				string imageFileName = this.ImageFileName;

				if (string.IsNullOrEmpty(articleImageUrl) || string.IsNullOrEmpty(imageFileName))
				{
					return string.Empty;
				}
				return (articleImageUrl + imageFileName);
			}
		}
		public bool IsGroupItem
		{
			get { return this.ItemIDObjectType == (int)Common.FlowItemTypeID.GroupItem; }
		}
		/// <summary>
		/// An item is selectable only when its ItemIDObjectType is 2001 or 2020; CanWriteProperty
		/// uses this to lock Amount and selection on every other item.
		/// </summary>
		public override bool IsSelectable
		{
			get { return this.ItemIDObjectType == 2001 || this.ItemIDObjectType == 2020; }
		}
		#endregion Members Properties

		#region Members Methods
		#region Kontrol

		/// <summary>
		/// Amount and the selection flag are writable exactly when the item is selectable, whatever
		/// the base class would decide; all other property names fall through to the base check.
		/// </summary>
		public override bool CanWriteProperty(string propertyName)
		{
			if(propertyName == AmountProperty.Name || propertyName == IsSelectedProperty.Name)
			{
				return this.IsSelectable;
			}
			return base.CanWriteProperty (propertyName);
		}
		#endregion Kontrol
		/// <summary>
		/// A positive Amount selects the item, and an Amount of 0 or less deselects it. Selecting
		/// an item whose Amount is 0 sets Amount to 1, while deselecting leaves Amount unchanged.
		/// Example: selecting a row with Amount 0 sets Amount to 1, and that Amount change sets
		/// IsSelected to true again.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged (propertyName);
			switch(propertyName)
			{
				case "Amount":
					this.IsSelected = (Amount > 0) ? true : false;
					break;
				case "IsSelected":
					this.Amount = (this.IsSelected && this.Amount == 0) ? 1 : this.Amount;
					break;
			}
		}
		#region Validation Rules

		/// <summary>
		/// Amount must be at least 0; this rule is registered with priority 0 and the
		/// indivisibility check with priority 1.
		/// </summary>
		protected override void AddBusinessRules()
		{
			base.AddBusinessRules ();

			// min 0 rule
			ValidationRules.AddRule(CommonRules.MinValue<decimal>,
				new CommonRules.MinValueRuleArgs<decimal>(AmountProperty, 0), 0);

			ValidationRules.AddRule(ValidateAmountIndivisible, new RuleArgs(AmountProperty), 1);
		}
		/// <summary>
		/// Fails when Amount is not a whole multiple of IndivisibleAmount, returning the resource
		/// message with the step formatted as N2. A value of -1 in either property skips the check.
		/// Example: with IndivisibleAmount 0.5, an Amount of 1.25 leaves a remainder of 0.25 and
		/// fails, while 1.5 leaves 0 and passes.
		/// </summary>
		private static RuleResult ValidateAmountIndivisible(object target, RuleArgs e)
		{
			FlowItemFreeInfo obj = (FlowItemFreeInfo)target;
			decimal amount = obj.ReadProperty(AmountProperty);
			decimal indivisibleAmount = obj.ReadProperty(IndivisibleAmountProperty);
			if(indivisibleAmount != -1 && amount != -1 && (amount % indivisibleAmount) != 0)
			{
				return string.Format(BRATEREX.Library.Properties.Resources.FlowItem_AmountIndivisibleRule, indivisibleAmount.ToString("N2"));
			}
			return true;
		}
		#endregion Validation Rules
		#endregion Members Methods

		#region Factory Methods

		/// <summary>
		/// Returned by FlowItemFreeInfoCollection.GetGetChildMethod and passed to its Fetch as the
		/// child factory.
		/// </summary>
		internal static FlowItemFreeInfo Get(DataMap map)
		{
			return new FlowItemFreeInfo(map);
		}
		#endregion Factory Methods

		#region Constructors

		private FlowItemFreeInfo(DataMap map) : base(map)
		{
		}
		private FlowItemFreeInfo()
		{
		}
		private FlowItemFreeInfo(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
		}
		#endregion Constructors

		#region Transport Methods Overrides

		/// <summary>
		/// After the base reads the row, an OptimalAmount of -1 is replaced with 4 through the
		/// private setter; any other loaded value is kept.
		/// </summary>
		protected override void FetchValues(DataMap map)
		{
			base.FetchValues (map);
			if(this.OptimalAmount == -1)
				this.OptimalAmount = 4;
		}
		#endregion Transport Methods Overrides
	}
}
