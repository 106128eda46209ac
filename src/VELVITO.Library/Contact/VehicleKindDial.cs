using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Tools;

namespace VELVITO.Library.Contact
{
    [Serializable]
    public sealed class VehicleKindDialEntry : IDialEntry
    {
        public int ID { get; private set; }
        public string Name { get; private set; }
        public int WheelCount { get; private set; }

        object IDialEntry.Value => ID;
        string IDialEntry.Code => ID.ToString();
        string IDialEntry.DisplayText => Name;

        internal static VehicleKindDialEntry Get(DataMap row) => new VehicleKindDialEntry
        {
            ID = Convert.ToInt32(row["ID"]),
            Name = row["Name"] as string,
            WheelCount = (int)DataValue.To(typeof(int), row["WheelCount"])
        };
    }

    /// <summary>The vehicle kinds with their wheel counts, dial "VehicleKindDialX" (pVehicleKindDialX_S).</summary>
    [Serializable]
    public sealed class VehicleKindDial : IDial, IEnumerable<VehicleKindDialEntry>
    {
        private List<VehicleKindDialEntry> _entries;

        public VehicleKindDialEntry GetEntry(string property, object value)
            => _entries.FirstOrDefault(e => Equals(typeof(VehicleKindDialEntry).GetProperty(property).GetValue(e), value));

        IDialEntry IDial.GetEntry(string property, object value) => GetEntry(property, value);

        public static VehicleKindDial Get(string code)
            => new VehicleKindDial { _entries = ServiceProvider.GetService<IPersister>().Fetch(null, "p" + code + "_S", -1, new DataMap()).Select(VehicleKindDialEntry.Get).ToList() };

        public IEnumerator<VehicleKindDialEntry> GetEnumerator() => _entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
