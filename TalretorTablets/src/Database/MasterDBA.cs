/*
 * Reads restaurant master data and table state from SQL Server for the tablets, and writes back a
 * hotel transfer order and the seating of a reservation. Each query renames the Spanish source
 * columns to English aliases, so callers read the returned DataTables by those names. Each public
 * method hands a constant query, plus any named parameters, to the one shared SQLServerConnection,
 * which is the class's only state. The table queries reuse one shared view string and filter it by
 * alias. SeatReserve runs three updates in a fixed order on one growing parameter set.
 */
using Talretor.SQLServer.Database;
using Talretor.Util;
using System;
using System.Data;

namespace Talretor.Tablets.Database
{
    public class MasterDBA
    {
        /// <summary>
        /// Assigned only in the constructor here; every query in the class goes through this
        /// connection.
        /// </summary>
        private SQLServerConnection Connection { get; set; }

        public MasterDBA(SQLServerConnection connection)
        {
            Guard.AgainstNull(connection, "connection");
            Connection = connection;
        }

        /// <summary>
        /// Places are returned alphabetically by name; F1 is exposed as DefaultDocType and Caja as
        /// TPV.
        /// </summary>
        private const string GetPlacesQuery = @"
        SELECT 
            Codigo AS Id,
            Nombre AS Name,
            ColorFondo AS BackgroundColor,
            Tarifa AS PriceId,
            PedirComensales AS AskDinners,
            F1 AS DefaultDocType,
            Caja AS TPV
        FROM dbo.LugaresServicios
        ORDER BY Nombre";

        public DataTable GetPlaces()
        {
            return Connection.Read(GetPlacesQuery);
        }

        /// <summary>
        /// Yields one row per order line of each table, with the table columns repeated on every
        /// line. Because the joins are LEFT, a table with no lines still gives one row with null
        /// line columns, and the client and reservation columns are null when nothing matches.
        /// MarkedForPrinting counts the table's rows in OrdenesImpresion with Impreso = 0. For
        /// example, two pending orders for table 5 give PrintCommands 2, so the flag is 1, and no
        /// pending orders give a null count, so the flag is 0. The reservation columns come from
        /// the table's earliest reservation by Fecha+Hora with Status 1 or 2. The view has no ORDER
        /// BY, so each query built from it supplies its own.
        /// </summary>
        private const string TableView = @"
        SELECT 
            d.nMesa AS TableId,
            d.Lugar AS ServicePlaceId,
            d.Descripcion AS TableDescription,
            d.MesaAbierta AS TableIsOpen,
            d.Comensales AS Dinners,
            d.Impreso AS TablePrinted,
            d.Visible AS TableVisible,
            d.Codigo AS TableOrder,
            m.Nlinea AS LineId,
            m.Codigo AS ProductId,
            m.Descripcion AS ProductDescription,
            m.Cantidad AS Quantity,
            m.Punitario AS UnitPrice,
            m.Precio AS Price,
            m.Grupo AS GroupId,
            m.Impreso AS LinePrinted,
            CAST(CASE
                 WHEN pc.PrintCommands IS NULL THEN 0
                 WHEN pc.PrintCommands > 0 THEN 1
                 ELSE 0
                 END AS BIT) AS MarkedForPrinting,
            m.Cocina AS LineKitchen,
            m.Calificador1 AS Calificator1,
            m.Calificador2 AS Calificator2,
            m.Calificador3 AS Calificator3,
            m.Calificador4 AS Calificator4,
            m.Calificador5 AS Calificator5,
            m.TipoArticulo AS ProductType,
            m.ReferenciaLinea AS ReferenceId,
            m.CantidadPedida AS AskedQuantity,
            c.CodInterno AS ClientId,
            c.Dni AS ClientDNI,
            c.Nombre AS ClientName,
            d.OperadorBloqueo AS BlockOperator, 
            d.NPedido AS OrderId,
            d.AvisoCartaOnline AS MenuNotification,
            (R.Fecha+R.Hora) AS ReserveDate,
            R.NReserva AS ReserveId,
            R.NombreCliente AS ReserveClient,
            R.Personas AS ReserveDiners
        FROM dbo.Defmesas AS d
        LEFT JOIN dbo.Mesas AS m ON d.nMesa = m.nMesa
        LEFT JOIN (SELECT Nmesa AS TableId, COUNT(*) AS PrintCommands 
                        FROM dbo.OrdenesImpresion 
                        WHERE Impreso = 0
                        GROUP BY Nmesa) 
                        AS pc ON d.nMesa = pc.TableId
        LEFT JOIN dbo.Clientes AS c ON d.Cliente = c.CodInterno
        LEFT JOIN dbo.Reservas AS R
        ON R.NReserva = (SELECT TOP 1 
            NReserva FROM dbo.Reservas AS SR
            WHERE SR.Nmesa = d.Nmesa
            AND  (SR.Status = 1 OR SR.Status = 2)
            ORDER BY (SR.Fecha+SR.Hora) ASC
        )
        ";
        /// <summary>
        /// Appends ORDER BY directly to the view; rows of one table come together, but their lines
        /// are in no set order.
        /// </summary>
        private const string GetTablesQuery = TableView +
        @" ORDER BY TableId";

