/*
 * Looks up brand and model strings by passing a search text and a count to GetItemBrandModelList
 * on the dial registered as "ItemProducerDialX". ExecuteAsync builds the command with the two
 * inputs, sends it through the data portal and hands back only its Result. DataPortalExecute calls
 * Execute, which fills Result on the executing side.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Transport.Client;
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;


namespace VELVITO.Library.BELSADEX.Item
{
    [Serializable]
    public sealed class ItemBrandModelListCommand : CommandBase<ItemBrandModelListCommand>
    {
        #region Properties

        private static readonly IPropertyInfo<string> SearchTextProperty = RegisterProperty<string>(p => p.SearchText);

        public string SearchText
        {
            get { return ReadProperty(SearchTextProperty); }
            // Private setters: the inputs are set only by the constructor, before the command is
            // sent.
            private set { LoadProperty(SearchTextProperty, value); }
        }


        private static readonly IPropertyInfo<int> CountProperty = RegisterProperty<int>(p => p.Count);

        public int Count
        {
            get { return ReadProperty(CountProperty); }
            private set { LoadProperty(CountProperty, value); }
        }


        /// <summary>
        /// Filled by Execute; it is the only value ExecuteAsync returns to the caller.
        /// </summary>
        private static readonly IPropertyInfo<string[]> ResultProperty = RegisterProperty<string[]>(p => p.Result);

        public string[] Result
        {
            get { return ReadProperty(ResultProperty); }
            private set { LoadProperty(ResultProperty, value); }
        }

        #endregion

        #region Factory Methods

        public static async Task<string[]> ExecuteAsync(string searchText, int count)
        {
            ItemBrandModelListCommand command = await DataPortal.ExecuteAsync<ItemBrandModelListCommand>(new ItemBrandModelListCommand(searchText, count));
            return command.Result;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Both inputs are set through the private setters, so they travel with the command through
        /// the data portal.
        /// </summary>
        private ItemBrandModelListCommand(string searchText, int count)
        {
            SearchText = searchText;
            Count = count;
        }


        private ItemBrandModelListCommand(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region Command methods
        private void Execute()
        {
            // The cast expects the dial under that name to be an ItemProducerDial and throws
            // InvalidCastException if it is not; the returned array is stored unchanged.
            Result = ((ItemProducerDial)ToolSupport.GetDial("ItemProducerDialX")).GetItemBrandModelList(SearchText, Count);                 
        }

        #endregion

        protected override void DataPortalExecute()
        {
            Execute();
        }
    }
}
