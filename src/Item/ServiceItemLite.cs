/*
 * Represents one service item node in a tree. It exposes identifiers read from a data map, plus
 * list and purchase prices that are read from and written to an editable price-list detail row
 * when one is loaded and matches, and otherwise to stored fields whose excl-VAT and incl-VAT
 * values are kept in step through BusinessCalc. Child collections are loaded lazily by the Ensure
 * methods. The price, text and online getters fall back to stored values while those collections
 * are null. Fetch loads values and derives the tax currency; Update writes code and name, queues
 * the item, then updates each child field that has a value, stamping it with IDItem.
 */
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using System.Runtime.Serialization;
using AvalancheX.Tools;
using System;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AvalancheX.Validation;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Services;

namespace VELVITO.Library.BELSADEX.Item
{
    /// <summary>
    /// ServiceItemLite business class.
    /// </summary>
    [Serializable()]
    public sealed class ServiceItemLite : TreeBase<ServiceItemLite>
    {
        #region Property Registration

        /// <summary>
        /// IDItem is the key passed to every lazy loader and stamped onto each child before it is
        /// updated.
        /// </summary>
        private static IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem, new PropertyMetadata.Key());
        private static IPropertyInfo<int> IDCatalogProperty = RegisterProperty<int>(p => p.IDCatalog);
        private static IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType);
        private static IPropertyInfo<int> IDStateProperty = RegisterProperty<int>(p => p.IDState);
        /// <summary>
        /// IDArchetype is read in EnsureItemPropCollectionAsync, where int.MinValue on a new item
        /// selects creating an empty property collection instead of fetching one.
        /// </summary>
        private static IPropertyInfo<int> IDArchetypeProperty = RegisterProperty<int>(p => p.IDArchetype, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static IPropertyInfo<int> IDUnitProperty = RegisterProperty<int>(p => p.IDUnit, VECTON.Library.Properties.Resources.Item_IDUnit, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static IPropertyInfo<int> VersionProperty = RegisterProperty<int>(p => p.Version, new PropertyMetadata.Insert { Output = typeof(int) }, new PropertyMetadata.Update { Output = typeof(int) });
        private static IPropertyInfo<int> IDLanguageProperty = RegisterProperty<int>(p => p.IDLanguage);
        private static IPropertyInfo<int> IDWarrantyTypeProperty = RegisterProperty<int>(p => p.IDWarrantyType);
        private static IPropertyInfo<string> PerexProperty = RegisterProperty<string>(p => p.Perex, VECTON.Library.Properties.Resources.ItemImport_Perex, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        /// <summary>
        /// The price fields from here to PCValueDescr are written only through the setters and
        /// internal setters below, which keep each excl-VAT and incl-VAT pair consistent.
        /// </summary>
        private static IPropertyInfo<decimal> ListPriceProperty = RegisterProperty<decimal>(p => p.ListPrice, VECTON.Library.BELSADEX.Properties.Resources.ArticleEditLite_ListPrice, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static IPropertyInfo<decimal> ListPriceInclVATProperty = RegisterProperty<decimal>(p => p.ListPriceInclVAT, VECTON.Library.Properties.Resources.FlowBizPriceUnit_PriceUnitInclVAT, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static IPropertyInfo<string> ListPriceValueDescrProperty = RegisterProperty<string>(p => p.ListPriceValueDescr, VECTON.Library.BELSADEX.Properties.Resources.ServiceItemLite_ListPriceValueDescr, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static IPropertyInfo<decimal> PCProperty = RegisterProperty<decimal>(p => p.PC, VECTON.Library.BELSADEX.Properties.Resources.ServiceEdit_PC, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static IPropertyInfo<decimal> PCInclVATProperty = RegisterProperty<decimal>(p => p.PCInclVAT, VECTON.Library.Properties.Resources.FlowBizPriceUnit_PriceUnitInclVAT, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static IPropertyInfo<string> PCValueDescrProperty = RegisterProperty<string>(p => p.PCValueDescr, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        /// <summary>
        /// IDCurrencyTax and CurrencyTaxCode are filled in Fetch from the catalog owner's currency,
        /// not taken directly from the map.
        /// </summary>
        private static IPropertyInfo<int> IDCurrencyTaxProperty = RegisterProperty<int>(p => p.IDCurrencyTax, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static IPropertyInfo<string> CurrencyTaxCodeProperty = RegisterProperty<string>(p => p.CurrencyTaxCode, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        /// <summary>
        /// VATRate feeds every AddVAT and RemoveVAT conversion in this class, together with
        /// IDCurrencyTax and the rounding dial.
        /// </summary>
        private static IPropertyInfo<decimal> VATRateProperty = RegisterProperty<decimal>(p => p.VATRate, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static IPropertyInfo<bool> OnlineProperty = RegisterProperty<bool>(p => p.Online, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        /// <summary>
        /// The child references registered here are filled by the Ensure methods; the getters that
        /// depend on them use null-conditional access because a child may not be loaded yet.
        /// </summary>
        private static IPropertyInfo<VELVITO.Library.Item.ItemPropCollection> ItemPropCollectionProperty = RegisterProperty<VELVITO.Library.Item.ItemPropCollection>(p => p.ItemPropCollection);
        private static IPropertyInfo<VELVITO.Library.Item.ItemService> ItemServiceProperty = RegisterProperty<VELVITO.Library.Item.ItemService>(p => p.ItemService);
        private static IPropertyInfo<VELVITO.Library.Item.ItemTextCollection> ItemTextCollectionProperty = RegisterProperty<VELVITO.Library.Item.ItemTextCollection>(p => p.ItemTextCollection);
        private static IPropertyInfo<VELVITO.Library.Common.ObjectAttributeTreeCollection> ObjectAttributeTreeCollectionProperty = RegisterProperty<VELVITO.Library.Common.ObjectAttributeTreeCollection>(p => p.ObjectAttributeTreeCollection);
        private static IPropertyInfo<VELVITO.Library.PriceList.PriceListItemDetailCollection> PriceListItemDetailCollectionProperty = RegisterProperty<VELVITO.Library.PriceList.PriceListItemDetailCollection>(p => p.PriceListItemDetailCollection);

        #endregion //Property Registration

        /// <summary>
        /// Gets the IDParentOrZero.
        /// </summary>
        public int IDParentOrZero => IDParent != int.MinValue ? IDParent : 0;

        /// <summary>
        /// Gets the ID Item.
        /// </summary>
        /// <value>The ID Item.</value>
        public int IDItem
        {
            get => base.ReadProperty(IDItemProperty);
        }

        /// <summary>
        /// Gets the ID Catalog.
        /// </summary>
        /// <value>The ID Catalog.</value>
        public int IDCatalog
        {
            get => base.ReadProperty(IDCatalogProperty);
        }

        /// <summary>
        /// Gets the ID Object Type.
        /// </summary>
        /// <value>The ID Object Type.</value>
        public int IDObjectType
        {
            get => base.ReadProperty(IDObjectTypeProperty);
        }

        /// <summary>
        /// Gets the ID State.
        /// </summary>
        /// <value>The ID State.</value>
        public int IDState
        {
            get => base.ReadProperty(IDStateProperty);
        }

        /// <summary>
        /// Gets the ID Archetype.
        /// </summary>
        /// <value>The ID Archetype.</value>
        public int IDArchetype
        {
            get => base.ReadProperty(IDArchetypeProperty);
        }

        /// <summary>
        /// Gets the ID Unit.
        /// </summary>
        /// <value>The ID Unit.</value>
        public int IDUnit
        {
            get => base.ReadProperty(IDUnitProperty);
        }

        /// <summary>
        /// Gets the Version.
        /// </summary>
        /// <value>The Version.</value>
        public int Version
        {
            get => base.ReadProperty(VersionProperty);
        }

        /// <summary>
        /// Gets the ID Language.
        /// </summary>
        /// <value>The ID Language.</value>
        public int IDLanguage
        {
            get => base.ReadProperty(IDLanguageProperty);
        }

        /// <summary>
        /// Gets the ID Warranty Type.
        /// </summary>
        /// <value>The ID Warranty Type.</value>
        public int IDWarrantyType
        {
            get => base.ReadProperty(IDWarrantyTypeProperty);
        }

        /// <summary>
        /// Gets the Perex.
        /// </summary>
        /// <value>The Perex.</value>
        public string Perex
        {
            // Prefers PerexText from the loaded text collection and uses the stored value when the
            // collection is not loaded or its PerexText is null.
            get => ItemTextCollection?.PerexText ?? base.ReadProperty(PerexProperty);
        }

        /// <summary>
        /// Gets the ListPriceDetail
        /// </summary>
        private VELVITO.Library.PriceList.PriceListItemDetail ListPriceDetail
        {
            // Picks the first detail row that is a list price in the item's tax currency and is
            // editable; it is null when the collection is not loaded or nothing matches. The query
            // runs on every access, so the getter and setter below each search the collection more
            // than once.
            get => PriceListItemDetailCollection?.FirstOrDefault(p => p.IDPriceListValueType == Common.PriceListValueType.ListPrice && p.IDCurrency == IDCurrencyTax && p.Editable);
        }

        /// <summary>
        /// Gets or sets the List <see cref="Common.PriceRoundDial">Price</see>.
        /// </summary>
        /// <value>The Unit Price.</value>
        public decimal ListPrice
        {
            get
            {
                // A matching detail row takes precedence over the stored field, so the stored
                // value is only seen when no editable list-price row exists.
                if (ListPriceDetail != null)
                    return ListPriceDetail.ValueExclVAT;

                return base.ReadProperty(ListPriceProperty);
            }
            set
            {
                // With a detail row, the value goes into the row and SetProperty is bypassed, so
                // change notifications for both price names are raised by hand to refresh anything
                // bound to either side.
                if (ListPriceDetail != null)
                {
                    ListPriceDetail.ValueExclVAT = value;
                    OnPropertyChanged(ListPriceProperty.Name);
                    OnPropertyChanged(ListPriceInclVATProperty.Name);
                }
                else
                {
                    // Without a detail row, the excl-VAT value is stored first and the incl-VAT
                    // value is then derived from it with AddVAT. This writes the stored field
                    // directly, so the ListPriceInclVAT setter is not re-entered.
                    base.SetProperty(ListPriceProperty, value);
                    base.SetProperty(ListPriceInclVATProperty, Common.BusinessCalc.AddVAT((Common.PriceRoundDial)GetContainerDial("PriceRoundValueX"), value, VATRate, IDCurrencyTax));
                }
            }
        }

        /// <summary>
        /// Gets or sets the List <see cref="Common.PriceRoundDial">Price</see>.
        /// </summary>
        /// <value>The Unit Price.</value>
        internal decimal ListPriceInternal
        {
            // Uses LoadProperty rather than SetProperty and never consults the detail row, so it
            // always writes the stored pair, deriving incl-VAT from the given value.
            get => base.ReadProperty(ListPriceProperty);
            set
            {
                base.LoadProperty(ListPriceProperty, value);
                base.LoadProperty(ListPriceInclVATProperty, Common.BusinessCalc.AddVAT((Common.PriceRoundDial)GetContainerDial("PriceRoundValueX"), value, VATRate, IDCurrencyTax));
            }
        }

        /// <summary>
        /// Gets or sets the List Price <see cref="Common.PriceRoundDial">Incl. VAT</see>.
        /// </summary>
        /// <value>The Unit Price.</value>
        public decimal ListPriceInclVAT
        {
            get
            {
                // Mirrors ListPrice: a matching detail row supplies the incl-VAT value before the
                // stored field is consulted.
                if (ListPriceDetail != null)
                    return ListPriceDetail.ValueInclVAT;

                return base.ReadProperty(ListPriceInclVATProperty);
            }
            set
            {
                if (ListPriceDetail != null)
                {
                    // The row receives the incl-VAT value and both names are notified, because
                    // either displayed price may change.
                    ListPriceDetail.ValueInclVAT = value;
                    OnPropertyChanged(ListPriceProperty.Name);
                    OnPropertyChanged(ListPriceInclVATProperty.Name);
                }
                else
                    if (ListPriceInclVAT != value)
                {
                    base.SetProperty(ListPriceInclVATProperty, value);
                    base.SetProperty(ListPriceProperty, Common.BusinessCalc.RemoveVAT((Common.PriceRoundDial)GetContainerDial("PriceRoundValueX"), value, VATRate, IDCurrencyTax));
                }
            }
        }

        /// <summary>
        /// Gets or sets the List Price <see cref="Common.PriceRoundDial">Incl. VAT</see>.
        /// </summary>
        /// <value>The Unit Price.</value>
        internal decimal ListPriceInclVATInternal
        {
            // Loads the stored incl-VAT value and back-calculates excl-VAT, without the detail row
            // or the equality guard.
            get => base.ReadProperty(ListPriceInclVATProperty);
            set
            {
                base.LoadProperty(ListPriceInclVATProperty, value);
                base.LoadProperty(ListPriceProperty, Common.BusinessCalc.RemoveVAT((Common.PriceRoundDial)GetContainerDial("PriceRoundValueX"), value, VATRate, IDCurrencyTax));
            }
        }

        /// <summary>
        /// Gets the ListPriceValueDescr.
        /// </summary>
        public string ListPriceValueDescr
        {
            get
            {
                // The detail row's own description wins; otherwise the item's tax currency code is
                // shown, which is empty when Fetch found no currency entry.
                if (ListPriceDetail != null)
                    return ListPriceDetail.ValueDescr;
                return CurrencyTaxCode;
            }
        }

        /// <summary>
        /// Gets the PCDetail
        /// </summary>
        private VELVITO.Library.PriceList.PriceListItemDetail PCDetail
        {
            // Sorts by PriorityGroup ascending before filtering, so among purchase-price rows in
            // the tax currency that are editable and have IDPositionPartner int.MinValue, the
            // lowest group wins. For example, matching rows in groups 2 and 1 yield the group 1
            // row.
            get => PriceListItemDetailCollection?.OrderBy(p => p.PriorityGroup).FirstOrDefault(p => p.IDPriceListValueType == Common.PriceListValueType.PurchasePrice && p.IDCurrency == IDCurrencyTax && p.IDPositionPartner == int.MinValue && p.Editable);
        }

        /// <summary>
        /// Gets or sets the Purchasing <see cref="Common.PriceRoundDial">Price</see>.
        /// </summary>
        /// <value>The Unit Purchasing.</value>
        public decimal PC
        {
            get
            {
                // Same precedence as ListPrice: a matching purchase-price detail row overrides the
                // stored purchase price.
                if (PCDetail != null)
                    return PCDetail.ValueExclVAT;

                return base.ReadProperty(PCProperty);
            }
            set
            {
                if (PCDetail != null)
                {
                    // Writing into the row bypasses SetProperty, so both purchase price names are
                    // notified manually.
                    PCDetail.ValueExclVAT = value;
                    OnPropertyChanged(PCProperty.Name);
                    OnPropertyChanged(PCInclVATProperty.Name);
                }
                else
                {
                    // Stores the excl-VAT purchase price, then derives the incl-VAT value from it
                    // with AddVAT.
                    base.SetProperty(PCProperty, value);
                    base.SetProperty(PCInclVATProperty, Common.BusinessCalc.AddVAT((Common.PriceRoundDial)GetContainerDial("PriceRoundValueX"), value, VATRate, IDCurrencyTax));
                }
            }
        }

        /// <summary>
        /// Mirrors ListPriceInclVAT, but for the purchase-price detail row chosen by PCDetail.
        /// </summary>
        public decimal PCInclVAT
        {
            get
            {
                if (PCDetail != null)
                    return PCDetail.ValueInclVAT;

                return base.ReadProperty(PCInclVATProperty);
            }
            set
            {
                if (PCDetail != null)
                {
                    PCDetail.ValueInclVAT = value;
                    OnPropertyChanged(PCProperty.Name);
                    OnPropertyChanged(PCInclVATProperty.Name);
                }
                else
                    if (PCInclVAT != value)
                {
                    base.SetProperty(PCInclVATProperty, value);
                    base.SetProperty(PCProperty, Common.BusinessCalc.RemoveVAT((Common.PriceRoundDial)GetContainerDial("PriceRoundValueX"), value, VATRate, IDCurrencyTax));
                }
            }
        }

        /// <summary>
        /// Returns the purchase detail row's description, or the tax currency code when no row
        /// matches.
        /// </summary>
        public string PCValueDescr
        {
            get
            {
                if (PCDetail != null)
                    return PCDetail.ValueDescr;
                return CurrencyTaxCode;
            }
        }

        /// <summary>
        /// Gets the ID Currency Tax.
        /// </summary>
        /// <value>The ID Currency Tax.</value>
        public int IDCurrencyTax
        {
            get => base.ReadProperty(IDCurrencyTaxProperty);
        }

        /// <summary>
        /// Gets the Currency Tax Code.
        /// </summary>
        /// <value>The Currency Tax Code.</value>
        public string CurrencyTaxCode
        {
            get => base.ReadProperty(CurrencyTaxCodeProperty);
        }

        /// <summary>
        /// Gets the VAT Rate.
        /// </summary>
        public decimal VATRate
        {
            get => base.ReadProperty(VATRateProperty);
        }

        /// <summary>
        /// Gets the Online.
        /// </summary>
        /// <value>The Online.</value>
        public bool Online
        {
            // Uses the Selected flag of the online attribute when the attribute collection is
            // loaded and contains it; otherwise the stored Online value is returned.
            get => OnlineAttribute?.Selected ?? base.ReadProperty(OnlineProperty);
        }

        private VELVITO.Library.Common.ObjectAttributeTree OnlineAttribute
        {
            // Searches for the attribute whose ID is ItemOnlineAvailable on each access; the
            // result is null until EnsureObjectAttributeTreeCollectionAsync has loaded the
            // collection.
            get => ObjectAttributeTreeCollection?.FirstOrDefault(p => p.ID == Common.ObjAttrType.ItemOnlineAvailable);
        }

        public bool OnlineSelected
        {
            get => OnlineAttribute?.Selected ?? false;
            // The setter does nothing when the attribute is absent, so a value set before the
            // attribute collection is loaded is dropped without any error.
            set
            {
                if (OnlineAttribute != null)
                    OnlineAttribute.Selected = value;
            }
        }

        public string OnlineDescr
        {
            // Falls back to an empty string so bindings receive a non-null name when the attribute
            // is not available.
            get => OnlineAttribute?.Name ?? string.Empty;
        }

        /// <summary>
        /// Gets the Item Prop Collection.
        /// </summary>
        /// <value>The Item Prop Collection.</value>
        public VELVITO.Library.Item.ItemPropCollection ItemPropCollection
        {
            get => base.ReadProperty<VELVITO.Library.Item.ItemPropCollection>(ItemPropCollectionProperty);
        }

        /// <summary>
        /// Gets the Item Service.
        /// </summary>
        /// <value>The Item Service.</value>
        public VELVITO.Library.Item.ItemService ItemService
        {
            get => base.ReadProperty<VELVITO.Library.Item.ItemService>(ItemServiceProperty);
        }

        /// <summary>
        /// Gets the Item Text Collection.
        /// </summary>
        /// <value>The Item Text Collection.</value>
        public VELVITO.Library.Item.ItemTextCollection ItemTextCollection
        {
            get => base.ReadProperty<VELVITO.Library.Item.ItemTextCollection>(ItemTextCollectionProperty);
        }

        /// <summary>
        /// Gets the Object Attribute Tree Collection.
        /// </summary>
        /// <value>The Object Attribute Tree Collection.</value>
        public VELVITO.Library.Common.ObjectAttributeTreeCollection ObjectAttributeTreeCollection
        {
            get => base.ReadProperty<VELVITO.Library.Common.ObjectAttributeTreeCollection>(ObjectAttributeTreeCollectionProperty);
        }

        /// <summary>
        /// Gets the PriceListItemDetailCollection.
        /// </summary>
        public VELVITO.Library.PriceList.PriceListItemDetailCollection PriceListItemDetailCollection
        {
            get => base.ReadProperty<VELVITO.Library.PriceList.PriceListItemDetailCollection>(PriceListItemDetailCollectionProperty);
        }

        #region Lazy Loading Properties

        /// <summary>
        /// Asynchronously loads ItemPropCollection, with support for lazy loading
        /// </summary>
        /// <returns>The ItemPropCollection.</returns>
        public async Task<VELVITO.Library.Item.ItemPropCollection> EnsureItemPropCollectionAsync()
        {
            // Loads only when the base reports that the property should be loaded. The property is
            // then read back, so a caller gets the stored instance whether or not a load happened.
            if (base.ShouldLoadPropertyAsync<VELVITO.Library.Item.ItemPropCollection>(ItemPropCollectionProperty))
            {
                // A new item with no archetype gets a freshly created collection; an existing
                // item, or a new one with an archetype, is fetched by item, language and
                // archetype.
                var objItemPropCollection = IsNew && IDArchetype == int.MinValue
                    ? VELVITO.Library.Item.ItemPropCollection.New(IDItem, IDLanguage)
                    : await VELVITO.Library.Item.ItemPropCollection.GetAsync(IDItem, IDLanguage, IDArchetype);

                // LoadProperty stores the child, and the explicit notification lets bindings see
                // it.
                base.LoadProperty(ItemPropCollectionProperty, objItemPropCollection);
                OnPropertyChanged(ItemPropCollectionProperty);
            }

            return base.ReadProperty<VELVITO.Library.Item.ItemPropCollection>(ItemPropCollectionProperty);
        }

        /// <summary>
        /// Asynchronously loads ItemService, with support for lazy loading
        /// </summary>
        /// <returns>The ItemService.</returns>
        public async Task<VELVITO.Library.Item.ItemService> EnsureItemServiceAsync()
        {
            if (base.ShouldLoadPropertyAsync<VELVITO.Library.Item.ItemService>(ItemServiceProperty))
            {
                // A new item gets a created service record keyed by IDItem, while an existing item
                // fetches its record.
                var objItemService = IsNew
                    ? VELVITO.Library.Item.ItemService.New(IDItem)
                    : await VELVITO.Library.Item.ItemService.GetAsync(IDItem);

                base.LoadProperty(ItemServiceProperty, objItemService);
                OnPropertyChanged(ItemServiceProperty);
            }

            return base.ReadProperty<VELVITO.Library.Item.ItemService>(ItemServiceProperty);
        }

        /// <summary>
        /// Asynchronously loads ItemTextCollection, with support for lazy loading
        /// </summary>
        /// <returns>The ItemTextCollection.</returns>
        public async Task<VELVITO.Library.Item.ItemTextCollection> EnsureItemTextCollectionAsync()
        {
            if (base.ShouldLoadPropertyAsync<VELVITO.Library.Item.ItemTextCollection>(ItemTextCollectionProperty))
            {
                // Both branches fetch. The new-item call omits IsReadOnly, and the existing-item
                // call passes IsReadOnly along with the language.
                var objItemTextCollection = IsNew
                    ? await VELVITO.Library.Item.ItemTextCollection.GetAsync(IDItem, IDLanguage)
                    : await VELVITO.Library.Item.ItemTextCollection.GetAsync(IDItem, IsReadOnly, IDLanguage);

                base.LoadProperty(ItemTextCollectionProperty, objItemTextCollection);
                OnPropertyChanged(ItemTextCollectionProperty);
            }

            return base.ReadProperty<VELVITO.Library.Item.ItemTextCollection>(ItemTextCollectionProperty);
        }

        /// <summary>
        /// Asynchronously loads ObjectAttributeTreeCollection, with support for lazy loading
        /// </summary>
        /// <returns>The ObjectAttributeTreeCollection.</returns>
        public async Task<VELVITO.Library.Common.ObjectAttributeTreeCollection> EnsureObjectAttributeTreeCollectionAsync()
        {
            if (base.ShouldLoadPropertyAsync<VELVITO.Library.Common.ObjectAttributeTreeCollection>(ObjectAttributeTreeCollectionProperty))
            {
                // Attributes are fetched by item and object type, honoring IsReadOnly;
                // OnlineAttribute and OnlineSelected depend on this collection.
                var objObjectAttributeTreeCollection = await VELVITO.Library.Common.ObjectAttributeTreeCollection.GetAsync(IDItem, IDObjectType, IsReadOnly);
                base.LoadProperty(ObjectAttributeTreeCollectionProperty, objObjectAttributeTreeCollection);
                OnPropertyChanged(ObjectAttributeTreeCollectionProperty);
            }

            return base.ReadProperty<VELVITO.Library.Common.ObjectAttributeTreeCollection>(ObjectAttributeTreeCollectionProperty);
        }

        /// <summary>
        /// Asynchronously loads PriceListItemDetailCollection, with support for lazy loading
        /// </summary>
        /// <returns>The PriceListItemDetailCollection.</returns>
        public async Task<VELVITO.Library.PriceList.PriceListItemDetailCollection> EnsurePriceListItemDetailCollection()
        {
            if (base.ShouldLoadPropertyAsync<VELVITO.Library.PriceList.PriceListItemDetailCollection>(PriceListItemDetailCollectionProperty))
            {
                // Fetches the details for the current user's branch, today's date in CEST and this
                // item's Name, with the remaining arguments as given; ListPriceDetail and PCDetail
                // search the result.
                var priceListItemDetailCollection = await VELVITO.Library.PriceList.PriceListItemDetailCollection.GetAsync(ApplicationContext.User.Identity.IDBranch, IDItem, DateTimeSupport.CESTToday, Name, true, decimal.MinValue, int.MinValue);
                base.LoadProperty(PriceListItemDetailCollectionProperty, priceListItemDetailCollection);
                OnPropertyChanged(PriceListItemDetailCollectionProperty);
            }

            return base.ReadProperty<VELVITO.Library.PriceList.PriceListItemDetailCollection>(PriceListItemDetailCollectionProperty);
        }

        #endregion //Lazy Loading Properties

        #region Business Rules

        /// <summary>
        /// Adds the business rules.
        /// </summary>
        protected override void AddBusinessRules()
        {
            // Code and Name are both required, checked with the third argument 0, and are limited
            // to 50 and 255 characters, checked with 1. The Code and Name properties come from the
            // base class.
            ValidationRules.AddRule(CommonRules.ValueRequired<string>, new RuleArgs(CodeProperty), 0);
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(CodeProperty, 50), 1);
            ValidationRules.AddRule(CommonRules.ValueRequired<string>, new RuleArgs(NameProperty), 0);
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(NameProperty, 255), 1);
        }

        #endregion // Business Rules

        #region Factory Methods

        /// <summary>
        /// Builds an item from a data map through the private constructor, which performs Fetch
        /// immediately.
        /// </summary>
        internal static ServiceItemLite Get(AvalancheX.Data.DataMap map)
        {
            return new ServiceItemLite(map);
        }

        private ServiceItemLite(AvalancheX.Data.DataMap map)
        {
            Fetch(map);
        }

        private ServiceItemLite() : base()
        { }

        /// <summary>
        /// Passes serialization state to the base constructor so a deserialized instance restores
        /// its field values there.
        /// </summary>
        private ServiceItemLite(SerializationInfo info, StreamingContext context) : base(info, context)
        { }

        #endregion //Factory Methods

        #region Data Access Methods

        /// <summary>
        /// Loads a ServiceItemLite object from the given data map.
        /// </summary>
        /// <param name="map">The data map.</param>
        private void Fetch(AvalancheX.Data.DataMap map)
        {
            // Values must be loaded first, because the catalog and object type checks below read
            // them.
            base.FetchValues(map);

            // calculate business properties
            if (IDCatalog != int.MinValue && IDObjectType != Common.ObjectType.Service)
            {
                // Resolves catalog to owner: the catalog entry supplies IDOwner, and the owner
                // entry supplies the currency.
                var objCatalog = ((VELVITO.Library.Item.CatalogDial)ToolSupport.GetDial("CatalogDialX")).GetEntry("ID", IDCatalog);
                var objOwner = ((VELVITO.Library.Contact.ContactOwnerInfoDial)ToolSupport.GetDial("ContactOwnerInfoDialX")).GetEntry("ID", objCatalog.IDOwner);
                var objCurrency = ToolSupport.GetDial("CurrencyX");

                // IDCurrencyTax must be loaded before the next line, because the currency lookup
                // there reads it back.
                base.LoadProperty(IDCurrencyTaxProperty, objOwner.IDCurrency);
                // Takes the code of the currency entry, or an empty string when the dial has no
                // entry for that ID.
                base.LoadProperty(CurrencyTaxCodeProperty, objCurrency.GetEntry("ID", IDCurrencyTax)?.Code ?? String.Empty);
            }

            // Marks the object as existing once loading is complete; IsNew, which the lazy loaders
            // check, reflects that state.
            MarkOld();
        }

        /// <summary>
        /// Updates in the database all changes made to the <see cref="ServiceItemLite"/> object.
        /// </summary> 
        protected override void Update()
        {
            // Nothing is written for an unchanged object, including its children.
            if (!IsDirty)
                return;

            // The persister is resolved for the queue call; the item row itself is written by
            // base.Update.
            var persister = ServiceProvider.GetService<IPersister>();
            // pItem_IU:
            var args = new DataMap
            {
                { "Code", base.Code },
                { "Name", base.Name },
                { "IDUser", ApplicationContext.User.Identity.IDUser },
                { "ModifyTime", DateTimeSupport.CESTNow }
            };

            // Only Code, Name, the current user's ID and the CEST time are passed to the item
            // procedure.
            base.Update("pItem_IU", args);

            // pItemB2BQueue_I:
            args = new DataMap
            {
                { "IDItem", IDItem }
            };

            // Queues the item by IDItem after its row is updated.
            persister.Execute("pItemB2BQueue_I", args);

            // update child properties

            if (FieldManager.FieldHasValue(ItemPropCollectionProperty))
            {
                ItemPropCollection.IDItem = IDItem;
                ItemPropCollection.Update();
            }

            if (FieldManager.FieldHasValue(ItemServiceProperty))
            {
                ItemService.IDItem = IDItem;
                ItemService.Update();
            }

            if (FieldManager.FieldHasValue(ItemTextCollectionProperty))
            {
                ItemTextCollection.IDItem = IDItem;
                ItemTextCollection.Update();
            }

            if (FieldManager.FieldHasValue(ObjectAttributeTreeCollectionProperty))
            {
                // The attribute collection is keyed by IDObject rather than IDItem, so the item ID
                // is assigned to that property.
                ObjectAttributeTreeCollection.IDObject = IDItem;
                ObjectAttributeTreeCollection.Update();
            }

            if (FieldManager.FieldHasValue(PriceListItemDetailCollectionProperty))
            {
                PriceListItemDetailCollection.IDItem = IDItem;
                PriceListItemDetailCollection.Update();
            }

            // Marks the object as existing and unchanged after the item and all loaded children
            // have been written.
            MarkOld();
        }

        #endregion //Data Access Methods
    }
}
