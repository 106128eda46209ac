// Stand-in for the AvalancheX framework: dials (code lists) by code, loaded once and cached.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace AvalancheX.Tools
{
    /// <summary>An entry of a dial.</summary>
    public interface IDialEntry
    {
        object Value { get; }
        string Code { get; }
        string DisplayText { get; }
    }

    /// <summary>A dial: a list of entries found by a property's value.</summary>
    public interface IDial : IEnumerable
    {
        IDialEntry GetEntry(string property, object value);
    }
}

namespace AvalancheX.Caching
{
    using AvalancheX.Tools;

    /// <summary>The loaded dials by code.</summary>
    public static class DialCache
    {
        private static readonly ConcurrentDictionary<string, Lazy<IDial>> _dials = new ConcurrentDictionary<string, Lazy<IDial>>(StringComparer.OrdinalIgnoreCase);

        public static IDial GetDial(string code, Func<string, IDial> load)
            => _dials.GetOrAdd(code, c => new Lazy<IDial>(() => load(c), System.Threading.LazyThreadSafetyMode.PublicationOnly)).Value;

        public static void RemoveDial(string code) => _dials.TryRemove(code, out _);
    }
}

namespace AvalancheX.Components
{
    using AvalancheX.Caching;
    using AvalancheX.Tools;

    public static partial class ToolSupport
    {
        /// <summary>The dial of the code, loaded once (see LoadDial).</summary>
        public static IDial GetDial(string code) => DialCache.GetDial(code, LoadDial);

        public static T GetDial<T>(string code) where T : class => GetDial(code) as T;

        public static Task<IDial> GetDialAsync(string code) => Task.Run(() => GetDial(code));
    }
}
