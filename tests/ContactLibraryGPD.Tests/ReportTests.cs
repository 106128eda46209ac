/*
 * Checks the sale reports and the SaleBoard that bundles them, against rows inserted per signed-in
 * user. The helpers write orders (Doc type 10003 over an Object row that carries the state),
 * items, flow lines with derived prices, work sources, work plans and document contact roles, and
 * Sales and WebShopOrders build shared data sets. Each report is read through its synchronous Get,
 * its GetAsync and, in one case, its callback form. The expected totals are traced from the
 * inserted rows. SaleBoard properties are polled with Loaded because they stay null while a load
 * runs. The last case changes configuration modes and connection strings and restores them in
 * finally.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Caching;
using AvalancheX.Transport.Client;
using VELVITO.Library.BELSADEX.Sale;
using Xunit;

namespace ContactLibraryGPD.Tests
{
    public class ReportTests
    {
        #region test rows

        /// <summary>
        /// The Doc reuses the Object ID, takes "OO" plus that ID as its number, uses currency 1 and
        /// uses the document date as the delivery date. A flag adds an ObjectFlag row and state is
        /// stored on the Object.
        /// </summary>
        private static int Order(int owner, int branch, DateTime docDate, int state = 0, int? flag = null, DateTime? dueDate = null, int? webShop = null, int? payType = null)
        {
            int id = Db.Exec("INSERT INTO Object (IDObjectType, IDState) VALUES (10003, @state)", new { state });
            Db.Scalar("INSERT INTO Doc (IDDoc, IDDocType, IDOwnerCompany, IDOwnerBranch, DocNumber, DocDate, IDCurrency, DueDate, IDWebShop, IDPayType, DeliveryDate) " +
                      "VALUES (@id, 10003, @owner, @branch, @num, @docDate, 1, @dueDate, @webShop, @payType, @docDate)",
                new { id, owner, branch, num = "OO" + id, docDate, dueDate, webShop, payType });
            if (flag != null) Db.Scalar("INSERT INTO ObjectFlag (IDObject, Flag) VALUES (@id, @flag)", new { id, flag });
            return id;
        }

        private static int Item(int objectType, string name)
        {
            int id = Db.Exec("INSERT INTO Object (IDObjectType) VALUES (@objectType)", new { objectType });
            Db.Scalar("INSERT INTO Item (IDItem, IDObjectType, Code, Name) VALUES (@id, @objectType, @code, @name)", new { id, objectType, code = "C" + id, name });
            return id;
        }

        /// <summary>
        /// price is the line total excluding VAT, so the unit price is price / amount and the total
        /// including VAT is price * 1.21. For example, 4 pieces at 400 give a unit price of 100 and
        /// 484 including VAT. buyPrice counts per piece: 4 at 60 add 240 to the buy total.
        /// </summary>
        private static int Line(int doc, int item, decimal amount, decimal price, decimal? buyPrice = null, string b2c = null)
        {
            int id = Db.Exec("INSERT INTO Object (IDObjectType) VALUES (9000)");
            Db.Scalar("INSERT INTO Flow (IDFlow, IDDoc, RowNumber, IDItem, Amount, PriceUnit, PriceTotalExclVAT, PriceTotalInclVAT, BuyPrice, B2CFlowStateCode) " +
                      "VALUES (@id, @doc, @id, @item, @amount, @price / @amount, @price, @price * 1.21, @buyPrice, @b2c)",
                new { id, doc, item, amount, price, buyPrice, b2c });
            return id;
        }

        /// <summary>
        /// Creates a contact in the owner and branch, then the WorkSource row, and returns the
        /// WorkSource ID.
        /// </summary>
        private static int WorkSource(int owner, int branch, int type, string name)
        {
            int c = Db.NewContact(1003, name, owner, branch);
            return Db.Exec("INSERT INTO WorkSource (IDContact, IDWorkSourceType, IDBranch) VALUES (@c, @type, @branch)", new { c, type, branch });
        }

        /// <summary>
        /// The plan lasts hours from its start, one hour by default.
        /// </summary>
        private static void Plan(int doc, int workSource, DateTime from, int hours = 1)
            => Db.Scalar("INSERT INTO WorkPlan (IDDoc, IDWorkSource, DateTimeFrom, DateTimeTill) VALUES (@doc, @workSource, @from, @till)",
                new { doc, workSource, from, till = from.AddHours(hours) });

        private static void Role(int doc, int type, int contact, string name = null)
            => Db.Scalar("INSERT INTO DocContactRole (IDDoc, IDDocContactRoleType, IDContact, ContactName) VALUES (@doc, @type, @contact, @name)", new { doc, type, contact, name });

        /// <summary>
        /// Calls read up to 500 times, 20 ms apart (about 10 s in all), and returns the first
        /// non-null value. Without this, SaleBoard properties that are still loading would read as
        /// null. If nothing arrives it throws TimeoutException.
        /// </summary>
        private static async Task<T> Loaded<T>(Func<T> read) where T : class
        {
            for (int i = 0; i < 500; i++)
            {
                var v = read();
                if (v != null) return v;
                await Task.Delay(20);
            }
            throw new TimeoutException();
        }

        private static readonly DateTime March = new DateTime(2025, 3, 10), April = new DateTime(2025, 4, 20);

        /// <summary>Two months of sales in the signed-in branch: articles and a service, with buy prices; an order of another branch.</summary>
        private static (int Owner, int Branch, int Article, int Service) Sales()
        {
            var u = Db.SignInNew();
            var other = Db.NewBranchUser();
            int article = Item(2001, "Tyre"), service = Item(2020, "Fitting");
            // Trace of the expected sales: March has order a (article 400 with buy 4×60, service
            // 100) and order b in state 1 (article 300 with buy 2×100). That makes 800 of sales
            // and 440 of buy. April has service 50 with buy 20. The state -1 order and the other
            // branch's order, each 999, appear in none of the expected totals.
            int a = Order(u.IDOwner, u.IDBranch, March);
            Line(a, article, 4, 400m, 60m);
            Line(a, service, 1, 100m);
            int b = Order(u.IDOwner, u.IDBranch, March.AddDays(5), state: 1);
            Line(b, article, 2, 300m, 100m);
            int c = Order(u.IDOwner, u.IDBranch, April);
            Line(c, service, 1, 50m, 20m);
            Line(Order(u.IDOwner, u.IDBranch, April, state: -1), article, 1, 999m, 1m);
            Line(Order(other.IDOwner, other.IDBranch, March), article, 1, 999m, 1m);
            return (u.IDOwner, u.IDBranch, article, service);
        }

        #endregion

        [Fact]
        public async Task DebtInvoiceTotalsByOverdueRange()
        {
            var u = Db.SignInNew();
            int item = Item(2001, "Tyre");
            DateTime today = DateTime.Today;
            // Totals include VAT: 121 and 242, both due within the last 30 days, make 363 over 2
            // documents in "0-30".
            Line(Order(u.IDOwner, u.IDBranch, today.AddDays(-20), dueDate: today.AddDays(-10)), item, 1, 100m);
            Line(Order(u.IDOwner, u.IDBranch, today.AddDays(-20), dueDate: today.AddDays(-5)), item, 1, 200m);
            // Due 45 days ago, this 12.10 lands in "31-60". The state 1 order with the same due
            // date is not counted, and neither is the order due in the future.
            Line(Order(u.IDOwner, u.IDBranch, today.AddDays(-60), dueDate: today.AddDays(-45)), item, 1, 10m);
            Line(Order(u.IDOwner, u.IDBranch, today.AddDays(-60), state: 1, dueDate: today.AddDays(-45)), item, 1, 10m);
            Line(Order(u.IDOwner, u.IDBranch, today, dueDate: today.AddDays(10)), item, 1, 10m);

            var list = FlowDebtInvoiceByDateRangeTotalsCollection.Get();
            Assert.Equal(new[] { ("0-30", 1, 363.00m, 2), ("31-60", 1, 12.10m, 1) },
                list.Select(r => (r.DateRange, r.IDCurrency, r.TotalPrice, r.Count)));
            Assert.Equal(2, (await FlowDebtInvoiceByDateRangeTotalsCollection.GetAsync()).Count);
            var done = new TaskCompletionSource<DataPortalResult<FlowDebtInvoiceByDateRangeTotalsCollection>>();
            // Callback form: the result arrives in the handler's DataPortalResult, and the
            // TaskCompletionSource makes it awaitable.
            FlowDebtInvoiceByDateRangeTotalsCollection.Get((s, e) => done.SetResult(e));
            Assert.Equal(2, (await done.Task).Object.Count);
            Assert.Empty(FlowDebtInvoiceByDateRangeTotalsCollection.Empty());
        }

        [Fact]
        public async Task MechanicTotalsPerMonth()
        {
            var u = Db.SignInNew();
            int jan = WorkSource(u.IDOwner, u.IDBranch, 1010, "Jan"), petr = WorkSource(u.IDOwner, u.IDBranch, 1010, "Petr");
            int item = Item(2020, "Fitting");
            int a = Order(u.IDOwner, u.IDBranch, March);
            int f1 = Line(a, item, 1, 100m), f2 = Line(a, item, 1, 40m);
            int f3 = Line(Order(u.IDOwner, u.IDBranch, April), item, 1, 70m);
            // f2 is assigned to both Jan and Petr, and each mechanic gets its full 40. Jan's March
            // is 100 + 40 = 140, Petr's March is 40 and Petr's April is 70.
            foreach (var (f, w) in new[] { (f1, jan), (f2, jan), (f2, petr), (f3, petr) })
                Db.Scalar("INSERT INTO FlowWorkSource (IDFlow, IDWorkSource) VALUES (@f, @w)", new { f, w });

            var list = await MechanicOrdersTotalsCollection.GetAsync(new DateTime(2025, 1, 1), new DateTime(2025, 12, 31));
            Assert.Equal(new[] { ("3/2025", "Jan", 140m), ("3/2025", "Petr", 40m), ("4/2025", "Petr", 70m) },
                list.Select(r => (r.MonthYear, r.MechanicName, r.PriceUser)));
            // An April-only range leaves Petr's single April row.
            Assert.Single(MechanicOrdersTotalsCollection.Get(new DateTime(2025, 4, 1), new DateTime(2025, 4, 30)));
        }

        [Fact]
        public async Task OpenOrdersByWorkFlagInAgeBuckets()
        {
            var u = Db.SignInNew();
            DateTime today = DateTime.Today;
            int ws = WorkSource(u.IDOwner, u.IDBranch, 2000, "Lift");
            // The -100-day order planned for tomorrow counts under Plan rather than an age bucket.
            Plan(Order(u.IDOwner, u.IDBranch, today.AddDays(-100), flag: 0x1), ws, today.AddDays(1));
            Order(u.IDOwner, u.IDBranch, today.AddDays(-2), flag: 0x1);
            // Flag 0x100001 is grouped with the plain 0x1 orders under DocFlag 1.
            Order(u.IDOwner, u.IDBranch, today.AddDays(-20), flag: 0x100001);
            Order(u.IDOwner, u.IDBranch, today.AddDays(-200), flag: 0x1);
            Order(u.IDOwner, u.IDBranch, today.AddDays(-60), flag: 0x2);
            Order(u.IDOwner, u.IDBranch, today.AddDays(-3));
            Order(u.IDOwner, u.IDBranch, today.AddDays(-3), state: 1, flag: 0x1);

            var list = OrderOutOpenedByFlagTotalsCollection.Get();
            // Group 1 holds Plan, Week (-2 days), Month (-20), Older (-200) for a total of 4. The
            // unflagged -3-day order forms group 0, the 0x2 order at -60 days falls under Quarter,
            // and the state 1 order appears nowhere.
            Assert.Equal(new[] { (0, 0, 1, 0, 0, 0, 1), (1, 1, 1, 1, 0, 1, 4), (2, 0, 0, 0, 1, 0, 1) },
                list.Select(r => (r.DocFlag, r.Plan, r.Week, r.Month, r.Quarter, r.Older, r.Total)));
            Assert.Equal(3, (await OrderOutOpenedByFlagTotalsCollection.GetAsync()).Count);
        }

        [Fact]
        public async Task OutputPerCodeAndObjectType()
        {
            Sales();
            var list = await OrderOutOutputCollection.GetAsync(new DateTime(2025, 3, 1), new DateTime(2025, 3, 31));
            // March counts: the article appears in orders a and b, and the service only in a.
            // Sales totals are 400 + 300 = 700 for articles and 100 for the service, and the state
            // 1 order b is counted here too.
            Assert.Equal(new[] { ("COUNTDOC", 2001, 2m), ("COUNTDOC", 2020, 1m), ("SUMSALESPRICE", 2001, 700m), ("SUMSALESPRICE", 2020, 100m) },
                list.Select(r => (r.Code, r.IDObjectType, r.Value)));
            Assert.Equal(("Number of orders", "Sales total"), (list[0].Name, list[2].Name));
            Assert.Equal(("Article", ""), (list[0].ObjectTypeName, list[1].ObjectTypeName));
            Assert.Equal(6, OrderOutOutputCollection.Get(new DateTime(2025, 1, 1), new DateTime(2025, 12, 31)).Count);
        }

        [Fact]
        public async Task SaleStatisticsWithProfitAndMonthName()
        {
            Sales();
            DateTime from = new DateTime(2025, 1, 1), till = new DateTime(2025, 12, 31);
            var months = SaleStatisticsCollection.Get(from, till);
            // Profit is sales minus buy: March 800 - 440 = 360, April 50 - 20 = 30.
            Assert.Equal(new[] { (3, 800m, 440m, 360m), (4, 50m, 20m, 30m) }, months.Select(r => (r.Month, r.SalesPrice, r.BuyPrice, r.Profit)));

            var totals = await SaleStatisticsTotalsCollection.GetAsync(from, till);
            // The yearly totals are the sums of both months: 850, 460 and 390.
            Assert.Equal((2025, 850m, 460m, 390m), (totals.Single().Year, totals[0].SalesPrice, totals[0].BuyPrice, totals[0].Profit));

            // MonthName follows CurrentUICulture, so en-US is set to get "March" and "April".
            CultureInfo.CurrentUICulture = new CultureInfo("en-US");
            var byType = SaleStatisticsByObjectTypeCollection.Get(from, till);
            Assert.Equal(new[] { ("March", 2001, 700m), ("March", 2020, 100m), ("April", 2020, 50m) },
                byType.Select(r => (r.MonthName, r.IDObjectType, r.SalesPrice)));
            Assert.Equal(3, (await SaleStatisticsByObjectTypeCollection.GetAsync(from, till)).Count);
            Assert.Empty(SaleStatisticsCollection.Empty());
        }

        private static (int Owner, int Branch, int ShopA, int ShopB) WebShopOrders()
        {
            var u = Db.SignInNew();
            // shopB is only the shopA ID plus 100000, with no Object row of its own. Shop B has no
            // logo, and the dial cache is cleared so the new shop settings are read.
            int shopA = Db.Exec("INSERT INTO Object (IDObjectType) VALUES (1001)"), shopB = shopA + 100000;
            Db.Scalar("INSERT INTO ContactWebShopSetting (IDWebShop, Name, Logo, LogoBin) VALUES (@shopA, 'Shop A', 'a.png', @bin), (@shopB, 'Shop B', NULL, NULL)",
                new { shopA, shopB, bin = new byte[] { 1, 2 } });
            DialCache.RemoveDial("ContactWebShopSettingDialX");
            int item = Item(2001, "Tyre");
            int customer = Db.NewContact(1003, "Eva", u.IDOwner), vehicle = Db.NewContact(1200, "Car", u.IDOwner);
            Db.Scalar("INSERT INTO ContactVehicle (IDContact, SPZ) VALUES (@vehicle, '1AB2345')", new { vehicle });

            // Order a is a pickup for Shop A with a work plan. Only its line with B2C state "NEW"
            // is expected in the open web-shop report, not the line without a state.
            int a = Order(u.IDOwner, u.IDBranch, March, flag: 0x2, webShop: shopA);
            Db.Scalar("UPDATE Doc SET IsPickup = 1 WHERE IDDoc = @a", new { a });
            Line(a, item, 2, 200m, b2c: "NEW");
            Line(a, item, 1, 10m);
            Plan(a, WorkSource(u.IDOwner, u.IDBranch, 2000, "Lift"), new DateTime(2025, 3, 12, 9, 0, 0));
            int b = Order(u.IDOwner, u.IDBranch, April, webShop: shopB);
            Role(b, 3010, customer);
            Role(b, 3200, vehicle);
            // An item with an empty name makes the description come from the vehicle SPZ and the
            // customer name.
            Line(b, Item(2001, ""), 1, 100m, b2c: "PAID");
            Line(Order(u.IDOwner, u.IDBranch, April), item, 1, 100m, b2c: "NEW");
            // The state 1 order of Shop A is left out of every expected row count.
            Line(Order(u.IDOwner, u.IDBranch, April, state: 1, webShop: shopA), item, 1, 100m, b2c: "NEW");
            return (u.IDOwner, u.IDBranch, shopA, shopB);
        }

        [Fact]
        public async Task OpenWebShopLinesWithDateDescriptionAndShop()
        {
            var w = WebShopOrders();
            var list = OrderOutFlowOpenedByWebShopCollection.Get(new[] { w.ShopA, w.ShopB });
            Assert.Equal(2, list.Count);
            var (a, b) = (list[0], list[1]);
            // For order a, the date is the work plan start, 12 March 9:00, not the document date.
            Assert.Equal((new DateTime(2025, 3, 12, 9, 0, 0), "Tyre", "Shop A", "a.png", true, true, 2m, "NEW", 2),
                (a.Date, a.Description, a.WebShopName, a.WebShopLogo, a.HasWebShopLogo, a.IsPickup, a.Amount, a.B2CFlowStateCode, a.DocFlag));
            Assert.Equal(new byte[] { 1, 2 }, a.WebShopLogoBin);
            // Order b has no plan, so its date is the April document date. With no logo,
            // WebShopLogo is an empty string and the binary logo is null.
            Assert.Equal((April, "1AB2345, Eva", "Shop B", "", false, (byte[])null), (b.Date, b.Description, b.WebShopName, b.WebShopLogo, b.HasWebShopLogo, b.WebShopLogoBin));

            Assert.Single(await OrderOutFlowOpenedByWebShopCollection.GetAsync(new[] { w.ShopB }));
            // With a null shop list the order without a web shop is also returned, and its shop
            // fields read as empty strings and a null logo.
            var all = OrderOutFlowOpenedByWebShopCollection.Get(null);
            Assert.Equal(3, all.Count);
            Assert.Equal((string.Empty, string.Empty, (byte[])null), (all[2].WebShopName, all[2].WebShopLogo, all[2].WebShopLogoBin));
        }

        [Fact]
        public async Task SaleBoardLoadsItsCollectionsLazily()
        {
            var w = WebShopOrders();
            // Get returns an existing board (IsNew false). Each collection then stays null until
            // its background load ends, hence Loaded. MechanicOrdersTotals is empty because no
            // line has a mechanic, and the debt report is empty because no order has a due date.
            // The loads leave IsDirty false.
            var board = SaleBoard.Get();
            Assert.False(board.IsNew);
            board.SetSaleStatisticsDateRange(new DateTime(2025, 1, 1), new DateTime(2025, 12, 31));
            board.SetOrderOutOutputDateRange(new DateTime(2025, 3, 1), new DateTime(2025, 3, 31));
            board.SetMechanicOrdersTotalsDateRange(new DateTime(2025, 1, 1), new DateTime(2025, 12, 31));

            Assert.Equal(3, (await Loaded(() => board.OrderOutFlowOpenedByWebShopCollection)).Count);
            Assert.Equal(2, (await Loaded(() => board.OrderOutOpenedByFlagTotalsCollection)).Count);
            Assert.Equal(2, (await Loaded(() => board.SaleStatisticsByObjectTypeCollection)).Count);
            Assert.Equal(2, (await Loaded(() => board.OrderOutOutputCollection)).Count);
            Assert.Empty(await Loaded(() => board.MechanicOrdersTotalsCollection));
            Assert.Empty(await Loaded(() => board.FlowDebtInvoiceByDateRangeTotalsCollection));
            Assert.False(board.IsDirty);
        }

        [Fact]
        public async Task SaleBoardRangeSettersMakeTheNextReadReload()
        {
            var w = WebShopOrders();
            var board = SaleBoard.Get();
            var changed = new List<string>();
            // The handler locks the list because change events may arrive from load threads.
            board.PropertyChanged += (s, e) => { lock (changed) changed.Add(e.PropertyName); };

            board.SetSaleStatisticsDateRange(new DateTime(2025, 3, 1), new DateTime(2025, 3, 31));
            var march = await Loaded(() => board.SaleStatisticsByObjectTypeCollection);
            Assert.Single(march);
            // A second read returns the cached instance without loading again.
            Assert.Same(march, board.SaleStatisticsByObjectTypeCollection);
            // A new range sets the collection back to null at once, and the next read loads the
            // full year.
            board.SetSaleStatisticsDateRange(new DateTime(2025, 1, 1), new DateTime(2025, 12, 31));
            Assert.Equal(new DateTime(2025, 1, 1), board.SaleStatisticsDateFrom);
            Assert.Null(board.SaleStatisticsByObjectTypeCollection);
            Assert.Equal(2, (await Loaded(() => board.SaleStatisticsByObjectTypeCollection)).Count);

            Assert.Equal(3, (await Loaded(() => board.OrderOutFlowOpenedByWebShopCollection)).Count);
            // Setting the shop filter likewise empties the collection, so only Shop B's line is
            // loaded.
            board.IDWebShopListOrderOutFlowOpened = new[] { w.ShopB };
            Assert.Single(await Loaded(() => board.OrderOutFlowOpenedByWebShopCollection));
            // Superset checks that every raised property name is one of the two collection names.
            lock (changed) Assert.Superset(new HashSet<string> { nameof(SaleBoard.SaleStatisticsByObjectTypeCollection), nameof(SaleBoard.OrderOutFlowOpenedByWebShopCollection) }, new HashSet<string>(changed));

            board.SetOrderOutOutputDateRange(new DateTime(2025, 4, 1), new DateTime(2025, 4, 30));
            Assert.Equal(2, (await Loaded(() => board.OrderOutOutputCollection)).Count);
            board.SetOrderOutOutputDateRange(new DateTime(2024, 1, 1), new DateTime(2024, 1, 31));
            // A range with no sales still yields a non-null empty collection.
            Assert.Empty(await Loaded(() => board.OrderOutOutputCollection));
        }

        [Fact]
        public async Task SaleBoardRangeSetWhileALoadRunsIsLoaded()
        {
            WebShopOrders();
            var board = SaleBoard.Get();
            board.SetSaleStatisticsDateRange(new DateTime(2025, 3, 1), new DateTime(2025, 3, 31));
            Assert.Null(board.SaleStatisticsByObjectTypeCollection); // starts the March load
            // The range changes while the March load runs. The board must end with the full-year
            // result of 2 rows, checked again once IsBusy clears so that a late March result
            // cannot replace it.
            board.SetSaleStatisticsDateRange(new DateTime(2025, 1, 1), new DateTime(2025, 12, 31));
            Assert.Equal(2, (await Loaded(() => board.SaleStatisticsByObjectTypeCollection)).Count);
            await Loaded(() => board.IsBusy ? null : board);
            Assert.Equal(2, board.SaleStatisticsByObjectTypeCollection.Count);
        }

        [Fact]
        public async Task ServiceOrdersPlannedInRange()
        {
            var u = Db.SignInNew();
            int lift = WorkSource(u.IDOwner, u.IDBranch, 2000, "Lift"), jan = WorkSource(u.IDOwner, u.IDBranch, 1010, "Jan");
            int customer = Db.NewContact(1003, "Eva", u.IDOwner), driver = Db.NewContact(1003, "Karel", u.IDOwner), owner = Db.NewContact(1001, "Fleet", u.IDOwner);
            int vehicle = Db.NewContact(1200, "Car", u.IDOwner);
            // The brand carries a trailing space and the model is null, yet FullModelName is
            // expected as just "Audi".
            Db.Scalar("INSERT INTO ContactVehicle (IDContact, SPZ, BrandName, ModelSerieName, IDContactDriver) VALUES (@vehicle, '1AB2345', 'Audi ', NULL, @driver)", new { vehicle, driver });
            OrderRows.VehicleOwner(u.IDOwner, vehicle, owner);
            Db.Scalar("INSERT INTO ContactPhone (IDContact, IDContactPhoneType, Value) VALUES (@driver, 2, '777111222')", new { driver });

            // Order a pays by type 1 ("Bank transfer") and has flag 0x100002; IsProcessing is
            // expected true for it and false for order b with flag 0x1.
            int a = Order(u.IDOwner, u.IDBranch, March, flag: 0x100002, payType: 1);
            Role(a, 3010, customer);
            Role(a, 3200, vehicle);
            // Two plans: the 12 March one gives WorkPlanTime 9:30 when the range is that single
            // day.
            Plan(a, lift, new DateTime(2025, 3, 12, 9, 30, 0));
            Plan(a, lift, new DateTime(2025, 3, 13, 9, 0, 0));
            int f = Line(a, Item(2001, "Tyre"), 4, 400m);
            Db.Scalar("UPDATE Flow SET AmountBackorder = 2 WHERE IDFlow = @f", new { f });
            Db.Scalar("INSERT INTO FlowWorkSource (IDFlow, IDWorkSource) VALUES (@f, @jan)", new { f, jan });
            Db.Scalar("INSERT INTO DocText (IDDoc, IDTextType, Text) VALUES (@a, 10010, 'Noisy brakes')", new { a });
            // Two identical tyre dimensions appear only once in StoreOutDescription.
            Db.Scalar("INSERT INTO FlowStoreExternal (IDDoc, IDStoreExternalType, PneuDimension) VALUES (@a, 10, '205/55 R16'), (@a, 10, '205/55 R16')", new { a });
            int b = Order(u.IDOwner, u.IDBranch, March, flag: 0x1, payType: 2);
            Plan(b, lift, new DateTime(2025, 3, 12, 8, 0, 0));
            Plan(Order(u.IDOwner, u.IDBranch, March), lift, new DateTime(2025, 3, 20, 8, 0, 0));

            DateTime from = new DateTime(2025, 3, 12), to = new DateTime(2025, 3, 12);
            // With true as the third argument only order a, which has a vehicle role, is returned
            // for 12 March. With false, the vehicle-less order b is returned.
            var list = OrderOutServiceInfoCollection.Get(from, to, true, null);
            var r = list.Single();
            Assert.Equal((a, "OO" + a, "Bank transfer", true, "1AB2345", new DateTime(2025, 3, 12), new TimeSpan(9, 30, 0)),
                (r.IDDoc, r.DocNum, r.PayTypeName, r.HasBankPayType, r.SPZ, r.WorkPlanDate, r.WorkPlanTime));
            Assert.Equal(("Eva", "Karel", "777111222", "Fleet", "Audi", "205/55 R16", "Noisy brakes", 2m),
                (r.CustomerName, r.VehicleDriverName, r.VehicleDriverPhone, r.VehicleOwnerName, r.FullModelName, r.StoreOutDescription, r.DocNote, r.AmountBackorder));
            Assert.Equal(new[] { jan }, r.IDFlowWorkSourceList);
            Assert.True(r.IsProcessing);

            var noVehicle = (await OrderOutServiceInfoCollection.GetAsync(from, to, false, null)).Single();
            Assert.Equal((b, false, false, "Cash"), (noVehicle.IDDoc, noVehicle.IsProcessing, noVehicle.HasBankPayType, noVehicle.PayTypeName));
            // Order a passes a fourth-argument filter of {2} but not {1}. The third order, on 20
            // March, has no vehicle role and is not returned.
            Assert.Equal(a, OrderOutServiceInfoCollection.Get(from, new DateTime(2025, 3, 31), true, new[] { 2 }).Single().IDDoc);
            Assert.Empty(OrderOutServiceInfoCollection.Get(from, to, true, new[] { 1 }));
            Assert.Empty(OrderOutServiceInfoCollection.New());
            Assert.Empty(await OrderOutServiceInfoCollection.NewAsync());
        }

        [Fact]
        public async Task FreeWorkTermsPagedWithTotalCount()
        {
            var u = Db.SignInNew();
            var other = Db.NewBranchUser();
            int lift = WorkSource(u.IDOwner, u.IDBranch, 2000, "Lift");
            WorkSource(u.IDOwner, u.IDBranch, 1010, "Jan");
            int otherLift = WorkSource(other.IDOwner, other.IDBranch, 2000, "Lift");
            int narrow = WorkSource(u.IDOwner, u.IDBranch, 2000, "Narrow");
            Db.Scalar("UPDATE WorkSource SET IDWorkTypeList = '[2]', MaxTyreDimension = 15 WHERE IDWorkSource = @narrow", new { narrow });
            Plan(Order(u.IDOwner, u.IDBranch, March), lift, new DateTime(2025, 5, 5, 9, 0, 0));
            DateTime from = new DateTime(2025, 5, 5, 8, 0, 0), till = new DateTime(2025, 5, 5, 12, 0, 0);

            // The lift is booked 9 to 10 on 5 May, so 8 to 12 leaves three free one-hour terms: 8,
            // 10 and 11. With 1 and 2 as the seventh and eighth arguments, the first page holds
            // two of them and TotalCount is still 3. Jan (type 1010) and Narrow give no terms
            // here.
            var page1 = WorkTermCollection.Get(1, 1, 16, from, till, int.MinValue, 1, 2, u.IDBranch);
            Assert.Equal(3, page1.TotalCount);
            Assert.Equal(new[] { (u.IDBranch, lift, 8, 9), (u.IDBranch, lift, 10, 11) },
                page1.Select(t => (t.IDBranch, t.IDWorkSource, t.DateTimeFrom.Hour, t.DateTimeTill.Hour)));
            var page2 = await WorkTermCollection.GetAsync(1, 1, 16, from, till, int.MinValue, 2, 2, u.IDBranch);
            Assert.Equal((3, 11), (page2.TotalCount, page2.Single().DateTimeFrom.Hour));

            // A sixth argument of 2 caps both TotalCount and the returned terms at 2.
            var capped = WorkTermCollection.Get(1, 1, 16, from, till, 2, int.MinValue, int.MinValue, u.IDBranch);
            Assert.Equal((2, 2), (capped.TotalCount, capped.Count));
            // int.MinValue as the branch lets the other branch's lift in.
            var anyBranch = WorkTermCollection.Get(1, 1, 16, from, till, int.MinValue, int.MinValue, int.MinValue, int.MinValue);
            Assert.Contains(anyBranch, t => t.IDWorkSource == otherLift);
            // A first argument of 2 and a third of 15, matching Narrow's work type list [2] and
            // MaxTyreDimension 15, bring Narrow in.
            Assert.Contains(WorkTermCollection.Get(2, 1, 15, from, till, int.MinValue, int.MinValue, int.MinValue, u.IDBranch), t => t.IDWorkSource == narrow);
            // An empty collection reports int.MinValue as TotalCount, not 0.
            Assert.Equal(int.MinValue, WorkTermCollection.Empty().TotalCount);
        }

        [Fact]
        public void ModesSwitchTheReportsToTheVOISDWConnection()
        {
            Sales();
            var config = ApplicationContext.ConfigurationManager;
            string voisdw = config.GetConnectionString("VOISDW");
            DateTime from = new DateTime(2025, 1, 1), till = new DateTime(2025, 12, 31);
            try
            {
                // VOISDW is pointed at the VOIS database so the reports can run against it. The
                // finally clause puts back the saved string and both modes.
                config.SetValue("ConnectionStrings:VOISDW", config.GetConnectionString("VOIS"));
                Assert.NotEmpty(MechanicOrdersTotalsCollection.Get(from, till).Concat<object>(OrderOutOutputCollection.Get(from, till)).Concat(SaleStatisticsByObjectTypeCollection.Get(from, till)));
                // In BELSADEX mode the mechanic and output reports fail with an error containing
                // "does not exist", while sales by object type still returns rows.
                config.SetValue("BELSADEXMode", "1");
                Assert.Contains("does not exist", Assert.ThrowsAny<Exception>(() => MechanicOrdersTotalsCollection.Get(from, till)).Message);
                Assert.Contains("does not exist", Assert.ThrowsAny<Exception>(() => OrderOutOutputCollection.Get(from, till)).Message);
                Assert.NotEmpty(SaleStatisticsByObjectTypeCollection.Get(from, till));
                config.SetValue("BELSADEXMode", "0");
                // In GPD mode sales by object type fails in the same way, while the yearly sales
                // totals still return rows.
                config.SetValue("GPDMode", "1");
                Assert.Contains("does not exist", Assert.ThrowsAny<Exception>(() => SaleStatisticsByObjectTypeCollection.Get(from, till)).Message);
                Assert.NotEmpty(SaleStatisticsTotalsCollection.Get(from, till));
            }
            finally
            {
                config.SetValue("BELSADEXMode", "0");
                config.SetValue("GPDMode", "0");
                config.SetValue("ConnectionStrings:VOISDW", voisdw);
            }
        }
    }
}
