/*
 * A read-mostly tree node for one item of a sale flow. Its values are loaded from a DataMap
 * through Get and FetchValues, and most properties have getters only. Amount and IsSelected keep
 * each other in step through OnPropertyChanged. Only service items may have them written, which
 * CanWriteProperty enforces. The two unit prices derive each other from TaxVATRate, with
 * Decimal.MinValue treated throughout as "no value". Validation requires a non-negative Amount
 * that is a whole multiple of IndivisibleAmount.
 */
#region Using

using System;
using System.Runtime.Serialization;

using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Tools;
using AvalancheX.Validation;

using VECTON.Library.Properties;
using GPDResources = VECTON.Library.GPD.Properties.Resources;

using VELVITO.Library.Common;

#endregion

namespace VELVITO.Library.BELSADEX.Sale
{
	/// <summary>
	/// Represents a Flow Stock Item with service details.
	/// </summary>
	[Serializable]
	public sealed class FlowItemServiceInfo : TreeBase<FlowItemServiceInfo>
	{		
		#region Static Members
		
		// Properties
		private static readonly IPropertyInfo<Int32> IDItemProperty;
		private static readonly IPropertyInfo<Int32> IDCatalogProperty;
		private static readonly IPropertyInfo<String> ItemCodeProperty;
		private static readonly IPropertyInfo<String> ItemNameProperty;
		private static readonly IPropertyInfo<Int32> IDUnitProperty;
		private static readonly IPropertyInfo<Int32> ItemIDObjectTypeProperty;
		private static readonly IPropertyInfo<Decimal> IndivisibleAmountProperty;
		private static readonly IPropertyInfo<Decimal> AmountProperty;
		private static readonly IPropertyInfo<Decimal> TaxVATRateProperty;
		private static readonly IPropertyInfo<Decimal> OptimalAmountProperty;
		private static readonly IPropertyInfo<Decimal> PriceUnitProperty;
		private static readonly IPropertyInfo<Decimal> PriceUnitInclVATProperty;
		private static readonly IPropertyInfo<Int32> IDCurrencyProperty;
		private static readonly IPropertyInfo<String> ImageFileNameProperty;
		
		// Constructors
		static FlowItemServiceInfo()
		{
			// Every property must be registered here before any instance reads or writes it,
			// because each accessor and rule refers to these static fields.
			IDItemProperty			            = RegisterProperty<Int32>(p => p.IDItem);
			IDCatalogProperty		            = RegisterProperty<Int32>(p => p.IDCatalog, Resources.Item_IDCatalog);
			ItemCodeProperty 		            = RegisterProperty<String>(p => p.ItemCode, Resources.OrderOutItem_Code);
			ItemNameProperty 		            = RegisterProperty<String>(p => p.ItemName, Resources.OrderOutItem_Name);
			IDUnitProperty			            = RegisterProperty<Int32>(p => p.IDUnit, Resources.Item_IDUnit);
			ItemIDObjectTypeProperty            = RegisterProperty<Int32>(p => p.ItemIDObjectType);
			IndivisibleAmountProperty           = RegisterProperty<Decimal>(p => p.IndivisibleAmount, Resources.FlowItem_IndivisibleAmount);
			AmountProperty			            = RegisterProperty<Decimal>(p => p.Amount, GPDResources.FlowItemServiceInfo_Amount);
			TaxVATRateProperty		            = RegisterProperty<Decimal>(p => p.TaxVATRate);
			// These four properties get a TrackStatus whose three flags are all false, while the
			// others are registered with default metadata.
			OptimalAmountProperty               = RegisterProperty<Decimal>(p => p.OptimalAmount, new PropertyMetadata.TrackStatus(
                                                                                                        deserializedProperty: false, 
                                                                                                        editProperty: false, 
                                                                                                        registerSuspendChangeTracking: false));
			PriceUnitProperty 		            = RegisterProperty<Decimal>(p => p.PriceUnit, Resources.FlowItemInfo_PriceUnit, new PropertyMetadata.TrackStatus(
                                                                                                                                deserializedProperty: false,
                                                                                                                                editProperty: false,
                                                                                                                                registerSuspendChangeTracking: false));
			PriceUnitInclVATProperty            = RegisterProperty<Decimal>(p => p.PriceUnitInclVAT, Resources.FlowBiz_PriceUnitInclVAT, new PropertyMetadata.TrackStatus(
                                                                                                                                                    deserializedProperty: false,
                                                                                                                                                    editProperty: false,
                                                                                                                                                        registerSuspendChangeTracking: false));
			IDCurrencyProperty                  = RegisterProperty<Int32>(p => p.IDCurrency, Resources.FlowItemInfo_IDCurrency, new PropertyMetadata.TrackStatus(
                                                                                                                                                    deserializedProperty: false,
                                                                                                                                                    editProperty: false,
                                                                                                                                                    registerSuspendChangeTracking: false));
            ImageFileNameProperty               = RegisterProperty<String>(p => p.ImageFileName);
		}
		
