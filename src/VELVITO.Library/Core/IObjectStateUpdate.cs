using System.Threading.Tasks;

namespace VELVITO.Library.Core
{
    /// <summary>An object whose state can be changed; returns the new version.</summary>
    public interface IObjectStateUpdate
    {
        int Execute(int idState);
        Task<int> ExecuteAsync(int idState);
    }
}
