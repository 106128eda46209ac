/*
 * Reads and changes single bits of a document's Flag, treating int.MinValue as no flag set; a
 * target that is not a Doc makes the cast throw.
 */
namespace VELVITO.Library.Doc
{
    /// <summary>Bits of a document's flag (ObjectFlag.Flag).</summary>
    public static class ObjectFlagSupport
    {
        public static bool Check(object target, int bit)
        {
            int flag = ((Doc)target).Flag;
            return flag != int.MinValue && (flag & bit) != 0;
        }

        public static void Set(object target, int bit, bool value)
        {
            Doc doc = (Doc)target;
            // An unset flag starts from 0: with flag 1, setting bit 4 gives 5, and clearing bit 1
            // then gives 4.
            int flag = doc.Flag == int.MinValue ? 0 : doc.Flag;
            doc.Flag = value ? flag | bit : flag & ~bit;
        }
    }
}