		#endregion
		
		#region Properties
		
		/// <summary>
		/// Gets the id of the article.
		/// </summary>
		public Int32 IDItem
		{
			get { return ReadProperty(IDItemProperty); }
		}

		/// <summary>
		/// Gets the ID of the department item (catalog item) associated with the article.
		/// </summary>
		public Int32 IDCatalog
		{
			get { return ReadProperty(IDCatalogProperty); }
		}

	    /// <summary>
	    /// The code of the article.
	    /// </summary>
		public String ItemCode
		{
			get { return ReadProperty(ItemCodeProperty); }
		}
        
	    /// <summary>
		/// The name of the article.
		/// </summary>
		public String ItemName
		{
			get { return ReadProperty(ItemNameProperty); }
		}
        		
		/// <summary>
		/// Gets the ID of the unit of measure of this article.
		/// </summary>
		public Int32 IDUnit
		{
			get	{ return ReadProperty(IDUnitProperty); }
		}

        /// <summary>
		/// Id of the article type.
		/// </summary>
		public Int32 ItemIDObjectType
        {
            get { return ReadProperty(ItemIDObjectTypeProperty); }
        }

        /// <summary>
		/// The amount indivisible.
		/// </summary>
		public Decimal IndivisibleAmount
        {
            get { return ReadProperty(IndivisibleAmountProperty); }
        }

        /// <summary>
		/// The amount of the article.
		/// </summary>
        public Decimal Amount
        {
            get { return ReadProperty(AmountProperty); }
            // Setting Amount also drives IsSelected through OnPropertyChanged.
            set { SetProperty(AmountProperty, value); }
        }

        /// <summary>
        /// Gets the VAT rate.
        /// </summary>
        public Decimal TaxVATRate
        {
            get { return ReadProperty(TaxVATRateProperty); }
        }
		
		/// <summary>
		/// Gets the optimal amount.
		/// </summary>
		public Decimal OptimalAmount
		{
			get { return ReadProperty(OptimalAmountProperty); }
			private set { SetProperty(OptimalAmountProperty, value, null); }
		}
		
        /// <summary>
		/// The purchase unit price of the article.
		/// </summary>
        public Decimal PriceUnit
        {
            get { return ReadProperty(PriceUnitProperty); }
            internal set
			{
				SetProperty(PriceUnitProperty, value);
				
				// TaxVATRate is used as a fraction, so with PriceUnit 10 and rate 0.2 the
				// VAT-inclusive price becomes 10 × 1.2 = 12.00. The counterpart is written with
				// LoadProperty rather than its setter, so the PriceUnitInclVAT setter logic does
				// not run again and the two setters cannot call each other in a loop.
				if (TaxVATRate != Decimal.MinValue && PriceUnit != Decimal.MinValue)
					LoadProperty(PriceUnitInclVATProperty, PriceRoundDial.Round(PriceUnit * (1 + TaxVATRate), 0.01m));
			}
		}
		
        /// <summary>
		/// The purchase unit price of the article (VAT included).
		/// </summary>
        public Decimal PriceUnitInclVAT
        {
            get { return ReadProperty(PriceUnitInclVATProperty); }
            internal set
			{
				SetProperty(PriceUnitInclVATProperty, value);
				
				// This is the reverse of the PriceUnit setter. For example, 12.10 / 1.2 = 10.0833,
				// which rounds to 10.08. Rounding to 0.01 means a round trip need not restore the
				// value typed: 10.08 × 1.2 = 12.096, which becomes 12.10.
				if (TaxVATRate != Decimal.MinValue && PriceUnitInclVAT != Decimal.MinValue)
					LoadProperty(PriceUnitProperty, PriceRoundDial.Round(PriceUnitInclVAT / (1 + TaxVATRate), 0.01m));
			}
		}
        		
		/// <summary>
		/// Currency unit ID of the article unit price.
		/// </summary>
        public Int32 IDCurrency
        {
            get	{ return ReadProperty(IDCurrencyProperty); }
            internal set { SetProperty(IDCurrencyProperty, value); }
        }

        /// <summary>
		/// Gets the file name of item image
        /// </summary>
		public String ImageFileName
        {
            get { return ReadProperty(ImageFileNameProperty); }
        }

