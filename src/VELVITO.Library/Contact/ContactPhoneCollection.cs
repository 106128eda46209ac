/*
 * Loads the phones of a contact through pContactPhone_S and lets callers read a number by its type
 * code. Get fills a new list row by row through ContactPhone.Get, which loads each row's values
 * and marks the phone old; New gives an empty list. Both factories are internal, so code outside
 * this assembly obtains the list only through the objects that own it.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;

namespace VELVITO.Library.Contact
{
    /// <summary>The phones of a contact (pContactPhone_S), read by type code ("LINE", "MOBILE").</summary>
    [Serializable]
    public sealed class ContactPhoneCollection : BusinessListBase<ContactPhoneCollection, ContactPhone>
    {
        /// <summary>
        /// The first phone with the code wins, and no match gives null; string == compares
        /// ordinally and is case-sensitive, so "mobile" does not match "MOBILE".
        /// </summary>
        public string this[string code] => this.FirstOrDefault(p => p.Code == code)?.Value;

        internal static ContactPhoneCollection New() => new ContactPhoneCollection();

        internal static ContactPhoneCollection Get(int idContact)
        {
            var result = new ContactPhoneCollection();
            result.Fetch("pContactPhone_S", new DataMap { { "IDContact", idContact } }, ContactPhone.Get);
            return result;
        }

        private ContactPhoneCollection() { }

        private ContactPhoneCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public sealed class ContactPhone : BusinessBase<ContactPhone>
    {
        private static readonly IPropertyInfo<string> CodeProperty = RegisterProperty<string>(p => p.Code);
        public string Code => ReadProperty(CodeProperty);

        private static readonly IPropertyInfo<string> ValueProperty = RegisterProperty<string>(p => p.Value);
        public string Value => ReadProperty(ValueProperty);

        internal static ContactPhone Get(DataMap map) => new ContactPhone(map);

        private ContactPhone(DataMap map)
        {
            FetchValues(map);
            // MarkOld follows FetchValues so that a loaded phone counts as an existing row.
            MarkOld();
        }

        private ContactPhone(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
