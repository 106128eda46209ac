/*
 * Tests vehicles, the owner and driver link of a vehicle, vehicle info lists, vehicle data for an
 * order, workplaces and the owner tree rules. Most tests sign in a new user first, because saved
 * rows take their owner and branch from that identity, as the IDOwner and IDBranch checks show.
 * NewVehicle builds and saves a vehicle with a KM state, a note and a driver. VehiclePartner and
 * Count then read rows straight from the database to check what Save wrote, independent of the
 * library's own fetch code.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Services;
using VELVITO.Library.BELSADEX.Contact;
using VELVITO.Library.Core;
using Xunit;

namespace ContactLibraryGPD.Tests
{
    public class VehicleTests
    {
        /// <summary>
        /// Returns the first column of the first row as an int, so it serves both for counts and
        /// for reading a single id or type column.
        /// </summary>
        private static int Count(string sql, object args) => Convert.ToInt32(Db.Scalar(sql, args));

        /// <summary>
        /// A random plate keeps vehicles from different tests and runs apart.
        /// </summary>
        private static string Plate() => "T" + new Random().Next(100000, 999999);

        /// <summary>A new vehicle with a note, a KM state and a driver (who becomes its owner), saved.</summary>
        private static PartnerVehicleEdit NewVehicle(string spz, int km = 1000)
        {
            var v = PartnerVehicleEdit.New(spz, 3200);
            v.KMState = km;
            v.Note = "winter tyres";
            // No owner is set, so saving turns this driver into the owner, as
            // DriverBecomesOwnerOnlyWhenThereIsNone checks.
            v.PartnerVehicleLink.DriverLastName = "Novak";
            v.PartnerVehicleLink.DriverFirstName = "Jan";
            v.PartnerVehicleLink.DriverPhone = "+420 123 456 789";
            // Save returns the saved object, and callers must use that result rather than the
            // instance they built.
            return (PartnerVehicleEdit)v.Save();
        }

        /// <summary>
        /// Despite going through Count, this returns the IDPartner of the vehicle's 3200 partner
        /// row, not a count.
        /// </summary>
        private static int VehiclePartner(int idContact) => Count("SELECT IDPartner FROM Partner WHERE IDContact = @idContact AND IDObjectType = 3200", new { idContact });

        [Fact]
        public async Task VehiclePartnerIsCreatedSavedAndFetched()
        {
            var u = Db.SignInNew();
            string spz = Plate();
            var v = NewVehicle(spz);
            // Saving assigns the contact id and leaves the object clean.
            Assert.True(v.IDContact > 0);
            Assert.False(v.IsDirty);

            var got = await PartnerVehicleEdit.GetAsync(v.IDContact);
            // KMStateOriginal equals the loaded KM state, and it becomes the lower bound of the KM
            // rule checked in KMStateRulesOfTheVehicle.
            Assert.Equal((spz, 1000, "winter tyres", 1000), (got.SPZ, got.KMState, got.Note, got.KMStateOriginal));
            Assert.Equal(u.IDOwner, Count("SELECT IDOwner FROM Partner WHERE IDPartner = @p", new { p = VehiclePartner(v.IDContact) }));
            // With no other owner, the owner name is the driver's last name followed by the first
            // name.
            Assert.Equal("Novak Jan", got.PartnerVehicleLink.OwnerName);

            // The owner given in the vehicle edit lists the vehicle among its links.
            var link = PartnerLinkCollection.Get(got.PartnerVehicleLink.IDPartnerOwner, VELVITO.Library.Contact.PartnerLinkDirection.None).Single();
            Assert.Equal(v.IDContact, link.IDContact);
            got.Note = "summer tyres";
            got.KMState = 1500;
            got = (PartnerVehicleEdit)got.Save();
            // Changing the KM state marks it as updated on the returned object.
            Assert.True(got.KMStateUpdated);
            // At this point the test expects two queue rows for the owner's link to the vehicle.
            Assert.Equal(2, Count("SELECT COUNT(*) FROM PartnerLinkB2BQueue WHERE IDPartnerLink = @l", new { l = link.IDPartnerLink }));
            got = PartnerVehicleEdit.Get(v.IDContact);
            Assert.Equal(("summer tyres", 1500), (got.Note, got.KMState));
        }

        [Fact]
        public void KMStateRulesOfTheVehicle()
        {
            Db.SignInNew();
            var v = PartnerVehicleEdit.New(Plate(), 3200);
            // On a new vehicle with KMRequired, an unset or zero KM breaks the rule and 1
            // satisfies it, so a required KM must be positive.
            v.KMRequired = true;
            Assert.Contains(v.BrokenRulesCollection, b => b.Property == "KMState");
            v.KMState = 0;
            Assert.Contains(v.BrokenRulesCollection, b => b.Property == "KMState");
            v.KMState = 1;
            Assert.DoesNotContain(v.BrokenRulesCollection, b => b.Property == "KMState");

            // Once saved with 2000, the vehicle rejects a lower KM with this message; 2000 itself
            // passes, so the bound is inclusive.
            var saved = NewVehicle(Plate(), 2000);
            saved.KMRequired = true;
            saved.KMState = 1900;
            Assert.Equal("The KM state must be at least 2000.", saved.BrokenRulesCollection.Single(b => b.Property == "KMState").Description);
            saved.KMState = 2000;
            Assert.DoesNotContain(saved.BrokenRulesCollection, b => b.Property == "KMState");
            // Without KMRequired, even a KM below the saved 2000 breaks no rule.
            saved.KMRequired = false;
            saved.KMState = 10;
            Assert.DoesNotContain(saved.BrokenRulesCollection, b => b.Property == "KMState");
        }

        [Fact]
        public void DriverBecomesOwnerOnlyWhenThereIsNone()
        {
            var u = Db.SignInNew();
            var link = PartnerVehicleLink.New();
            // A new link is invalid until it has an owner; SetOwner makes it valid and dirty.
            Assert.False(link.IsValid);
            link.SetOwner(123);
            Assert.True(link.IsValid);
            Assert.True(link.IsDirty);
            Assert.True(link.CanRemoveOwner());
            link.RemoveOwner();
            // RemoveOwner puts the owner id back to int.MinValue, the unset value.
            Assert.Equal(int.MinValue, link.IDPartnerOwner);

            // No owner: the driver is saved as a customer (3010) with conditions, and becomes the owner.
            var v = NewVehicle(Plate());
            var l = PartnerVehicleLink.Get(VehiclePartner(v.IDContact));
            Assert.Equal(l.IDPartnerOwner, l.IDPartnerDriver);
            // DriverDesc joins the last and first name, then the phone after a comma.
            Assert.Equal("Novak Jan, +420 123 456 789", l.DriverDesc);
            Assert.Equal(3010, Count("SELECT IDObjectType FROM Partner WHERE IDPartner = @p", new { p = l.IDPartnerDriver }));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM PartnerBizCond WHERE IDPartner = @p", new { p = l.IDPartnerDriver }));

            // With an owner: a new driver is a plain partner (3100) and the owner stays.
            int company = Db.NewContact(1100, "Fleet Ltd", u.IDOwner);
            // Exec returns the id of the inserted Partner row, which is used as the new owner.
            int owner = Db.Exec("INSERT INTO Partner (IDContact, IDObjectType, IDOwner) VALUES (@company, 3010, @o)", new { company, o = u.IDOwner });
            l.SetOwner(owner);
            l.Save();
            // Re-reading from the database confirms that the owner change was saved.
            l = PartnerVehicleLink.Get(VehiclePartner(v.IDContact));
            Assert.Equal(owner, l.IDPartnerOwner);
            l.DriverLastName = "Dvorak";
            // The email is appended after the phone in DriverDesc, and OwnerName now comes from
            // the company contact, not the driver.
            l.DriverEmail = "d@example.com";
            l = l.Save();
            l = PartnerVehicleLink.Get(VehiclePartner(v.IDContact));
            Assert.Equal((owner, "Fleet Ltd", "Dvorak Jan, +420 123 456 789, d@example.com"), (l.IDPartnerOwner, l.OwnerName, l.DriverDesc));
            Assert.Equal(3100, Count("SELECT IDObjectType FROM Partner WHERE IDPartner = @p", new { p = l.IDPartnerDriver }));
        }

        [Fact]
        public async Task VehiclesOfPartnersWithLazyParts()
        {
            var u = Db.SignInNew();
            var v = NewVehicle(Plate());
            // Exec returns the new Object id, which becomes the IDDoc of the order row below.
            int doc = Db.Exec("INSERT INTO Object (IDObjectType) VALUES (10003)");
            Db.Scalar("INSERT INTO Doc (IDDoc, IDDocType, IDOwnerCompany, IDOwnerBranch, DocDate) VALUES (@doc, 10003, @o, @b, '2026-03-01')", new { doc, o = u.IDOwner, b = u.IDBranch });
            Db.Scalar("INSERT INTO DocContactRole (IDDoc, IDDocContactRoleType, IDContact) VALUES (@doc, 3200, @c)", new { doc, c = v.IDContact });
            // Four tyres are stored in two pairs of dimensions at two store times.
            Db.Scalar("INSERT INTO FlowStoreExternal (IDDoc, IDContactVehicle, IDStoreExternalType, PneuDimension, StoreTime) VALUES (@doc, @c, 10, '205/55 R16', '2026-03-01 10:00'), (@doc, @c, 10, '205/55 R16', '2026-03-01 10:00'), " +
                "(@doc, @c, 10, '195/65 R15', '2026-03-01 11:00'), (@doc, @c, 10, '195/65 R15', '2026-03-01 11:00')", new { doc, c = v.IDContact });
            // The tyres put back on the vehicle (rows of type 20 taking them over) are stored no more.
            Db.Scalar("INSERT INTO FlowStoreExternal (IDDoc, IDContactVehicle, IDStoreExternalType, IDStoreDescriptorSource) SELECT @doc, @c, 20, f.IDStoreDescriptor FROM FlowStoreExternal f WHERE f.IDContactVehicle = @c AND f.PneuDimension = '195/65 R15'", new { doc, c = v.IDContact });

            var list = await PartnerVehicleInfoCollection.GetAsync(new[] { v.IDContact });
            var item = Assert.Single(list);
            // Four stored rows minus the two taken over give a stored count of 2; LastOrderOutDate
            // is the order's doc date.
            Assert.Equal((v.SPZ, VehiclePartner(v.IDContact), 2, "winter tyres", new DateTime(2026, 3, 1)), (item.SPZ, item.IDPartner, item.VehicleStoredCount, item.Note, item.LastOrderOutDate));
            // The stored date is the store time of the pair still stored, not of the later pair
            // that was taken over.
            Assert.Equal(new DateTime(2026, 3, 1, 10, 0, 0), item.VehicleStoredDate);

            // AddNew with a contact already in the list returns the existing item; a new contact
            // id adds one, so the count becomes 2.
            Assert.Same(item, list.AddNew(1, v.IDContact, "X", true));
            var added = list.AddNew(1, -5, "NEW1", true);
            Assert.Equal(2, list.Count);
            list.UnselectAll();
            Assert.False(added.IsSelected);

            // The lazily loaded contact and partner are read-only, and writing to the partner or
            // to an item of its collection throws SecurityException.
            Assert.True((await item.EnsureContactLoaded()).IsReadOnly);
            var partner = await item.EnsurePartnerLoadedAsync();
            Assert.True(partner.IsReadOnly);
            Assert.Throws<System.Security.SecurityException>(() => partner.Note = "x");
            Assert.Throws<System.Security.SecurityException>(() => partner.PartnerCollection.First().Selected = false);
            // ReloadPartnerAsync returns a fresh instance instead of the cached one.
            Assert.NotSame(partner, await item.ReloadPartnerAsync());
            Assert.Equal(2, (await item.EnsureVehicleWheelStoreCollectionLoaded()).Count);
            // Asked for an owner that has no partner row for the vehicle, the list item gets the
            // unset IDPartner int.MinValue.
            Assert.Equal(int.MinValue, PartnerVehicleInfoCollection.Get(new[] { v.IDContact }, u.IDOwner + 100000).Single().IDPartner);
        }

        [Fact]
        public async Task VehicleDataForAnOrderIsReadAndChecked()
        {
            var u = Db.SignInNew();
            var v = NewVehicle(Plate(), 5000);
            var data = await VehicleData.GetAsync(v.IDContact, u.IDOwner);
            // Name and phone come from the driver; FullName is the plate followed by a space.
            Assert.Equal((v.SPZ, 5000, "Novak Jan", "+420 123 456 789", v.SPZ + " "), (data.SPZ, data.KM, data.ContactName, data.ContactPhone, data.FullName));
            Assert.True(data.IsValid);

            // Each pair is a plate and whether the data must then be valid.
            foreach (var (spz, ok) in new[] { ("AB12", false), ("AB1234567", false), ("ab-123", false), ("1AB2345", true) })
            {
                data.SPZ = spz;
                Assert.Equal(ok, data.IsValid);
            }
            // SkipSPZValidation switches the plate rule off; it is reset, and a good plate is put
            // back before the KM checks.
            data.SkipSPZValidation = true;
            data.SPZ = "x";
            Assert.True(data.IsValid);
            data.SkipSPZValidation = false;
            data.SPZ = "1AB2345";

            // With KMRequired, a KM equal to the loaded 5000 breaks the rule with this message,
            // and 5100 passes.
            data.KMRequired = true;
            data.KM = 5000;
            Assert.Equal("The KM must be at least 5000.", data.BrokenRulesCollection.Single().Description);
            data.KM = 5100;
            Assert.True(data.IsValid);
            // Setting the KM also sets its state date to the current CEST day.
            Assert.Equal(DateTimeSupport.CESTToday, data.KMStateDate);

        }

        [Fact]
        public async Task WorkPlaceIsCreatedSavedAndChangesState()
        {
            var u = Db.SignInNew();
            var wp = VehicleWorkPlaceEdit.New();
            // A new workplace starts with a default name and type 1300, and is invalid until its
            // required values are set.
            Assert.Equal(("New workplace", 1300), (wp.Name, wp.IDObjectType));
            Assert.False(wp.IsValid);
            wp.IDWorkSourceType = 2;
            wp.Sort = 3;
            wp.IDWorkTypeList = new[] { 1, 2 };
            // A negative reservation delay keeps the workplace invalid.
            wp.ReservationWorkDaysDelay = -1;
            Assert.False(wp.IsValid);
            wp.ReservationWorkDaysDelay = 2;
            wp.MaxTyreDimension = 16;
            wp = (VehicleWorkPlaceEdit)wp.Save();
            Assert.True(wp.IDContact > 0 && wp.IDWorkSource > 0);
            // The work source row is placed in the signed-in user's branch.
            Assert.Equal(u.IDBranch, Count("SELECT IDBranch FROM WorkSource WHERE IDWorkSource = @w", new { w = wp.IDWorkSource }));
            int store = Db.NewContact(1004, "Wheel store", u.IDOwner, u.IDBranch);
            // A new order of that branch picks the wheel store contact just created as its default
            // wheel store.
            Assert.Equal(store, VELVITO.Library.BELSADEX.Sale.OrderOut.New(10003, u.IDBranch, u.IDOwner, 1).DefaultIDStoreVehicleWheels);
            // After the first save the work source type can no longer be written, and the setter
            // throws instead.
            Assert.False(wp.CanWriteProperty("IDWorkSourceType"));
            Assert.Throws<System.Security.SecurityException>(() => wp.IDWorkSourceType = 3);

            var got = await VehicleWorkPlaceEdit.GetAsync(wp.IDContact);
            // The first save gives version 1, and the next save gives 2.
            Assert.Equal((wp.IDWorkSource, 2, 3, 2, 1), (got.IDWorkSource, got.IDWorkSourceType, got.Sort, got.ReservationWorkDaysDelay, got.Version));
            Assert.Equal(new[] { 1, 2 }, got.IDWorkTypeList);
            got.MaxTyreDimension = 18;
            got = (VehicleWorkPlaceEdit)got.Save();
            Assert.Equal(2, got.Version);

            // A state change through IObjectStateUpdate raises the version to 3 and writes the
            // state to both the WorkSource and the Object row.
            int version = ((IObjectStateUpdate)got).Execute(1);
            Assert.Equal(3, version);
            Assert.Equal(1, Count("SELECT IDState FROM WorkSource WHERE IDWorkSource = @w", new { w = got.IDWorkSource }));
            Assert.Equal(1, Count("SELECT IDState FROM Object WHERE IDObject = @c", new { c = got.IDContact }));
            Assert.Equal(4, await ((IObjectStateUpdate)VehicleWorkPlaceEdit.Get(got.IDContact)).ExecuteAsync(0));
            // Passing version 1, older than the row's current version 4, makes the database call
            // throw.
            Assert.Throws<MySqlConnector.MySqlException>(() => VehicleWorkPlaceStateUpdate.Execute(got.IDWorkSource, got.IDContact, 1, 1));
        }

        [Fact]
        public async Task ContactLoaderServesWorkPlacesOnly()
        {
            Db.SignInNew();
            // The loader is registered first so that GetService returns this instance.
            ServiceProvider.Register<IContactLoader>(new ContactLoader());
            var loader = ServiceProvider.GetService<IContactLoader>();
            var wp = (VehicleWorkPlaceEdit)loader.New((int)ObjectTypeBELSADEX.VehicleWorkPlace);
            wp.IDWorkSourceType = 2;
            wp.ReservationWorkDaysDelay = 0;
            wp.MaxTyreDimension = 0;
            wp = (VehicleWorkPlaceEdit)wp.Save();
            var loaded = await loader.GetGetAsyncFactory(1300)(wp.IDContact);
            Assert.Equal((wp.IDContact, "New workplace"), (loaded.IDContact, loaded.Name));
            // For type 1200 the loader has neither a factory nor a New result, only null.
            Assert.Null(loader.GetGetAsyncFactory(1200));
            Assert.Null(loader.New(1200));
        }

        [Fact]
        public void OwnerTreeRulesSayWhereATypeMaySit()
        {
            // IsValidChild and IsLogicalChild differ: under 1002, type 1005 may sit but is not a
            // logical child, while 1300 is; int.MinValue as parent accepts 1001.
            var v = new VELVITO.Library.BELSADEX.Main.OwnerTreeHierarchyValidator();
            Assert.True(v.IsValidChild(int.MinValue, 1001));
            Assert.True(v.IsValidChild(1002, 1005));
            Assert.False(v.IsLogicalChild(1002, 1005));
            Assert.True(v.IsLogicalChild(1002, 1300));
            Assert.False(v.IsValidChild(1002, 1006));
            Assert.False(v.IsValidChild(1300, 1001));
        }
    }
}
