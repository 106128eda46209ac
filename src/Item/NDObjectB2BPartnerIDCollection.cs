/*
 * Loads the partner-ID records for a set of objects through a stored procedure and lets callers
 * find one record by ID type and value. The static Get and GetAsync methods turn a list of
 * code/value pairs into an XML string and wrap it in a Criteria. The Criteria reaches Fetch either
 * directly on the server or through DataPortal and DataPortalFetch. Fetch also stores the
 * ValidateUnique flag, which the lazily built lookup index reads on the first GetByValue call.
 * IDObject and that flag survive serialization through OnGetState and OnSetState, but the index
 * does not.
 */
namespace VELVITO.Library.BELSADEX.Item {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;
	using System.Threading.Tasks;
	using System.Xml.Linq;
	using AvalancheX;
	using AvalancheX.Business;
	using AvalancheX.Business.FieldManager;
	using AvalancheX.Components;
	using AvalancheX.Data;
	using AvalancheX.Serialization;
	using AvalancheX.Transport.Client;
	using VELVITO.Library.B2B;
	using VELVITO.Library.BELSADEX.NIS;

	[Serializable]
	public sealed class NDObjectB2BPartnerIDCollection : BusinessListBase<NDObjectB2BPartnerIDCollection, NDObjectB2BPartnerID> {
		/// <summary>
		/// int.MinValue is the starting "not set" value for the owning object's ID.
		/// </summary>
		private int _idObject = int.MinValue;
		private bool _validateUnique;
		/// <summary>
		/// The index is not serialized, so after deserialization it is null and is rebuilt on the
		/// next lookup; once built, later lookups reuse it as it is.
		/// </summary>
		[NonSerialized]
		private Dictionary<int, Dictionary<string, NDObjectB2BPartnerID>> _index;

		public int IDObject {
			get { return _idObject; }
			set {
				// Children are updated only when the value actually changes, and each child in the
				// list then gets the new ID.
				if (!_idObject.Equals(value)) {
					_idObject = value;
					foreach (NDObjectB2BPartnerID child in this)
						child.IDObject = _idObject;
				}
			}
		}

		public NDObjectB2BPartnerID GetByValue(string b2bPartnerIDTypeCode, string value) {
			if (String.IsNullOrEmpty(b2bPartnerIDTypeCode))
				throw new ArgumentException("b2bPartnerIDTypeCode");
			// Turns the type code into its numeric ID by finding the entry whose Code matches in
			// the B2BPartnerIDTypeX dial and casting its Value to int.
			int idB2BPartnerIDType = (int)ToolSupport.GetDial("B2BPartnerIDTypeX").GetEntry("Code", b2bPartnerIDTypeCode).Value;
			return GetByValue(idB2BPartnerIDType, value);
		}

		public NDObjectB2BPartnerID GetByValue(int idB2BPartnerIDType, string value) {
			// int.MinValue and an empty value are rejected up front; an unknown type or value is
			// not an error and returns null.
			if (idB2BPartnerIDType == int.MinValue)
				throw new ArgumentException("idB2BPartnerIDType");
			if (String.IsNullOrEmpty(value))
				throw new ArgumentException("value");
			NDObjectB2BPartnerID item = null;
			EnsureIndex();
			if (_index.ContainsKey(idB2BPartnerIDType))
				_index[idB2BPartnerIDType].TryGetValue(value, out item);
			return item;
		}

