/*
 * A dial whose entries carry a wheel count on top of the base dial entry values. Get fetches the
 * dial for the given code through DataPortal. Reading the rows and building the entries are left
 * to DialBase and DialEntryBase, and the DataMap constructor hands each row to the base.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Contact
{
    [Serializable]
    public sealed class VehicleKindDialEntry : DialEntryBase<VehicleKindDialEntry>
    {
        /// <summary>
        /// No setter exists in this class, so the value can only come from the base entry's own
        /// loading of the row.
        /// </summary>
        private static readonly IPropertyInfo<int> WheelCountProperty = RegisterProperty<int>(c => c.WheelCount);

        public int WheelCount => ReadProperty(WheelCountProperty);

        private VehicleKindDialEntry() { }
        private VehicleKindDialEntry(DataMap map) : base(map) { }
        private VehicleKindDialEntry(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>The vehicle kinds with their wheel counts, dial "VehicleKindDialX" (pVehicleKindDialX_S).</summary>
    [Serializable]
    public sealed class VehicleKindDial : DialBase<VehicleKindDial, VehicleKindDialEntry>
    {
        public static VehicleKindDial Get(string code) => DataPortal.Fetch<VehicleKindDial>(new Criteria(code));

        private VehicleKindDial() { }
        private VehicleKindDial(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
