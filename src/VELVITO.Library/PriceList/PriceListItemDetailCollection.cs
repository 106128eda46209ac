using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using VELVITO.Library.Common;

namespace VELVITO.Library.PriceList
{
    /// <summary>
    /// A price of an item in a price list of the branch or its owner; Value is with VAT when the value type's
    /// tax types hold VAT, without it otherwise.
    /// </summary>
    [Serializable]
    public class PriceListItemDetail : BusinessBase<PriceListItemDetail>
    {
        private static readonly IPropertyInfo<int> IDPriceListValueDetailProperty = RegisterProperty<int>(p => p.IDPriceListValueDetail, new PropertyMetadata.Insert { Output = typeof(int) }, new PropertyMetadata.Update { Output = typeof(int) });
        private static readonly IPropertyInfo<int> IDPriceListProperty = RegisterProperty<int>(p => p.IDPriceList);
        private static readonly IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);
        private static readonly IPropertyInfo<int> IDPriceListValueTypeProperty = RegisterProperty<int>(p => p.IDPriceListValueType);
        private static readonly IPropertyInfo<decimal> ValueProperty = RegisterProperty<decimal>(p => p.Value);
        private static readonly IPropertyInfo<int> IDCurrencyProperty = RegisterProperty<int>(p => p.IDCurrency, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static readonly IPropertyInfo<int> IDPositionPartnerProperty = RegisterProperty<int>(p => p.IDPositionPartner, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static readonly IPropertyInfo<bool> EditableProperty = RegisterProperty<bool>(p => p.Editable, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static readonly IPropertyInfo<int> PriorityGroupProperty = RegisterProperty<int>(p => p.PriorityGroup, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static readonly IPropertyInfo<string> ValueDescrProperty = RegisterProperty<string>(p => p.ValueDescr, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static readonly IPropertyInfo<bool> InclVATProperty = RegisterProperty<bool>(p => p.InclVAT, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static readonly IPropertyInfo<decimal> VATRateProperty = RegisterProperty<decimal>(p => p.VATRate, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

        public int IDPriceListValueDetail => ReadProperty(IDPriceListValueDetailProperty);
        public int IDPriceList => ReadProperty(IDPriceListProperty);
        public int IDItem { get => ReadProperty(IDItemProperty); internal set => LoadProperty(IDItemProperty, value); }
        public int IDPriceListValueType => ReadProperty(IDPriceListValueTypeProperty);
        public int IDCurrency => ReadProperty(IDCurrencyProperty);
        /// <summary>The partner whose price this is; not set for a general price.</summary>
        public int IDPositionPartner => ReadProperty(IDPositionPartnerProperty);
        /// <summary>A price of the branch's own price list.</summary>
        public bool Editable => ReadProperty(EditableProperty);
        /// <summary>1 for the branch's price lists, 2 for the owner's.</summary>
        public int PriorityGroup => ReadProperty(PriorityGroupProperty);
        public string ValueDescr => ReadProperty(ValueDescrProperty);
        public bool InclVAT => ReadProperty(InclVATProperty);
        public decimal VATRate => ReadProperty(VATRateProperty);

        public decimal Value
        {
            get => ReadProperty(ValueProperty);
            set => SetProperty(ValueProperty, value);
        }

        public decimal ValueExclVAT
        {
            get => InclVAT ? PriceRoundDial.Round(Value == decimal.MinValue ? Value : Value / (1 + VATRate), 0.01m) : Value;
            set => Value = InclVAT ? PriceRoundDial.Round(value == decimal.MinValue ? value : value * (1 + VATRate), 0.01m) : value;
        }

        public decimal ValueInclVAT
        {
            get => InclVAT ? Value : PriceRoundDial.Round(Value == decimal.MinValue ? Value : Value * (1 + VATRate), 0.01m);
            set => Value = InclVAT ? value : PriceRoundDial.Round(value == decimal.MinValue ? value : value / (1 + VATRate), 0.01m);
        }

        internal static PriceListItemDetail Get(DataMap map, decimal taxRate)
        {
            var result = new PriceListItemDetail();
            result.FetchValues(map);
            if (taxRate != decimal.MinValue || result.VATRate == decimal.MinValue)
                result.LoadProperty(VATRateProperty, taxRate == decimal.MinValue ? 0 : taxRate);
            // An empty row (a price to be entered) is clean too: it counts as a change once a value is set in it,
            // and its update inserts it.
            result.MarkOld();
            return result;
        }

        /// <summary>
        /// Writes a set value (pPriceListValueDetail_IU), inserting an empty row's.
        /// </summary>
        internal void Update()
        {
            if (!IsDirty || Value == decimal.MinValue)
                return;
            Update("pPriceListValueDetail_IU");
            MarkOld();
        }

        private PriceListItemDetail() { }
        private PriceListItemDetail(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The prices of an item in the price lists of a branch and its owner valid on a date, the newest first, with
    /// an empty list and purchase price in the branch's newest general price list where it has none.
    /// </summary>
    [Serializable]
    public class PriceListItemDetailCollection : BusinessListBase<PriceListItemDetailCollection, PriceListItemDetail>
    {
        [Serializable]
        private class Criteria : CriteriaBase<Criteria>
        {
            public int IDBranch { get; }
            public int IDItem { get; }
            public DateTime ValidDate { get; }
            public bool WithNew { get; }
            public decimal TaxRate { get; }

            public Criteria(int idBranch, int idItem, DateTime validDate, bool withNew, decimal taxRate)
            {
                IDBranch = idBranch;
                IDItem = idItem;
                ValidDate = validDate;
                WithNew = withNew;
                TaxRate = taxRate;
            }
        }

        private int _idItem = int.MinValue;

        /// <summary>The item of every price, set on each before an update.</summary>
        public int IDItem
        {
            get => _idItem;
            set { _idItem = value; foreach (var detail in this) detail.IDItem = value; }
        }

        /// <summary>
        /// The prices of the item; name and language are the item's, for display by the host; taxRate (a fraction)
        /// gives the prices with and without VAT, the item's own rate when not set.
        /// </summary>
        public static PriceListItemDetailCollection Get(int idBranch, int idItem, DateTime validDate, string name, bool withNew, decimal taxRate, int idLanguage)
        {
            var criteria = new Criteria(idBranch, idItem, validDate, withNew, taxRate);
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new PriceListItemDetailCollection();
                result.Fetch(criteria);
                return result;
            }
            return DataPortal.Fetch<PriceListItemDetailCollection>(criteria);
        }

        public static Task<PriceListItemDetailCollection> GetAsync(int idBranch, int idItem, DateTime validDate, string name, bool withNew, decimal taxRate, int idLanguage)
        {
            return DataPortal.FetchAsync<PriceListItemDetailCollection>(new Criteria(idBranch, idItem, validDate, withNew, taxRate));
        }

        private void Fetch(Criteria criteria)
        {
            _idItem = criteria.IDItem;
            var rows = ServiceProvider.GetService<IPersister>().Fetch(null, "pPriceListItemDetail_S", -1, new DataMap()
                .Add("IDBranch", criteria.IDBranch).Add("IDItem", criteria.IDItem).Add("ValidDate", criteria.ValidDate).Add("WithNew", criteria.WithNew));
            using (CollectionChangedBatch(false))
                foreach (var row in rows)
                    Add(PriceListItemDetail.Get(row, criteria.TaxRate));
            foreach (var detail in this)
                detail.IDItem = _idItem;
        }

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        /// <summary>
        /// Writes the changed prices.
        /// </summary>
        public void Update()
        {
            foreach (var detail in this)
                detail.Update();
        }

        private PriceListItemDetailCollection() { }
        private PriceListItemDetailCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
