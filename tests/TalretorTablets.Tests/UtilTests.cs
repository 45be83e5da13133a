/*
 * Checks utility classes without the server: Guard's exceptions, ConsoleArguments read by name or
 * by position, ConfigurationFile reading and writing values, GZipHelper round trips, and StepTimer
 * stepping until it is stopped. SQLServerConnectionTests uses the shared server's database to
 * check ReadRow with no matching row and ExecuteScalar.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Talretor.SQLServer.Database;
using Talretor.Util;
using Talretor.Util.Compression;
using Talretor.Util.Configurations;
using Talretor.Util.Timers;
using Xunit;

namespace Talretor.Tablets.Tests
{
    public class UtilTests
    {
        [Fact]
        public void Guard_RefusesWhatItGuardsAgainst()
        {
            Assert.Throws<ArgumentNullException>(() => Guard.AgainstNull(null, "a"));
            Assert.Throws<ArgumentException>(() => Guard.AgainstNullOrEmpty("", "a"));
            Assert.Throws<ArgumentException>(() => Guard.AgainstNegative(-0.5, "a"));
            Assert.Throws<ArgumentException>(() => Guard.AgainstZero(0L, "a"));
            // The string "1" is expected to be refused, while zero passes AgainstNegative and the
            // short 1 passes AgainstZeroOrNegative.
            Assert.Throws<ArgumentException>(() => Guard.AgainstZeroOrNegative("1", "a"));
            Guard.AgainstNegative(0, "a");
            Guard.AgainstZeroOrNegative((short)1, "a");
        }

        [Fact]
        public void ConsoleArguments_AreReadByNameOrPosition()
        {
            var arguments = new ConsoleArguments(new[] { "localhost", "true" });
            // Names are matched to the arguments in order, so Host is index 0 and Flag is index 1,
            // read as the bool true.
            arguments.SetNames("Host", "Flag");
            Assert.Equal(2, arguments.Count());
            Assert.Equal("localhost", arguments.GetString("Host"));
            Assert.True(arguments.GetBool("Flag"));
            Assert.True(arguments.GetBool(1));
            // An unknown name throws ArgumentException, while index 2 is past the two arguments
            // and throws ArgumentOutOfRangeException.
            Assert.Throws<ArgumentException>(() => arguments.GetString("Port"));
            Assert.Throws<ArgumentOutOfRangeException>(() => arguments.GetString(2));
        }

        [Fact]
        public void ConfigurationFile_ReadsDefaultsAndWrites()
        {
            var configuration = new ConfigurationFile();
            // The parameterless constructor is expected to find Port 8181 and Hotel true in the
            // configuration it loads.
            Assert.Equal(8181, configuration.GetInt("Port"));
            Assert.True(configuration.GetBool("Hotel"));
            Assert.Equal(5, configuration.GetInt("Missing", 5));
            Assert.False(configuration.HasKey("Missing"));
            // SetString both replaces an existing key and adds a new one, and the next read
            // returns the written value.
            configuration.SetString("Name", "Otro");
            Assert.Equal("Otro", configuration.GetString("Name", "none"));
            configuration.SetString("Added", "Nuevo");
            Assert.Equal("Nuevo", configuration.GetString("Added", "none"));
            Assert.Throws<ArgumentException>(() => configuration.GetString(""));
        }

        [Fact]
        public void GZip_RoundTrips()
        {
            // The ñ checks that text survives a UTF-8 round trip.
            var text = "Mesa 1: 2 x Hamburguesa, ñ";
            byte[] compressed;
            using (var stream = (MemoryStream)GZipHelper.CompressToStream(text))
            {
                compressed = stream.ToArray();
            }
            Assert.Equal(text, Encoding.UTF8.GetString(GZipHelper.Decompress(compressed)));
            using (var stream = (MemoryStream)GZipHelper.DecompressToStream(compressed))
            {
                Assert.Equal(text, Encoding.UTF8.GetString(stream.ToArray()));
            }
            // Compress gives base64 text, which must decompress to the same string.
            Assert.Equal(text, Encoding.UTF8.GetString(GZipHelper.Decompress(Convert.FromBase64String(GZipHelper.Compress(text)))));
        }

        private class CountingTimer : StepTimer
        {
            public int Count;

            protected override System.Threading.Tasks.Task PerformHandle()
            {
                Interlocked.Increment(ref Count);
                // Every step counts atomically, then returns a faulted task, so the timer must
                // keep stepping after failures.
                return System.Threading.Tasks.Task.FromException(new InvalidOperationException("tick"));
            }
        }

        [Fact]
        public void StepTimer_StepsUntilStopped_EvenWhenAStepFails()
        {
            var timer = new CountingTimer();
            // A period of 0 is refused.
            Assert.Throws<ArgumentException>(() => timer.Start(0));
            timer.Start(20);
            ServerFixture.WaitFor(() => timer.Count >= 3, "three steps");
            timer.Stop();
            // Waits for a step already running to finish. Over the next 200 ms, about ten 20 ms
            // periods, the count must not change.
            Thread.Sleep(100);
            var count = timer.Count;
            Thread.Sleep(200);
            Assert.Equal(count, timer.Count);
        }
    }

    [Collection("Server")]
    public class SQLServerConnectionTests
    {
        private ServerFixture Server { get; }

        public SQLServerConnectionTests(ServerFixture server)
        {
            Server = server;
        }

        [Fact]
        public void ReadRow_WithNoRowThrows_AndExecuteScalarGivesTheValue()
        {
            var parameters = new SQLServerParameters();
            parameters.AddParameter("Id", "none");
            // Assert.Throws needs exactly Exception, not a subclass, carrying the message "No row
            // found".
            Assert.Equal("No row found", Assert.Throws<Exception>(() => Server.Db.ReadRow("SELECT * FROM dbo.Operadores WHERE Codigo = @Id", parameters)).Message);
            // Scalar names the value P0. The sample data is expected to hold three operators in
            // group "1".
            Assert.Equal(3L, Server.Scalar("SELECT COUNT(*) FROM dbo.Operadores WHERE IdGrupo = @P0", "1"));
        }
    }
}