		private void EnsureIndex() {
			if (_index != null)
				return;
			// Creates one empty inner dictionary per distinct ID type in the list; a type whose
			// items all have empty values keeps that empty dictionary.
			_index = this.Select(o => o.IDB2BPartnerIDType).Distinct().ToDictionary(k => k, v => new Dictionary<string, NDObjectB2BPartnerID>());
			var idIndexTypes = _index.Keys.ToArray();
			for (int i = 0; i < idIndexTypes.Length; i++) {
				int idIndexType = idIndexTypes[i];
				// Items with a null or empty Value are left out of the index, so they can never be
				// found, which matches GetByValue rejecting empty values.
				var indexItems = this.Where(o => o.IDB2BPartnerIDType == idIndexType && !String.IsNullOrEmpty(o.Value));
				// With uniqueness off, duplicates are resolved by keeping the item with the
				// highest IDObject; for example, value "A" on objects 10 and 12 resolves to object
				// 12.
				if (_validateUnique) {
					// For example, if type 3 has "A" on objects 10 and 12 and "B" on object 15,
					// this yields 10 and 12, and the exception names both IDs and type 3.
					var duplIDObjects = indexItems.GroupBy(o => o.Value).Where(g => g.Count() > 1).SelectMany(g => g).Select(o => o.IDObject);
					if (duplIDObjects.Count() > 0)
						throw new Exception(String.Format("Objekty ID {0} nemají unikátní cizí klíč typu {1}, zkontrolujte záznamy v NDObjectB2BPartnerID.", String.Join(",", duplIDObjects), idIndexType));
					// ToDictionary cannot hit a duplicate key here, because any duplicates have
					// already thrown.
					_index[idIndexType] = indexItems.ToDictionary(k => k.Value, v => v);
				}
				else
					_index[idIndexType] = indexItems.GroupBy(o => o.Value).ToDictionary(k => k.Key, v => v.OrderByDescending(p => p.IDObject).First());
			}
		}

		public static NDObjectB2BPartnerIDCollection Get(List<Tuple<string,string>> b2bPartnerObjectIDs, ObjectB2BPartnerIDSelectMode selectMode, bool includeDeleted = false, bool validateUnique = true) {
			if (b2bPartnerObjectIDs == null)
				throw new ArgumentNullException("b2bPartnerObjectIDs");
			// Only a null list is rejected; the list's elements are written into the XML
			// unchecked.
			return Get(GetB2BPartnerObjectIDsXml(b2bPartnerObjectIDs, selectMode).ToString(), selectMode, includeDeleted, validateUnique);
		}

		public static NDObjectB2BPartnerIDCollection Get(string b2bPartnerObjectIDsXml, ObjectB2BPartnerIDSelectMode selectMode, bool includeDeleted = false, bool validateUnique = true) {
			return Get(new Criteria(b2bPartnerObjectIDsXml, selectMode, includeDeleted, validateUnique));
		}

		private static NDObjectB2BPartnerIDCollection Get(Criteria criteria) {
			// On the server the list is fetched in-process, skipping the portal round trip.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server) {
				NDObjectB2BPartnerIDCollection itemList = new NDObjectB2BPartnerIDCollection();
				itemList.Fetch(criteria);
				return itemList;
			}
			else
				return DataPortal.Fetch<NDObjectB2BPartnerIDCollection>(criteria);
		}

		public static Task<NDObjectB2BPartnerIDCollection> GetAsync(List<Tuple<string, string>> b2bPartnerObjectIDs, ObjectB2BPartnerIDSelectMode selectMode, bool includeDeleted = false, bool validateUnique = true) {
			if (b2bPartnerObjectIDs == null)
				throw new ArgumentNullException("b2bPartnerObjectIDs");
			return GetAsync(GetB2BPartnerObjectIDsXml(b2bPartnerObjectIDs, selectMode).ToString(), selectMode, includeDeleted, validateUnique);
		}

		public static Task<NDObjectB2BPartnerIDCollection> GetAsync(string b2bPartnerObjectIDsXml, ObjectB2BPartnerIDSelectMode selectMode, bool includeDeleted = false, bool validateUnique = true) {
			// The async path always goes through DataPortal, wherever the code is running.
			return DataPortal.FetchAsync<NDObjectB2BPartnerIDCollection>(new Criteria(b2bPartnerObjectIDsXml, selectMode, includeDeleted, validateUnique));
		}

		private static XDocument GetB2BPartnerObjectIDsXml(List<Tuple<string, string>> b2bPartnerObjectIDs, ObjectB2BPartnerIDSelectMode selectMode) {
			XDocument xDoc = new XDocument(new XElement("B2BPartnerIDList"));
			// Item1 becomes Code and Item2 becomes Value, and only the element name depends on the
			// mode; any other mode leaves an empty B2BPartnerIDList root.
			switch (selectMode) {
				case ObjectB2BPartnerIDSelectMode.B2BPartnerID:
					xDoc.Root.Add(b2bPartnerObjectIDs.Select(b2bPartnerObjectID => new XElement("B2BPartnerID", new XElement("Code", b2bPartnerObjectID.Item1), new XElement("Value", b2bPartnerObjectID.Item2))));
					break;
				case ObjectB2BPartnerIDSelectMode.ObjectID:
					xDoc.Root.Add(b2bPartnerObjectIDs.Select(b2bPartnerObjectID => new XElement("ObjectID", new XElement("Code", b2bPartnerObjectID.Item1), new XElement("Value", b2bPartnerObjectID.Item2))));
					break;
			}
			return xDoc;
		}

