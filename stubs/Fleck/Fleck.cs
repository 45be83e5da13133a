// Stand-in for the Fleck WebSocket server package, which NuGet doesn't serve here: only the members
// that the server's WebSocket, Connection, WebSocketSender, WebSocketRouter and PingTask call,
// with the protocol handed on to the runtime's own System.Net.WebSockets.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Fleck
{
    public interface IWebSocketConnectionInfo
    {
        Guid Id { get; }
        string ClientIpAddress { get; }
    }

    /// <summary>
    /// Fleck's own connection interface also has OnError, OnBinary and a Close method; only these
    /// members exist in this stub.
    /// </summary>
    public interface IWebSocketConnection
    {
        Action OnOpen { get; set; }
        Action OnClose { get; set; }
        Action<string> OnMessage { get; set; }
        Task Send(string message);
        bool IsAvailable { get; }
        IWebSocketConnectionInfo ConnectionInfo { get; }
    }

    public class WebSocketServer
    {
        private Uri Location { get; set; }

        public WebSocketServer(string location)
        {
            Location = new Uri(location);
        }

        public void Start(Action<IWebSocketConnection> config)
        {
            var listener = new TcpListener(IPAddress.Parse(Location.Host), Location.Port);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    var connection = new WebSocketConnection(client);
                    config(connection);
                    _ = connection.Run();
                }
            });
        }
    }

    internal class WebSocketConnectionInfo : IWebSocketConnectionInfo
    {
        public Guid Id { get; set; }
        public string ClientIpAddress { get; set; }
    }

    internal class WebSocketConnection : IWebSocketConnection
    {
        private const string AcceptGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

        private TcpClient Client { get; set; }
        private System.Net.WebSockets.WebSocket Socket { get; set; }
        private readonly object SendLock = new object();
        private Task LastSend = Task.CompletedTask;
        private int Closed;

        public Action OnOpen { get; set; } = () => { };
        public Action OnClose { get; set; } = () => { };
        public Action<string> OnMessage { get; set; } = message => { };
        public IWebSocketConnectionInfo ConnectionInfo { get; private set; }

        public bool IsAvailable
        {
            get { return Closed == 0 && Socket != null; }
        }

        public WebSocketConnection(TcpClient client)
        {
            Client = client;
            ConnectionInfo = new WebSocketConnectionInfo
            {
                Id = Guid.NewGuid(),
                ClientIpAddress = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString()
            };
        }

        public async Task Run()
        {
            try
            {
                var stream = Client.GetStream();
                if (!await Handshake(stream))
                {
                    Client.Close();
                    return;
                }
                Socket = System.Net.WebSockets.WebSocket.CreateFromStream(stream, true, null, TimeSpan.FromSeconds(30));
                OnOpen();
                var buffer = new byte[8192];
                var message = new MemoryStream();
                while (true)
                {
                    var result = await Socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == System.Net.WebSockets.WebSocketMessageType.Close)
                    {
                        await Socket.CloseOutputAsync(System.Net.WebSockets.WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                        break;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        // Binary messages are dropped here, where Fleck hands them to OnBinary.
                        if (result.MessageType == System.Net.WebSockets.WebSocketMessageType.Text)
                        {
                            OnMessage(Encoding.UTF8.GetString(message.ToArray()));
                        }
                        message.SetLength(0);
                    }
                }
            }
            catch (Exception)
            {
                // A failed socket, or a handler that threw, ends the connection.
            }
            Close();
        }

        // Reads the HTTP upgrade request and answers it with 101 Switching Protocols.
        private static async Task<bool> Handshake(NetworkStream stream)
        {
            // Only the RFC 6455 key exchange is answered, with no check of the other upgrade
            // headers; Fleck also answers older protocol drafts.
            var request = new StringBuilder();
            var one = new byte[1];
            while (!request.ToString().EndsWith("\r\n\r\n"))
            {
                if (await stream.ReadAsync(one, 0, 1) == 0) return false;
                request.Append((char)one[0]);
            }
            string key = null;
            foreach (var line in request.ToString().Split("\r\n"))
            {
                var colon = line.IndexOf(':');
                if (colon > 0 && line.Substring(0, colon).Trim().Equals("Sec-WebSocket-Key", StringComparison.OrdinalIgnoreCase))
                {
                    key = line.Substring(colon + 1).Trim();
                }
            }
            if (key == null) return false;
            var accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + AcceptGuid)));
            var response = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n"
                + "Sec-WebSocket-Accept: " + accept + "\r\n\r\n");
            await stream.WriteAsync(response, 0, response.Length);
            return true;
        }

        public Task Send(string message)
        {
            var bytes = new ArraySegment<byte>(Encoding.UTF8.GetBytes(message));
            lock (SendLock)
            {
                // One send at a time, in the order they were asked for.
                LastSend = LastSend.ContinueWith(previous => Socket.SendAsync(bytes,
                    System.Net.WebSockets.WebSocketMessageType.Text, true, CancellationToken.None)).Unwrap();
                LastSend.ContinueWith(sent => Close(), TaskContinuationOptions.OnlyOnFaulted);
                return LastSend;
            }
        }

        private void Close()
        {
            if (Interlocked.Exchange(ref Closed, 1) != 0) return;
            Client.Close();
            OnClose();
        }
    }
}
