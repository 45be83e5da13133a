/*
 * On a timer, reads product stock and place notifications from the database and broadcasts both to
 * every open connection through WebSocketSender. All three dependencies are checked for null in
 * the constructor. Start must be called for any broadcast to happen.
 */
using Talretor.Tablets.Database;
using Talretor.Tablets.WebSockets;
using Talretor.Util;
using System.Threading.Tasks;
using System.Timers;

namespace Talretor.Tablets.Task {
	public class ProductStockRefreshTask {

    private Server Server { get; set; }
    private DatabaseReader DatabaseReader { get; set; }
    private WebSocketSender WsSender { get; set; }

    public ProductStockRefreshTask( Server server, DatabaseReader reader, WebSocketSender sender) {
      Guard.AgainstNull(server, "server");
      Guard.AgainstNull(reader, "reader");
      Guard.AgainstNull(sender, "sender");
      this.Server = server;
      this.DatabaseReader = reader;
      this.WsSender = sender;
    }

		public void Start( int interval ) {
			Timer timer = new Timer();
			timer.Elapsed += new ElapsedEventHandler( this.RunTask );
			timer.Interval = interval;
			timer.Enabled = true;
			timer.Start();
		}

		/// <summary>
		/// Both reads happen once per tick, and the same results go to all connections. Send
		/// serializes them again for each connection, and skips any connection that is null or
		/// unavailable.
		/// </summary>
		private void RunTask(object o, ElapsedEventArgs e) {
      var productStocks = DatabaseReader.ReadProductStock();
      var placeNotifications = DatabaseReader.ReadPlaceNotifications();
      this.Server.ForEachConnection( connection => {
        this.WsSender.Send( connection, WebSocketClientProtocol.ProductStock, productStocks );
        this.WsSender.Send(connection, WebSocketClientProtocol.PlaceNotifications, placeNotifications);
      });
    }		
	}
}
