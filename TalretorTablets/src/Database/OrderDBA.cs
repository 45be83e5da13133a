/*
 * Stores and changes the orders of dining tables in SQL Server for the rest of the server. Batch
 * actions on many lines (insert, update, delete, move, send to kitchen, ask for dishes) fill an
 * ADO.NET DataTable and pass it as a table-valued parameter to a stored procedure over a fresh
 * SqlConnection built from ConnectionString. Single-row actions bind named values into the inline
 * SQL constants and run them through the shared Connection. The constructor sets these two
 * connection settings once, and no other state is kept between calls. AddLogLine reads the line
 * from dbo.Mesas, so it has to run while that line still exists.
 */
using Talretor.SQLServer.Database;
using Talretor.Tablets.Domain;
using Talretor.Tablets.Domain.Logs;
using Talretor.Tablets.Domain.Sales;
using Talretor.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Talretor.Tablets.Database
{

    /// <summary>
    /// Each method makes its own separate database call and opens no transaction spanning another.
    /// A caller that combines several calls, such as logging, deleting and restoring stock, gets no
    /// atomicity across them.
    /// </summary>
    public class OrderDBA
    {
        /// <summary>
        /// Overwrites every listed column of the one row in dbo.Mesas whose nlinea matches,
        /// including NMesa, so the same statement can also put a line on another table. Codigo,
        /// Operador, Fecha and ReferenciaLinea keep their values. If no row has that nlinea,
        /// nothing changes and no error is raised.
        /// </summary>
        private const string UpdateOrderLineQuery = @"
            UPDATE M SET
                M.NMesa = @TableId,
                M.Cantidad = @Quantity,
                M.Descripcion = @Description, 
                M.Punitario = @UnitPrice,
                M.Precio = @Price,
                M.Grupo = @Group,
                M.Calificador1 = @Calificator1,
                M.Calificador2 = @Calificator2,
                M.Calificador3 = @Calificator3,
                M.Calificador4 = @Calificator4,
                M.Calificador5 = @Calificator5,
                M.Cocina = @Kitchen,
                M.Impreso = @Printed,
                M.CantidadPedida = @AskedQuantity
            FROM dbo.Mesas AS M
            WHERE M.nlinea = @LineId
        ";

        private const string InsertOrderLineQuery = @"
            INSERT INTO dbo.Mesas(
                NMESA,
                Caja,
                Codigo,
                Descripcion,
                Cantidad,
                Punitario,
                Precio,
                Grupo, 
                LugarPreparacion,
                CodigoFamilia,
                Operador,
                Fecha,
                Hora,
                Norden,
                Impreso,
                Cocina,
                Calificador1,
                Calificador2,
                Calificador3,
                Calificador4,
                Calificador5,
                Puntos,
                AceleraBorrado,
                Casa,
                Loca,
                TipoArticulo,
                IvaArticulo,
                ReferenciaLinea
            ) VALUES(
                @TableId,
                @CommanderId,
                @ProductId,
                @ProductDescription,
                @Quantity,
                @UnitPrice,
                @Price,
                @GroupId,
                @MakingPlaces,
                @FamilyId,
                @Operator,
                CAST(@InsertDate AS DATE),
                @InsertDate,
                @TicketId,
                @Printed,
                @Kitchen,
                @Calificator1,
                @Calificator2,
                @Calificator3,
                @Calificator4,
                @Calificator5,
                @Points,
                0,
                0,
                0,
                @ProductType,
                @VAT,
                @ReferenceId
            )";

        /// <summary>
        /// Sets the diner count on the table's row in dbo.Defmesas. CloseSaleQuery later copies
        /// this same Comensales value into the print order, so it has to be set before the sale
        /// closes for the ticket to carry it.
        /// </summary>
        private const string UpdateTableDinnersQuery = @"
            UPDATE dbo.Defmesas
            SET Comensales = @Dinners
            WHERE nMesa = @TableId;
        ";

        /// <summary>
        /// Stores the client code on the table row as given. CloseSale passes its own client in its
        /// own parameter and does not read this column.
        /// </summary>
        private const string UpdateTableClientQuery = @"
        UPDATE dbo.Defmesas
        SET Cliente = @ClientId
        WHERE nMesa = @TableId";

        /// <summary>
        /// Queues a print order for the table with Impreso = 0, the same starting flag
        /// CloseSaleQuery writes. Tipo comes from the caller here, whereas CloseSaleQuery always
        /// writes 2.
        /// </summary>
        private const string InsertPrintCommandQuery = @"
        INSERT INTO dbo.OrdenesImpresion(
            NMesa,
            Tipo,
            Caja,
            Impreso
        ) VALUES(
            @TableId,
            @Type,
            @RegisterId,
            0
        );";

        /// <summary>
        /// Records a closed sale as a print order row with Tipo fixed at 2 and Impreso 0. Payment
        /// data arrives in one of three forms, depending on how CloseSale filled the parameters:
        /// one method in FormaPago, two method/amount pairs, or the per-diner list in Clientes.
        /// Comensales is not a parameter: the subquery copies the table's current diner count from
        /// dbo.Defmesas at insert time, and yields NULL if the table has no row there.
        /// </summary>
        private const string CloseSaleQuery = @"
        INSERT INTO dbo.OrdenesImpresion(
            NMesa,
            Tipo,
            Caja,
            Impreso,
            FormaPago,
            Descuento,
            FormaPago1,
            Importe1,
            FormaPago2,
            Importe2,
            TipoDocumento,
            Lineas,
            Clientes,
            Cliente,
            ModificadorImpresion,
            ModificadorImpresionCantidad,
            Bote,
            Comensales
        ) VALUES(
            @TableId,
            2,
            @RegisterId,
            0,
            @PaymentWay,
            @Discount,
            @PaymentWay1,
            @Amount1,
            @PaymentWay2,
            @Amount2,
            @DocType,
            @Lines,
            @Dinners,
            @ClientId,
            @PrintingModifier,
            @PrintingModifierQuantity,
            @Tin,
            (SELECT Comensales FROM dbo.Defmesas WHERE NMESA = @TableId)
        )";

        /// <summary>
        /// Claims the table by writing the operator into OperadorBloqueo with no check on the
        /// current value. A second OpenTable by another operator therefore takes over the lock
        /// instead of failing.
        /// </summary>
        private const string OpenTableQuery = @"
        UPDATE dbo.Defmesas
        SET 
            OperadorBloqueo = @Operator
        WHERE NMESA = @TableId";

        /// <summary>
        /// Blanks OperadorBloqueo only while it still holds the same operator, so a call from
        /// anyone else matches no row and leaves the lock in place. Example: table 7 is locked by
        /// operator 3; CloseTable(7, "5") updates nothing, and CloseTable(7, "3") clears it.
        /// </summary>
        private const string CloseTableQuery = @"
        UPDATE dbo.Defmesas
        SET 
            OperadorBloqueo = ''
        WHERE NMESA = @TableId
            AND OperadorBloqueo = @Operator
        ";

        /// <summary>
        /// Resets AvisoCartaOnline to a fixed value for one table with no other condition. Repeated
        /// calls have the same effect as one.
        /// </summary>
        private const string MarkNotificationQuery = @"
        UPDATE dbo.Defmesas
        SET AvisoCartaOnline = '00000000'
        WHERE NMESA = @TableId
        ";

        private const string OrderLineView = @"
        SELECT 
            Nlinea AS LineId,
            nMesa AS TableId,
            Codigo AS ProductId,
            Descripcion AS ProductDescription,
            Cantidad AS Quantity,
            Punitario AS UnitPrice,
            Precio AS Price,
            Grupo AS GroupId,
            Impreso AS LinePrinted,
            Cocina AS LineKitchen,
            Calificador1 AS Calificator1,
            Calificador2 AS Calificator2,
            Calificador3 AS Calificator3,
            Calificador4 AS Calificator4,
            Calificador5 AS Calificator5,
            TipoArticulo AS ProductType,
            ReferenciaLinea AS ReferenceId,
            CantidadPedida AS AskedQuantity
        FROM dbo.Mesas AS M";

        private const string GetOrderLineQuery = @"
             WITH CTE AS (
            
        SELECT 
            Nlinea AS LineId,
            nMesa AS TableId,
            Codigo AS ProductId,
            Descripcion AS ProductDescription,
            Cantidad AS Quantity,
            Punitario AS UnitPrice,
            Precio AS Price,
            Grupo AS GroupId,
            Impreso AS LinePrinted,
            Cocina AS LineKitchen,
            Calificador1 AS Calificator1,
            Calificador2 AS Calificator2,
            Calificador3 AS Calificator3,
            Calificador4 AS Calificator4,
            Calificador5 AS Calificator5,
            TipoArticulo AS ProductType,
            ReferenciaLinea AS ReferenceId,
            CantidadPedida AS AskedQuantity
        FROM dbo.Mesas AS C
            WHERE Nlinea = @Id
            UNION ALL
            
        SELECT 
            Nlinea AS LineId,
            nMesa AS TableId,
            Codigo AS ProductId,
            Descripcion AS ProductDescription,
            Cantidad AS Quantity,
            Punitario AS UnitPrice,
            Precio AS Price,
            Grupo AS GroupId,
            Impreso AS LinePrinted,
            Cocina AS LineKitchen,
            Calificador1 AS Calificator1,
            Calificador2 AS Calificator2,
            Calificador3 AS Calificator3,
            Calificador4 AS Calificator4,
            Calificador5 AS Calificator5,
            TipoArticulo AS ProductType,
            ReferenciaLinea AS ReferenceId,
            CantidadPedida AS AskedQuantity
        FROM dbo.Mesas AS A
                INNER JOIN CTE AS B
                    ON B.LineId = A.ReferenciaLinea
            )
            SELECT *
            FROM dbo.Mesas WHERE Nlinea IN(
                SELECT LineId 
                FROM CTE
            )";

        /// <summary>
        /// Removes exactly one row by line number. Rows whose ReferenciaLinea points at it are not
        /// touched by this statement.
        /// </summary>
        private const string DeleteOrderLineQuery = @"
             DELETE FROM dbo.Mesas WHERE NLinea = @LineId
        ";

        private const string UpdateProductStockQuery = @"
            UPDATE dbo.MaestroArticulos 
            SET StockActualDia = StockActualDia + @Difference
            WHERE Codigo = @ProductId AND StockDia > 0
        ";

        private const string AddLogLineQuery = @"
        INSERT INTO dbo.Anulaciones
            (
            Fecha,
            Hora,
            Camarero,
            LugarServicio,
            nMesa,
            Z,
            Descripcion,
            Cantidad,
            Pvp,
            ImpresoLugar,
            Impreso,
            Familia,
            Caja
            )
        SELECT
            CAST(@Now AS DATE),
            @Now,
            (SELECT Nombre
            FROM dbo.Operadores
            WHERE Codigo = @OperatorId),
            M.LugarPreparacion,
            @TableId,
            0,
            @Description,
            @Quantity,
            @Price,
            M.Cocina,
            M.Impreso,
            (SELECT Descripcion
            FROM dbo.MaestroFamilia
            WHERE Codigo = M.CodigoFamilia),
            @RegisterId
        FROM dbo.Mesas AS M
        WHERE
            M.nlinea = @LineId";

        /// <summary>
        /// Used only by the methods that call stored procedures with table-valued or output
        /// parameters. Each such call opens and disposes its own SqlConnection from this string.
        /// </summary>
        private string ConnectionString { get; set; }

        /// <summary>
        /// Runs the inline queries through its Execute and Read calls. This class never disposes
        /// it, so its lifetime belongs to whoever passed it in.
        /// </summary>
        private SQLServerConnection Connection { get; set; }

        /// <summary>
        /// Builds a SQL Server authentication string by joining host, database, user and password
        /// in that fixed order. Both arguments are checked for null before they are used.
        /// </summary>
        public OrderDBA(SQLServerCredentials credentials, SQLServerConnection connection)
        {
            Guard.AgainstNull(credentials, "credentials");
            Guard.AgainstNull(connection, "connection");

            ConnectionString = string.Concat(
                "Server=", credentials.Host, ";",
                "Database=", credentials.DatabaseName, ";",
                "User Id=", credentials.Username, ";",
                "Password=", credentials.Password, ";"
            );
            Connection = connection;
        }

        /// <summary>
        /// Inserts many new lines in one round trip through dbo.InsertLines. insertDate is taken
        /// once before the loop, so every line of one call shares the same timestamp. LineId and
        /// AuxId are sent as null, TicketId as 0, Printed and Kitchen as false, and Points as 0. An
        /// empty list still calls the procedure, with an empty table.
        /// </summary>
        public void NewTicketLines(List<OrderLine> lines)
        {
            var insertDate = DateTime.Now;

            using (var con = new SqlConnection(ConnectionString))
            {
                using (var com = new SqlCommand("dbo.InsertLines", con))
                {
                    using (var table = new DataTable())
                    {
                        // Table-valued parameters are matched to dbo.TicketLine by column
                        // position, not by name. This column order and the row arrays below must
                        // stay aligned with the type.
                        table.Columns.Add("LineId", typeof(int));
                        table.Columns.Add("TableId", typeof(int));
                        table.Columns.Add("CommanderId", typeof(int));
                        table.Columns.Add("ProductId", typeof(string));
                        table.Columns.Add("ProductDescription", typeof(string));
                        table.Columns.Add("Quantity", typeof(double));
                        table.Columns.Add("UnitPrice", typeof(double));
                        table.Columns.Add("Price", typeof(double));
                        table.Columns.Add("GroupId", typeof(string));
                        table.Columns.Add("MakingPlaces", typeof(string));
                        table.Columns.Add("FamilyId", typeof(string));
                        table.Columns.Add("Operator", typeof(string));
                        table.Columns.Add("InsertDate", typeof(DateTime));
                        table.Columns.Add("TicketId", typeof(string));
                        table.Columns.Add("Printed", typeof(bool));
                        table.Columns.Add("Kitchen", typeof(bool));
                        table.Columns.Add("Calificator1", typeof(int));
                        table.Columns.Add("Calificator2", typeof(int));
                        table.Columns.Add("Calificator3", typeof(int));
                        table.Columns.Add("Calificator4", typeof(int));
                        table.Columns.Add("Calificator5", typeof(int));
                        table.Columns.Add("Points", typeof(int));
                        table.Columns.Add("ProductType", typeof(string));
                        table.Columns.Add("VAT", typeof(double));
                        table.Columns.Add("ReferenceId", typeof(int));
                        table.Columns.Add("AuxId", typeof(int));
                        foreach (var line in lines)
                        {
                            // Reads five calificator slots by index, so line.Calificators must
                            // hold at least five entries. A shorter collection throws while the
                            // table is being built, before anything reaches the database.
                            table.Rows.Add(new object[]
                            {
                                null,
                                line.TableId,
                                line.CommanderId,
                                line.ProductId,
                                line.ProductDescription,
                                line.Quantity,
                                line.UnitPrice,
                                line.Price,
                                line.Group,
                                line.MakingPlaces,
                                line.FamilyId,
                                line.Operator,
                                insertDate,
                                0,
                                false,
                                false,
                                line.Calificators[0],
                                line.Calificators[1],
                                line.Calificators[2],
                                line.Calificators[3],
                                line.Calificators[4],
                                0,
                                line.Type,
                                line.Vat,
                                line.ReferenceId,
                                null
                            });
                        }
                        com.CommandType = CommandType.StoredProcedure;
                        // Structured type plus TypeName makes SQL Server read the DataTable as the
                        // user-defined table type dbo.TicketLine.
                        var param = com.Parameters.AddWithValue("@lines", table);
                        param.SqlDbType = SqlDbType.Structured;
                        param.TypeName = "dbo.TicketLine";
                        // The connection opens only after the table is fully built, so it stays
                        // open just for the procedure call.
                        con.Open();
                        com.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes several lines by id through dbo.DeleteTicketLines, passing the ids as a
        /// one-column dbo.IntegerList along with the commander and operator. A duplicated id in the
        /// array becomes a duplicate row in the table.
        /// </summary>
        public void DeleteTicketLines(int[] lines, int commanderId, int operatorId)
        {
            using (var con = new SqlConnection(ConnectionString))
            {
                using (var com = new SqlCommand("dbo.DeleteTicketLines", con))
                {
                    using (var table = new DataTable())
                    {
                        // Positional match to dbo.IntegerList: one int column per row.
                        table.Columns.Add("IntValue", typeof(int));
                        foreach (var line in lines)
                        {
                            table.Rows.Add(new object[] { line });
                        }
                        com.CommandType = CommandType.StoredProcedure;
                        com.Parameters.AddWithValue("@CommanderId", commanderId);
                        com.Parameters.AddWithValue("@OperatorId", operatorId);
                        var param = com.Parameters.AddWithValue("@LineIds", table);
                        param.SqlDbType = SqlDbType.Structured;
                        param.TypeName = "dbo.IntegerList";
                        con.Open();
                        com.ExecuteNonQuery();
                        con.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same dbo.TicketLine layout as NewTicketLines, but each row carries the existing
        /// line.Id and the line's current Printed and Kitchen flags. InsertDate and AuxId are sent
        /// as null and TicketId as 0, so the rows bring no new insertion time.
        /// </summary>
        public void UpdateTicketLines(List<OrderLine> lines)
        {
            using (var con = new SqlConnection(ConnectionString))
            {
                using (var com = new SqlCommand("dbo.UpdateLines", con))
                {
                    using (var table = new DataTable())
                    {
                        table.Columns.Add("LineId", typeof(int));
                        table.Columns.Add("TableId", typeof(int));
                        table.Columns.Add("CommanderId", typeof(int));
                        table.Columns.Add("ProductId", typeof(string));
                        table.Columns.Add("ProductDescription", typeof(string));
                        table.Columns.Add("Quantity", typeof(double));
                        table.Columns.Add("UnitPrice", typeof(double));
                        table.Columns.Add("Price", typeof(double));
                        table.Columns.Add("GroupId", typeof(string));
                        table.Columns.Add("MakingPlaces", typeof(string));
                        table.Columns.Add("FamilyId", typeof(string));
                        table.Columns.Add("Operator", typeof(string));
                        table.Columns.Add("InsertDate", typeof(DateTime));
                        table.Columns.Add("TicketId", typeof(string));
                        table.Columns.Add("Printed", typeof(bool));
                        table.Columns.Add("Kitchen", typeof(bool));
                        table.Columns.Add("Calificator1", typeof(int));
                        table.Columns.Add("Calificator2", typeof(int));
                        table.Columns.Add("Calificator3", typeof(int));
                        table.Columns.Add("Calificator4", typeof(int));
                        table.Columns.Add("Calificator5", typeof(int));
                        table.Columns.Add("Points", typeof(int));
                        table.Columns.Add("ProductType", typeof(string));
                        table.Columns.Add("VAT", typeof(double));
                        table.Columns.Add("ReferenceId", typeof(int));
                        table.Columns.Add("AuxId", typeof(int));
                        foreach (var line in lines)
                        {
                            // Same five-slot requirement on line.Calificators as in
                            // NewTicketLines; column positions must match dbo.TicketLine.
                            table.Rows.Add(new object[]
                            {
                                line.Id,
                                line.TableId,
                                line.CommanderId,
                                line.ProductId,
                                line.ProductDescription,
                                line.Quantity,
                                line.UnitPrice,
                                line.Price,
                                line.Group,
                                line.MakingPlaces,
                                line.FamilyId,
                                line.Operator,
                                null,
                                0,
                                line.Printed,
                                line.Kitchen,
                                line.Calificators[0],
                                line.Calificators[1],
                                line.Calificators[2],
                                line.Calificators[3],
                                line.Calificators[4],
                                0,
                                line.Type,
                                line.Vat,
                                line.ReferenceId,
                                null
                            });
                        }
                        com.CommandType = CommandType.StoredProcedure;
                        var param = com.Parameters.AddWithValue("@Lines", table);
                        param.SqlDbType = SqlDbType.Structured;
                        param.TypeName = "dbo.TicketLine";
                        con.Open();
                        com.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Edits one line through UpdateOrderLineQuery on the shared connection. Every listed
        /// column is replaced, so the line has to carry its full current state, not just the
        /// changed fields. Calificators needs five entries.
        /// </summary>
        public void UpdateOrderLine(OrderLine line)
        {
            var parameters = new SQLServerParameters();
            parameters.AddParameter("LineId", line.Id);
            parameters.AddParameter("TableId", line.TableId);
            parameters.AddParameter("Description", line.ProductDescription);
            parameters.AddParameter("Quantity", line.Quantity);
            parameters.AddParameter("UnitPrice", line.UnitPrice);
            parameters.AddParameter("Price", line.Price);
            parameters.AddParameter("Group", line.Group);
            parameters.AddParameter("Calificator1", line.Calificators[0]);
            parameters.AddParameter("Calificator2", line.Calificators[1]);
            parameters.AddParameter("Calificator3", line.Calificators[2]);
            parameters.AddParameter("Calificator4", line.Calificators[3]);
            parameters.AddParameter("Calificator5", line.Calificators[4]);
            parameters.AddParameter("Kitchen", line.Kitchen);
            parameters.AddParameter("Printed", line.Printed);
            parameters.AddParameter("AskedQuantity", line.AskedQuantity);
            Connection.Execute(UpdateOrderLineQuery, parameters);
        }

        /// <summary>
        /// Sends id/quantity pairs as dbo.DemandLine to dbo.MoveTicketLines, along with the target
        /// table and the operator. The operator is passed as a string here, while DemandLines and
        /// AskNextDishes pass an int.
        /// </summary>
        public void MoveLines(List<DemandLine> lines, int tableId, string operatorId)
        {
            using (var con = new SqlConnection(ConnectionString))
            {
                using (var com = new SqlCommand("dbo.MoveTicketLines", con))
                {
                    using (var table = new DataTable())
                    {
                        table.Columns.Add("LineId", typeof(int));
                        table.Columns.Add("Quantity", typeof(double));
                        foreach (var line in lines)
                        {
                            table.Rows.Add(new object[] { line.Id, line.Quantity });
                        }
                        com.CommandType = CommandType.StoredProcedure;
                        com.Parameters.AddWithValue("@TargetTableId", tableId);
                        com.Parameters.AddWithValue("@OperatorId", operatorId);
                        var param = com.Parameters.AddWithValue("@Lines", table);
                        param.SqlDbType = SqlDbType.Structured;
                        param.TypeName = "dbo.DemandLine";
                        con.Open();
                        com.ExecuteNonQuery();
                        con.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Passes origin and target table ids and the kitchen flag to dbo.MoveTicket, and hands the
        /// procedure's integer result back through status. The codes themselves are defined by the
        /// procedure.
        /// </summary>
        public void MoveTicket(int originId, int targetId, bool kitchen, out int status)
        {
            using (var con = new SqlConnection(ConnectionString))
            {
                using (var com = new SqlCommand("dbo.MoveTicket", con))
                {
                    com.CommandType = CommandType.StoredProcedure;
                    com.Parameters.AddWithValue("@OriginTableId", originId);
                    com.Parameters.AddWithValue("@TargetTableId", targetId);
                    com.Parameters.AddWithValue("@Kitchen", kitchen);
                    com.Parameters.Add("@Status", SqlDbType.Int).Direction = ParameterDirection.Output;
                    con.Open();
                    com.ExecuteNonQuery();
                    // The output parameter is filled only once ExecuteNonQuery has returned, so it
                    // is read after it. If the procedure leaves @Status NULL, Value is DBNull and
                    // Convert.ToInt32 throws InvalidCastException.
                    status = Convert.ToInt32(com.Parameters["@Status"].Value);
                    con.Close();
                }
            }
        }

        /// <summary>
        /// Runs dbo.PrintInKitchen for the table and operator, and returns 1 whenever the call
        /// completes. A database error surfaces as an exception, not as another return value.
        /// </summary>
        public int ToKitchen(int tableId, string operatorId)
        {
            using (var con = new SqlConnection(ConnectionString))
            {
                using (var com = new SqlCommand("dbo.PrintInKitchen", con))
                {
                    com.CommandType = CommandType.StoredProcedure;
                    com.Parameters.AddWithValue("@tableId", tableId);
                    com.Parameters.AddWithValue("@operator", operatorId);
                    con.Open();
                    com.ExecuteNonQuery();
                    con.Close();
                }
            }

            return 1;
        }

        /// <summary>
        /// Builds a reduced dbo.KitchenNotice table with no quantity, price, calificator, points or
        /// VAT columns. One insertDate is shared across all rows. LineId is null and TicketId 0 as
        /// in NewTicketLines, while Printed and Kitchen are taken from each line.
        /// </summary>
        public void InsertKitchenNotices(List<OrderLine> lines)
        {
            var insertDate = DateTime.Now;
            using (var con = new SqlConnection(ConnectionString))
            {
                using (var com = new SqlCommand("dbo.InsertKitchenNotices", con))
                {
                    using (var table = new DataTable())
                    {
                        // Fifteen columns matched by position to dbo.KitchenNotice; the row array
                        // below must keep this order.
                        table.Columns.Add("LineId", typeof(int));
                        table.Columns.Add("TableId", typeof(int));
                        table.Columns.Add("CommanderId", typeof(int));
                        table.Columns.Add("ProductId", typeof(string));
                        table.Columns.Add("ProductDescription", typeof(string));
                        table.Columns.Add("GroupId", typeof(string));
                        table.Columns.Add("MakingPlaces", typeof(string));
                        table.Columns.Add("FamilyId", typeof(string));
                        table.Columns.Add("Operator", typeof(string));
                        table.Columns.Add("InsertDate", typeof(DateTime));
                        table.Columns.Add("TicketId", typeof(string));
                        table.Columns.Add("Printed", typeof(bool));
                        table.Columns.Add("Kitchen", typeof(bool));
                        table.Columns.Add("ProductType", typeof(string));
                        table.Columns.Add("ReferenceId", typeof(int));
                        foreach (var line in lines)
                        {
                            table.Rows.Add(new object[]
                            {
                                null,
                                line.TableId,
                                line.CommanderId,
                                line.ProductId,
                                line.ProductDescription,
                                line.Group,
                                line.MakingPlaces,
                                line.FamilyId,
                                line.Operator,
                                insertDate,
                                0,
                                line.Printed,
                                line.Kitchen,
                                line.Type,
                                line.ReferenceId
                            });
                        }
                        com.CommandType = CommandType.StoredProcedure;
                        var param = com.Parameters.AddWithValue("@KitchenNotices", table);
                        param.SqlDbType = SqlDbType.Structured;
                        param.TypeName = "dbo.KitchenNotice";
                        con.Open();
                        com.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Writes the diner count for a table; CloseSaleQuery reads this value later when the sale
        /// closes.
        /// </summary>
        public void UpdateTableDinners(int tableId, int dinners)
        {
            var parameters = new SQLServerParameters();
            parameters.AddParameter("TableId", tableId);
            parameters.AddParameter("Dinners", dinners);
            Connection.Execute(UpdateTableDinnersQuery, parameters);
        }

        /// <summary>
        /// Stores the client code on the table's dbo.Defmesas row as given.
        /// </summary>
        public void UpdateTableClient(int tableId, string clientId)
        {
            var parameters = new SQLServerParameters();
            parameters.AddParameter("TableId", tableId);
            parameters.AddParameter("ClientId", clientId);
            Connection.Read(UpdateTableClientQuery, parameters);
        }

        /// <summary>
        /// Removes a table's lines in one call to dbo.DeleteTableLines, chosen by table id rather
        /// than by line ids as in DeleteTicketLines.
        /// </summary>
        public void DeleteTicket(int tableId, int commanderId, int operatorId)
        {
            using (var con = new SqlConnection(ConnectionString))
            {
                using (var com = new SqlCommand("dbo.DeleteTableLines", con))
                {
                    com.CommandType = CommandType.StoredProcedure;
                    com.Parameters.AddWithValue("@TableId", tableId);
                    com.Parameters.AddWithValue("@CommanderId", commanderId);
                    com.Parameters.AddWithValue("@OperatorId", operatorId);
                    con.Open();
                    com.ExecuteNonQuery();
                    con.Close();
                }
            }
        }

        /// <summary>
        /// Queues a print order of the given type for the table and register; the row starts with
        /// Impreso 0.
        /// </summary>
        public void InsertPrintCommand(int tableId, int type, int registerId)
        {
            var parameters = new SQLServerParameters();
            parameters.AddParameter("TableId", tableId);
            parameters.AddParameter("Type", type);
            parameters.AddParameter("RegisterId", registerId);
            Connection.Read(InsertPrintCommandQuery, parameters);
        }

        /// <summary>
        /// Passes id/quantity pairs to dbo.DemandLines using the same dbo.DemandLine type and
        /// column order as MoveLines and AskNextDishes. The commander and operator ids go in as
        /// separate parameters.
        /// </summary>
        public void DemandLines(List<DemandLine> lines, int commanderId, int operatorId)
        {
            using (var con = new SqlConnection(ConnectionString))
            {
                using (var com = new SqlCommand("dbo.DemandLines", con))
                {
                    using (var table = new DataTable())
                    {
                        table.Columns.Add("LineId", typeof(int));
                        table.Columns.Add("Quantity", typeof(double));
                        foreach (var line in lines)
                        {
                            table.Rows.Add(new object[] { line.Id, line.Quantity });
                        }
                        com.CommandType = CommandType.StoredProcedure;
                        com.Parameters.AddWithValue("@CommanderId", commanderId);
                        com.Parameters.AddWithValue("@OperatorId", operatorId);
                        var param = com.Parameters.AddWithValue("@Lines", table);
                        param.SqlDbType = SqlDbType.Structured;
                        param.TypeName = "dbo.DemandLine";
                        con.Open();
                        com.ExecuteNonQuery();
                        con.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Identical in shape to DemandLines; only the procedure, dbo.AskNextDishes, differs. The
        /// table still has to match dbo.DemandLine by position.
        /// </summary>
        public void AskNextDishes(List<DemandLine> lines, int commanderId, int operatorId)
        {
            using (var con = new SqlConnection(ConnectionString))
            {
                using (var com = new SqlCommand("dbo.AskNextDishes", con))
                {
                    using (var table = new DataTable())
                    {
                        table.Columns.Add("LineId", typeof(int));
                        table.Columns.Add("Quantity", typeof(double));
                        foreach (var line in lines)
                        {
                            table.Rows.Add(new object[] { line.Id, line.Quantity });
                        }
                        com.CommandType = CommandType.StoredProcedure;
                        com.Parameters.AddWithValue("@CommanderId", commanderId);
                        com.Parameters.AddWithValue("@OperatorId", operatorId);
                        var param = com.Parameters.AddWithValue("@Lines", table);
                        param.SqlDbType = SqlDbType.Structured;
                        param.TypeName = "dbo.DemandLine";
                        con.Open();
                        com.ExecuteNonQuery();
                        con.Close();
                    }
                }
            }
        }

        public void CloseSale(SaleClosing closing)
        {
            var parameters = new SQLServerParameters();
            parameters.AddParameter("TableId", closing.TableId);
            parameters.AddParameter("RegisterId", closing.RegisterId);
            parameters.AddParameter("Discount", closing.Discount);
            parameters.AddParameter("Tin", closing.Tin);
            parameters.AddParameter("DocType", closing.DocumentType);
            parameters.AddParameter("Lines", string.Join(",", closing.LineSelections
                .Select(line => string.Format("{0}#{1}", line.Id, line.Quantity))));
            // Defaults for the single-diner columns. They are sent unchanged whenever the count is
            // not one, including zero diners, which also takes the else branch and yields an empty
            // Dinners string.
            var paymentWay = "XXX";
            var paymentWay1 = "CON";
            var paymentWay2 = "CON";
            var amount1 = 0.0;
            var amount2 = 0.0;
            var clientId = "0";
            var dinners = string.Empty;
            var printingModifier = string.Empty;
            var printingModifierQuantity = 0;
            if (closing.Dinners.Count == 1)
            {
                var dinner = closing.Dinners.First();
                // A missing client becomes the string "0". In the multi-diner list, a null
                // ClientId instead formats as an empty field.
                clientId = dinner.ClientId == null ? "0" : dinner.ClientId;
                printingModifier = dinner.PrintingModifierSelection.PrintingModifierId;
                printingModifierQuantity = dinner.PrintingModifierSelection.Quantity;
                // Payments[0] is read before the count is checked, so at least one payment is
                // required. With one payment, only its method goes to FormaPago and both amounts
                // stay 0.0. With two or more, the first two fill the pair columns, FormaPago keeps
                // its default, and any further payment is not sent.
                var payment1 = dinner.Payments[0];
                if (dinner.Payments.Count == 1)
                {
                    paymentWay = payment1.Method;
                }
                else
                {
                    var payment2 = dinner.Payments[1];
                    paymentWay1 = payment1.Method;
                    amount1 = payment1.Amount;
                    paymentWay2 = payment2.Method;
                    amount2 = payment2.Amount;
                }
            }
            else
            {
                // Only each diner's first payment is encoded, as
                // amount#client#quantity#modifier#method. Example: a diner paying 10.5 by CON,
                // client 7, modifier M with quantity 1 gives "10.5#7#1#M#CON". The diner items are
                // then joined with commas.
                dinners = string.Join(",", closing.Dinners
                    .Select(dinner => 
                    {
                        var payment = dinner.Payments[0];
                        var printing = dinner.PrintingModifierSelection;
                        return string.Format("{0}#{1}#{2}#{3}#{4}", payment.Amount, dinner.ClientId, printing.Quantity, printing.PrintingModifierId, payment.Method);
                    })
                );
            }
            // All nine values are added whichever branch ran, because CloseSaleQuery references
            // every one of them.
            parameters.AddParameter("PaymentWay", paymentWay);
            parameters.AddParameter("PaymentWay1", paymentWay1);
            parameters.AddParameter("PaymentWay2", paymentWay2);
            parameters.AddParameter("Amount1", amount1);
            parameters.AddParameter("Amount2", amount2);
            parameters.AddParameter("ClientId", clientId);
            parameters.AddParameter("Dinners", dinners);
            parameters.AddParameter("PrintingModifier", printingModifier);
            parameters.AddParameter("PrintingModifierQuantity", printingModifierQuantity);
            Connection.Execute(CloseSaleQuery, parameters);
        }

        /// <summary>
        /// Writes the operator into the table's lock column, replacing any existing holder.
        /// </summary>
        public void OpenTable(int tableId, string operatorId)
        {
            var parameters = new SQLServerParameters();
            parameters.AddParameter("TableId", tableId);
            parameters.AddParameter("Operator", operatorId);
            Connection.Execute(OpenTableQuery, parameters);
        }

        /// <summary>
        /// Clears the lock only if this operator still holds it; otherwise the call changes nothing
        /// and raises no error.
        /// </summary>
        public void CloseTable(int tableId, string operatorId)
        {
            var parameters = new SQLServerParameters();
            parameters.AddParameter("TableId", tableId);
            parameters.AddParameter("Operator", operatorId);
            Connection.Execute(CloseTableQuery, parameters);
        }

        /// <summary>
        /// Resets the table's AvisoCartaOnline value; it is safe to repeat.
        /// </summary>
        public void MarkNotification(int tableId)
        {
            var parameters = new SQLServerParameters();
            parameters.AddParameter("TableId", tableId);
            Connection.Execute(MarkNotificationQuery, parameters);
        }

        /// <summary>
        /// Returns the rows that GetOrderLineQuery produces for this line id, as a DataTable from
        /// the shared connection.
        /// </summary>
        public DataTable GetOrderLine(int lineId)
        {
            var parameters = new SQLServerParameters();
            parameters.AddParameter("Id", lineId);
            return Connection.Read(GetOrderLineQuery, parameters);
        }

        /// <summary>
        /// Deletes one row by line number. When a cancellation is being logged, AddLogLine has to
        /// run first, because its query reads this same row.
        /// </summary>
        public void DeleteOrderLine(int lineId)
        {
            var parameters = new SQLServerParameters();
            parameters.AddParameter("LineId", lineId);
            Connection.Read(DeleteOrderLineQuery, parameters);
        }

        /// <summary>
        /// Adjusts today's stock by difference: negative lowers it, positive raises it. productId
        /// is compared with Codigo, and only products with StockDia above zero change.
        /// </summary>
        public void UpdateProductStock(int productId, double difference)
        {
            var parameters = new SQLServerParameters();
            parameters.AddParameter("ProductId", productId);
            parameters.AddParameter("Difference", difference);
            Connection.Read(UpdateProductStockQuery, parameters);
        }

        /// <summary>
        /// Logs the old quantity and price in every case. For an edit, the description records the
        /// change: "Beer", 2 at 3 changed to 1 at 1.5 gives "*** CAMBIO Beer 2 X 3 &gt; 1 X 1.5".
        /// Other types log the plain description.
        /// </summary>
        public void AddLogLine(LogLine line, string operatorId, string registerId)
        {
            var parameters = new SQLServerParameters();
            // One timestamp feeds both Fecha (date part via CAST) and Hora, so the two columns
            // always agree.
            parameters.AddParameter("Now", DateTime.Now);
            parameters.AddParameter("LineId", line.LineId);
            parameters.AddParameter("TableId", line.TableId);
            parameters.AddParameter("Quantity", line.OldQuantity);
            parameters.AddParameter("Price", line.OldPrice);
            parameters.AddParameter("OperatorId", operatorId);
            parameters.AddParameter("RegisterId", registerId);
            if(line.Type == LogLine.Types.Edit) {
                var description = string.Format("*** CAMBIO {0} {1} X {2} > {3} X {4}",
                    line.Description, line.OldQuantity, line.OldPrice, line.NewQuantity, line.NewPrice);
                parameters.AddParameter("Description", description);
            }
            else
            {
                parameters.AddParameter("Description", line.Description);
            }
            Connection.Execute(AddLogLineQuery, parameters);

        }

    }
}
