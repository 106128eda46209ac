/*
 * Runs a command that returns the item ids the stored procedure pVehicleService_ID_S yields for
 * one catalog id. The static Execute sets IDCatalog, then either runs the private Execute
 * in-process on the server or sends the command through the data portal elsewhere. It returns the
 * Result list of whichever instance ends up holding the data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.BELSADEX.Item
{
	[Serializable]
    public sealed class VehicleServiceIDSelect : CommandBase<VehicleServiceIDSelect>
	{

		#region Properties

		private static readonly IPropertyInfo<Int32> IDCatalogProperty =
            RegisterProperty<Int32>(p => p.IDCatalog);
        public int IDCatalog
		{
			get { return this.ReadProperty(IDCatalogProperty); }
			private set { this.LoadProperty(IDCatalogProperty, value); }
		}

        /// <summary>
        /// Result is set only by the private Execute, after the query finishes.
        /// </summary>
        private static readonly IPropertyInfo<List<Int32>> ResultProperty =
            RegisterProperty<List<Int32>>(p => p.Result);
        public List<Int32> Result
        {
            get { return this.ReadProperty(ResultProperty); }
            private set { this.LoadProperty(ResultProperty, value); }
        }
		#endregion

		#region Factory methods

		/// <summary>
		/// Executes the command via synchronous data portal call.
		/// </summary>
        public static List<Int32> Execute(Int32 idCatalog)
        {
            var result = new VehicleServiceIDSelect { IDCatalog = idCatalog };

            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                result.Execute();
            }
            else
            {
                // The portal returns a separate instance, so result must be reassigned. The
                // original instance's Result is never set on this path.
                result = DataPortal.Execute(result);
            }

            return result.Result;
        }

		#endregion

		#region Constructors

        private VehicleServiceIDSelect() { }

		/// <summary> 
		/// Serialization extended constructor
		/// </summary>
		/// <param name="info">SerializationInfo</param>
		/// <param name="context">StreamingContext</param>
        private VehicleServiceIDSelect(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

		#region Methods

        private void Execute()
        {
            var persister = ServiceProvider.GetService<IPersister>();
            DataMap map = new DataMap()
                    {
                         { "IDCatalog", this.IDCatalog },
                    };
            // Only the IDItem column is mapped from each returned row.
            var dresult = persister.Fetch("pVehicleService_ID_S", new DataMapping[] { "IDItem" }, map);
            // Each value is cast to Int32. The list keeps the rows' order and any duplicates
            // exactly as the procedure returns them.
            this.Result = dresult.Select(i => (Int32)i["IDItem"]).ToList();
        }

		#endregion

		#region Server side code

		/// <summary>
		/// Server end of the portal call, which runs the same private Execute used in-process on
		/// the server.
		/// </summary>
		protected override void DataPortalExecute()
		{
			this.Execute();
		}

		#endregion

	}
}
