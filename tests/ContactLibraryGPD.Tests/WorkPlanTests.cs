/*
 * Tests the work plan calendar and the commands that write work plans and document work flags. The
 * helpers insert rows straight into the database: NewFlow creates a flow line of a document,
 * NewPlan a one-hour work plan, and ObjectRow reads back a document's state, version and last
 * updating user. That lets each test see whether a command touched the document or left it alone.
 * Orders, mechanics and vehicles come from the shared OrderRows and Db helpers, and most tests
 * sign in a new user first.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AvalancheX;
using BRATEREX.Library.BELSADEX.Doc;
using VELVITO.Library.BELSADEX.Sale;
using Xunit;

namespace ContactLibraryGPD.Tests
{
    public class WorkPlanTests
    {
        /// <summary>
        /// All plans are placed on this day, offset by hours.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 6, 15);

        private static int NewFlow(int idDoc, int rowNumber, int idState = 0)
        {
            // The new Object id is reused as IDFlow, so the Flow row shares its object's id.
            int idFlow = Db.Exec("INSERT INTO Object (IDObjectType, IDState) VALUES (2100, @idState)", new { idState });
            Db.Scalar("INSERT INTO Flow (IDFlow, IDDoc, RowNumber, IDItem) VALUES (@idFlow, @idDoc, @rowNumber, 1)", new { idFlow, idDoc, rowNumber });
            return idFlow;
        }

        /// <summary>
        /// Each plan lasts one hour from its start, and its description holds a line break that
        /// FullWorkName turns into a space.
        /// </summary>
        private static int NewPlan(int idDoc, int? idFlow, int idWorkSource, DateTime from, int? idWorkRequirement = null, int idState = 0)
            => Db.Exec("INSERT INTO WorkPlan (IDWorkRequirement, IDState, IDDoc, IDFlow, IDWorkType, IDWorkSource, Name, Description, DateTimeFrom, DateTimeTill) " +
                "VALUES (@idWorkRequirement, @idState, @idDoc, @idFlow, 200, @idWorkSource, 'Přezutí', 'Kola\nv kufru', @from, @till)",
                new { idWorkRequirement, idState, idDoc, idFlow, idWorkSource, from, till = from.AddHours(1) });

        private static (int State, int Version, int? User) ObjectRow(int id)
        {
            var state = Convert.ToInt32(Db.Scalar("SELECT IDState FROM Object WHERE IDObject = @id", new { id }));
            var version = Convert.ToInt32(Db.Scalar("SELECT Version FROM Object WHERE IDObject = @id", new { id }));
            var user = Db.Scalar("SELECT IDUserUpdate FROM Object WHERE IDObject = @id", new { id });
            // IDUserUpdate can be null, which maps to a null int?.
            return (state, version, user == null ? (int?)null : Convert.ToInt32(user));
        }

        private static int Count(string sql, object args) => Convert.ToInt32(Db.Scalar(sql, args));

        [Fact]
        public async Task WorkPlanCalendarLoadsRangesAndCopiesFlagChangesWithinADocument()
        {
            var u = Db.SignInNew();
            int lift = OrderRows.NewMechanic(u.IDBranch, "Zvedák 1", 2000);
            int idVehicle = OrderRows.NewVehicle("1AB 2345"), driver = Db.NewContact(1003, "Karel Řidič");
            // The vehicle gets a driver with a phone, which the plan shows as driver name and
            // phone.
            Db.Scalar("UPDATE ContactVehicle SET IDContactDriver = @driver WHERE IDContact = @idVehicle; INSERT INTO ContactPhone VALUES (@driver, 2, '603 000 111')", new { driver, idVehicle });
            int idDoc = OrderRows.NewOrder(u.IDBranch, "OO-1", idVehicle: idVehicle);
            OrderRows.Role(idDoc, 3010, Db.NewContact(1003, "Jan Novák"), "Jan Novák");
            // The document flag holds a work flag plus one bit beyond it; WorkFlag below reads
            // back only the work flag.
            Db.Scalar("INSERT INTO ObjectFlag VALUES (@idDoc, @flag)", new { idDoc, flag = (int)DocFlag.dfWorkInitial | 0x100000 });
            int other = OrderRows.NewOrder(u.IDBranch, "OO-2");
            int p1 = NewPlan(idDoc, NewFlow(idDoc, 1), lift, Day.AddHours(8));
            // This plan's flow has state 1, which makes the plan read-only below.
            int p2 = NewPlan(idDoc, NewFlow(idDoc, 2, idState: 1), lift, Day.AddHours(10));
            int p3 = NewPlan(other, null, lift, Day.AddHours(12));
            // A plan with state -1 never appears in the calendar, and the plan a week later falls
            // outside the first range.
            NewPlan(idDoc, null, lift, Day.AddHours(13), idState: -1);
            int later = NewPlan(other, null, lift, Day.AddDays(7).AddHours(9));

            var list = WorkPlanCollection.Get(Day, Day);
            // Only the three plans of the day come back, in this order.
            Assert.Equal(new[] { p1, p2, p3 }, list.Select(p => p.IDWorkPlan));
            WorkPlan first = list[0];
            Assert.Equal(("OO-1", "1AB 2345", "Jan Novák", "Zvedák 1"), (first.DocNumber, first.SPZ, first.CustomerName, first.WorkSourceName));
            Assert.Equal(("Karel Řidič", "603 000 111"), (first.VehicleDriverName, first.VehicleDriverPhone));
            Assert.Equal(DocFlag.dfWorkInitial, first.WorkFlag);
            Assert.True(first.DocKMStateUpdated);
            Assert.Equal("1AB 2345, Jan Novák", first.ContactDescription);
            Assert.Equal("Přezutí – Kola v kufru", first.FullWorkName);
            // An editable plan has StatusID 3; the plan on the flow with state 1 is read-only with
            // StatusID 0.
            Assert.Equal((false, 3), (first.IsReadOnly, first.StatusID));
            Assert.Equal((true, 0), (list[1].IsReadOnly, list[1].StatusID));
            Assert.False(first.IsDirty);

            // Setting the flag on one plan copies it to the other plan of the same document but
            // not to the plan of the other order, and it marks the change.
            first.WorkFlag = DocFlag.dfWorkStart;
            Assert.Equal(DocFlag.dfWorkStart, list[1].WorkFlag);
            Assert.True(list[1].DocKMStateUpdated);
            Assert.Equal(DocFlag.dfUnknown, list[2].WorkFlag);
            Assert.True(first.HasWorkFlagChanged);

            // Concurrent fetches of other ranges add to the list; IsBusy is true while a fetch
            // runs, and fetching a range again adds no duplicates, so only the later plan is
            // added.
            await Task.WhenAll(list.FetchAsync(Day.AddDays(7), Day.AddDays(7)), list.FetchAsync(Day.AddDays(1), Day.AddDays(1)));
            var third = list.FetchAsync(Day.AddDays(2), Day.AddDays(2));
            Assert.True(list.IsBusy);
            await third;
            await list.FetchAsync(Day.AddDays(7), Day.AddDays(7));
            await list.FetchAsync(Day, Day);
            Assert.Equal(new[] { p1, p2, p3, later }, list.Select(p => p.IDWorkPlan));

            var added = list.AddNew();
            // AddNew gives a new plan with the unset id and StatusID 1; Add makes one with the
            // given id, bringing four plans to six.
            Assert.Equal((int.MinValue, true, 1), (added.IDWorkPlan, added.IsNew, ((WorkPlan)added).StatusID));
            Assert.Equal(77, list.Add(77).IDWorkPlan);
            Assert.Equal(6, list.Count);

            Assert.Empty(WorkPlanCollection.New());
            // The week-long range holds the four plans, still without the one of state -1.
            Assert.Equal(4, (await WorkPlanCollection.GetAsync(Day, Day.AddDays(7))).Count);
        }

        [Fact]
        public async Task WorkPlanUpdateSavesThePlanNoteAndVersionAndTellsConflicts()
        {
            var u = Db.SignInNew();
            int lift = OrderRows.NewMechanic(u.IDBranch, "Zvedák 2", 2000);
            int idDoc = OrderRows.NewOrder(u.IDBranch, "OO-3");
            int idFlow = NewFlow(idDoc, 1);
            var before = ObjectRow(idDoc);

            // With int.MinValue for both the requirement and the plan, Execute inserts a plan,
            // writes the note as DocText 10010, raises the document version by one and records the
            // user.
            var r = WorkPlanUpdate.Execute(idDoc, idFlow, 0, 1, int.MinValue, int.MinValue, 200, lift, "PREZ", "Přezutí", "popis",
                Day.AddHours(8), Day.AddHours(9), "Zavolat zákazníkovi", true);
            Assert.True(r.IDWorkPlan > 0);
            Assert.False(r.HasConflict);
            Assert.False(r.HasMoreFlowWorkPlans);
            Assert.Equal(lift, Count("SELECT IDWorkSource FROM WorkPlan WHERE IDWorkPlan = @id AND IDFlow = @idFlow AND Name = 'Přezutí'", new { id = r.IDWorkPlan, idFlow }));
            Assert.Equal("Zavolat zákazníkovi", Db.Scalar("SELECT Text FROM DocText WHERE IDDoc = @idDoc AND IDTextType = 10010", new { idDoc }));
            Assert.Equal((0, before.Version + 1, (int?)u.IDUser), ObjectRow(idDoc));

            // Passing the existing plan id moves that plan, and a null note leaves the saved note
            // as it was.
            var moved = await WorkPlanUpdate.ExecuteAsync(idDoc, idFlow, 0, 1, int.MinValue, r.IDWorkPlan, 200, lift, "PREZ", "Přezutí", null,
                Day.AddHours(9), Day.AddHours(10), null, false);
            Assert.Equal(r.IDWorkPlan, moved.IDWorkPlan);
            Assert.Equal(1, Count("SELECT COUNT(*) FROM WorkPlan WHERE IDFlow = @idFlow AND HOUR(DateTimeFrom) = 9", new { idFlow }));
            Assert.Equal("Zavolat zákazníkovi", Db.Scalar("SELECT Text FROM DocText WHERE IDDoc = @idDoc AND IDTextType = 10010", new { idDoc }));

            // A second plan on the same flow overlapping the moved one reports a conflict and that
            // the flow has more plans.
            var second = WorkPlanUpdate.Execute(idDoc, idFlow, 0, 1, int.MinValue, int.MinValue, 200, lift, "PREZ", "Přezutí", null,
                Day.AddHours(9).AddMinutes(30), Day.AddHours(11), null, false);
            Assert.NotEqual(r.IDWorkPlan, second.IDWorkPlan);
            Assert.True(second.HasConflict);
            Assert.True(second.HasMoreFlowWorkPlans);
        }

        [Fact]
        public void WorkPlanUpdateRefusesAClosedDocumentAndAPlanThatIsGone()
        {
            var u = Db.SignInNew();
            int lift = OrderRows.NewMechanic(u.IDBranch, "Zvedák 3", 2000);
            int closed = OrderRows.NewOrder(u.IDBranch, "OO-4", idState: 1);
            int idFlow = NewFlow(closed, 1);
            // A closed document (state 1) is refused with this message, and no plan, note or
            // version change is written.
            var e = Assert.Throws<AvalancheException>(() => WorkPlanUpdate.Execute(closed, idFlow, 0, 1, int.MinValue, int.MinValue, 200, lift,
                "PREZ", "Přezutí", null, Day, Day.AddHours(1), "note", true));
            Assert.Equal(BRATEREX.Library.GPD.Properties.Resources.DocMustBeOpenedException, e.Message);
            Assert.Equal(0, Count("SELECT COUNT(*) FROM WorkPlan WHERE IDDoc = @closed", new { closed }));
            Assert.Equal(0, Count("SELECT COUNT(*) FROM DocText WHERE IDDoc = @closed", new { closed }));
            Assert.Equal(1, ObjectRow(closed).Version);

            int open = OrderRows.NewOrder(u.IDBranch, "OO-5");
            int requirement = Db.Exec("INSERT INTO Object (IDObjectType) VALUES (2200)");
            // A plan with state -1 counts as deleted, so updating it fails and the document
            // version stays 1.
            int gone = NewPlan(open, null, lift, Day, requirement, idState: -1);
            e = Assert.Throws<AvalancheException>(() => WorkPlanUpdate.Execute(open, int.MinValue, 0, 1, requirement, gone, 200, lift,
                "PREZ", "Přezutí", null, Day, Day.AddHours(1), null, false));
            Assert.Equal(BRATEREX.Library.GPD.Properties.Resources.WorkPlanUpdate_WorkPlanDeleted, e.Message);
            Assert.Equal(1, ObjectRow(open).Version);
        }

        [Fact]
        public async Task WorkPlanFlagUpdateSetsTheWorkBitsOnlyOfAnOpenDocument()
        {
            var u = Db.SignInNew();
            int idDoc = OrderRows.NewOrder(u.IDBranch, "OO-6");
            Db.Scalar("INSERT INTO ObjectFlag VALUES (@idDoc, @flag)", new { idDoc, flag = 0x100000 | (int)DocFlag.dfWorkInitial });

            // Only the work bits are replaced; the extra bit stays, the version goes to 2 and the
            // user is recorded.
            WorkPlanFlagUpdate.Execute(idDoc, (int)DocFlag.dfWorkFinished);
            Assert.Equal(0x100000 | (int)DocFlag.dfWorkFinished, Count("SELECT Flag FROM ObjectFlag WHERE IDObject = @idDoc", new { idDoc }));
            Assert.Equal((0, 2, (int?)u.IDUser), ObjectRow(idDoc));

            int noFlag = OrderRows.NewOrder(u.IDBranch, "OO-7");
            // A document with no flag row gets one holding just the new work flag.
            await WorkPlanFlagUpdate.ExecuteAsync(noFlag, (int)DocFlag.dfWorkOnHold);
            Assert.Equal((int)DocFlag.dfWorkOnHold, Count("SELECT Flag FROM ObjectFlag WHERE IDObject = @noFlag", new { noFlag }));

            int closed = OrderRows.NewOrder(u.IDBranch, "OO-8", idState: 1);
            // A closed document is refused with a warning-only exception, and no flag row is
            // written.
            var e = Assert.Throws<AvalancheException>(() => WorkPlanFlagUpdate.Execute(closed, (int)DocFlag.dfWorkStart));
            Assert.Equal(ExceptionReportMode.WarningOnly, e.ReportMode);
            Assert.Equal(0, Count("SELECT COUNT(*) FROM ObjectFlag WHERE IDObject = @closed", new { closed }));
            Assert.Equal(1, ObjectRow(closed).Version);
        }

        [Fact]
        public async Task OpenOrderCheckFindsAnotherOpenOrderOfTheVehicleOnly()
        {
            // These users are not signed in; the check takes the branch as an argument.
            var u = Db.NewBranchUser();
            var elsewhere = Db.NewBranchUser();
            int vehicle = OrderRows.NewVehicle("9Z9 9999");
            OrderRows.NewOrder(u.IDBranch, "OO-CLOSED", idState: 1, idVehicle: vehicle);
            // A closed order of the vehicle does not count as open.
            Assert.False((await OrderOutOpenedForVehicleExists.ExecuteAsync(vehicle, u.IDBranch)).result);

            int open = OrderRows.NewOrder(u.IDBranch, "OO-OPEN", idVehicle: vehicle, docDate: new DateTime(2026, 2, 1));
            var found = await OrderOutOpenedForVehicleExists.ExecuteAsync(vehicle, u.IDBranch);
            // The result holds the order id and its number followed by the doc date as
            // day.month.year in parentheses.
            Assert.Equal((true, open, "OO-OPEN (01.02.2026)"), found);
            // An open order in another branch is not found.
            Assert.False((await OrderOutOpenedForVehicleExists.ExecuteAsync(vehicle, elsewhere.IDBranch)).result);
        }
    }
}
