// Stand-in for the AvalancheX framework: the codes of the dials that filters bind to.
namespace AvalancheX.Business.Reflection
{
    public static class FilterBinding
    {
        public static readonly string ObjectTypeX = nameof(ObjectTypeX);
    }
}
