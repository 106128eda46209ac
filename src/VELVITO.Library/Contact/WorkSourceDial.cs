/*
 * A dial of work sources read straight from the persister rather than through DataPortal. Get
 * builds the procedure name from the code and turns each row into a WorkSourceEntry. GetClone
 * returns a filtered copy whose entries are copies too, so setting IsSelected on the copy leaves
 * the original entries untouched. GetEntry finds an entry by the name of any of its public
 * properties, through reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Tools;

namespace VELVITO.Library.Contact
{
    /// <summary>A work source (mechanic or workplace) of the dial "WorkSourceDialX".</summary>
    [Serializable]
    public sealed class WorkSourceEntry : IDialEntry
    {
        public int ID { get; private set; }
        public int IDContact { get; private set; }
        public int IDWorkSourceType { get; private set; }
        public int IDBranch { get; private set; }
        public string Name { get; private set; }
        /// <summary>
        /// True only when the row's IDState is 0; any other state makes the source not selectable.
        /// </summary>
        public bool IsSelectable { get; private set; }
        public bool IsSelected { get; set; }

        object IDialEntry.Value => ID;
        string IDialEntry.Code => ID.ToString();
        string IDialEntry.DisplayText => Name;

        /// <summary>
        /// A shallow copy is enough because every member is an int, a bool or an immutable string.
        /// </summary>
        internal WorkSourceEntry Clone() => (WorkSourceEntry)MemberwiseClone();

        /// <summary>
        /// Name is read with as string, so a value that is not a string becomes null, while the int
        /// columns go through Convert.ToInt32.
        /// </summary>
        internal static WorkSourceEntry Get(DataMap row) => new WorkSourceEntry
        {
            ID = Convert.ToInt32(row["ID"]),
            IDContact = Convert.ToInt32(row["IDContact"]),
            IDWorkSourceType = Convert.ToInt32(row["IDWorkSourceType"]),
            IDBranch = Convert.ToInt32(row["IDBranch"]),
            Name = row["Name"] as string,
            IsSelectable = Convert.ToInt32(row["IDState"]) == 0
        };
    }

    /// <summary>The work sources of all branches, dial "WorkSourceDialX" (pWorkSourceDialX_S).</summary>
    [Serializable]
    public sealed class WorkSourceDial : IDial, IEnumerable<WorkSourceEntry>
    {
        private readonly List<WorkSourceEntry> _entries;

        private WorkSourceDial(IEnumerable<WorkSourceEntry> entries) { _entries = entries.ToList(); }

        public bool IsReadOnly { get; set; }

        /// <summary>A copy with copies of the entries that pass the filter.</summary>
        public WorkSourceDial GetClone(bool isReadOnly, Func<WorkSourceEntry, bool> filter)
            => new WorkSourceDial(_entries.Where(filter).Select(e => e.Clone())) { IsReadOnly = isReadOnly };

        /// <summary>
        /// Returns the first entry whose named property equals the value, or null. For example,
        /// GetEntry("IDBranch", 3) matches IDBranch 3, but a long 3 does not match, because Equals
        /// compares the boxed values. An unknown property name leaves GetProperty returning null,
        /// and the call then throws NullReferenceException.
        /// </summary>
        public IDialEntry GetEntry(string property, object value)
            => _entries.FirstOrDefault(e => Equals(typeof(WorkSourceEntry).GetProperty(property).GetValue(e), value));

        /// <summary>
        /// For the code "WorkSourceDialX", the procedure called is pWorkSourceDialX_S, with an
        /// empty parameter map.
        /// </summary>
        public static WorkSourceDial Get(string code)
            => new WorkSourceDial(ServiceProvider.GetService<IPersister>().Fetch(null, "p" + code + "_S", -1, new DataMap()).Select(WorkSourceEntry.Get));

        public IEnumerator<WorkSourceEntry> GetEnumerator() => _entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
