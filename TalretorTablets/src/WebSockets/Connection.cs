/*
 * Wraps one Fleck socket with the state tracked for it: its id, the client IP taken at
 * construction, user, acceptance flag, session, type and last pong time. Send writes straight to
 * the underlying socket.
 */
using System;
using Fleck;
using Talretor.Tablets.Domain;

namespace Talretor.Tablets.WebSockets
{
    public class Connection
    {
        public Guid Id { get; }
        public IWebSocketConnection WsConnection { get; set; }
        public ConnectionUser User { get; set; }
        public bool Accepted { get; set; }
        public Session Session { get; set; }
        public int Type { get; set; }
        public long LastPong { get; set; }
        public String Ip { get; set; }
        
        public Connection(Guid id, IWebSocketConnection connection)
        {
            Id = id;
            WsConnection = connection;
            Ip = connection.ConnectionInfo.ClientIpAddress;
            User = new ConnectionUser();
        }

        public void Send(string message)
        {
            WsConnection.Send(message);
        }
    }
}
