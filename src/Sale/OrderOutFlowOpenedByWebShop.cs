/*
 * Loads a read-only list of order rows, filtered by the current user's branch and a set of web
 * shop IDs, and shows each row with display values computed from its raw fields. A caller asks
 * OrderOutFlowOpenedByWebShopCollection for the rows, either directly or through DataPortal. Its
 * Fetch runs the stored procedure and hands each result row to OrderOutFlowOpenedByWebShop.Get,
 * which loads the values and then calls MarkOld. The web shop properties look up a shop entry in
 * the container dial on every read.
 */
using System.Linq;
using System;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Transport.Client;
using AvalancheX.Data;

using VELVITO.Library.Contact;
using BRATEREX.Library.Properties;
using BRATEREX.Library.BELSADEX;

namespace VELVITO.Library.BELSADEX.Sale {
	[Serializable]
	public sealed class OrderOutFlowOpenedByWebShop : BusinessBase<OrderOutFlowOpenedByWebShop> {
		/// <summary>
		/// Every property in this class has only a getter, so values reach the object only through
		/// FetchValues in Fetch.
		/// </summary>
		private static readonly IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);
		public int IDDoc { get { return ReadProperty(IDDocProperty); } }

		private static readonly IPropertyInfo<string> DocNumberProperty = RegisterProperty<string>(p => p.DocNumber, Resources.DocInfo_Number);
		public string DocNumber { get { return ReadProperty(DocNumberProperty); } }

		private static readonly IPropertyInfo<int> DocFlagProperty = RegisterProperty<int>(p => p.DocFlag, BRATEREX.Library.BELSADEX.Properties.Resources.OrderOutFlowOpenedByWebShop_DocFlag);
		public int DocFlag { get { return ReadProperty(DocFlagProperty); } }

		private static readonly IPropertyInfo<string> ItemNameProperty = RegisterProperty<string>(p => p.ItemName, Resources.FlowItem_ItemName);
		public string ItemName { get { return ReadProperty(ItemNameProperty); } }

		private static readonly IPropertyInfo<decimal> AmountProperty = RegisterProperty<decimal>(p => p.Amount, Resources.FlowItem_Amount);
		public decimal Amount { get { return ReadProperty(AmountProperty); } }

		private static readonly IPropertyInfo<DateTime> DeliveryDateProperty = RegisterProperty<DateTime>(p => p.DeliveryDate, Resources.OrderOut_DeliveryDate);
		public DateTime DeliveryDate { get { return ReadProperty(DeliveryDateProperty); } }

		private static readonly IPropertyInfo<DateTime> WorkPlanDateFromProperty = RegisterProperty<DateTime>(p => p.WorkPlanDateFrom, Resources.WorkPlan_DateTimeFrom);
		public DateTime WorkPlanDateFrom { get { return ReadProperty(WorkPlanDateFromProperty); } }

		private static readonly IPropertyInfo<string> B2CFlowStateCodeProperty = RegisterProperty<string>(p => p.B2CFlowStateCode, Resources.Flow_IDState);
		public string B2CFlowStateCode { get { return ReadProperty(B2CFlowStateCodeProperty); } }

		private static readonly IPropertyInfo<bool> IsPickupProperty = RegisterProperty<bool>(p => p.IsPickup, BRATEREX.Library.BELSADEX.Properties.Resources.OrderOutFlowOpenedByWebShop_IsPickup);
		public bool IsPickup { get { return ReadProperty(IsPickupProperty); } }

		/// <summary>
		/// int.MinValue is the value that the logo and name properties below treat as "no web shop"
		/// for this row.
		/// </summary>
		private static readonly IPropertyInfo<int> IDWebShopProperty = RegisterProperty<int>(p => p.IDWebShop);
		public int IDWebShop { get { return ReadProperty(IDWebShopProperty); } }

		private static readonly IPropertyInfo<int> IDCustomerProperty = RegisterProperty<int>(p => p.IDCustomer);
		public int IDCustomer { get { return ReadProperty(IDCustomerProperty); } }

		private static readonly IPropertyInfo<string> CustomerNameProperty = RegisterProperty<string>(p => p.CustomerName);
		public string CustomerName { get { return ReadProperty(CustomerNameProperty); } }

