/*
 * Exercises partner handling in the contact library against a live database. Each test signs in a
 * fresh user with Db.SignInNew and seeds rows with raw SQL through the Db helpers. It then drives
 * the business objects (the registration-number selector, the company editor, partner links and
 * vehicles) and checks the outcome both on the objects and by querying tables directly. Every test
 * uses its own number from NewNumID, so lookups by number see only that test's companies. The
 * helpers below seed companies, turn callback fetches into tasks and build a saved company with
 * one vehicle link.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using VELVITO.Library.BELSADEX.Contact;
using VELVITO.Library.Contact;
using PartnerLink = VELVITO.Library.BELSADEX.Contact.PartnerLink;
using Xunit;

namespace ContactLibraryGPD.Tests
{
    public class PartnerTests
    {
        /// <summary>
        /// Builds "N" plus the first 10 hex digits of a new GUID, 11 characters in all, so each
        /// call gives a number no earlier row shares.
        /// </summary>
        private static string NewNumID() => "N" + Guid.NewGuid().ToString("N").Substring(0, 10);

        /// <summary>
        /// Seeds a company straight into the tables, bypassing the business objects. The id that
        /// Db.Exec returns for the Object insert is reused as IDContact in Contact and
        /// ContactCompany, so all rows share one key. Country 1 and city Brno are fixed, and a
        /// ContactPhone row is added only when phone is not null.
        /// </summary>
        private static int NewCompany(string numID, string name, string phone = null)
        {
            int id = Db.Exec("INSERT INTO Object (IDObjectType) VALUES (1005)");
            Db.Scalar("INSERT INTO Contact (IDContact, IDObjectType, Name) VALUES (@id, 1005, @name)", new { id, name });
            Db.Scalar("INSERT INTO ContactCompany (IDContact, NumID, IDCountry, City) VALUES (@id, @numID, 1, 'Brno')", new { id, numID });
            if (phone != null)
                Db.Scalar("INSERT INTO ContactPhone (IDContact, IDContactPhoneType, Value) VALUES (@id, 1, @phone)", new { id, phone });
            return id;
        }

        /// <summary>
        /// Turns a scalar query result into an int; the tests use it for COUNT(*) checks.
        /// </summary>
        private static int Count(string sql, object args) => Convert.ToInt32(Db.Scalar(sql, args));

        [Fact]
        public async Task LookupByRegistrationNumberShowsFoundCompaniesAndABlankRow()
        {
            var u = Db.SignInNew();
            string numID = NewNumID();
            // Both companies share numID, but only the second gets a Partner row (35), and that
            // row belongs to the signed-in user's owner.
            int contactOnly = NewCompany(numID, "A contact only", "+420 111 222 333");
            int partnered = NewCompany(numID, "B partner");
            int idPartner = Db.Exec("INSERT INTO Partner (IDContact, IDObjectType, IDOwner) VALUES (@partnered, 3010, @o)", new { partnered, o = u.IDOwner });

            // The expected result lists the found companies by name, then a blank row with no name
            // and state None that carries the searched number (43).
            var list = PartnerSelectorCompanyCollection.Get(3010, PartnerSelector.SelectionMode.NewOnly, numID, 1);
            Assert.Equal(new[] { "A contact only", "B partner", null }, list.Select(r => r.Name));
            Assert.Equal(new[] { PartnerSelector.ResultState.ContactExistsOnly, PartnerSelector.ResultState.ContactAndPartnerExists, PartnerSelector.ResultState.None },
                list.Select(r => r.ResultState));
            // Phone and city come from the seeded rows; the icon is compared as a literal.
            Assert.Equal(("+420 111 222 333", "Brno", "ID:0524"), (list[0].Phone, list[0].City, list[0].Icon));
            // For the partnered row, ExistingPartner returns the IDPartner inserted at 35.
            Assert.Equal((idPartner, partnered), (list[1].ExistingPartner(), list[1].IDContact));
            Assert.Equal(numID, list[2].NumID);

            Assert.Equal(3, (await PartnerSelectorCompanyCollection.GetAsync(3010, PartnerSelector.SelectionMode.NewOnly, numID, 1)).Count);
            // An empty number, or int.MinValue as the last argument, gives no rows at all, while
            // an unused number gives only the blank row.
            Assert.Empty(PartnerSelectorCompanyCollection.Get(3010, PartnerSelector.SelectionMode.NewOnly, "", 1));
            Assert.Empty(PartnerSelectorCompanyCollection.Get(3010, PartnerSelector.SelectionMode.NewOnly, numID, int.MinValue));
            Assert.Single(PartnerSelectorCompanyCollection.Get(3010, PartnerSelector.SelectionMode.NewOnly, NewNumID(), 1));
        }

        [Fact]
        public void ContactAsPartnerMakesThePartnerWithTheOwnersDefaults()
        {
            var u = Db.SignInNew();
            string numID = NewNumID();
            int idContact = NewCompany(numID, "Contact");
            // The owner's default currency is set to 7, and 65 expects 7 as the first part of the
            // PartnerBizCond triple.
            Db.Scalar("INSERT INTO OwnerSetting (IDOwner, Code, Value) VALUES (@o, 'OwnerBizCond_CurrencyDefault', 7)", new { o = u.IDOwner });

            var row = PartnerSelectorCompanyCollection.Get(3010, PartnerSelector.SelectionMode.NewOnly, numID, 1)[0];
            // ContactAsPartner inserts the Partner row and updates the selector row in place, so
            // IDPartner and ResultState change on the same object (62).
            int idPartner = row.ContactAsPartner();

            Assert.Equal((idPartner, PartnerSelector.ResultState.ContactAndPartnerExists), (row.IDPartner, row.ResultState));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM Partner WHERE IDPartner = @idPartner AND IDContact = @idContact AND IDOwner = @o AND IDObjectType = 3010",
                new { idPartner, idContact, o = u.IDOwner }));
            Assert.Equal("7/1/2", Db.Scalar("SELECT CONCAT(IDCurrency, '/', IDPaymentType, '/', IDPayType) FROM PartnerBizCond WHERE IDPartner = @idPartner", new { idPartner }));
        }

        /// <summary>
        /// Counts the B2B queue rows recorded for one partner link.
        /// </summary>
        private static int B2BRows(int idPartnerLink) => Count("SELECT COUNT(*) FROM PartnerLinkB2BQueue WHERE IDPartnerLink = @idPartnerLink", new { idPartnerLink });

        /// <summary>
        /// Adapts the event-callback fetch style to a Task: the handler passed to get faults the
        /// task with e.Error or completes it with e.Object. If the callback never fires, the task
        /// never completes.
        /// </summary>
        private static Task<T> FromCallback<T>(Action<EventHandler<AvalancheX.Transport.Client.DataPortalResult<T>>> get)
        {
            var tcs = new TaskCompletionSource<T>();
            get((s, e) => { if (e.Error != null) tcs.SetException(e.Error); else tcs.SetResult(e.Object); });
            return tcs.Task;
        }

        /// <summary>
        /// Creates a company with one link of contact type 1200, whose Contact is a vehicle given
        /// the plate spz, and returns the saved copy that Save hands back. The out link is the
        /// object added before saving, and the callers read the ids it holds after the save.
        /// </summary>
        private static PartnerCompanyEdit NewCompanyWithVehicle(string name, string spz, out PartnerLink link)
        {
            var company = PartnerCompanyEdit.New(NewNumID(), 1, 3010);
            company.Name = name;
            link = company.PartnerLinkCollection.AddNew(1200);
            ((PartnerVehicleEdit)link.Contact).SPZ = spz;
            return (PartnerCompanyEdit)company.Save();
        }

        [Fact]
        public async Task CompanyPartnerIsCreatedSavedLoadedAndDeleted()
        {
            var u = Db.SignInNew();
            string numID = NewNumID();
            var company = PartnerCompanyEdit.New(numID, 1, 3010);
            company.Name = "Company";
            company.Street = "Main";
            // A new company created for type 3010 starts with IsCustomer set.
            Assert.True(company.IsCustomer);
            // Save returns the saved object, which is kept for the ids read next.
            company = (PartnerCompanyEdit)company.Save();
            int idContact = company.IDContact, idPartner = company.IDPartner;
            Assert.True(idContact > 0 && idPartner > 0);

            var loaded = PartnerCompanyEdit.Get(idContact);
            Assert.Equal((numID, 1, "Main", idPartner, false), (loaded.NumID, loaded.IDCountry, loaded.Street, loaded.IDPartner, loaded.IsNew));
            Assert.Equal(idPartner, (await PartnerCompanyEdit.GetAsync(idContact)).IDPartner);
            Assert.Equal(idPartner, (await FromCallback<PartnerCompanyEdit>(cb => PartnerCompanyEdit.Get(cb, idContact))).IDPartner);
            Assert.Equal(u.IDOwner, PartnerCompanyEdit.Get(idContact, u.IDOwner).IDOwner);
            Assert.Equal(u.IDOwner, PartnerCompanyEdit.NewForB2B(u.IDOwner).IDOwner);
            // With int.MinValue as the last argument, the partner collection holds one unselected
            // entry; SetPartnerAsync(3010, true) then makes IsCustomer true.
            var fresh = await PartnerCompanyEdit.NewAsync(numID, 1, int.MinValue);
            Assert.False(fresh.PartnerCollection.Single().Selected);
            await fresh.SetPartnerAsync(3010, true);
            Assert.True(fresh.IsCustomer);

            // Deleting sets IDState to -1 on the Object row rather than removing it, yet Get then
            // throws DataNotFoundException. The lookup shows only the blank row, so the deleted
            // company is not found by its number.
            loaded.Delete();
            loaded.Save();
            Assert.Equal(-1, Convert.ToInt32(Db.Scalar("SELECT IDState FROM Object WHERE IDObject = @idContact", new { idContact })));
            Assert.Throws<AvalancheX.Business.DataNotFoundException>(() => PartnerCompanyEdit.Get(idContact));
            Assert.Single(PartnerSelectorCompanyCollection.Get(3010, PartnerSelector.SelectionMode.NewOnly, numID, 1));
        }

        [Fact]
        public void SavingACompanySavesRolesTextsPositionsLinksAndQueueInOneTransaction()
        {
            Db.SignInNew();
            // A position inserted for type 3010 must appear as a visible node in the new company's
            // position tree.
            int position = Db.Exec("INSERT INTO PartnerPosition (IDPartnerType, Name) VALUES (3010, 'Buyer')");
            var company = PartnerCompanyEdit.New(NewNumID(), 1, 3010);
            company.Name = "Saved together";
            company.PartnerTextCollection.Single(t => t.IDTextType == 10).Text = "A note";
            var node = company.PartnerPositionTreeCollection.Single(p => p.IDPartnerPosition == position);
            Assert.True(node.IsVisible);
            node.Selected = true;
            var link = company.PartnerLinkCollection.AddNew(1200);
            // AddNew(1200) fills in the partner type, link type and no direction before any save.
            Assert.Equal((3200, 3201, PartnerLinkDirection.None), (link.IDPartnerType, link.IDPartnerLinkType, link.Direction));
            ((PartnerVehicleEdit)link.Contact).SPZ = "1AB2345";
            company = (PartnerCompanyEdit)company.Save();

            int idContact = company.IDContact, idPartner = company.IDPartner;
            Assert.Equal("A note", Db.Scalar("SELECT Text FROM PartnerText WHERE IDContact = @idContact AND IDTextType = 10", new { idContact }));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM ContactPartnerPosition WHERE IDContact = @idContact AND IDPartnerPosition = @position", new { idContact, position }));
            int idVehiclePartner = Convert.ToInt32(Db.Scalar("SELECT IDPartner FROM Partner WHERE IDContact = @c AND IDObjectType = 3200", new { c = link.IDContact }));
            // After the save the link runs from the vehicle's partner to the company's partner,
            // and the matching PartnerLink row (138) and vehicle owner (140) agree.
            Assert.Equal((idVehiclePartner, idPartner), (link.IDPartnerFrom, link.IDPartnerTo));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM PartnerLink WHERE IDPartnerLink = @l AND IDPartnerLinkType = 3201 AND IDPartnerFrom = @idVehiclePartner AND IDPartnerTo = @idPartner",
                new { l = link.IDPartnerLink, idVehiclePartner, idPartner }));
            Assert.Equal(idPartner, PartnerVehicleEdit.Get(link.IDContact).PartnerVehicleLink.IDPartnerOwner);
            Assert.Equal(2, B2BRows(link.IDPartnerLink)); // queued by the vehicle's save and by the company's

            // ContactVOISID is set to 80 characters here and Save must throw; the counts at 149
            // and 150 then show that neither the company nor the vehicle was kept.
            var failing = PartnerCompanyEdit.New(NewNumID(), 1, 3010);
            failing.Name = "Rolled back " + Guid.NewGuid().ToString("N");
            var bad = failing.PartnerLinkCollection.AddNew(1200);
            ((PartnerVehicleEdit)bad.Contact).SPZ = "2AB2345";
            bad.ContactVOISID = new string('x', 80);
            Assert.ThrowsAny<Exception>(() => failing.Save());
            Assert.Equal(0, Count("SELECT COUNT(*) FROM Contact WHERE Name = @n", new { n = failing.Name }));
            Assert.Equal(0, Count("SELECT COUNT(*) FROM ContactVehicle WHERE SPZ = '2AB2345'", null));
        }

        [Fact]
        public async Task PartnerLinksAreReadByPartnerAndDirection()
        {
            Db.SignInNew();
            var company = NewCompanyWithVehicle("Links", "3AB2345", out var link);
            // Casting int.MinValue to a direction returns the same single link as None.
            Assert.Equal(link.IDPartnerLink, PartnerLinkCollection.Get(company.IDPartner, (PartnerLinkDirection)int.MinValue).Single().IDPartnerLink);
            var none = await PartnerLinkCollection.GetAsync(company.IDPartner, PartnerLinkDirection.None);
            Assert.Equal((link.IDContact, 1200, 3200, false), (none.Single().IDContact, none.Single().IDContactType, none.Single().IDPartnerType, none.Single().IsDirty));
            // Seen from the company, direction To gives nothing, but from the vehicle's partner
            // (163) it gives the one link.
            Assert.Empty(await FromCallback<PartnerLinkCollection>(cb => PartnerLinkCollection.Get(cb, company.IDPartner, PartnerLinkDirection.To)));
            Assert.Empty(PartnerLinkCollection.New());
            Assert.Single(PartnerLinkCollection.Get(link.IDPartnerFrom, PartnerLinkDirection.To));
            // A deleted vehicle is no longer among its owner's links.
            var vehicle = PartnerVehicleEdit.Get(link.IDContact);
            vehicle.Delete();
            vehicle.Save();
            Assert.Empty(PartnerLinkCollection.Get(company.IDPartner, PartnerLinkDirection.None));
        }

        [Fact]
        public async Task AVehicleThatNowHasAnotherOwnerLeavesTheListOnSave()
        {
            Db.SignInNew();
            var other = NewCompanyWithVehicle("Other owner", "4AB2345", out _);
            var company = PartnerCompanyEdit.Get(NewCompanyWithVehicle("Owner", "5AB2345", out _).IDContact);
            var links = company.PartnerLinkCollection;
            var link = links.Single();
            link.LoadContact();
            while (link.IsBusy) await Task.Delay(20);
            Assert.False(link.IsVehicleAnotherOwner);

            ((PartnerVehicleEdit)link.Contact).PartnerVehicleLink.IDPartnerOwner = other.IDPartner;
            company.Save();
            Assert.Empty(links);
            Assert.Empty(links.DeletedList);
            Assert.Equal(1, Count("SELECT COUNT(*) FROM PartnerLink WHERE IDPartnerLink = @l", new { l = link.IDPartnerLink }));
            Assert.Empty(PartnerLinkCollection.Get(company.IDPartner, PartnerLinkDirection.None));
            Assert.Contains(PartnerLinkCollection.Get(other.IDPartner, PartnerLinkDirection.None), l => l.IDPartnerLink == link.IDPartnerLink);
            Assert.Equal(other.IDPartner, PartnerVehicleEdit.Get(link.IDContact).PartnerVehicleLink.IDPartnerOwner);
        }

        [Fact]
        public void NewAsPartnerSavesTheCompanyAndReturnsItsPartner()
        {
            Db.SignInNew();
            string numID = NewNumID();
            // An unused number returns only the blank row, which supplies the number, country and
            // object type for a new company editor.
            var list = PartnerSelectorCompanyCollection.Get(3010, PartnerSelector.SelectionMode.NewOnly, numID, 1);
            var blank = list.Single();
            var edit = PartnerCompanyEdit.New(blank.NumID, list.IDCountry, list.IDObjectType);
            edit.Name = "New company";
            edit.City = "Praha";

            // NewAsPartner saves the editor and copies the new partner id, name and city into the
            // blank row, which then reports ContactAndPartnerExists; a fresh lookup (207) returns
            // that partner first.
            int idPartner = blank.NewAsPartner(edit);
            Assert.Equal((idPartner, "New company", "Praha"), (blank.IDPartner, blank.Name, blank.City));
            Assert.Equal((PartnerSelector.ResultState.ContactAndPartnerExists, "ID:0521"), (blank.ResultState, blank.Icon));
            Assert.Equal(idPartner, PartnerSelectorCompanyCollection.Get(3010, PartnerSelector.SelectionMode.NewOnly, numID, 1)[0].IDPartner);
        }
    }
}
