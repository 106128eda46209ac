/*
 * Picks display text for an OrderOutFlow by its item code. For the codes VYRAD and VYSKL the text
 * is built from ItemName and FlowNote, and only for those two codes does ShouldFetchFlowText
 * return true.
 */
using System;
using VELVITO.Library.Sale;

namespace VELVITO.Library.BELSADEX.Extensions
{
    public static class OrderOutFlowExtensions
    {
        const string DiscardingItemCode = "VYRAD";
        const string StoreOutItemCode = "VYSKL";

        public static string GetFullItemName(this OrderOutFlow orderOutFlow)
        {
            // The exception is thrown when orderOutFlow is null and also when its ItemCode is
            // null. For example, code VYSKL with ItemName "A" and FlowNote "B" gives "A: B".
            switch (orderOutFlow?.ItemCode ?? throw new ArgumentNullException(nameof(orderOutFlow)))
            {
                case DiscardingItemCode:
                case StoreOutItemCode:
                    return orderOutFlow.ItemName + ": " + orderOutFlow.FlowNote;
                default:
                    return orderOutFlow.ItemDescription;
            }
        }

        public static bool ShouldFetchFlowText(this OrderOutFlow orderOutFlow)
        {
            // Uses the same null check and the same two codes as GetFullItemName, so the two
            // methods stay consistent.
            switch (orderOutFlow?.ItemCode ?? throw new ArgumentNullException(nameof(orderOutFlow)))
            {
                case DiscardingItemCode:
                case StoreOutItemCode:
                    return true;
                default:
                    return false;
            }
        }

    }
}