		private static readonly IPropertyInfo<string> VehicleSPZProperty = RegisterProperty<string>(p => p.VehicleSPZ);
		public string VehicleSPZ { get { return ReadProperty(VehicleSPZProperty); } }

		private static readonly IPropertyInfo<decimal> RewardProperty = RegisterProperty<decimal>(p => p.Reward, Resources.FlowBiz_Reward);
		public decimal Reward { get { return ReadProperty(RewardProperty); } }

		/// <summary>
		/// The property is registered with a resource text, but the Date getter below does not read
		/// this field; it computes the value from two other dates.
		/// </summary>
		private static readonly IPropertyInfo<DateTime> DateProperty = RegisterProperty<DateTime>(p => p.Date, BRATEREX.Library.BELSADEX.Properties.Resources.OrderOutFlowOpenedByWebShop_Date);

		/// <summary>
		/// WorkPlanDateFrom wins unless it is DateTime.MinValue; for example, a row with no work
		/// plan date and a delivery date returns the delivery date.
		/// </summary>
		public DateTime Date { get { return this.WorkPlanDateFrom == DateTime.MinValue ? this.DeliveryDate : this.WorkPlanDateFrom; } }

		/// <summary>
		/// Like DateProperty, this registration is not read by the getter below, which builds the
		/// text from other fields.
		/// </summary>
		private static readonly IPropertyInfo<string> DescriptionProperty = RegisterProperty<string>(p => p.Description, BRATEREX.Library.BELSADEX.Properties.Resources.OrderOutFlowOpenedByWebShop_Description);

		public string Description {
			get {
				// ItemName wins when it is non-empty. Otherwise VehicleSPZ and CustomerName are
				// joined, skipping null or empty parts: "AB1, Smith" when both are present,
				// "Smith" when only the name is present, and an empty string when neither is.
				if(!string.IsNullOrEmpty(this.ItemName))
					return this.ItemName;

				return string.Join(", ", new[] { this.VehicleSPZ, this.CustomerName }.Where(i => !string.IsNullOrEmpty(i)));
			}
		}

		public bool HasWebShopLogo {
			get {
				// The result is true only when the row has a shop, the dial has an entry with that
				// ID, and the entry's Logo is non-empty. A missing entry makes the ?. yield null,
				// which counts as empty.
				if(this.IDWebShop != int.MinValue)
					return !string.IsNullOrEmpty(((ContactWebShopSettingDial)base.GetContainerDial("ContactWebShopSettingDialX")).GetEntry("ID", this.IDWebShop)?.Logo);

				return false;
			}
		}

		public string WebShopLogo {
			get {
				if(this.IDWebShop == int.MinValue) {
					return string.Empty;
				}

				// Both a missing shop and a missing entry or logo end as string.Empty, so callers
				// never get null here.
				return ((ContactWebShopSettingDial)base.GetContainerDial("ContactWebShopSettingDialX")).GetEntry("ID", this.IDWebShop)?.Logo ?? string.Empty;
			}
		}

		public byte[] WebShopLogoBin {
			get {
				if(this.IDWebShop == int.MinValue)
					return null;

				// Unlike WebShopLogo, this returns null both for a row without a shop and for a
				// missing entry or logo.
				return ((ContactWebShopSettingDial)base.GetContainerDial("ContactWebShopSettingDialX")).GetEntry("ID", this.IDWebShop)?.LogoBin;
			}
		}

		public string WebShopName {
			get {
				if(this.IDWebShop == int.MinValue) {
					// A row with no web shop still gets a fixed shop name for this one customer
					// ID, but only when BELSADEX mode is on.
					if(VELVITO.Library.Common.Settings.BELSADEXMode && this.IDCustomer == 180427)
						return "Example Shop";

					return string.Empty;
				}

				// A shop ID with no matching dial entry yields an empty name rather than null.
				return ((ContactWebShopSettingDial)base.GetContainerDial("ContactWebShopSettingDialX")).GetEntry("ID", this.IDWebShop)?.Name ?? string.Empty;
			}
		}

