/*
 * Carries the contact-vehicle ID and the owner ID that VehicleData's factory methods send through
 * the data portal to Fetch, which hands the whole object to pVehicleData_S.
 */
using AvalancheX;
using AvalancheX.Business.FieldManager;
using System;
using System.Runtime.Serialization;

namespace VELVITO.Library.BELSADEX.Contact
{
    public sealed partial class VehicleData
    {
        /// <summary>
        /// VehicleData Criteria
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            #region Properties

            private static IPropertyInfo<int> IDContactVehicleProperty = RegisterProperty<int>(p => p.IDContactVehicle);
            /// <summary>
            /// Both setters are private, so the two IDs are fixed by the constructor and read-only
            /// afterwards.
            /// </summary>
            public int IDContactVehicle
            {
                get => ReadProperty(IDContactVehicleProperty);
                private set => LoadProperty(IDContactVehicleProperty, value);
            }

            private static IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner);
            public int IDOwner
            {
                get => ReadProperty(IDOwnerProperty);
                private set => LoadProperty(IDOwnerProperty, value);
            }
            #endregion

            #region Factory Methods

            public Criteria(int idContactVehicle, int idOwner)
            {
                this.IDContactVehicle = idContactVehicle;
                this.IDOwner = idOwner;
            }
            #endregion

            #region Serialization

            /// <summary>
            /// Serialization constructor that rebuilds the registered IDs when the criteria object
            /// is deserialized, as when it crosses the data portal.
            /// </summary>
            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
            #endregion
        }
    }
}
