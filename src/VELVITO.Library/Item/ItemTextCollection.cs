/*
 * Loads an item's texts in one language from pItemText_S and writes back the changed ones. The
 * collection keeps the item and language ids it was fetched for. Update passes both ids to each
 * ItemText, which writes its type and text through pItemText_IU only when the text changed.
 * PerexText picks the text of type 1 out of the list.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Item
{
    /// <summary>
    /// A text of an item in a language, by text type (1: perex).
    /// </summary>
    [Serializable]
    public class ItemText : BusinessBase<ItemText>
    {
        private static readonly IPropertyInfo<int> IDTextTypeProperty = RegisterProperty<int>(p => p.IDTextType);
        private static readonly IPropertyInfo<string> TextProperty = RegisterProperty<string>(p => p.Text);

        public int IDTextType => ReadProperty(IDTextTypeProperty);

        public string Text
        {
            get => ReadProperty(TextProperty);
            set => SetProperty(TextProperty, value);
        }

        internal static ItemText Get(DataMap map)
        {
            var result = new ItemText();
            result.FetchValues(map);
            result.MarkOld();
            return result;
        }

        /// <summary>
        /// Skips an unchanged text; the item and language ids come from the collection, not from
        /// the text.
        /// </summary>
        internal void Update(int idItem, int idLanguage)
        {
            if (!IsDirty)
                return;
            ServiceProvider.GetService<IPersister>().Execute("pItemText_IU", new DataMap().Add("IDItem", idItem).Add("IDLanguage", idLanguage).Add("IDTextType", IDTextType).Add("Text", Text));
            MarkOld();
        }

        private ItemText() { }
        private ItemText(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The texts of an item in a language (pItemText_S), one of each text type.
    /// </summary>
    [Serializable]
    public class ItemTextCollection : BusinessListBase<ItemTextCollection, ItemText>
    {
        public const int PerexTextType = 1;

        [Serializable]
        private class Criteria : CriteriaBase<Criteria>
        {
            public int IDItem { get; }
            public int IDLanguage { get; }
            public Criteria(int idItem, int idLanguage) { IDItem = idItem; IDLanguage = idLanguage; }
        }

        /// <summary>
        /// IDItem is settable while IDLanguage is not, so Update can be pointed at another item but
        /// never at another language.
        /// </summary>
        public int IDItem { get; set; }
        public int IDLanguage { get; private set; }

        /// <summary>
        /// Null when the list holds no text of type 1, for example when nothing is stored for that
        /// item in that language.
        /// </summary>
        public string PerexText => this.FirstOrDefault(t => t.IDTextType == PerexTextType)?.Text;

        public static Task<ItemTextCollection> GetAsync(int idItem, int idLanguage)
        {
            return GetAsync(idItem, false, idLanguage);
        }

        /// <summary>
        /// Runs the synchronous DataPortal.Fetch on the thread pool, then applies isReadOnly to the
        /// list and to each text it holds at that moment; texts added afterwards keep their own
        /// state.
        /// </summary>
        public static Task<ItemTextCollection> GetAsync(int idItem, bool isReadOnly, int idLanguage)
        {
            return Task.Run(() =>
            {
                var result = DataPortal.Fetch<ItemTextCollection>(new Criteria(idItem, idLanguage));
                result.IsReadOnly = isReadOnly;
                foreach (var text in result)
                    text.IsReadOnly = isReadOnly;
                return result;
            });
        }

        protected override void DataPortalFetch(object criteria)
        {
            var c = (Criteria)criteria;
            IDItem = c.IDItem;
            // Both ids are kept before fetching so that Update writes under the same item and
            // language.
            IDLanguage = c.IDLanguage;
            Fetch("pItemText_S", new DataMap().Add("IDItem", c.IDItem).Add("IDLanguage", c.IDLanguage), ItemText.Get);
        }

        public void Update()
        {
            foreach (var text in this)
                text.Update(IDItem, IDLanguage);
        }

        private ItemTextCollection() { }
        private ItemTextCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
