/*
 * Loads a list of OrderOutServiceInfo rows for a planned-date range, a vehicle flag and a set of
 * work flags, or makes an empty list. The synchronous New and Get run the work in place when
 * ApplicationContext reports the server location. Otherwise they go through DataPortal, which
 * calls back DataPortalCreate or DataPortalFetch; the async versions always use the data portal.
 * Fetch packs the private Criteria plus the current user's branch into a DataMap, calls a stored
 * procedure and builds each row through OrderOutServiceInfo.Get.
 */
using System;
using System.Threading.Tasks;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.BELSADEX.Sale
{
	[Serializable]
	[RunLocal]
	public sealed class OrderOutServiceInfoCollection : BusinessListBase<
		OrderOutServiceInfoCollection, OrderOutServiceInfo>
	{
		#region Factory Methods

		/// <summary>
		/// Builds the list directly, without Create or the data portal, so it never reaches the
		/// database.
		/// </summary>
		public static OrderOutServiceInfoCollection Empty()
		{ return new OrderOutServiceInfoCollection(); }

		/// <summary>
		/// On the server the empty list is made in place; elsewhere the data portal does the
		/// create.
		/// </summary>
		public static OrderOutServiceInfoCollection New()
		{
			if (ApplicationContext.ExecutionLocation
				== ApplicationContext.ExecutionLocations.Server)
			{
				OrderOutServiceInfoCollection instance =
					new OrderOutServiceInfoCollection();
				instance.Create();
				return instance;
			}
			return DataPortal.Create<OrderOutServiceInfoCollection>();
		}

		/// <summary>
		/// Unlike New, there is no server check here; the create always goes through the data
		/// portal.
		/// </summary>
		public static Task<OrderOutServiceInfoCollection> NewAsync()
		{
			return DataPortal.CreateAsync<OrderOutServiceInfoCollection>();
		}

		/// <summary>
		/// On the server the fetch runs in process. Elsewhere the same criteria go through the
		/// data portal.
		/// </summary>
		public static OrderOutServiceInfoCollection Get(
			DateTime workPlanDateFrom, DateTime workPlanDateTo,
			bool hasVehicle, int[] workFlagList)
		{
			if (ApplicationContext.ExecutionLocation
				== ApplicationContext.ExecutionLocations.Server)
			{
				OrderOutServiceInfoCollection instance =
					new OrderOutServiceInfoCollection();
				instance.Fetch(new Criteria(workPlanDateFrom, workPlanDateTo,
					hasVehicle, workFlagList));
				return instance;
			}
			return DataPortal.Fetch<OrderOutServiceInfoCollection>(
					new Criteria(workPlanDateFrom, workPlanDateTo,
					hasVehicle, workFlagList));
		}

		/// <summary>
		/// Always goes through the data portal, even on the server, unlike the synchronous Get.
		/// </summary>
		public static Task<OrderOutServiceInfoCollection> GetAsync(
			DateTime workPlanDateFrom, DateTime workPlanDateTo,
			bool hasVehicle, int[] workFlagList)
		{
			return DataPortal.FetchAsync<OrderOutServiceInfoCollection>(
					new Criteria(workPlanDateFrom, workPlanDateTo,
					hasVehicle, workFlagList));
		}

		private OrderOutServiceInfoCollection()
		{ }

		private OrderOutServiceInfoCollection(
			System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context)
			: base(info, context) { }

		#endregion Factory Methods

		#region Model

		/// <summary>
		/// Does nothing, so a created list starts empty; both the in-place path and the data-portal
		/// path of New end here.
		/// </summary>
		private void Create()
		{ }

		#endregion Model
		#region Data Access

		/// <summary>
		/// Carries the four filter values across the data portal. The setters are private and only
		/// the constructor assigns them, so a Criteria does not change once built.
		/// </summary>
		[Serializable]
		private sealed class Criteria : CriteriaBase<Criteria>
		{
			private static readonly IPropertyInfo<DateTime> WorkPlanDateFromProperty =
				RegisterProperty<DateTime>(p => p.WorkPlanDateFrom);

			private static readonly IPropertyInfo<DateTime> WorkPlanDateToProperty =
				RegisterProperty<DateTime>(p => p.WorkPlanDateTo);

			private static readonly IPropertyInfo<bool> HasVehicleProperty =
				RegisterProperty<bool>(p => p.HasVehicle);

			private static readonly IPropertyInfo<int[]> WorkFlagListProperty =
				RegisterProperty<int[]>(p => p.WorkFlagList);

			public DateTime WorkPlanDateFrom
			{
				get { return ReadProperty(WorkPlanDateFromProperty); }
				private set { LoadProperty(WorkPlanDateFromProperty, value); }
			}

			public DateTime WorkPlanDateTo
			{
				get { return ReadProperty(WorkPlanDateToProperty); }
				private set { LoadProperty(WorkPlanDateToProperty, value); }
			}

			public bool HasVehicle
			{
				get { return ReadProperty(HasVehicleProperty); }
				private set { LoadProperty(HasVehicleProperty, value); }
			}

			public int[] WorkFlagList
			{
				get { return ReadProperty(WorkFlagListProperty); }
				private set { LoadProperty(WorkFlagListProperty, value); }
			}

			public Criteria(DateTime workPlanDateFrom, DateTime workPlanDateTo,
				bool hasVehicle, int[] workFlagList)
			{ WorkPlanDateFrom = workPlanDateFrom;
				WorkPlanDateTo = workPlanDateTo;
				HasVehicle = hasVehicle;
				WorkFlagList = workFlagList;
			}

			private Criteria(System.Runtime.Serialization.SerializationInfo info,
				System.Runtime.Serialization.StreamingContext context)
				: base(info, context) { }
		}

		protected override void DataPortalCreate(object criteria)
		{
			Create();
		}

		private void Fetch(Criteria criteria)
		{
			// IDBranch comes from the current user's identity rather than from the criteria, so
			// callers cannot choose the branch. The work flag array goes in under the key
			// WorkFlagTable.
			DataMap parameter = new DataMap(5)
			{ 
			  { "IDBranch", ApplicationContext.User.Identity.IDBranch },
			  { "WorkPlanDateFrom", criteria.WorkPlanDateFrom },
			  { "WorkPlanDateTo", criteria.WorkPlanDateTo },
			  { "HasVehicle", criteria.HasVehicle },
			  { "WorkFlagTable", criteria.WorkFlagList }
			};
			// Runs the named procedure with these parameters and passes each row's map to
			// OrderOutServiceInfo.Get.
			this.Fetch("pOrderOutServiceInfo_S", parameter,
				OrderOutServiceInfo.Get);
		}

		protected override void DataPortalFetch(object criteria)
		{
			// The cast expects the private Criteria type; any other object throws
			// InvalidCastException before any data is read.
			this.Fetch((Criteria)criteria);
		}

		#endregion Data Access
	}
}
