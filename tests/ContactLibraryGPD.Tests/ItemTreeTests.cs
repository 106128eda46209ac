/*
 * Tests the item lists with linked children, the free-stock list, the service list by sortiment,
 * and the service item editor. Each test signs in a new branch user through Db and builds items,
 * units, stock, VAT and prices. It uses the local helpers plus NewItem and NewPrice from
 * PriceSearchTests. Checks cover prices, amounts, tree shape, selection rules and validation. VAT
 * rows of 21% are checked through inclusive prices, e.g. 100 becomes 121. Mode switches go through
 * ApplicationContext and are reset in finally, because the assembly runs its tests one at a time
 * and later tests expect them off.
 */
using System;
using System.Linq;
using System.Security;
using AvalancheX;
using AvalancheX.Caching;
using VELVITO.Library.BELSADEX.Item;
using VELVITO.Library.BELSADEX.Sale;
using VELVITO.Library.BELSADEX.Store;
using Xunit;
using static ContactLibraryGPD.Tests.PriceSearchTests;

namespace ContactLibraryGPD.Tests
{
    public class ItemTreeTests
    {
        /// <summary>
        /// Puts stock in a store whose id equals the branch id, with store role 1. The free amount
        /// is expected as amount minus block, e.g. 10 − 3 = 7. storeCode tags the store, and the
        /// tests use DE with AmountDE.
        /// </summary>
        private static void Stock(int idBranch, int idItem, decimal amount, decimal block = 0, string storeCode = null)
            => Db.Scalar("INSERT INTO StoreItem (IDStore, IDBranch, StoreCode, IDStoreRole, IDItem, Amount, BlockAmount) VALUES (@idBranch, @idBranch, @storeCode, 1, @idItem, @amount, @block)",
                new { idBranch, storeCode, idItem, amount, block });

        /// <summary>
        /// VAT row in tax category 1, 0.21 by default, which turns 100 excluding VAT into 121
        /// including.
        /// </summary>
        private static void Vat(int idItem, decimal rate = 0.21m) => Db.Scalar("INSERT INTO ItemTax (IDItem, IDTaxCategory, TaxRate) VALUES (@idItem, 1, @rate)", new { idItem, rate });

