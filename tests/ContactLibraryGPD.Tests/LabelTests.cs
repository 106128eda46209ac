/*
 * Checks the label printing of TcpPrint against a local TCP listener. The tests write order rows
 * straight into the database through OrderRows and Db, point a TcpPrint at the Printer's port, and
 * then look for expected fragments in the raw text of each print job. OrderRows builds a workshop
 * order (object, Doc row and contact roles) together with vehicles, mechanics and the vehicle's
 * owner link, and the tests add WorkPlan, DocText and FlowStoreExternal rows around it. Each
 * Printer collects the jobs received on its own port, so the printing calls must run before it is
 * disposed. Jobs waits briefly because the jobs arrive on a background task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using VELVITO.Library.BELSADEX.Components;
using Xunit;

namespace ContactLibraryGPD.Tests
{
    /// <summary>Order rows as the order procedures store them: document, customer, vehicle, texts.</summary>
    public static class OrderRows
    {
        /// <summary>
        /// The Object row comes first because its id from Db.Exec is reused as the Doc's IDDoc.
        /// Without docDate the document gets a fixed default date, which the order label test
        /// expects printed after the number.
        /// </summary>
        public static int NewOrder(int idBranch, string docNumber, int idState = 0, int? idVehicle = null, DateTime? docDate = null)
        {
            int idDoc = Db.Exec("INSERT INTO Object (IDObjectType, IDState) VALUES (10003, @idState)", new { idState });
            // The scalar subquery reads the owner company from the branch contact, so idBranch
            // must be an existing contact; with no matching row IDOwnerCompany becomes NULL.
            Db.Scalar("INSERT INTO Doc (IDDoc, IDDocType, IDOwnerCompany, IDOwnerBranch, DocNumber, DocDate) VALUES (@idDoc, 10003, (SELECT c.IDOwner FROM Contact c WHERE c.IDContact = @idBranch), @idBranch, @docNumber, @date)",
                new { idDoc, idBranch, docNumber, date = docDate ?? new DateTime(2026, 5, 3) });
            // The vehicle is stored under role 3200 with no contact name.
            if (idVehicle != null) Role(idDoc, 3200, idVehicle.Value, null);
            return idDoc;
        }

        /// <summary>
        /// Adds one DocContactRole row of the given role type; name goes to ContactName and may be
        /// null.
        /// </summary>
        public static void Role(int idDoc, int type, int idContact, string name)
            => Db.Scalar("INSERT INTO DocContactRole (IDDoc, IDDocContactRoleType, IDContact, ContactName) VALUES (@idDoc, @type, @idContact, @name)", new { idDoc, type, idContact, name });

        /// <summary>The vehicle's owner at the owner company: its vehicle partner (3200) linked (3201) to the owner's partner.</summary>
        public static void VehicleOwner(int idOwner, int idVehicle, int idContactOwner) => Db.Scalar(
            "INSERT INTO Partner (IDContact, IDObjectType, IDOwner) VALUES (@idVehicle, 3200, @idOwner), (@idContactOwner, 3010, @idOwner); " +
            "INSERT INTO PartnerLink (IDPartnerLinkType, IDPartnerFrom, IDPartnerTo) VALUES (3201, LAST_INSERT_ID(), LAST_INSERT_ID() + 1)", new { idOwner, idVehicle, idContactOwner });

        /// <summary>
        /// Makes a contact of type 1200 named by the plate, plus its ContactVehicle row with the
        /// same plate in SPZ. NewOrder and VehicleOwner take the returned contact id as the
        /// vehicle.
        /// </summary>
        public static int NewVehicle(string spz)
        {
            int id = Db.NewContact(1200, spz);
            Db.Scalar("INSERT INTO ContactVehicle (IDContact, SPZ) VALUES (@id, @spz)", new { id, spz });
            return id;
        }

        /// <summary>
        /// Returns the WorkSource id, not the contact id, because WorkPlan rows reference the
        /// mechanic by IDWorkSource; the type defaults to 1010.
        /// </summary>
        public static int NewMechanic(int idBranch, string name, int type = 1010)
        {
            int c = Db.NewContact(1003, name);
            return Db.Exec("INSERT INTO WorkSource (IDContact, IDWorkSourceType, IDBranch) VALUES (@c, @type, @idBranch)", new { c, type, idBranch });
        }
    }

    /// <summary>
    /// Each test prints through a fresh Printer and asserts on substrings of the raw job text. The
    /// checks therefore depend on how the templates render values: between '&gt;' and '&lt;', with
    /// dd.MM.yyyy dates and decimal commas.
    /// </summary>
    public class LabelTests
    {
        /// <summary>A label printer on 127.0.0.1 that keeps each job it receives.</summary>
        private sealed class Printer : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system pick a free port, which Client reads back from LocalEndpoint,
            /// so printers never need a fixed port.
            /// </summary>
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            /// <summary>
            /// This list is shared between the accept loop and the test thread, and every access to
            /// it is under lock(_jobs).
            /// </summary>
            private readonly List<string> _jobs = new List<string>();

            /// <summary>
            /// Listening starts before the accept loop, so a TcpPrint made right after construction
            /// can already connect.
            /// </summary>
            public Printer()
            {
                _listener.Start();
                // Each connection counts as one job and is read to the end of the stream, so a job
                // is complete only once the client closes its side.
                Task.Run(async () =>
                {
                    try
                    {
                        // Connections are handled one at a time; a second client waits in the
                        // listener backlog until the previous one has been read to the end.
                        while (true)
                            using (var client = await _listener.AcceptTcpClientAsync())
                            using (var reader = new StreamReader(client.GetStream(), Encoding.UTF8))
                            {
                                string job = await reader.ReadToEndAsync();
                                lock (_jobs) _jobs.Add(job);
                            }
                    }
                    catch (Exception) { }
                });
            }

            /// <summary>
            /// Each read of Client makes a new TcpPrint on the listener's port.
            /// </summary>
            public TcpPrint Client => new TcpPrint("127.0.0.1", ((IPEndPoint)_listener.LocalEndpoint).Port);

            /// <summary>
            /// Polls up to 100 times at 50 ms, about 5 seconds in all, until count jobs have
            /// arrived, then returns a copy of what is there. On timeout fewer jobs come back, and
            /// the callers' length assertions fail; any jobs beyond count are returned too.
            /// </summary>
            public string[] Jobs(int count)
            {
                for (int i = 0; i < 100 && Count < count; i++) Thread.Sleep(50);
                lock (_jobs) return _jobs.ToArray();
            }

            /// <summary>
            /// Reads the count under the lock so that the background loop's additions are seen.
            /// </summary>
            private int Count { get { lock (_jobs) return _jobs.Count; } }

            /// <summary>
            /// Stopping the listener makes the pending accept throw, and the empty catch then ends
            /// the background loop.
            /// </summary>
            public void Dispose() => _listener.Stop();
        }

        /// <summary>
        /// The number is "OO" plus 8 hex digits of a new GUID, so the text checks cannot match rows
        /// left by other tests.
        /// </summary>
        private static string NewNumber() => "OO" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Builds one order with a vehicle, a customer role, two phones, an e-mail, a mechanic's
        /// work plan and two text types. The test prints the label once synchronously and once
        /// asynchronously, and both jobs must be identical.
        /// </summary>
        [Fact]
        public async Task OrderLabelPrintsTheOrderInCzechFormats()
        {
            var u = Db.NewBranchUser();
            string number = NewNumber();
            int idDoc = OrderRows.NewOrder(u.IDBranch, number, idVehicle: OrderRows.NewVehicle("1A2 3456"));
            int customer = Db.NewContact(1003, "Jan Novák");
            OrderRows.Role(idDoc, 3010, customer, "Jan Novák");
            // Phone rows of type 1 and 2; the assertions below expect the type 2 number followed
            // by the e-mail.
            Db.Scalar("INSERT INTO ContactPhone VALUES (@customer, 1, '222 111 000'), (@customer, 2, '777 123 456')", new { customer });
            Db.Scalar("INSERT INTO ContactAddressNet VALUES (@customer, 1, 'jan@example.cz')", new { customer });
            int mechanic = OrderRows.NewMechanic(u.IDBranch, "Petr Mechanik");
            Db.Scalar("INSERT INTO WorkPlan (IDDoc, IDWorkSource, DateTimeFrom, DateTimeTill) VALUES (@idDoc, @mechanic, '2026-05-04 14:30', '2026-05-04 15:30')", new { idDoc, mechanic });
            // Text type 10010 must appear on the label and type 10020 must not.
            Db.Scalar("INSERT INTO DocText VALUES (@idDoc, 10010, 'Přezout kola'), (@idDoc, 10020, 'Interní')", new { idDoc });

            using (var printer = new Printer())
            {
                // The synchronous and asynchronous prints each open their own connection, so two
                // jobs are expected.
                printer.Client.PrintOrderOutLabel(idDoc);
                await printer.Client.PrintOrderOutLabelAsync(idDoc);
                var jobs = printer.Jobs(2);
                Assert.Equal(2, jobs.Length);
                Assert.Equal(jobs[0], jobs[1]);
                // Fragments wrapped in '>…<' are whole text elements; the others may sit inside a
                // longer element, such as the number followed by the document date.
                foreach (var part in new[] { number + " 03.05.2026", ">1A2 3456<", "04.05.2026 14:30 Petr Mechanik", ">Jan Novák<",
                    "777 123 456 jan@example.cz", ">Přezout kola<", ">1A2 3456-" + number + "<" })
                    Assert.Contains(part, jobs[0]);
                // Removing the one expected '@' of the e-mail means any other '@' would be a
                // template placeholder left unreplaced.
                Assert.DoesNotContain("@", jobs[0].Replace("jan@example", ""));
                Assert.DoesNotContain("Interní", jobs[0]);
            }
        }

        /// <summary>
        /// Stores four tyres on the order, three of type 10 and one of type 20, plus a type 10 tyre
        /// on another order. The order print must yield one job for each type 10 tyre of this order
        /// only, while the list print further down can pick tyres across orders.
        /// </summary>
        [Fact]
        public async Task TyreLabelsOneJobPerStoredTyreSortedWithSeasonIconAndTemplate()
        {
            var u = Db.NewBranchUser();
            string number = NewNumber();
            int idVehicle = OrderRows.NewVehicle("5B6 7890");
            // The name expected on every label comes from this owner link; the customer role set
            // below is a different contact.
            OrderRows.VehicleOwner(u.IDOwner, idVehicle, Db.NewContact(1003, "Eva Dvořáková"));
            int idDoc = OrderRows.NewOrder(u.IDBranch, number, idVehicle: idVehicle);
            OrderRows.Role(idDoc, 3010, Db.NewContact(1003, "Autopůjčovna"), "Autopůjčovna");
            // A second order with another vehicle, whose tyre is printed only by the list print.
            int earlierDoc = OrderRows.NewOrder(u.IDBranch, "OA" + number, idVehicle: OrderRows.NewVehicle("3C4 5678"));
            int locA = Db.NewContact(1300, "A-01"), locB = Db.NewContact(1300, "B-02");
            // Adds a SEASON hierarchy row whose code and name are both the given code. The
            // assertions tie the three codes to the sun, snowflake and combined icons.
            int Season(string code) => Db.Exec("INSERT INTO Hierarchy (HierarchyRoleCode, Code, Name) VALUES ('SEASON', @code, @code)", new { code });
            int sun = Season("LL"), snow = Season("Z"), both = Season("LC");
            // Every tyre gets the same brand text and store time; season, tread and disc type may
            // be null, which exercises the empty cases.
            int Tyre(int doc, int type, int loc, string dim, int? season, decimal? tread, string disc, bool cover) => Db.Exec(
                "INSERT INTO FlowStoreExternal (IDDoc, IDStoreExternalType, IDContactLocation, PneuDimension, PneuBrandModel, IDSeason, TreadDepth, DiscTypeName, HasWheelCover, StoreTime) " +
                "VALUES (@doc, @type, @loc, @dim, 'Michelin Alpin', @season, @tread, @disc, @cover, '2026-04-01 10:00')",
                new { doc, type, loc, dim, season, tread, disc, cover });
            int summer = Tyre(idDoc, 10, locB, "205/55 R16", sun, 7.5m, "Alu", true);
            Tyre(idDoc, 10, locA, "225/45 R17", snow, null, null, true);
            Tyre(idDoc, 10, locA, "195/65 R15", both, 6m, "Ocel", false);
            // A type 20 tyre, for which the order print expects no job.
            Tyre(idDoc, 20, locA, "175/65 R14", sun, 5m, null, false);
            int other = Tyre(earlierDoc, 10, locB, "215/60 R16", null, 4m, null, false);

            using (var printer = new Printer())
            {
                printer.Client.PrintOrderOutFlowStoreExternalLabel(idDoc);
                var jobs = printer.Jobs(3);
                Assert.Equal(3, jobs.Length);
                // The default mode prints on the 50 mm template.
                Assert.All(jobs, j => Assert.Contains("height=\"50mm\"", j));
                Assert.All(jobs, j => Assert.Contains(">5B6 7890<", j));
                Assert.All(jobs, j => Assert.Contains(">" + number + " 01.04.2026 3<", j));
                Assert.All(jobs, j => Assert.Contains(">Eva Dvořáková<", j));
                Assert.All(jobs, j => Assert.Contains(">5B6 7890 " + number + "<", j));
                // The jobs are sorted: the two tyres at A-01 come before the one at B-02, and not
                // in the order they were inserted.
                Assert.Contains("<g id=\"SnowSunIco\"/>", jobs[0]);
                // Tread depth is printed with one decimal and a comma, so 6m becomes "6,0"; the
                // next tyre's null tread leaves nothing after the brand but the space.
                Assert.Contains(">195/65 R15 Michelin Alpin 6,0<", jobs[0]);
                Assert.Contains(">Ocel<", jobs[0]);
                Assert.Contains("<g id=\"SnowflakeIco\"/>", jobs[1]);
                Assert.Contains(">225/45 R17 Michelin Alpin <", jobs[1]);
                // HasWheelCover prints "Poklice", joined to a disc type with " + " when both are
                // present, as the third job shows.
                Assert.Contains(">Poklice<", jobs[1]);
                Assert.Contains("<g id=\"SunIco\"/>", jobs[2]);
                Assert.Contains(">205/55 R16 Michelin Alpin 7,5<", jobs[2]);
                Assert.Contains(">Alu + Poklice<", jobs[2]);
                // The location contact's name is printed, B-02 for the tyre stored at locB.
                Assert.Contains(">B-02<", jobs[2]);
            }

            using (var printer = new Printer())
            {
                // Prints tyres by descriptor id instead of by order, one from each order, in
                // Size10 mode on the 100 mm template.
                await printer.Client.PrintOrderOutFlowStoreExternalLabelAsync(idStoreDescriptorList: new[] { summer, other }, mode: "Size10");
                var jobs = printer.Jobs(2);
                Assert.Equal(2, jobs.Length);
                Assert.All(jobs, j => Assert.Contains("height=\"100mm\"", j));
                // The other order's tyre comes back first even though it was listed second.
                Assert.Contains(">3C4 5678 OA" + number + "<", jobs[0]);
                // That tyre has no season, so the season icon placeholder stays unreplaced in its
                // job.
                Assert.Contains("@SeasonTypeIco@", jobs[0]);
                Assert.Contains(">205/55 R16 Michelin Alpin 7,5<", jobs[1]);
            }
        }
    }
}
