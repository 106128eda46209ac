/*
 * Runs the stored procedure pPartnerVehicleOwner_B2BQueue_I for one partner ID, packaged as a
 * command object. The static Execute(int) builds the command. It then either runs the private
 * Execute directly when already at the server execution location, or passes the command to
 * DataPortal.Execute, whose server side reaches the same private Execute through
 * DataPortalExecute. The partner ID is the command's only state and travels as a registered
 * property.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport.Client;
using AvalancheX.Services;
using System;
using System.Runtime.Serialization;

namespace VELVITO.Library.BELSADEX.Contact
{
    /// <summary>
    /// PartnerVehicleOwner_B2BQueue Business Object
    /// </summary>
    [Serializable]
    public sealed class PartnerVehicleOwnerB2BQueue : CommandBase<PartnerVehicleOwnerB2BQueue>
    {
        #region Properties

        private static IPropertyInfo<int> IDPartnerProperty = RegisterProperty<int>(p => p.IDPartner);
        public int IDPartner
        {
            get => ReadProperty(IDPartnerProperty);
            private set => LoadProperty(IDPartnerProperty, value);
        }

        #endregion

        #region Methods

        public static void Execute(int idPartner)
        {
            var cmd = new PartnerVehicleOwnerB2BQueue(idPartner);
            // Checking the location avoids a second data portal trip when the call already runs on
            // the server; both branches end in the private Execute.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
                cmd.Execute();
            else
                DataPortal.Execute(cmd);
        }

        #endregion

        #region Factory Methods

        private PartnerVehicleOwnerB2BQueue(int idPartner)
        {
            this.IDPartner = idPartner;
        }
        #endregion

        #region Data Access

        private void Execute()
        {
            // The persister is resolved on whichever side actually runs the command, so it must be
            // registered there.
            var persister = ServiceProvider.GetService<IPersister>();
            var procParams = new DataMap
            {
                { "IDPartner", this.IDPartner }
            };

            persister.Execute("pPartnerVehicleOwner_B2BQueue_I", procParams);
        }

        #endregion

        #region Serialization

        private PartnerVehicleOwnerB2BQueue(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }

        #endregion

        #region DataPortal

#pragma warning disable RS0016 // Add public types and members to the declared API
        protected override void DataPortalExecute()
#pragma warning restore RS0016 // Add public types and members to the declared API
        {
            this.Execute();
        }

        #endregion
    }
}