        [Fact]
        public void FlowItemInfoTreeByItemsAndByCatalogs()
        {
            var u = Db.SignInNew();
            int catalog = Db.NewContact(1001, "Catalog");
            // a and b are the roots; valve and fee are linked under a below.
            int a = NewItem("Tyre A"), b = NewItem("Tyre B"), valve = NewItem("Valve"), fee = NewItem("Fee");
            // Both roots go into the catalog with codes starting FI, which the catalog search at
            // the end filters on.
            Db.Scalar("UPDATE Item SET IDCatalog = @catalog, Code = CONCAT('FI', IDItem) WHERE IDItem IN (@a, @b)", new { catalog, a, b });
            // The valve is linked with type 2 and the fee with type 1. In the role-priced list
            // only the valve gets a price, and the fee stays at decimal.MinValue.
            Db.Scalar("INSERT INTO ItemLink (IDItem, IDItemLinked, IDFlowAmountLinkType) VALUES (@a, @valve, 2), (@a, @fee, 1)", new { a, valve, fee });
            // b's unit 2 has ratio 4, so b's price of 80 in unit 2 reads as 80 / 4 = 20 per item
            // unit.
            Db.Scalar("INSERT INTO ItemUnit (IDItem, IDUnit, Ratio) VALUES (@b, 2, 4)", new { b });
            foreach (int i in new[] { a, b, valve, fee }) Vat(i);
            Stock(u.IDBranch, a, 10, 3);
            Stock(u.IDBranch, b, 5, 0, "DE");
            NewPrice(u.IDBranch, a, 1, 100m);
            NewPrice(u.IDBranch, b, 1, 80m, 2);
            // Type-2 prices on the owner, each with a reward of 2; the purchase-role list with
            // rewardAllow shows these.
            foreach (var (item, value, unit) in new[] { (a, 70m, 1), (valve, 5m, 1), (fee, 3m, 1), (b, 80m, 2) })
                NewPrice(u.IDOwner, item, 2, value, unit, reward: 2m);

            // One item keeps the procedure's prices (the list price, without VAT, in the item's unit).
            var one = FlowItemInfoCollection.Get(new[] { a }, int.MinValue, int.MinValue, u.IDBranch, 300, false, false, false);
            var root = one.Single(i => i.IDItem == a);
            Assert.True(one.IsOnlyOneItem);
            // With a single item the list price applies: 100 excluding and 100 × 1.21 = 121
            // including VAT. Stock is 10 with 3 blocked, leaving 7 free.
            Assert.Equal((121m, 100m, 10m, 3m, 7m, true), (root.PriceUnitInclVAT, root.PriceUnitExclVAT, root.StoreAmount, root.BlockAmount, root.FreeAmount, root.HasFreeAmount));
            Assert.Equal(new[] { fee, valve }.OrderBy(i => i), root.ChildItems.Select(c => c.IDItem).OrderBy(i => i));
            var oneB = FlowItemInfoCollection.Get(new[] { b }, int.MinValue, int.MinValue, u.IDBranch, 200, false, false, false).Single();
            // b gives 80 / 4 = 20 excluding VAT and 20 × 1.21 = 24.2 including.
            Assert.Equal((20m, 24.2m), (oneB.PriceUnitExclVAT, oneB.PriceUnitInclVAT));
            // A list priced by the sale role (200) gives the same prices.
            var sale = FlowItemInfoCollection.Get(new[] { a, b }, int.MinValue, int.MinValue, u.IDBranch, 200, false, false, false);
            // Role 200 with two items gives the same list prices as the single-item calls.
            Assert.Equal(new[] { (100m, 121m), (20m, 24.2m) }, new[] { a, b }.Select(i => sale.Single(r => r.IDItem == i)).Select(r => (r.PriceUnitExclVAT, r.PriceUnitInclVAT)));

            // More items are priced by the role (purchase), root and Minus-linked rows, in the item's unit.
            var list = FlowItemInfoCollection.Get(new[] { a, b }, int.MinValue, int.MinValue, u.IDBranch, 300, false, false, false, rewardAllow: true);
            Assert.False(list.IsOnlyOneItem);
            var ra = list.Single(i => i.IDItem == a);
            // a takes the owner's type-2 price 70, giving 70 × 1.21 = 84.70, plus reward 2;
            // RewardMultiplied is expected to be 20.
            Assert.Equal((70m, 84.70m, 2m, 20m), (ra.PriceUnitExclVAT, ra.PriceUnitInclVAT, ra.Reward, ra.RewardMultiplied));
            Assert.Equal(5m, list.Single(i => i.IDItem == valve).PriceUnitExclVAT);
            Assert.Equal(decimal.MinValue, list.Single(i => i.IDItem == fee).PriceUnitExclVAT);
            var rb = list.Single(i => i.IDItem == b);
            // AmountDE is the stock held in the store tagged DE.
            Assert.Equal((20m, 5m), (rb.PriceUnitExclVAT, rb.AmountDE));
            // Setting the inclusive price recomputes the exclusive one: 121 / 1.21 = 100.
            rb.PriceUnitInclVAT = 121m;
            Assert.Equal(100m, rb.PriceUnitExclVAT);

            // Only root rows select.
            ra.IsSelected = true;
            Assert.True(ra.IsSelected);
            var child = list.Single(i => i.IDItem == valve);
            Assert.False(child.IsSelectable);
            // A linked child is not selectable, and trying to select it throws SecurityException.
            Assert.Throws<SecurityException>(() => child.IsSelected = true);

            // A catalog search with prefix FI and isInStock returns a and b as roots, whose
            // IDParent is int.MinValue, and carries the branch id.
            var byCatalog = FlowItemInfoCollection.GetAsync(new[] { catalog }, int.MinValue, u.IDBranch, 300, "FI", isInStock: true).Result;
            Assert.Equal(new[] { a, b }.OrderBy(i => i), byCatalog.Where(i => i.IDParent == int.MinValue).Select(i => i.IDItem).OrderBy(i => i));
            Assert.Equal(u.IDBranch, byCatalog.IDBranch);
        }
    
