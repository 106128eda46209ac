/*
 * Holds the criteria for loading a company contact: the contact id, a B2B flag and an owner id.
 * Each value is kept in a registered property with a private setter, so it can only be set by the
 * constructors.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;

namespace VELVITO.Library.Contact
{
    public static class ContactCompany
    {
        /// <summary>Loads a company by IDContact; the owner picks the partner roles shown.</summary>
        [Serializable]
        public sealed class FetchCriteria : CriteriaBase<FetchCriteria>
        {
            private static readonly IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
            /// <summary>
            /// LoadProperty is called only from the constructor, so the values are fixed once the
            /// criteria exist.
            /// </summary>
            public int IDContact { get => ReadProperty(IDContactProperty); private set => LoadProperty(IDContactProperty, value); }

            private static readonly IPropertyInfo<bool> ForB2BProperty = RegisterProperty<bool>(p => p.ForB2B);
            public bool ForB2B { get => ReadProperty(ForB2BProperty); private set => LoadProperty(ForB2BProperty, value); }

            private static readonly IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner);
            public int IDOwner { get => ReadProperty(IDOwnerProperty); private set => LoadProperty(IDOwnerProperty, value); }

            /// <summary>
            /// The short form passes ForB2B false and int.MinValue as the owner id.
            /// </summary>
            public FetchCriteria(int idContact) : this(idContact, false, int.MinValue) { }

            public FetchCriteria(int idContact, bool forB2B, int idOwner)
            {
                IDContact = idContact;
                ForB2B = forB2B;
                IDOwner = idOwner;
            }

            /// <summary>
            /// Used when serialized criteria are rebuilt.
            /// </summary>
            private FetchCriteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }
    }
}
