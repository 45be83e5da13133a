/*
 * Lists the command codes that clients send to the server. These values are independent of
 * WebSocketClientProtocol, so the same number can mean different commands in each direction, such
 * as 2 for GetGroups here and SendGroups there. The numbering has gaps and must match what the
 * clients send.
 */
namespace Talretor.Tablets.WebSockets
{
	public class WebSocketServerProtocol
	{
		public const int OpenConnection = 1;
		public const int GetGroups = 2;
		public const int GetOperators = 7;
		public const int GetPlaces = 8;
		public const int GetTables = 9;
		public const int GetFamilyTree = 10;
		public const int OpenOperator = 11;
		public const int NewTicketLine = 12;
		public const int GetSchedule = 13;
		public const int DeleteTicketLines = 14;
		public const int GetTable = 15;
		public const int UpdateTicketLines = 16;
		public const int GetCalificators = 17;
		public const int NewCalificator = 18;
		public const int ToKitchen = 20;
		public const int MoveTicketLine = 21;
		public const int MoveTicket = 22;
		public const int InsertKitchenNotices = 24;
		public const int CloseOperator = 25;
		public const int UpdateTableDinners = 26;
		public const int DeleteTicket = 27;
		public const int InsertPrintCommand = 28;
		/// <summary>
		/// Answers the client-protocol Ping (17) that PingTask sends on each tick.
		/// </summary>
		public const int Pong = 29;
		public const int ClientError = 30;
		public const int DemandLine = 31;
		public const int AskPermission = 32;
		public const int GetClients = 33;
		public const int UpdateTableClient = 34;
		public const int AskNextDishes = 35;
		public const int GetPaymentWays = 36;
		public const int CloseSale = 37;
		public const int OpenTable = 38;
		public const int CloseTable = 39;
		public const int MarkNotification = 40;
		public const int AskHotelRoom = 41;
		public const int TransferHotelRoom = 42;
		public const int SeatReserve = 43;

		/// <summary>
		/// These connection-type values reuse the numbers 1 and 2, which are also OpenConnection
		/// and GetGroups, so their meaning depends on the field that carries them.
		/// </summary>
		public const int ConnectionTypeCommander = 1;
		public const int ConnectionTypeKitchen = 2;
	}
}