        /// <summary>
        /// Creates a group item, of object type 2100 unless another is given, places idItem under
        /// it and returns the group id.
        /// </summary>
        private static int Group(int idItem, int idObjectType = 2100)
        {
            int g = NewItem("Group", 1, idObjectType);
            Db.Scalar("UPDATE Item SET IDItemParent = @g WHERE IDItem = @idItem", new { g, idItem });
            return g;
        }

        [Fact]
        public void FreeItemsKeepAmountAndSelectionInStep()
        {
            var u = Db.SignInNew();
            // y has object type 2020; all three object types requested below (2001, 2020, 2100)
            // are included.
            int x = NewItem("X"), y = NewItem("Y", 2, 2020), z = NewItem("Z");
            // With this ratio-4 unit present, y's price of 25 is expected in the list as 100.
            Db.Scalar("INSERT INTO ItemUnit (IDItem, IDUnit, Ratio) VALUES (@y, 2, 4)", new { y });
            NewPrice(u.IDBranch, y, 1, 25m);
            int g = Group(x);
            // x's indivisible amount of 4 shows up as OptimalAmount and in the multiple rule; its
            // image file name is joined to the ArticleImageUrl set below.
            Db.Scalar("UPDATE Item SET IndivisibleAmount = 4, ImageFileName = 'x.png' WHERE IDItem = @x", new { x });
            Stock(u.IDBranch, x, 10, 2);
            Stock(u.IDBranch, y, 2);
            // All of z's stock is blocked, and the test expects z to be absent from the list.
            Stock(u.IDBranch, z, 1, 1);
            NewPrice(u.IDBranch, x, 1, 250m);
            ApplicationContext.ConfigurationManager.SetValue("ArticleImageUrl", "http://img/");

            // The group g appears with x as its only child.
            var list = FlowItemFreeInfoCollection.GetAsync(1, new[] { 2001, 2020, 2100 }, int.MinValue, DateTime.MinValue).Result;
            Assert.Equal(new[] { g, x, y }.OrderBy(i => i), list.Select(i => i.IDItem).OrderBy(i => i));
            var ix = list.GetItem(x);
            var group = list.GetItem(g);
            // x has 10 − 2 = 8 free, price 250 and optimal amount 4; its image URL is the
            // configured prefix plus the file name, and its parent is g.
            Assert.Equal((8m, 250m, 4m, "http://img/x.png", g), (ix.AmountFree, ix.PriceUnit, ix.OptimalAmount, ix.ImageUrl, ix.IDParent));
            Assert.Equal(new[] { ix }, group.ChildItems);
            Assert.True(group.IsGroupItem);
            Assert.False(group.IsSelectable);
            // Group rows are not selectable, and setting their amount throws SecurityException.
            Assert.Throws<System.Security.SecurityException>(() => group.Amount = 1);
            Assert.True(list.GetItem(y).IsSelectable);
            Assert.Equal(100m, list.GetItem(y).PriceUnit);

            // Amount and selection track each other: a positive amount selects, zero deselects,
            // and selecting an unselected row sets the amount to 1.
            ix.Amount = 8;
            Assert.True(ix.IsSelected);
            Assert.True(ix.IsValid);
            ix.Amount = 0;
            Assert.False(ix.IsSelected);
            ix.IsSelected = true;
            Assert.Equal(1m, ix.Amount);
            // Amount 1 breaks the multiple-of-4 rule. The comma is replaced so the message
            // compares equal whatever the culture's decimal separator.
            Assert.Equal("The amount must be a multiple of 4.00.", ix.BrokenRulesCollection.Single().Description.Replace(",", "."));
            // A negative multiple of 4 is still invalid.
            ix.Amount = -4;
            Assert.False(ix.IsValid);
        }
    
