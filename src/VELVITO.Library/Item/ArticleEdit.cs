/*
 * Builds, loads and saves an article, an item of object type 2001, together with its child lists:
 * hierarchy places, item codes, default unit, VAT rates and price list details. Create fills a new
 * article with blank children. Fetch reads the item row and then loads the hierarchy places and
 * the codes separately, because those properties are excluded from the row fetch. Update writes
 * the item first and then copies its IDItem into each child list before saving that list, so the
 * children are stored under the item's id.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using VELVITO.Library.Core;
using VELVITO.Library.PriceList;

namespace VELVITO.Library.Item
{
    /// <summary>An article (item of type 2001) with its hierarchies, codes, default unit, VAT and price details.</summary>
    [Serializable]
    public class ArticleEdit : BusinessBase<ArticleEdit>
    {
        /// <summary>
        /// Key of the item, marked as an insert output, so after the first save it holds the id the
        /// insert produced; Update hands that id on to the children.
        /// </summary>
        private static readonly IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem, new PropertyMetadata.Key(), new PropertyMetadata.Insert { Output = typeof(int) });
        public int IDItem => ReadProperty(IDItemProperty);

        private static readonly IPropertyInfo<int> IDCatalogProperty = RegisterProperty<int>(p => p.IDCatalog);
        public int IDCatalog => ReadProperty(IDCatalogProperty);

        private static readonly IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType);
        public int IDObjectType => ReadProperty(IDObjectTypeProperty);

        /// <summary>
        /// Excluded from the row fetch; Create and Fetch both fill it from
        /// LanguageSupport.GetIDLanguage instead.
        /// </summary>
        private static readonly IPropertyInfo<int> IDLanguageProperty = RegisterProperty<int>(p => p.IDLanguage, new PropertyMetadata.Fetch(false));
        public int IDLanguage => ReadProperty(IDLanguageProperty);

        private static readonly IPropertyInfo<string> CodeProperty = RegisterProperty<string>(p => p.Code);
        public string Code { get => ReadProperty(CodeProperty); set => SetProperty(CodeProperty, value); }

        private static readonly IPropertyInfo<string> NameProperty = RegisterProperty<string>(p => p.Name);
        public string Name { get => ReadProperty(NameProperty); set => SetProperty(NameProperty, value); }

        /// <summary>
        /// Excluded from the row fetch like the other child lists; Create and Fetch load it through
        /// ItemHierarchyCollection.
        /// </summary>
        private static readonly IPropertyInfo<ItemHierarchyCollection> ItemHierarchyCollectionProperty = RegisterProperty<ItemHierarchyCollection>(p => p.ItemHierarchyCollection, new PropertyMetadata.Fetch(false));
        public ItemHierarchyCollection ItemHierarchyCollection => ReadProperty(ItemHierarchyCollectionProperty);

        /// <summary>The hierarchy roles an article has a place of, new or fetched.</summary>
        private static readonly string[] HierarchyRoleCodes = { "PRODUCER", "CATEGORY" };

        private static readonly IPropertyInfo<ItemCodeCollection> ItemCodeCollectionProperty = RegisterProperty<ItemCodeCollection>(p => p.ItemCodeCollection, new PropertyMetadata.Fetch(false));
        public ItemCodeCollection ItemCodeCollection => ReadProperty(ItemCodeCollectionProperty);

        protected static readonly IPropertyInfo<ItemUnitDefault> ItemUnitDefaultProperty = RegisterProperty<ItemUnitDefault>(p => p.ItemUnitDefault, new PropertyMetadata.Fetch(false));
        public ItemUnitDefault ItemUnitDefault => ReadProperty(ItemUnitDefaultProperty);

        protected static readonly IPropertyInfo<ItemTaxCollection> ItemTaxVATCollectionProperty = RegisterProperty<ItemTaxCollection>(p => p.ItemTaxVATCollection, new PropertyMetadata.Fetch(false));
        public ItemTaxCollection ItemTaxVATCollection => ReadProperty(ItemTaxVATCollectionProperty);

        protected static readonly IPropertyInfo<PriceListItemDetailCollection> PriceListItemDetailCollectionProperty = RegisterProperty<PriceListItemDetailCollection>(p => p.PriceListItemDetailCollection, new PropertyMetadata.Fetch(false));
        public PriceListItemDetailCollection PriceListItemDetailCollection => ReadProperty(PriceListItemDetailCollectionProperty);

        protected ArticleEdit() { }
        protected ArticleEdit(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Of these values, Create reads only IDCatalog.
        /// </summary>
        [Serializable]
        protected class CriteriaNew : CriteriaBase<CriteriaNew>
        {
            public int IDCatalog { get; }
            public bool IsArticleAssortmentDefault { get; }
            public bool FetchChildrenAsync { get; }
            public string LanguageCode { get; }

            public CriteriaNew(int idCatalog, bool isArticleAssortmentDefault, bool fetchChildrenAsync, string languageCode)
            {
                IDCatalog = idCatalog;
                IsArticleAssortmentDefault = isArticleAssortmentDefault;
                FetchChildrenAsync = fetchChildrenAsync;
                LanguageCode = languageCode;
            }
        }

        /// <summary>
        /// IDItem is a registered property and LanguageCode a plain one; Fetch hands the whole
        /// criteria object to pArticleEdit_S.
        /// </summary>
        [Serializable]
        protected class CriteriaGet : CriteriaBase<CriteriaGet>
        {
            private static readonly IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(c => c.IDItem);
            public int IDItem => ReadProperty(IDItemProperty);
            public string LanguageCode { get; }

            public CriteriaGet(int idItem, string languageCode)
            {
                LoadProperty(IDItemProperty, idItem);
                LanguageCode = languageCode;
            }
        }

        /// <summary>The VAT rate of the item, 0 when it has none.</summary>
        protected decimal ResolveTaxRate() => ItemTaxVATCollection?.FirstOrDefault()?.TaxRate ?? 0m;

        /// <summary>
        /// For a new article IDItem still has its default here. The unit default is therefore got
        /// for that id, and the tax list is made with isNew true, which skips the fetch and leaves
        /// the list empty, so ResolveTaxRate returns 0. Code slots are made for code types 5 and 6,
        /// and one hierarchy place is made for each role in HierarchyRoleCodes. Price details are
        /// not loaded, so Update skips them.
        /// </summary>
        protected virtual void Create(CriteriaNew criteria)
        {
            LoadProperty(IDCatalogProperty, criteria.IDCatalog);
            LoadProperty(IDObjectTypeProperty, 2001);
            LoadProperty(IDLanguageProperty, LanguageSupport.GetIDLanguage());
            LoadProperty(ItemHierarchyCollectionProperty, ItemHierarchyCollection.New(HierarchyRoleCodes));
            LoadProperty(ItemCodeCollectionProperty, ItemCodeCollection.New(5, 6));
            LoadProperty(ItemUnitDefaultProperty, ItemUnitDefault.Get(IDItem, IDObjectType, false, IDCatalog));
            LoadProperty(ItemTaxVATCollectionProperty, ItemTaxCollection.Get(IDItem, (int)TaxCategoryType.VAT, true, false));
        }

        /// <summary>
        /// MarkOld follows the row fetch at once, so the loaded article counts as stored. The
        /// hierarchy list then adds an unset place for any role that has no stored place. Tax and
        /// price details are not loaded here, so Update's null check skips the price details.
        /// </summary>
        protected virtual void Fetch(CriteriaGet criteria)
        {
            Fetch("pArticleEdit_S", criteria);
            MarkOld();
            LoadProperty(IDLanguageProperty, LanguageSupport.GetIDLanguage());
            LoadProperty(ItemHierarchyCollectionProperty, ItemHierarchyCollection.Get(IDItem, HierarchyRoleCodes));
            LoadProperty(ItemCodeCollectionProperty, ItemCodeCollection.Get(IDItem));
        }

        /// <summary>Saves the item (pArticleEdit_IU), then its children with its IDItem.</summary>
        public virtual void Update()
        {
            // The item must be written before its children. On a new article IDItem holds its
            // generated id only after this call, and each child list is then stamped with that id.
            Update("pArticleEdit_IU", new DataMap { { "IDUser", ApplicationContext.User.Identity.IDUser } });
            ItemHierarchyCollection.IDItem = IDItem;
            ItemHierarchyCollection.Update();
            ItemCodeCollection.IDItem = IDItem;
            ItemCodeCollection.Update();
            ItemUnitDefault.IDItem = IDItem;
            ItemUnitDefault.Update();
            // Price details may never have been loaded, as is the case after Create or Fetch.
            if (PriceListItemDetailCollection != null)
            {
                PriceListItemDetailCollection.IDItem = IDItem;
                PriceListItemDetailCollection.Update();
            }
        }

        /// <summary>
        /// Deletes by IDItem alone through pArticleEdit_D.
        /// </summary>
        protected virtual void DeleteSelf() => ServiceProvider.GetService<IPersister>().Execute("pArticleEdit_D", new DataMap { { "IDItem", IDItem } });
    }
}
