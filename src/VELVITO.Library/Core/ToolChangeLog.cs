using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Services;

namespace VELVITO.Library.Core
{
    /// <summary>Records that the data behind a dial (by code) has changed.</summary>
    public static class ToolChangeLog
    {
        public static void Execute(string code)
        {
            ServiceProvider.GetService<IPersister>().Execute("pToolChangeLog_I", new DataMap
            {
                { "Code", code },
                { "IDUser", ApplicationContext.User.Identity.IDUser }
            });
        }
    }
}
