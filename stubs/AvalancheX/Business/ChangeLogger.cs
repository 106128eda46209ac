// Stand-in for the AvalancheX framework: the change log the host may register (none by default).
namespace AvalancheX.Business.ObjectLogging
{
    public interface IChangeLogger
    {
        void Track(object obj);
    }
}
