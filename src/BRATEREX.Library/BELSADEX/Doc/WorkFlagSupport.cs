namespace BRATEREX.Library.BELSADEX.Doc
{
    /// <summary>
    /// Reads and writes the work flag bits within a document's flag; the other bits stay as they are.
    /// </summary>
    public static class WorkFlagSupport
    {
        private const int WorkFlagMask = 0x1F;

        public static DocFlag GetWorkFlag(int flag)
        {
            return flag == int.MinValue ? DocFlag.dfUnknown : (DocFlag)(flag & WorkFlagMask);
        }

        public static int SetWorkFlag(int flag, DocFlag workFlag)
        {
            return ((flag == int.MinValue ? 0 : flag) & ~WorkFlagMask) | ((int)workFlag & WorkFlagMask);
        }
    }
}
