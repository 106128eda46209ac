/*
 * Represents one B2B partner identifier attached to an object: its type and value, plus a
 * read-only state, version and type code. Instances are built from a DataMap via Get, which loads
 * the values and then marks the object old.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Transport;
using AvalancheX.Business;
using AvalancheX.Tools;
using AvalancheX.Business.FieldManager;
using VELVITO.Library.BELSADEX.Item;

namespace VELVITO.Library.BELSADEX.NIS
{
    [Serializable]
    public sealed class NDObjectB2BPartnerID : BusinessBase<NDObjectB2BPartnerID>
    {
        #region Property definitions
        /// <summary>
        /// IDObject is the only property with a setter, and that setter is internal, so code in
        /// this assembly can assign the owning object id.
        /// </summary>
        private static readonly IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject);
        public int IDObject
        {
            get { return ReadProperty(IDObjectProperty); }
            internal set { SetProperty(IDObjectProperty, value); }
        }
        /// <summary>
        /// IDState, Version and B2BPartnerTypeCode are registered with Insert(false) and
        /// Update(false) metadata, which sets them apart from the other three properties.
        /// </summary>
        private static readonly IPropertyInfo<int> IDStateProperty = RegisterProperty<int>(p => p.IDState, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public int IDState
        {
            get { return ReadProperty(IDStateProperty); }
        }
        private static readonly IPropertyInfo<int> VersionProperty = RegisterProperty<int>(p => p.Version, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public int Version
        {
            get { return ReadProperty(VersionProperty); }
        }
        private static readonly IPropertyInfo<int> IDB2BPartnerIDTypeProperty = RegisterProperty<int>(p => p.IDB2BPartnerIDType);
        public int IDB2BPartnerIDType
        {
            get { return ReadProperty(IDB2BPartnerIDTypeProperty); }
        }
        private static readonly IPropertyInfo<string> B2BPartnerTypeCodeProperty = RegisterProperty<string>(p => p.B2BPartnerTypeCode, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public string B2BPartnerTypeCode
        {
            get { return ReadProperty(B2BPartnerTypeCodeProperty); }
        }
        private static readonly IPropertyInfo<string> ValueProperty = RegisterProperty<string>(p => p.Value);
        public string Value
        {
            get { return ReadProperty(ValueProperty); }
        }
        #endregion

        #region Server-side code

        /// <summary>
        /// Outside serialization, Get(DataMap) is the only way to build an instance.
        /// </summary>
        private NDObjectB2BPartnerID() { }

        internal static NDObjectB2BPartnerID Get(DataMap map)
        {
            return new NDObjectB2BPartnerID(map);
        }

        private NDObjectB2BPartnerID(DataMap map)
        {
            Fetch(map);
        }

        private NDObjectB2BPartnerID(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// MarkOld runs after FetchValues, so whatever state it sets is the state the object holds
        /// once loading ends; swapping the two would let the load follow that marking.
        /// </summary>
        private void Fetch(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }
        #endregion
    }
}
