using System;

namespace BRATEREX.Library.BELSADEX.Doc
{
    /// <summary>
    /// Work flag bits of a document's flag.
    /// </summary>
    [Flags]
    public enum DocFlag
    {
        dfUnknown = 0,
        dfWorkInitial = 0x1,
        dfWorkStart = 0x2,
        dfWorkOnHold = 0x4,
        dfWorkInRepair = 0x8,
        dfWorkFinished = 0x10
    }
}
