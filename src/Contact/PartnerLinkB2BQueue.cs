using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using VELVITO.Library.Contact;
using System;
using System.Runtime.Serialization;
using AvalancheX.Business;
using AvalancheX.Transport.Client;


namespace VELVITO.Library.BELSADEX.Contact
{
    /// <summary>
    /// Zařadí existující spojení partnerů do fronty B2B.
    /// </summary>
    [Serializable]
    public sealed class PartnerLinkB2BQueue : CommandBase<PartnerLinkB2BQueue>
    {
        #region Vlastnosti

        /// <summary>
        /// Přenášené typy spojení partnerů
        /// </summary>
        public int[] IDPartnerLinkTypeTable
        {
            // The whole array is passed to the procedure as one table parameter; an empty array is
            // passed as it is.
            get { return ReadProperty<int[]>(IDPartnerLinkTypeTableProperty); }
            private set { LoadProperty<int[]>(IDPartnerLinkTypeTableProperty, value); }
        }

        /// <summary>
        /// ID partnera, jehož spojení se přenášejí.
        /// </summary>
        public int IDPartnerFrom
        {
            // Only links of this partner whose type is in the table are queued.
            get { return ReadProperty<int>(IDPartnerFromProperty); }
            private set { LoadProperty<int>(IDPartnerFromProperty, value); }
        }

        #endregion

        #region Property metadata

        private static IPropertyInfo<int[]> IDPartnerLinkTypeTableProperty =
             RegisterProperty<int[]>(p => p.IDPartnerLinkTypeTable);

        private static IPropertyInfo<int> IDPartnerFromProperty =
             RegisterProperty<int>(p => p.IDPartnerFrom);

        #endregion

        #region Factory methods
        /// <summary>
        /// Statická metoda na spuštění příkazu.
        /// </summary>
        public static void Execute(int[] idPartnerLinkTypeTable, int idPartnerFrom)
        {
            // Static entry point: on the server the command runs directly, elsewhere it is sent
            // through the data portal and DataPortalExecute runs it there.
            var cmd = new PartnerLinkB2BQueue(idPartnerLinkTypeTable, idPartnerFrom);

            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
                cmd.Execute();
            else
                AvalancheX.Transport.Client.DataPortal.Execute(cmd);
        }

        #endregion

        #region Business methods

        private PartnerLinkB2BQueue(Int32[] idPartnerLinkTypeTable, Int32 idPartnerFrom)
        {
            IDPartnerLinkTypeTable = idPartnerLinkTypeTable;
            IDPartnerFrom = idPartnerFrom;
        }
        #endregion

        #region Csp časti

        #region Konstruktory

        /// <summary>Tvorba nové instance se<see cref="SerializationInfo" /> a <see cref="StreamingContext" /></summary>
        /// <param name="info">Informace o serializaci</param>
        /// <param name="context">Kontext streamingu</param>
        private PartnerLinkB2BQueue(SerializationInfo info, StreamingContext context) : base(info, context)
        { /* Explicitní definice pro zvýšení výkonu - nepoužívá se reflexe */ }
        #endregion

        #region Data Access

        /// <summary>Metoda pro samotné spuštění byznys logiky v databázi</summary>
        private void Execute()
        {
            // Runs only where the persister service is registered, which is the server side.
            IPersister p = ServiceProvider.GetService<IPersister>();

            // The command returns nothing; it only inserts queue rows for the chosen links.
            p.Execute("pPartnerLink_B2BQueue_I",
                new DataMap { 
                { "IDPartnerLinkTypeTable", IDPartnerLinkTypeTable }, 
                { "IDPartnerFrom", IDPartnerFrom} },                
                -1, true);
        }
        #endregion

        #region DataPortal server side

        /// <summary>Spuštění příkazu pro uložení z DataPortal</summary>
        protected override void DataPortalExecute()
        {
            // Called on the server when the command arrives through the data portal.
            Execute();
        }
        #endregion                

        #endregion
    }
}
