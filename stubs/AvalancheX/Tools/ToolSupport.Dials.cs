// Stand-in for the AvalancheX framework: the dial registry, the class of each dial code from the table Dial.
using System;
using System.Linq;
using System.Reflection;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Tools;

namespace AvalancheX.Components
{
    public static partial class ToolSupport
    {
        /// <summary>
        /// Loads the dial of a code through the static Get(string code) of its class (pDial_S gives the class name);
        /// a code without a class is a plain Dial. Either loads its rows from p{Code}_S.
        /// </summary>
        private static IDial LoadDial(string code)
        {
            var row = ServiceProvider.GetService<IPersister>().Fetch(null, "pDial_S", -1, new DataMap().Add("Code", code)).FirstOrDefault();
            string typeName = row?["TypeName"] as string;
            Type type = typeName == null ? typeof(Dial)
                : AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null)
                  ?? throw new AvalancheException("Unknown dial class " + typeName + ".");
            var get = type.GetMethod("Get", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
            try { return (IDial)get.Invoke(null, new object[] { code }); }
            catch (TargetInvocationException e) when (e.InnerException != null) { throw e.InnerException; }
        }
    }
}