        /// <summary>
        /// Builds the image address by joining the configured "ArticleImageUrl" and the file name
        /// with no separator, so any slash must already be part of the configured value. If either
        /// part is null or empty, the result is an empty string.
        /// </summary>
        public String ImageUrl
        {
            get {
                String imageUrl = AvalancheX.ApplicationContext.ConfigurationManager.GetValue<String>("ArticleImageUrl");
                String fileName = ImageFileName;
                if (!String.IsNullOrEmpty(imageUrl) && !String.IsNullOrEmpty(fileName))
                    return imageUrl + fileName;
                return String.Empty;
            }
        }

		/// <summary>
		/// Indicates whether the item is a group item.
		/// </summary>
		public Boolean IsGroupItem
		{
			get { return ItemIDObjectType == (Int32)FlowItemTypeID.GroupItem; }
		}

        /// <summary>
        /// Only the two service item types, with or without calculation, are selectable. Group
        /// items and every other type are not.
        /// </summary>
        public override Boolean IsSelectable 
        { 
            get
            {
			    return ItemIDObjectType == (Int32)FlowItemTypeID.ServiceItemWithCalculation ||
					   ItemIDObjectType == (Int32)FlowItemTypeID.ServiceItemWithoutCalculation;
            }
        }
		
		#endregion
		
		#region Methods
		
        /// <summary>
        /// Amount and IsSelected can be written only on selectable items. Any other property name
        /// falls back to the base rule.
        /// </summary>
        public override bool CanWriteProperty(String propertyName)
        {
            if (propertyName == "Amount" || propertyName == "IsSelected")
                return IsSelectable;
            return base.CanWriteProperty(propertyName);
        }

		protected override void OnPropertyChanged(String propertyName)
		{
			// The base notification runs first, and the two values are synchronised after it.
			base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case "Amount":
                    // Any positive Amount marks the item as selected. Zero or a negative value
                    // clears the selection.
                    IsSelected = Amount > 0 ? true : false;
                    break;
                case "IsSelected":
                    // Selecting an item whose Amount is 0 sets Amount to 1, and that change then
                    // re-enters the "Amount" case and keeps IsSelected true. Deselecting leaves
                    // Amount as it is.
                    Amount = IsSelected && (Amount == 0) ? 1 : Amount;
                    break;
            }
        }

        protected override void AddBusinessRules()
		{
			base.AddBusinessRules();

			// Amount must be at least 0, and the indivisibility check below is added as a second
			// rule.
			ValidationRules.AddRule(CommonRules.MinValue<Decimal>, new CommonRules.MinValueRuleArgs<Decimal>(AmountProperty, 0), 0);
            ValidationRules.AddRule(ValidateAmountIndivisible, new RuleArgs(AmountProperty), 1);
        }

        /// <summary>
        /// The rule passes when either value is unset or the indivisible step is 0, which also
        /// keeps the modulo from dividing by zero. For example, with a step of 0.5, an Amount of
        /// 1.5 passes. An Amount of 1.25 leaves a remainder of 0.25 and fails with a message that
        /// shows the step formatted as N2, such as "0.50".
        /// </summary>
        private static RuleResult ValidateAmountIndivisible(Object target, RuleArgs e)
        {
            FlowItemServiceInfo obj = (FlowItemServiceInfo)target;

            Decimal amount = obj.ReadProperty(AmountProperty);
            Decimal indivisible = obj.ReadProperty(IndivisibleAmountProperty);

            if (indivisible != Decimal.MinValue && indivisible != 0 && amount != Decimal.MinValue && (amount % indivisible) != 0)
                return String.Format(Resources.FlowItem_AmountIndivisibleRule, indivisible.ToString("N2"));
            
            return true;
        }

		#endregion
		
		#region Factory Methods
		
		/// <summary>
		/// This is the only way to create an instance, and it hands the DataMap to the private
		/// constructor.
		/// </summary>
		internal static FlowItemServiceInfo Get(DataMap map)
		{
			return new FlowItemServiceInfo(map);
		}
		
		#endregion
		
		#region Constructors
        
		private FlowItemServiceInfo(DataMap map) : base(map) { }
		
		private FlowItemServiceInfo() { }

        /// <summary>
        /// The [Serializable] type needs this constructor so that the base class can restore its
        /// state on deserialization.
        /// </summary>
        private FlowItemServiceInfo(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion

        #region Data Access

        protected override void FetchValues(DataMap map)
        {
			base.FetchValues (map);

			// When the loaded data gives no OptimalAmount, it is still Decimal.MinValue after the
			// base load, and it then defaults to 4 through the private setter.
			if (OptimalAmount == Decimal.MinValue)
				OptimalAmount = 4;
		}

        #endregion
    }
}
