/*
 * Routes JSON messages from tablet WebSocket clients to handler methods chosen by an integer
 * command code. OnWebSocketOpen registers a connection and sends it the router's session id and
 * global parameters. OnWebSocketMessage finds the connection and passes it to HandleMessage, which
 * reads the command "C" and the arguments "A" and calls the matching entry in the Services table.
 * Commander clients must log in through OpenConnection, which calls WebLogin to issue a token or
 * reuse one, mapping it to a Session that remembers the operator and the open table. Most write
 * handlers do nothing until the connection is Accepted, and closing a socket or an operator
 * releases the table held in the Session.
 */
using Fleck;
using Talretor.Tablets.Database;
using Talretor.Tablets.Domain;
using Talretor.Tablets.Domain.Mappers;
using Talretor.Tablets.Domain.Orders.Repositories;
using Talretor.Tablets.Domain.Sales;
using Talretor.Tablets.Model.Hotel;
using Talretor.Util;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;


namespace Talretor.Tablets.WebSockets
{
    using CommandAction = Action<Connection, JToken>;

    public class WebSocketRouter
    {
        /// <summary>
        /// Held around the connection-limit check and the setting of Accepted in OpenConnection, so
        /// the check and the acceptance of one commander login are not interleaved with another's.
        /// </summary>
        private object CommanderLock = new object();
        /// <summary>
        /// Filled once by InitializeServices. HandleMessage indexes it directly, so an unknown
        /// command code throws KeyNotFoundException, which OnWebSocketMessage catches and logs.
        /// </summary>
        private Dictionary<int, CommandAction> Services { get; set; }
        /// <summary>
        /// Maps a login token to its Session. Entries are added on a password login and removed
        /// only when the operator is closed with deleteToken set. After a socket drop the entry
        /// stays, so a client that reconnects with "Tok" gets its OperatorId and TableId back.
        /// </summary>
        private Dictionary<String, Session> ConnectionTokens;

        public Server Server { get; set; }
        /// <summary>
        /// The constructor sets only Server and SessionId. These collaborators are assigned from
        /// outside and must be in place before the first open or message, because the handlers use
        /// them without null checks.
        /// </summary>
        public MasterDBA MasterDBA { get; set; }
        public OrderDBA OrderDBA { get; set; }
        public DatabaseReader DatabaseReader { get; set; }
        public WebSocketSender WsSender { get; set; }
        public FamilyTreeMapper FamilyTreeMapper { get; set; }
        public GlobalParameters GlobalParameters { get; set; }
        /// <summary>
        /// A new Guid per router instance. Every connection served by the same instance gets the
        /// same value in ConnectionOpen, and a newly constructed router has a different one.
        /// </summary>
        public Guid SessionId { get; set; }
        public StaticData StaticData { get; set; }
        public ICalificatorGroupRepository CalificatorGroupRepository { get; set; }

        public WebSocketRouter(Server server)
        {
            Guard.AgainstNull(server, "server");
            Server = server;
            SessionId = Guid.NewGuid();

            ConnectionTokens = new Dictionary<string, Session>();
            // Runs last, after ConnectionTokens is created, so the table of handlers is ready
            // before any message can be dispatched.
            InitializeServices();
        }

