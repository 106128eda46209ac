namespace VELVITO.Library
{
    /// <summary>
    /// How a linked item's amount follows its main item's: added to it (Plus) or taken from it (Minus).
    /// </summary>
    public enum FlowAmountLinkType
    {
        Plus = 1,
        Minus = 2
    }
}
