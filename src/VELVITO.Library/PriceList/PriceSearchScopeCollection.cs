/*
 * Defines the search inputs besides the item parameters: the scope contacts with their weights,
 * read from fetched rows, and the contact roles, built from (role, contact) pairs. Every object is
 * marked old as soon as it is built, so none counts as new or changed. The constructors are
 * private, and outside code gets the collections through New.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;

namespace VELVITO.Library.PriceList
{
    /// <summary>
    /// A contact whose price lists are searched; the lowest weight is the most specific one.
    /// </summary>
    [Serializable]
    public class PriceSearchScope : BusinessBase<PriceSearchScope>
    {
        static readonly IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
        static readonly IPropertyInfo<int> ContactWeightProperty = RegisterProperty<int>(p => p.ContactWeight);

        public int IDContact { get { return ReadProperty(IDContactProperty); } }
        public int ContactWeight { get { return ReadProperty(ContactWeightProperty); } }

        internal static PriceSearchScope Get(DataMap map)
        {
            var result = new PriceSearchScope();
            // Loads the row's values, then marks the scope old so it is neither new nor dirty.
            result.FetchValues(map);
            result.MarkOld();
            return result;
        }

        PriceSearchScope() { }
        PriceSearchScope(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// PriceSearch.SearchScopeForContact fills one of these for each contact.
    /// </summary>
    [Serializable]
    public class PriceSearchScopeCollection : BusinessListBase<PriceSearchScopeCollection, PriceSearchScope>
    {
        internal static PriceSearchScopeCollection New()
        {
            return new PriceSearchScopeCollection();
        }

        PriceSearchScopeCollection() { }
        PriceSearchScopeCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// A contact in a price list contact role (20 partner, 30 supplier, 40 mediator).
    /// </summary>
    [Serializable]
    public class PriceSearchContactRole : BusinessBase<PriceSearchContactRole>
    {
        static readonly IPropertyInfo<int> IDPriceListContactRoleProperty = RegisterProperty<int>(p => p.IDPriceListContactRole);
        static readonly IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);

        public int IDPriceListContactRole { get { return ReadProperty(IDPriceListContactRoleProperty); } }
        public int IDContact { get { return ReadProperty(IDContactProperty); } }

        internal static PriceSearchContactRole Get(int idPriceListContactRole, int idContact)
        {
            var result = new PriceSearchContactRole();
            // Both values are loaded rather than set, and the role is then marked old, so a role
            // built in memory is clean.
            result.LoadProperty(IDPriceListContactRoleProperty, idPriceListContactRole);
            result.LoadProperty(IDContactProperty, idContact);
            result.MarkOld();
            return result;
        }

        PriceSearchContactRole() { }
        PriceSearchContactRole(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Holds the contact roles passed to a price search.
    /// </summary>
    [Serializable]
    public class PriceSearchContactRoleCollection : BusinessListBase<PriceSearchContactRoleCollection, PriceSearchContactRole>
    {
        public static PriceSearchContactRoleCollection New(params Tuple<int, int>[] roleContacts)
        {
            var result = new PriceSearchContactRoleCollection();
            foreach (var p in roleContacts)
                if (p.Item2 != int.MinValue)
                    result.Add(PriceSearchContactRole.Get(p.Item1, p.Item2));
            return result;
        }

        PriceSearchContactRoleCollection() { }
        PriceSearchContactRoleCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
