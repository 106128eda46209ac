/*
 * Loads read-only label rows for one document, limited to a set of store descriptor IDs. The
 * collection's Criteria carries the document ID and the ID array. Fetch puts them into a DataMap
 * and runs a stored procedure. Each result row is passed to OrderOutFlowStoreExternalLabel.Get,
 * which copies the row's values and then calls MarkOld. Callers reach the collection by a
 * synchronous Get, a callback Get or GetAsync. Only the synchronous Get fetches in place on the
 * server; the others always go through DataPortal.
 */
using System;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Transport.Client;
using AvalancheX.Data;

namespace VELVITO.Library.BELSADEX.Sale {
	[Serializable]
	public sealed class OrderOutFlowStoreExternalLabel : BusinessBase<OrderOutFlowStoreExternalLabel> {
		/// <summary>
		/// Every property of the label has only a getter; all of them are filled together by
		/// FetchValues from one result row.
		/// </summary>
		private static readonly IPropertyInfo<string> SPZProperty = RegisterProperty<string>(p => p.SPZ);
		public string SPZ { get { return ReadProperty(SPZProperty); } }

		private static readonly IPropertyInfo<DateTime> StoreDateProperty = RegisterProperty<DateTime>(p => p.StoreDate);
		public DateTime StoreDate { get { return ReadProperty(StoreDateProperty); } }

		private static readonly IPropertyInfo<string> DocNumberProperty = RegisterProperty<string>(p => p.DocNumber);
		public string DocNumber { get { return ReadProperty(DocNumberProperty); } }

		private static readonly IPropertyInfo<string> VehicleOwnerNameProperty = RegisterProperty<string>(p => p.VehicleOwnerName);
		public string VehicleOwnerName { get { return ReadProperty(VehicleOwnerNameProperty); } }

		private static readonly IPropertyInfo<string> PneuDimensionProperty = RegisterProperty<string>(p => p.PneuDimension);
		public string PneuDimension { get { return ReadProperty(PneuDimensionProperty); } }

		private static readonly IPropertyInfo<string> PneuBrandModelProperty = RegisterProperty<string>(p => p.PneuBrandModel);
		public string PneuBrandModel { get { return ReadProperty(PneuBrandModelProperty); } }

		private static readonly IPropertyInfo<string> DiscTypeNameProperty = RegisterProperty<string>(p => p.DiscTypeName);
		public string DiscTypeName { get { return ReadProperty(DiscTypeNameProperty); } }

		private static readonly IPropertyInfo<bool> HasWheelCoverProperty = RegisterProperty<bool>(p => p.HasWheelCover);
		public bool HasWheelCover { get { return ReadProperty(HasWheelCoverProperty); } }

		private static readonly IPropertyInfo<decimal> TreadDepthProperty = RegisterProperty<decimal>(p => p.TreadDepth);
		public decimal TreadDepth { get { return ReadProperty(TreadDepthProperty); } }

		private static readonly IPropertyInfo<string> ContactLocationCodeProperty = RegisterProperty<string>(p => p.ContactLocationCode);
		public string ContactLocationCode { get { return ReadProperty(ContactLocationCodeProperty); } }

		private static readonly IPropertyInfo<string> SeasonCodeProperty = RegisterProperty<string>(p => p.SeasonCode);
		public string SeasonCode { get { return ReadProperty(SeasonCodeProperty); } }

		/// <summary>
		/// This is a plain integer read from the row; nothing in this class counts or checks it.
		/// </summary>
		private static readonly IPropertyInfo<int> FlowStoreExternalCountProperty = RegisterProperty<int>(p => p.FlowStoreExternalCount);
		public int FlowStoreExternalCount { get { return ReadProperty(FlowStoreExternalCountProperty); } }

		/// <summary>
		/// Row factory handed to the collection's Fetch, called once per result row.
		/// </summary>
		internal static OrderOutFlowStoreExternalLabel Get(DataMap map) {
			return new OrderOutFlowStoreExternalLabel(map);
		}

		private OrderOutFlowStoreExternalLabel(DataMap map) {
			this.Fetch(map);
		}

		private OrderOutFlowStoreExternalLabel() {
		}

		private OrderOutFlowStoreExternalLabel(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context) {
		}

