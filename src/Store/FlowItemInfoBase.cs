using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace VELVITO.Library.BELSADEX.Store
{
    /// <summary>
    /// Базовый класс для всех информер классов,
    /// представляющих информацию о деталях/товаре в потоках операций.
    /// </summary>
    /// <typeparam name="C">Тип унаследованного класса.</typeparam>
    [Serializable]
    public abstract class FlowItemInfoBase<C> : AvalancheX.Tools.TreeBase<C>
        where C : FlowItemInfoBase<C>
    {
        #region Метаданные

        #region Свойства

        /// <summary>
        /// Код детали/товара.
        /// </summary>
        public int IDItem
        {
            get { return ReadProperty(IDItemProperty); }
        }
        /// <summary>
        /// Регистрация свойства IDItem
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDItemProperty =
             AvalancheX.Business.ManagedObjectBase<C>.RegisterProperty(c => c.IDItem);

        /// <summary>
        /// Код каталога.
        /// </summary>
        public int IDCatalog
        {
            get { return ReadProperty(IDCatalogProperty); }
        }
        /// <summary>
        /// Регистрация свойства IDCatalog
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDCatalogProperty =
             RegisterProperty(c => c.IDCatalog, BRATEREX.Library.Properties.Resources.Item_IDCatalog);

        /// <summary>
        /// Код детали/товара.
        /// </summary>
        public string ItemCode
        {
            get { return ReadProperty(ItemCodeProperty); }
        }
        /// <summary>
        /// Регистрация свойства ItemCode
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<string> ItemCodeProperty =
             RegisterProperty(c => c.ItemCode, BRATEREX.Library.Properties.Resources.OrderOutItem_Code);

        /// <summary>
        /// Наименование детали/товара.
        /// </summary>
        public string ItemName
        {
            get { return ReadProperty(ItemNameProperty); }
        }
        /// <summary>
        /// Регистрация свойства ItemName
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<string> ItemNameProperty =
             RegisterProperty(c => c.ItemName, BRATEREX.Library.Properties.Resources.OrderOutItem_Name);

        /// <summary>
        /// Код единицы измерения.
        /// </summary>
        public int IDUnit
        {
            get { return ReadProperty(IDUnitProperty); }
        }
        /// <summary>
        /// Регистрация свойства IDUnit
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDUnitProperty =
             RegisterProperty(c => c.IDUnit, BRATEREX.Library.Properties.Resources.Item_IDUnit);

        /// <summary>
        /// Неделимое количество (кратность).
        /// </summary>
        public int IndivisibleAmount
        {
            get { return ReadProperty(IndivisibleAmountProperty); }
        }
        /// <summary>
        /// Регистрация свойства IndivisibleAmount
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IndivisibleAmountProperty =
             RegisterProperty(c => c.IndivisibleAmount, BRATEREX.Library.Properties.Resources.FlowItem_IndivisibleAmount);

        /// <summary>
        /// Код приложения для которого предназначена запись - тип записи в каталоге.
        /// </summary>
        public int ItemIDObjectType
        {
            get { return ReadProperty(ItemIDObjectTypeProperty); }
        }
        /// <summary>
        /// Регистрация свойства ItemIDObjectType
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> ItemIDObjectTypeProperty =
             RegisterProperty(c => c.ItemIDObjectType);

        /// <summary>
        /// Количество на складе.
        /// </summary>
        public decimal StoreAmount
        {
            get { return ReadProperty(StoreAmountProperty); }
        }
        /// <summary>
        /// Регистрация свойства StoreAmount
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<decimal> StoreAmountProperty =
             RegisterProperty(c => c.StoreAmount, BRATEREX.Library.Properties.Resources.FlowItemInfo_StoreAmount);

        /// <summary>
        /// Количество на складе, которое заблокировано.
        /// </summary>
        public decimal BlockAmount
        {
            get { return ReadProperty(BlockAmountProperty); }
        }
        /// <summary>
        /// Регистрация свойства BlockAmount
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<decimal> BlockAmountProperty =
             RegisterProperty(c => c.BlockAmount, BRATEREX.Library.Properties.Resources.FlowItemInfo_BlockAmount);

        /// <summary>
        /// Количество на складе, которое свободно для передачи.
        /// </summary>
        public decimal FreeAmount
        {
            get
            {
                // decimal.MinValue marks an unset quantity. An unset StoreAmount gives an unset
                // FreeAmount, while an unset BlockAmount counts as zero. For example, StoreAmount
                // 10 and BlockAmount 3 give 7; StoreAmount 10 with BlockAmount unset gives 10.
                return
                    (StoreAmount != decimal.MinValue) ?
                    StoreAmount -
                    (
                        (BlockAmount == decimal.MinValue) ?
                        0.0M :
                        BlockAmount
                    ) :
                    decimal.MinValue;
            }
        }
        /// <summary>
        /// Регистрация свойства FreeAmount
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<decimal> FreeAmountProperty =
             RegisterProperty(c => c.FreeAmount, BRATEREX.Library.Properties.Resources.FlowItemInfo_FreeAmount);

        /// <summary>
        /// Количество деталей в эксплуатации.
        /// </summary>
        public decimal AmountDE
        {
            get { return ReadProperty(AmountDEProperty); }
        }
        /// <summary>
        /// Регистрация свойства AmountDE
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<decimal> AmountDEProperty =
             RegisterProperty(c => c.AmountDE, BRATEREX.Library.GPD.Properties.Resources.StockState_AmountDE);

        /// <summary>
        /// Количество деталей, перебывших на ремонте.
        /// </summary>
        public decimal AmountJI
        {
            get { return ReadProperty(AmountJIProperty); }
        }
        /// <summary>
        /// Регистрация свойства AmountJI
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<decimal> AmountJIProperty =
             RegisterProperty(c => c.AmountJI, BRATEREX.Library.GPD.Properties.Resources.StockState_AmountJI);

        /// <summary>
        /// Количество деталей в переделке.
        /// </summary>
        public decimal AmountPH
        {
            get { return ReadProperty(AmountPHProperty); }
        }
        /// <summary>
        /// Регистрация свойства AmountPH
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<decimal> AmountPHProperty =
             RegisterProperty(c => c.AmountPH, BRATEREX.Library.GPD.Properties.Resources.StockState_AmountPH);

        /// <summary>
        /// Есть свободное количество для записи?
        /// </summary>
        public bool HasFreeAmount
        {
            // An unset FreeAmount is decimal.MinValue, so it reads as false here, the same as zero
            // or a negative free amount.
            get { return this.FreeAmount > 0.0M; }
        }
        /// <summary>
        /// Регистрация свойства HasFreeAmount
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<bool> HasFreeAmountProperty =
             RegisterProperty(c => c.HasFreeAmount, BRATEREX.Library.Properties.Resources.FlowItemInfo_FreeAmount, new AvalancheX.Business.FieldManager.PropertyMetadata.Fetch(false),
                new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        /// <summary>
        /// Ставка НДС.
        /// </summary>
        public decimal TaxVATRate
        {
            get { return ReadProperty(TaxVATRateProperty); }
        }
        /// <summary>
        /// Регистрация свойства TaxVATRate
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<decimal> TaxVATRateProperty =
             RegisterProperty(c => c.TaxVATRate,
                new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        /// <summary>
        /// Цена за единицу измерения без учета НДС.
        /// </summary>
        public decimal PriceUnitExclVAT
        {
            get { return ReadProperty(PriceUnitExclVATProperty); }
            set
            {
                // LoadProperty is used in both price setters, so setting one price updates the
                // other without each setter calling the other in a loop.
                LoadProperty(PriceUnitExclVATProperty, value);

                // The check reads PriceUnitExclVAT after it has been loaded, so setting
                // decimal.MinValue clears the net price and leaves the gross price as it was.
                if ((this.TaxVATRate != decimal.MinValue) &&
                    (this.PriceUnitExclVAT != decimal.MinValue))
                {
                    // The gross price is recalculated from the net price and rounded to 0.01. For
                    // example, 100.00 at a rate of 0.20 gives 120.00. The rate is used as a
                    // fraction, not as a percentage.
                    LoadProperty(PriceUnitInclVATProperty,
                        VELVITO.Library.Common.PriceRoundDial.Round(this.PriceUnitExclVAT * (1.0M + this.TaxVATRate), 0.01M));
                }
            }
        }
        /// <summary>
        /// Регистрация свойства PriceUnitExclVAT
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<decimal> PriceUnitExclVATProperty =
             RegisterProperty(c => c.PriceUnitExclVAT, BRATEREX.Library.Properties.Resources.FlowBiz_PriceUnitExclVAT);

        /// <summary>
        /// Цена за единицу измерения с учетом НДС.
        /// </summary>
        public decimal PriceUnitInclVAT
        {
            get { return ReadProperty(PriceUnitInclVATProperty); }
            set
            {
                LoadProperty(PriceUnitInclVATProperty, value);

                // Setting the gross price to decimal.MinValue leaves the net price unchanged.
                if ((this.TaxVATRate != decimal.MinValue) &&
                    (this.PriceUnitInclVAT != decimal.MinValue))
                {
                    // This is the reverse of the net-to-gross step, rounded to 0.01. For example,
                    // 120.00 at a rate of 0.20 gives 100.00. Because of rounding, a round trip can
                    // differ by a cent: 10.01 at 0.20 gives 12.01, and 12.01 back gives 10.01, but
                    // 10.00 at 0.07 gives 10.70, and 10.70 back gives 10.00 only after rounding.
                    LoadProperty(PriceUnitExclVATProperty,
                        VELVITO.Library.Common.PriceRoundDial.Round(this.PriceUnitInclVAT / (1.0M + this.TaxVATRate), 0.01M));
                }
            }
        }
        /// <summary>
        /// Регистрация свойства PriceUnitInclVAT
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<decimal> PriceUnitInclVATProperty =
             RegisterProperty(c => c.PriceUnitInclVAT, BRATEREX.Library.Properties.Resources.FlowBiz_PriceUnitInclVAT);

        /// <summary>
        /// Валюта.
        /// </summary>
        public int IDCurrency
        {
            get { return ReadProperty(IDCurrencyProperty); }
            set { LoadProperty(IDCurrencyProperty, value); }
        }
        /// <summary>
        /// Регистрация свойства IDCurrency
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDCurrencyProperty =
             RegisterProperty(c => c.IDCurrency, BRATEREX.Library.Properties.Resources.FlowItemInfo_IDCurrency);

        /// <summary>
        /// Прайс-лист.
        /// </summary>
        public int IDPriceList
        {
            get { return ReadProperty(IDPriceListProperty); }
            set { LoadProperty(IDPriceListProperty, value); }
        }
        /// <summary>
        /// Регистрация свойства IDPriceList
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDPriceListProperty =
             RegisterProperty(c => c.IDPriceList, BRATEREX.Library.Properties.Resources.FlowItemInfo_IDPriceList);

        /// <summary>
        /// Тип записи прайс-листа.
        /// </summary>
        public int IDPriceListType
        {
            get { return ReadProperty(IDPriceListTypeProperty); }
            set { LoadProperty(IDPriceListTypeProperty, value); }
        }
        /// <summary>
        /// Регистрация свойства IDPriceListType
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDPriceListTypeProperty =
             RegisterProperty(c => c.IDPriceListType);

        /// <summary>
        /// Запись прайс-листа.
        /// </summary>
        public int IDPriceListValueDetail
        {
            get { return ReadProperty(IDPriceListValueDetailProperty); }
            set { LoadProperty(IDPriceListValueDetailProperty, value); }
        }
        /// <summary>
        /// Регистрация свойства IDPriceListValueDetail
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDPriceListValueDetailProperty =
             RegisterProperty(c => c.IDPriceListValueDetail);

        /// <summary>
        /// Изображение детали/товара.
        /// </summary>
        public string ItemImage
        {
            get { return ReadProperty(ItemImageProperty); }
        }
        /// <summary>
        /// Регистрация свойства ItemImage
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<string> ItemImageProperty =
             RegisterProperty(c => c.ItemImage, BRATEREX.Library.Properties.Resources.OrderInDesign_ItemImage,
            new AvalancheX.Business.FieldManager.PropertyMetadata.Fetch(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.TrackStatus(false, false, true));

        /// <summary>
        /// Имеет изображение детали/товара?
        /// </summary>
        public bool HasItemImage
        {
            get
            {
                // This reads the stored field directly. An empty string counts the same as no
                // image.
                return !String.IsNullOrEmpty(ReadProperty(ItemImageProperty));
            }
        }

        /// <summary>
        /// Строковая иконка, соответствующая наличию изображения детали/товара.
        /// </summary>
        public string HasItemImageIcon
        {
            get
            {
                // The icon string is shown only when an image is present. Otherwise it is empty,
                // so the cell stays blank.
                return (this.HasItemImage) ? "ID:8302" : String.Empty;
            }
        }

        /// <summary>
        /// Способ связи по количеству.
        /// </summary>
        public int IDFlowAmountLinkType
        {
            get { return ReadProperty(IDFlowAmountLinkTypeProperty); }
        }
        /// <summary>
        /// Регистрация свойства IDFlowAmountLinkType
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDFlowAmountLinkTypeProperty =
             RegisterProperty(c => c.IDFlowAmountLinkType);

        /// <summary>
        /// Вознаграждение.
        /// </summary>
        public decimal Reward
        {
            get { return ReadProperty(RewardProperty); }
            set { LoadProperty(RewardProperty, value); }
        }
        /// <summary>
        /// Регистрация свойства Reward
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<decimal> RewardProperty =
             RegisterProperty(c => c.Reward, BRATEREX.Library.Properties.Resources.FlowBiz_Reward);

        /// <summary>
        /// Вознаграждение (итоговое, умноженное на корректирующий коэффициент).
        /// </summary>
        public decimal RewardMultiplied
        {
            get
            {
                // Parent is taken through an "as" cast to FlowItemInfoCollection, so it is null
                // for an item outside such a collection, and reading a set Reward then throws. An
                // unset Reward stays unset and does not read the multiplier at all.
                return (this.Reward != decimal.MinValue) ? this.Reward * this.Parent.RewardMultiple : decimal.MinValue;
            }
        }
        /// <summary>
        /// Регистрация свойства RewardMultiplied
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<decimal> RewardMultipliedProperty =
             RegisterProperty(c => c.RewardMultiplied, BRATEREX.Library.Properties.Resources.FlowBiz_Reward,
            new AvalancheX.Business.FieldManager.PropertyMetadata.Fetch(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        /// <summary>
        /// Производитель детали/товара.
        /// </summary>
        public string ItemProducer
        {
            get { return ReadProperty(ItemProducerProperty); }
        }
        /// <summary>
        /// Регистрация свойства ItemProducer
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<string> ItemProducerProperty =
             RegisterProperty(c => c.ItemProducer, BRATEREX.Library.GPD.Properties.Resources.FlowItemTyreInfoBrowser_IDProducer,
                new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        /// <summary>
        /// Код поставщика.
        /// </summary>
        public int IDSupplier
        {
            get { return ReadProperty(IDSupplierProperty); }
        }
        /// <summary>
        /// Регистрация свойства IDSupplier
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDSupplierProperty =
             RegisterProperty(c => c.IDSupplier, BRATEREX.Library.Properties.Resources.OrderInDesignSupplier_SupplierName,
                new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        /// <summary>
        /// Наименование поставщика.
        /// </summary>
        public string SupplierName
        {
            get { return ReadProperty(SupplierNameProperty); }
        }
        /// <summary>
        /// Регистрация свойства SupplierName
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<string> SupplierNameProperty =
             RegisterProperty(c => c.SupplierName, BRATEREX.Library.Properties.Resources.OrderInDesignSupplier_SupplierName,
                new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        /// <summary>
        /// Количество детали на складе поставщика.
        /// </summary>
        public decimal SupplierStoreAmount
        {
            get { return ReadProperty(SupplierStoreAmountProperty); }
        }
        /// <summary>
        /// Регистрация свойства SupplierStoreAmount
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<decimal> SupplierStoreAmountProperty =
             RegisterProperty(c => c.SupplierStoreAmount, BRATEREX.Library.GPD.Properties.Resources.FlowItemInfo_SupplierStoreAmount,
                new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        /// <summary>
        /// Описание количества детали на складе поставщика.
        /// </summary>
        public string SupplierStoreDescr
        {
            get { return ReadProperty(SupplierStoreDescrProperty); }
        }
        /// <summary>
        /// Регистрация свойства SupplierStoreDescr
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<string> SupplierStoreDescrProperty =
             RegisterProperty(c => c.SupplierStoreDescr, BRATEREX.Library.Properties.Resources.OrderInDesignSupplier_SupplierAmount,
                new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        /// <summary>
        /// Родительская информационная коллекция.
        /// </summary>
        public new VELVITO.Library.BELSADEX.Store.FlowItemInfoCollection Parent
        {
            // This returns null when the base parent is not a FlowItemInfoCollection.
            get { return base.Parent as FlowItemInfoCollection; }
        }

        /// <summary>
        /// Индикатор расположения объекта бизнес-контроллера в режиме выбора.
        /// </summary>
        public override bool IsSelectable
        {
            get
            {
                // Only top-level tree entries can be selected. An entry with a parent (IDParent
                // set) is never selectable, whatever the base class decides.
                if (this.IDParent != Int32.MinValue) return false;

                return base.IsSelectable;
            }
        }

        /// <summary>
        /// Only IsSelected gets a special rule here. Every other property keeps the base write
        /// rules.
        /// </summary>
        public override bool CanWriteProperty(String propertyName)
        {
            // Writing IsSelected follows IsSelectable, so a nested entry cannot be marked selected
            // even through the general write check.
            if (propertyName == "IsSelected") return this.IsSelectable;

            return base.CanWriteProperty(propertyName);
        }

        #endregion

        #endregion

        #region Конструкторы

        /// <summary>
        /// Вызывает метод <see cref="FlowItemInfoBase()">системного пустого конструктора</see>.
        /// </summary>
        protected FlowItemInfoBase()
        {
        }

        /// <summary>
        /// Создает экземпляр класса из результата SQL-запроса.
        /// </summary>
        /// <param name="map">Контекст результата SQL-запроса (строка, полученная в результате SQL-запроса).</param>
        protected FlowItemInfoBase(DataMap map) : base(map)
        {
            // An object built from a query row is marked old, that is, as existing and not new, so
            // it is not treated as an insert.
            MarkOld();
        }

        /// <summary>
        /// Для сериализации.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected FlowItemInfoBase(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #endregion
    }
}
