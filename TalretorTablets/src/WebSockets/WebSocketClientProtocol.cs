/*
 * Lists the command codes that the server sends to clients; WebSocketSender places one of them in
 * the response field C. PingTask uses Ping and ProductStockRefreshTask uses ProductStock and
 * PlaceNotifications. The values are not contiguous, and each must match what the clients expect.
 */
namespace Talretor.Tablets.WebSockets
{
  public class WebSocketClientProtocol
  {
    public const int SendGroups = 2;
    public const int ConnectionOpen = 5;
    public const int SendOperators = 6;
    public const int SendPlaces = 7;
    public const int SendTables = 8;
    public const int SendFamilyTree = 9;
    public const int OperatorOpen = 10;
    public const int SendTable = 11;
    public const int SendSchedule = 12;
    public const int SendCalificators = 13;
    public const int TicketMoved = 14;
    public const int ConnectionAccepted = 15;
    public const int OperatorClosed = 16;
    public const int Ping = 17;
    public const int PermissionResponse = 18;
    public const int SendClients = 19;
    public const int SendPaymentWays = 20;
    public const int TableOpen = 21;
    public const int ProductStock = 22;
    public const int PlaceNotifications = 23;
    public const int HotelRoom = 24;
  }
}
