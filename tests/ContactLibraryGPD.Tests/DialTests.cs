/*
 * Tests lookups held in DialCache and a few editors against the local database that Db sets up.
 * Each test writes its own rows through Db and drops the named entry from DialCache before the
 * first read, so the read reflects those rows. It then checks the library's results against values
 * worked out from the inserted data. Guid-based prefixes and logins keep rows from earlier runs
 * from matching. PropValue can be called again for the same pair and returns the same id, which
 * lets a test learn value ids after the fact.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AvalancheX.Caching;
using VELVITO.Library.BELSADEX.Contact;
using VELVITO.Library.BELSADEX.Item;
using VELVITO.Library.BELSADEX.Store;
using VELVITO.Library.Catalog;
using Xunit;

namespace ContactLibraryGPD.Tests
{
    public class DialTests
    {
        /// <summary>
        /// Adds a PRODUCER row under the given parent, or at top level when parent is null, and
        /// returns its id; Db.Exec appends SELECT LAST_INSERT_ID() to get it.
        /// </summary>
        private static int Hierarchy(string name, int? parent) =>
            Db.Exec("INSERT INTO Hierarchy (IDParent, HierarchyRoleCode, Name) VALUES (@parent, 'PRODUCER', @name)", new { parent, name });

        /// <summary>
        /// Returns the id of the value with this code under the property with this code, creating
        /// either row only when it is missing.
        /// </summary>
        private static int PropValue(string prop, string code)
        {
            Db.Scalar("INSERT IGNORE INTO Prop (Code, Name) VALUES (@prop, @prop)", new { prop });
            // The value is inserted through a SELECT on Prop, so it links to the property row
            // whatever its id; INSERT IGNORE skips a row that hits a duplicate key instead of
            // failing, so repeat calls add nothing.
            Db.Scalar("INSERT IGNORE INTO PropValue (IDProp, Code, Name) SELECT p.IDProp, @code, @code FROM Prop p WHERE p.Code = @prop", new { prop, code });
            // The id is read back by query because LAST_INSERT_ID is not updated when the insert
            // was ignored.
            return Convert.ToInt32(Db.Scalar("SELECT v.IDPropValue FROM PropValue v JOIN Prop p ON p.IDProp = v.IDProp WHERE p.Code = @prop AND v.Code = @code", new { prop, code }));
        }

        /// <summary>A tyre item with its width, profile and rim.</summary>
        private static void Tyre(string width, string profile, string rim)
        {
            // The Object row supplies the id and the Item row reuses it with the same object type
            // 2001; Code and Name are the text form, e.g. 235, 45, R22 gives 235/45 R22.
            int id = Db.Exec("INSERT INTO Object (IDObjectType) VALUES (2001)");
            Db.Scalar("INSERT INTO Item (IDItem, IDObjectType, Code, Name) VALUES (@id, 2001, @code, @code)", new { id, code = width + "/" + profile + " " + rim });
            // Links the item to one value each of Sirka, Profil and RafekPneu, creating a value on
            // first use.
            foreach (var v in new[] { PropValue("Sirka", width), PropValue("Profil", profile), PropValue("RafekPneu", rim) })
                Db.Scalar("INSERT INTO ItemPropValue (IDItem, IDPropValue) VALUES (@id, @v)", new { id, v });
        }

        [Fact]
        public async Task BranchInfoOfKnownAndUnknownBranch()
        {
            var u = Db.SignInNew();
            // The new branch gets default catalog 7 and the owner as IDAnonymous; the next line
            // lists catalogs 7 and 9 for it.
            Db.Scalar("INSERT INTO ContactBranchInfo (IDBranch, IDAnonymous, IDCatalogDefault) VALUES (@b, @o, 7)", new { b = u.IDBranch, o = u.IDOwner });
            Db.Scalar("INSERT INTO ContactBranchCatalog (IDBranch, IDCatalog) VALUES (@b, 7), (@b, 9)", new { b = u.IDBranch });
            // Dropped after the inserts so the following reads are rebuilt from these rows rather
            // than from a copy left by an earlier test.
            DialCache.RemoveDial("ContactBranchInfoDialGPDX");

            // The sync and async getters are checked against the same rows and must give the same
            // answers.
            Assert.Equal(7, ContactBranchInfoDial.GetIDCatalogDefault(u.IDBranch));
            Assert.Equal(new[] { 7, 9 }, ContactBranchInfoDial.GetIDCatalogList(u.IDBranch));
            Assert.Equal(u.IDOwner, ContactBranchInfoDial.GetIDAnonymous(u.IDBranch));
            Assert.Equal(7, await ContactBranchInfoDial.GetIDCatalogDefaultAsync(u.IDBranch));
            Assert.Equal(new[] { 7, 9 }, await ContactBranchInfoDial.GetIDCatalogListAsync(u.IDBranch));
            Assert.Equal(u.IDOwner, await ContactBranchInfoDial.GetIDAnonymousAsync(u.IDBranch));

            // a branch without settings, and no branch at all
            var other = Db.NewBranchUser();
            // Dropped again because the second branch was created after the first reads.
            DialCache.RemoveDial("ContactBranchInfoDialGPDX");
            // A branch with no ContactBranchInfo row and the id -1 both give int.MinValue for
            // single ids and an empty catalog list, with no exception.
            foreach (int id in new[] { other.IDBranch, -1 })
            {
                Assert.Equal(int.MinValue, ContactBranchInfoDial.GetIDCatalogDefault(id));
                Assert.Empty(await ContactBranchInfoDial.GetIDCatalogListAsync(id));
                Assert.Equal(int.MinValue, await ContactBranchInfoDial.GetIDAnonymousAsync(id));
            }
        }

        [Fact]
        public async Task BrandModelListByPrefixWithoutDotDistinctSortedCounted()
        {
            // The random prefix keeps brands from other runs out of the prefix search.
            string p = "Q" + Guid.NewGuid().ToString("N").Substring(0, 6);
            int beta = Hierarchy(p + "Beta", null), alpha = Hierarchy(p + "Alpha", null);
            // Alpha gets a duplicated Winter 1, a model with DOT in its name and Summer; Beta gets
            // one model.
            foreach (var m in new[] { "Winter 1", "Winter 1", "Winter DOT 2019", "Summer" }) Hierarchy(m, alpha);
            Hierarchy("Wave", beta);
            DialCache.RemoveDial("ItemProducerDialX");

            // A bare prefix returns brand names only, sorted by name: Alpha comes before Beta even
            // though Beta was inserted first. The second argument caps the count, so 1 leaves only
            // Alpha.
            Assert.Equal(new[] { p + "Alpha", p + "Beta" }, await ItemBrandModelListCommand.ExecuteAsync(p, 100));
            Assert.Equal(new[] { p + "Alpha" }, await ItemBrandModelListCommand.ExecuteAsync(p, 1));
            // Brand plus the start of a model matches case-insensitively. The duplicate Winter 1
            // comes back once and Winter DOT 2019 is left out, giving one entry of brand and model
            // joined by a space.
            Assert.Equal(new[] { p + "Alpha Winter 1" }, await ItemBrandModelListCommand.ExecuteAsync(p + "alpha w", 100));
            Assert.Empty(await ItemBrandModelListCommand.ExecuteAsync(p + "Gamma", 100));
        }

        [Fact]
        public async Task DimensionSelectorQuickListMatrixAndCurrentDimension()
        {
            // twelve widths on R22; 235 has the most profiles
            for (int w = 155; w <= 265; w += 10)
                foreach (var f in w == 235 ? new[] { "40", "45", "50" } : new[] { "55" }) Tyre(w.ToString(), f, "R22");
            // Both lookups feed the selector, so both are dropped before it is built from the new
            // tyres.
            DialCache.RemoveDial("ItemPneuDimensionPropDialX");
            DialCache.RemoveDial("ItemTyrePropValueDialX");

            // Async and sync getters must give the same quick list, which holds 22 for the R22 rim
            // of the new tyres.
            var s = await ItemPneuDimensionSelector.GetAsync();
            Assert.Contains("22", s.ItemPneuDimensionQuickList);
            Assert.Equal(s.ItemPneuDimensionQuickList, ItemPneuDimensionSelector.Get().ItemPneuDimensionQuickList);

            // Builds the width matrix for R22: twelve widths from 155 to 265 in steps of 10. Index
            // 8 is 155 + 8·10 = 235, the width that has three profiles.
            s.EnsureItemPneuDimensionPropMatrix("R22");
            var m = s.CurrentItemPneuDimensionPropMatrix;
            Assert.Equal(12, m.AllWidthList.Length);
            Assert.Equal(new[] { "40", "45", "50" }, m.AllWidthList[8].ProfileList);
            // Range(3, 9) gives i = 3 to 11, that is widths 185 to 265. The current list starts
            // three widths in and reaches the last one, so it can grow at the front but not at the
            // end.
            Assert.Equal(Enumerable.Range(3, 9).Select(i => (155 + 10 * i).ToString()), m.CurrentWidthList.Select(i => i.Width));
            Assert.True(m.CanPrependWidthItems);
            Assert.False(m.CanAppendWidthItems);
            m.PrependAllWidthListItems();
            Assert.Equal(m.AllWidthList, m.CurrentWidthList);

            // Keeps the last event arguments and every changed property name for the checks below.
            ItemPneuDimensionSetEventArgs set = null;
            var changed = new List<string>();
            s.ItemPneuDimensionSet += (o, e) => set = e;
            s.PropertyChanged += (o, e) => changed.Add(e.PropertyName);
            // Choosing an existing dimension reports the ids of its three values. PropValue then
            // only finds the existing rows, so it returns those same ids.
            s.SetCurrentItemPneuDimension("235", "45", "R22");
            Assert.Equal((PropValue("Sirka", "235"), PropValue("Profil", "45"), PropValue("RafekPneu", "R22")), (set.IDPropValueWidth, set.IDPropValueProfile, set.IDPropValueDimension));
            // CompactText joins the width, profile and rim digits: 235, 45 and R22 give 2354522.
            Assert.Equal(("2354522", "235/45 R22"), (set.CompactText, set.Dimension));
            Assert.Contains("Dimension", changed);

            // Profile 99 has no value row, so its id is int.MinValue and Dimension leaves the
            // profile blank as 235/ R22.
            s.SetCurrentItemPneuDimension("235", "99", "R22");
            Assert.Equal(int.MinValue, set.IDPropValueProfile);
            Assert.Equal("235/ R22", set.Dimension);
        }

        [Fact]
        public void PropValuesWithAndWithoutTheEmptyEntry()
        {
            // The Profil value serves as a control: it must not turn up in the Sirka list.
            int a = PropValue("Sirka", "175"), b = PropValue("Sirka", "185"), other = PropValue("Profil", "70");
            DialCache.RemoveDial("ItemTyrePropValueDialX");
            var dial = ItemPropValueDial.Get("ItemTyrePropValueDialX");

            var values = dial.GetPropValues("Sirka", false);
            Assert.Contains(values, v => v.ID == a);
            Assert.Contains(values, v => v.ID == b);
            Assert.DoesNotContain(values, v => v.ID == other);

            // Asking for the empty entry adds exactly one item at the end, with id int.MinValue,
            // an empty code and the name (none).
            var withEmpty = dial.GetPropValues("Sirka", true);
            Assert.Equal(values.Count + 1, withEmpty.Count);
            Assert.Equal((int.MinValue, "", "(none)"), (withEmpty.Last().ID, withEmpty.Last().Code, withEmpty.Last().Name));
        }

        [Fact]
        public void WheelStoreBrowserListsTheTyresStoredAtTheBranch()
        {
            // Only the first user's owner and branch are queried, so the second branch's stored
            // tyres must not appear.
            var u = Db.NewBranchUser();
            var other = Db.NewBranchUser();
            // A single vehicle of the first owner, with its plate in SPZ, is used by every stored
            // row.
            int vehicle = Db.NewContact(1200, "Car", u.IDOwner);
            Db.Scalar("INSERT INTO ContactVehicle (IDContact, SPZ) VALUES (@vehicle, '1AB2345')", new { vehicle });
            // Three documents with two rows each: type 10 and type 20 at the first branch, and
            // type 10 at the other. The test expects only the two rows of the type-10 document at
            // the first branch.
            foreach (var (owner, branch, type, dim) in new[] { (u.IDOwner, u.IDBranch, 10, "205/55 R16"), (u.IDOwner, u.IDBranch, 20, "195/65 R15"), (other.IDOwner, other.IDBranch, 10, "225/45 R17") })
            {
                // Each Doc takes the id of a new Object row and uses it as DocNumber as well.
                int doc = Db.Exec("INSERT INTO Object (IDObjectType) VALUES (10003)");
                Db.Scalar("INSERT INTO Doc (IDDoc, IDDocType, IDOwnerCompany, IDOwnerBranch, DocNumber, DocDate) VALUES (@doc, 10003, @owner, @branch, @doc, CURDATE())", new { doc, owner, branch });
                for (int row = 1; row <= 2; row++)
                    Db.Scalar("INSERT INTO FlowStoreExternal (IDDoc, IDContactVehicle, IDStoreExternalType, RowNumber, PneuDimension, IDSeason, TreadDepth) VALUES (@doc, @vehicle, @type, @row, @dim, 1, 6.5)", new { doc, vehicle, type, row, dim });
            }

            var list = VehicleWheelStoreBrowser.Get(u.IDOwner, u.IDBranch);
            Assert.Equal(2, list.Count);
            Assert.All(list, w => Assert.Equal(("1AB2345", "205/55 R16", 6.5m, vehicle), (w.SPZ, w.PneuDimension, w.TreadDepth, w.IDContactVehicle)));
        }

        [Fact]
        public async Task ArticleNewSavedReadEditedAndDeleted()
        {
            var u = Db.SignInNew();
            Db.Scalar("INSERT INTO PriceList (IDContact, ValidFrom) VALUES (@b, '2000-01-01')", new { b = u.IDBranch });
            // One PRODUCER and one CATEGORY hierarchy. The lookup is dropped so both can be picked
            // from it by id and role code.
            int producer = Hierarchy("Brand", null), category = Db.Exec("INSERT INTO Hierarchy (HierarchyRoleCode, Name) VALUES ('CATEGORY', 'Tyres')");
            DialCache.RemoveDial("ItemHierarchyDialX");
            var hierarchies = ItemHierarchyDial.Get("ItemHierarchyDialX");

            // New article in catalog 7, which is checked as IDCatalog after the fetch below.
            var a = await ArticleEdit.NewAsync(7, false, false);
            a.Code = "A" + Guid.NewGuid().ToString("N").Substring(0, 8);
            a.Name = "Tyre";
            a.ProducerHierarchy = hierarchies.Single(e => e.ID == producer && e.HierarchyRoleCode == "PRODUCER");
            a.SortimentHierarchy = hierarchies.Single(e => e.ID == category && e.HierarchyRoleCode == "CATEGORY");
            a.OriginItemCode = "O-1";
            a.CatalogItemCode = "C-1";
            a.ArticleListPrice = 1200m;
            a.Save();
            // VAT is added by SQL after the first save, so it appears only on the fresh fetch that
            // follows.
            Db.Scalar("INSERT INTO ItemTax (IDItem, IDTaxCategory, TaxRate) VALUES (@id, 1, 0.21)", new { id = a.IDItem });
            // The version is read now to show that saving an unchanged object does not bump it.
            object version = Db.Scalar("SELECT Version FROM Object WHERE IDObject = @id", new { id = a.IDItem });

            // Fetched: VAT, producer and sortiment shown; saved unchanged: clean, the version kept.
            var b = ArticleEdit.Get(a.IDItem);
            // The default unit's IndivisibleAmountItem is expected to be 1.
            Assert.Equal((7, "Tyre", "O-1", "C-1", 1200m, 1m), (b.IDCatalog, b.Name, b.OriginItemCode, b.CatalogItemCode, b.ArticleListPrice, b.ItemUnitDefault.IndivisibleAmountItem));
            Assert.Equal(new[] { ("CATEGORY", category), ("PRODUCER", producer) }, b.ItemHierarchyCollection.Select(h => (h.HierarchyRoleCode, h.IDHierarchy)).OrderBy(h => h.Item1));
            // ValueInclVAT is 1200 × 1.21 = 1452, using the VAT row added above.
            Assert.Equal(("Brand", "Tyres", 0.21m, 1452m), (b.ProducerHierarchy.Name, b.SortimentHierarchy.Name, b.ItemTaxVATCollection.Single().TaxRate, b.PriceListItemDetailCollection.First().ValueInclVAT));
            Assert.False(b.IsNew);
            Assert.False(b.IsDirty);
            // Saving a clean object must leave Object.Version unchanged.
            b.Save();
            Assert.Equal(version, Db.Scalar("SELECT Version FROM Object WHERE IDObject = @id", new { id = a.IDItem }));

            b.OriginItemCode = "O-2";
            b.ArticleListPrice = 1500m;
            b.Save();
            // An item without a sortiment place gets one when it is set.
            Db.Scalar("DELETE FROM ItemHierarchy WHERE IDItem = @id AND HierarchyRoleCode = 'CATEGORY'", new { id = a.IDItem });
            // Fetched fresh after SQL deleted its CATEGORY row, so setting SortimentHierarchy must
            // insert a new ItemHierarchy row on save.
            var c = await ArticleEdit.GetAsync(a.IDItem);
            Assert.Equal(("O-2", "C-1", 1500m), (c.OriginItemCode, c.CatalogItemCode, c.ArticleListPrice));
            c.SortimentHierarchy = hierarchies.Single(e => e.ID == category && e.HierarchyRoleCode == "CATEGORY");
            c.Save();
            Assert.Equal(category, Convert.ToInt32(Db.Scalar("SELECT IDHierarchy FROM ItemHierarchy WHERE IDItem = @id AND HierarchyRoleCode = 'CATEGORY'", new { id = a.IDItem })));

            // Delete is followed by Save, and the rows are counted only after that. COUNT(*) comes
            // back as a long, hence 0L.
            c.Delete();
            c.Save();
            Assert.Equal(0L, Db.Scalar("SELECT COUNT(*) FROM Item WHERE IDItem = @id", new { id = a.IDItem }));
            Assert.Equal(0L, Db.Scalar("SELECT COUNT(*) FROM PriceListValueDetail WHERE IDItem = @id", new { id = a.IDItem }));
        }
    }
}
