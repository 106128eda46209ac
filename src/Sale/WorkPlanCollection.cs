/*
 * Keeps an editable list of work plans for one owner and branch, loaded by date range from a
 * stored procedure through the data portal. The static factories build a Criteria from the current
 * user's identity. On the server they run Create or Fetch directly; elsewhere they go through the
 * data portal. Either way the criteria end up in the collection's fields, which survive
 * serialization. FetchAsync extends an existing list: it skips a range that lies inside one
 * already recorded, fetches any other range as a separate collection and moves the new items in.
 * When one child's DocFlag changes, the same value is copied to every other item with the same
 * IDDoc.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using VELVITO.Library.Contact;
using VELVITO.Library.Core;
using VELVITO.Library.BELSADEX;

namespace VELVITO.Library.BELSADEX.Sale
{
	#region WorkPlanCollection

	/// <summary>
	/// WorkPlanCollection (editable list).<br/>
	/// A <see cref="WorkPlanCollectionBase{TList, TItem}"/> business object.
	/// </summary>
	[Serializable]
	[RunLocal(DataPortalOperation.Create)]
	public sealed class WorkPlanCollection : WorkPlanCollectionBase<WorkPlanCollection, WorkPlan>
	{
		#region Fields - Update

		/// <summary>
		/// Guards UpdateDocFlags against re-entry, because setting DocFlag on siblings can raise
		/// OnChildChanged for each of them while the loop is still running.
		/// </summary>
		[NonSerialized]
		private Boolean _updatingDocFlags;

		#endregion

		#region Collection Handling

		#region Добавить новую запись

		/// <summary>
		/// Добавляет новый объект WorkPlan в коллекцию.
		/// </summary>
		public new VELVITO.Library.Contact.WorkPlan Add(Int32 idWorkPlan)
		{
			// The item is added through the base list and returned so the caller can fill it in;
			// since this method hides the base Add with new, calls made through a base-typed
			// reference do not reach it.
			var item = WorkPlan.New(idWorkPlan);
			base.Add(item);
			return item;
		}

		/// <summary>
		/// Добавляет новый объект WorkPlan в коллекцию.
		/// </summary>
		public new VELVITO.Library.Contact.WorkPlan AddNew()
		{
			var item = WorkPlan.New();
			base.Add(item);
			return item;
		}

		#endregion

		#region OnChildChanged

		protected override void OnChildChanged(AvalancheX.Business.ChildChangedEventArgs e)
		{
			base.OnChildChanged(e);

			// Changes from children of other types fall through and do nothing, and so does a
			// change with no PropertyChangedArgs, because a null name reaches the default case.
			if (!(e.ChildObject is WorkPlan source))
			{
				return;
			}

			switch (e.PropertyChangedArgs?.PropertyName)
			{
				case nameof(WorkPlan.DocFlag):
					UpdateDocFlags(source);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Copies the source's DocFlag to every other item that has the same IDDoc. For example, if
		/// items A, B and C share IDDoc 7 and A's DocFlag becomes 3, B and C are set to 3, while
		/// items with other IDDoc values are left alone.
		/// </summary>
		private void UpdateDocFlags(WorkPlan source)
		{
			if (_updatingDocFlags)
			{
				return;
			}

			_updatingDocFlags = true;

			var idDoc = source.IDDoc;
			var docFlag = source.DocFlag;

			// ReferenceEquals skips only the source instance itself, so another item holding equal
			// values is still updated.
			foreach (var item in this.Cast<WorkPlan>().Where(i => i.IDDoc == idDoc && !ReferenceEquals(i, source)))
			{
				item.DocFlag = docFlag;
			}

			// The guard is cleared only after every sibling has been set, so nested change
			// notifications during the loop return early.
			_updatingDocFlags = false;
		}

		#endregion

		#endregion

		#region Factory Methods

		#region FetchAsync

		/// <summary>
		/// The criteria of the last Create or Fetch; MinValue marks a value that is not set, and
		/// OnGetState leaves such values out.
		/// </summary>
		private Int32 _idOwner = Int32.MinValue;

		private Int32 _idBranch = Int32.MinValue;

		private DateTime _dateFrom = DateTime.MinValue;

		private DateTime _dateTill = DateTime.MinValue;

		/// <summary>
		/// Same as the overload below, with no adjustment of the items to add.
		/// </summary>
		public Task FetchAsync(DateTime dateFrom, DateTime dateTill) => FetchAsync(dateFrom, dateTill, null);

		/// <summary>
		/// Fetches only when ShouldFetchAsync reports the range as new. The callback receives the
		/// fetched items that are not already in the list and may return a different array to add,
		/// or null to add them unchanged.
		/// </summary>
		public async Task FetchAsync(DateTime dateFrom, DateTime dateTill, Func<WorkPlan[], WorkPlan[]> adjustAddingItems)
		{
			if (ShouldFetchAsync(dateFrom, dateTill))
			{
				AddSourceWorkPlans(await FetchAsyncCore(dateFrom, dateTill), adjustAddingItems);
			}
		}

		/// <summary>
		/// Date ranges already requested or loaded. Ranges are added by ShouldFetchAsync and
		/// OnSetState and removed when a fetch fails; access is locked because FetchAsync calls may
		/// overlap.
		/// </summary>
		[NonSerialized]
		private List<(DateTime, DateTime)> _dateList = new List<(DateTime, DateTime)>();

		private Boolean ShouldFetchAsync(DateTime dateFrom, DateTime dateTill)
		{
			lock (_dateList)
			{
				// A range counts as covered only if it lies wholly inside one recorded range. With
				// (1 Mar, 31 Mar) recorded, (5 Mar, 10 Mar) is skipped, but (25 Mar, 5 Apr) is
				// fetched in full even though most of it overlaps.
				var covered = _dateList.Any(i => dateFrom >= i.Item1 && dateTill <= i.Item2);

				if (!covered)
				{
					// The range is recorded before the fetch starts, so an identical call made
					// while the first is still running returns without fetching.
					_dateList.Add((dateFrom, dateTill));
				}

				return !covered;
			}
		}

		private async Task<WorkPlanCollection> FetchAsyncCore(DateTime dateFrom, DateTime dateTill)
		{
			// Only the call that marked the list busy marks it idle again.
			bool markedBusy = !IsBusy;
			if (markedBusy)
			{
				MarkBusy();
			}

			try
			{
				// The result is a separate collection that AddSourceWorkPlans merges in. On the
				// server, Fetch passes the current identity's owner and branch to the procedure;
				// the criteria's owner and branch are only stored back by LoadCriteria.
				return await DataPortal.FetchAsync<WorkPlanCollection>(new Criteria(_idOwner, _idBranch, dateFrom, dateTill));
			}
			catch (Exception ex)
			{
				lock (_dateList)
				{
					// Removing the failed range lets a later call request it again before the
					// exception reaches the caller.
					_dateList.Remove((dateFrom, dateTill));
				}

				throw ex;
			}
			finally
			{
				if (markedBusy)
					MarkIdle();
			}
		}

		private void AddSourceWorkPlans(WorkPlanCollection source, Func<WorkPlan[], WorkPlan[]> adjustAddingItems)
		{
			lock (this)
			{
				var ids = this.Select(i => i.IDWorkPlan);

				// Items whose IDWorkPlan is already in this list are dropped, so repeated or
				// overlapping fetches add no duplicates.
				var items = source.Where(i => !ids.Contains(i.IDWorkPlan)).ToArray();

				var adjustItems = adjustAddingItems?.Invoke(items) ?? items;

				using (CollectionChangedBatch(true))
				{
					foreach (var item in adjustItems)
					{
						// The item's event hooks on the temporary source collection are removed
						// before it is added to this list.
						source.OnRemoveEventHooks(item);
						base.Add(item);
					}
				}
			}
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Private, so instances come only from the factories and the data portal.
		/// </summary>
		private WorkPlanCollection()
		{
		}

		#endregion

		#region Create

		/// <summary>
		/// Yields an empty list with no date range and an empty _dateList, so the first FetchAsync
		/// for any range will load it.
		/// </summary>
		public static WorkPlanCollection New()
		{
			return New(new Criteria(ApplicationContext.User.Identity.IDOwner, ApplicationContext.User.Identity.IDBranch, DateTime.MinValue, DateTime.MinValue));
		}

		private static WorkPlanCollection New(Criteria criteria)
		{
			// On the server the object is built in place; elsewhere the data portal calls
			// DataPortalCreate, which reaches the same Create.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				var obj = new WorkPlanCollection();
				obj.Create(criteria);
				return obj;
			}

			return DataPortal.Create<WorkPlanCollection>(criteria);
		}

		public static Task<WorkPlanCollection> NewAsync()
		{
			return DataPortal.CreateAsync<WorkPlanCollection>(new Criteria(ApplicationContext.User.Identity.IDOwner, ApplicationContext.User.Identity.IDBranch, DateTime.MinValue, DateTime.MinValue));
		}

		#endregion

		#region BeginFetch

		public static void Get(EventHandler<DataPortalResult<WorkPlanCollection>> callback)
		{
			Get(callback, DateTime.MinValue, DateTime.MinValue);
		}

		/// <summary>
		/// Asynchronous form that reports the result, or the error, through the callback.
		/// </summary>
		public static void Get(EventHandler<DataPortalResult<WorkPlanCollection>> callback, DateTime dateFrom, DateTime dateTill)
		{
			DataPortal.BeginFetch(new Criteria(ApplicationContext.User.Identity.IDOwner, ApplicationContext.User.Identity.IDBranch, dateFrom, dateTill), callback);
		}

		#endregion

		#region Fetch

		public static WorkPlanCollection Get()
		{
			return Get(DateTime.MinValue, DateTime.MinValue);
		}

		public static WorkPlanCollection Get(DateTime dateFrom, DateTime dateTill)
		{
			return Get(new Criteria(ApplicationContext.User.Identity.IDOwner, ApplicationContext.User.Identity.IDBranch, dateFrom, dateTill));
		}

		private static WorkPlanCollection Get(Criteria criteria)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				var obj = new WorkPlanCollection();
				obj.Fetch(criteria);
				return obj;
			}

			return DataPortal.Fetch<WorkPlanCollection>(criteria);
		}

		public static Task<WorkPlanCollection> GetAsync()
		{
			return GetAsync(DateTime.MinValue, DateTime.MinValue);
		}

		public static Task<WorkPlanCollection> GetAsync(DateTime dateFrom, DateTime dateTill)
		{
			return DataPortal.FetchAsync<WorkPlanCollection>(new Criteria(ApplicationContext.User.Identity.IDOwner, ApplicationContext.User.Identity.IDBranch, dateFrom, dateTill));
		}

		/// <summary>
		/// Carries owner, branch and date range to the data portal; its properties are set only
		/// through the constructor.
		/// </summary>
		[Serializable]
		private sealed class Criteria : AvalancheX.CriteriaBase<Criteria>
		{
			private static readonly IPropertyInfo<Int32> IDOwnerProperty = RegisterProperty<Int32>(p => p.IDOwner);
			private static readonly IPropertyInfo<Int32> IDBranchProperty = RegisterProperty<Int32>(p => p.IDBranch);
			private static readonly IPropertyInfo<DateTime> DateFromProperty = RegisterProperty<DateTime>(p => p.DateFrom);
			private static readonly IPropertyInfo<DateTime> DateTillProperty = RegisterProperty<DateTime>(p => p.DateTill);

			public Int32 IDOwner
			{
				get { return ReadProperty(IDOwnerProperty); }
				private set { LoadProperty(IDOwnerProperty, value); }
			}

			public Int32 IDBranch
			{
				get { return ReadProperty(IDBranchProperty); }
				private set { LoadProperty(IDBranchProperty, value); }
			}

			public DateTime DateFrom
			{
				get { return ReadProperty(DateFromProperty); }
				private set { LoadProperty(DateFromProperty, value); }
			}

			public DateTime DateTill
			{
				get { return ReadProperty(DateTillProperty); }
				private set { LoadProperty(DateTillProperty, value); }
			}

			public Criteria(Int32 idOwner, Int32 idBranch, DateTime dateFrom, DateTime dateTill)
			{
				IDOwner = idOwner;
				IDBranch = idBranch;
				DateFrom = dateFrom;
				DateTill = dateTill;
			}

			private Criteria(SerializationInfo info, StreamingContext context) : base(info, context)
			{
			}
		}

		private WorkPlanCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}

		protected override void OnGetState(SerializationInfo info)
		{
			base.OnGetState(info);

			// Only values that differ from MinValue are written, and OnSetState reads only the
			// names present, so unset fields keep their MinValue defaults on the copy.
			if (_idOwner != Int32.MinValue)
			{
				info.AddValue(nameof(_idOwner), _idOwner);
			}

			if (_idBranch != Int32.MinValue)
			{
				info.AddValue(nameof(_idBranch), _idBranch);
			}

			if (_dateFrom != DateTime.MinValue)
			{
				info.AddValue(nameof(_dateFrom), _dateFrom);
			}

			if (_dateTill != DateTime.MinValue)
			{
				info.AddValue(nameof(_dateTill), _dateTill);
			}
		}

		protected override void OnSetState(SerializationInfo info)
		{
			base.OnSetState(info);

			var names = info.GetNameSet();

			if (names.Contains(nameof(_idOwner)))
			{
				_idOwner = info.GetValue<Int32>(nameof(_idOwner));
			}

			if (names.Contains(nameof(_idBranch)))
			{
				_idBranch = info.GetValue<Int32>(nameof(_idBranch));
			}

			if (names.Contains(nameof(_dateFrom)))
			{
				_dateFrom = info.GetValue<DateTime>(nameof(_dateFrom));
			}

			if (names.Contains(nameof(_dateTill)))
			{
				_dateTill = info.GetValue<DateTime>(nameof(_dateTill));
			}

			// The loaded range is recorded on the copy returned by the data portal, so FetchAsync
			// will skip it and any range inside it. This happens only when both dates are set.
			if (_dateFrom != DateTime.MinValue && _dateTill != DateTime.MinValue)
			{
				_dateList.Add((_dateFrom, _dateTill));
			}
		}


		private void LoadCriteria(Criteria criteria)
		{
			_idOwner = criteria.IDOwner;
			_idBranch = criteria.IDBranch;
			_dateFrom = criteria.DateFrom;
			_dateTill = criteria.DateTill;
		}

		private void Create(Criteria criteria)
		{
			LoadCriteria(criteria);
		}

		private void Fetch(Criteria criteria)
		{
			// Owner and branch are taken from the current identity rather than from the criteria;
			// only the dates come from the criteria.
			var parameters = new DataMap(6)
			{
				{"IDOwner", ApplicationContext.User.Identity.IDOwner},
				{"IDBranch", ApplicationContext.User.Identity.IDBranch},
				{"IDWorkSourceType", 2000},
				{"DateFrom", criteria.DateFrom},
				{"DateTill", criteria.DateTill},
				{"LanguageCode", LanguageSupport.GetLanguageCode()},
			};

			// Fills the list from pWorkPlan_GPD_S and builds an item from each row with
			// WorkPlan.Get.
			base.Fetch("pWorkPlan_GPD_S", parameters, WorkPlan.Get, -1);

			// The criteria are stored only after the fetch returns, so a failed fetch leaves these
			// fields unchanged.
			LoadCriteria(criteria);
		}

		/// <summary>
		/// Data portal entry points cast the criteria back to Criteria; an object of any other type
		/// makes the cast throw InvalidCastException.
		/// </summary>
		protected override void DataPortalCreate(Object criteria)
		{
			Create((Criteria)criteria);
		}

		protected override void DataPortalFetch(Object criteria)
		{
			Fetch((Criteria)criteria);
		}

		#endregion

		#endregion
	}

	#endregion
}
