/*
 * Fetches a branch's store rows from pStoreInfo_S through the registered persister and maps each
 * row to an ID and a Name; the default lookup runs that fetch again and takes the first row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AvalancheX.Data;
using AvalancheX.Services;

namespace VELVITO.Library.Store
{
    /// <summary>The wheel stores of a branch (pStoreInfo_S); the first is the default store of vehicle wheels.</summary>
    public static class StoreInfoDial
    {
        public sealed class Entry
        {
            public int ID { get; internal set; }
            public string Name { get; internal set; }
        }

        /// <summary>
        /// Name becomes null when the column is not a string, such as DBNull.
        /// </summary>
        public static List<Entry> Get(int idBranch)
            => ServiceProvider.GetService<IPersister>().Fetch(null, "pStoreInfo_S", -1, new DataMap { { "IDBranch", idBranch } })
                .Select(r => new Entry { ID = Convert.ToInt32(r["ID"]), Name = r["Name"] as string }).ToList();

        /// <summary>
        /// A branch without stores gives int.MinValue, not zero.
        /// </summary>
        public static int GetDefaultIDStoreVehicleWheels(int idBranch) => Get(idBranch).FirstOrDefault()?.ID ?? int.MinValue;
    }
}
