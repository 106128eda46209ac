/*
 * Holds a document's extra numbers, one child per number type, each saved with pDocNumber_IU only
 * when changed. The collection is first filled with an empty number for each requested type. Rows
 * from pDocNumber_S are then loaded into the matching entries, so every requested type is present
 * even when nothing is stored for it.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;

namespace VELVITO.Library.Doc
{
    /// <summary>A further number of a document by type (10090 insurance number).</summary>
    [Serializable]
    public sealed class DocNumber : BusinessBase<DocNumber>
    {
        private static IPropertyInfo<int> IDDocNumberTypeProperty = RegisterProperty<int>(p => p.IDDocNumberType);
        public int IDDocNumberType => ReadProperty(IDDocNumberTypeProperty);

        /// <summary>
        /// Defaults to an empty string, so a number with no stored row reads as "" rather than
        /// null.
        /// </summary>
        private static IPropertyInfo<string> NumberProperty = RegisterProperty<string>(p => p.Number, null, string.Empty);
        public string Number
        {
            get => ReadProperty(NumberProperty);
            set => SetProperty(NumberProperty, value);
        }

        internal static DocNumber New(int idDocNumberType)
        {
            var number = new DocNumber();
            number.LoadProperty(IDDocNumberTypeProperty, idDocNumberType);
            return number;
        }

        internal void Load(DataMap row)
        {
            FetchValues(row);
            // MarkOld after loading means values read from storage do not count as changes, and
            // Update skips them until the user edits them.
            MarkOld();
        }

        internal void Update(int idDoc)
        {
            // Clean numbers, including unedited empty ones from New, are not written.
            if (!IsDirty) return;
            Update("pDocNumber_IU", new DataMap { { "IDDoc", idDoc } });
            MarkOld();
        }

        private DocNumber() { }
        private DocNumber(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public sealed class DocNumberCollection : BusinessListBase<DocNumberCollection, DocNumber>
    {
        public new bool IsReadOnly
        {
            get => base.IsReadOnly;
            // Declared with new, so the loop reaches the numbers only when the property is set
            // through a DocNumberCollection reference.
            set { base.IsReadOnly = value; foreach (var t in this) t.IsReadOnly = value; }
        }

        /// <summary>One number of each given type; the stored ones are loaded into them.</summary>
        internal static DocNumberCollection New(params int[] idDocNumberTypes)
        {
            var c = new DocNumberCollection();
            foreach (int idDocNumberType in idDocNumberTypes) c.Add(DocNumber.New(idDocNumberType));
            return c;
        }

        internal static DocNumberCollection Get(int idDoc, params int[] idDocNumberTypes)
        {
            // Starts from one empty number per requested type. A stored row of a type not
            // requested is appended as an extra entry, so types {10090} with rows for 10090 and a
            // type 5 give two numbers. A second row of the same type loads into the same entry and
            // overwrites it.
            var c = New(idDocNumberTypes);
            foreach (var row in AvalancheX.Services.ServiceProvider.GetService<IPersister>().Fetch(null, "pDocNumber_S", -1, new DataMap { { "IDDoc", idDoc } }))
            {
                int idDocNumberType = Convert.ToInt32(row["IDDocNumberType"]);
                DocNumber number = c.FirstOrDefault(i => i.IDDocNumberType == idDocNumberType);
                if (number == null) c.Add(number = DocNumber.New(idDocNumberType));
                number.Load(row);
            }
            return c;
        }

        internal void Update(int idDoc)
        {
            foreach (var t in this) t.Update(idDoc);
        }

        private DocNumberCollection() { }
    }
}