        private void InitializeServices()
        {
            // Dictionary.Add throws ArgumentException on a duplicate key, so two protocol
            // constants with the same value would make construction fail.
            Services = new Dictionary<int, CommandAction>();

            Services.Add(WebSocketServerProtocol.OpenConnection, OpenConnection);
            Services.Add(WebSocketServerProtocol.GetGroups, RetrieveGroups);
            Services.Add(WebSocketServerProtocol.GetOperators, RetrieveOperators);
            Services.Add(WebSocketServerProtocol.GetPlaces, RetrieveServicePlaces);
            Services.Add(WebSocketServerProtocol.GetTables, RetrieveTables);
            Services.Add(WebSocketServerProtocol.GetFamilyTree, RetrieveFamilyTree);
            Services.Add(WebSocketServerProtocol.OpenOperator, OpenOperator);
            Services.Add(WebSocketServerProtocol.NewTicketLine, NewTicketLine);
            Services.Add(WebSocketServerProtocol.GetSchedule, RetrieveSchedule);
            Services.Add(WebSocketServerProtocol.DeleteTicketLines, DeleteTicketLines);
            Services.Add(WebSocketServerProtocol.GetTable, RetrieveTable);
            Services.Add(WebSocketServerProtocol.UpdateTicketLines, UpdateTicketLine);
            Services.Add(WebSocketServerProtocol.GetCalificators, RetrieveCalificators);
            Services.Add(WebSocketServerProtocol.NewCalificator, NewCalificator);
            Services.Add(WebSocketServerProtocol.ToKitchen, ToKitchen);
            Services.Add(WebSocketServerProtocol.MoveTicketLine, MoveTicketLines);
            Services.Add(WebSocketServerProtocol.MoveTicket, MoveTicket);
            Services.Add(WebSocketServerProtocol.InsertKitchenNotices, InsertKitchenNotices);
            Services.Add(WebSocketServerProtocol.CloseOperator, OnCloseOperator);
            Services.Add(WebSocketServerProtocol.UpdateTableDinners, UpdateTableDinners);
            Services.Add(WebSocketServerProtocol.DeleteTicket, DeleteTicket);
            Services.Add(WebSocketServerProtocol.InsertPrintCommand, InsertPrintCommand);
            Services.Add(WebSocketServerProtocol.Pong, OnPong);
            Services.Add(WebSocketServerProtocol.ClientError, ClientError);
            Services.Add(WebSocketServerProtocol.DemandLine, DemandLines);
            Services.Add(WebSocketServerProtocol.AskPermission, AskPermission);
            Services.Add(WebSocketServerProtocol.GetClients, RetrieveClients);
            Services.Add(WebSocketServerProtocol.UpdateTableClient, UpdateTableClient);
            Services.Add(WebSocketServerProtocol.AskNextDishes, AskNextDishes);
            Services.Add(WebSocketServerProtocol.GetPaymentWays, RetrievePaymentWays);
            Services.Add(WebSocketServerProtocol.CloseSale, CloseSale);
            Services.Add(WebSocketServerProtocol.OpenTable, OpenTable);
            Services.Add(WebSocketServerProtocol.CloseTable, CloseTable);
            Services.Add(WebSocketServerProtocol.MarkNotification, MarkNotification);
            Services.Add(WebSocketServerProtocol.AskHotelRoom, AskHotelRoom);
            Services.Add(WebSocketServerProtocol.TransferHotelRoom, TransferHotelRoom);
            Services.Add(WebSocketServerProtocol.SeatReserve, SeatReserve);
        }

        /// <summary>
        /// Adds the connection to Server before replying. The connection is not yet Accepted; the
        /// client still has to send OpenConnection before the guarded handlers act.
        /// </summary>
        public void OnWebSocketOpen(Connection connection)
        {
            Server.AddConnection(connection);

            dynamic response = new ExpandoObject();
            response.SesId = SessionId;
            response.Param = GlobalParameters;

            WsSender.Send(connection, WebSocketClientProtocol.ConnectionOpen, response);
        }

        public void OnWebSocketClose(Guid id)
        {
            // Returns null for an id the server no longer holds, for example when it was already
            // removed. The method then stops without logging.
            Connection connection = Server.RemoveConnection(id);

            if (connection == null) return;

            Log.Logger.Information("Close {Ip}: {DateTime}", connection.WsConnection.ConnectionInfo.ClientIpAddress, DateTime.Now.ToString("HH:mm:ss.ffffff"));

            // Only an accepted commander releases its open table. deleteToken is false here, so
            // the token stays in ConnectionTokens and the client can log back in with it after
            // reconnecting.
            if (connection.Accepted && connection.Type == WebSocketServerProtocol.ConnectionTypeCommander)
            {
                CloseOperator(connection, false);
            }
        }

        public void OnPong(Connection connection, JToken args)
        {
            if (connection != null)
            {
                // Converts the local time in ticks to milliseconds. A tick is 100 ns, so there are
                // 10,000 per millisecond; for example, 638,000,000,000,000,000 ticks gives
                // 63,800,000,000,000 ms.
                connection.LastPong = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            }
        }

