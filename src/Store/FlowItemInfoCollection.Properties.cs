/*
 * Exposes the shared Settings.BELSADEXMode value on each collection instance.
 */
using VELVITO.Library.Common;

namespace VELVITO.Library.BELSADEX.Store
{
    public sealed partial class FlowItemInfoCollection : FlowItemInfoCollectionBase<FlowItemInfoCollection, FlowItemInfo>
    {
        public bool BELSADEXMode
        {
            get { return Settings.BELSADEXMode; }
        }
    }
}
