/*
 * Reads the dial ContactWebShopSettingDialX of web shops. Each entry adds a logo, held both as a
 * string and as bytes, to the base entry fields. Get fetches the named dial in process on the
 * server and through DataPortal.Fetch elsewhere. All constructors are private, so Get is the only
 * public way to obtain a dial.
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
    /// <summary>
    /// A web shop: its name and logo (as a URL and as image bytes).
    /// </summary>
    [Serializable]
    public sealed class ContactWebShopSettingEntry : DialEntryBase<ContactWebShopSettingEntry>
    {
        private static readonly IPropertyInfo<string> LogoProperty = RegisterProperty<string>(p => p.Logo);
        public string Logo => ReadProperty(LogoProperty);

        private static readonly IPropertyInfo<byte[]> LogoBinProperty = RegisterProperty<byte[]>(p => p.LogoBin);
        /// <summary>
        /// Getter only; the bytes come from the loaded row.
        /// </summary>
        public byte[] LogoBin => ReadProperty(LogoBinProperty);

        private ContactWebShopSettingEntry() { }
        private ContactWebShopSettingEntry(DataMap map) : base(map) { }
        private ContactWebShopSettingEntry(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The web shops ("ContactWebShopSettingDialX"), by ID.
    /// </summary>
    [Serializable]
    public sealed class ContactWebShopSettingDial : DialBase<ContactWebShopSettingDial, ContactWebShopSettingEntry>
    {
        public static ContactWebShopSettingDial Get(string code)
        {
            // On the server the dial is filled in process; elsewhere DataPortal.Fetch carries the
            // same Criteria.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var dial = new ContactWebShopSettingDial();
                dial.Fetch(new Criteria(code));
                return dial;
            }
            return DataPortal.Fetch<ContactWebShopSettingDial>(new Criteria(code));
        }

        /// <summary>
        /// The private constructors keep creation inside Get and deserialization.
        /// </summary>
        private ContactWebShopSettingDial() { }
        private ContactWebShopSettingDial(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
