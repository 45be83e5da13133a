/*
 * Exercises the server job by job against one ServerFixture that comes through the Server
 * collection. Each test opens one or more tablets with Server.Connect inside using blocks and
 * usually logs an operator in. It then drives the server with Send, Ask and Receive, and checks
 * either the JSON replies or rows read back with Server.Scalar. Where a Send is followed by a
 * database check, an Ask such as ReadTable comes in between, so the check waits for the answer to
 * a later command. Effects with no reply to wait on, such as a dropped connection, a log line or
 * an operator refresh, are polled with ServerFixture.WaitFor.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Talretor.Tablets.Tests
{
    /// <summary>
    /// One test for each job of the server, through the running server: a tablet sends the command
    /// and the test reads the reply or the database. Each test works on tables of its own.
    /// </summary>
    [Collection("Server")]
    public class JobTests
    {
        /// <summary>
        /// The fixture is shared through the Server collection, so one server and database serve
        /// all these tests, and changes made by one test stay in place for the next.
        /// </summary>
        private ServerFixture Server { get; }

        public JobTests(ServerFixture server)
        {
            Server = server;
        }

        /// <summary>Adds a line with a description of its own to a table and gives the line as reply 11 shows it.</summary>
        private JToken AddLine(Tablet tablet, int table, double quantity = 2, string product = "7003")
        {
            // A fresh GUID makes the description unique, so Single below finds exactly this line
            // even when the table already holds lines from other tests; Single throws if the line
            // is missing or appears twice.
            var description = "Line " + Guid.NewGuid().ToString("N");
            // The total P is the unit price times the quantity: the default quantity 2 gives 9.5 ×
            // 2 = 19, and quantity 3 gives 28.5, figures that the edit and move tests check
            // against.
            tablet.Send(12, new[] { new { Pr = product, Q = quantity, D = description, U = 9.5, P = 9.5 * quantity, G = "2", Ta = table, T = "F", Re = 0 } });
            return ReadTable(tablet, table)["L"].Single(line => (string)line["D"] == description);
        }

        /// <summary>
        /// Besides reading a table, this is called with its result unused after a Send, only to
        /// wait for an answer before the database is queried.
        /// </summary>
        private static JToken ReadTable(Tablet tablet, int table)
        {
            return tablet.Ask(15, new { Id = table.ToString() }, 11);
        }

        private string Lock(int table)
        {
            // Reads the table's lock holder straight from the database; the tests expect an empty
            // string, not NULL, once the lock is released.
            return (string)Server.Scalar("SELECT OperadorBloqueo FROM dbo.Defmesas WHERE nMesa = @P0", table);
        }

        [Fact]
        public void Start_WritesTheArgumentsIntoTheSettingsAndListens()
        {
            // The fixture's database name must have reached the DbName setting, and startup must
            // have logged its success message.
            Assert.Equal(ServerFixture.Database, Server.Setting("DbName"));
            Assert.Contains("Programa arrancado correctamente", Server.Log);
        }

        [Fact]
        public void Connect_GreetsWithSessionAndGlobalParameters()
        {
            using (var tablet = Server.Connect())
            {
                // The greeting is read right after connecting, with no command sent.
                Assert.NotEqual(Guid.Empty, (Guid)tablet.Greeting["SesId"]);
                Assert.Equal(new[] { "Normal", "Terraza" }, tablet.Greeting["Param"]["TarNa"].Values<string>());
            }
        }

        [Fact]
        public void LogIn_WithTheRightPassword_GivesOperatorAndToken()
        {
            using (var tablet = Server.Connect())
            {
                var reply = tablet.LogIn(2, "1234");
                // Operator 2 logs in with password 1234 and gets Status 1; other tests show other
                // statuses, 4 for a token reused after logout and 5 for a deactivated operator.
                Assert.Equal(1, (int)reply["Status"]);
                Assert.Equal(2, (int)reply["OperatorId"]);
                Assert.NotEmpty((string)reply["ConnectionToken"]);
            }
        }

        [Fact]
        public void DishGroups_AreSent()
        {
            using (var tablet = Server.Connect())
            {
                // Assert.Equal compares element by element, so the groups must also come in this
                // order.
                Assert.Equal(new[] { "Sin grupo", "Primeros", "Segundos" }, tablet.Ask(2, null, 2).Select(group => (string)group["D"]));
            }
        }

        [Fact]
        public void Operators_AreSent()
        {
            using (var tablet = Server.Connect())
            {
                var operators = tablet.Ask(7, null, 6);
                Assert.Equal(new[] { "Ana", "Luis", "Marta", "Pedro", "Sara" }, operators.Select(op => (string)op["Na"]));
                // operators[1] is Luis, the second in the order checked above; only its HasP flag
                // is tested.
                Assert.Equal(1, (int)operators[1]["HasP"]);
            }
        }

        [Fact]
        public void ServicePlaces_AreSent()
        {
            using (var tablet = Server.Connect())
            {
                Assert.Equal(new[] { "01", "02" }, tablet.Ask(8, null, 7).Select(place => (string)place["Id"]));
            }
        }

        [Fact]
        public void TablesOfAPlace_AreTheVisibleOnesWithLinesClientAndReserve()
        {
            using (var tablet = Server.Connect())
            {
                var tables = tablet.Ask(9, new { Id = "01" }, 8);
                // Tables 1 to 6 must come back in order, so tables[1] is table 2.
                Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, tables.Select(table => (int)table["Id"]));
                var second = tables[1];
                Assert.Equal("Garcia Lopez", (string)second["Cl"]["Name"]);
                // The reserve time must parse to exactly 21:30 on that day.
                Assert.Equal(new DateTime(2030, 1, 15, 21, 30, 0), (DateTime)second["NR"]["D"]);
                Assert.Equal("Hamburguesa", (string)second["L"][0]["D"]);
            }
        }

        [Fact]
        public void OneTable_HasItsSublinesUnderTheirParent()
        {
            using (var tablet = Server.Connect())
            {
                var lines = ReadTable(tablet, 2)["L"];
                // Table 2 has a single top-level line; its sub-line sits in that line's Su array,
                // not as a second entry of L.
                Assert.Single(lines);
                Assert.Equal("Queso", (string)lines[0]["Su"].Single()["D"]);
            }
        }

        [Fact]
        public void FamilyTree_IsSent()
        {
            using (var tablet = Server.Connect())
            {
                var families = tablet.Ask(10, null, 9);
                Assert.Equal(new[] { "01", "04", "07", "09" }, families.Select(family => (string)family["Id"]));
                // Families 02 and 03 appear only under 01's Sub, not in the top-level list above.
                Assert.Equal(new[] { "02", "03" }, families[0]["Sub"].Select(family => (string)family["Id"]));
            }
        }

        [Fact]
        public void Schedule_IsAWeekOfHalfHours()
        {
            using (var tablet = Server.Connect())
            {
                var schedule = tablet.Ask(13, null, 12);
                // Seven days of 48 slots: at 30 minutes a slot, index 24 is 12 hours after the
                // day's first slot, index 26 is 13 hours and index 41 is 20.5 hours.
                Assert.Equal(7, schedule.Count());
                Assert.Equal(48, schedule[0].Count());
                Assert.Equal(2, (int)schedule[0][24]["2"]);
                Assert.Equal(2, (int)schedule[0][41]["1"]);
                Assert.Equal(1, (int)schedule[6][26]["1"]);
            }
        }

        [Fact]
        public void PaymentWaysModifiersAndPermissions_AreSent()
        {
            using (var tablet = Server.Connect())
            {
                var data = tablet.Ask(36, null, 20);
                Assert.Equal(new[] { "CON", "TAR", "HAB" }, data["PW"].Select(way => (string)way["Id"]));
                Assert.Equal("Sin precios", (string)data["PM"][0]["D"]);
                Assert.Equal(1, (int)data["Perm"]["1"]["Del"]["R"]);
            }
        }

        [Fact]
        public void Calificators_AreSentByGroup()
        {
            using (var tablet = Server.Connect())
            {
                var groups = tablet.Ask(17, null, 13);
                // Take(2) checks only the first two calificators of group 0, so later ones in that
                // group do not affect the test.
                Assert.Equal(new[] { "Poco hecho", "Al punto" }, groups[0]["Ca"].Take(2).Select(calificator => (string)calificator["D"]));
                Assert.True((bool)groups[1]["All"]);
            }
        }

        [Fact]
        public void AddCalificator_IsSeenInItsGroup()
        {
            using (var tablet = Server.Connect())
            {
                tablet.LogIn(1);
                tablet.Send(18, new { T = 3, Des = "Sin gluten" });
                tablet.Send(18, new { T = 3, Des = "Con hielo" });
                var group = tablet.Ask(17, null, 13).Single(g => (int)g["Id"] == 3);
                // Group 3 must hold exactly these two descriptions in the order they were sent, so
                // no other test may add to it.
                Assert.Equal(new[] { "Sin gluten", "Con hielo" }, group["Ca"].Select(calificator => (string)calificator["D"]));
            }
        }

        [Fact]
        public void ChooseOperator_AnswersWithItsId_AndWantsItsPassword()
        {
            using (var tablet = Server.Connect())
            {
                // Operator 4 is accepted with no password, and the reply is its id as a string.
                Assert.Equal("4", (string)tablet.Ask(11, new { Id = "4" }, 10));
                tablet.LogIn(1);
                // After a wrong password, table 7, opened with command 38 as in the OpenTable
                // test, must still name operator 1 in Bl.
                tablet.Send(11, new { Id = "2", Pswd = "wrong" });
                Assert.Equal("1", (string)tablet.Ask(38, new { Ta = 7 }, 21)["Bl"]);
                // Table 7 is released before switching to operator 2; the CloseSale cases sell on
                // table 7 as well.
                tablet.Send(39, new { Ta = 7 });
                Assert.Equal("2", (string)tablet.Ask(11, new { Id = "2", Pswd = "1234" }, 10));
            }
        }

        [Fact]
        public void NewTicketLines_AreOnTheTable()
        {
            using (var tablet = Server.Connect())
            {
                tablet.LogIn(1);
                tablet.Send(12, new object[] { new { Pr = "2001", Q = 3, D = "Colas", U = 2.5, P = 7.5, G = "1", Ta = 1, T = "R", Re = 0, Ca = new[] { 1, 3, 0, 0, 0 } } });
                var table = ReadTable(tablet, 1);
                var line = table["L"].Last();
                // Last relies on the new line being the table's last line.
                Assert.Equal(new object[] { "2001", "Colas", 3.0, 7.5, "1" }, new object[] { (string)line["Pr"], (string)line["D"], (double)line["Q"], (double)line["P"], (string)line["G"] });
                // The calificators 1, 3, 0, 0, 0 come back as just 1 and 3; the zeros do not come
                // back.
                Assert.Equal(new[] { 1, 3 }, line["Ca"].Values<int>());
                // Op is 1 after the first line, the same value SeatReserve checks for an opened
                // table.
                Assert.Equal(1, (int)table["Op"]);
            }
        }

        [Fact]
        public void EditTicketLines_ChangesTheGivenFields()
        {
            using (var tablet = Server.Connect())
            {
                tablet.LogIn(1);
                var line = AddLine(tablet, 3);
                // Only Q and P are sent, with 3 × 9.5 = 28.5; the unit price 9.5 and the
                // description must stay as AddLine stored them.
                tablet.Send(16, new[] { new { Id = (int)line["I"], Q = 3, P = 28.5 } });
                var edited = ReadTable(tablet, 3)["L"].Single(l => (int)l["I"] == (int)line["I"]);
                Assert.Equal(new[] { 3, 28.5, 9.5 }, new[] { (double)edited["Q"], (double)edited["P"], (double)edited["U"] });
                Assert.Equal((string)line["D"], (string)edited["D"]);
            }
        }

        [Fact]
        public void DeleteTicketLines_RemovesAndLogsThem()
        {
            using (var tablet = Server.Connect())
            {
                tablet.LogIn(1);
                var line = AddLine(tablet, 4);
                // The payload is a bare array of line ids.
                tablet.Send(14, new[] { (int)line["I"] });
                Assert.DoesNotContain(ReadTable(tablet, 4)["L"], l => (int)l["I"] == (int)line["I"]);
                // The row in dbo.Anulaciones names operator 1 as Ana and is found by the line's
                // unique description.
                Assert.Equal("Ana", Server.Scalar("SELECT Camarero FROM dbo.Anulaciones WHERE Descripcion = @P0", (string)line["D"]));
            }
        }

        [Fact]
        public void ToKitchen_MarksTheLinesAndGivesAKitchenOrder()
        {
            using (var tablet = Server.Connect())
            {
                tablet.LogIn(1);
                AddLine(tablet, 5);
                // The payload is the bare table number.
                tablet.Send(20, 5);
                var table = ReadTable(tablet, 5);
                Assert.All(table["L"], line => Assert.Equal(1, (int)line["K"]));
                Assert.Equal(1, (int)table["K"]);
            }
        }

        [Fact]
        public void MoveTicketLines_MovesPartOfALine()
        {
            using (var tablet = Server.Connect())
            {
                tablet.LogIn(1);
                var line = AddLine(tablet, 8, 3);
                tablet.Send(21, new { TabId = 9, Lines = new[] { new { Id = (int)line["I"], Quantity = 1.5 } } });
                var left = ReadTable(tablet, 8)["L"].Single(l => (string)l["D"] == (string)line["D"]);
                var moved = ReadTable(tablet, 9)["L"].Single(l => (string)l["D"] == (string)line["D"]);
                // The line starts at quantity 3 and price 28.5; moving 1.5 to table 9 leaves 1.5 ×
                // 9.5 = 14.25 on each table, so the price is split by quantity. Both parts are
                // found by description, not by id.
                Assert.Equal(new[] { 1.5, 14.25 }, new[] { (double)left["Q"], (double)left["P"] });
                Assert.Equal(14.25, (double)moved["P"]);
            }
        }

        [Fact]
        public void MoveTicket_MovesEveryLineAndCountsThem()
        {
            using (var tablet = Server.Connect())
            {
                tablet.LogIn(1);
                AddLine(tablet, 10);
                AddLine(tablet, 10);
                // The reply counts the moved lines, 2 here.
                Assert.Equal(2, (int)tablet.Ask(22, new { SrcTabId = 10, TarTabId = 11, K = false }, 14));
                Assert.Empty(ReadTable(tablet, 10)["L"]);
                // At least 2, since table 11 may already hold lines from other tests.
                Assert.True(ReadTable(tablet, 11)["L"].Count() >= 2);
            }
        }

        [Fact]
        public void KitchenNotices_AreStoredAsLines()
        {
            using (var tablet = Server.Connect())
            {
                tablet.LogIn(1);
                tablet.Send(24, new[] { new { Pr = "7003", D = "Sin prisa", G = "2", Ta = 4 } });
                var notice = ReadTable(tablet, 4)["L"].Single(line => (string)line["D"] == "Sin prisa");
                Assert.Equal(new object[] { "I", 0.0 }, new object[] { (string)notice["T"], (double)notice["Q"] });
            }
        }

        [Fact]
        public void LogOut_ReleasesTheTableAndTheToken()
        {
            string token;
            using (var tablet = Server.Connect())
            {
                // The token is kept to try again on a new connection after logout.
                token = (string)tablet.LogIn(2, "1234")["ConnectionToken"];
                tablet.Ask(38, new { Ta = 4 }, 21);
                tablet.Ask(25, null, 16);
                // Logging out must clear the lock taken on table 4 just before.
                Assert.Equal("", Lock(4));
            }
            using (var tablet = Server.Connect())
            {
                // The token of the logged-out session is refused with Status 4.
                Assert.Equal(4, (int)tablet.Ask(1, new { T = 1, ComId = 3, Tok = token }, 15)["Status"]);
            }
        }

        [Fact]
        public void Diners_AreStored()
        {
            using (var tablet = Server.Connect())
            {
                tablet.LogIn(1);
                tablet.Send(26, new { TabId = 6, Din = 4 });
                Assert.Equal(4, (int)ReadTable(tablet, 6)["Din"]);
            }
        }

        [Fact]
        public void DeleteTicket_RemovesAndLogsEveryLine()
        {
            using (var tablet = Server.Connect())
            {
                tablet.LogIn(1);
                var line = AddLine(tablet, 12);
                tablet.Send(27, new { TabId = 12 });
                Assert.Empty(ReadTable(tablet, 12)["L"]);
                // The log row of a line removed with its whole ticket keeps its table number, 12.
                Assert.Equal(12, Server.Scalar("SELECT nMesa FROM dbo.Anulaciones WHERE Descripcion = @P0", (string)line["D"]));
            }
        }

        [Fact]
        public void PrintCommand_QueuesAPrintOrder()
        {
            using (var tablet = Server.Connect())
            {
                tablet.LogIn(1);
                tablet.Send(28, new { TabId = 6, T = 5 });
                // The reply is unused: it only makes the count below wait for an answer to a
                // command sent after 28.
                ReadTable(tablet, 6);
                // COUNT(*) comes back as a long, hence 1L.
                Assert.Equal(1L, Server.Scalar("SELECT COUNT(*) FROM dbo.OrdenesImpresion WHERE NMesa = 6 AND Tipo = 5 AND Caja = 3"));
            }
        }

        [Fact]
        public void Ping_IsSentAndASilentConnectionIsDropped()
        {
            using (var tablet = Server.Connect())
            {
                // A message 17 arrives before any login, with no command sent.
                tablet.Receive(17);
                tablet.LogIn(4);
                tablet.Ask(38, new { Ta = 8 }, 21);
                // Operator 4 holds table 8 while its connection lives.
                Assert.Equal("4", Lock(8));
                tablet.Send(29);
                // WaitFor polls because the lock is released with no reply to wait on, while this
                // tablet stays open.
                ServerFixture.WaitFor(() => Lock(8) == "", "the silent connection to be dropped");
            }
        }

        [Fact]
        public void ClientError_IsLogged()
        {
            using (var tablet = Server.Connect())
            {
                tablet.LogIn(1);
                tablet.Send(30, new { Message = "boom" });
                // Polled, since the log line may be written only after Send returns.
                ServerFixture.WaitFor(() => Server.Log.Contains("Error de cliente") && Server.Log.Contains("boom"), "the client error in the log");
            }
        }

        [Fact]
        public void DemandLines_RecordsTheAskedQuantity()
        {
            using (var tablet = Server.Connect())
            {
                tablet.LogIn(1);
                var line = AddLine(tablet, 9);
                tablet.Send(31, new { LineIds = new[] { new { LineId = (int)line["I"], Quantity = 2 } } });
                // AQ holds the asked quantity, 2, sent as an integer and read back as 2.0.
                Assert.Equal(2.0, (double)ReadTable(tablet, 9)["L"].Single(l => (int)l["I"] == (int)line["I"])["AQ"]);
            }
        }

        /// <summary>
        /// Password 2222 gives Status 1 and 9999 gives Status 2 for the same permission Del, which
        /// the reply echoes in T.
        /// </summary>
        [Theory]
        [InlineData("2222", 1)]
        [InlineData("9999", 2)]
        public void AskPermission_ChecksThePassword(string password, int status)
        {
            using (var tablet = Server.Connect())
            {
                tablet.LogIn(1);
                var reply = tablet.Ask(32, new { T = "Del", Pswd = password }, 18);
                Assert.Equal(new object[] { "Del", status }, new object[] { (string)reply["T"], (int)reply["Status"] });
            }
        }

        [Fact]
        public void SearchClients_GivesTheMatchingPage()
        {
            using (var tablet = Server.Connect())
            {
                // Page 2 at 2 per page holds C3 then C2, in that order; with Tok 3334 only C2
                // matches, on a page of up to 10.
                Assert.Equal(new[] { "C3", "C2" }, tablet.Ask(33, new { P = 2, C = 2, Tok = "" }, 19).Select(client => (string)client["Id"]));
                Assert.Equal(new[] { "C2" }, tablet.Ask(33, new { P = 1, C = 10, Tok = "3334" }, 19).Select(client => (string)client["Id"]));
            }
        }

        [Fact]
        public void TableClient_IsStored()
        {
            using (var tablet = Server.Connect())
            {
                tablet.LogIn(1);
                tablet.Send(34, new { TabId = 6, ClId = "C3" });
                Assert.Equal("Gomez Diaz", (string)ReadTable(tablet, 6)["Cl"]["Name"]);
            }
        }

        [Fact]
        public void AskNextDishes_QueuesAPrintOrderOfTheLines()
        {
            using (var tablet = Server.Connect())
            {
                tablet.LogIn(1);
                var line = AddLine(tablet, 9);
                tablet.Send(35, new { LineIds = new[] { new { LineId = (int)line["I"], Quantity = 1 } } });
                ReadTable(tablet, 9);
                Assert.Equal(4, Server.Scalar("SELECT Tipo FROM dbo.OrdenesImpresion WHERE Lineas = @P0", line["I"] + "#1"));
            }
        }

        /// <summary>
        /// One diner paying all by TAR gives FormaPago TAR, Importe1 0 and Cliente C1; one diner
        /// splitting 10 CON and 10.5 TAR gives XXX, with CON 10 and TAR in the two payment fields;
        /// two diners paying apart give Cliente 0 and list each in Clientes as
        /// amount#Id#PM.Q#PM.Na#M, joined by commas.
        /// </summary>
        [Theory]
        [InlineData("[{\"Id\":\"C1\",\"PM\":{\"Na\":\"1\",\"Q\":2},\"P\":[{\"M\":\"TAR\",\"A\":20.5}]}]", "TAR|CON|0|CON|C1|")]
        [InlineData("[{\"Id\":\"C1\",\"PM\":{\"Na\":\"1\",\"Q\":2},\"P\":[{\"M\":\"CON\",\"A\":10},{\"M\":\"TAR\",\"A\":10.5}]}]", "XXX|CON|10|TAR|C1|")]
        [InlineData("[{\"Id\":\"C1\",\"PM\":{\"Na\":\"1\",\"Q\":1},\"P\":[{\"M\":\"CON\",\"A\":10.5}]},{\"Id\":\"C2\",\"PM\":{\"Na\":\"2\",\"Q\":1},\"P\":[{\"M\":\"TAR\",\"A\":10}]}]",
            "XXX|CON|0|CON|0|10.5#C1#1#1#CON,10#C2#1#2#TAR")]
        public void CloseSale_QueuesTheSaleWithItsPayments(string dinners, string payments)
        {
            using (var tablet = Server.Connect())
            {
                tablet.LogIn(1);
                // The random Tin, stored in Bote, picks out this case's print order among those of
                // the other cases; it is sent as an int and queried as a double.
                var tin = new Random().Next(1000, 100000);
                tablet.Send(37, new { Ta = 7, Doc = "T", Dis = 0, Tin = tin, L = new[] { new { Id = 1, Q = 2 } }, D = JArray.Parse(dinners) });
                ReadTable(tablet, 7);
                Assert.Equal(payments, Server.Scalar("SELECT FormaPago + '|' + FormaPago1 + '|' + CAST(Importe1 AS text) + '|' + FormaPago2 + '|' + Cliente"
                    + " + '|' + Clientes FROM dbo.OrdenesImpresion WHERE Tipo = 2 AND Bote = @P0 AND Lineas = '1#2'", (double)tin));
            }
        }

        [Fact]
        public void OpenTable_IsRefusedWhileAnotherOperatorHoldsIt()
        {
            using (var first = Server.Connect())
            using (var second = Server.Connect())
            {
                first.LogIn(1);
                second.LogIn(4);
                var opened = first.Ask(38, new { Ta = 1 }, 21);
                // The first opener gets St true and becomes the holder, Bl 1.
                Assert.Equal(new object[] { 1, true, "1" }, new object[] { (int)opened["Ta"], (bool)opened["St"], (string)opened["Bl"] });
                var refused = second.Ask(38, new { Ta = 1 }, 21);
                // The second operator is refused and told that operator 1 still holds the table.
                Assert.Equal(new object[] { false, "1" }, new object[] { (bool)refused["St"], (string)refused["Bl"] });
            }
        }

        [Fact]
        public void CloseTable_ReleasesTheLock()
        {
            using (var tablet = Server.Connect())
            {
                tablet.LogIn(1);
                tablet.Ask(38, new { Ta = 3 }, 21);
                tablet.Send(39, new { Ta = 3 });
                ReadTable(tablet, 3);
                // Sending 39 leaves the lock empty; the read before it only waits for the server
                // to get that far.
                Assert.Equal("", Lock(3));
            }
        }

        [Fact]
        public void MarkNotification_ResetsIt()
        {
            // The flags are set directly in the database; the 1 in the third of the eight
            // characters shows up as notification 3.
            Server.Db.Execute("UPDATE dbo.Defmesas SET AvisoCartaOnline = '00100000' WHERE nMesa = 11");
            using (var tablet = Server.Connect())
            {
                tablet.LogIn(1);
                Assert.Equal(new[] { 3 }, ReadTable(tablet, 11)["No"].Values<int>());
                tablet.Send(40, new { Ta = 11 });
                // Command 40 clears the flags, so No comes back empty.
                Assert.Empty(ReadTable(tablet, 11)["No"]);
            }
        }

        [Fact]
        public void HotelRoom_IsReadFromTheHotelDatabase()
        {
            using (var tablet = Server.Connect())
            {
                tablet.LogIn(1);
                var room = tablet.Ask(41, new { RoomId = 101 }, 24);
                Assert.Equal(new object[] { 101, true, "Juan Martin", "Lucia Martin" },
                    new object[] { (int)room["Id"], (bool)room["Occupied"], (string)room["Name1"], (string)room["Name2"] });
                // An unknown room gives a null reply rather than an error.
                Assert.Null(tablet.Ask(41, new { RoomId = 999 }, 24));
            }
        }

        [Fact]
        public void TransferToHotelRoom_QueuesAPrintOrder()
        {
            using (var tablet = Server.Connect())
            {
                tablet.LogIn(1);
                tablet.Send(42, new { TableId = 5, RoomId = 103, Type = "H2", Client = 7 });
                ReadTable(tablet, 5);
                // The room, its type and the client land in FormaPago1, FormaPago2 and Cliente as
                // text, in an order of Tipo 3.
                Assert.Equal(3, Server.Scalar("SELECT Tipo FROM dbo.OrdenesImpresion WHERE NMesa = 5 AND FormaPago1 = '103' AND FormaPago2 = 'H2' AND Cliente = '7'"));
            }
        }

        [Fact]
        public void SeatReserve_SeatsItAndOpensTheTable()
        {
            using (var tablet = Server.Connect())
            {
                tablet.LogIn(1);
                tablet.Send(43, new { Id = 3 });
                // Seating reserve 3 opens table 6, marks the reserve with Status 3 and links it to
                // the table.
                Assert.Equal(1, (int)ReadTable(tablet, 6)["Op"]);
                Assert.Equal(3, Server.Scalar("SELECT Status FROM dbo.Reservas WHERE NReserva = 3"));
                Assert.Equal(3, Server.Scalar("SELECT Reserva FROM dbo.Defmesas WHERE nMesa = 6"));
            }
        }

        [Fact]
        public void StockAndNotices_AreBroadcast()
        {
            using (var tablet = Server.Connect())
            {
                // Both messages arrive unasked after connecting; product 2001 has stock 42, and
                // the notice list includes 01.
                var stock = tablet.Receive(22);
                Assert.Equal(42.0, (double)stock.Single(product => (string)product["Id"] == "2001")["Stock"]);
                Assert.Contains("01", tablet.Receive(23).Values<string>());
            }
        }

        [Fact]
        public void OperatorRefresh_KeepsADeactivatedOperatorOut()
        {
            using (var tablet = Server.Connect())
            {
                // Operator 5 can log in while active.
                Assert.Equal(1, (int)tablet.LogIn(5)["Status"]);
            }
            // A change made straight in the database takes effect only when the server refreshes
            // its operators, so each try opens a new connection until login gives Status 5.
            Server.Db.Execute("UPDATE dbo.Operadores SET Activo = false WHERE Codigo = '5'");
            ServerFixture.WaitFor(() =>
            {
                using (var tablet = Server.Connect())
                {
                    return (int)tablet.LogIn(5)["Status"] == 5;
                }
            }, "the operator to be refreshed");
        }
    }
}
