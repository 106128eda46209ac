// Stand-in for the AvalancheX framework: registered properties, their metadata and the per-object field values.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using AvalancheX.Data;

namespace AvalancheX.Business.FieldManager
{
    public interface IPropertyMetadata { }

    /// <summary>How a property takes part in fetch, insert, update and status tracking.</summary>
    public static class PropertyMetadata
    {
        /// <summary>Filled from the result column of the same name (or its Mapping) by FetchValues.</summary>
        public class Fetch : IPropertyMetadata
        {
            public Fetch(bool enabled = true) { Enabled = enabled; }
            public bool Enabled { get; }
            public IDataConverter Converter { get; set; }
        }

        /// <summary>Sent as a parameter by Update when the object is new; Output makes it an output parameter.</summary>
        public class Insert : IPropertyMetadata
        {
            public Insert(bool enabled = true) { Enabled = enabled; }
            public bool Enabled { get; }
            public Type Output { get; set; }
        }

        /// <summary>Sent as a parameter by Update when the object is old; Output makes it an output parameter.</summary>
        public class Update : IPropertyMetadata
        {
            public Update(bool enabled = true) { Enabled = enabled; }
            public bool Enabled { get; }
            public Type Output { get; set; }
        }

        /// <summary>Whether a change marks the object dirty (editProperty).</summary>
        public class TrackStatus : IPropertyMetadata
        {
            public TrackStatus(bool deserializedProperty = true, bool editProperty = true, bool registerSuspendChangeTracking = true)
            {
                Tracked = editProperty;
            }
            public bool Tracked { get; }
        }

        public class Key : IPropertyMetadata { }

        /// <summary>The result column that fills the property.</summary>
        public class Mapping : IPropertyMetadata
        {
            public Mapping(string column) { Column = column; }
            public string Column { get; }
        }
    }

    public interface IPropertyInfo
    {
        string Name { get; }
        string FriendlyName { get; }
        Type Type { get; }
        object DefaultValue { get; }
        Type DeclaringType { get; }
        IPropertyMetadata[] Metadata { get; }
        TMeta GetMetadata<TMeta>() where TMeta : class, IPropertyMetadata;
    }

    public interface IPropertyInfo<T> : IPropertyInfo
    {
        new T DefaultValue { get; }
    }

    [Serializable]
    public class PropertyInfo<T> : IPropertyInfo<T>
    {
        private readonly bool _hasDefault;
        private readonly T _default;

        public PropertyInfo(string name, Type declaringType, string friendlyName, bool hasDefault, T defaultValue, IPropertyMetadata[] metadata)
        {
            Name = name;
            DeclaringType = declaringType;
            FriendlyName = string.IsNullOrEmpty(friendlyName) ? name : friendlyName;
            _hasDefault = hasDefault;
            _default = defaultValue;
            Metadata = metadata ?? new IPropertyMetadata[0];
        }

        public string Name { get; }
        public string FriendlyName { get; }
        public Type Type => typeof(T);
        public Type DeclaringType { get; }
        public IPropertyMetadata[] Metadata { get; }
        public T DefaultValue => _hasDefault ? _default : (T)DataValue.NotSet(typeof(T));
        object IPropertyInfo.DefaultValue => DefaultValue;
        public TMeta GetMetadata<TMeta>() where TMeta : class, IPropertyMetadata => Metadata.OfType<TMeta>().FirstOrDefault();
        public override string ToString() => Name;
    }

    /// <summary>All registered properties, by the class that declares the member.</summary>
    public static class PropertyRegistry
    {
        private static readonly ConcurrentDictionary<Type, List<IPropertyInfo>> _byType = new ConcurrentDictionary<Type, List<IPropertyInfo>>();
        private static readonly ConcurrentDictionary<Type, IPropertyInfo[]> _forObject = new ConcurrentDictionary<Type, IPropertyInfo[]>();

        public static PropertyInfo<P> Register<P>(Type ownerType, LambdaExpression expression, string friendlyName, bool hasDefault, P defaultValue, IPropertyMetadata[] metadata)
        {
            Expression body = expression.Body;
            while (body is UnaryExpression u) body = u.Operand;
            var member = (body as MemberExpression)?.Member;
            string name = member?.Name ?? throw new ArgumentException("A property expression is needed.");
            Type declaring = member.DeclaringType ?? ownerType;
            var info = new PropertyInfo<P>(name, declaring, friendlyName, hasDefault, defaultValue, metadata);
            var list = _byType.GetOrAdd(declaring, _ => new List<IPropertyInfo>());
            lock (list) list.Add(info);
            return info;
        }

        /// <summary>The properties of an object of the given type, from its whole class hierarchy.</summary>
        public static IPropertyInfo[] GetProperties(Type objectType)
        {
            return _forObject.GetOrAdd(objectType, t =>
            {
                var chain = new List<Type>();
                for (var c = t; c != null && c != typeof(object); c = c.BaseType) chain.Insert(0, c);
                foreach (var c in chain) RuntimeHelpers.RunClassConstructor(c.TypeHandle);
                var result = new List<IPropertyInfo>();
                foreach (var c in chain)
                    if (_byType.TryGetValue(c, out var list))
                        lock (list) result.AddRange(list);
                return result.ToArray();
            });
        }
    }

    [Serializable]
    public class FieldData
    {
        public object Value;
        public bool HasValue;
        public bool IsDirty;
    }

    /// <summary>The field values of one object.</summary>
    [Serializable]
    public class FieldDataManager
    {
        private readonly Dictionary<IPropertyInfo, FieldData> _fields = new Dictionary<IPropertyInfo, FieldData>();

        public FieldDataManager(Type objectType)
        {
            Properties = PropertyRegistry.GetProperties(objectType);
        }

        public IPropertyInfo[] Properties { get; }

        internal FieldData Get(IPropertyInfo pi, bool create)
        {
            if (!_fields.TryGetValue(pi, out var f) && create) _fields[pi] = f = new FieldData();
            return f;
        }

        public bool FieldExists(IPropertyInfo pi) => Properties.Contains(pi);
        public bool FieldHasValue(IPropertyInfo pi) => Get(pi, false) is FieldData f && f.HasValue && f.Value != null; // a field loaded with null has no value
        public bool IsFieldDirty(IPropertyInfo pi) => Get(pi, false)?.IsDirty == true;
        public IEnumerable<object> Values => _fields.Values.Where(f => f.HasValue).Select(f => f.Value);
        internal void MarkClean() { foreach (var f in _fields.Values) f.IsDirty = false; }
    }
}
