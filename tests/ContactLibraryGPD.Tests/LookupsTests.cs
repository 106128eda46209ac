/*
 * Exercises the library's read-only lookups and small commands against rows the tests insert with
 * Db: document info rows, quick search, STK reminders, vehicle history, external IDs, tyre
 * dimension and property lists, B2B queueing and a store-in command. The private helpers build the
 * chain the library reads: an Object row whose id is reused as the Doc or Item id, DocContactRole
 * rows for vehicle and customer, and Partner and PartnerLink rows tying a vehicle to its owner and
 * driver. Most tests sign in a new user first, because NewObject records the current user's id and
 * the searches filter by owner or branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using AvalancheX;
using VELVITO.Library.B2B;
using VELVITO.Library.BELSADEX.Contact;
using VELVITO.Library.BELSADEX.Doc;
using VELVITO.Library.BELSADEX.Item;
using VELVITO.Library.BELSADEX.Store;
using Xunit;

namespace ContactLibraryGPD.Tests
{
    public class LookupsTests
    {
        /// <summary>
        /// Ten hex digits of a new GUID keep numbers, plates and codes unique between runs; plates
        /// take a shorter slice.
        /// </summary>
        private static string Uid() => Guid.NewGuid().ToString("N").Substring(0, 10);

        /// <summary>
        /// Every new object records ApplicationContext.User's IDUser as its creator, so a signed-in
        /// user is required; DocInfo's CreateUserName is read back from this.
        /// </summary>
        private static int NewObject(int idObjectType) => Db.Exec("INSERT INTO Object (IDObjectType, IDUserCreate) VALUES (@t, @u)", new { t = idObjectType, u = ApplicationContext.User.Identity.IDUser });

        /// <summary>A workshop order of the branch, with the vehicle (role 3200) and customer (role 3010) when given.</summary>
        private static int NewDoc(int owner, int branch, string number, int vehicle = 0, int customer = 0, string date = "2026-03-01")
        {
            int id = NewObject(10003);
            // KMState is fixed at 1000, which the vehicle history test expects back as DocKMState.
            Db.Scalar("INSERT INTO Doc (IDDoc, IDDocType, IDOwnerCompany, IDOwnerBranch, DocNumber, DocDate, KMState) VALUES (@id, 10003, @owner, @branch, @number, @date, 1000)", new { id, owner, branch, number, date });
            // Zero means no role, so vehicle and customer are both optional.
            if (vehicle != 0) Db.Scalar("INSERT INTO DocContactRole (IDDoc, IDDocContactRoleType, IDContact) VALUES (@id, 3200, @vehicle)", new { id, vehicle });
            if (customer != 0) Db.Scalar("INSERT INTO DocContactRole (IDDoc, IDDocContactRoleType, IDContact, ContactName) VALUES (@id, 3010, @customer, 'Customer name')", new { id, customer });
            return id;
        }

        /// <summary>
        /// Returns the new Partner id, which becomes an endpoint of PartnerLink and
        /// PartnerVehicleLink.
        /// </summary>
        private static int NewPartner(int contact, int type, int owner) => Db.Exec("INSERT INTO Partner (IDContact, IDObjectType, IDOwner) VALUES (@contact, @type, @owner)", new { contact, type, owner });

        /// <summary>A vehicle; with an owner or driver, also its vehicle partner (3200), its PartnerVehicleLink and owner link (3201).</summary>
        private static int NewVehicle(int owner, string spz, string stk = null, int vehicleOwner = 0, int driver = 0, int? branch = null)
        {
            // The contact is made under the given owner and the optional branch.
            int id = Db.NewContact(1200, spz, owner, branch);
            Db.Scalar("INSERT INTO ContactVehicle (IDContact, SPZ, STKDate, BrandName, ModelSerieName) VALUES (@id, @spz, @stk, 'Skoda', 'Octavia')", new { id, spz, stk });
            // With an owner, three partners are made under the owner company: the vehicle (3200),
            // its owner (3010) and the driver (3100). PartnerVehicleLink ties the vehicle to the
            // driver, and a 3201 link ties the vehicle to its owner.
            if (vehicleOwner != 0)
                Db.Scalar("INSERT INTO PartnerVehicleLink (IDPartner, IDPartnerDriver) VALUES (@v, @d); INSERT INTO PartnerLink (IDPartnerLinkType, IDPartnerFrom, IDPartnerTo) VALUES (3201, @v, @o)",
                    new { v = NewPartner(id, 3200, owner), o = NewPartner(vehicleOwner, 3010, owner), d = NewPartner(driver, 3100, owner) });
            return id;
        }

        private static int NewItem(string code, int idCatalog = 0)
        {
            int id = NewObject(2001);
            // An idCatalog of 0 stores a NULL catalog.
            Db.Scalar("INSERT INTO Item (IDItem, IDCatalog, IDObjectType, Code, Name) VALUES (@id, @c, 2001, @code, @name)", new { id, c = idCatalog == 0 ? (int?)null : idCatalog, code, name = "Item " + code });
            return id;
        }

        private static int NewFlow(int doc, int item, int row, decimal amount)
        {
            int id = NewObject(4000);
            // Every flow gets fixed totals of 100 excluding VAT and 121 including VAT.
            Db.Scalar("INSERT INTO Flow (IDFlow, IDDoc, RowNumber, IDItem, Amount, PriceTotalExclVAT, PriceTotalInclVAT) VALUES (@id, @doc, @row, @item, @amount, 100, 121)", new { id, doc, row, item, amount });
            return id;
        }

        /// <summary>An item with the given property values (property code, value code).</summary>
        private static void NewItemWithProps(params (string Prop, string Value)[] values)
        {
            int item = NewItem("P" + Uid());
            foreach (var (prop, value) in values)
            {
                // ON DUPLICATE KEY UPDATE with LAST_INSERT_ID(IDProp) makes an existing code
                // return its id instead of failing, so several items can share a property and
                // value.
                int idProp = Db.Exec("INSERT INTO Prop (Code) VALUES (@prop) ON DUPLICATE KEY UPDATE IDProp = LAST_INSERT_ID(IDProp)", new { prop });
                int idValue = Db.Exec("INSERT INTO PropValue (IDProp, Code, Name) VALUES (@idProp, @value, @value) ON DUPLICATE KEY UPDATE IDPropValue = LAST_INSERT_ID(IDPropValue)", new { idProp, value });
                Db.Scalar("INSERT INTO ItemPropValue (IDItem, IDPropValue) VALUES (@item, @idValue)", new { item, idValue });
            }
        }

        /// <summary>
        /// Reads the IDDoc attribute of each Doc element under the root of the search result XML,
        /// keeping document order.
        /// </summary>
        private static int[] FoundIDs(string xml) => XDocument.Parse(xml).Root.Elements("Doc").Select(e => (int)e.Attribute("IDDoc")).ToArray();

        [Fact]
        public async Task DocInfoRowsOfTheListedDocuments()
        {
            var u = Db.SignInNew();
            int customer = Db.NewContact(1003, "Jana Dvořáková", u.IDOwner), driver = Db.NewContact(1003, "Karel Řidič", u.IDOwner);
            int vehicle = NewVehicle(u.IDOwner, "1A" + Uid().Substring(0, 5), vehicleOwner: customer, driver: driver);
            int a = NewDoc(u.IDOwner, u.IDBranch, "A-" + Uid(), vehicle, customer), b = NewDoc(u.IDOwner, u.IDBranch, "B-" + Uid());
            // Document a gets two work plans; the earlier start, 07:00, is expected as
            // WorkPlanDate.
            Db.Scalar("INSERT INTO WorkPlan (IDDoc, DateTimeFrom) VALUES (@a, '2026-03-02 08:00'), (@a, '2026-03-02 07:00')", new { a });

            // The ids go in as one comma-separated string and come back in the same order.
            var list = DocInfoCollection.Get(a + "," + b);
            Assert.Equal(new[] { a, b }, list.Select(d => d.IDDoc));
            var info = list[0];
            Assert.Equal((10003, "Customer name", "Skoda", "Octavia", "Branch", "Owner"), (info.IDObjectType, info.CustomerName, info.BrandName, info.ModelSerieName, info.OwnerBranchName, info.OwnerCompanyName));
            Assert.Equal(new DateTime(2026, 3, 2, 7, 0, 0), info.WorkPlanDate);
            // The creator's name comes from NewObject's IDUserCreate. The driver and owner names
            // come from the vehicle's partner contacts, which is why the owner name differs from
            // the role's ContactName.
            Assert.Equal(("User " + u.Login, "Karel Řidič", "Jana Dvořáková"), (info.CreateUserName, info.VehicleDriverName, info.VehicleOwnerName));
            Assert.False(info.IsNew || info.IsDirty);
            // Document b has no work plan, so its WorkPlanDate is DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, list[1].WorkPlanDate);
            Assert.Single(await DocInfoCollection.GetAsync(b.ToString()));
            Assert.Empty(DocInfoCollection.Empty());
        }

        /// <summary>
        /// The search text matches document numbers and number plates of the signed-in owner.
        /// Another owner's documents are found only when that owner or its branch is passed.
        /// </summary>
        [Fact]
        public async Task QuickSearchFindsByNumberPlateOrCustomerAndSendsTheOwnerOnlyWithoutBranch()
        {
            var u = Db.SignInNew();
            var other = Db.NewBranchUser();
            string text = Uid();
            int vehicle = NewVehicle(u.IDOwner, "P" + text.Substring(0, 6));
            int mine = NewDoc(u.IDOwner, u.IDBranch, "N-" + text), byPlate = NewDoc(u.IDOwner, u.IDBranch, "X", vehicle);
            // This document's number also contains the text, so the first search shows that the
            // owner filter keeps it out.
            int theirs = NewDoc(other.IDOwner, other.IDBranch, text + "-9");

            Assert.Equal(new[] { mine }, FoundIDs(DocQuickSearch.Execute(text)));
            Assert.Equal(new[] { byPlate }, FoundIDs(await DocQuickSearch.ExecuteAsync("P" + text.Substring(0, 6))));
            Assert.Equal(new[] { theirs }, FoundIDs(DocQuickSearch.Execute(text, other.IDOwner)));
            // A branch replaces the owner filter: the owner given with it is not sent.
            Assert.Equal(new[] { theirs }, FoundIDs(DocQuickSearch.Execute(text, u.IDOwner, other.IDBranch)));
            // State 5 and the work plan filter find nothing, because the documents have state 0
            // and no work plans.
            Assert.Empty(FoundIDs(DocQuickSearch.Execute(text, idStateList: new[] { 5 })));
            Assert.Empty(FoundIDs(DocQuickSearch.Execute(text, hasWorkPlan: true)));
            Assert.Equal(new[] { mine }, FoundIDs(DocQuickSearch.Execute(text, idObjectTypeList: new[] { 10003 }, idStateList: new[] { 0 })));

            // Empty or null text is rejected with ArgumentException by both the synchronous and
            // the asynchronous form.
            Assert.Throws<ArgumentException>(() => DocQuickSearch.Execute(""));
            await Assert.ThrowsAsync<ArgumentException>(() => DocQuickSearch.ExecuteAsync(null));
        }

        /// <summary>
        /// Builds a person-owned vehicle and a company-owned vehicle sharing the STK date, plus a
        /// third vehicle one day later. Rows are picked out per vehicle, so other rows of that date
        /// don't matter.
        /// </summary>
        [Fact]
        public void StkRemindersOfTheDate()
        {
            var u = Db.SignInNew();
            string spz = "S" + Uid().Substring(0, 6);
            int owner = Db.NewContact(1003, "Eva Malá", u.IDOwner), driver = Db.NewContact(1003, "Driver", u.IDOwner);
            Db.Scalar("INSERT INTO ContactPerson (IDContact, FirstName, LastName) VALUES (@owner, 'Eva', 'Malá'); INSERT INTO ContactAddressNet VALUES (@owner, 1, 'eva@example.com'), (@driver, 1, 'd@example.com');" +
                " INSERT INTO ContactPhone VALUES (@driver, 2, '777111222'), (@owner, 1, '222333444'), (@branch, 1, '555000111')", new { owner, driver, branch = u.IDBranch });
            int vehicle = NewVehicle(u.IDOwner, spz, "2031-05-17", owner, driver, u.IDBranch);
            NewVehicle(u.IDOwner, "T" + Uid().Substring(0, 6), "2031-05-18");
            int company = Db.NewContact(1100, "Fleet Ltd", u.IDOwner);
            // INSERT IGNORE keeps an existing country row; the company owner's country code and
            // language come from it.
            Db.Scalar("INSERT IGNORE INTO Country (IDCountry, Code, IDLanguage) VALUES (203, 'CZ', 5); INSERT INTO ContactCompany (IDContact, NumID, IDCountry) VALUES (@company, '123', 203)", new { company });
            int fleetCar = NewVehicle(u.IDOwner, "F" + Uid().Substring(0, 6), "2031-05-17", company, driver);

            var rows = VehicleSTKNotificationCollection.Get(new DateTime(2031, 5, 17));
            var fleet = rows.Single(r => r.IDVehicle == fleetCar);
            // For a company owner, the company name, NumID, country code and language id are
            // filled.
            Assert.Equal(("Fleet Ltd", "123", "CZ", 5), (fleet.VehicleOwnerCompanyName, fleet.VehicleOwnerNumID, fleet.VehicleOwnerCountryCode, fleet.IDLanguage));
            var row = rows.Single(r => r.IDVehicle == vehicle);
            Assert.Equal((spz, new DateTime(2031, 5, 17), u.IDOwner, "Branch", "555000111"), (row.SPZ, row.STKDate, row.IDOwnerCompany, row.OwnerBranchName, row.OwnerBranchPhone));
            Assert.Equal(("777111222", "d@example.com"), (row.VehicleDriverPhone, row.VehicleDriverEmail));
            // For a person owner, the first and last names come from ContactPerson and the company
            // name stays null.
            Assert.Equal((owner, "Eva Malá", "Eva", "Malá", null, "eva@example.com", "222333444"), (row.IDVehicleOwner, row.VehicleOwnerName, row.VehicleOwnerFirstName, row.VehicleOwnerLastName, row.VehicleOwnerCompanyName, row.VehicleOwnerEmail, row.VehicleOwnerPhone));

            VehicleSTKNotificationCollection result = null;
            using (var done = new ManualResetEventSlim())
            {
                // The callback overload completes on another thread, so the result is handed over
                // through the event, with a 10 second limit.
                VehicleSTKNotificationCollection.Get((s, e) => { result = e.Object; done.Set(); }, new DateTime(2031, 5, 17));
                Assert.True(done.Wait(10000));
            }
            Assert.Contains(result, r => r.IDVehicle == vehicle);
        }

        /// <summary>
        /// Two own orders and one order of another owner use the vehicle, and a VOIS row for the
        /// plate is added with the extra "VOIS" argument.
        /// </summary>
        [Fact]
        public async Task VehicleHistoryOfTheOwnerAndInGpdModeTheVoisRows()
        {
            var u = Db.SignInNew();
            var other = Db.NewBranchUser();
            string spz = "H" + Uid().Substring(0, 6);
            int vehicle = NewVehicle(u.IDOwner, spz);
            int doc = NewDoc(u.IDOwner, u.IDBranch, "H-1", vehicle, date: "2026-01-10");
            int newer = NewDoc(u.IDOwner, u.IDBranch, "H-2", vehicle, date: "2026-02-10");
            int elsewhere = NewDoc(other.IDOwner, other.IDBranch, "H-3", vehicle);
            Db.Scalar("INSERT INTO DocText (IDDoc, IDTextType, Text) VALUES (@doc, 10010, 'Note'), (@doc, 10020, 'Inside')", new { doc });
            int item = NewItem("I" + Uid());
            Db.Scalar("INSERT IGNORE INTO Unit VALUES (1, 'pcs'); UPDATE Item SET IDUnit = 1 WHERE IDItem = @item", new { item });
            int f1 = NewFlow(doc, item, 1, 4), f2 = NewFlow(newer, item, 1, 2);
            NewFlow(elsewhere, item, 1, 1);
            // A random flow id keeps the VOIS row distinct across runs.
            int voisFlow = new Random().Next(1, int.MaxValue);
            Db.Scalar("INSERT INTO VehicleFlowItem (IDFlow, SPZ, IDDoc, DocNumber, DocDate, Amount) VALUES (@voisFlow, @spz, 1, 'V-1', '2025-05-05', 3)", new { voisFlow, spz }, "VOIS");

            var list = PartnerVehicleFlowItemInfoCollection.Get(vehicle, spz);
            // Newest document first, so H-2's flow comes before H-1's, and the other owner's flow
            // is left out.
            Assert.Equal(new[] { f2, f1 }, list.Select(r => r.IDFlow));
            var row = list[1];
            Assert.Equal(("H-1", "Note", "Inside", 1000, 4m, 100m, 121m, u.IDBranch), (row.DocNumber, row.DocNote, row.DocNoteInternal, row.DocKMState, row.Amount, row.PriceTotalExclVAT, row.PriceTotalInclVAT, row.IDBranch));
            Assert.Equal((item, "pcs", new DateTime(2026, 1, 10)), (row.IDItem, row.UnitCode, row.DocDate));
            // skipOwner drops the owner filter, which adds the third document's flow; the VOIS row
            // is still absent outside GPD mode.
            Assert.Equal(3, PartnerVehicleFlowItemInfoCollection.Get(vehicle, spz, skipOwner: true).Count);
            // Passing the other owner returns only its single flow.
            Assert.Single(await PartnerVehicleFlowItemInfoCollection.GetAsync(vehicle, spz, other.IDOwner));
            Assert.Empty(PartnerVehicleFlowItemInfoCollection.New(vehicle));

            // GPDMode is a shared setting, so finally puts it back to false for later tests.
            ApplicationContext.ConfigurationManager.SetValue("GPDMode", "true");
            try
            {
                var gpd = PartnerVehicleFlowItemInfoCollection.Get(vehicle, spz);
                // The VOIS row is appended after the own rows; here it is also the oldest.
                Assert.Equal(new[] { f2, f1, voisFlow }, gpd.Select(r => r.IDFlow));
                Assert.Equal(("V-1", 3m), (gpd[2].DocNumber, gpd[2].Amount));
            }
            finally { ApplicationContext.ConfigurationManager.SetValue("GPDMode", "false"); }
        }

        [Fact]
        public async Task StoreInFromExternalSupplierAnswersTheStateCode()
        {
            var u = Db.SignInNew();
            int item = NewItem("S" + Uid()), flow = NewFlow(NewDoc(u.IDOwner, u.IDBranch, "S-1"), item, 1, 3);
            // The flow's store gets a StoreItem row for another item only, with store code "DE".
            Db.Scalar("UPDATE Flow SET IDStore = @b WHERE IDFlow = @flow; INSERT INTO StoreItem (IDStore, IDBranch, StoreCode, IDStoreRole, IDItem) VALUES (@b, @b, 'DE', 1, @other)",
                new { b = u.IDBranch, flow, other = NewItem("O" + Uid()) });
            Assert.Equal("StoredIn", await StoreInSupplierExternalCommand.ExecuteAsync(flow));
            // A second run answers the same state code, and the stock check below shows the amount
            // was still booked only once.
            Assert.Equal("StoredIn", await StoreInSupplierExternalCommand.ExecuteAsync(flow));
            Assert.Equal("StoredIn", Db.Scalar("SELECT B2CFlowStateCode FROM Flow WHERE IDFlow = @flow", new { flow }));
            // The line's amount is booked once into its store's stock.
            Assert.Equal("DE 3.0000", Db.Scalar("SELECT CONCAT(StoreCode, ' ', Amount) FROM StoreItem WHERE IDStore = @b AND IDItem = @item", new { b = u.IDBranch, item }));
            // An unknown flow id answers null.
            Assert.Null(await StoreInSupplierExternalCommand.ExecuteAsync(-1));
        }

        [Fact]
        public void ServiceItemIdsOfACatalog()
        {
            Db.SignInNew();
            // A random catalog id above 100000 keeps items from other runs out.
            int catalog = new Random().Next(100000, int.MaxValue);
            int a = NewItem("A" + Uid(), catalog), b = NewItem("B" + Uid(), catalog);
            NewItem("C" + Uid(), catalog - 1);
            NewItem("D" + Uid(), catalog);
            // Only the two items changed to object types 2010 and 2011 are returned; item D, left
            // at 2001, and item C, in the neighbouring catalog, are excluded.
            Db.Scalar("UPDATE Item SET IDObjectType = IF(IDItem = @a, 2010, 2011) WHERE IDItem IN (@a, @b)", new { a, b });
            Assert.Equal(new List<int> { a, b }, VehicleServiceIDSelect.Execute(catalog));
            // An unknown catalog gives an empty list, not null.
            Assert.Empty(VehicleServiceIDSelect.Execute(-5));
        }

        [Fact]
        public async Task ExternalIdsByValueOrObjectAndTheIndexByValue()
        {
            Db.SignInNew();
            int type = new Random().Next(1000, int.MaxValue);
            string code = "T" + Uid(), v = Uid();
            Db.Scalar("INSERT INTO B2BPartnerIDType (IDB2BPartnerIDType, Code, Name) VALUES (@type, @code, 'Test')", new { type, code });
            // Four ids of a random type: objects 5 and 7 share one value, 9 has another, and 11 is
            // in state -1.
            Db.Scalar("INSERT INTO NDObjectB2BPartnerID (IDObject, IDB2BPartnerIDType, Value, IDState) VALUES (5, @type, @v, 0), (7, @type, @v, 0), (9, @type, 'other', 0), (11, @type, 'gone', -1)", new { type, v });
            var byValue = new List<Tuple<string, string>> { Tuple.Create(code, v), Tuple.Create(code, "other"), Tuple.Create(code, "gone") };

            // validateUnique false allows the duplicate value, and without includeDeleted the
            // state -1 row is left out.
            var list = NDObjectB2BPartnerIDCollection.Get(byValue, ObjectB2BPartnerIDSelectMode.B2BPartnerID, validateUnique: false);
            Assert.Equal(new[] { 5, 7, 9 }, list.Select(i => i.IDObject));
            Assert.Equal((code, type, false), (list[0].B2BPartnerTypeCode, list[0].IDB2BPartnerIDType, list[0].IsNew));
            // Of the two objects sharing the value, the lookup returns 7.
            Assert.Equal(7, list.GetByValue(type, v).IDObject);
            Assert.Null(list.GetByValue(type, "none"));
            // An unknown type id throws ArgumentException instead of returning null.
            Assert.Throws<ArgumentException>(() => list.GetByValue(int.MinValue, v));

            // With the default uniqueness check and deleted rows included, all four rows load.
            var unique = await NDObjectB2BPartnerIDCollection.GetAsync(byValue, ObjectB2BPartnerIDSelectMode.B2BPartnerID, includeDeleted: true);
            Assert.Equal(4, unique.Count);
            // A lookup on a collection holding duplicates throws and names objects 5 and 7, even
            // though the value asked for is unique.
            var e = Assert.Throws<Exception>(() => unique.GetByValue(type, "other"));
            Assert.Contains("5,7", e.Message);

            // In ObjectID mode the second tuple item is an object id, here 9, and that row's value
            // is loaded.
            var byObject = NDObjectB2BPartnerIDCollection.Get(new List<Tuple<string, string>> { Tuple.Create(code, "9") }, ObjectB2BPartnerIDSelectMode.ObjectID);
            Assert.Equal("other", byObject.Single().Value);
            // Setting IDObject on the collection sets it on its rows.
            byObject.IDObject = 42;
            Assert.Equal(42, byObject[0].IDObject);
            Assert.Equal("other", byObject.GetByValue(type, "other").Value);
            // Clearing the cached type dial lets the lookup by type code see the new test type.
            AvalancheX.Caching.DialCache.RemoveDial("B2BPartnerIDTypeX");
            Assert.Equal(42, byObject.GetByValue(code, "other").IDObject);
            // An empty type code throws ArgumentException.
            Assert.Throws<ArgumentException>(() => byObject.GetByValue("", "other"));
        }

        [Fact]
        public async Task TyreDimensionTextsByTheirDigits()
        {
            Db.SignInNew();
            // A random five-digit width keeps other items out of the results.
            string w = new Random().Next(90000, 99999).ToString();
            NewItemWithProps(("Sirka", w), ("Profil", "55"), ("RafekPneu", "R16"));
            NewItemWithProps(("Sirka", w), ("Profil", "60"), ("RafekPneu", "R15"));
            Assert.Equal(new[] { w + "/55 R16", w + "/60 R15" }, await ItemPneuDimensionCommand.ExecuteAsync(w));
            // The text may continue with profile and rim digits, so width plus "5516" matches only
            // 55 R16, and width plus "70" matches nothing.
            Assert.Equal(new[] { w + "/55 R16" }, await ItemPneuDimensionCommand.ExecuteAsync(w + "5516"));
            Assert.Empty(await ItemPneuDimensionCommand.ExecuteAsync(w + "70"));
        }

        [Fact]
        public async Task TyrePropertyValuesOfASize()
        {
            Db.SignInNew();
            string w = new Random().Next(90000, 99999).ToString(), prop = "Index" + Uid();
            NewItemWithProps(("Sirka", w), ("Profil", "55"), ("RafekPneu", "R16"), (prop, "91"));
            NewItemWithProps(("Sirka", w), ("Profil", "60"), ("RafekPneu", "R16"), (prop, "95"));
            NewItemWithProps(("Sirka", w), ("Profil", "60"), ("RafekPneu", "R15"), (prop, "99"));

            // All four size parts filter, leaving the single value 91.
            var list = ItemPneuPropValueCollection.Get(prop, w, "55", "R16");
            Assert.Equal(("91", "91", false), (list.Single().Code, list.Single().Name, list.Single().IsNew));
            // An empty profile drops that filter, giving both R16 values; the callback call below
            // with null profile and rim gives all three.
            Assert.Equal(new[] { "91", "95" }, (await ItemPneuPropValueCollection.GetAsync(prop, w, "", "R16")).Select(v => v.Code));
            ItemPneuPropValueCollection result = null;
            using (var done = new ManualResetEventSlim())
            {
                ItemPneuPropValueCollection.Get((s, e) => { result = e.Object; done.Set(); }, prop, w, null, null);
                Assert.True(done.Wait(10000));
            }
            Assert.Equal(3, result.Count);
            Assert.Empty(ItemPneuPropValueCollection.Empty());
        }

        [Fact]
        public void B2BQueueCommandsQueueTheLinks()
        {
            var u = Db.SignInNew();
            int Partner(int type) => Db.Exec("INSERT INTO Partner (IDContact, IDObjectType, IDOwner) VALUES (@c, @type, @o)", new { c = Db.NewContact(1003, "P", u.IDOwner), type, o = u.IDOwner });
            int Link(int type, int from, int to) => Db.Exec("INSERT INTO PartnerLink (IDPartnerLinkType, IDPartnerFrom, IDPartnerTo) VALUES (@type, @from, @to)", new { type, from, to });
            int Queued(int link) => Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM PartnerLinkB2BQueue WHERE IDPartnerLink = @link", new { link }));
            int vehicle = Partner(3200), company = Partner(3010), other = Partner(3010);
            int owned = Link(3201, vehicle, company), operated = Link(3202, vehicle, other), driven = Link(3203, vehicle, other), elsewhere = Link(3201, Partner(3200), other);

            // Queuing link types 3201 and 3202 for the vehicle queues its owner and operator
            // links, but neither its 3203 link nor another vehicle's 3201 link.
            PartnerLinkB2BQueue.Execute(new[] { 3201, 3202 }, vehicle);
            Assert.Equal((1, 1, 0, 0), (Queued(owned), Queued(operated), Queued(driven), Queued(elsewhere)));

            // Queuing by owner company adds a second row for the 3201 link to that company, so its
            // count becomes 2.
            PartnerVehicleOwnerB2BQueue.Execute(company);
            Assert.Equal((2, 0), (Queued(owned), Queued(elsewhere)));
        }
    }
}
