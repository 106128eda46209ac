/*
 * Holds per-branch settings as read-only entries in a dial, and offers static lookups of a
 * branch's catalog and anonymous-contact values. ContactBranchInfoDial builds each
 * ContactBranchInfoEntry from a DataMap row through the method returned by GetGetChildMethod.
 * Get(code) loads the whole dial, either in place on the server or through DataPortal elsewhere.
 * Every static lookup reads the dial that ToolSupport returns for one fixed key and picks the
 * first entry whose ID equals the branch id. When no entry matches, it falls back to int.MinValue
 * or an empty array.
 */
using System;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.Serialization;
using AvalancheX.Data;
using AvalancheX.Transport.Client;
using AvalancheX.Tools;
using AvalancheX.Components;

namespace VELVITO.Library.BELSADEX.Contact
{
    [Serializable]
    public class ContactBranchInfoEntry : DialEntryBase<ContactBranchInfoEntry>
    {
        #region property declarations

        private static readonly IPropertyInfo<int> IDAnonymousProperty = RegisterProperty<int>(c => c.IDAnonymous);

        public int IDAnonymous
        {
            get { return ReadProperty(IDAnonymousProperty); }
        }

        private static readonly IPropertyInfo<int> IDAnonymousVOISProperty = RegisterProperty<int>(c => c.IDAnonymousVOIS);

        public int IDAnonymousVOIS
        {
            get { return ReadProperty(IDAnonymousVOISProperty); }
        }

        private static readonly IPropertyInfo<string> StockCodeProperty = RegisterProperty<string>(c => c.StockCode);

        public string StockCode
        {
            get { return ReadProperty(StockCodeProperty); }
        }

        private static readonly IPropertyInfo<string> LabelPrinterHostNameProperty = RegisterProperty<string>(c => c.LabelPrinterHostName);

        public string LabelPrinterHostName
        {
            get { return ReadProperty(LabelPrinterHostNameProperty); }
        }

        private static readonly IPropertyInfo<int> LabelPrinterPortProperty = RegisterProperty<int>(c => c.LabelPrinterPort);

        public int LabelPrinterPort
        {
            get { return ReadProperty(LabelPrinterPortProperty); }
        }

        /// <summary>
        /// The default value is an empty array, and at fetch time ListConverter turns the stored
        /// string value into the int array this property exposes.
        /// </summary>
        private static readonly IPropertyInfo<int[]> IDCatalogListProperty = RegisterProperty<int[]>(c => c.IDCatalogList, string.Empty, new int[0], new PropertyMetadata.Fetch() { Converter = DataConverterBase<ListConverter<int>, string, int[]>.Instance });

        public int[] IDCatalogList
        {
            get { return ReadProperty(IDCatalogListProperty); }
        }

        private static readonly IPropertyInfo<int> IDCatalogDefaultProperty = RegisterProperty<int>(c => c.IDCatalogDefault);

        public int IDCatalogDefault
        {
            get { return ReadProperty(IDCatalogDefaultProperty); }
        }

        private static readonly IPropertyInfo<string> ObjectPrintQueueHostNameProperty = RegisterProperty<string>(c => c.ObjectPrintQueueHostName);

        public string ObjectPrintQueueHostName
        {
            get { return ReadProperty(ObjectPrintQueueHostNameProperty); }
        }

        #endregion

        #region constructors

        /// <summary>
        /// Entries are created only through New and Get, so the dial decides when a blank entry or
        /// a row-backed entry is made.
        /// </summary>
        private ContactBranchInfoEntry()
        {
        }

        internal static ContactBranchInfoEntry New()
        {
            return new ContactBranchInfoEntry();
        }

        internal static ContactBranchInfoEntry Get(DataMap map)
        {
            return new ContactBranchInfoEntry(map);
        }

        /// <summary>
        /// The row map goes to DialEntryBase; every property here has only a getter, so the map is
        /// where their values come from.
        /// </summary>
        private ContactBranchInfoEntry(DataMap map)
            : base(map)
        {
        }

