/*
 * Sends a ping to every connection on each timer tick and closes connections whose last pong is
 * too old. WsSender, WsController and MaxWaiting are public properties that must be set before
 * Start, or the ticks fail. Start records the interval as RefreshTime, and that value is part of
 * the timeout rule.
 */
using Talretor.Tablets.WebSockets;
using Serilog;
using System;
using System.Threading.Tasks;
using System.Timers;

namespace Talretor.Tablets.Task {
  internal class PingTask {
    private Server Server { get; set; }
    public WebSocketSender WsSender { get; set; }
    public WebSocketRouter WsController { get; set; }
    public int RefreshTime { get; set; }
    public int MaxWaiting { get; set; }

    public PingTask(Server server) {
      this.Server = server;
    }

    public void Start(int interval) {
      this.RefreshTime = interval;
      Timer timer = new Timer();
      timer.Elapsed += new ElapsedEventHandler( this.RunTask );
      timer.Interval = interval;
      timer.Enabled = true;
      timer.Start();
    }

    private void RunTask(object o, ElapsedEventArgs e) {
      this.Server.ForEachConnection( connection => {
        WsSender.Send( connection, WebSocketClientProtocol.Ping, null );
        // A connection that has never answered keeps LastPong at 0 and is never closed here.
        if( connection.LastPong > 0L) {
          // Gives milliseconds since the last pong on the local clock. For example, with an
          // interval of 5000 and MaxWaiting of 3000, a pong 9000 ms old exceeds 8000, so the
          // connection is closed.
          long diff = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond - connection.LastPong;
          Log.Logger.Verbose("Ping: {Ip}: {PingDiff}", connection.WsConnection.ConnectionInfo.ClientIpAddress, diff );
          if( diff > RefreshTime + MaxWaiting) {
            WsController.OnWebSocketClose( connection.Id );
          }
        }
      });
    }
		
	}
}
