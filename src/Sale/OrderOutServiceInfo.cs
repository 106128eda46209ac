/*
 * Holds one read-only record loaded from a data map, with document, payment, planned date and
 * time, customer, driver, owner, vehicle and work-flow fields. Each field is registered once as a
 * static property descriptor, and each public property only reads its backing value, so nothing
 * here changes after load. Instances come only from the internal Get factory, which hands the map
 * to Fetch; there FetchValues fills the registered fields and MarkOld runs afterwards. The
 * computed properties FullModelName, HasBankPayType and IsProcessing derive their values from the
 * loaded fields on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;

namespace VELVITO.Library.BELSADEX.Sale
{
	[Serializable]
	public sealed class OrderOutServiceInfo : BusinessBase<OrderOutServiceInfo>
	{
		#region Business Properties

		/// <summary>
		/// The property descriptors are static and shared by all instances. The lambda names the
		/// public property each one backs, and the optional second argument passes a resource
		/// string to the registration.
		/// </summary>
		private static readonly IPropertyInfo<int> IDDocProperty =
            RegisterProperty<int>(p => p.IDDoc);

        private static readonly IPropertyInfo<string> DocNumProperty =
            RegisterProperty<string>(
                p => p.DocNum,
                BRATEREX.Library.GPD.Properties.Resources.OrderOutServiceInfo_DocNum);

        private static readonly IPropertyInfo<int> IDPayTypeProperty =
            RegisterProperty<int>(p => p.IDPayType);

        private static readonly IPropertyInfo<string> PayTypeNameProperty =
            RegisterProperty<string>(p => p.PayTypeName);

        private static readonly IPropertyInfo<string> SPZProperty =
            RegisterProperty<string>(
                p => p.SPZ,
                BRATEREX.Library.GPD.Properties.Resources.OrderOutServiceInfo_SPZ);

        private static readonly IPropertyInfo<DateTime> WorkPlanDateProperty =
            RegisterProperty<DateTime>(
                p => p.WorkPlanDate,
                BRATEREX.Library.GPD.Properties.Resources.OrderOutServiceInfo_WorkPlanDate);

        private static readonly IPropertyInfo<TimeSpan> WorkPlanTimeProperty =
            RegisterProperty<TimeSpan>(p => p.WorkPlanTime);

        private static readonly IPropertyInfo<string> CustomerNameProperty =
            RegisterProperty<string>(p => p.CustomerName);

        private static readonly IPropertyInfo<string> VehicleDriverNameProperty =
            RegisterProperty<string>(
                p => p.VehicleDriverName,
                BRATEREX.Library.GPD.Properties.Resources.OrderOutServiceInfo_VehicleDriverName);

        private static readonly IPropertyInfo<string> VehicleDriverPhoneProperty =
            RegisterProperty<string>(p => p.VehicleDriverPhone);

        private static readonly IPropertyInfo<string> VehicleOwnerNameProperty =
            RegisterProperty<string>(
                p => p.VehicleOwnerName,
                BRATEREX.Library.GPD.Properties.Resources.OrderOutServiceInfo_VehicleOwnerName);
            
        private static readonly IPropertyInfo<string> BrandNameProperty =
            RegisterProperty<string>(p => p.BrandName);

        private static readonly IPropertyInfo<string> ModelSerieNameProperty =
            RegisterProperty<string>(p => p.ModelSerieName);

        private static readonly IPropertyInfo<string> StoreOutDescriptionProperty =
            RegisterProperty<string>(p => p.StoreOutDescription);

        /// <summary>
        /// The fetch metadata names a converter whose type arguments go from string to int[], so
        /// this field's source value is turned into an integer array while the map is loaded.
        /// </summary>
        private static readonly IPropertyInfo<int[]> IDFlowWorkSourceListProperty =
            RegisterProperty<int[]>(
                p => p.IDFlowWorkSourceList,
                BRATEREX.Library.GPD.Properties.Resources.OrderOutServiceInfo_IDFlowWorkSourceList,
                new PropertyMetadata.Fetch
                {
                    Converter = DataConverterBase<ListConverter<int>, string, int[]>.Instance
                });

        private static readonly IPropertyInfo<string> CatalogCodesProperty =
            RegisterProperty<string>(p => p.CatalogCodes);

        private static readonly IPropertyInfo<string> DocNoteProperty =
            RegisterProperty<string>(p => p.DocNote);

        private static readonly IPropertyInfo<decimal> AmountBackorderProperty =
            RegisterProperty<decimal>(p => p.AmountBackorder);

        /// <summary>
        /// The getters use ReadProperty and no property has a setter, so values are set only by
        /// FetchValues during load.
        /// </summary>
        public int IDDoc { get { return this.ReadProperty(IDDocProperty); } }

        public string DocNum { get { return this.ReadProperty(DocNumProperty); } }

        public int IDPayType { get { return this.ReadProperty(IDPayTypeProperty); } }

        public string PayTypeName
        { get { return this.ReadProperty(PayTypeNameProperty); } }

        public string SPZ { get { return this.ReadProperty(SPZProperty); } }

        public DateTime WorkPlanDate
        { get { return this.ReadProperty(WorkPlanDateProperty); } }

        public TimeSpan WorkPlanTime
        { get { return this.ReadProperty(WorkPlanTimeProperty); } }

        public string CustomerName
        { get { return this.ReadProperty(CustomerNameProperty); } }

        public string VehicleDriverName
        { get { return this.ReadProperty(VehicleDriverNameProperty); } }

        public string VehicleDriverPhone
        { get { return this.ReadProperty(VehicleDriverPhoneProperty); } }

        public string VehicleOwnerName
        { get { return this.ReadProperty(VehicleOwnerNameProperty); } }

        public string BrandName { get { return this.ReadProperty(BrandNameProperty); } }

        public string ModelSerieName
        { get { return this.ReadProperty(ModelSerieNameProperty); } }

        public string FullModelName
        {
            get
            {
                // Joins brand and model series with a comma, after trimming each and dropping
                // blank ones. For example, brand " A " and series "B" give "A, B"; brand "A" with
                // a whitespace series gives "A"; two blanks give an empty string.
                var source = new List<string> { BrandName, ModelSerieName };
                var destination = source.Select(i => i.Trim())
                    .Where(i => !string.IsNullOrWhiteSpace(i));

                return string.Join(", ", destination);
            }
        }

        public string StoreOutDescription
        { get { return this.ReadProperty(StoreOutDescriptionProperty); } }

        public int[] IDFlowWorkSourceList
        { get { return this.ReadProperty(IDFlowWorkSourceListProperty); } }

        public string CatalogCodes
        { get { return this.ReadProperty(CatalogCodesProperty); } }

        public string DocNote { get { return this.ReadProperty(DocNoteProperty); } }

        public decimal AmountBackorder
        { get { return this.ReadProperty(AmountBackorderProperty); } }

		/// <summary>
		/// True only when IDPayType equals 1; any other ID, including the default 0 of an unloaded
		/// row, gives false.
		/// </summary>
		public bool HasBankPayType
		{ get { return this.IDPayType == 1; } }

		/// <summary>
		/// A null list and an empty list both give false; one or more IDs give true.
		/// </summary>
		public bool IsProcessing
		{ get { return this.IDFlowWorkSourceList?.Any() ?? false; } }

        #endregion Business Properties

        /// <summary>
        /// The collection's Fetch passes this as its row callback, so it is called once per data
        /// row.
        /// </summary>
        internal static OrderOutServiceInfo Get(DataMap map)
        { return new OrderOutServiceInfo(map); }
        
        private OrderOutServiceInfo(DataMap map)
        { this.Fetch(map); }

        /// <summary>
        /// The parameterless constructor is private, so outside code cannot build an instance
        /// directly.
        /// </summary>
        private OrderOutServiceInfo()
        { }

        /// <summary>
        /// This deserialization constructor hands the serialized state to the base class when the
        /// object is rebuilt from a stream.
        /// </summary>
        private OrderOutServiceInfo(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        private void Fetch(DataMap map)
        {
            // Values are loaded before MarkOld, so the marking applies to the finished, fetched
            // state.
            this.FetchValues(map);
            this.MarkOld();
        }
	}
}
