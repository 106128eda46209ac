// Stand-in for the AvalancheX framework: value converters.
using System;
using System.Globalization;
using System.Linq;

namespace AvalancheX.Data
{
    public interface IDataConverter
    {
        object ConvertTarget(object source);
    }

    /// <summary>A converter of TSource values (as stored) into TTarget values (as used); one instance a type.</summary>
    public abstract class DataConverterBase<TConverter, TSource, TTarget> : IDataConverter
        where TConverter : DataConverterBase<TConverter, TSource, TTarget>, new()
    {
        public static TConverter Instance { get; } = new TConverter();
        public abstract TTarget ConvertTarget(TSource source);
        object IDataConverter.ConvertTarget(object source)
            => ConvertTarget(source == null || source is DBNull ? default(TSource) : (TSource)Convert.ChangeType(source, typeof(TSource), CultureInfo.InvariantCulture));
    }

    /// <summary>A delimited text ("1,2;3") as an array.</summary>
    public class ListConverter<T> : DataConverterBase<ListConverter<T>, string, T[]>
    {
        public override T[] ConvertTarget(string source)
        {
            if (string.IsNullOrWhiteSpace(source)) return new T[0];
            return source.Trim('[', ']').Split(new[] { ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => (T)Convert.ChangeType(s.Trim().Trim('"'), typeof(T), CultureInfo.InvariantCulture)).ToArray();
        }
    }
}
