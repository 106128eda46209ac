namespace VELVITO.Library.Doc
{
    /// <summary>Bits of a document's flag (ObjectFlag.Flag).</summary>
    public static class ObjectFlagSupport
    {
        public static bool Check(object obj, int bit)
        {
            int flag = ((Doc)obj).Flag;
            return flag != int.MinValue && (flag & bit) != 0;
        }

        public static void Set(object obj, int bit, bool value)
        {
            Doc doc = (Doc)obj;
            int flag = doc.Flag == int.MinValue ? 0 : doc.Flag;
            doc.Flag = value ? flag | bit : flag & ~bit;
        }
    }
}
