using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.BELSADEX.Doc
{
    /// <summary>
    /// Collection of DocInfo objects.
    /// </summary>
    [Serializable]
    public sealed class DocInfoCollection : BusinessListBase<DocInfoCollection, DocInfo>
    {

        #region Factory methods

        /// <summary>
        /// Gets empty collection.
        /// </summary>
        public static DocInfoCollection Empty()
        {
            return new DocInfoCollection();
        }

        /// <summary>
        /// Gets collection.
        /// </summary>
        /// <param name="docIDs"></param>
        public static DocInfoCollection Get(string docIDs)
        {
            // docIDs is passed through unchanged to the stored procedure, which alone decides its
            // format.
            return Get(new Criteria(docIDs));
        }

        /// <summary>
        /// Gets collection.
        /// </summary>
        /// <param name="criteria"></param>
        private static DocInfoCollection Get(Criteria criteria)
        {
            // The server fetches in-process; other locations go through the data portal, which
            // reaches DataPortalFetch.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                DocInfoCollection result = new DocInfoCollection();
                result.Fetch(criteria);
                return result;
            }
            else
                return DataPortal.Fetch<DocInfoCollection>(criteria);
        }

        /// <summary>
        /// Gets collection via asynchronous data portal call.
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="docIDs"></param>
        public static void Get(EventHandler<DataPortalResult<DocInfoCollection>> callback, string docIDs)
        {
            // Completion and errors are reported through callback, not as exceptions from this
            // call.
            DataPortal.BeginFetch(new Criteria(docIDs), callback);
        }

        /// <summary>
        /// Gets collection via asynchronous data portal call.
        /// </summary>
        /// <param name="docIDs"></param>
        public static Task<DocInfoCollection> GetAsync(string docIDs)
        {
            return GetAsync(new Criteria(docIDs));
        }

        private static Task<DocInfoCollection> GetAsync(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                // On the server the fetch runs on a thread-pool thread so the caller is not
                // blocked.
                return Task.Run(() =>
                {
                    DocInfoCollection result = new DocInfoCollection();
                    result.Fetch(criteria);
                    return result;
                });
            }
            else
                return DataPortal.FetchAsync<DocInfoCollection>(criteria);
        }
        #endregion

        #region Constructors

        private DocInfoCollection() { }

        /// <summary>
        /// Serialization extended constructor
        /// </summary>
        /// <param name="info">SerializationInfo</param>
        /// <param name="context">StreamingContext</param>
        private DocInfoCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

        #region Data Access

        private void Fetch(Criteria criteria)
        {
            base.Fetch("pDocInfo_BELSADEX_S", criteria, map => DocInfo.Get(map));
        }

        protected override void DataPortalFetch(object criteria)
        {
            // The data portal only ever receives a Criteria object from the factory methods here,
            // so the cast holds.
            Fetch((Criteria)criteria);
        }
        #endregion

        #region Nested classes

        /// <summary>
        /// Serializable so the document ids can travel through the data portal.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            #region Properties

            private static readonly IPropertyInfo<string> DocIDsProperty =
                RegisterProperty<string>(p => p.DocIDs);
            public string DocIDs
            {
                get { return ReadProperty(DocIDsProperty); }
                private set { LoadProperty(DocIDsProperty, value); }
            }
            #endregion

            #region Constructors

            public Criteria(string docIDs)
            {
                this.DocIDs = docIDs;
            }

            /// <summary> 
            /// Serialization extended constructor
            /// </summary>
            /// <param name="info">SerializationInfo</param>
            /// <param name="context">StreamingContext</param>
            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }

            #endregion
        }

        #endregion
    }
}