		/// <summary>
		/// Row factory passed to the collection's Fetch; it builds one object per result row.
		/// </summary>
		internal static OrderOutFlowOpenedByWebShop Get(DataMap map) {
			return new OrderOutFlowOpenedByWebShop(map);
		}

		private OrderOutFlowOpenedByWebShop(DataMap map) {
			this.Fetch(map);
		}

		private OrderOutFlowOpenedByWebShop() {
		}

		private OrderOutFlowOpenedByWebShop(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context) {
		}

		/// <summary>
		/// MarkOld comes after FetchValues, so it runs only once every value from the row is
		/// loaded.
		/// </summary>
		private void Fetch(DataMap map) {
			this.FetchValues(map);

			this.MarkOld();

		}
	}

	[Serializable]
	public sealed class OrderOutFlowOpenedByWebShopCollection : BusinessListBase<OrderOutFlowOpenedByWebShopCollection, OrderOutFlowOpenedByWebShop> {
		/// <summary>
		/// Returns a list with no rows and does no fetch.
		/// </summary>
		public static OrderOutFlowOpenedByWebShopCollection Empty() {
			return new OrderOutFlowOpenedByWebShopCollection();
		}

		/// <summary>
		/// The callback and Task variants always go through DataPortal, even on the server; only
		/// the synchronous Get checks where it is running.
		/// </summary>
		public static void Get(EventHandler<DataPortalResult<OrderOutFlowOpenedByWebShopCollection>> callback, int[] idWebShopList) {
			DataPortal.BeginFetch<OrderOutFlowOpenedByWebShopCollection>(new Criteria(idWebShopList), callback);
		}

		public static OrderOutFlowOpenedByWebShopCollection Get(int[] idWebShopList) {
			return Get(new Criteria(idWebShopList));
		}

		private static OrderOutFlowOpenedByWebShopCollection Get(Criteria criteria) {
			// On the server the list fetches itself in place. Elsewhere the same Criteria is sent
			// through DataPortal, which ends in DataPortalFetch.
			if(ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server) {
				OrderOutFlowOpenedByWebShopCollection c = new OrderOutFlowOpenedByWebShopCollection();
				c.Fetch(criteria);

				return c;
			} else
				return DataPortal.Fetch<OrderOutFlowOpenedByWebShopCollection>(criteria);
		}

		public static Task<OrderOutFlowOpenedByWebShopCollection> GetAsync(int[] idWebShopList) {
			return DataPortal.FetchAsync<OrderOutFlowOpenedByWebShopCollection>(new Criteria(idWebShopList));
		}

		private OrderOutFlowOpenedByWebShopCollection() { }

		private OrderOutFlowOpenedByWebShopCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context) {
		}

		private void Fetch(Criteria criteria) {
			// The branch comes from the current user's identity and not from the caller, so the
			// same shop IDs can return different rows for users in different branches.
			var map = new DataMap {
				{ "IDBranch", ApplicationContext.User.Identity.IDBranch },
				{ "IDWebShopTable", criteria.IDWebShopList }
			};

			// Each result row becomes an item through OrderOutFlowOpenedByWebShop.Get.
			this.Fetch<OrderOutFlowOpenedByWebShop>("pOrderOutFlow_OpenedByWebShop_S", map, OrderOutFlowOpenedByWebShop.Get);
		}

		/// <summary>
		/// The cast throws InvalidCastException if any object other than this class's Criteria
		/// arrives.
		/// </summary>
		protected override void DataPortalFetch(Object criteria) {
			this.Fetch((Criteria)criteria);
		}

		/// <summary>
		/// Carries the shop ID array from the public Get methods to Fetch; the setter is private,
		/// so the array is set only in the constructor.
		/// </summary>
		[Serializable]
		private sealed class Criteria : CriteriaBase<Criteria> {
			private static readonly IPropertyInfo<int[]> IDWebShopListProperty = RegisterProperty<int[]>(p => p.IDWebShopList);
			public int[] IDWebShopList {
				get { return ReadProperty(IDWebShopListProperty); }
				private set { LoadProperty(IDWebShopListProperty, value); }
			}

			public Criteria(int[] idWebShopList) {
				this.IDWebShopList = idWebShopList;
			}

			private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
				: base(info, context) {
			}
		}
	}
}
