/*
 * Defines the catalog dial and its entries and loads the dial by code. Each entry carries an owner
 * id in addition to the base entry values. Get fetches in place on the server and goes through the
 * data portal anywhere else.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Item
{
    [Serializable]
    public class CatalogEntry : DialEntryBase<CatalogEntry>
    {
        private static readonly IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(c => c.IDOwner);

        public int IDOwner => ReadProperty(IDOwnerProperty);

        private CatalogEntry() { }
        private CatalogEntry(DataMap map) : base(map) { }
        private CatalogEntry(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The dial "CatalogDialX": item catalogs and their owners.
    /// </summary>
    [Serializable]
    public class CatalogDial : DialBase<CatalogDial, CatalogEntry>
    {
        /// <summary>
        /// On the server the dial is fetched in place; anywhere else the same Criteria goes through
        /// DataPortal.Fetch, so callers use one method on either side.
        /// </summary>
        public static CatalogDial Get(string code)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new CatalogDial();
                result.Fetch(new Criteria(code));
                return result;
            }
            return DataPortal.Fetch<CatalogDial>(new Criteria(code));
        }

        protected CatalogDial() { }
        protected CatalogDial(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
