/*
 * Runs one stored-procedure call that makes a contact a partner of an owner, and returns the new
 * partner id. Execute fills a command with the seven input ids. When the code already runs on the
 * server, it calls DataPortalExecute in place; otherwise it sends the command through
 * DataPortal.Execute and keeps the returned copy. DataPortalExecute turns the command's properties
 * into a parameter map and replaces the IDPartner entry with a typed one. It then calls the
 * procedure and copies the value written into that entry back into IDPartner, which Execute
 * returns.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Contact
{
    /// <summary>
    /// Makes a contact a partner of an owner with the given business conditions (pPartnerInsert_I); returns IDPartner.
    /// </summary>
    [Serializable]
    public sealed class PartnerInsert : CommandBase<PartnerInsert>
    {
        /// <summary>
        /// Each input property has a private setter, so the values can only be set by the object
        /// initializer in Execute and then go along with the serializable command.
        /// </summary>
        private static readonly IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner);
        public int IDOwner { get => ReadProperty(IDOwnerProperty); private set => LoadProperty(IDOwnerProperty, value); }

        private static readonly IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
        public int IDContact { get => ReadProperty(IDContactProperty); private set => LoadProperty(IDContactProperty, value); }

        private static readonly IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType);
        public int IDObjectType { get => ReadProperty(IDObjectTypeProperty); private set => LoadProperty(IDObjectTypeProperty, value); }

        private static readonly IPropertyInfo<int> IDUserProperty = RegisterProperty<int>(p => p.IDUser);
        public int IDUser { get => ReadProperty(IDUserProperty); private set => LoadProperty(IDUserProperty, value); }

        private static readonly IPropertyInfo<int> IDCurrencyProperty = RegisterProperty<int>(p => p.IDCurrency);
        public int IDCurrency { get => ReadProperty(IDCurrencyProperty); private set => LoadProperty(IDCurrencyProperty, value); }

        private static readonly IPropertyInfo<int> IDPaymentTypeProperty = RegisterProperty<int>(p => p.IDPaymentType);
        public int IDPaymentType { get => ReadProperty(IDPaymentTypeProperty); private set => LoadProperty(IDPaymentTypeProperty, value); }

        private static readonly IPropertyInfo<int> IDPayTypeProperty = RegisterProperty<int>(p => p.IDPayType);
        public int IDPayType { get => ReadProperty(IDPayTypeProperty); private set => LoadProperty(IDPayTypeProperty, value); }

        private static readonly IPropertyInfo<int> IDPartnerProperty = RegisterProperty<int>(p => p.IDPartner);
        public int IDPartner { get => ReadProperty(IDPartnerProperty); private set => LoadProperty(IDPartnerProperty, value); }

        public static int Execute(int idOwner, int idContact, int idObjectType, int idUser, int idCurrency, int idPaymentType, int idPayType)
        {
            var cmd = new PartnerInsert
            {
                IDOwner = idOwner, IDContact = idContact, IDObjectType = idObjectType, IDUser = idUser,
                IDCurrency = idCurrency, IDPaymentType = idPaymentType, IDPayType = idPayType
            };
            // On the server the command runs on this instance. Elsewhere the portal returns a
            // different instance, so cmd is reassigned and IDPartner is read from the returned
            // one, not from the one built above.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
                cmd.DataPortalExecute();
            else
                cmd = DataPortal.Execute(cmd);
            return cmd.IDPartner;
        }

        /// <summary>
        /// With a private constructor, instances come only from Execute or from deserialization.
        /// </summary>
        private PartnerInsert() { }

        private PartnerInsert(SerializationInfo info, StreamingContext context) : base(info, context) { }

        protected override void DataPortalExecute()
        {
            var map = GetParameters();
            // GetParameters also yields IDPartner as a plain entry. It is removed and added again
            // under a key typed as int, the same form UpdateContact in Contact uses for its in/out
            // Version, and int.MinValue is the value sent in.
            map.Remove("IDPartner");
            map.Add(("IDPartner", typeof(int)), int.MinValue);
            ServiceProvider.GetService<IPersister>().Execute("pPartnerInsert_I", map);
            IDPartner = (int)map["IDPartner"];
        }
    }
}
