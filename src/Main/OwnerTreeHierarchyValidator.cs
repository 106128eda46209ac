/*
 * Supplies the base hierarchy validator with two parent-to-child item type tables, each keyed by
 * parent type with an array of the child types allowed under it. One table lists every legal child
 * type, and the other gives a separate logical structure.
 */
using System.Collections.Generic;
using VELVITO.Library.Main;

namespace VELVITO.Library.BELSADEX.Main
{
	public sealed class OwnerTreeHierarchyValidator : VELVITO.Library.Main.OwnerTreeHierarchyValidator
	{
		protected override Dictionary<int, int[]> GetChildTypeRules()
		{
			// The capacity 5 matches the five entries. Dictionary.Add throws on a repeated key, so
			// each parent type can appear only once.
			var result = new Dictionary<int, int[]>(5);
			// Legal child item types:
			result.Add(int.MinValue, new int[] { 1001 });
			result.Add(1001, new int[] { 1002, 1005, 1006, 1050 });
			result.Add(1002, new int[] { 1007, 1004, 1005 });
			result.Add(1005, new int[] { 1002, 1007, 1004, 1005, 1300 });
			result.Add(1006, new int[] { 1002, 1005 });
			return result;
		}

		/// <summary>
		/// This table differs from the legal one: 1005 has no entry here, and 1002 lists 1300 in
		/// place of 1005.
		/// </summary>
		protected override Dictionary<int, int[]> GetLogicalRules()
		{
			var result = new Dictionary<int, int[]>(4);
			// Logical structure:
			result.Add(int.MinValue, new int[] { 1001 });
			result.Add(1001, new int[] { 1002, 1006, 1050 });
			result.Add(1002, new int[] { 1007, 1004, 1300 });
			result.Add(1006, new int[] { 1002 });
			return result;
		}
	}
}