        /// <summary>
        /// Catches every exception from lookup and dispatch, such as a missing field, a failed cast
        /// or an unknown command. A bad message is logged rather than thrown to the socket library.
        /// Messages from an id with no registered connection are dropped.
        /// </summary>
        public void OnWebSocketMessage(Guid id, JObject json)
        {
            try
            {
                Connection connection = Server.GetConnection(id);
                if (connection != null)
                {
                    HandleMessage(connection, json);
                }
            }
            catch(Exception exception)
            {
                Log.Logger.Error(exception, "Error durante petición");
            }
        }

        /// <summary>
        /// Expects an object shaped like {"C": code, "A": args}. "A" may be an object, an array or
        /// a bare value, depending on the handler. A missing or non-numeric "C" throws from the int
        /// cast.
        /// </summary>
        public void HandleMessage(Connection connection, JObject json)
        {
            int command = (int)json["C"];
            JToken args = json["A"];
            Services[command](connection, args);
        }

        /// <summary>
        /// Field "T" becomes the connection type. Non-commander clients are accepted at once with
        /// Status 1. Commanders are accepted only when the login result is 1 and the server's
        /// connection limit (MaxPDA) allows them.
        /// </summary>
        private void OpenConnection(Connection connection, JToken args)
        {
            dynamic response = new ExpandoObject();
            int userType = (int)args["T"];
            connection.Type = userType;

            if (userType == WebSocketServerProtocol.ConnectionTypeCommander)
            {
                // Runs before the lock, so its effects on the connection (RegisterId, Operator,
                // Session, token and any new ConnectionTokens entry) are already applied when the
                // limit check below is made.
                int result = WebLogin(connection, args, response);

                lock (CommanderLock)
                {
                    if (Server.CanLogInConnection(connection, GlobalParameters.MaxPDA))
                    {
                        response.Status = result;
                        if (result == 1)
                        {
                            connection.Accepted = true;
                            response.Permissions = connection.Session.Permissions;
                        }
                    }
                    else
                    {
                        // When the limit blocks the login, Status is 2 whatever WebLogin returned,
                        // and the reply carries MaxConnections instead of Permissions.
                        response.Status = 2;
                        response.MaxConnections = GlobalParameters.MaxPDA;
                    }
                }
            } else
            {
                connection.Accepted = true;
                response.Status = 1;
            }

            WsSender.Send(connection, WebSocketClientProtocol.ConnectionAccepted, response);
        }

        /// <summary>
        /// Returns 1 on success, 3 when the password does not match, 4 for an unknown token and 5
        /// for an inactive operator. With "Tok" present it resumes an existing Session; otherwise
        /// it checks "OpId" and "Pswd" and creates a new token and Session. "ComId" is stored as
        /// RegisterId first on both paths.
        /// </summary>
        private int WebLogin(Connection connection, JToken args, dynamic response)
        {
            int computerId = (int)args["ComId"];
            string token = args.Value<string>("Tok");
            connection.User.RegisterId = computerId.ToString();

            if (token != null)
            {
                Session session;
                if (ConnectionTokens.TryGetValue(token, out session))
                {
                    // The OperatorMap indexer throws if the Session's operator id is not in the
                    // map, and the exception is caught and logged by OnWebSocketMessage.
                    Operator op = StaticData.OperatorMap[session.OperatorId.ToString()];
                    // An inactive operator is refused even with a known token, and the token stays
                    // in ConnectionTokens.
                    if (!op.Active) return 5;

                    response.OperatorId = session.OperatorId;
                    // The stored TableId goes back to the client, so a reconnecting commander
                    // learns which table its Session still holds.
                    response.TableId = session.TableId;
                    connection.Session = session;
                    connection.User.Operator = op;
                    connection.User.ConnectionToken = token;

                    return 1;
                } else {
                    return 4;
                }
            } else
            {
                int operatorId = (int)args["OpId"];
                string clientPassword = args.Value<string>("Pswd");

                Operator op = StaticData.OperatorMap[operatorId.ToString()];
                if (!op.Active) return 5;

                // An operator without a web password is accepted with any "Pswd", including a
                // missing one. Otherwise the string must be exactly equal.
                if (!op.HasWebPassword || op.WebPassword.Equals(clientPassword))
                {
                    response.OperatorId = operatorId;
                    connection.User.Operator = op;
                    // Each password login creates a fresh Guid token, so every password login adds
                    // its own ConnectionTokens entry and an older token stays valid until it is
                    // removed.
                    string initToken = Guid.NewGuid().ToString();
                    connection.User.ConnectionToken = initToken;
                    response.ConnectionToken = initToken;

                    Session session = new Session
                    {
                        OperatorId = operatorId
                    };
                    connection.Session = session;
                    ConnectionTokens.Add(initToken, session);

                    return 1;
                } else
                {
                    return 3;
                }
            }
        }

