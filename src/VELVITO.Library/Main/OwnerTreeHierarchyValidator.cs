using System.Collections.Generic;

namespace VELVITO.Library.Main
{
    /// <summary>
    /// Where an object type may sit in the owner tree: GetChildTypeRules lists the types allowed under a type
    /// (int.MinValue is the root), GetLogicalRules the types of its logical structure.
    /// </summary>
    public abstract class OwnerTreeHierarchyValidator
    {
        protected abstract Dictionary<int, int[]> GetChildTypeRules();
        protected abstract Dictionary<int, int[]> GetLogicalRules();

        public bool IsValidChild(int idParentObjectType, int idObjectType) => Allows(GetChildTypeRules(), idParentObjectType, idObjectType);

        public bool IsLogicalChild(int idParentObjectType, int idObjectType) => Allows(GetLogicalRules(), idParentObjectType, idObjectType);

        private static bool Allows(Dictionary<int, int[]> rules, int parent, int child)
            => rules.TryGetValue(parent, out var types) && System.Array.IndexOf(types, child) >= 0;
    }
}
