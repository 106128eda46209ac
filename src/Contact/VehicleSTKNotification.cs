/*
 * Holds one read-only row about a vehicle: its SPZ and STKDate, the driver's contacts, the owner's
 * identity and contacts, the owner company's branch, and a language ID. Each value is a static
 * descriptor paired with a getter-only property, so the class itself loads data only in Fetch. The
 * internal Get factory is the one way to build an instance from a DataMap.
 * VehicleSTKNotificationCollection passes that factory in as the builder for each row it reads.
 */
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using AvalancheX;

namespace VELVITO.Library.BELSADEX.Contact
{
    /// <summary>
    /// Derives from BusinessBase but exposes no setters. [Serializable] and the serialization
    /// constructor let instances be rebuilt from serialized data.
    /// </summary>
    [Serializable]
    public sealed class VehicleSTKNotification : BusinessBase<VehicleSTKNotification>
    {
        #region Properties

        /// <summary>
        /// Every value below repeats this pair: a static descriptor registered from a lambda naming
        /// the property, and a public getter that reads through it. The only loading step in this
        /// class is FetchValues in Fetch.
        /// </summary>
        private static readonly IPropertyInfo<int> IDVehicleProperty =
            RegisterProperty<int>(p => p.IDVehicle);

        public int IDVehicle => ReadProperty(IDVehicleProperty);

        private static readonly IPropertyInfo<string> SPZProperty =
            RegisterProperty<string>(p => p.SPZ);

        public string SPZ => ReadProperty(SPZProperty);

        private static readonly IPropertyInfo<DateTime> STKDateProperty =
            RegisterProperty<DateTime>(p => p.STKDate);

        public DateTime STKDate => ReadProperty(STKDateProperty);

        private static readonly IPropertyInfo<string> VehicleDriverPhoneProperty =
            RegisterProperty<string>(p => p.VehicleDriverPhone);

        public string VehicleDriverPhone => ReadProperty(VehicleDriverPhoneProperty);


        private static readonly IPropertyInfo<string> VehicleDriverEmailProperty =
            RegisterProperty<string>(p => p.VehicleDriverEmail);

        public string VehicleDriverEmail => ReadProperty(VehicleDriverEmailProperty);

        /// <summary>
        /// The owner block starts with a numeric ID. It then keeps a single name and separate
        /// first, last and company name strings side by side.
        /// </summary>
        private static readonly IPropertyInfo<int> IDVehicleOwnerProperty =
           RegisterProperty<int>(p => p.IDVehicleOwner);

        public int IDVehicleOwner => ReadProperty(IDVehicleOwnerProperty);

        private static readonly IPropertyInfo<string> VehicleOwnerB2BIDProperty =
            RegisterProperty<string>(p => p.VehicleOwnerB2BID);

        public string VehicleOwnerB2BID => ReadProperty(VehicleOwnerB2BIDProperty);

        private static readonly IPropertyInfo<string> VehicleOwnerNameProperty =
            RegisterProperty<string>(p => p.VehicleOwnerName);

        public string VehicleOwnerName => ReadProperty(VehicleOwnerNameProperty);

        private static readonly IPropertyInfo<string> VehicleOwnerFirstNameProperty =
            RegisterProperty<string>(p => p.VehicleOwnerFirstName);

        public string VehicleOwnerFirstName => ReadProperty(VehicleOwnerFirstNameProperty);

        private static readonly IPropertyInfo<string> VehicleOwnerLastNameProperty =
            RegisterProperty<string>(p => p.VehicleOwnerLastName);

        public string VehicleOwnerLastName => ReadProperty(VehicleOwnerLastNameProperty);

        private static readonly IPropertyInfo<string> VehicleOwnerCompanyNameProperty =
            RegisterProperty<string>(p => p.VehicleOwnerCompanyName);

        public string VehicleOwnerCompanyName => ReadProperty(VehicleOwnerCompanyNameProperty);

        private static readonly IPropertyInfo<string> VehicleOwnerNumIDProperty =
            RegisterProperty<string>(p => p.VehicleOwnerNumID);

        public string VehicleOwnerNumID => ReadProperty(VehicleOwnerNumIDProperty);

        private static readonly IPropertyInfo<string> VehicleOwnerCountryCodeProperty =
            RegisterProperty<string>(p => p.VehicleOwnerCountryCode);

        public string VehicleOwnerCountryCode => ReadProperty(VehicleOwnerCountryCodeProperty);

        private static readonly IPropertyInfo<string> VehicleOwnerEmailProperty =
            RegisterProperty<string>(p => p.VehicleOwnerEmail);

        public string VehicleOwnerEmail => ReadProperty(VehicleOwnerEmailProperty);

        private static readonly IPropertyInfo<string> VehicleOwnerPhoneProperty =
            RegisterProperty<string>(p => p.VehicleOwnerPhone);

        public string VehicleOwnerPhone => ReadProperty(VehicleOwnerPhoneProperty);

        /// <summary>
        /// IDOwnerCompany and the two branch fields arrive in the same map as the vehicle, so one
        /// instance carries vehicle, owner and branch data together.
        /// </summary>
        private static readonly IPropertyInfo<int> IDOwnerCompanyProperty =
           RegisterProperty<int>(p => p.IDOwnerCompany);

        public int IDOwnerCompany => ReadProperty(IDOwnerCompanyProperty);

        private static readonly IPropertyInfo<string> OwnerBranchNameProperty =
            RegisterProperty<string>(p => p.OwnerBranchName);

        public string OwnerBranchName => ReadProperty(OwnerBranchNameProperty);

        private static readonly IPropertyInfo<string> OwnerBranchPhoneProperty =
            RegisterProperty<string>(p => p.OwnerBranchPhone);

        public string OwnerBranchPhone => ReadProperty(OwnerBranchPhoneProperty);

        private static readonly IPropertyInfo<int> IDLanguageProperty =
           RegisterProperty<int>(p => p.IDLanguage);

        public int IDLanguage => ReadProperty(IDLanguageProperty);

        #endregion

        #region Factory methods

        /// <summary>
        /// Internal, so only code in this assembly builds instances.
        /// VehicleSTKNotificationCollection.Fetch hands this method over as its per-row factory.
        /// </summary>
        internal static VehicleSTKNotification Get(DataMap map)
        {
            return new VehicleSTKNotification(map);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Loads the map during construction, so an instance returned by Get is already populated.
        /// </summary>
        private VehicleSTKNotification(DataMap map)
        {
            Fetch(map);
        }

        /// <summary>
        /// Private and empty, so outside code cannot create an unloaded instance.
        /// </summary>
        private VehicleSTKNotification()
        { /* Require use of factory methods */
        }

        /// <summary>
        /// Deserialization constructor; it hands everything to the base.
        /// </summary>
        private VehicleSTKNotification(SerializationInfo info, StreamingContext context)
            :
                base(info, context)
        {
        }
        #endregion

        #region Data Access

        /// <summary>
        /// Values are loaded before MarkOld runs, so the state change applies to a fully loaded
        /// object.
        /// </summary>
        private void Fetch(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }

        #endregion
    }
}
