// Stand-in for the AvalancheX framework: dials (read-only code lists loaded by code) and their entries.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;

namespace AvalancheX.Tools
{
    /// <summary>An entry of a dial: ID, Code and Name from the row, plus the entry's own properties.</summary>
    [Serializable]
    public abstract class DialEntryBase<T> : ManagedObjectBase<T>, IDialEntry where T : DialEntryBase<T>
    {
        private static readonly IPropertyInfo<int> IDProperty = RegisterProperty<int>(e => e.ID);
        private static readonly IPropertyInfo<string> CodeProperty = RegisterProperty<string>(e => e.Code);
        private static readonly IPropertyInfo<string> NameProperty = RegisterProperty<string>(e => e.Name);

        protected DialEntryBase() { }
        protected DialEntryBase(DataMap map) { FetchValues(map); }
        protected DialEntryBase(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public int ID => ReadProperty(IDProperty);
        public string Code => ReadProperty(CodeProperty);
        public string Name => ReadProperty(NameProperty);
        public virtual object Value => ID;
        public virtual string DisplayText => Name;

        /// <summary>Sets a registered property by name.</summary>
        public void SetPropertyValue(string propertyName, object value)
        {
            var pi = FieldManager.Properties.First(p => p.Name == propertyName);
            LoadProperty(pi, DataValue.To(pi.Type, value));
        }

        public override string ToString() => DisplayText;
    }

    /// <summary>A dial: the entries of the procedure p{Code}_S, found by a property's value.</summary>
    [Serializable]
    public abstract class DialBase<TDial, TEntry> : BusinessListBase<TDial, TEntry>, IDial
        where TDial : DialBase<TDial, TEntry>
        where TEntry : DialEntryBase<TEntry>
    {
        protected DialBase() { }
        protected DialBase(SerializationInfo info, StreamingContext context) : base(info, context) { }

        [Serializable]
        public class Criteria : CriteriaBase<Criteria>
        {
            private static readonly IPropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code);
            public string Code => ReadProperty(CodeProperty);
            public Criteria(string code) { LoadProperty(CodeProperty, code); }
        }

        protected virtual void Fetch(Criteria criteria) => Fetch("p" + criteria.Code + "_S", criteria, GetGetChildMethod());

        protected override void DataPortalFetch(object criteria) => Fetch((Criteria)criteria);

        protected virtual Func<DataMap, TEntry> GetGetChildMethod() => map => (TEntry)Activator.CreateInstance(typeof(TEntry), BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new object[] { map }, null);

        /// <summary>A new empty entry, added to the dial.</summary>
        public virtual IDialEntry GetNewEntry()
        {
            var entry = (TEntry)Activator.CreateInstance(typeof(TEntry), true);
            Add(entry);
            return entry;
        }

        /// <summary>The first entry whose property has the value, or null.</summary>
        public TEntry GetEntry(string property, object value)
        {
            var p = typeof(TEntry).GetProperties().First(x => x.Name == property);
            object v = DataValue.To(p.PropertyType, value);
            return this.FirstOrDefault(e => Equals(p.GetValue(e), v));
        }

        IDialEntry IDial.GetEntry(string property, object value) => GetEntry(property, value);
    }

    /// <summary>An entry of a dial without a class of its own.</summary>
    [Serializable]
    public sealed class DialEntry : DialEntryBase<DialEntry>
    {
        private DialEntry() { }
        private DialEntry(DataMap map) : base(map) { }
    }

    /// <summary>A dial without a class of its own: rows of ID, Code and Name.</summary>
    [Serializable]
    public sealed class Dial : DialBase<Dial, DialEntry>
    {
        private Dial() { }

        public static Dial Get(string code) => AvalancheX.Transport.Client.DataPortal.Fetch<Dial>(new Criteria(code));
    }
}
