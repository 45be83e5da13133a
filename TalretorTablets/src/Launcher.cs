/*
 * Boots the tablet server. It sets up logging, reads configuration and opens the SQL Server
 * connection, then loads families, operators, service places, tables, schedule, groups and init
 * data into one shared StaticData cache. After that it wires the WebSocket router, sender and
 * background tasks and starts listening. Start builds everything in a fixed order because later
 * objects receive earlier ones through constructors or property setters. A startup exception is
 * logged, not rethrown, and AppHelper.EndlessLoop is called whether or not startup succeeded.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Talretor.SQLServer.Database;
using Talretor.Tablets.Database;
using Talretor.Tablets.Domain;
using Talretor.Tablets.Domain.Authorization.Repositories;
using Talretor.Tablets.Domain.Mappers;
using Talretor.Tablets.Domain.Orders.Repositories;
using Talretor.Tablets.Task;
using Talretor.Tablets.WebSockets;
using Talretor.Util.Application;
using Talretor.Util.Configurations;
using Newtonsoft.Json;
using Serilog;
using Serilog.Events;
using Serilog.Sinks.SystemConsole.Themes;

namespace Talretor.Tablets
{
	public class Launcher
	{
		private Server Server { get; set; }

		// DATABASES
		private MasterDBA MasterDBA { get; set; }
		private OrderDBA OrderDBA { get; set; }
		private AccessDBA AccessDBA { get; set; }

		// MAPPERS
		private MasterMapper MasterMapper { get; set; }

		// READERS
		private DatabaseReader DatabaseReader { get; set; }

		// PARSERS
		private FamilyTreeMapper FamilyTreeMapper { get; set; }

		private StaticData StaticData { get; set; }
		private InitData InitData { get; set; }
		private GlobalParameters GlobalParameters { get; set; }

		// WebSockets
		private WebSocketRouter WsController { get; set; }
		private WebSocketSender WsSender { get; set; }
		private WebSocket WebSocket { get; set; }

		private PingTask PingTask { get; set; }
		private OperatorRefreshTask OperatorRefreshTask { get; set; }
		private ProductStockRefreshTask ProductStockRefreshTask { get; set; }



		private ConfigurationFile ConfigurationFile { get; set; }
		private SQLServerConnection SQLServerConnection { get; set; }

		// REPOSITORIES
		private ICalificatorGroupRepository CalificatorGroupRepository { get; set; }
		private IOperatorRepository OperatorRepository { get; set; }
		private IGroupRepository GroupRepository { get; set; }

		/// <summary>
		/// The logger is initialised before Start so that any exception thrown during startup can
		/// be written to the console and log file.
		/// </summary>
		public void Launch(string[] args)
		{
	        // LOGGER
			InitLogger();
			try {
				Start(args);
				Log.Logger.Information("Programa arrancado correctamente");
			}
			catch (Exception e) {
				Log.Logger.Error(e, "Error durante el arranque del programa");
			}

			AppHelper.EndlessLoop();
		}

		private void Start(string[] args)
		{
			ConfigurationFile = new ConfigurationFile();
			// With two or more command-line arguments, DbHost and DbName in the configuration are
			// overwritten here, before they are read into the credentials below.
			HandleArguments(new ConsoleArguments(args));
			JsonSerializer serializer = new JsonSerializer();
			// This single serializer is shared with StaticData and WebSocketSender; with Ignore,
			// properties whose value is null are omitted when it serializes.
			serializer.NullValueHandling = NullValueHandling.Ignore;
			Server = new Server();

			// INIT CONFIG
			var configuration = new SQLServerCredentials();
			configuration.Host = ConfigurationFile.GetString("DbHost");
			configuration.DatabaseName = ConfigurationFile.GetString("DbName");
			configuration.Username = ConfigurationFile.GetString("DbUser");
			configuration.Password = ConfigurationFile.GetString("DbPassword");

			// MAPPERS
			MasterMapper = new MasterMapper();
			FamilyTreeMapper = new FamilyTreeMapper();

			// SQLSERVER DATABASE CONNECTION

			SQLServerConnection = new SQLServerConnection(configuration);

			// DATABASES
			MasterDBA = new MasterDBA(SQLServerConnection);
			OrderDBA = new OrderDBA(configuration, SQLServerConnection);

			// REPOSITORIES
			CalificatorGroupRepository = new Database.Domain.Orders.SQLServerCalificatorGroupRepository(SQLServerConnection, MasterMapper);
			OperatorRepository = new Database.Domain.Authorization.SQLServerOperatorRepository(SQLServerConnection, MasterMapper);
			GroupRepository = new Database.Domain.Orders.SQLServerGroupRepository(SQLServerConnection, MasterMapper);

			// READERS
			DatabaseReader = new DatabaseReader(MasterDBA, OrderDBA);
			// Operators come from the repository, not DatabaseReader; the same repository is later
			// handed to OperatorRefreshTask.
			IEnumerable<Operator> operators = OperatorRepository.GetAll();
			
			StaticData = new StaticData();
			// JsonSer must be set before the Set calls below, because the Set methods that cache
			// JSON command strings serialize with it.
			StaticData.JsonSer = serializer;
			StaticData.SetFamilyTree(DatabaseReader.ReadFamilyTree());
			StaticData.SetOperators(operators);
			StaticData.SetServicePlaces(DatabaseReader.ReadServicePlaces());
			StaticData.SetTables(DatabaseReader.ReadTables());
			StaticData.SetSchedule(DatabaseReader.ReadSchedule());
			StaticData.SetGroups(GroupRepository.GetAll());

			InitData = new InitData();
			InitData.PaymentWays = MasterMapper.MapPaymentWays(MasterDBA.GetPaymentWays());
			InitData.PrintingModifiers = MasterMapper.MapPrintingModifiers(MasterDBA.GetPrintingModifiers());
			InitData.GroupPermissions = MasterMapper.MapGroupPermissions(MasterDBA.GetGroupPermissions());

			// InitData must be fully filled before this call: SetInitData serializes it once into
			// InitDataCommand, so later property changes would not reach that string.
			StaticData.SetInitData(InitData);

			GlobalParameters = new GlobalParameters(MasterMapper.MapGlobalParameters(MasterDBA.GetGlobalParameters()));

			// The Access database is created and attached to DatabaseReader only when the global
			// parameters report a hotel; otherwise AccessDBA stays unset here.
			if (GlobalParameters.HasHotel) {
				AccessDBA = new AccessDBA();
				string databasePath = ConfigurationFile.GetString("HotelPath");
				AccessDBA.SetParameters(databasePath, "", "");

				DatabaseReader.AccessDBA = AccessDBA;
			}

			string wsPort = ConfigurationFile.GetString("WsPort");
			WsController = new WebSocketRouter(Server);
			WebSocket = new WebSocket("ws://0.0.0.0:" + wsPort, WsController);

			WsSender = new WebSocketSender(serializer);

			// The router gets its dependencies through setters after construction, so every one
			// must be assigned before WebSocket.Start lets clients in.
			WsController.WsSender = WsSender;
			WsController.DatabaseReader = DatabaseReader;
			WsController.MasterDBA = MasterDBA;
			WsController.OrderDBA = OrderDBA;
			WsController.FamilyTreeMapper = FamilyTreeMapper;
			WsController.StaticData = StaticData;
			WsController.GlobalParameters = GlobalParameters;
			WsController.CalificatorGroupRepository = CalificatorGroupRepository;

			// Defaults: a ping every 1000 ms and a 5000 ms maximum wait when the keys are absent.
			int pingRefreshMilliseconds = ConfigurationFile.GetInt("PingRefreshMilliseconds", 1000);
			int pingMaxWaiting = ConfigurationFile.GetInt("PingMaxWaiting", 5000);

			PingTask = new PingTask(Server);
			PingTask.WsSender = WsSender;
			PingTask.WsController = WsController;
			PingTask.MaxWaiting = pingMaxWaiting;
			PingTask.Start(pingRefreshMilliseconds);

			OperatorRefreshTask = new OperatorRefreshTask(OperatorRepository, StaticData);
			// Read without a default; the refresh starts only for a positive interval, so zero or
			// a negative value leaves it off.
			int operatorRefreshMilliseconds = ConfigurationFile.GetInt("OperatorRefreshMilliseconds");
			if (operatorRefreshMilliseconds > 0) {
				OperatorRefreshTask.Start(operatorRefreshMilliseconds);
			}

			ProductStockRefreshTask = new ProductStockRefreshTask(Server, DatabaseReader, WsSender);
			// Defaults to 1000 ms; a value of zero or below disables the stock refresh.
			int productStockRefreshMilliseconds = ConfigurationFile.GetInt("ProductStockRefreshMilliseconds", 1000);

			if (productStockRefreshMilliseconds > 0) {
				ProductStockRefreshTask.Start(productStockRefreshMilliseconds);
			}

			// Started last so that no client can connect before the cached data, router wiring and
			// tasks are in place.
			WebSocket.Start();
		}

		private void HandleArguments(ConsoleArguments arguments)
		{
			// With fewer than two arguments the configuration file values stay as they are;
			// otherwise the arguments are named DbHost and DbName in order.
			if (arguments.Count() < 2)
				return;
			arguments.SetNames(new string[] { "DbHost", "DbName" });
			ConfigurationFile.SetString("DbHost", arguments.GetString("DbHost"));
			ConfigurationFile.SetString("DbName", arguments.GetString("DbName"));
		}

		private void InitLogger()
		{
			// Debug and above go to a daily rolling file under logs/ with 30 files kept, while
			// only Information and above reach the console.
			Log.Logger = new LoggerConfiguration()
				.MinimumLevel.Debug()
				.WriteTo.Console(
					LogEventLevel.Information,
					"[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}",
					theme: AnsiConsoleTheme.Code
				)
				.WriteTo.File(
					"logs/log",
					LogEventLevel.Debug,
					"{Timestamp:HH:mm:ss} [{Level}] {Message}{NewLine}{Exception}",
					rollingInterval: RollingInterval.Day,
					retainedFileCountLimit: 30
				)
				.CreateLogger();
		}
	}

	internal class Program
	{
		/// <summary>
		/// Entry point; all startup work is delegated to Launcher.Launch.
		/// </summary>
		public static void Main(string[] args)
		{
			Launcher launcher = new Launcher();
			launcher.Launch(args);
		}
	}
}