        /// <summary>
        /// Used when an entry is deserialized, passing the stored state on to the base class.
        /// </summary>
        private ContactBranchInfoEntry(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }

    [Serializable]
    public class ContactBranchInfoDial : DialBase<ContactBranchInfoDial, ContactBranchInfoEntry>
    {
        #region static methods

        /// <summary>
        /// For example, with entries for branches 3 and 7, idBranch 5 matches nothing and the
        /// result is int.MinValue, while idBranch 7 returns that entry's IDCatalogDefault.
        /// </summary>
        public static int GetIDCatalogDefault(int idBranch)
        {
            return (ToolSupport.GetDial("ContactBranchInfoDialGPDX") as ContactBranchInfoDial).FirstOrDefault(p => p.ID == idBranch)?.IDCatalogDefault ?? int.MinValue;
        }

        /// <summary>
        /// Same lookup as GetIDCatalogDefault, but the dial is obtained by awaiting GetDialAsync.
        /// </summary>
        public static async Task<int> GetIDCatalogDefaultAsync(int idBranch)
        {
            return (await ToolSupport.GetDialAsync("ContactBranchInfoDialGPDX") as ContactBranchInfoDial).FirstOrDefault(p => p.ID == idBranch)?.IDCatalogDefault ?? int.MinValue;
        }

        public static int[] GetIDCatalogList(int idBranch)
        {
            // The result is never null: an unknown branch, or an entry whose list is null, yields
            // a new empty array, while a matched entry returns its own array instance.
            return (ToolSupport.GetDial("ContactBranchInfoDialGPDX") as ContactBranchInfoDial).FirstOrDefault(p => p.ID == idBranch)?.IDCatalogList ?? new int[0];
        }

        public async static Task<int[]> GetIDCatalogListAsync(int idBranch)
        {
            return (await ToolSupport.GetDialAsync("ContactBranchInfoDialGPDX") as ContactBranchInfoDial).FirstOrDefault(p => p.ID == idBranch)?.IDCatalogList ?? new int[0];
        }

        public static int GetIDAnonymous(int idBranch)
        {
            // Returns int.MinValue when the branch has no entry, the same fallback as
            // GetIDCatalogDefault.
            return (ToolSupport.GetDial("ContactBranchInfoDialGPDX") as ContactBranchInfoDial).FirstOrDefault(p => p.ID == idBranch)?.IDAnonymous ?? int.MinValue;
        }

        public async static Task<int> GetIDAnonymousAsync(int idBranch)
        {
            return (await ToolSupport.GetDialAsync("ContactBranchInfoDialGPDX") as ContactBranchInfoDial).FirstOrDefault(p => p.ID == idBranch)?.IDAnonymous ?? int.MinValue;
        }

        #endregion

        #region overided methods

        /// <summary>
        /// The new blank entry is added to this dial before it is returned, so the caller receives
        /// an entry that is already a member of the list.
        /// </summary>
        public override IDialEntry GetNewEntry()
        {
            var entry = ContactBranchInfoEntry.New();
            this.Add(entry);
            return entry;
        }

        /// <summary>
        /// Supplies ContactBranchInfoEntry.Get as the factory the base class uses to turn each
        /// fetched DataMap row into an entry.
        /// </summary>
        protected override Func<DataMap, ContactBranchInfoEntry> GetGetChildMethod()
        {
            return ContactBranchInfoEntry.Get;
        }

        #endregion

        #region constructors

        protected ContactBranchInfoDial()
        {
        }

        private ContactBranchInfoDial(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region get methods

        /// <summary>
        /// On the server the dial is fetched in this process; anywhere else DataPortal performs the
        /// fetch with the same Criteria built from code.
        /// </summary>
        public static ContactBranchInfoDial Get(string code)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new ContactBranchInfoDial();
                result.Fetch(new Criteria(code));
                return result;
            }
            else
                return DataPortal.Fetch<ContactBranchInfoDial>(new Criteria(code));
        }

        #endregion
    }
}
