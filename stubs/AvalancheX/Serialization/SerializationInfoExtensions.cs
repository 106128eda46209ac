// Stand-in for the AvalancheX framework: typed reads of serialization state.
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AvalancheX.Serialization
{
    public static class SerializationInfoExtensions
    {
        /// <summary>The names held by a SerializationInfo.</summary>
        public class NameSet : HashSet<string>
        {
            public NameSet(SerializationInfo info) { foreach (var e in info) Add(e.Name); }
        }

        public static NameSet GetNameSet(this SerializationInfo info) => new NameSet(info);

        public static T GetValue<T>(this SerializationInfo info, string name) => (T)info.GetValue(name, typeof(T));
    }
}
