/*
 * Runs the log-in command 1 against the shared running server through real WebSocket tablets and
 * reads each answer from reply 15. The tests check the status for bad log-ins, that a kitchen
 * session (T 2) does not change an order's diners, that a connection token from one session gives
 * back its operator and table in a new session, and that commander log-ins are counted per client
 * address. Every test here uses the one server of the "Server" collection, so sessions and tables
 * set by one test stay on that server.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace Talretor.Tablets.Tests
{
    /// <summary>
    /// The log-in rules of command 1 (reply 15), through the running server.
    /// </summary>
    [Collection("Server")]
    public class LogInTests
    {
        private ServerFixture Server { get; }

        public LogInTests(ServerFixture server)
        {
            Server = server;
        }

        [Theory]
        [InlineData("{T:1, ComId:3, OpId:2, Pswd:'wrong'}", 3)]
        [InlineData("{T:1, ComId:3, OpId:3}", 5)]
        [InlineData("{T:1, ComId:3, Tok:'unknown'}", 4)]
        [InlineData("{T:2}", 1)]
        public void LogIn_AnswersItsStatus(string args, int status)
        {
            using (var tablet = Server.Connect())
            {
                // Each case sends its JSON arguments as given and compares the integer Status of
                // reply 15 with the expected number.
                Assert.Equal(status, (int)tablet.Ask(1, JObject.Parse(args), 15)["Status"]);
            }
        }

        [Fact]
        public void Kitchen_ChangesNoOrder()
        {
            using (var kitchen = Server.Connect())
            {
                kitchen.Ask(1, new { T = 2 }, 15);
                // Send waits for no answer, so the reply to command 26 is still pending. The Ask
                // that follows passes it over and reads only reply 11.
                kitchen.Send(26, new { TabId = 7, Din = 9 });
                Assert.NotEqual(9, (int)kitchen.Ask(15, new { Id = "7" }, 11)["Din"]);
            }
        }

        [Fact]
        public void LogIn_WithAToken_GivesBackOperatorAndTable()
        {
            string token;
            using (var tablet = Server.Connect())
            {
                // The token is taken from the first session, which sets table 10 with command 38
                // before it closes. The second session then expects status 1, operator 1 and table
                // 10 back.
                token = (string)tablet.LogIn(1)["ConnectionToken"];
                tablet.Ask(38, new { Ta = 10 }, 21);
            }
            using (var tablet = Server.Connect())
            {
                var reply = tablet.Ask(1, new { T = 1, ComId = 3, Tok = token }, 15);
                Assert.Equal(new[] { 1, 1, 10 }, new[] { (int)reply["Status"], (int)reply["OperatorId"], (int)reply["TableId"] });
            }
        }

        [Fact]
        public void LogIn_CountsCommanderAddressesAgainstMaxPda()
        {
            var tablets = new Tablet[7];
            try
            {
                for (int i = 0; i < 5; i++)
                {
                    tablets[i] = Server.Connect("127.0.0." + (11 + i));
                    Assert.Equal(1, (int)tablets[i].LogIn(1)["Status"]);
                }
                tablets[5] = Server.Connect("127.0.0.16");
                var refused = tablets[5].LogIn(1);
                // The sixth address is expected to be refused with status 2 and to be told
                // MaxConnections is 5. The same tablet can still log in as T 2.
                Assert.Equal(new[] { 2, 5 }, new[] { (int)refused["Status"], (int)refused["MaxConnections"] });
                Assert.Equal(1, (int)tablets[5].Ask(1, new { T = 2 }, 15)["Status"]);
                tablets[6] = Server.Connect("127.0.0.11");
                Assert.Equal(1, (int)tablets[6].LogIn(1)["Status"]);
            }
            finally
            {
                // The loop can fail before every slot is filled, so empty slots are skipped.
                foreach (var tablet in tablets) tablet?.Dispose();
            }
        }
    }
}