        /// <summary>
        /// Writes a mode switch to configuration as 1 or 0.
        /// </summary>
        private static void Mode(string key, bool on) => ApplicationContext.ConfigurationManager.SetValue(key, on ? "1" : "0");

        [Fact]
        public void ServiceItemsOfASortimentPricedInTyreServiceModeAndFromVOISInBELSADEXMode()
        {
            var u = Db.SignInNew();
            // The sortiment that the service list is requested for.
            int sortiment = Db.Exec("INSERT INTO Hierarchy (HierarchyRoleCode, Name) VALUES ('CATEGORY', 'Services')");
            // m is a group with s1 under it, and s3 sits under s2. Only s1, s2 and s3 are put in
            // the sortiment, yet m is expected in the list too.
            int m = NewItem("Mileage 30000", 1, 2100), s1 = NewItem("Oil", 1, 2010), s2 = NewItem("Check", 1, 2011), s3 = NewItem("Part", 1, 2010);
            Db.Scalar("UPDATE Item SET IDItemParent = @m WHERE IDItem = @s1; UPDATE Item SET IDItemParent = @s2 WHERE IDItem = @s3", new { m, s1, s2, s3 });
            foreach (int i in new[] { s1, s2, s3 })
            {
                Db.Scalar("INSERT INTO ItemHierarchy (IDItem, HierarchyRoleCode, IDHierarchy) VALUES (@i, 'CATEGORY', @sortiment)", new { i, sortiment });
                Vat(i);
            }
            // s1's unit 2 has ratio 2, so its price of 100 in unit 2 reads as 50, or 60.5 with
            // VAT.
            Db.Scalar("INSERT INTO ItemUnit (IDItem, IDUnit, Ratio) VALUES (@s1, 2, 2)", new { s1 });
            // The branch gets the ident BR plus its id, which the VOIS rows below match through
            // BranchCode.
            Db.Scalar("INSERT INTO ContactIdent (IDContact, Ident) VALUES (@b, CONCAT('BR', @b))", new { b = u.IDBranch });
            NewPrice(u.IDBranch, s1, 1, 100m, 2);
            NewPrice(u.IDBranch, s2, 1, 200m);
            NewPrice(u.IDBranch, s3, 1, 50m);
            int customer = Db.NewContact(1003, "Customer", u.IDOwner);

            var list = FlowItemServiceInfoCollection.Get(sortiment, int.MinValue, 1, u.IDOwner, u.IDBranch, customer, int.MinValue, DateTime.MinValue);
            Assert.Equal(new[] { m, s1, s2, s3 }.OrderBy(i => i), list.Select(i => i.IDItem).OrderBy(i => i));
            var i1 = list.GetItem(s1);
            Assert.Equal((60.5m, 50m, 4m), (i1.PriceUnitInclVAT, i1.PriceUnit, i1.OptimalAmount));
            Assert.False(list.GetItem(m).IsSelectable);
            Assert.True(list.GetItem(m).IsGroupItem);
            // Selecting a row sets its amount to 1.
            i1.IsSelected = true;
            Assert.Equal(1m, i1.Amount);

            // Both modes are turned off in finally so that a failing assert does not leave them on
            // for later tests.
            try
            {
                Mode("TyreServiceMode", true);
                list = FlowItemServiceInfoCollection.GetAsync(sortiment, int.MinValue, 1, u.IDOwner, u.IDBranch, customer, int.MinValue, DateTime.MinValue).Result;
                // TyreServiceMode gives the same s1 prices with currency 1; s2 is 200 × 1.21 = 242
                // and s3 is 50 × 1.21 = 60.5.
                Assert.Equal((60.5m, 50m, 1), (list.GetItem(s1).PriceUnitInclVAT, list.GetItem(s1).PriceUnit, list.GetItem(s1).IDCurrency));
                Assert.Equal((242m, 60.5m), (list.GetItem(s2).PriceUnitInclVAT, list.GetItem(s3).PriceUnitInclVAT));
                Mode("TyreServiceMode", false);

                // In BELSADEXMode the rows are read from VECTServiceItem in the VOIS database. The
                // customer maps to partner id 555 through NDObjectB2BPartnerID of type 950.
                Mode("BELSADEXMode", true);
                Db.Scalar("INSERT IGNORE INTO B2BPartnerIDType (IDB2BPartnerIDType, Code) VALUES (950, 'VOIS.IDCONTACT')");
                Db.Scalar("INSERT INTO NDObjectB2BPartnerID (IDObject, IDB2BPartnerIDType, Value) VALUES (@customer, 950, '555')", new { customer });
                // One row with no branch and no contact, one for this branch and contact 555, and
                // one for contact 777. The test expects only the first two, in that order.
                Db.Scalar(@"INSERT INTO VECTServiceItem (IDItemSortiment, BranchCode, IDContact, IDItem, ItemCode, ItemName, ItemIDObjectType, PriceUnit) VALUES
                    (@sortiment, NULL, NULL, 1, 'V1', 'General', 2010, 10), (@sortiment, CONCAT('BR', @b), 555, 2, 'V2', 'Customer', 2010, 20), (@sortiment, NULL, 777, 3, 'V3', 'Other', 2010, 30)",
                    new { sortiment, b = u.IDBranch }, "VOIS");
                list = FlowItemServiceInfoCollection.Get(sortiment, int.MinValue, 1, u.IDOwner, u.IDBranch, customer, int.MinValue, DateTime.MinValue);
                Assert.Equal(new[] { ("V1", 10m), ("V2", 20m) }, list.Select(i => (i.ItemCode, i.PriceUnit)));
            }
            finally
            {
                Mode("TyreServiceMode", false);
                Mode("BELSADEXMode", false);
            }
        }
    
