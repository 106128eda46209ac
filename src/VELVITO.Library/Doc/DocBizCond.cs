using System;

namespace VELVITO.Library.Doc
{
    /// <summary>The business conditions of a document: the customer's partner, ordering type and currency.</summary>
    [Serializable]
    public sealed class DocBizCond
    {
        public int IDContactPartner { get; private set; }
        public int IDOrderingType { get; private set; }
        public int IDCurrency { get; private set; }

        public static DocBizCond New(int idContactPartner, int idOrderingType, int idCurrency)
            => new DocBizCond { IDContactPartner = idContactPartner, IDOrderingType = idOrderingType, IDCurrency = idCurrency };
    }
}
