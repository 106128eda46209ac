/*
 * Builds a VehicleWheelStoreBrowser for one owner and branch, reusing the browser logic of the
 * base class in VELVITO.Library.Store. Get wraps both IDs in a Criteria and fills a new instance
 * with Fetch in the current process, with no DataPortal call and no check of the execution
 * location.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Security;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;

using VX = VELVITO.Library.BELSADEX.Store;

namespace VELVITO.Library.BELSADEX.Store
{
    [Serializable]
    public class VehicleWheelStoreBrowser : VELVITO.Library.Store.VehicleWheelStoreBrowser
    {
        #region Factory methods

        public static VehicleWheelStoreBrowser Get(int idOwner, int idBranch)
        {
            return Get(new Criteria(idOwner, idBranch));
        }

        private static VehicleWheelStoreBrowser Get(Criteria criteria)
        {
            VehicleWheelStoreBrowser result = new VehicleWheelStoreBrowser();
            result.Fetch(criteria);
            return result;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The static constructor is empty and adds no type initialization of its own.
        /// </summary>
        static VehicleWheelStoreBrowser()
        {
        }

        private VehicleWheelStoreBrowser()
        {
            /* require use of factory methods */
        }

        private VehicleWheelStoreBrowser(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            /* requires ref to serialization constructor of base type, default operator does not provide that */
        }

        #endregion
    }
}