		/// <summary>
		/// The private constructor means instances come only from the factory methods or
		/// deserialization.
		/// </summary>
		private NDObjectB2BPartnerIDCollection() { }

		private NDObjectB2BPartnerIDCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

		protected override void OnGetState(SerializationInfo info) {
			base.OnGetState(info);
			info.AddValue("_idObject", _idObject);
			info.AddValue("_validateUnique", _validateUnique);
		}

		protected override void OnSetState(SerializationInfo info) {
			base.OnSetState(info);
			SerializationInfoExtensions.NameSet names = info.GetNameSet();
			// Each name is checked before it is read, so state without these entries keeps the
			// defaults int.MinValue and false.
			if (names.Contains("_idObject"))
				_idObject = info.GetValue<int>("_idObject");
			if (names.Contains("_validateUnique"))
				_validateUnique = info.GetValue<bool>("_validateUnique");
		}

		private void Fetch(Criteria criteria) {
			DataMap parms = new DataMap() {
				{ "B2BPartnerIDsXml", criteria.B2BPartnerIDsXml },
				{ "SelectMode", criteria.SelectMode.ToString() },
				{ "IncludeDeleted", criteria.IncludeDeleted }
			};
			// NDObjectB2BPartnerID.Get builds each child from a result row; ValidateUnique is not
			// sent to the procedure and is only used by the index.
			Fetch("pNDObjectB2BPartnerID_S", parms, NDObjectB2BPartnerID.Get);
			this._validateUnique = criteria.ValidateUnique;
		}

		/// <summary>
		/// DataPortal calls this with the Criteria built by Get or GetAsync.
		/// </summary>
		protected override void DataPortalFetch(object criteria) {
			Fetch((Criteria)criteria);
		}

		/// <summary>
		/// Carries the four fetch parameters across the portal; the private setters fix them at
		/// construction.
		/// </summary>
		[Serializable]
		private sealed class Criteria : CriteriaBase<Criteria> {

			private static IPropertyInfo<string> B2BPartnerIDsXmlProperty = RegisterProperty<string>(p => p.B2BPartnerIDsXml);
			public string B2BPartnerIDsXml {
				get { return ReadProperty(B2BPartnerIDsXmlProperty); }
				private set { LoadProperty(B2BPartnerIDsXmlProperty, value); }
			}

			private static IPropertyInfo<ObjectB2BPartnerIDSelectMode> SelectModeProperty = RegisterProperty<ObjectB2BPartnerIDSelectMode>(p => p.SelectMode);
			public ObjectB2BPartnerIDSelectMode SelectMode {
				get { return ReadProperty(SelectModeProperty); }
				private set { LoadProperty(SelectModeProperty, value); }
			}

			private static IPropertyInfo<bool> IncludeDeletedProperty = RegisterProperty<bool>(p => p.IncludeDeleted);
			public bool IncludeDeleted {
				get { return ReadProperty(IncludeDeletedProperty); }
				private set { LoadProperty(IncludeDeletedProperty, value); }
			}

			private static IPropertyInfo<bool> ValidateUniqueProperty = RegisterProperty<bool>(p => p.ValidateUnique);
			public bool ValidateUnique {
				get { return ReadProperty(ValidateUniqueProperty); }
				private set { LoadProperty(ValidateUniqueProperty, value); }
			}

			public Criteria(string b2bPartnerIDsXml, ObjectB2BPartnerIDSelectMode selectMode, bool includeDeleted, bool validateUnique) {
				B2BPartnerIDsXml = b2bPartnerIDsXml;
				SelectMode = selectMode;
				IncludeDeleted = includeDeleted;
				ValidateUnique = validateUnique;
			}

			private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
		}
	}
}
