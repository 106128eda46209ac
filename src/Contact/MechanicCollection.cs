/*
 * Loads the mechanics of the current user's branch as a list of Mechanic objects. Get fetches in
 * place on the server and goes through DataPortal elsewhere, while GetAsync always uses
 * DataPortal. On the server side, both DataPortalFetch and Get run the same private Fetch, which
 * builds one Mechanic per returned row through Mechanic.Get.
 */
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Transport.Client;
using System;
using System.Threading.Tasks;
using VELVITO.Library.BELSADEX.Contact;
using System.Runtime.Serialization;

namespace VELVITO.Library.BELSADEX.Contact
{
    [Serializable]
    public sealed class MechanicCollection : BusinessListBase<MechanicCollection, Mechanic>
    {
        #region factory methods

        public static MechanicCollection Get()
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new MechanicCollection();
                result.Fetch();
                return result;
            }
            else
                return DataPortal.Fetch<MechanicCollection>();
        }

        public static Task<MechanicCollection> GetAsync()
        {
            return DataPortal.FetchAsync<MechanicCollection>();
        }

        #endregion

        #region constructors

        private MechanicCollection()
        {
            // prevent direct creation
        }

        #endregion

        #region serialization

        private MechanicCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        #endregion

        #region data access

        private void Fetch()
        {
            // The branch comes from the signed-in user's identity rather than from a parameter, so
            // the same call returns different lists for users of different branches.
            var map = new DataMap
            (
                new { IDBranch = ApplicationContext.User.Identity.IDBranch }
            );

            Fetch("VECTONDB", "pMechanic_S", -1, map, Mechanic.Get);
        }

        /// <summary>
        /// The criteria argument is ignored, because the branch filter always comes from the user
        /// identity.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch();
        }

        #endregion
    }
}
