/*
 * Loads the FlowItemFreeInfo items for a store role, an item type list, a tax rule and a VAT date.
 * The load goes through the data portal with a callback, a blocking call or a Task, or runs
 * directly in process when already on the server. The private Criteria object carries these four
 * values. Fetch combines them with the current user's owner, branch and language ids and runs
 * pFlowItemFreeInfo_S, creating children with FlowItemFreeInfo.Get. In GPD mode no query runs and
 * the collection stays empty.
 */
using System;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;
using VELVITO.Library.Common;
using VELVITO.Library.Core;

namespace VELVITO.Library.BELSADEX.Sale
{
	/// <summary>
	/// Items on the selling flow (collection).
	/// </summary>
	[Serializable]
	public sealed class FlowItemFreeInfoCollection : TreeCollectionBase<FlowItemFreeInfoCollection, FlowItemFreeInfo>
	{
		#region Members Methods

		/// <summary>
		/// The data portal calls this entry point; the cast succeeds only for the private Criteria
		/// type that this class's factories create.
		/// </summary>
		protected override void DataPortalFetch(object criteria)
		{
			this.Fetch((Criteria)criteria);
		}
		protected override Func<DataMap, FlowItemFreeInfo> GetGetChildMethod()
		{
			return FlowItemFreeInfo.Get;
		}
		#endregion Members Methods

		#region Factory Methods

		/// <summary>
		/// Creates a collection without running any fetch.
		/// </summary>
		public static FlowItemFreeInfoCollection Empty()
		{
			return new FlowItemFreeInfoCollection();
		}
		public static void Get(EventHandler<DataPortalResult<FlowItemFreeInfoCollection>> callback, int idStoreRole, int[] idItemTypeTable, int idTaxRule, DateTime vatDate)
		{
			DataPortal.BeginFetch<FlowItemFreeInfoCollection>(new Criteria(idStoreRole, idItemTypeTable, idTaxRule, vatDate), callback);
		}
		/// <summary>
		/// On the server the collection is filled directly by Fetch without the data portal;
		/// elsewhere the same criteria go through DataPortal.Fetch, which returns only once the
		/// result is available.
		/// </summary>
		public static FlowItemFreeInfoCollection Get(int idStoreRole, int[] idItemTypeTable, int idTaxRule, DateTime vatDate)
		{
			Criteria criteria = new Criteria(idStoreRole, idItemTypeTable, idTaxRule, vatDate);
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				FlowItemFreeInfoCollection col = new FlowItemFreeInfoCollection();
				col.Fetch(criteria);
				return col;
			}
			else
			{
				return DataPortal.Fetch<FlowItemFreeInfoCollection>(criteria);
			}
		}
		public static Task<FlowItemFreeInfoCollection> GetAsync(int idStoreRole, int[] idItemTypeTable, int idTaxRule, DateTime vatDate)
		{
			return DataPortal.FetchAsync<FlowItemFreeInfoCollection>(new Criteria(idStoreRole, idItemTypeTable, idTaxRule, vatDate));
		}
		private FlowItemFreeInfoCollection()
		{
		}
		private FlowItemFreeInfoCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
		}
		#endregion Factory Methods

		#region Transport Methods Overrides
		/// <summary>
		/// The owner, branch and language ids go into a DataMap sized for three entries, and
		/// criteria.GetParameters builds the final parameter map from it. When Settings.GPDMode is
		/// set, the query is skipped entirely and the collection is left empty.
		/// </summary>
		private void Fetch(FlowItemFreeInfoCollection.Criteria criteria)
		{
			DataMap map = criteria.GetParameters(new DataMap(3)
				{{ "IDOwner", ApplicationContext.User.Identity.IDOwner }, { "IDBranch", ApplicationContext.User.Identity.IDBranch }, { "IDLanguage", LanguageSupport.GetIDLanguage() }});
			if (!Settings.GPDMode)
			{
				Fetch("pFlowItemFreeInfo_S", map, FlowItemFreeInfo.Get, -1);
			}
		}
		#endregion Transport Methods Overrides

		#region Criteria

		/// <summary>
		/// Holds the four query parameters; each is assigned once in the public constructor through
		/// a private setter that calls LoadProperty. The serialization constructor lets the
		/// framework rebuild the object after transport.
		/// </summary>
		[Serializable]
		private class Criteria : CriteriaBase<Criteria>
		{
			#region Static Members

			private static IPropertyInfo<int>			IDStoreRoleProperty	= RegisterProperty<int>(p => p.IDStoreRole);
			private static IPropertyInfo<int[]>		IDItemTypeTableProperty	= RegisterProperty<int[]>(p => p.IDItemTypeTable);
			private static IPropertyInfo<int>			IDTaxRuleProperty	= RegisterProperty<int>(p => p.IDTaxRule);
			private static IPropertyInfo<DateTime>		VATDateProperty		= RegisterProperty<DateTime>(p => p.VATDate);
			#endregion Static Members

			#region Properties

			public int IDStoreRole
			{
				get { return this.ReadProperty(IDStoreRoleProperty); }
				private set	{ this.LoadProperty(IDStoreRoleProperty, value); }
			}
			public int[] IDItemTypeTable
			{
				get { return this.ReadProperty(IDItemTypeTableProperty); }
				private set	{ this.LoadProperty(IDItemTypeTableProperty, value); }
			}
			public int IDTaxRule
			{
				get { return this.ReadProperty(IDTaxRuleProperty); }
				private set	{ this.LoadProperty(IDTaxRuleProperty, value); }
			}
			public DateTime VATDate
			{
				get { return this.ReadProperty(VATDateProperty); }
				private set	{ this.LoadProperty(VATDateProperty, value); }
			}
			#endregion Properties

			#region Constructors

			public Criteria(int idStoreRole, int[] idItemTypeTable, int idTaxRule, DateTime vatDate)
			{
				this.IDStoreRole		= idStoreRole;
				IDItemTypeTable			= idItemTypeTable;
				this.IDTaxRule			= idTaxRule;
				this.VATDate			= vatDate;
			}
			private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
			{
			}
			#endregion Constructors
		}
		#endregion Criteria
	}
}