        private void OnCloseOperator(Connection connection, JToken args)
        {
            CloseOperator(connection, true);
        }

        /// <summary>
        /// Acts only on an accepted connection that has an operator. It releases the Session's
        /// table when TableId is positive, then clears Accepted and Operator. With deleteToken it
        /// also forgets the token and sends OperatorClosed. Session.TableId is not reset here.
        /// </summary>
        private void CloseOperator(Connection connection, bool deleteToken)
        {
            if (connection.Accepted && connection.User.Operator != null)
            {
                if (connection.Session.TableId > 0)
                {
                    OrderDBA.CloseTable(connection.Session.TableId, connection.User.Operator.Id);
                }
                connection.Accepted = false;
                connection.User.Operator = null;
                if (deleteToken)
                {
                    ConnectionTokens.Remove(connection.User.ConnectionToken);
                    WsSender.Send(connection, WebSocketClientProtocol.OperatorClosed, null);
                }
            }
        }

        /// <summary>
        /// Sends a prepared string kept by StaticData rather than serializing on each request. Like
        /// the other lookup handlers, it does not check Accepted.
        /// </summary>
        private void RetrieveGroups(Connection connection, JToken args)
        {
            WsSender.SendCommandString(connection, WebSocketClientProtocol.SendGroups, StaticData.GroupsCommand);
        }

        private void RetrieveOperators(Connection connection, JToken args)
        {
            WsSender.SendCommandString(connection, WebSocketClientProtocol.SendOperators, StaticData.OperatorsCommand);
        }

        private void RetrieveServicePlaces(Connection connection, JToken args)
        {
            WsSender.SendCommandString(connection, WebSocketClientProtocol.SendPlaces, StaticData.ServicePlacesCommand);
        }

        private void RetrieveTables(Connection connection, JToken args)
        {
            // The id is passed on as a string. RetrieveTable below instead parses it with
            // int.Parse, which throws FormatException for a non-numeric value.
            string servicePlaceId = (string)args["Id"];
            WsSender.Send(connection, WebSocketClientProtocol.SendTables, DatabaseReader.ReadTablesByServicePlace(servicePlaceId));
        }

        private void RetrieveTable(Connection connection, JToken args)
        {
            String id = (String)args["Id"];
            WsSender.Send(connection, WebSocketClientProtocol.SendTable, DatabaseReader.ReadTable(int.Parse(id)));
        }

        private void RetrieveFamilyTree(Connection connection, JToken args)
        {
            WsSender.SendCommandString(connection, WebSocketClientProtocol.SendFamilyTree, StaticData.FamilyTreeCommand);
        }

        private void RetrieveSchedule(Connection connection, JToken args)
        {
            WsSender.SendCommandString(connection, WebSocketClientProtocol.SendSchedule, StaticData.ScheduleCommand);
        }

        private void RetrieveCalificators(Connection connection, JToken args)
        {
            // Serializes whatever the repository returns at request time. Unlike the StaticData
            // strings, this reflects calificators added through NewCalificator.
            WsSender.Send(connection, WebSocketClientProtocol.SendCalificators, CalificatorGroupRepository.GetAll());
        }

        private void RetrieveClients(Connection connection, JToken args)
        {
            // "P" is the page and "C" the page size, both passed straight to ReadClients. "Tok" is
            // the search text and may be null when absent.
            int page = (int)args["P"];
            int count = (int)args["C"];
            string searchToken = (string)args["Tok"];
            IEnumerable<Client> clients = DatabaseReader.ReadClients(page, count, searchToken);
            WsSender.Send(connection, WebSocketClientProtocol.SendClients, clients);
        }