        public DataTable GetTables()
        {
            return Connection.Read(GetTablesQuery);
        }

        /// <summary>
        /// The view is wrapped as derived table T so that WHERE and ORDER BY can refer to its
        /// aliases (ServicePlaceId, TableVisible, LineId), which SQL Server does not allow in the
        /// WHERE of the SELECT that defines them. Only visible tables of the place are returned,
        /// each table's lines in LineId order.
        /// </summary>
        private const string GetTablesByServicePlaceQuery = @"
        SELECT * FROM(" + TableView +
        @") AS T
        WHERE ServicePlaceId = @PlaceId
        AND TableVisible = 1
        ORDER BY TableId, LineId";

        public DataTable GetTablesByServicePlace(string placeId)
        {
            SQLServerParameters parameters = new SQLServerParameters();
            parameters.AddParameter("PlaceId", placeId);
            return Connection.Read(GetTablesByServicePlaceQuery, parameters);
        }

        /// <summary>
        /// Unlike the place query, this one does not filter on TableVisible, so a hidden table is
        /// still returned. An unknown id gives an empty table, and a table without lines gives one
        /// row whose LineId is null.
        /// </summary>
        private const string GetTableQuery = @"
        SELECT * FROM(" + TableView +
        @") AS T
        WHERE TableId = @TableId
        ORDER BY LineId";

        public DataTable GetTable(int tableId)
        {
            SQLServerParameters parameters = new SQLServerParameters();
            parameters.AddParameter("TableId", tableId);
            return Connection.Read(GetTableQuery, parameters);
        }

        /// <summary>
        /// Client columns searched and paged by SearchClientsQuery.
        /// </summary>
        private const string ClientView = @"
        SELECT 
            CodInterno AS Id,
            Dni AS Dni,
            Nombre AS Name,
            Telefono AS Phone,
            Direccion AS Address,
            Poblacion AS Town
        FROM dbo.Clientes";
        private const string SearchClientsQuery = @"
        SELECT  *
        FROM    ( SELECT    
                  COUNT(*) OVER() AS Total,
                  ROW_NUMBER() OVER ( ORDER BY Name ) AS RowNum, *
                  FROM (" + ClientView + @") AS C
                  WHERE 
                    @SearchToken = '' OR    
                    Dni LIKE '%'+@SearchToken+'%' OR
                    Name LIKE '%'+@SearchToken+'%' OR
                    Phone LIKE '%'+@SearchToken+'%'
                ) AS RowConstrainedResult
        WHERE   RowNum >= @FirstItem
            AND RowNum < @LastItem
        ORDER BY RowNum";


        /// <summary>
        /// The page number is 1-based. For example, page 3 with count 20 gives firstItem 41 and
        /// lastItem 61, so rows 41 to 60 are returned. Page 0 gives firstItem -19 and lastItem 1,
        /// which matches no RowNum (RowNum starts at 1), so the result is empty; a count of 0 also
        /// returns nothing.
        /// </summary>
        public DataTable SearchClients(int page, int count, string searchToken)
        {
            int firstItem = (page - 1) * count + 1;
            int lastItem = firstItem + count;
            SQLServerParameters parameters = new SQLServerParameters();
            parameters.AddParameter("FirstItem", firstItem);
            parameters.AddParameter("LastItem", lastItem);
            parameters.AddParameter("SearchToken", searchToken);
            return Connection.Read(SearchClientsQuery, parameters);
        }

        /// <summary>
        /// Padre is exposed as FamilyId, so each row points to another family row by its Id; rows
        /// come in no set order.
        /// </summary>
        private const string GetFamiliesQuery = @"
        SELECT 
            Codigo AS Id,
            Padre AS FamilyId,
            Descripcion AS Description,
            DTACTIL AS ShowDescription,
            Color AS BackgroundColor,
            ColorTexto AS TextColor,
            Dibujo AS FamilyImage,
            Vendible AS Sellable,
            TipoCalifica AS DefaultGroup
        FROM dbo.MaestroFamilia";

        public DataTable GetFamilies()
        {
            return Connection.Read(GetFamiliesQuery);
        }

        /// <summary>
        /// All ten price columns PVP1 to PVP10 are returned, and StockMax is read under the alias
        /// HasSupplement. Rows are ordered by Orden, then by touch description.
        /// </summary>
        private const string GetProductsQuery = @"
        SELECT 
            Codigo AS Id,
            CodigoFamilia AS FamilyId,
            TipoArticulo AS ProductType,
            Vendible AS Sellable,
            Orden AS ProductOrder,
            Descripcion AS Description,
            DescripcionTactil AS ShowDescription,
            Foto AS ProductImage,
            ColorTexto AS TextColor,
            Color AS BackgroundColor,
            LugarPreparacion AS MakingPlaces,
            IvaArticulo AS Vat,
            PVP1 AS Pvp1,
            PVP2 AS Pvp2,
            PVP3 AS Pvp3,
            PVP4 AS Pvp4,
            PVP5 AS Pvp5,
            PVP6 AS Pvp6,
            PVP7 AS Pvp7,
            PVP8 AS Pvp8,
            PVP9 AS Pvp9,
            PVP10 AS Pvp10,
            StockMax AS HasSupplement,
            PararCantidad AS AskQuantity,
            Calificador AS AskCalificators,
            CalificadorObligatorio AS ObligatoryCalificator,
            CalificadorDefecto AS DefaultCalificator,
            StockDia AS DayStock
        FROM dbo.MaestroArticulos
        ORDER BY Orden, DescripcionTactil";

        public DataTable GetProducts()
        {
            return Connection.Read(GetProductsQuery);
        }

        /// <summary>
        /// The inner joins drop any extra with no Escandallos group or no matching article in
        /// MaestroArticulos; rows are sorted by the extra's Orden, then by article description.
        /// </summary>
        private const string GetExtrasQuery = @"
        SELECT 
            es.Codigo AS ExtraGroupId, 
            ex.CodArticulo AS ProductId,
            ex.nextraspvpcero AS FreeTimes,
            ex.pvp AS Price,
            ex.CantidadMaxima AS MaxQuantity
        FROM dbo.Escandallos AS es 
        INNER JOIN dbo.Extras AS ex ON es.CodExtras=ex.CodExtras
        INNER JOIN dbo.MaestroArticulos AS P ON ex.CodArticulo=P.Codigo
        ORDER BY ex.Orden, P.Descripcion";

        public DataTable GetExtras()
        {
            return Connection.Read(GetExtrasQuery);
        }

        /// <summary>
        /// No ORDER BY here, so callers must not rely on row order.
        /// </summary>
        private const string GetBasicsQuery = @"
        SELECT 
            CodigoEscandallo AS ProductId, 
            Codigo AS BasicId, 
            Opcional AS Optional,
            Cantidad AS Quantity
        FROM dbo.LineasEscandallos";

        public DataTable GetBasics()
        {
            return Connection.Read(GetBasicsQuery);
        }

        /// <summary>
        /// Each row gives a price slot (Tarifa) for a code, a day and a time range.
        /// </summary>
        private const string GetScheduleQuery = @"
        SELECT 
            Codigo AS PriceId,
            Tarifa AS PriceSlot,
            HoraIni AS StartTime,
            HoraFin AS EndTime,
            Dia AS Day
        FROM dbo.TablaHorarios";

        public DataTable GetSchedule()
        {
            return Connection.Read(GetScheduleQuery);
        }

        /// <summary>
        /// Per-register family ordering; nOrden is exposed as FamilyOrder.
        /// </summary>
        private const string GetFamilyRegisterQuery = @"
        SELECT 
            NCaja AS RegisterId, 
            Codigo AS FamilyId, 
            nOrden AS FamilyOrder 
        FROM dbo.FamiliaCaja";

        public DataTable GetFamilyRegister()
        {
            return Connection.Read(GetFamilyRegisterQuery);
        }

        /// <summary>
        /// Only sellable ingredients are kept, because the join requires a.Vendible = 1. The
        /// ordering groups rows by menu group (Orden), then by the article's own order and
        /// description.
        /// </summary>
        private const string GetMenuLinesQuery = @"
            SELECT 
                l.CodigoMenu AS MenuId,
                l.Orden AS GroupId,
                l.CodigoArticulo AS IngredientId
            FROM dbo.LineasMenus AS l 
            INNER JOIN dbo.MaestroArticulos AS a ON l.CodigoArticulo=a.Codigo AND a.Vendible = 1
            ORDER BY l.Orden, a.Orden, a.DESCRIPCION";

        public DataTable GetMenuLines()
        {
            return Connection.Read(GetMenuLinesQuery);
        }

        /// <summary>
        /// Because of the inner join, a fast product with no matching RapidosHorario code is left
        /// out, and a product appears once for each schedule row sharing its code.
        /// </summary>
        private const string GetFastProductLinesQuery = @"
        SELECT 
            p.Codigo AS ProductId,
            p.MostrarLugar AS ServicePlaceId,
            h.HoraIni AS StartTime,
            h.HoraFin AS EndTime
        FROM dbo.ProductosRapidos AS p 
        INNER JOIN dbo.RapidosHorario AS h ON p.MostrarConTarifa = h.Codigo";

        public DataTable GetFastProductLines()
        {
            return Connection.Read(GetFastProductLinesQuery);
        }

        /// <summary>
        /// Parameters whose Valor is NULL are excluded, so a missing Id in the result means no
        /// value is set.
        /// </summary>
        private const string GetGlobalParametersQuery = @"
        SELECT 
            Codigo AS Id,
            Valor as Value
        FROM dbo.Parametros 
        WHERE Valor IS NOT NULL";

        public DataTable GetGlobalParameters()
        {
            return Connection.Read(GetGlobalParametersQuery);
        }

        /// <summary>
        /// Only payment ways with Orden up to 100 are listed, in ascending Orden.
        /// </summary>
        private const string GetPaymentWaysQuery = @"
        SELECT 
            Codigo AS Id,
            Descripcion AS Description,
            TipoImpresion AS PrintingType,
            VisiblesTablets AS Visible
        FROM dbo.FormasPago 
        WHERE Orden <=100
        ORDER BY Orden ASC";

        public DataTable GetPaymentWays()
        {
            return Connection.Read(GetPaymentWaysQuery);
        }

        private const string GetPrintingModifiersQuery = @"
        SELECT 
            Codigo AS Id,
            Descripcion AS Description
        FROM dbo.ModificadoresImpresion
        ORDER BY Codigo";

        public DataTable GetPrintingModifiers()
        {
            return Connection.Read(GetPrintingModifiersQuery);
        }

        /// <summary>
        /// Includes the permission password column (Clave) alongside the permitted and
        /// password-required flags, ordered by group.
        /// </summary>
        private const string GetGroupPermissionsQuery = @"
        SELECT 
            IdGrupo AS GroupId,
            IdClaves AS PermissionId,
            Clave AS PermissionPassword,
            Permitido AS Permitted,
            ObligaMeterClave AS PasswordRequired
        FROM dbo.GrupoTablas
        ORDER BY IdGrupo";

        public DataTable GetGroupPermissions()
        {
            return Connection.Read(GetGroupPermissionsQuery);
        }

        /// <summary>
        /// Only articles with a positive daily stock (StockDia &gt; 0) are returned, with their
        /// current day stock.
        /// </summary>
        private const string GetProductStockQuery = @"
        SELECT 
            Codigo AS ProductId,
            StockActualDia AS CurrentStock
        FROM dbo.MaestroArticulos
        WHERE StockDia>0";

        public DataTable GetProductStock()
        {
            return Connection.Read(GetProductStockQuery);
        }

        /// <summary>
        /// Builds its query per call and returns one row per place that has at least one table
        /// whose AvisoCartaOnline differs from '00000000'. Tables with a NULL value do not count,
        /// since &lt;&gt; against NULL is not true.
        /// </summary>
        public DataTable RetrievePlaceNotifications()
        {
            string notificationsQuery = @"
            SELECT 
                Lugar AS PlaceId
            FROM dbo.Defmesas
            WHERE AvisoCartaOnline <> '00000000'
            GROUP BY Lugar
            HAVING COUNT(*) > 0
            ";
            return Connection.Read(notificationsQuery);
        }

        /// <summary>
        /// Same table, print-flag and reservation columns as TableView, under the same aliases, but
        /// without the line and client joins, so it gives one row per table rather than one per
        /// line.
        /// </summary>
        private const string TableDefView = @"
        SELECT 
            d.nMesa AS TableId,
            d.Lugar AS ServicePlaceId,
            d.Descripcion AS TableDescription,
            d.MesaAbierta AS TableIsOpen,
            d.Comensales AS Dinners,
            d.Impreso AS TablePrinted,
            d.Visible AS TableVisible,
            d.Codigo AS TableOrder,
            CAST(CASE
                 WHEN pc.PrintCommands IS NULL THEN 0
                 WHEN pc.PrintCommands > 0 THEN 1
                 ELSE 0
                 END AS BIT) AS MarkedForPrinting,
            d.OperadorBloqueo AS BlockOperator, 
            d.NPedido AS OrderId,
            d.AvisoCartaOnline AS MenuNotification,
            (R.Fecha + R.Hora) AS ReserveDate,
            R.NReserva AS ReserveId,
            R.NombreCliente AS ReserveClient,
            R.Personas AS ReserveDiners
        FROM dbo.Defmesas AS d
        LEFT JOIN (SELECT Nmesa AS TableId, COUNT(*) AS PrintCommands 
                        FROM dbo.OrdenesImpresion 
                        WHERE Impreso = 0
                        GROUP BY Nmesa)
        AS pc ON d.nMesa = pc.TableId
        LEFT JOIN dbo.Reservas AS R
        ON R.NReserva = (SELECT TOP 1 
            NReserva FROM dbo.Reservas AS SR
            WHERE SR.Nmesa = d.Nmesa
            AND  (SR.Status = 1 OR SR.Status = 2)
            ORDER BY (SR.Fecha+SR.Hora) ASC
        )";
        /// <summary>
        /// The WHERE is appended directly to the unwrapped view, so it uses the base column d.Nmesa
        /// rather than the TableId alias.
        /// </summary>
        private const string GetTableDefQuery = TableDefView +
        @"
            WHERE d.Nmesa = @TableId;
        ";

        /// <summary>
        /// Returns a single DataRow through ReadRow instead of a DataTable.
        /// </summary>
        public DataRow GetTableDef(int tableId)
        {
            SQLServerParameters parameters = new SQLServerParameters();
            parameters.AddParameter("TableId", tableId);
            return Connection.ReadRow(GetTableDefQuery, parameters);
        }

        /// <summary>
        /// Adds a Tipo 3 row to OrdenesImpresion with Impreso = 0, so the table counts as
        /// MarkedForPrinting in TableView and TableDefView until that row is marked printed. The
        /// room id is stored in FormaPago1 and the type in FormaPago2.
        /// </summary>
        public void InsertHotelTransfer(int tpv, int tableId, int roomId, string type, int client)
        {
            string insertTransferQuery = @"
            INSERT INTO dbo.OrdenesImpresion(
            Tipo,
            Impreso,
            Caja,
            NMESA, 
            FormaPago1, 
            FormaPago2,
            Cliente)
            VALUES(
                3,
                0,
                @Tpv,
                @TableId,
                @RoomId,
                @Type,
                @Client
            )";
            SQLServerParameters parameters = new SQLServerParameters();
            parameters.AddParameter("Tpv", tpv);
            parameters.AddParameter("TableId", tableId);
            parameters.AddParameter("RoomId", roomId);
            parameters.AddParameter("Type", type);
            parameters.AddParameter("Client", client);
            Connection.Execute(insertTransferQuery, parameters);
        }

        /// <summary>
        /// Handles reservations with a non-empty reserva_cover: it sets StatusTalretor to 1 and
        /// Status to 3. Status 3 falls outside the 1-or-2 filter of the table views, so the
        /// reservation stops showing as the table's next one.
        /// </summary>
        private const string SeatCoverReserveQuery = @"
        UPDATE dbo.Reservas SET 
            StatusTalretor = 1,
            Status = 3
        WHERE NReserva = @ReserveId
            AND reserva_cover<>''
        ";
        /// <summary>
        /// Handles reservations with an empty reserva_cover; it sets only Status. A NULL
        /// reserva_cover matches neither this update nor the cover update.
        /// </summary>
        private const string SeatTalretorReserveQuery = @"
        UPDATE dbo.Reservas 
            SET Status = 3
        WHERE NReserva = @ReserveId
            AND reserva_cover = ''
        ";
        /// <summary>
        /// The table is found through the reservation's NMesa. The subquery must return at most one
        /// row, or SQL Server raises an error, and a missing reservation updates no table.
        /// </summary>
        private const string SetTableReserveQuery = @"
        UPDATE dbo.Defmesas SET 
            Reserva = @ReserveId,
            Operador = @OperatorId,
            MesaAbierta = 1
        WHERE NMesa = (
            SELECT NMesa FROM dbo.Reservas 
            WHERE NReserva = @ReserveId
        )
        ";

        /// <summary>
        /// The two status updates share one parameter set holding only ReserveId, and at most one
        /// of them can match a given reservation. OperatorId is added only before the third update,
        /// the only one that uses it. The table update runs whether or not a status update changed
        /// a row.
        /// </summary>
        public void SeatReserve(int reserveId, string operatorId)
        {
            SQLServerParameters parameters = new SQLServerParameters();
            parameters.AddParameter("ReserveId", reserveId);
            Connection.Execute(SeatCoverReserveQuery, parameters);
            Connection.Execute(SeatTalretorReserveQuery, parameters);
            parameters.AddParameter("OperatorId", operatorId);
            Connection.Execute(SetTableReserveQuery, parameters);
        }
    }
}
