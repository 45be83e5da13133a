/*
 * Builds one shared environment for the "Server" collection. It copies the built server into a new
 * temporary folder and runs stubs/start to create the database and the hotel file. It then picks a
 * free port, rewrites the copied configuration, starts the server with dotnet, and waits for its
 * start-up line on standard output before opening a SQL connection with the configured user.
 * Tablet opens a TCP connection from a chosen loopback address, does the WebSocket handshake by
 * hand, then sends {C, A} messages and reads replies shaped {Status, Response: {C, A}}. Dispose
 * kills the server's process tree and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talretor.SQLServer.Database;
using Xunit;

namespace Talretor.Tablets.Tests
{
    /// <summary>
    /// Makes a database and a hotel file of the tests' own with stubs/start, then starts a copy of the
    /// built server with the arguments "localhost DbName", as a user would, on a port of its own.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// The same name is given to stubs/start, passed to the server as its argument and used in
        /// the SQL credentials.
        /// </summary>
        public const string Database = "talretor_tests";

        private Process Server { get; set; }
        /// <summary>
        /// Filled on the process's output event thread and read by Log, so both lock it.
        /// </summary>
        private List<string> Output { get; } = new List<string>();
        public string Folder { get; }
        public int Port { get; }
        public SQLServerConnection Db { get; }

        public ServerFixture()
        {
            var build = new DirectoryInfo(AppContext.BaseDirectory);
            var root = build;
            while (!File.Exists(Path.Combine(root.FullName, "TalretorTablets.sln"))) root = root.Parent;
            // Reuses the last two folder names of the test output, so the server must be built
            // with the same configuration and target.
            var server = Path.Combine(root.FullName, "TalretorTablets", "bin", build.Parent.Name, build.Name);
            // A new Guid gives each run a folder of its own, so File.Copy never meets an existing
            // file.
            Folder = Path.Combine(Path.GetTempPath(), "talretor-tests-" + Guid.NewGuid().ToString("N"));
            foreach (var file in Directory.GetFiles(server, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(Folder, Path.GetRelativePath(server, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            var hotel = Path.Combine(Folder, "hotel.db");
            // Runs from the repository root and waits, so the database and hotel.db exist before
            // the server starts.
            Process.Start(new ProcessStartInfo("bash", $"stubs/start {Database} {hotel}") { WorkingDirectory = root.FullName }).WaitForExit();

            // Port 0 lets the system pick a free port. The listener is stopped so the server can
            // bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var settings = new Dictionary<string, string>
            {
                ["WsPort"] = Port.ToString(), ["HotelPath"] = hotel, ["PingRefreshMilliseconds"] = "200",
                ["PingMaxWaiting"] = "600", ["OperatorRefreshMilliseconds"] = "300", ["ProductStockRefreshMilliseconds"] = "300",
            };
            var document = XDocument.Load(SettingsFile);
            // Only keys already present as add elements are changed. A key missing from the file
            // is not added.
            foreach (var setting in document.Descendants("add").Where(setting => settings.ContainsKey((string)setting.Attribute("key"))))
            {
                setting.SetAttributeValue("value", settings[(string)setting.Attribute("key")]);
            }
            document.Save(SettingsFile);

            // The working directory is the copy, so the server reads the rewritten configuration.
            // Redirecting output is required for BeginOutputReadLine.
            Server = Process.Start(new ProcessStartInfo("dotnet", "TalretorTablets.dll localhost " + Database)
            {
                WorkingDirectory = Folder, RedirectStandardOutput = true
            });
            // The handler is attached before reading begins so no line is lost. A null Data at the
            // end of the stream joins as an empty line.
            Server.OutputDataReceived += (sender, line) => { lock (Output) Output.Add(line.Data); };
            Server.BeginOutputReadLine();
            WaitFor(() => Log.Contains("Programa arrancado correctamente"), "the server to start");

            Db = new SQLServerConnection(new SQLServerCredentials
            {
                Host = "localhost", DatabaseName = Database, Username = Setting("DbUser"), Password = Setting("DbPassword")
            });
        }

        public string SettingsFile
        {
            get { return Path.Combine(Folder, "TalretorTablets.dll.config"); }
        }

        public string Setting(string key)
        {
            // Reloads the file on every call. Single throws when the key is missing or appears
            // twice.
            return (string)XDocument.Load(SettingsFile).Descendants("add").Single(setting => (string)setting.Attribute("key") == key).Attribute("value");
        }

        public string Log
        {
            get { lock (Output) return string.Join("\n", Output); }
        }

        public object Scalar(string query, params object[] values)
        {
            var parameters = new SQLServerParameters();
            for (int i = 0; i < values.Length; i++)
            {
                // Values are named P0, P1 and so on in order, so a query refers to them as @P0,
                // @P1.
                parameters.AddParameter("P" + i, values[i]);
            }
            return Db.ExecuteScalar(query, parameters);
        }

        /// <summary>
        /// Polls every 50 ms and throws TimeoutException once 30 seconds have passed without the
        /// condition holding.
        /// </summary>
        public static void WaitFor(Func<bool> condition, string what)
        {
            var end = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                if (DateTime.Now > end) throw new TimeoutException("Waited too long for " + what);
                Thread.Sleep(50);
            }
        }

        public Tablet Connect(string address = "127.0.0.1")
        {
            return new Tablet(Port, address);
        }

        public void Dispose()
        {
            // Kills the whole process tree, then waits for it to exit so its files are released
            // before the folder is deleted.
            Server.Kill(true);
            Server.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// xUnit gives every class marked [Collection("Server")] the same ServerFixture instance and
    /// runs those classes one after another.
    /// </summary>
    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>
    /// A tablet: a WebSocket client on localhost, connecting from the given loopback address.
    /// </summary>
    public class Tablet : IDisposable
    {
        private TcpClient Client { get; }
        private WebSocket Socket { get; }
        public JToken Greeting { get; }

        public Tablet(int port, string address)
        {
            // Binding the local end to the given address with port 0 makes the server see that
            // source address. Every 127.x.x.x address is loopback.
            Client = new TcpClient(new IPEndPoint(IPAddress.Parse(address), 0));
            Client.Connect(IPAddress.Loopback, port);
            var stream = Client.GetStream();
            // The key is 16 random bytes in base64, as the WebSocket handshake requires.
            var key = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            stream.Write(Encoding.ASCII.GetBytes("GET / HTTP/1.1\r\nHost: localhost\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n"
                + "Sec-WebSocket-Key: " + key + "\r\nSec-WebSocket-Version: 13\r\n\r\n"));
            var response = new StringBuilder();
            // Reads one byte at a time so nothing past the header block is taken from the stream
            // before it is handed to the WebSocket.
            while (!response.ToString().EndsWith("\r\n\r\n"))
            {
                var next = stream.ReadByte();
                Assert.True(next >= 0, "The server closed the connection during the handshake");
                response.Append((char)next);
            }
            Assert.StartsWith("HTTP/1.1 101", response.ToString());
            // Wraps the already upgraded stream as a client-side socket with a 30-second
            // keep-alive.
            Socket = WebSocket.CreateFromStream(stream, false, null, TimeSpan.FromSeconds(30));
            // The server's first message is expected to be reply 5, which is kept as the greeting.
            Greeting = Receive(5);
        }

        public void Send(int command, object args = null)
        {
            var message = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { C = command, A = args }));
            Socket.SendAsync(new ArraySegment<byte>(message), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
        }

        /// <summary>The arguments of the next reply with this command; other replies are passed over.</summary>
        public JToken Receive(int command)
        {
            // Each message must fit in 1 MiB. The 10-second deadline covers the whole search,
            // skipped replies included.
            var buffer = new byte[1 << 20];
            var end = DateTime.Now.AddSeconds(10);
            while (true)
            {
                int length = 0;
                WebSocketReceiveResult result;
                do
                {
                    var read = Socket.ReceiveAsync(new ArraySegment<byte>(buffer, length, buffer.Length - length), CancellationToken.None);
                    var left = end - DateTime.Now;
                    // Fails when the deadline has already passed or the read does not finish in
                    // the time left.
                    Assert.True(left > TimeSpan.Zero && read.Wait(left), "No reply " + command);
                    result = read.Result;
                    length += result.Count;
                } while (!result.EndOfMessage);
                var reply = JObject.Parse(Encoding.UTF8.GetString(buffer, 0, length));
                // Every message, including skipped ones, must carry the outer Status "0".
                Assert.Equal("0", (string)reply["Status"]);
                if ((int)reply["Response"]["C"] == command) return reply["Response"]["A"];
            }
        }

        public JToken Ask(int command, object args, int reply)
        {
            Send(command, args);
            return Receive(reply);
        }

        /// <summary>Logs in a commander (T 1) and gives the reply 15.</summary>
        public JToken LogIn(int operatorId, string password = null)
        {
            // A missing password is still passed as a null Pswd field in the arguments.
            return Ask(1, new { T = 1, ComId = 3, OpId = operatorId, Pswd = password }, 15);
        }

        public void Dispose()
        {
            // Closes the TCP connection directly, without a WebSocket close handshake.
            Client.Dispose();
        }
    }
}