        private void DeleteTicketLines(Connection connection, JToken args)
        {
            if (!connection.Accepted) return;
            // "A" is a flat JSON array of line ids here, for example [12, 15], not an object.
            int[] lineIds = args.Values<int>().ToArray();
            // RegisterId holds the ComId sent at login, so Convert.ToInt32 turns it back into the
            // number the client gave.
            OrderDBA.DeleteTicketLines(lineIds, Convert.ToInt32(connection.User.RegisterId), Convert.ToInt32(connection.User.Operator.Id));
        }

        /// <summary>
        /// Does not check Accepted and does not change the Session. A wrong password returns
        /// without any reply, so the client gets no OperatorOpen message.
        /// </summary>
        private void OpenOperator(Connection connection, JToken args)
        {
            String id = (String)args["Id"];
            Operator op = StaticData.OperatorMap[id];
            if (op.HasWebPassword && !op.WebPassword.Equals(args.Value<string>("Pswd"))) return;
            connection.User.Operator = op;
            WsSender.Send(connection, WebSocketClientProtocol.OperatorOpen, id);
        }

        /// <summary>
        /// "A" is an array of line objects. ProductId, FamilyId, MakingPlaces and Vat come from the
        /// product found by "Pr". Quantity, prices, description, group, table, type and reference
        /// come from the client, and the operator and register come from the connection.
        /// </summary>
        private void NewTicketLine(Connection connection, JToken args)
        {
            if (!connection.Accepted) return;
            List<OrderLine> lines = new List<OrderLine>();

            foreach (JObject argument in args.Children<JObject>())
            {
                OrderLine line = new OrderLine();
                Product product = null;
                StaticData.ProductMap.TryGetValue((string)argument["Pr"], out product);
                line.Quantity = (double)argument["Q"];
                line.ProductId = product.Id;
                line.ProductDescription = (string)argument["D"];
                line.UnitPrice = (double)argument["U"];
                line.FamilyId = product.FamilyId;
                line.Price = (double)argument["P"];
                line.Group = (string)argument["G"];
                line.TableId = (int)argument["Ta"];
                line.MakingPlaces = product.MakingPlaces;
                line.Type = (string)argument["T"];
                line.ReferenceId = (int)argument["Re"];
                line.Vat = product.Vat;
                line.CommanderId = Convert.ToInt32(connection.User.RegisterId);

                JToken ca;
                // "Ca" is optional. When it is present, each element is cast to int? in order.
                // When it is absent, the line gets five zero calificators.
                if (argument.TryGetValue("Ca", out ca))
                {
                    line.Calificators = new List<int?>(ca.Select(item => (int?)item).ToArray());
                }
                else
                {
                    line.Calificators = new List<int?>(new int?[5] { 0, 0, 0, 0, 0 });
                }

                line.Operator = connection.User.Operator.Id;

                lines.Add(line);
            }
            OrderDBA.NewTicketLines(lines);
        }

        /// <summary>
        /// Builds notice lines from an array of objects. They carry no quantity or price, use the
        /// fixed type "I" and reference 0, and have no making places.
        /// </summary>
        private void InsertKitchenNotices(Connection connection, JToken args)
        {
            if (!connection.Accepted) return;
            List<OrderLine> lines = new List<OrderLine>();

            foreach (JObject argument in args.Children<JObject>())
            {
                OrderLine line = new OrderLine();
                Product product;
                // An unknown product code still produces a notice: FamilyId becomes empty, and
                // ProductId keeps the code the client sent.
                if (StaticData.ProductMap.TryGetValue((string)argument["Pr"], out product))
                {
                    line.FamilyId = product.FamilyId;
                } else
                {
                    line.FamilyId = String.Empty;
                }

                line.ProductId = (string)argument["Pr"];
                line.ProductDescription = (string)argument["D"];
                line.Group = (string)argument["G"];
                line.TableId = (int)argument["Ta"];
                line.MakingPlaces = String.Empty;
                line.Type = "I";
                line.ReferenceId = 0;
                line.CommanderId = Convert.ToInt32(connection.User.RegisterId);
                line.Operator = connection.User.Operator.Id;

                lines.Add(line);
            }
            OrderDBA.InsertKitchenNotices(lines);
        }

        private void NewCalificator(Connection connection, JToken args)
        {
            if (!connection.Accepted || connection.User.Operator == null) return;
            int calType = (int)args["T"];
            string calDescription = (string)args["Des"];
            CalificatorGroupRepository.AddCalificator(calType, calDescription);
        }

