/*
 * Runs a quick text search over documents as a command and returns the matches as a string.
 * Execute and ExecuteAsync check the text, pack all filters into a new command and send it through
 * DataPortal. DataPortalExecute then calls the private Execute, which passes the filters to a
 * stored procedure and reads its output parameter back into FoundResults. FoundResults is the only
 * value the static methods return to their callers.
 */
using System;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Business.FieldManager;
using AvalancheX.Transport.Client;
using AvalancheX.Services;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace VELVITO.Library.BELSADEX.Doc
{
    [Serializable]
    public sealed class DocQuickSearch : CommandBase<DocQuickSearch>
    {
        #region property declarations

        private static readonly IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner);

        public int IDOwner
        {
            get { return ReadProperty(IDOwnerProperty); }
            private set { LoadProperty(IDOwnerProperty, value); }
        }

        private static readonly IPropertyInfo<int> IDBranchProperty = RegisterProperty<int>(p => p.IDBranch);

        public int IDBranch
        {
            get { return ReadProperty(IDBranchProperty); }
            private set { LoadProperty(IDBranchProperty, value); }
        }

        private static readonly IPropertyInfo<int[]> IDStateListProperty = RegisterProperty<int[]>(p => p.IDStateList);

        public int[] IDStateList
        {
            get { return ReadProperty(IDStateListProperty); }
            private set { LoadProperty(IDStateListProperty, value); }
        }

        private static readonly IPropertyInfo<int[]> IDObjectTypeListProperty = RegisterProperty<int[]>(p => p.IDObjectTypeList);

        public int[] IDObjectTypeList
        {
            get { return ReadProperty(IDObjectTypeListProperty); }
            private set { LoadProperty(IDObjectTypeListProperty, value); }
        }

        private static readonly IPropertyInfo<bool> HasWorkPlanProperty = RegisterProperty<bool>(p => p.HasWorkPlan);

        public bool HasWorkPlan
        {
            get { return ReadProperty(HasWorkPlanProperty); }
            private set { LoadProperty(HasWorkPlanProperty, value); }
        }

        private static readonly IPropertyInfo<string> SearchedTextProperty = RegisterProperty<string>(p => p.SearchedText);

        public string SearchedText
        {
            get { return ReadProperty(SearchedTextProperty); }
            private set { LoadProperty(SearchedTextProperty, value); }
        }

        private static readonly IPropertyInfo<string> FoundResultsProperty = RegisterProperty<string>(p => p.FoundResults);

        public string FoundResults
        {
            get { return ReadProperty(FoundResultsProperty); }
            private set { LoadProperty(FoundResultsProperty, value); }
        }

        #endregion

        #region factory methods

        /// <summary>
        /// int.MinValue and null act as the unset values for the filters. A null or empty
        /// searchedText throws before anything is sent.
        /// </summary>
        public static string Execute(string searchedText, int idOwner = int.MinValue, int idBranch = int.MinValue, int[] idStateList = null, int[] idObjectTypeList = null, bool hasWorkPlan = false)
        {
            if (string.IsNullOrEmpty(searchedText))
                throw new ArgumentException("searchedText");

            return DataPortal.Execute<DocQuickSearch>(new DocQuickSearch(searchedText, idOwner, idBranch, idStateList, idObjectTypeList, hasWorkPlan)).FoundResults;
        }

        public static async System.Threading.Tasks.Task<string> ExecuteAsync(string searchedText, int idOwner = int.MinValue, int idBranch = int.MinValue, int[] idStateList = null, int[] idObjectTypeList = null, bool hasWorkPlan = false)
        {
            if (string.IsNullOrEmpty(searchedText))
                throw new ArgumentException("searchedText");

            return (await DataPortal.ExecuteAsync<DocQuickSearch>(new DocQuickSearch(searchedText, idOwner, idBranch, idStateList, idObjectTypeList, hasWorkPlan))).FoundResults;
        }

        #endregion

        #region constructor

        /// <summary>
        /// Every setter is private and uses LoadProperty, so the filters are fixed once the command
        /// is built and travel with it through DataPortal.
        /// </summary>
        private DocQuickSearch(string searchedText, int idOwner, int idBranch, int[] idStateList, int[] idObjectTypeList, bool hasWorkPlan)
        {
            this.SearchedText = searchedText;

            this.IDOwner = idOwner;
            this.IDBranch = idBranch;
            this.IDStateList = idStateList;
            this.IDObjectTypeList = idObjectTypeList;
            this.HasWorkPlan = hasWorkPlan;
        }

        #endregion

        #region serialization

        private DocQuickSearch(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        #endregion

        #region data access

        private void Execute()
        {
            // The persister is resolved from the service provider on each run.
            var persister = ServiceProvider.GetService<IPersister>();

            // Seven entries, matching the declared capacity. IDOwner is sent only when no branch
            // is given. Execute("abc") sends the user's IDOwner with IDBranch int.MinValue, and
            // Execute("abc", idOwner: 4) sends 4. Execute("abc", idOwner: 4, idBranch: 9) sends
            // int.MinValue as IDOwner and 9 as IDBranch, so a branch replaces the owner filter.
            // The text goes through SearchStringConverter first, and FoundResults is declared as
            // an XDocument output with null as its input.
            var map = new DataMap(7)
            {
                { "IDOwner", this.IDBranch == int.MinValue ? (this.IDOwner == int.MinValue ? ApplicationContext.User.Identity.IDOwner : this.IDOwner) : int.MinValue },
                { "IDBranch", this.IDBranch },
                { "IDStateTable", this.IDStateList },
                { "IDObjectTypeTable", this.IDObjectTypeList },
                { "HasWorkPlan", this.HasWorkPlan },
                { "SearchedText", DataConverterBase<SearchStringConverter, string, string>.Instance.ConvertTarget(this.SearchedText) },
                { (DataMapping)("FoundResults", (OutputMapping)(typeof(XDocument), 8000)), null }
            };

            // After this call the output value is read from the same map under the FoundResults
            // key.
            persister.Execute("pDoc_QuickSearch_BELSADEX_S", map, -1, false);

            // SearchedText is cleared once the search has run, so the command coming back to the
            // caller carries only the results. A null output becomes an empty string, never null.
            this.SearchedText = string.Empty;
            this.FoundResults = map["FoundResults"]?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Runs on the data portal side for both Execute and ExecuteAsync.
        /// </summary>
        protected override void DataPortalExecute()
        {
            this.Execute();
        }

        #endregion
    }
}