        [Fact]
        public void ServiceItemTreeIsPricedEditedAndSaved()
        {
            var u = Db.SignInNew();
            // A catalog of the owner and the owner's currency 1; both lookups are dropped so they
            // pick these rows up.
            int catalog = Db.Exec("INSERT INTO Catalog (IDOwner, Name) VALUES (@o, 'Services')", new { o = u.IDOwner });
            Db.Scalar("INSERT INTO ContactOwnerInfo (IDOwner, IDCurrency) VALUES (@o, 1)", new { o = u.IDOwner });
            DialCache.RemoveDial("CatalogDialX");
            DialCache.RemoveDial("ContactOwnerInfoDialX");
            // bad is reserved for the validation checks.
            int m = NewItem("Mileage", 1, 2100), s1 = NewItem("Oil", 1, 2010), a = NewItem("Wash", 1, 2010), s3 = NewItem("Wax", 1, 2010), bad = NewItem("Renamed", 1, 2010);
            // All five items go into the catalog, s1 under m and s3 under a. a gets an ItemText of
            // type 1, which is expected back as its Perex.
            Db.Scalar(@"UPDATE Item SET IDCatalog = @catalog WHERE IDItem IN (@m, @s1, @a, @s3, @bad); UPDATE Item SET IDItemParent = @m WHERE IDItem = @s1;
                UPDATE Item SET IDItemParent = @a WHERE IDItem = @s3;
                INSERT INTO ItemText (IDItem, IDTextType, Text) VALUES (@a, 1, 'Quick wash')", new { catalog, m, s1, a, s3, bad });
            foreach (int i in new[] { s1, a, s3 }) Vat(i);
            NewPrice(u.IDBranch, s1, 1, 100m);
            NewPrice(u.IDBranch, a, 1, 200m);
            NewPrice(u.IDBranch, s3, 1, 10m);

            var list = ServiceItemLiteCollection.Get();
            Assert.Equal(new[] { m, s1, a, s3, bad }.OrderBy(i => i), list.Select(i => i.IDItem).OrderBy(i => i));
            var i1 = list.GetItem(s1);
            var ia = list.GetItem(a);
            // s1's list price is 100, and 100 × 1.21 = 121 with VAT.
            Assert.Equal((121m, 100m), (i1.ListPriceInclVAT, i1.ListPrice));
            Assert.Equal(decimal.MinValue, list.GetItem(s3).ListPrice);
            // a shows its Perex from ItemText and currency 1 as CZK, and it is not online.
            Assert.Equal(("Quick wash", 1, "CZK", false), (ia.Perex, ia.IDCurrencyTax, ia.CurrencyTaxCode, ia.Online));
            var ib = list.GetItem(bad);
            // An empty Code and a 256-character Name both break rules. Save then throws
            // ValidationException, and the database keeps the old code.
            ib.Code = "";
            ib.Name = new string('n', 256);
            Assert.Equal(new[] { "Code", "Name" }, ib.BrokenRulesCollection.Select(r => r.Property).OrderBy(p => p));
            Assert.Throws<ValidationException>(() => list.Save());
            Assert.Equal("C" + bad, Db.Scalar("SELECT Code FROM Item WHERE IDItem = @bad", new { bad }));
            // A 51-character Code is still broken, while the Name no longer is.
            ib.Code = new string('c', 51);
            ib.Name = "Fine";
            Assert.Equal(new[] { "Code" }, ib.BrokenRulesCollection.Select(r => r.Property));
            ib.Code = "OK1";
            Assert.True(ib.IsValid);

            // Changing the exclusive list price updates the inclusive one: 200 × 1.21 = 242. PC
            // works backwards from its inclusive value: 12.1 / 1.21 = 10.
            i1.ListPrice = 200m;
            Assert.Equal(242m, i1.ListPriceInclVAT);
            i1.PCInclVAT = 12.1m;
            Assert.Equal(10m, i1.PC);

            // Prices through the item's price details, texts (a perex new to the item too) and the online flag, then the save;
            // loaded price details with empty rows do not make an item dirty.
            var i3 = list.GetItem(s3);
            // Loading s3's price details must not mark it dirty.
            i3.EnsurePriceListItemDetailCollection().Wait();
            Assert.False(i3.IsDirty);
            // s1 had no text; its loaded collection has a single entry whose text is set here, so
            // it is saved as a new perex.
            i1.EnsureItemTextCollectionAsync().Wait();
            i1.ItemTextCollection.Single().Text = "Oil change";
            ia.EnsurePriceListItemDetailCollection().Wait();
            ia.EnsureItemTextCollectionAsync().Wait();
            ia.EnsureObjectAttributeTreeCollectionAsync().Wait();
            // a as loaded: list price 200, or 242 with VAT, value description CZK, and no PC yet.
            Assert.Equal((200m, 242m, "CZK", decimal.MinValue), (ia.ListPrice, ia.ListPriceInclVAT, ia.ListPriceValueDescr, ia.PC));
            ia.ListPrice = 300m;
            ia.PC = 150m;
            ia.OnlineSelected = true;
            ia.ItemTextCollection.Single().Text = "Full wash";
            // The version is taken before Save to check that it rises by exactly one.
            int version = ia.Version;
            list.Save();

            Assert.Equal(version + 1, ia.Version);
            Assert.False(list.IsDirty);
            // Saving queues one ItemB2BQueue row for a and writes 300 as value type 1 and 150 as
            // value type 2 to PriceListValueDetail.
            Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM ItemB2BQueue WHERE IDItem = @a", new { a })));
            Assert.Equal(300m, Convert.ToDecimal(Db.Scalar("SELECT Value FROM PriceListValueDetail WHERE IDItem = @a AND IDPriceListValueType = 1", new { a })));
            Assert.Equal(150m, Convert.ToDecimal(Db.Scalar("SELECT Value FROM PriceListValueDetail WHERE IDItem = @a AND IDPriceListValueType = 2", new { a })));
            // A fresh load confirms the texts, the online flag and the price, and the database
            // shows that bad's Code OK1 was saved.
            var again = ServiceItemLiteCollection.GetAsync().Result;
            Assert.Equal(("Full wash", true, 300m, "Oil change"), (again.GetItem(a).Perex, again.GetItem(a).Online, again.GetItem(a).ListPrice, again.GetItem(s1).Perex));
            Assert.Equal("OK1", Db.Scalar("SELECT Code FROM Item WHERE IDItem = @bad", new { bad }));
        }
    }
}
