// Stand-in for the AvalancheX framework: Central European time and structural array equality.
using System;
using System.Collections.Generic;
using System.Linq;

namespace AvalancheX
{
    public static class DateTimeSupport
    {
        private static readonly TimeZoneInfo _cet = TimeZoneInfo.FindSystemTimeZoneById("Europe/Prague");

        public static DateTime CESTNow => TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, _cet);
        public static DateTime CESTToday => CESTNow.Date;
    }

    /// <summary>Arrays are equal when they hold equal items in the same order.</summary>
    public class ArrayStructuralEqualityComparer<T> : IEqualityComparer<T[]>
    {
        public static ArrayStructuralEqualityComparer<T> Default { get; } = new ArrayStructuralEqualityComparer<T>();

        public bool Equals(T[] x, T[] y) => x == null || y == null ? x == y : x.SequenceEqual(y);

        public int GetHashCode(T[] obj) => obj == null ? 0 : obj.Aggregate(17, (h, i) => h * 31 + (i?.GetHashCode() ?? 0));
    }
}
