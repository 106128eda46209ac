// Stand-in for the AvalancheX framework: the converter of a typed search text into a LIKE pattern.
namespace AvalancheX.Data
{
    /// <summary>Trims the text and turns the wildcards * and ? into % and _.</summary>
    public class SearchStringConverter : DataConverterBase<SearchStringConverter, string, string>
    {
        public override string ConvertTarget(string source) => source?.Trim().Replace('*', '%').Replace('?', '_');
    }
}
