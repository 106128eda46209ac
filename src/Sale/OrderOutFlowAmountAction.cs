/*
 * Two modes for applying an amount: add to it or set it.
 */
namespace VELVITO.Library.BELSADEX.Sale
{
    public enum OrderOutFlowAmountAction
    {
        Add,
        Set
    }
}
