using System;
using System.Linq;
using System.Security;
using VELVITO.Library.BELSADEX.Store;
using Xunit;
using static ContactLibraryGPD.Tests.PriceSearchTests;

namespace ContactLibraryGPD.Tests
{
    public class ItemTreeTests
    {
        private static void Stock(int idBranch, int idItem, decimal amount, decimal block = 0, string storeCode = null)
            => Db.Scalar("INSERT INTO StoreItem (IDStore, IDBranch, StoreCode, IDStoreRole, IDItem, Amount, BlockAmount) VALUES (@idBranch, @idBranch, @storeCode, 1, @idItem, @amount, @block)",
                new { idBranch, storeCode, idItem, amount, block });

        private static void Vat(int idItem, decimal rate = 0.21m) => Db.Scalar("INSERT INTO ItemTax (IDItem, IDTaxCategory, TaxRate) VALUES (@idItem, 1, @rate)", new { idItem, rate });

        [Fact]
        public void FlowItemInfoTreeByItemsAndByCatalogs()
        {
            var u = Db.SignInNew();
            int catalog = Db.NewContact(1001, "Catalog");
            int a = NewItem("Tyre A"), b = NewItem("Tyre B"), valve = NewItem("Valve"), fee = NewItem("Fee");
            Db.Scalar("UPDATE Item SET IDCatalog = @catalog, Code = CONCAT('FI', IDItem) WHERE IDItem IN (@a, @b)", new { catalog, a, b });
            Db.Scalar("INSERT INTO ItemLink (IDItem, IDItemLinked, IDFlowAmountLinkType) VALUES (@a, @valve, 2), (@a, @fee, 1)", new { a, valve, fee });
            Db.Scalar("INSERT INTO ItemUnit (IDItem, IDUnit, Ratio) VALUES (@b, 2, 4)", new { b });
            foreach (int i in new[] { a, b, valve, fee }) Vat(i);
            Stock(u.IDBranch, a, 10, 3);
            Stock(u.IDBranch, b, 5, 0, "DE");
            NewPrice(u.IDBranch, a, 1, 121m);
            foreach (var (item, value, unit) in new[] { (a, 70m, 1), (valve, 5m, 1), (fee, 3m, 1), (b, 80m, 2) })
                NewPrice(u.IDOwner, item, 2, value, unit, reward: 2m);

            // One item keeps the procedure's prices (the list price incl. VAT).
            var one = FlowItemInfoCollection.Get(new[] { a }, int.MinValue, int.MinValue, u.IDBranch, 300, false, false, false);
            var root = one.Single(i => i.IDItem == a);
            Assert.True(one.IsOnlyOneItem);
            Assert.Equal((121m, 100m, 10m, 3m, 7m, true), (root.PriceUnitInclVAT, root.PriceUnitExclVAT, root.StoreAmount, root.BlockAmount, root.FreeAmount, root.HasFreeAmount));
            Assert.Equal(new[] { fee, valve }.OrderBy(i => i), root.ChildItems.Select(c => c.IDItem).OrderBy(i => i));

            // More items are priced by the role (purchase), root and Minus-linked rows, in the item's unit.
            var list = FlowItemInfoCollection.Get(new[] { a, b }, int.MinValue, int.MinValue, u.IDBranch, 300, false, false, false, rewardAllow: true);
            Assert.False(list.IsOnlyOneItem);
            var ra = list.Single(i => i.IDItem == a);
            Assert.Equal((70m, 84.70m, 2m, 20m), (ra.PriceUnitExclVAT, ra.PriceUnitInclVAT, ra.Reward, ra.RewardMultiplied));
            Assert.Equal(5m, list.Single(i => i.IDItem == valve).PriceUnitExclVAT);
            Assert.Equal(decimal.MinValue, list.Single(i => i.IDItem == fee).PriceUnitExclVAT);
            var rb = list.Single(i => i.IDItem == b);
            Assert.Equal((20m, 5m), (rb.PriceUnitExclVAT, rb.AmountDE));
            rb.PriceUnitInclVAT = 121m;
            Assert.Equal(100m, rb.PriceUnitExclVAT);

            // Only root rows select.
            ra.IsSelected = true;
            Assert.True(ra.IsSelected);
            var child = list.Single(i => i.IDItem == valve);
            Assert.False(child.IsSelectable);
            Assert.Throws<SecurityException>(() => child.IsSelected = true);

            var byCatalog = FlowItemInfoCollection.GetAsync(new[] { catalog }, int.MinValue, u.IDBranch, 300, "FI", isInStock: true).Result;
            Assert.Equal(new[] { a, b }.OrderBy(i => i), byCatalog.Where(i => i.IDParent == int.MinValue).Select(i => i.IDItem).OrderBy(i => i));
            Assert.Equal(u.IDBranch, byCatalog.IDBranch);
        }
    }
}