		/// <summary>
		/// MarkOld follows FetchValues, so it runs only after the whole row has been copied into
		/// the object.
		/// </summary>
		private void Fetch(DataMap map) {
			this.FetchValues(map);

			this.MarkOld();

		}
	}

	/// <summary>
	/// Unlike the web shop list, this list has no Empty factory, and its query map holds no branch
	/// ID taken from the user's identity.
	/// </summary>
	[Serializable]
	public sealed class OrderOutFlowStoreExternalLabelCollection : BusinessListBase<OrderOutFlowStoreExternalLabelCollection, OrderOutFlowStoreExternalLabel> {
		/// <summary>
		/// This overload starts the fetch through DataPortal and reports the result to the
		/// callback, instead of returning the list.
		/// </summary>
		public static void Get(EventHandler<DataPortalResult<OrderOutFlowStoreExternalLabelCollection>> callback, int idDoc, int[] idStoreDescriptorList) {
			DataPortal.BeginFetch<OrderOutFlowStoreExternalLabelCollection>(new Criteria(idDoc, idStoreDescriptorList), callback);
		}

		public static OrderOutFlowStoreExternalLabelCollection Get(int idDoc, int[] idStoreDescriptorList) {
			return Get(new Criteria(idDoc, idStoreDescriptorList));
		}

		private static OrderOutFlowStoreExternalLabelCollection Get(Criteria criteria) {
			// On the server the list fills itself directly. Elsewhere DataPortal carries the
			// Criteria across and ends in DataPortalFetch, so both paths reach the same Fetch.
			if(ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server) {
				OrderOutFlowStoreExternalLabelCollection c = new OrderOutFlowStoreExternalLabelCollection();
				c.Fetch(criteria);

				return c;
			} else
				return DataPortal.Fetch<OrderOutFlowStoreExternalLabelCollection>(criteria);
		}

		/// <summary>
		/// Always goes through DataPortal, whatever the execution location, and returns the list
		/// through the Task.
		/// </summary>
		public static Task<OrderOutFlowStoreExternalLabelCollection> GetAsync(int idDoc, int[] idStoreDescriptorList) {
			return DataPortal.FetchAsync<OrderOutFlowStoreExternalLabelCollection>(new Criteria(idDoc, idStoreDescriptorList));
		}

		private OrderOutFlowStoreExternalLabelCollection() { }

		private OrderOutFlowStoreExternalLabelCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context) {
		}

		private void Fetch(Criteria criteria) {
			// The document ID is sent as "IDDoc" and the whole descriptor ID array as
			// "IDStoreDescriptorTable". The array is passed on as given; this class does not check
			// it for null or empty.
			var map = new DataMap {
				{ "IDDoc", criteria.IDDoc },
				{ "IDStoreDescriptorTable", criteria.IDStoreDescriptorList }
			};

			// The procedure name and the row factory decide both which rows come back and how each
			// one is built.
			this.Fetch<OrderOutFlowStoreExternalLabel>("pOrderOutFlowStoreExternal_Label_S", map, OrderOutFlowStoreExternalLabel.Get);
		}

		/// <summary>
		/// Any object that is not this class's Criteria makes the cast throw InvalidCastException.
		/// </summary>
		protected override void DataPortalFetch(Object criteria) {
			this.Fetch((Criteria)criteria);
		}

		[Serializable]
		private sealed class Criteria : CriteriaBase<Criteria> {
			private static readonly IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);
			public int IDDoc {
				get { return ReadProperty(IDDocProperty); }
				private set { LoadProperty(IDDocProperty, value); }
			}

			private static readonly IPropertyInfo<int[]> IDStoreDescriptorListProperty = RegisterProperty<int[]>(p => p.IDStoreDescriptorList);
			public int[] IDStoreDescriptorList {
				get { return ReadProperty(IDStoreDescriptorListProperty); }
				private set { LoadProperty(IDStoreDescriptorListProperty, value); }
			}

			public Criteria(int idDoc, int[] idStoreDescriptorList) {
				this.IDDoc = idDoc;
				this.IDStoreDescriptorList = idStoreDescriptorList;
			}

			/// <summary>
			/// Used when the criteria is rebuilt from serialized data; it sets no values of its
			/// own.
			/// </summary>
			private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
				: base(info, context) {
			}
		}
	}
}