        /// <summary>
        /// Partial update keyed by "Id". Only the fields present among D, Q, U, P and G are set on
        /// the OrderLine; the others keep their default values.
        /// </summary>
        private void UpdateTicketLine(Connection connection, JToken args)
        {
            if (!connection.Accepted) return;
            List<OrderLine> lines = new List<OrderLine>();

            foreach (JObject argument in args.Children<JObject>())
            {
                OrderLine line = new OrderLine();
                line.Id = (int)argument["Id"];
                line.Operator = connection.User.Operator.Id;
                line.CommanderId = Convert.ToInt32(connection.User.RegisterId);

                JToken item;
                if (argument.TryGetValue("D", out item))
                {
                    line.ProductDescription = (string)item;
                }
                if (argument.TryGetValue("Q", out item))
                {
                    line.Quantity = (double)item;
                }
                if (argument.TryGetValue("U", out item))
                {
                    line.UnitPrice = (double)item;
                }
                if (argument.TryGetValue("P", out item))
                {
                    line.Price = (double)item;
                }
                if (argument.TryGetValue("G", out item))
                {
                    line.Group = (string)item;
                }
                if (argument.TryGetValue("Ca", out item))
                {
                    line.Calificators = new List<int?>(item.Select(calificator => (int?)calificator).ToArray());
                }
                else
                {
                    // When "Ca" is absent, this path gives five null calificators, whereas
                    // NewTicketLine gives five zeros.
                    line.Calificators = new List<int?>(new int?[5]);
                }
                
                lines.Add(line);
            }
            OrderDBA.UpdateTicketLines(lines);
        }

        private void ToKitchen(Connection connection, JToken args)
        {
            if (!connection.Accepted) return;
            // "A" is a bare integer table id. The operator is taken from Session.OperatorId as a
            // string, not from User.Operator.
            int tableId = (int)args;
            OrderDBA.ToKitchen(tableId, connection.Session.OperatorId.ToString());
        }

        /// <summary>
        /// Expects {"TabId": target, "Lines": [{"Id": line, "Quantity": q}]}, so each line can be
        /// moved in part by giving a quantity.
        /// </summary>
        private void MoveTicketLines(Connection connection, JToken args)
        {
            if (!connection.Accepted) return;
            int targetTableId = (int)args["TabId"];
            List<DemandLine> lines = new List<DemandLine>();
            foreach(JObject line in args["Lines"].Children<JObject>())
            {
                DemandLine demandLine = new DemandLine();
                demandLine.Id = (int)line["Id"];
                demandLine.Quantity = (double)line["Quantity"];
                lines.Add(demandLine);
            }
            OrderDBA.MoveLines(lines, targetTableId, connection.User.Operator.Id);
        }

        private void MoveTicket(Connection connection, JToken args)
        {
            if (!connection.Accepted || connection.User.Operator == null) return;
            int sourceTableId = (int)args["SrcTabId"];
            int targetTableId = (int)args["TarTabId"];
            bool kitchenMove = (bool)args["K"];
            int movableLineCount;

            // OrderDBA reports through movableLineCount how many lines it could move, and that
            // count is the only content of the TicketMoved reply.
            OrderDBA.MoveTicket(sourceTableId, targetTableId, kitchenMove, out movableLineCount);
            WsSender.Send(connection, WebSocketClientProtocol.TicketMoved, movableLineCount);
        }

        private void UpdateTableDinners(Connection connection, JToken args)
        {
            if (!connection.Accepted || connection.User.Operator == null) return;
            int tableId = (int)args["TabId"];
            int dinners = (int)args["Din"];
            OrderDBA.UpdateTableDinners(tableId, dinners);
        }

        private void UpdateTableClient(Connection connection, JToken args)
        {
            if (!connection.Accepted || connection.User.Operator == null) return;
            int tableId = (int)args["TabId"];
            string clientId = (string)args["ClId"];

            OrderDBA.UpdateTableClient(tableId, clientId);
        }

        private void DeleteTicket(Connection connection, JToken args)
        {
            if (!connection.Accepted) return;
            int tableId = (int)args["TabId"];
            // The whole ticket of the table given in "TabId" is deleted, tagged with the register
            // and operator of this connection.
            OrderDBA.DeleteTicket(tableId, Convert.ToInt32(connection.User.RegisterId), Convert.ToInt32(connection.User.Operator.Id));
        }

