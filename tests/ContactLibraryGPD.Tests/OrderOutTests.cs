/*
 * Drives OrderOut, the workshop order object, through its public API on data each test makes: new,
 * save, load, close and delete; fulfilment state; customer and vehicle roles with the KM state
 * rule; lines added by code and by AddOrderOutFlowData; prices; backorders; stored tyres;
 * mechanics per line; and the work flag. Start signs in a new user and adds a type 1004 contact
 * for the branch, whose name the tyre tests expect as the store location summary. Tests that write
 * rows or settings the library caches clear the matching DialCache entry first. The price tests
 * register a price search provider process-wide.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Caching;
using BRATEREX.Library.BELSADEX.Doc;
using VELVITO.Library.BELSADEX.Extensions;
using VELVITO.Library.BELSADEX.PriceList;
using VELVITO.Library.BELSADEX.Sale;
using VELVITO.Library.PriceList;
using Xunit;

namespace ContactLibraryGPD.Tests
{
    /// <summary>Workshop orders on orders the tests make.</summary>
    public class OrderOutTests
    {
        /// <summary>
        /// The Object row's id becomes the IDItem; the tests pass category "PNEU" to mark tyre
        /// items.
        /// </summary>
        private static int NewItem(string code, int idObjectType = 2001, string category = null, string name = null)
        {
            int id = Db.Exec("INSERT INTO Object (IDObjectType) VALUES (@t)", new { t = idObjectType });
            Db.Scalar("INSERT INTO Item (IDItem, IDObjectType, Code, Name, CategoryPropCode) VALUES (@id, @t, @code, @name, @category)",
                new { id, t = idObjectType, code, name = name ?? "Item " + code, category });
            return id;
        }

        /// <summary>
        /// Reuses an existing item of the code, or else makes one of object type 2002 with the
        /// given name; the discarding and store-out lines need these codes to exist.
        /// </summary>
        private static int ItemByCode(string code, string name)
            => Convert.ToInt32(Db.Scalar("SELECT IDItem FROM Item WHERE Code = @code LIMIT 1", new { code }) ?? NewItem(code, 2002, null, name));

        /// <summary>
        /// Every vehicle gets the same plate text; a null km leaves the vehicle's KM state empty.
        /// </summary>
        private static int NewVehicle(int idOwner, int? km, int idVehicleKind = 1210)
        {
            int id = Db.NewContact(1200, "1AB2345", idOwner);
            Db.Scalar("INSERT INTO ContactVehicle (IDContact, SPZ, IDVehicleKind, KMState) VALUES (@id, '1AB2345', @k, @km)", new { id, k = idVehicleKind, km });
            return id;
        }

        private static (int Owner, int Branch, int User) Start()
        {
            var u = Db.SignInNew();
            Db.NewContact(1004, "Store A", u.IDOwner, u.IDBranch);
            return (u.IDOwner, u.IDBranch, u.IDUser);
        }

        private static OrderOut NewOrder((int Owner, int Branch, int User) u, int customer = int.MinValue, int vehicle = int.MinValue)
            => OrderOut.New(10003, u.Branch, u.Owner, 1, customer, int.MinValue, vehicle);

        /// <summary>
        /// Callers carry on with the object Save returns.
        /// </summary>
        private static OrderOut Save(OrderOut o) => (OrderOut)o.Save();

        [Fact]
        public async Task NewSaveGetCloseDelete()
        {
            var u = Start();
            int customer = Db.NewContact(1003, "Customer");
            // NewAsync fills Customer from the contact and prepares the tyre collection before the
            // first save.
            var order = await OrderOut.NewAsync(10003, u.Branch, u.Owner, 1, customer, int.MinValue, int.MinValue);
            Assert.True(order.IsNew);
            Assert.NotNull(order.OrderOutFlowStoreExternalCollection);
            Assert.Equal("Customer", order.Customer);
            order.DocNote = "Brakes";
            order = Save(order);
            Assert.False(order.IsNew);
            // The role is stored with the customer's name; the saved order shows the number pDoc_IU made.
            Assert.Equal("Customer", Db.Scalar("SELECT ContactName FROM DocContactRole WHERE IDDoc = @id", new { id = order.IDDoc }));
            Assert.Equal(Db.Scalar("SELECT DocNumber FROM Doc WHERE IDDoc = @id", new { id = order.IDDoc }), order.DocNumber);

            var loaded = await OrderOut.GetAsync(order.IDDoc);
            Assert.Equal("Brakes", loaded.DocNote);
            Assert.Equal("Customer", loaded.DocContactRoleCustomer.ContactName);
            Assert.Equal(order.IDDoc, loaded.OrderOutState.IDDoc);
            // The state of an order without lines has an amount of zero.
            Assert.Equal(0m, OrderOutState.Get(order.IDDoc).Amount);

            await loaded.CloseAsync();
            Assert.True(loaded.IsClosed && loaded.IsReadOnly);
            Assert.True(OrderOut.Get(order.IDDoc).IsClosed);

            var other = Save(NewOrder(u));
            // Delete only marks the object; the row is removed by the Save that follows.
            other.Delete();
            other.Save();
            Assert.Null(Db.Scalar("SELECT IDDoc FROM Doc WHERE IDDoc = @id", new { id = other.IDDoc }));
        }

        [Fact]
        public async Task FulfilmentStateFromLaterDocuments()
        {
            var u = Start();
            int item = NewItem("F" + Guid.NewGuid().ToString("N").Substring(0, 10));
            var order = await Save(NewOrder(u)).AddOrderOutFlowAsync(new[] { AddOrderOutFlowData.Get(item, int.MinValue, OrderOutFlowItemAction.New, 5m, OrderOutFlowAmountAction.Set, null) });
            int source = order.FlowCollection.Single().ID;
            // Inserts a document of the given type and state with one flow whose IDFlowSource is
            // the order's line, which ties it to the order's state.
            int Later(int idDocType, int idState, decimal amount)
            {
                int doc = Db.Exec("INSERT INTO Object (IDObjectType, IDState) VALUES (@idDocType, @idState)", new { idDocType, idState });
                Db.Scalar("INSERT INTO Doc (IDDoc, IDDocType, IDOwnerCompany, IDOwnerBranch, DocDate) VALUES (@doc, @idDocType, @o, @b, CURDATE())", new { doc, idDocType, o = u.Owner, b = u.Branch });
                int flow = Db.Exec("INSERT INTO Object (IDObjectType) VALUES (9000)");
                Db.Scalar("INSERT INTO Flow (IDFlow, IDDoc, RowNumber, IDItem, Amount, IDFlowSource) VALUES (@flow, @doc, 10, @item, @amount, @source)", new { flow, doc, item, amount, source });
                return doc;
            }
            // Two issues (10006) and a closed invoice (10007) take over the order's line.
            Later(10006, 1, 2m);
            // AmountOut sums both issues, 2 + 1 = 3, while IDDocOut and its state come from the
            // issue made last, whose state is 0. The invoice gives 3 with state 1, and with no
            // block document the amount is 0 and the id int.MinValue.
            int issue = Later(10006, 0, 1m), invoice = Later(10007, 1, 3m);
            var s = OrderOut.Get(order.IDDoc).OrderOutState;
            Assert.Equal((5m, 3m, issue, 0), (s.Amount, s.AmountOut, s.IDDocOut, s.IDDocStateOut));
            Assert.Equal((3m, invoice, 1), (s.AmountInvoice, s.IDDocInvoice, s.IDDocStateInvoice));
            Assert.Equal((0m, int.MinValue), (s.AmountBlock, s.IDDocBlock));
        }

        [Fact]
        public async Task CustomerVehicleAndKMState()
        {
            var u = Start();
            int customer = Db.NewContact(1003, "Jana");
            int vehicle = NewVehicle(u.Owner, 50000);
            var order = NewOrder(u);
            // A partner for the customer whose business conditions carry currency 2; setting the
            // customer role then copies that currency into the order.
            int partner = Db.Exec("INSERT INTO Partner (IDContact, IDObjectType, IDOwner) VALUES (@customer, 3010, @o)", new { customer, o = u.Owner });
            Db.Scalar("INSERT INTO PartnerBizCond (IDPartner, IDObjectType, IDCurrency) VALUES (@partner, 3010, 2)", new { partner });
            await order.SetDocContactRoleCustomerAsync(customer, 1003, "Jana");
            Assert.Equal(("Jana", customer, 2), (order.Customer, order.DocBizCond.IDContactPartner, order.IDCurrency));
            // Linking the vehicle loads its 50000 km into VehicleData.
            await order.SetDocContactRoleVehicleAsync(vehicle, 1200, "1AB2345", false, false);
            Assert.True(order.HasDocContactRoleVehicle);
            Assert.Equal(50000, order.VehicleData.KM);

            // The KM state rule: not above the vehicle's original KM is refused, unless set through SetKMState.
            order.KMState = 49000;
            Assert.Contains(order.BrokenRulesCollection, b => b.Property == "KMState");
            // One above the original passes the rule.
            order.KMState = 50001;
            Assert.True(order.IsValid);
            // SetKMState bypasses the rule: 40000 leaves no broken rule, and the KMUpdated bit and
            // flag stay clear.
            order.SetKMState(40000);
            Assert.DoesNotContain(order.BrokenRulesCollection, b => b.Property == "KMState");
            Assert.Equal((0, false), (order.Flag & 1048576, order.VehicleData.KMUpdated));
            // 52000 is above 50000, so the vehicle's KM follows it.
            order.SetKMState(52000);
            Assert.Equal(52000, order.VehicleData.KM);
            order = Save(order);

            // The KMUpdated flag (bit 2^20) puts the KM into the order's XML and the vehicle.
            var loaded = OrderOut.Get(order.IDDoc);
            Assert.Equal(52000, loaded.KMState);
            Assert.NotEqual(0, loaded.Flag & 1048576);
            Assert.Equal(52000, Convert.ToInt32(Db.Scalar("SELECT KMState FROM ContactVehicle WHERE IDContact = @vehicle", new { vehicle })));
            Assert.Equal(52000, Convert.ToInt32(Db.Scalar("SELECT KMState FROM Doc WHERE IDDoc = @id", new { id = order.IDDoc })));
            // SetKMUpdated(false) clears the flag bit on the loaded order.
            loaded.SetKMUpdated(false);
            Assert.Equal(0, loaded.Flag & 1048576);
            // Linking another vehicle drops the KM state of the first.
            await loaded.SetDocContactRoleVehicleAsync(NewVehicle(u.Owner, 1000), 1200, "2AB2345", false, false);
            Assert.Equal(int.MinValue, loaded.KMState);

            // Another open order of the vehicle is found; a document type that needs a customer can allow an anonymous one.
            var second = NewOrder(u, int.MinValue, vehicle);
            // Code 2, together with the first order's id, reports an open order for the same
            // vehicle, and the message names the plate.
            var (code, message, idDoc) = await second.OpenedForVehicleExistsAsync();
            Assert.Equal(2, code);
            Assert.Equal(order.IDDoc, idDoc);
            Assert.Contains("Vehicle 1AB2345 already", message);
            // Document type 10036 needs a customer, so the new order stays invalid until
            // AllowAnonymousCustomer is called.
            var anonymous = OrderOut.New(10036, u.Branch, u.Owner, 1);
            Assert.False(anonymous.IsValid);
            anonymous.AllowAnonymousCustomer();
            Assert.True(anonymous.IsValid);
        }

        [Fact]
        public async Task VehicleWithoutKM()
        {
            var u = Start();
            var order = NewOrder(u);
            await order.SetDocContactRoleVehicleAsync(NewVehicle(u.Owner, null), 1200, "1AB2345", false, false);
            // A vehicle without KM gives int.MinValue in VehicleData and a NULL KMState on the
            // saved document.
            Assert.Equal(int.MinValue, order.VehicleData.KM);
            order = Save(order);
            Assert.Null(Db.Scalar("SELECT KMState FROM Doc WHERE IDDoc = @id", new { id = order.IDDoc }));
        }

        [Fact]
        public async Task LinesByCodeAndData()
        {
            var u = Start();
            string code = "O" + Guid.NewGuid().ToString("N").Substring(0, 10);
            int idItem = NewItem(code, 2001, null, "Wiper");
            int service = NewItem(code + "S", 2002, null, "Labour");
            AvalancheX.Services.ServiceProvider.Register<IPriceSearchProvider>(null); // the core search
            // Price type 4 is set for the item at the branch, and types 4 and 6960 for the service
            // at the owner.
            PriceSearchTests.NewPrice(u.Branch, idItem, 4, 150m);
            PriceSearchTests.NewPrice(u.Owner, service, 4, 300m);
            PriceSearchTests.NewPrice(u.Owner, service, 6960, 80m);
            var order = Save(NewOrder(u));

            // The line is found by its item code and gets amount 1.
            order = await order.AddGeneralItemOrderOutFlowAsync(code);
            var flow = order.FlowCollection.Single();
            Assert.Equal(idItem, flow.IDItem);
            Assert.Equal(1m, flow.Amount);
            // Added lines get the minimum price; service lines then the service net cost (type 6960).
            Assert.Equal(150m, flow.StorePrice);
            // The service line gets 80 from type 6960, not 300 from type 4.
            Assert.Equal(80m, order.FlowCollection.AddNew(service, int.MinValue).StorePrice);
            // The extra line is removed while unsaved, so the database still holds only the line
            // added by code.
            order.FlowCollection.Remove(order.FlowCollection.Last());
            // The full name joins code and name with a space.
            Assert.Equal(code + " Wiper", flow.GetFullItemName());
            Assert.Equal(1, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM Flow WHERE IDDoc = @id", new { id = order.IDDoc })));

            // An unknown code is refused.
            var e = await Assert.ThrowsAsync<AvalancheException>(() => order.AddGeneralItemOrderOutFlowAsync("NOSUCH-" + code));
            Assert.Contains("NOSUCH-" + code, e.Message);

            // TryFind adds to the existing line, New makes another one.
            order = await order.AddOrderOutFlowAsync(new[] { AddOrderOutFlowData.Get(idItem, int.MinValue, OrderOutFlowItemAction.TryFind, 2m, OrderOutFlowAmountAction.Add, "two more") });
            // TryFind with Add puts 2 onto the existing 1, giving 3, instead of making a new line.
            Assert.Equal(3m, order.FlowCollection.Single().Amount);
            order = await order.AddOrderOutFlowAsync(new[] { AddOrderOutFlowData.Get(idItem, int.MinValue, OrderOutFlowItemAction.New, 5m, OrderOutFlowAmountAction.Set, null) });
            // New with Set makes a second line of 5, and reloading shows both lines.
            Assert.Equal(new[] { 3m, 5m }, OrderOut.Get(order.IDDoc).FlowCollection.Select(f => f.Amount).ToArray());
        }

        [Fact]
        public async Task CustomersOwnVOISMinimumPrice()
        {
            var u = Start();
            int customer = Db.NewContact(1003, "VOIS customer", u.Owner);
            Db.Scalar("INSERT INTO Partner (IDContact, IDObjectType, IDOwner) VALUES (@customer, 3010, @o)", new { customer, o = u.Owner });
            Db.Scalar("INSERT INTO ContactVOIS (IDContact, VOISIDContact) VALUES (@customer, '77')", new { customer });
            Db.Scalar("INSERT INTO ContactBranchInfo (IDBranch, IDAnonymousVOIS, StockCode) VALUES (@b, 900, 'S1')", new { b = u.Branch });
            // Clears the cached branch info so the row just written is read.
            DialCache.RemoveDial("ContactBranchInfoDialGPDX");
            int item = PriceSearchTests.NewItem("Valve", vois: true);
            // The branch's anonymous VOIS contact 900 lists 7.90 and the customer's VOIS contact
            // 77 lists 6.80 for the item.
            Db.Scalar("INSERT INTO VECTPriceList (IDItem, IDContactPartner, CurrencyCode, Type, PricePartner, ListPrice) VALUES (@item, 900, 'CZK', 306, 7.90, 10), (@item, 77, 'CZK', 306, 6.80, 10)", new { item }, "VOIS");
            AvalancheX.Services.ServiceProvider.Register<IPriceSearchProvider>(new PriceSearchProvider());
            // The provider is registered process-wide, so finally puts back null.
            try
            {
                var order = await Save(NewOrder(u, customer)).AddOrderOutFlowAsync(new[] { AddOrderOutFlowData.Get(item, int.MinValue, OrderOutFlowItemAction.New, 1m, OrderOutFlowAmountAction.Set, null) });
                // The line takes the customer's own 6.80 instead of the anonymous 7.90.
                Assert.Equal(6.80m, order.FlowCollection.Single().StorePrice);
            }
            finally { AvalancheX.Services.ServiceProvider.Register((IPriceSearchProvider)null); }
        }

        [Fact]
        public async Task BackorderBeyondTheStoresFreeStock()
        {
            var u = Start();
            int item = NewItem("B" + Guid.NewGuid().ToString("N").Substring(0, 10));
            // Amount 8 minus BlockAmount 1 gives the 7 free pieces.
            Db.Scalar("INSERT INTO StoreItem (IDStore, IDBranch, IDItem, Amount, BlockAmount) VALUES (@b, @b, @item, 8, 1)", new { b = u.Branch, item });
            // Two lines of the item share the store's free stock of 7: the second lacks 1.
            var line = AddOrderOutFlowData.Get(item, u.Branch, OrderOutFlowItemAction.New, 4m, OrderOutFlowAmountAction.Set, null);
            // The same data twice makes two lines, because the action is New.
            var order = await Save(NewOrder(u)).AddOrderOutFlowAsync(new[] { line, line });
            Assert.Equal(new[] { 0m, 1m }, order.FlowCollection.OrderBy(f => f.RowNumber).Select(f => f.AmountBackorder));
            // The backorder makes the reloaded order require confirmation.
            Assert.True(OrderOut.Get(order.IDDoc).IsOrderOutFlowWithAmountBackorderConfirmRequired);
        }

        /// <summary>An earlier order of the vehicle stored 5 tyres; a car has 4 wheels.</summary>
        private static async Task<OrderOut> OrderWithStoredTyres((int Owner, int Branch, int User) u, int vehicle)
        {
            // The earlier order carries the vehicle but no customer; its five type 10 tyres sit at
            // the order's default wheel store, with tread depths 4 to 8.
            var earlier = NewOrder(u, int.MinValue, vehicle);
            for (int i = 0; i < 5; i++)
            {
                var t = earlier.OrderOutFlowStoreExternalCollection.AddNew(10);
                t.IDContactLocation = earlier.DefaultIDStoreVehicleWheels;
                t.PneuDimension = "205/55 R16";
                t.PneuBrandModel = "Nokian";
                t.TreadDepth = 4 + i;
            }
            Save(earlier);
            // Returns a second order of the same vehicle with a customer, saved and reloaded, so
            // the earlier tyres appear on it as sources.
            return OrderOut.Get(Save(NewOrder(u, Db.NewContact(1003, "Petr"), vehicle)).IDDoc);
        }

        [Fact]
        public async Task TyresSwapDiscardSummariesReset()
        {
            var u = Start();
            int vehicle = NewVehicle(u.Owner, 1000);
            var order = await OrderWithStoredTyres(u, vehicle);
            var tyres = order.OrderOutFlowStoreExternalCollection;
            // All five earlier tyres show as pending sources before anything is done.
            Assert.Equal(5, tyres.Count(t => t.IsStoreDescriptorSource && t.IsStoreDescriptorPending));
            Assert.Equal("5x 205/55 R16 Nokian", order.StoreFlowStoreSummary);
            Assert.Equal("Store A", order.StoreFlowStoreLocationSummary);
            Assert.True(order.CanAddStoreOutOrderOutFlow());

            // Swapping puts four of the five tyres on the vehicle and discards one; the lowest
            // tread left on the vehicle is 5, so the discarded tyre is the 4 mm one.
            order.SwapOrderOutFlowStoreExternalCollection();
            Assert.Equal("4x 205/55 R16 Nokian", order.VehicleFlowStoreSummary);
            Assert.Equal("1x 205/55 R16 Nokian", order.DiscardedFlowStoreSummary);
            Assert.Equal(5m, tyres.Where(t => t.IsVehicleExternalType).Min(t => t.TreadDepth));
            Assert.Equal(string.Empty, order.StoreFlowStoreSummary);
            // After one swap the order can't swap again.
            Assert.False(order.CanSwapOrderOutFlowStoreExternalCollection());

            // The discarding line takes the discarded tyres as its note.
            string code = Convert.ToString(Db.Scalar("SELECT Code FROM Item WHERE IDItem = @id", new { id = ItemByCode("VYRAD", "Discarding") }));
            Assert.True(order.CanAddDiscardingOrderOutFlow());
            order = await order.AddDiscardingOrderOutFlowAsync();
            var line = order.FlowCollection.Single(f => f.ItemCode == code);
            Assert.Equal("Discarding: 205/55 R16 Nokian", line.GetFullItemName());
            // One tyre row of type 30 is stored for the discarded tyre.
            Assert.Equal(1, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM FlowStoreExternal WHERE IDDoc = @id AND IDStoreExternalType = 30", new { id = order.IDDoc })));

            // Reset drops the order's own tyres; the sources stay.
            order = OrderOut.Get(order.IDDoc);
            Assert.True(order.CanResetOrderOutFlowStoreExternalCollection());
            order.ResetOrderOutFlowStoreExternalCollection();
            Assert.True(order.OrderOutFlowStoreExternalCollection.All(t => t.IsStoreDescriptorSource));
        }

        [Fact]
        public async Task SwapKeepsTheTyresSoldOnTheOrder()
        {
            var u = Start();
            var order = await OrderWithStoredTyres(u, NewVehicle(u.Owner, 1000));
            int tyre = NewItem("T" + Guid.NewGuid().ToString("N").Substring(0, 10), 2001, "PNEU", "195/65 R15");
            order = await order.AddOrderOutFlowAsync(new[] { AddOrderOutFlowData.Get(tyre, int.MinValue, OrderOutFlowItemAction.New, 3m, OrderOutFlowAmountAction.Set, null) });
            // With five stored tyres and three sold ones, only one stored tyre fits the four
            // wheels, so four stored tyres are discarded.
            order.SwapOrderOutFlowStoreExternalCollection();
            // The 3 sold tyres and the deepest stored one stay on the car.
            Assert.Equal(new[] { 4m, 5m, 6m, 7m }, order.OrderOutFlowStoreExternalCollection.Where(t => t.IsDiscardedExternalType).Select(t => t.TreadDepth).OrderBy(d => d));
        }

        [Fact]
        public async Task StoreOutLineAndTyresFromLines()
        {
            var u = Start();
            int vehicle = NewVehicle(u.Owner, 1000);
            var order = await OrderWithStoredTyres(u, vehicle);
            // The store-out line needs an item of code VYSKL.
            ItemByCode("VYSKL", "Store out");
            order = await order.AddStoreOutOrderOutFlowAsync();
            var line = order.FlowCollection.Single(f => f.ItemCode == "VYSKL");
            Assert.Equal("Store out: 5x 205/55 R16 Nokian", line.GetFullItemName());
            // Once the store-out line exists, another can't be added.
            Assert.False(order.CanAddStoreOutOrderOutFlow());

            int tyre = NewItem("T" + Guid.NewGuid().ToString("N").Substring(0, 10), 2001, "PNEU", "195/65 R15");
            // The producer hierarchy id is derived from the item id to keep it unique, and its
            // name ends up in the tyre summary.
            Db.Scalar("INSERT INTO Hierarchy (IDHierarchy, HierarchyRoleCode, Name) VALUES (@id, 'PRODUCER', 'Michelin')", new { id = tyre + 100000 });
            Db.Scalar("INSERT INTO ItemHierarchy (IDItem, HierarchyRoleCode, IDHierarchy) VALUES (@tyre, 'PRODUCER', @id)", new { tyre, id = tyre + 100000 });
            order = await order.AddOrderOutFlowAsync(new[] { AddOrderOutFlowData.Get(tyre, int.MinValue, OrderOutFlowItemAction.New, 2m, OrderOutFlowAmountAction.Set, null) });
            // Type 10 tyres are made from the order's tyre line, two of them.
            Assert.True(order.CanAddOrderOutFlowStoreExternalFromFlowOrderOut(10));
            await order.AddOrderOutFlowStoreExternalFromFlowOrderOutAsync(10);
            Assert.Equal("5x 205/55 R16 Nokian, 2x 195/65 R15 Michelin", order.StoreFlowStoreSummary);
            // Saving writes the stored tyres into the note's "Usklad:" section.
            order.DocNote = "Keep";
            // The saved note keeps the user's text and, after a CRLF, a section listing each
            // stored tyre with its tread in mm, beginning with the 4 mm tyre.
            Assert.StartsWith("Keep\r\nUsklad: 205/55 R16 Nokian 4 mm, ", OrderOut.Get(Save(order).IDDoc).DocNote);
        }

        [Fact]
        public async Task MechanicsPerLine()
        {
            var u = Start();
            int m1 = Db.Exec("INSERT INTO WorkSource (IDContact, IDWorkSourceType, IDBranch) VALUES (@c, 1010, @b)", new { c = Db.NewContact(1003, "Karel", u.Owner, u.Branch), b = u.Branch });
            int m2 = Db.Exec("INSERT INTO WorkSource (IDContact, IDWorkSourceType, IDBranch) VALUES (@c, 1010, @b)", new { c = Db.NewContact(1003, "Pavel", u.Owner, u.Branch), b = u.Branch });
            // A mechanic of another branch, which the dial must leave out.
            int elsewhere = Db.Exec("INSERT INTO WorkSource (IDContact, IDWorkSourceType, IDBranch) VALUES (@c, 1010, @b)", new { c = Db.NewContact(1003, "Ota"), b = Db.NewContact(1002, "Other") });
            // The signed-in user is a mechanic of the branch, attached to added lines by the owner setting.
            int mine = Db.Exec("INSERT INTO WorkSource (IDContact, IDWorkSourceType, IDBranch) VALUES (@c, 1010, @b)", new { c = u.User, b = u.Branch });
            // This owner setting makes added lines get the signed-in user's work source.
            Db.Scalar("INSERT INTO OwnerSetting (IDOwner, Code, Value) VALUES (@o, 'OwnerDoc_AddFlowWorkSourceOnAddFlow', 1)", new { o = u.Owner });
            // Clears the cached work source dial so the new mechanics are read.
            DialCache.RemoveDial("WorkSourceDialX");
            string code = "S" + Guid.NewGuid().ToString("N").Substring(0, 10);
            int service = NewItem(code, 2002, null, "Alignment");
            var order = await Save(NewOrder(u)).AddOrderOutFlowAsync(new[] {
                AddOrderOutFlowData.Get(service, int.MinValue, OrderOutFlowItemAction.New, 1m, OrderOutFlowAmountAction.Set, null),
                AddOrderOutFlowData.Get(service, int.MinValue, OrderOutFlowItemAction.New, 1m, OrderOutFlowAmountAction.Set, null) });
            var (flow, second) = (order.FlowCollection.First(), order.FlowCollection.Last());
            // Both added lines carry the user as their mechanic.
            Assert.Equal(new[] { (flow.ID, mine), (second.ID, mine) }, order.FlowWorkSourceCollection.Select(w => (w.IDFlow, w.IDWorkSource)));
            Assert.Equal(ApplicationContext.User.Identity.Name, order.MechanicWorkSourceDial.Single(w => w.ID == mine).Name);
            // Target "All" with no ids removes the mechanics of every line, so a mechanic is
            // required again.
            order.SetSelectedFlowWorkSource(flow, "All", new int[0]);
            Assert.True(order.IsFlowWorkSourceRequired);
            Assert.True(order.CanSetOrderOutFlowWorkSource(flow));
            Assert.Contains(order.MechanicWorkSourceDial, w => w.ID == m1);
            Assert.DoesNotContain(order.MechanicWorkSourceDial, w => w.ID == elsewhere);

            var p = order.GetOrderOutFlowWorkSourceParams(flow);
            Assert.Equal(new[] { "Current", "All" }, (string[])p["TargetList"]);
            Assert.Equal("Alignment", p["Title"]);

            // "All" sets m1 and m2 on every line, then "Current" narrows the first line to m2
            // alone.
            order.SetSelectedFlowWorkSource(flow, "All", new[] { m1, m2 });
            order.SetSelectedFlowWorkSource(flow, "Current", new[] { m2 });
            // A mechanic set on a line not yet saved is saved with the line's id.
            var added = order.FlowCollection.AddNew(service, int.MinValue);
            order.SetSelectedFlowWorkSource(added, "Current", new[] { m1 });
            // The mechanic of a line removed before the save is not saved.
            var removed = order.FlowCollection.AddNew(service, int.MinValue);
            order.SetSelectedFlowWorkSource(removed, "Current", new[] { m2 });
            order.FlowCollection.Remove(removed);
            // Each remaining line has a mechanic again, so none is required.
            Assert.False(order.IsFlowWorkSourceRequired);
            order = Save(order);
            var stored = OrderOut.Get(order.IDDoc).FlowWorkSourceCollection.Select(w => (w.IDFlow, w.IDWorkSource)).OrderBy(x => x).ToArray();
            // The stored pairs match the selections, with the line added after loading stored
            // under its id from the save.
            Assert.Equal(new[] { (flow.ID, m2), (second.ID, m1), (second.ID, m2), (added.ID, m1) }.OrderBy(x => x).ToArray(), stored);
            // No row with a negative flow id is left for m2, the mechanic of the removed line.
            Assert.Equal(0, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM FlowWorkSource WHERE IDFlow < 0 AND IDWorkSource = @m2", new { m2 })));
            // The dial for a line marks its stored mechanics as selected.
            var selected = ((VELVITO.Library.Contact.WorkSourceDial)order.GetOrderOutFlowWorkSourceParams(flow)["WorkSourceList"]).Where(w => w.IsSelected).Select(w => w.ID);
            Assert.Equal(new[] { m2 }, selected);

            // Deleting the order deletes its lines' mechanics first.
            order.Delete();
            order.Save();
            Assert.Equal(0, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM FlowWorkSource WHERE IDFlow = @id", new { id = flow.ID })));
        }

        [Fact]
        public async Task WorkFlagPlanAndVehicleTexts()
        {
            var u = Start();
            var order = NewOrder(u);
            Assert.True(order.IsWorkFlagVisible);
            // A new order can take the initial work flag, which the save stores in ObjectFlag.
            Assert.True(order.CanSetWorkFlag(DocFlag.dfWorkInitial));
            order.SetWorkFlag(DocFlag.dfWorkInitial);
            order.DocVehicleState = "Scratched";
            order.DocVehicleRepair = "Brakes";
            order.DocVehicleDamage = "Door";
            order.InsuranceNumber = "POL-1";
            order = Save(order);
            Assert.Equal((int)DocFlag.dfWorkInitial, Convert.ToInt32(Db.Scalar("SELECT Flag FROM ObjectFlag WHERE IDObject = @id", new { id = order.IDDoc })));

            var from = new DateTime(2026, 5, 4, 9, 30, 0);
            // A work plan row written directly; the loaded order splits its start into date and
            // time.
            Db.Scalar("INSERT INTO WorkPlan (IDDoc, IDState, DateTimeFrom, DateTimeTill) VALUES (@id, 0, @from, @till)", new { id = order.IDDoc, from, till = from.AddHours(1) });
            order = OrderOut.Get(order.IDDoc);
            Assert.Equal(("Scratched", "Brakes", "Door", "POL-1"), (order.DocVehicleState, order.DocVehicleRepair, order.DocVehicleDamage, order.InsuranceNumber));
            Assert.Equal(from.Date, order.WorkPlanDate);
            Assert.Equal(from.TimeOfDay, order.WorkPlanTime);
            order.UpdateWorkFlagToStarted();
            Assert.Equal(DocFlag.dfWorkStart, order.WorkFlag);
            order = Save(order);

            // Closing sets the work to "in repair", the plans to state 1, and makes lines and tyres read-only.
            await order.CloseAsync();
            Assert.Equal(DocFlag.dfWorkInRepair, order.WorkFlag);
            Assert.Equal(1, order.FirstFlowWork.IDState);
            Assert.True(order.FlowCollection.IsReadOnly && order.OrderOutFlowStoreExternalCollection.IsReadOnly);
            // On the closed order, AddNew on the tyre collection throws InvalidOperationException
            // and setting a field throws SecurityException.
            Assert.Throws<InvalidOperationException>(() => order.OrderOutFlowStoreExternalCollection.AddNew(10));
            Assert.Throws<System.Security.SecurityException>(() => order.DocNote = "x");
            // The closed state, work flag and read-only collections survive reloading.
            var closed = OrderOut.Get(order.IDDoc);
            Assert.Equal(DocFlag.dfWorkInRepair, closed.WorkFlag);
            Assert.True(closed.FlowCollection.IsReadOnly && closed.OrderOutFlowStoreExternalCollection.IsReadOnly);
        }
    }
}
