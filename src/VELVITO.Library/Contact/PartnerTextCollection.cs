/*
 * Reads the texts of one contact and writes back only those that changed. Get stores the contact
 * id and loads the rows from pPartnerText_S directly, without going through DataPortal. Update
 * calls pPartnerText_IU once for each dirty text, sending that id, the text type, the text and the
 * current user, and then marks the text saved. The write-only IDContact setter lets the id used by
 * Update be changed after loading.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;

namespace VELVITO.Library.Contact
{
    /// <summary>The texts of a partner contact, one for each partner text type.</summary>
    [Serializable]
    public sealed class PartnerTextCollection : BusinessListBase<PartnerTextCollection, PartnerText>
    {
        private int _idContact;

        private PartnerTextCollection() { }
        private PartnerTextCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public static PartnerTextCollection Get(int idContact)
        {
            var list = new PartnerTextCollection { _idContact = idContact };
            list.Fetch("pPartnerText_S", new DataMap { { "IDContact", idContact } }, PartnerText.Get, -1);
            return list;
        }

        public int IDContact { set => _idContact = value; }

        /// <summary>Writes the changed texts (pPartnerText_IU).</summary>
        public void Update()
        {
            foreach (var t in this)
            {
                // Clean texts are skipped, so an Update with no edits makes no calls at all.
                if (!t.IsDirty) continue;
                ServiceProvider.GetService<IPersister>().Execute("pPartnerText_IU", new DataMap(4)
                {
                    { "IDContact", _idContact },
                    { "IDTextType", t.IDTextType },
                    { "Text", t.Text },
                    { "IDUser", ApplicationContext.User.Identity.IDUser }
                });
                // A text is marked only after its own call returns. If a call throws, the texts
                // already written stay saved and the rest stay dirty for the next Update.
                t.Saved();
            }
        }
    }

    [Serializable]
    public sealed class PartnerText : BusinessBase<PartnerText>
    {
        private static readonly IPropertyInfo<int> IDTextTypeProperty = RegisterProperty<int>(p => p.IDTextType);
        public int IDTextType => ReadProperty(IDTextTypeProperty);

        private static readonly IPropertyInfo<string> TextProperty = RegisterProperty<string>(p => p.Text);
        public string Text
        {
            get => ReadProperty(TextProperty);
            set => SetProperty(TextProperty, value);
        }

        private PartnerText() { }
        private PartnerText(SerializationInfo info, StreamingContext context) : base(info, context) { }

        internal static PartnerText Get(DataMap row)
        {
            var t = new PartnerText();
            t.FetchValues(row);
            t.MarkOld();
            return t;
        }

        internal void Saved() => MarkOld();
    }
}