        private void InsertPrintCommand(Connection connection, JToken args)
        {
            if (!connection.Accepted || connection.User.Operator == null) return;
            int tableId = (int)args["TabId"];
            int commandType = (int)args["T"];
            // "T" selects the print command type and is passed through unchanged, together with
            // the table and the register id.
            OrderDBA.InsertPrintCommand(tableId, commandType, Convert.ToInt32(connection.User.RegisterId));
        }

        private void ClientError(Connection connection, JToken args)
        {
            if (!connection.Accepted) return;
            // Logs the client's payload as compact JSON. A missing "A" gives null through the ?.
            // operator instead of throwing.
            Log.Logger.Error("Error de cliente: {@Args}", args?.ToString(Newtonsoft.Json.Formatting.None));
        }

        /// <summary>
        /// Reads "LineIds" as objects with "LineId" and "Quantity", the same shape AskNextDishes
        /// uses. Only the OrderDBA call differs.
        /// </summary>
        private void DemandLines(Connection connection, JToken args)
        {
            if (!connection.Accepted) return;
            List<DemandLine> demandedLines = new List<DemandLine>();
            foreach (JObject line in args["LineIds"].Children<JObject>())
            {
                DemandLine demandLine = new DemandLine();
                demandLine.Id = (int)line["LineId"];
                demandLine.Quantity = (double)line["Quantity"];
                demandedLines.Add(demandLine);
            }
            OrderDBA.DemandLines(demandedLines, Convert.ToInt32(connection.User.RegisterId), Convert.ToInt32(connection.User.Operator.Id));
        }

        private void AskNextDishes(Connection connection, JToken args)
        {
            if (!connection.Accepted) return;
            List<DemandLine> demandedLines = new List<DemandLine>();
            foreach (JObject line in args["LineIds"].Children<JObject>())
            {
                DemandLine demandLine = new DemandLine();
                demandLine.Id = (int)line["LineId"];
                demandLine.Quantity = (double)line["Quantity"];
                demandedLines.Add(demandLine);
            }
            OrderDBA.AskNextDishes(demandedLines, Convert.ToInt32(connection.User.RegisterId), Convert.ToInt32(connection.User.Operator.Id));
        }

        private void RetrievePaymentWays(Connection connection, JToken args)
        {
            // The payment ways reply carries StaticData.InitDataCommand rather than a string of
            // its own.
            WsSender.SendCommandString(connection, WebSocketClientProtocol.SendPaymentWays, StaticData.InitDataCommand);
        }

        /// <summary>
        /// Builds a SaleClosing from "Ta", "Doc", "Dis" and "Tin", plus the chosen lines in "L"
        /// ({Id, Q}) and the diners in "D". Each diner has a client "Id", a printing modifier "PM"
        /// {Na, Q} and payments "P" [{M, A}].
        /// </summary>
        private void CloseSale(Connection connection, JToken args)
        {
            if (!connection.Accepted) return;
            SaleClosing saleClosing = new SaleClosing();
            saleClosing.TableId = (int)args["Ta"];
            saleClosing.DocumentType = (string)args["Doc"];
            saleClosing.Discount = (double)args["Dis"];
            saleClosing.Tin = (double)args["Tin"];

            foreach (JObject line in args["L"])
            {
                int lineId = (int)line["Id"];
                double quantity = (double)line["Q"];
                saleClosing.AddLineSelection(lineId, quantity);
            }

            foreach (JObject jDinner in args["D"])
            {
                Dinner dinner = new Dinner();
                dinner.ClientId = (string)jDinner["Id"];

                // "PM" is cast to JObject and read without a presence check, so each diner entry
                // must carry it.
                JObject jPm = (JObject)jDinner["PM"];
                PrintingModifierSelection pm = new PrintingModifierSelection();
                pm.PrintingModifierId = (string)jPm["Na"];
                pm.Quantity = (int)jPm["Q"];

                dinner.PrintingModifierSelection = pm;

                foreach (JObject jPayment in jDinner["P"])
                {
                    string modeId = (string)jPayment["M"];
                    double amount = (double)jPayment["A"];

                    dinner.AddPayment(modeId, amount);
                }

                saleClosing.AddDinner(dinner);
            }

            // Set after all parsing, so a malformed payload throws before OrderDBA.CloseSale is
            // reached.
            saleClosing.RegisterId = int.Parse(connection.User.RegisterId);
            OrderDBA.CloseSale(saleClosing);
        }

