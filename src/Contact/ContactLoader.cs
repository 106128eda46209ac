/*
 * Maps an object type id to a way of creating or loading its Contact. VehicleWorkPlace is the only
 * type handled, and any other id yields null from both New and GetGetAsyncFactory.
 */
using System;
using System.Threading.Tasks;
using VELVITO.Library.Core;

namespace VELVITO.Library.BELSADEX.Contact
{
    public sealed class ContactLoader : IContactLoader
    {
        #region IContactLoader Implementation

        public Func<int, Task<Library.Core.Contact>> GetGetAsyncFactory(int idObjectType)
        {
            switch (idObjectType)
            {
                case (int)ObjectTypeBELSADEX.VehicleWorkPlace:
                    return GetBaseFactory<VehicleWorkPlaceEdit>(VehicleWorkPlaceEdit.GetAsync);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Wraps a typed loader so it fits Func&lt;int, Task&lt;Contact&gt;&gt;. Task&lt;T&gt; is
        /// not covariant, so the result is awaited and returned as a Contact instead of passing the
        /// task through.
        /// </summary>
        private Func<int, Task<Library.Core.Contact>> GetBaseFactory<T>(Func<int, Task<T>> factory)
            where T : Library.Core.Contact
        {
            return async (idContact) => await factory(idContact);
        }

        public Library.Core.Contact New(int idObjectType)
        {
            switch (idObjectType)
            {
                case (int)ObjectTypeBELSADEX.VehicleWorkPlace:
                    return VehicleWorkPlaceEdit.New();

                default:
                    return null;
            }
        }

        #endregion
    }
}
