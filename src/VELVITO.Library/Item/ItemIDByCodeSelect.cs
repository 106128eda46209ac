/*
 * Looks up the item ids of a set of item codes in one catalog. The codes are sent to
 * pItemIDByCode_S as a single string of quoted, comma-joined values in brackets, and each returned
 * row is projected to a Row as the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AvalancheX.Data;
using AvalancheX.Services;

namespace VELVITO.Library.Item
{
    /// <summary>Item ids of item codes (pItemIDByCode_S).</summary>
    public static class ItemIDByCodeSelect
    {
        public sealed class Row
        {
            public string ItemCode { get; internal set; }
            public int IDItem { get; internal set; }
        }

        public static Task<IEnumerable<Row>> ExecuteAsync(int idItemCodeType, string[] codes, int idCatalog)
        {
            // Backslashes are doubled and quotes are escaped before each code is quoted: the codes
            // A1 and X"2 give ["A1","X\"2"], and an empty array gives [].
            string table = "[" + string.Join(",", codes.Select(c => "\"" + c.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"")) + "]";
            var map = new DataMap { { "ItemCodeTable", table }, { "IDCatalog", idCatalog } };
            return Task.Run(() => ServiceProvider.GetService<IPersister>().Fetch(null, "pItemIDByCode_S", -1, map)
                .Select(r => new Row { ItemCode = r["ItemCode"] as string, IDItem = Convert.ToInt32(r["IDItem"]) }));
        }
    }
}
