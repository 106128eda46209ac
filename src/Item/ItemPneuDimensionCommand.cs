/*
 * Sends a property string to the stored procedure "pItemPneuDimension_S" and returns the PropText
 * column of each row as a string array. ExecuteAsync creates the command with PropString set, runs
 * it through the data portal and returns Result. Execute does the query on the executing side and
 * then clears PropString.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;


namespace VELVITO.Library.BELSADEX.Item
{
    [Serializable]
    public sealed class ItemPneuDimensionCommand : CommandBase<ItemPneuDimensionCommand>
    {
        #region Properties

        private static readonly IPropertyInfo<string> PropStringProperty = RegisterProperty<string>(p => p.PropString);
        public string PropString
        {
            get { return ReadProperty(PropStringProperty); }
            private set { LoadProperty(PropStringProperty, value); }
        }

        /// <summary>
        /// Registered with an empty string array as its default value, so Result has a value even
        /// before any query fills it.
        /// </summary>
        private static readonly IPropertyInfo<string[]> ResultProperty = RegisterProperty<string[]>(p => p.Result, string.Empty, new string[0] { });
        public string[] Result
        {
            get { return ReadProperty(ResultProperty); }
            private set { LoadProperty(ResultProperty, value); }
        }

        #endregion

        #region Factory Methods

        public static async Task<string[]> ExecuteAsync(string propString)
        {
            // PropString is set through an object initializer, which works because the private
            // setter is visible inside the class.
            ItemPneuDimensionCommand command = await DataPortal.ExecuteAsync<ItemPneuDimensionCommand>(new ItemPneuDimensionCommand() { PropString = propString });
            return command.Result;
        }

        #endregion

        #region Constructors

        private ItemPneuDimensionCommand() { }

        private ItemPneuDimensionCommand(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region Command methods

        private void Execute()
        {
            IPersister persister = ServiceProvider.GetService<IPersister>();
            // Holds the single stored procedure parameter, PropString.
            var map = new DataMap(1) { { "PropString", PropString } };

            // Asks only for the PropText column; each row is read by that same key below.
            var data = persister.Fetch("pItemPneuDimension_S", new DataMapping[] { "PropText" }, map);
            // PropString is cleared after the query, so the command sent back holds only Result.
            PropString = string.Empty;
            // Each PropText value is cast to string; a query with no rows gives an empty array.
            Result = data.Select(i => (string)i["PropText"]).ToArray();
        }

        #endregion

        protected override void DataPortalExecute()
        {
            Execute();
        }
    }
}
