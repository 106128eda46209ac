/*
 * Reads the dial ContactOwnerInfoDialX of owners with their currency ids. Get fetches the named
 * dial in process on the server and through DataPortal.Fetch elsewhere; each entry adds a
 * read-only IDCurrency to the base entry's fields.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Contact
{
    [Serializable]
    public class ContactOwnerInfoEntry : DialEntryBase<ContactOwnerInfoEntry>
    {
        private static readonly IPropertyInfo<int> IDCurrencyProperty = RegisterProperty<int>(c => c.IDCurrency);

        /// <summary>
        /// Getter only; the value comes from the loaded row.
        /// </summary>
        public int IDCurrency => ReadProperty(IDCurrencyProperty);

        private ContactOwnerInfoEntry() { }
        private ContactOwnerInfoEntry(DataMap map) : base(map) { }
        private ContactOwnerInfoEntry(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The dial "ContactOwnerInfoDialX": owners (contacts of type 1001) and their currency.
    /// </summary>
    [Serializable]
    public class ContactOwnerInfoDial : DialBase<ContactOwnerInfoDial, ContactOwnerInfoEntry>
    {
        public static ContactOwnerInfoDial Get(string code)
        {
            // On the server Fetch runs in process; elsewhere DataPortal.Fetch carries the same
            // Criteria.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new ContactOwnerInfoDial();
                result.Fetch(new Criteria(code));
                return result;
            }
            return DataPortal.Fetch<ContactOwnerInfoDial>(new Criteria(code));
        }

        /// <summary>
        /// The constructors are protected, so outside code gets a dial only through Get or a
        /// subclass.
        /// </summary>
        protected ContactOwnerInfoDial() { }
        protected ContactOwnerInfoDial(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
