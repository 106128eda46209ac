using System;
using System.Threading.Tasks;

namespace VELVITO.Library.Core
{
    /// <summary>Host interface: the module's factories of contacts by object type (null for a type it does not handle).</summary>
    public interface IContactLoader
    {
        Func<int, Task<Contact>> GetGetAsyncFactory(int idObjectType);
        Contact New(int idObjectType);
    }
}
