// Stand-in for the AvalancheX framework: reading serialized state by name.
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AvalancheX.Serialization
{
    public static class SerializationInfoExtensions
    {
        /// <summary>The names present in a serialization info.</summary>
        public class NameSet : HashSet<string>
        {
            public NameSet(IEnumerable<string> names) : base(names) { }
        }

        public static NameSet GetNameSet(this SerializationInfo info)
        {
            var names = new List<string>();
            foreach (var entry in info) names.Add(entry.Name);
            return new NameSet(names);
        }

        public static T GetValue<T>(this SerializationInfo info, string name) => (T)info.GetValue(name, typeof(T));
    }
}
