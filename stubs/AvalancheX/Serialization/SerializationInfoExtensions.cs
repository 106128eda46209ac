// Stand-in for the AvalancheX framework: reading the state of a serialized object by name.
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AvalancheX.Serialization
{
    public static class SerializationInfoExtensions
    {
        /// <summary>The names of the values held.</summary>
        public sealed class NameSet
        {
            private readonly HashSet<string> _names = new HashSet<string>();
            internal NameSet(SerializationInfo info) { foreach (var e in info) _names.Add(e.Name); }
            public bool Contains(string name) => _names.Contains(name);
        }

        public static NameSet GetNameSet(this SerializationInfo info) => new NameSet(info);

        public static T GetValue<T>(this SerializationInfo info, string name) => (T)info.GetValue(name, typeof(T));
    }
}
