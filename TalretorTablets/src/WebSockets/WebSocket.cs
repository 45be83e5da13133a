/*
 * Runs the Fleck WebSocket server and forwards each socket's open, message and close events to the
 * router, keyed by the socket's connection id. Start should run only after the router's
 * dependencies are set.
 */
using System;
using Fleck;
using Talretor.Tablets.Domain;
using Talretor.Util;
using Newtonsoft.Json.Linq;
using Serilog;

namespace Talretor.Tablets.WebSockets
{
    public class WebSocket
    {
        private WebSocketRouter WebSocketController { get; set; }
        private String Url { get; set; }

        public WebSocket(String url, WebSocketRouter controller)
        {
            Guard.AgainstNullOrEmpty(url, "url");
            Guard.AgainstNull(controller, "controller");
            Url = url;
            WebSocketController = controller;
        }

        public void Start()
        {
            var server = new WebSocketServer(Url);
            server.Start(socket =>
            {
                socket.OnOpen = () =>
                {
                    // Locking the socket keeps the open and message handlers of one socket from
                    // running at the same time; the close handler takes no lock.
                    lock (socket)
                    {
                        Log.Logger.Information("Open {Ip}: {DateTime}",
                            socket.ConnectionInfo.ClientIpAddress,
                            DateTime.Now.ToString("HH:mm:ss.ffffff"));
                        // The socket's connection id becomes the Connection id, the key under
                        // which later messages and close events are routed.
                        var connection = new Connection(socket.ConnectionInfo.Id, socket);
                        WebSocketController.OnWebSocketOpen(connection);
                    }
                };
                socket.OnMessage = message =>
                {
                    lock (socket)
                    {
                        // Each message must be a JSON object; JObject.Parse throws on anything
                        // else, before the router sees it.
                        JObject obj = JObject.Parse(message);
                        WebSocketController.OnWebSocketMessage(socket.ConnectionInfo.Id, obj);
                    }
                };

                socket.OnClose = () =>
                {
                    WebSocketController.OnWebSocketClose(socket.ConnectionInfo.Id);
                };
            });
        }
    }
}
