/*
 * Reads integer settings of an owner by code through pOwnerSetting_S and falls back to a fixed
 * default when no row or no value comes back. The three business condition settings always use the
 * signed-in user's owner; the flow-work setting takes an owner id and is read as a flag.
 */
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Services;

namespace VELVITO.Library.Common
{
    /// <summary>
    /// Settings of an owner (pOwnerSetting_S); an owner without the setting gets the default.
    /// </summary>
    public static class OwnerSetting
    {
        public static int OwnerBizCond_CurrencyDefault() => GetValue("OwnerBizCond_CurrencyDefault", int.MinValue, 1);

        public static int OwnerBizCond_PaymentDefault() => GetValue("OwnerBizCond_PaymentDefault", int.MinValue, 1);

        public static int OwnerBizCond_PayDefault() => GetValue("OwnerBizCond_PayDefault", int.MinValue, 2);

        public static bool OwnerDoc_AddFlowWorkSourceOnAddFlow(int idOwner) => GetValue("OwnerDoc_AddFlowWorkSourceOnAddFlow", idOwner, 0) != 0;

        private static int GetValue(string code, int idOwner, int defaultValue)
        {
            // int.MinValue as idOwner is replaced by ApplicationContext.User.Identity.IDOwner.
            var rows = ServiceProvider.GetService<IPersister>().Fetch(null, "pOwnerSetting_S", -1, new DataMap
            {
                { "IDOwner", idOwner != int.MinValue ? idOwner : ApplicationContext.User.Identity.IDOwner },
                { "Code", code }
            });
            // Only the first row counts. For example, with no row, OwnerBizCond_PayDefault returns
            // 2; a stored 0 makes OwnerDoc_AddFlowWorkSourceOnAddFlow false.
            return rows.Length == 0 || rows[0]["Value"] == null ? defaultValue : (int)DataValue.To(typeof(int), rows[0]["Value"]);
        }
    }
}
