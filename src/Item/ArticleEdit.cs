/*
 * Extends the base article edit object with producer and category hierarchy entries, two item
 * codes and a list price, each kept in step with a child collection of the base object. Each of
 * these properties is registered with Fetch, Insert and Update metadata set to false. Its setter
 * writes the new value into the matching entry of ItemHierarchyCollection, ItemCodeCollection or
 * PriceListItemDetailCollection before storing it. Create and Fetch run the base loading first and
 * then fill these fields from those collections. Update and DeleteSelf run inside a transaction
 * scope opened by the data portal methods at the end.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using VELVITO.Library.Catalog;
using VELVITO.Library.Item;
using VELVITO.Library.PriceList;


namespace VELVITO.Library.BELSADEX.Item
{
    public class ArticleEdit : Library.Item.ArticleEdit
    {
        /// <summary>
        /// Written into ItemUnitDefault.IndivisibleAmountItem when a new article is created, so a
        /// new item starts with an indivisible amount of 1.
        /// </summary>
        private const decimal INDIVISIBLE_AMOUNT_FOR_ALL_UNITS = 1m;

        #region Properties

        /// <summary>
        /// Holds the dial entry for the hierarchy row whose role code is "PRODUCER"; Create and
        /// Fetch load it explicitly with LoadProperty.
        /// </summary>
        private static readonly IPropertyInfo<ItemHierarchyDialEntry> ProducerHierarchyProperty = RegisterProperty<ItemHierarchyDialEntry>(p => ((ArticleEdit)p).ProducerHierarchy, BRATEREX.Library.BELSADEX.Properties.Resources.ArticleEdit_ProducerHierarchy,
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false),
            new PropertyMetadata.TrackStatus());

        public ItemHierarchyDialEntry ProducerHierarchy
        {
            get { return ReadProperty(ProducerHierarchyProperty); }
            set
            {
                // Single needs exactly one hierarchy row with role "PRODUCER"; that row's
                // IDHierarchy takes the chosen entry's ID so the collection carries the change,
                // and the property then keeps the entry itself.
                ItemHierarchy itemHierarchy = ItemHierarchyCollection.Single(x => x.HierarchyRoleCode == "PRODUCER");
                if (itemHierarchy != null)
                    itemHierarchy.IDHierarchy = value.ID;

                SetProperty(ProducerHierarchyProperty, value);
            }
        }


        private static readonly IPropertyInfo<ItemHierarchyDialEntry> SortimentHierarchyProperty = RegisterProperty<ItemHierarchyDialEntry>(p => ((ArticleEdit)p).SortimentHierarchy, BRATEREX.Library.BELSADEX.Properties.Resources.ArticleEdit_SortimentHierarchy,
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false),
            new PropertyMetadata.TrackStatus());

        public ItemHierarchyDialEntry SortimentHierarchy
        {
            get { return ReadProperty(SortimentHierarchyProperty); }
            set
            {
                // Same pattern as ProducerHierarchy, but for the one hierarchy row with role
                // "CATEGORY".
                ItemHierarchy itemHierarchy = ItemHierarchyCollection.Single(x => x.HierarchyRoleCode == "CATEGORY");
                if (itemHierarchy != null)
                    itemHierarchy.IDHierarchy = value.ID;

                SetProperty(SortimentHierarchyProperty, value);
            }
        }


        /// <summary>
        /// Mirrors the item code whose IDItemCodeType is 6; Fetch reads it back from that same code
        /// type.
        /// </summary>
        private static readonly IPropertyInfo<string> OriginItemCodeProperty = RegisterProperty<string>(p => ((ArticleEdit)p).OriginItemCode, BRATEREX.Library.BELSADEX.Properties.Resources.ArticleEdit_OriginItemCode,
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false),
            new PropertyMetadata.TrackStatus());

        public string OriginItemCode
        {
            get { return ReadProperty(OriginItemCodeProperty); }
            set
            {
                // Writes the text into the single ItemCode of type 6, then stores it in the field.
                ItemCode itemCode = ItemCodeCollection.Single(x => x.IDItemCodeType == 6);
                if (itemCode != null)
                    itemCode.Value = value;

                SetProperty(OriginItemCodeProperty, value);
            }
        }


        private static readonly IPropertyInfo<string> CatalogItemCodeProperty = RegisterProperty<string>(p => ((ArticleEdit)p).CatalogItemCode, BRATEREX.Library.BELSADEX.Properties.Resources.ArticleEdit_CatalogItemCode,
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false),
            new PropertyMetadata.TrackStatus());

        public string CatalogItemCode
        {
            get { return ReadProperty(CatalogItemCodeProperty); }
            set
            {
                // Same as OriginItemCode, but for the ItemCode whose IDItemCodeType is 5.
                ItemCode itemCode = ItemCodeCollection.Single(x => x.IDItemCodeType == 5);
                if (itemCode != null)
                    itemCode.Value = value;

                SetProperty(CatalogItemCodeProperty, value);
            }
        }

        private static readonly IPropertyInfo<decimal> ArticleListPriceProperty = RegisterProperty<decimal>(p => ((ArticleEdit)p).ArticleListPrice, BRATEREX.Library.BELSADEX.Properties.Resources.ArticleEdit_ArticleListPrice,
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false),
            new PropertyMetadata.TrackStatus());

        public decimal ArticleListPrice
        {
            // Loaded lazily on first read: if the field has no value yet, it takes the Value of
            // the first price list detail, e.g. details of 12.50 and 9.90 give 12.50. With a null
            // or empty collection the field stays unloaded and ReadProperty returns the registered
            // default.
            get
            {
                if (!FieldManager.FieldHasValue(ArticleListPriceProperty))
                {
                    PriceListItemDetailCollection detailCollection = PriceListItemDetailCollection;
                    if (detailCollection != null && detailCollection.Any())
                        LoadProperty(ArticleListPriceProperty, detailCollection.FirstOrDefault().Value);
                }
                return ReadProperty(ArticleListPriceProperty);
            }
            set
            {
                // Only the first price list detail is changed, the same one the getter reads; with
                // an empty collection only the field itself changes.
                PriceListItemDetail priceListItemDetail = PriceListItemDetailCollection.FirstOrDefault();
                if (priceListItemDetail != null)
                    priceListItemDetail.Value = value;

                SetProperty(ArticleListPriceProperty, value);
            }
        }

        #endregion


        #region Business Rules

        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();
        }


        #endregion

        #region Factory Methods

        /// <summary>
        /// Creates a new article through the data portal; the criteria reach the base Create
        /// through this class's Create override.
        /// </summary>
        public static Task<ArticleEdit> NewAsync(int idCatalog, bool isArticleAssortmentDefault, bool fetchChildrenAsync, string languageCode = "")
        {
            return DataPortal.CreateAsync<ArticleEdit>(new CriteriaNew(idCatalog, isArticleAssortmentDefault, fetchChildrenAsync, languageCode));
        }

        /// <summary>
        /// Callback form of fetching: the data portal reports the loaded article or an error
        /// through the handler.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<ArticleEdit>> callback, int idItem, string languageCode = "")
        {
            DataPortal.BeginFetch<ArticleEdit>(new CriteriaGet(idItem, languageCode), callback);
        }

        public static ArticleEdit Get(int idItem, string languageCode = "")
        {
            return Get(new CriteriaGet(idItem, languageCode));
        }


        public static Task<ArticleEdit> GetAsync(int idItem, string languageCode = "")
        {
            return DataPortal.FetchAsync<ArticleEdit>(new CriteriaGet(idItem, languageCode));
        }


        /// <summary>
        /// When already running on the server it constructs the object and fetches in process
        /// instead of calling the data portal again; on a client the data portal performs the
        /// fetch.
        /// </summary>
        private static ArticleEdit Get(CriteriaGet criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                ArticleEdit item = new ArticleEdit();
                item.Fetch(criteria);
                return item;
            }
            else
                return DataPortal.Fetch<ArticleEdit>(criteria);
        }
        /// <summary>
        /// Unlike the synchronous overload, this always goes through the data portal, wherever it
        /// runs.
        /// </summary>
        private static Task<ArticleEdit> GetAsync(CriteriaGet criteria)
        {
            return DataPortal.FetchAsync<ArticleEdit>(criteria);
        }

        #endregion

        #region Constructors

        private ArticleEdit() { }

        /// <summary>
        /// Deserialization constructor; restoring state is left to the base.
        /// </summary>
        private ArticleEdit(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }


        #endregion

        protected override void Create(CriteriaNew criteria)
        {
            // Base creation runs first; the steps below read ItemUnitDefault, IDItem, Name and
            // IDLanguage.
            base.Create(criteria);

            // Both hierarchy fields start as new empty entries; LoadProperty bypasses the custom
            // setters, so the hierarchy rows are left untouched.
            LoadProperty(ProducerHierarchyProperty, ItemHierarchyDialEntry.New());
            LoadProperty(SortimentHierarchyProperty, ItemHierarchyDialEntry.New());

            ItemUnitDefault.IndivisibleAmountItem = INDIVISIBLE_AMOUNT_FOR_ALL_UNITS;

            // Loads price list details for the user's branch at the current time, with the rate
            // from ResolveTaxRate; ArticleListPrice later reads the first of them.
            LoadProperty(PriceListItemDetailCollectionProperty, PriceListItemDetailCollection.Get(ApplicationContext.User.Identity.IDBranch, IDItem, DateTime.Now, Name, true, ResolveTaxRate(), IDLanguage));

            // Validation runs once every field is filled, so the rules see the complete new
            // object.
            CheckRules();
        }

        protected override void Fetch(CriteriaGet criteria)
        {
            base.Fetch(criteria);

            // After the base fetch, the default unit, the VAT tax collection and the price details
            // are loaded again for this item.
            LoadProperty(ItemUnitDefaultProperty, ItemUnitDefault.Get(IDItem, IDObjectType, IsReadOnly, IDCatalog));
            LoadProperty(ItemTaxVATCollectionProperty, Library.Item.ItemTaxCollection.Get(IDItem, (int)TaxCategoryType.VAT, IsNew, IsReadOnly));
            LoadProperty(PriceListItemDetailCollectionProperty, PriceListItemDetailCollection.Get(ApplicationContext.User.Identity.IDBranch, IDItem, DateTime.Now, Name, true, ResolveTaxRate(), IDLanguage));


            // Type 6 code, or null when the item has none; Any is checked first because First
            // throws when nothing matches.
            LoadProperty(OriginItemCodeProperty, ItemCodeCollection.Any(x => x.IDItemCodeType == 6) ? ItemCodeCollection.First(x => x.IDItemCodeType == 6).Value : null);
            LoadProperty(CatalogItemCodeProperty, ItemCodeCollection.Any(x => x.IDItemCodeType == 5) ? ItemCodeCollection.First(x => x.IDItemCodeType == 5).Value : null);
            // The hierarchy places come from the dial "ItemHierarchyDialX", whose entries a host sets them from.
            var hierarchyDial = (ItemHierarchyDial)ToolSupport.GetDial("ItemHierarchyDialX");
            // The null-conditional passes null to GetEntry when no "PRODUCER" row exists; the same
            // holds for "CATEGORY" below.
            LoadProperty(ProducerHierarchyProperty, hierarchyDial.GetEntry("ID", ItemHierarchyCollection.FirstOrDefault(x => x.HierarchyRoleCode == "PRODUCER")?.IDHierarchy));
            LoadProperty(SortimentHierarchyProperty, hierarchyDial.GetEntry("ID", ItemHierarchyCollection.FirstOrDefault(x => x.HierarchyRoleCode == "CATEGORY")?.IDHierarchy));

            // Marks the fetched object as old, so it counts as existing rather than new.
            MarkOld();
        }

        public override void Update()
        {
            // Nothing is saved when there are no changes; otherwise the base saves and the object
            // is marked old.
            if (!IsDirty)
                return;

            base.Update();

            MarkOld();
        }

        protected override void DeleteSelf()
        {
            // Skips the delete for an object that is new or has no changes; after the base delete
            // the object is marked new.
            if (!IsDirty || IsNew)
                return;

            base.DeleteSelf();

            MarkNew();
        }


        #region Data Access

        protected override void DataPortalCreate(object criteria)
        {
            // The data portal passes criteria as object; the cast expects the CriteriaNew built by
            // NewAsync.
            Create((CriteriaNew)criteria);
        }

        protected override void DataPortalFetch(object criteria)
        {
            // The cast expects the CriteriaGet built by the Get and GetAsync factories.
            Fetch((CriteriaGet)criteria);
        }


        protected override void DataPortalUpdate()
        {
            // Update runs in a transaction scope that is completed only if Update returns; an
            // exception leaves it uncompleted when it is disposed.
            using (var scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();

                scope.Complete();
            }
        }

        protected override void DataPortalDeleteSelf()
        {
            // Same transaction handling as DataPortalUpdate, around DeleteSelf.
            using (var scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                DeleteSelf();

                scope.Complete();
            }
        }
        #endregion
    }
}
