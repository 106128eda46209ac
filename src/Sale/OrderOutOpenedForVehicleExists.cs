/*
 * Checks whether an opened order-out document already exists for a given contact vehicle within a
 * branch. ExecuteAsync builds the command with both ids, sends it through DataPortal.ExecuteAsync,
 * and turns the returned instance into a tuple. On the executing side, DataPortalExecute calls
 * Execute. Execute runs pOrderOutOpened_ForVehicle_Exists with two inputs and two outputs, then
 * copies the outputs into IDDoc and DocData. Those two properties are set only by Execute, so they
 * must be read from the instance the portal returns, not from the one sent.
 */
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using VELVITO.Library;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;



namespace VELVITO.Library.BELSADEX.Sale
{ 
    #region OrderOutOpenedForVehicleExists


    [Serializable]
    public sealed partial class OrderOutOpenedForVehicleExists : AvalancheX.CommandBase<OrderOutOpenedForVehicleExists>
    {
        private static IPropertyInfo<Int32> IDContactVehicleProperty = RegisterProperty<Int32>(p => p.IDContactVehicle);
        public Int32 IDContactVehicle
        {
            get { return ReadProperty<Int32>(IDContactVehicleProperty); }
            private set { LoadProperty<Int32>(IDContactVehicleProperty, value); }
        }

        private static IPropertyInfo<Int32> IDBranchProperty = RegisterProperty<Int32>(p => p.IDBranch);
        public Int32 IDBranch
        {
            get { return ReadProperty<Int32>(IDBranchProperty); }
            private set { LoadProperty<Int32>(IDBranchProperty, value); }
        }

        private static IPropertyInfo<Int32> IDDocProperty = RegisterProperty<Int32>(p => p.IDDoc);
        public Int32 IDDoc
        {
            get { return ReadProperty<Int32>(IDDocProperty); }
            private set { LoadProperty<Int32>(IDDocProperty, value); }
        }

        private static IPropertyInfo<String> DocDataProperty = RegisterProperty<String>(p => p.DocData);
        public String DocData
        {
            get { return ReadProperty<String>(DocDataProperty); }
            private set { LoadProperty<String>(DocDataProperty, value); }
        }
    }
    #endregion


    #region OrderOutOpenedForVehicleExists_PartialViewModel


    public sealed partial class OrderOutOpenedForVehicleExists
    {
        /// <summary>
        /// The flag is true whenever IDDoc differs from Int32.MinValue, which this method treats as
        /// "no document". The id and DocData are returned exactly as they came back in either case.
        /// </summary>
        public static async Task<(bool result, Int32 idDoc, String docData)> ExecuteAsync(Int32 idContactVehicle, Int32 idBranch)
        {
            var item = new OrderOutOpenedForVehicleExists(idContactVehicle, idBranch);
            item = await AvalancheX.Transport.Client.DataPortal.ExecuteAsync(item);

            return (item.IDDoc != Int32.MinValue, item.IDDoc, item.DocData);
        }



        private OrderOutOpenedForVehicleExists(Int32 idContactVehicle, Int32 idBranch)
        {
            IDContactVehicle = idContactVehicle;
            IDBranch = idBranch;
        }

        private OrderOutOpenedForVehicleExists(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        private void Execute()
        {
            var persister = ServiceProvider.GetService<IPersister>();

            // The last two entries use typed keys with null values: IDDoc as an Int32 and DocData
            // as a String mapped with size 255. Their values are read back from this same map
            // after the call.
            var parameters = new DataMap(4)
            {
                { "IDContactVehicle", IDContactVehicle },
                { "IDBranch", IDBranch },
                { ("IDDoc", typeof(Int32)), null },
                { ("DocData", (OutputMapping)(typeof(String), 255)), null },
            };

            persister.Execute("pOrderOutOpened_ForVehicle_Exists", parameters);

            // These reads must follow persister.Execute. A null in IDDoc would make the Int32
            // unboxing throw NullReferenceException.
            IDDoc = (Int32)parameters["IDDoc"];
            DocData = (String)parameters["DocData"];
        }

        #region DataPortal

        protected override void DataPortalExecute()
        {
            Execute();
        }

        #endregion
    }
    #endregion
}
