/*
 * Runs the pStoreIn_SupplierExternal_I stored procedure for one flow id and returns the
 * B2CFlowStateCode it hands back. ExecuteAsync builds the command, runs it either in process on
 * the server or through the data portal, and reads the code from whichever instance ran. Both
 * routes end in the private Execute, which passes the flow and current user ids and collects the
 * output value.
 */
namespace VELVITO.Library.BELSADEX.Store
{
    using System;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;

    using AvalancheX;
    using AvalancheX.Business;
    using AvalancheX.Business.FieldManager;
    using AvalancheX.Data;
    using AvalancheX.Services;
    using AvalancheX.Transport.Client;

    [Serializable]
    public sealed class StoreInSupplierExternalCommand : CommandBase<StoreInSupplierExternalCommand>
    {
        private static IPropertyInfo<int> IDFlowProperty = RegisterProperty<int>(p => p.IDFlow);
        public int IDFlow
        {
            get { return ReadProperty(IDFlowProperty); }
            private set { LoadProperty(IDFlowProperty, value); }
        }

        /// <summary>
        /// Unset until Execute runs; only the procedure's output assigns it.
        /// </summary>
        private static IPropertyInfo<string> B2CFlowStateCodeProperty = RegisterProperty<string>(p => p.B2CFlowStateCode);
        public string B2CFlowStateCode
        {
            get { return ReadProperty(B2CFlowStateCodeProperty); }
            private set { LoadProperty(B2CFlowStateCodeProperty, value); }
        }

        public static async Task<string> ExecuteAsync(int idFlow)
        {
            var cmd = new StoreInSupplierExternalCommand(idFlow);

            // On the server the command runs on a pool thread so the caller is not blocked;
            // elsewhere the data portal returns a new instance, which is why cmd is reassigned
            // before reading the result.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                await Task.Run(() => cmd.Execute());
            }
            else
            {
                cmd = await DataPortal.ExecuteAsync(cmd);
            }

            return cmd.B2CFlowStateCode;
        }

        /// <summary>
        /// Private, so ExecuteAsync is the only way to create and run the command.
        /// </summary>
        private StoreInSupplierExternalCommand(int idFlow)
        {
            this.IDFlow = idFlow;
        }

        private StoreInSupplierExternalCommand(SerializationInfo info, StreamingContext context) : base(info, context)
        { }

        private void Execute()
        {
            var persister = ServiceProvider.GetService<IPersister>();

            // The tuple key marks the third entry as a string output mapping, and the null is only
            // its starting value. The procedure's result replaces it in this same map.
            var map = new DataMap(3) {
                { "IDFlow", this.IDFlow },
                { "IDUser", ApplicationContext.User.Identity.IDUser },
                { ("B2CFlowStateCode", (OutputMapping)(typeof(string), 50)), null }
            };

            persister.Execute("pStoreIn_SupplierExternal_I", map);
            // Read back from the same map after the call; if the procedure returns nothing there,
            // B2CFlowStateCode stays null.
            this.B2CFlowStateCode = (string)map["B2CFlowStateCode"];
        }

        protected override void DataPortalExecute()
        {
            Execute();
        }
    }
}
