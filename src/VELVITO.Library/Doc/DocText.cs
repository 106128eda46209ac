/*
 * Holds the texts of a document, one DocText per text type, and writes them with the document's
 * id. DocTextCollection.Get first builds one blank text per requested type. It then loads each
 * stored row from pDocText_S into the text of its type, adding a text for any type that was not
 * requested. Update on the collection passes the document id down to every text. Each text writes
 * itself through pDocText_IU only when changed, and then counts as stored.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;

namespace VELVITO.Library.Doc
{
    /// <summary>A text of a document by type (10010 note, 10040 vehicle state, 10050 repair, 10060 damage).</summary>
    [Serializable]
    public sealed class DocText : BusinessBase<DocText>
    {
        private static IPropertyInfo<int> IDTextTypeProperty = RegisterProperty<int>(p => p.IDTextType);
        public int IDTextType => ReadProperty(IDTextTypeProperty);

        private static IPropertyInfo<string> TextProperty = RegisterProperty<string>(p => p.Text, null, string.Empty);
        public string Text
        {
            get => ReadProperty(TextProperty);
            set => SetProperty(TextProperty, value);
        }

        internal static DocText New(int idTextType)
        {
            var t = new DocText();
            t.LoadProperty(IDTextTypeProperty, idTextType);
            return t;
        }

        internal void Load(DataMap row)
        {
            FetchValues(row);
            MarkOld();
        }

        /// <summary>
        /// Does nothing for an unchanged text. Otherwise it writes the text's values plus the given
        /// IDDoc, which DocText does not hold itself, then marks the text stored, so a second call
        /// writes nothing until the text changes again.
        /// </summary>
        internal void Update(int idDoc)
        {
            if (!IsDirty) return;
            Update("pDocText_IU", new DataMap { { "IDDoc", idDoc } });
            MarkOld();
        }

        private DocText() { }
        private DocText(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public sealed class DocTextCollection : BusinessListBase<DocTextCollection, DocText>
    {
        public new bool IsReadOnly
        {
            get => base.IsReadOnly;
            // Applies the flag to every text in the list at this moment; a text added later, for
            // example by SetDocText, keeps its own read-only state.
            set { base.IsReadOnly = value; foreach (var t in this) t.IsReadOnly = value; }
        }

        /// <summary>
        /// Changes the first text of the type, or appends a new text when none exists: on a list of
        /// types 10010 and 10040, SetDocText(10060, s) adds a third text.
        /// </summary>
        public void SetDocText(int idTextType, string text)
        {
            DocText t = this.FirstOrDefault(i => i.IDTextType == idTextType);
            if (t == null) Add(t = DocText.New(idTextType));
            t.Text = text;
        }

        /// <summary>One text of each given type; the stored ones are loaded into them.</summary>
        internal static DocTextCollection New(params int[] idTextTypes)
        {
            var c = new DocTextCollection();
            foreach (int idTextType in idTextTypes) c.Add(DocText.New(idTextType));
            return c;
        }

        internal static DocTextCollection Get(int idDoc, params int[] idTextTypes)
        {
            // Seeds one blank text per requested type, so every requested type is present even
            // when no row is stored for it.
            var c = New(idTextTypes);
            foreach (var row in AvalancheX.Services.ServiceProvider.GetService<IPersister>().Fetch(null, "pDocText_S", -1, new DataMap { { "IDDoc", idDoc } }))
            {
                int idTextType = Convert.ToInt32(row["IDTextType"]);
                // A row of a requested type fills the seeded text, and a row of any other type
                // gets a new text appended. If a type was requested twice, only the first of the
                // two texts is filled.
                DocText t = c.FirstOrDefault(i => i.IDTextType == idTextType);
                if (t == null) c.Add(t = DocText.New(idTextType));
                t.Load(row);
            }
            return c;
        }

        internal void Update(int idDoc)
        {
            foreach (var t in this) t.Update(idDoc);
        }

        private DocTextCollection() { }
    }
}
