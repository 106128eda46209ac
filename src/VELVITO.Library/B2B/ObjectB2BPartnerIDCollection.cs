/*
 * Loads external partner ids of objects. Get packs the filter rules, select mode and exact flag
 * into a Criteria. On the server it fills a new collection in process; elsewhere DataPortal.Fetch
 * carries the Criteria and ends in DataPortalFetch. Both paths reach the same private Fetch, which
 * calls pObjectB2BPartnerID_S once per rule and turns each row into an ObjectB2BPartnerID with
 * getter-only properties. The supportPaging argument is accepted but does not reach the Criteria,
 * so every fetch reads the whole result.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.B2B
{
    /// <summary>
    /// An external (B2B partner) id of an object.
    /// </summary>
    [Serializable]
    public class ObjectB2BPartnerID : BusinessBase<ObjectB2BPartnerID>
    {
        private static readonly IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject);
        private static readonly IPropertyInfo<string> B2BPartnerTypeCodeProperty = RegisterProperty<string>(p => p.B2BPartnerTypeCode);
        private static readonly IPropertyInfo<string> ValueProperty = RegisterProperty<string>(p => p.Value);

        public int IDObject => ReadProperty(IDObjectProperty);
        public string B2BPartnerTypeCode => ReadProperty(B2BPartnerTypeCodeProperty);
        public string Value => ReadProperty(ValueProperty);

        /// <summary>
        /// Builds an item from one result row; MarkOld marks it as loaded rather than new.
        /// </summary>
        internal static ObjectB2BPartnerID Get(DataMap map)
        {
            var result = new ObjectB2BPartnerID();
            result.FetchValues(map);
            result.MarkOld();
            return result;
        }

        private ObjectB2BPartnerID() { }
        private ObjectB2BPartnerID(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// External ids by filter rules of (type code, value): the value is the external id (B2BPartnerID) or the
    /// object id (ObjectID, ByVOIS), matched whole or as a prefix.
    /// </summary>
    [Serializable]
    public class ObjectB2BPartnerIDCollection : BusinessListBase<ObjectB2BPartnerIDCollection, ObjectB2BPartnerID>
    {
        /// <summary>
        /// Carries the fetch arguments and is marked Serializable so that it can be passed through
        /// DataPortal.Fetch.
        /// </summary>
        [Serializable]
        private class Criteria : CriteriaBase<Criteria>
        {
            public List<Tuple<string, string>> FilterRules { get; }
            public ObjectB2BPartnerIDSelectMode SelectMode { get; }
            public bool ExactFilterRule { get; }

            public Criteria(List<Tuple<string, string>> filterRules, ObjectB2BPartnerIDSelectMode selectMode, bool exactFilterRule)
            {
                FilterRules = filterRules;
                SelectMode = selectMode;
                ExactFilterRule = exactFilterRule;
            }
        }

        /// <summary>
        /// supportPaging lets the host page a long result; this fetch reads it whole.
        /// </summary>
        public static ObjectB2BPartnerIDCollection Get(List<Tuple<string, string>> filterRules, ObjectB2BPartnerIDSelectMode selectMode, bool exactFilterRule = true, bool supportPaging = false)
        {
            var criteria = new Criteria(filterRules, selectMode, exactFilterRule);
            // On the server the collection is filled directly, without the data portal round trip.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new ObjectB2BPartnerIDCollection();
                result.Fetch(criteria);
                return result;
            }
            return DataPortal.Fetch<ObjectB2BPartnerIDCollection>(criteria);
        }

        private void Fetch(Criteria criteria)
        {
            // Each rule is sent as its own stored procedure call with the same select mode and
            // exact flag. An empty rule list makes no call, and a null list throws when the loop
            // starts.
            foreach (var rule in criteria.FilterRules)
                Fetch("pObjectB2BPartnerID_S", new DataMap().Add("Code", rule.Item1).Add("Value", rule.Item2)
                    .Add("SelectMode", criteria.SelectMode.ToString()).Add("ExactFilterRule", criteria.ExactFilterRule), ObjectB2BPartnerID.Get);
        }

        /// <summary>
        /// The data portal calls this off the client; it only unwraps the Criteria and runs the
        /// same fetch as the server path.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        private ObjectB2BPartnerIDCollection() { }
        private ObjectB2BPartnerIDCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