        private void OpenTable(Connection connection, JToken args)
        {
            if (!connection.Accepted) return;

            int tableId = (int)args["Ta"];

            // DatabaseReader.OpenTable returns the id of the operator who holds the table. The
            // open counts as accepted when that id equals this operator's Id.
            string blockOperator = DatabaseReader.OpenTable(tableId, connection.User.Operator.Id);
            bool accepted = blockOperator.Equals(connection.User.Operator.Id);

            if (accepted)
            {
                // Recording the table in the Session lets CloseOperator and OnWebSocketClose
                // release it later, and a token login reports it back to the client.
                connection.Session.TableId = tableId;
            }

            dynamic response = new ExpandoObject();
            response.Ta = tableId;
            response.St = accepted;
            response.Bl = blockOperator;
            // The reply is sent whether or not the table was obtained. "St" tells the client the
            // outcome and "Bl" names the holder.
            WsSender.Send(connection, WebSocketClientProtocol.TableOpen, response);
        }

        private void CloseTable(Connection connection, JToken args)
        {
            if (!connection.Accepted) return;
            int tableId = (int)args["Ta"];
            OrderDBA.CloseTable(tableId, connection.User.Operator.Id);
            // Resetting TableId to 0 keeps CloseOperator from closing this table again when the
            // operator or socket closes later.
            connection.Session.TableId = 0;
        }

        private void MarkNotification(Connection connection, JToken args)
        {
            if (!connection.Accepted) return;
            int tableId = (int)args["Ta"];
            OrderDBA.MarkNotification(tableId);
        }

        /// <summary>
        /// Reads the room given in "RoomId" and sends it back as a HotelRoom message.
        /// </summary>
        private void AskHotelRoom(Connection connection, JToken args)
        {
            if (!connection.Accepted) return;
            int roomId = (int)args["RoomId"];
            HotelRoom hotelRoom = DatabaseReader.ReadHotelRoom(roomId);
            WsSender.Send(connection, WebSocketClientProtocol.HotelRoom, hotelRoom);
        }

        private void TransferHotelRoom(Connection connection, JToken args)
        {
            if (!connection.Accepted) return;
            int tableId = (int)args["TableId"];
            int roomId = (int)args["RoomId"];
            string type = (string)args["Type"];
            int clientId = (int)args["Client"];

            // The transfer is recorded through MasterDBA, not OrderDBA. "Client" must be numeric,
            // because it is cast to int.
            MasterDBA.InsertHotelTransfer(int.Parse(connection.User.RegisterId), tableId, roomId, type, clientId);
        }

        /// <summary>
        /// Looks up the permission named in "T" among the permissions of the operator's group.
        /// Status is 1 when that permission's Password contains the string sent in "Pswd", and 2
        /// otherwise. The reply echoes "T" so the client can match the answer to its request.
        /// </summary>
        private void AskPermission(Connection connection, JToken args)
        {
            if (!connection.Accepted) return;
            dynamic response = new ExpandoObject();
            string permission = (string)args["T"];
            response.T = permission;
            string clientPass = (string)args["Pswd"];

            //Comprobamos si tiene o no permiso sobre esta operación
            Operator op = connection.User.Operator;
            Dictionary<string, GroupPermission> permissions;
            StaticData.InitData.GroupPermissions.TryGetValue(op.GroupId, out permissions);
            GroupPermission groupPermission;
            permissions.TryGetValue(permission, out groupPermission);

            if (groupPermission.Password.Contains(clientPass))
            {
                response.Status = 1;
            } else
            {
                response.Status = 2;
            }
            
            WsSender.Send(connection, WebSocketClientProtocol.PermissionResponse, response);
        }

        private void SeatReserve(Connection connection, JToken args)
        {
            if (!connection.Accepted) return;
            int reserveId = (int)args["Id"];
            // Seats reservation "Id" on behalf of the logged-in operator through MasterDBA. No
            // reply is sent.
            MasterDBA.SeatReserve(reserveId, connection.User.Operator.Id);
        }
    }
}
