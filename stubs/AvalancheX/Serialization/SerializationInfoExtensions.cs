// Stand-in for the AvalancheX framework: typed reads and the set of names of a SerializationInfo.
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AvalancheX.Serialization
{
    public static class SerializationInfoExtensions
    {
        public static HashSet<string> GetNameSet(this SerializationInfo info)
        {
            var names = new HashSet<string>();
            foreach (SerializationEntry e in info) names.Add(e.Name);
            return names;
        }

        public static T GetValue<T>(this SerializationInfo info, string name) => (T)info.GetValue(name, typeof(T));
    }
}
