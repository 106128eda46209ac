using System;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using Resources = BRATEREX.Library.Properties.Resources;
using VELVITO.Library.Core;
using VELVITO.Library.Common;

namespace VELVITO.Library.BELSADEX.Contact
{
    /// <summary>
    /// List of vehicle document items, filled from the main database and, in GPD mode, also from
    /// the VOIS source by licence plate.
    /// </summary>
    [Serializable]
    [RunLocal] // Important! To prevent reflection problem in WASM
    public sealed class PartnerVehicleFlowItemInfoCollection : BusinessListBase<PartnerVehicleFlowItemInfoCollection, PartnerVehicleFlowItemInfo>
    {
        #region Factory methods

        /// <summary>
        /// Factory method. Appends the data from db.
        /// </summary>
        public static PartnerVehicleFlowItemInfoCollection New(int idContactVehicle)
        {
            // Create builds an empty list; the empty plate, int.MinValue owner and false skip flag
            // only satisfy the criteria constructor.
            return New(new Criteria(idContactVehicle,string.Empty,int.MinValue,false));
        }

        /// <summary>
        /// Factory method. Appends the data from db.
        /// </summary>
        private static PartnerVehicleFlowItemInfoCollection New(Criteria criteria)
        {
            // On the server the list is built in process, avoiding a second round trip through the
            // data portal.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                PartnerVehicleFlowItemInfoCollection collection = new PartnerVehicleFlowItemInfoCollection();
                collection.Create(criteria);
                return collection;
            }
            else
            {
                return DataPortal.Create<PartnerVehicleFlowItemInfoCollection>(criteria);
            }
        }
        #endregion

        #region Factory methods - Asynchronous for SL

        /// <summary>
        /// Factory method. Replaces all data.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<PartnerVehicleFlowItemInfoCollection>> callback, int idContactVehicle, string spz)
        {
            // Callback variant always goes through the data portal and always filters by the
            // current user's owner.
            DataPortal.BeginFetch<PartnerVehicleFlowItemInfoCollection>(new Criteria(idContactVehicle,spz,int.MinValue,false), callback);
        }
        #endregion

        #region Synchronous factory methods

        /// <summary>
        /// Synchronous factory method. Replaces all data.
        /// </summary>
        /// <remarks>
        /// Sychrnonous factory method is good for standard use:
        /// 1. On client, when not registered with SL,
        /// 2. On server,
        /// 3. On client, when registered with SL, if needed (after 1. and 2. items are in TypeCache).
        /// </remarks>
        public static PartnerVehicleFlowItemInfoCollection Get(int idContactVehicle, string spz,int idOwner= int.MinValue,bool skipOwner=false)
        {
            // idOwner int.MinValue means the current user's owner; skipOwner true drops the owner
            // filter entirely and overrides idOwner.
            return Get(new Criteria(idContactVehicle,spz,idOwner,skipOwner));
        }

        private static PartnerVehicleFlowItemInfoCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                PartnerVehicleFlowItemInfoCollection collection = new PartnerVehicleFlowItemInfoCollection();
                collection.Fetch(criteria);
                return collection;
            }
            else
            {
                return DataPortal.Fetch<PartnerVehicleFlowItemInfoCollection>(criteria);
            }
        }
        #endregion

        #region Asynchronous factory methods

        /// <summary>
        /// Asynchronous factory method. Replaces all data.
        /// </summary>
        /// <remarks>
        /// This overload is best when inevitably registered with SL.
        /// </remarks>
        public static Task<PartnerVehicleFlowItemInfoCollection> GetAsync(int idContactVehicle, string spz, int idOwner = int.MinValue, bool skipOwner = false)
        {
            return GetAsync(new Criteria(idContactVehicle,spz,idOwner,skipOwner));
        }

        private static Task<PartnerVehicleFlowItemInfoCollection> GetAsync(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                // Runs the blocking fetch on the thread pool so callers get a task on both the
                // server and the client path.
                return Task.Run(() => {
                    PartnerVehicleFlowItemInfoCollection collection = new PartnerVehicleFlowItemInfoCollection();
                    collection.Fetch(criteria);
                    return collection;
                 });
            }
            else
            {
                return DataPortal.FetchAsync<PartnerVehicleFlowItemInfoCollection>(criteria);
            }
        }
        #endregion

        #region Constructors
        private PartnerVehicleFlowItemInfoCollection()
        {
            // Prevent direct creation
        }

        /// <summary>
        /// Constructor for de/serialization.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        /// <remarks></remarks>
        private PartnerVehicleFlowItemInfoCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion

        #region Data Access - Create

        /// <summary>
        /// Intentionally empty: a created list holds no items until it is fetched.
        /// </summary>
        private void Create(Criteria criteria)
        {

        }
        #endregion

        #region Data Access - Fetch

        private void Fetch(Criteria criteria)
        {
            DataMap map = new DataMap
            {
                {"IDContactVehicle", criteria.IDContactVehicle},
                {"IDOwner", criteria.SkipOwner?null:(object)(criteria.IDOwner==int.MinValue?ApplicationContext.User.Identity.IDOwner:criteria.IDOwner)},
                {"IDLanguage",LanguageSupport.GetIDLanguage()}
            };
            
            // The main query runs first and appends its rows; the VOIS rows are then appended
            // after them, not merged or deduplicated.
            Fetch("pPartnerVehicleFlowItemInfo_S", map, PartnerVehicleFlowItemInfo.Get);
            
            // fetch from VOIS if possible
            if (Settings.GPDMode) 
            {
                // The VOIS query is keyed only by licence plate; vehicle, owner and language are
                // not passed, so its rows are not owner filtered.
                DataMap voisMap = new DataMap
                {
                    { "SPZ", criteria.SPZ },
                };

                // Uses the named VOIS connection; a null or empty SPZ is passed as given.
                Fetch("VOIS", "pVECTVehicleFlowItemInfo_S", -1, voisMap, PartnerVehicleFlowItemInfo.Get);
             }
        }
        #endregion

        #region Data Access - Helpers
        /// <summary>
        /// This method is called on a newly created object 
        /// by the server, when data needs to be loaded.
        /// </summary>
        /// <param name="criteria"></param>
        protected override void DataPortalCreate(object criteria)
        {
            Create((Criteria)criteria);
        }

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }
        #endregion

        #region Nested classes
        /// <summary>
        /// The criteria used to fetch.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            /// <summary>
            /// Property info for the <see cref="IDContactVehicle" /> property.
            /// </summary>
            private static readonly IPropertyInfo<int> IDContactVehicleProperty = RegisterProperty<int>(p => p.IDContactVehicle);

            /// <summary>
            /// Criteria setters are private so values are fixed at construction and travel
            /// unchanged through the data portal.
            /// </summary>
            public int IDContactVehicle
            {
                get { return ReadProperty(IDContactVehicleProperty); }
                private set { LoadProperty(IDContactVehicleProperty, value); }
            }

            /// <summary>
            /// Property info for the <see cref="SPZ" /> property.
            /// </summary>
            private static readonly IPropertyInfo<string> SPZProperty = RegisterProperty<string>(p => p.SPZ);

            public string SPZ
            {
                get { return ReadProperty(SPZProperty); }
                private set { LoadProperty(SPZProperty, value); }
            }

            /// <summary>
            /// Property info for the <see cref="IDOwner" /> property.
            /// </summary>
            private static readonly IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner);

            public int IDOwner
            {
                get { return ReadProperty(IDOwnerProperty); }
                private set { LoadProperty(IDOwnerProperty, value); }
            }

            /// <summary>
            /// Property info for the <see cref="SkipOwner" /> property.
            /// </summary>
            private static readonly IPropertyInfo<bool> SkipOwnerProperty = RegisterProperty<bool>(p => p.SkipOwner);

            public bool SkipOwner
            {
                get { return ReadProperty(SkipOwnerProperty); }
                private set { LoadProperty(SkipOwnerProperty, value); }
            }

            public Criteria(int idContactVehicle, string spz, int idOwner, bool skipOwner)
            {
                IDContactVehicle = idContactVehicle;
                SPZ = spz;
                IDOwner = idOwner;
                SkipOwner = skipOwner;
            }

            #region Serialization
            /// <summary>
            /// Required so the criteria can be deserialized on the server side of the data portal.
            /// </summary>
            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context) { }
            #endregion
        }
        #endregion
    }
}
