/*
 * Two modes for an item: create a new one or try to find one.
 */
namespace VELVITO.Library.BELSADEX.Sale
{
    public enum OrderOutFlowItemAction
    {
        New,
        TryFind
    }
}
