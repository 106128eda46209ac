// Stand-in for the AvalancheX framework: the name/value maps that carry procedure parameters and rows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace AvalancheX.Data
{
    /// <summary>Names a parameter or a column; a mapping with a Type is an output parameter (or a typed column).</summary>
    [Serializable]
    public class DataMapping
    {
        public DataMapping(string name) { Name = name; }
        public DataMapping(string name, Type type) { Name = name; Type = type; }
        public DataMapping(string name, OutputMapping output) { Name = name; Type = output.Type; Size = output.Size; }

        public string Name { get; }
        public Type Type { get; }
        public int Size { get; }
        public bool IsOutput => Type != null;

        public static DataMapping Parameter(string name) => new DataMapping(name);

        public static implicit operator DataMapping(string name) => new DataMapping(name);
        public static implicit operator DataMapping((string, Type) t) => new DataMapping(t.Item1, t.Item2);
        public static implicit operator DataMapping((string, OutputMapping) t) => new DataMapping(t.Item1, t.Item2);

        public override string ToString() => Name;
    }

    /// <summary>Type and size of an output parameter.</summary>
    [Serializable]
    public class OutputMapping
    {
        public OutputMapping(Type type, int size = 0) { Type = type; Size = size; }
        public Type Type { get; }
        public int Size { get; }
        public static explicit operator OutputMapping((Type, int) t) => new OutputMapping(t.Item1, t.Item2);
    }

    /// <summary>Parameters or a row: values by case-insensitive name, keeping the mapping each was added with.</summary>
    [Serializable]
    public class DataMap : IEnumerable<KeyValuePair<DataMapping, object>>
    {
        private readonly List<DataMapping> _keys = new List<DataMapping>();
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public DataMap() { }
        public DataMap(int capacity) { }
        public DataMap(object values)
        {
            foreach (var p in values.GetType().GetProperties())
                Add(p.Name, p.GetValue(values));
        }

        public DataMap Add(string name, object value) => Add(new DataMapping(name), value);
        public DataMap Add((string, Type) key, object value) => Add((DataMapping)key, value);
        public DataMap Add((string, OutputMapping) key, object value) => Add((DataMapping)key, value);

        public DataMap Add(DataMapping key, object value)
        {
            int i = _keys.FindIndex(k => string.Equals(k.Name, key.Name, StringComparison.OrdinalIgnoreCase));
            if (i >= 0) throw new ArgumentException("The key " + key.Name + " is already in the map.");
            _keys.Add(key);
            _values[key.Name] = value;
            return this;
        }

        public object this[string name]
        {
            get
            {
                if (!_values.TryGetValue(name, out object v)) throw new KeyNotFoundException(name);
                return v;
            }
            set
            {
                if (!_values.ContainsKey(name)) _keys.Add(new DataMapping(name));
                _values[name] = value;
            }
        }

        public IEnumerable<DataMapping> Keys => _keys;
        public int Count => _keys.Count;
        public bool ContainsKey(string name) => _values.ContainsKey(name);
        public bool TryGetValue(string name, out object value) => _values.TryGetValue(name, out value);
        public DataMapping GetMapping(string name) => _keys.FirstOrDefault(k => string.Equals(k.Name, name, StringComparison.OrdinalIgnoreCase));

        public bool Remove(DataMapping key) => Remove(key.Name);
        public bool Remove(string name)
        {
            _keys.RemoveAll(k => string.Equals(k.Name, name, StringComparison.OrdinalIgnoreCase));
            return _values.Remove(name);
        }

        public IEnumerator<KeyValuePair<DataMapping, object>> GetEnumerator()
            => _keys.Select(k => new KeyValuePair<DataMapping, object>(k, _values[k.Name])).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Named values such as the custom data of an identity.</summary>
    [Serializable]
    public class ParameterMap : Dictionary<string, object>
    {
        public ParameterMap() : base(StringComparer.OrdinalIgnoreCase) { }
        public ParameterMap(int capacity) : base(capacity, StringComparer.OrdinalIgnoreCase) { }
    }

    /// <summary>Turns the framework's "not set" values (MinValue, null) into SQL NULL and back.</summary>
    public static class DataValue
    {
        public static bool IsNotSet(object value)
        {
            switch (value)
            {
                case null: return true;
                case DBNull _: return true;
                case int i: return i == int.MinValue;
                case long l: return l == long.MinValue;
                case short s: return s == short.MinValue;
                case decimal d: return d == decimal.MinValue;
                case double f: return f == double.MinValue;
                case DateTime t: return t == DateTime.MinValue;
                default: return false;
            }
        }

        public static object NotSet(Type type)
        {
            if (type == null) return null;
            var u = Nullable.GetUnderlyingType(type);
            if (u != null) return null;
            if (type == typeof(int)) return int.MinValue;
            if (type == typeof(long)) return long.MinValue;
            if (type == typeof(short)) return short.MinValue;
            if (type == typeof(decimal)) return decimal.MinValue;
            if (type == typeof(double)) return double.MinValue;
            if (type == typeof(DateTime)) return DateTime.MinValue;
            if (type.IsEnum) return Enum.ToObject(type, int.MinValue);
            if (type.IsValueType) return Activator.CreateInstance(type);
            return null;
        }

        /// <summary>A value read from the database, as the given type.</summary>
        public static object To(Type type, object value)
        {
            if (value == null || value is DBNull) return NotSet(type);
            if (type == null || type == typeof(object) || type.IsInstanceOfType(value)) return value;
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (t.IsEnum) return Enum.ToObject(t, Convert.ToInt32(value));
            if (t == typeof(bool)) return value is string s ? (s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase)) : Convert.ToInt64(value) != 0;
            if (t == typeof(TimeSpan)) return value is DateTime dt ? dt.TimeOfDay : TimeSpan.Parse(value.ToString());
            if (t == typeof(Guid)) return value is byte[] b ? new Guid(b) : Guid.Parse(value.ToString());
            if (t == typeof(int[])) return DataConverterBase<ListConverter<int>, string, int[]>.Instance.ConvertTarget(value.ToString());
            if (t == typeof(string) && value is byte[] bytes) return System.Text.Encoding.UTF8.GetString(bytes);
            if (t == typeof(System.Xml.Linq.XDocument)) return System.Xml.Linq.XDocument.Parse(value.ToString());
            return Convert.ChangeType(value, t, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
