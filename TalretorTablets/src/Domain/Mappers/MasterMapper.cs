/*
 * Converts query results into domain objects by reading named columns with direct casts. Any
 * column of another type, or DBNull in a column that is not checked, throws InvalidCastException.
 * For joined results, such as tables with their lines or calificator groups with their
 * calificators, a new parent starts whenever the key changes from the previous row. Those rows
 * must therefore arrive grouped by that key. MapTables does a second pass to nest sublines under
 * their parents. MapSchedule fills a fixed day and half-hour grid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Talretor.Tablets.Model;
using Talretor.Tablets.Domain.Reserves;
using Talretor.Tablets.Model.Hotel;

namespace Talretor.Tablets.Domain.Mappers
{
    public class MasterMapper
    {             
        public IEnumerable<Operator> MapOperators(DataTable datatable)
        {
            var operators = new List<Operator>();
            foreach (DataRow row in datatable.Rows)
            {
                var @operator = new Operator();
                @operator.Id = (string) row["Id"];
                @operator.Name = (string) row["Name"];
                @operator.WebPassword = (string) row["WebPassword"];
                @operator.Active = (bool) row["Active"];
                @operator.GroupId = (string) row["GroupId"];
                operators.Add(@operator);
            }
            return operators;
        }

        /// <summary>
        /// The group's Description comes from the Name column.
        /// </summary>
        public List<Group> MapGroups(DataTable datatable)
        {
            var groups = new List<Group>();
            foreach (DataRow row in datatable.Rows)
            {
                var group = new Group();
                group.Id = (string)row["Id"];
                group.Description = (string)row["Name"];
                group.Color = (string)row["Color"];
                groups.Add(group);
            }
            return groups;
        }

        public List<ServicePlace> MapServicePlaces(DataTable placeTable)
        {
            var places = new List<ServicePlace>();
            foreach (DataRow row in placeTable.Rows)
            {
                var place = MapServicePlace(row);
                places.Add(place);
            }
            return places;
        }

        public ServicePlace MapServicePlace(DataRow row)
        {
            return new ServicePlace
            {
                Id = (string) row["Id"],
                Name = (string) row["Name"],
                BackgroundColor = (string) row["BackgroundColor"],
                PriceId = (string) row["PriceId"],
                AskDinners = (bool)row["AskDinners"],
                DefaultDocType = (string) row["DefaultDocType"],
                TPV = (string) row["TPV"],
            };
        }

        /// <summary>
        /// Each row holds one table's columns plus at most one of its lines. A table without lines
        /// has a null LineId. For example, TableIds 4, 4, 5 give two tables. If rows for table 4
        /// were split by another table, two separate Table objects for 4 would be produced.
        /// </summary>
        public List<Table> MapTables(DataTable datatable)
        {
            var tables = new List<Table>();
            var lineDict = new Dictionary<int, OrderLine>();
            Table lastTable = null;
            foreach (DataRow row in datatable.Rows)
            {                
                int tableId = (int)row["TableId"];
                if (lastTable == null || lastTable.Id != tableId)
                {
                    lastTable = MapTable(row);
                    tables.Add(lastTable);
                }
                if (row["LineId"] != DBNull.Value)
                {
                    var line = MapOrderLine(row);
                    // Only top-level lines, with ReferenceId 0, go onto the table directly. Every
                    // line, top-level or not, is kept for the parent-linking pass.
                    if (line.ReferenceId == 0)
                        lastTable.AddLine(line);
                    // A repeated LineId throws ArgumentException from Dictionary.Add.
                    lineDict.Add(line.Id, line);
                }
            }

            // Iteramos la lista de lineas para añadir los hijos a los padres.
            // Antes no podiamos saber si una línea de la misma mesa había sido añadida a la
            // lista 'tables' o no, y no sabíamos si una línea tenia referencia o no. Así se
            // simplifica el tema.
            foreach (var line in lineDict.Values)
            {
                OrderLine parentLine;
                if (lineDict.TryGetValue(line.ReferenceId, out parentLine))
                {
                    parentLine.AddSubline(line);
                }
            }

            return tables;
        }

        public Table MapTable(DataRow row)
        {            
            // Fills the table's own columns first, then adds the optional client and next
            // reservation.
            Table table = MapTableDef(row);
            var clientId = row["ClientId"];
            if (clientId != DBNull.Value)
            {
                var client = new Client();
                client.Id = (string)clientId;
                client.DNI = (string)row["ClientDni"];
                client.Name = (string)row["ClientName"];
                // Client id "0" means no client, but ClientDni and ClientName are still cast and
                // must be strings.
                if (!client.Id.Equals("0"))
                    table.Client = client;
            }
            if (!row.IsNull("ReserveId"))
            {
                table.NextReserve = new Reserve
                {
                    Id = (int)row["ReserveId"],
                    ClientName = (string)row["ReserveClient"],
                    Date = (DateTime)row["ReserveDate"],
                    Diners = (int)(float)row["ReserveDiners"]
                };
            }
            return table;
        }

        public Table MapTableDef(DataRow row)
        {
            Table table = new Table();
            table.Id = (int)row["TableId"];
            table.PlaceId = (string)row["ServicePlaceId"];
            table.Description = (string)row["TableDescription"];
            table.Printed = (bool)row["TablePrinted"];
            table.MarkedForPrinting = (bool)row["MarkedForPrinting"];
            // Dinners is unboxed as short, so the column must hold that exact type.
            table.Dinners = (short)row["Dinners"];
            table.IsOpen = (bool)row["TableIsOpen"];
            // Convert.ToInt32 rounds to the nearest integer, with halves going to even. For
            // example, 2.5 gives 2 and 3.5 gives 4.
            table.Order = Convert.ToInt32((double)row["TableOrder"]);
            table.BlockOperator = (string)row["BlockOperator"];
            // Any non-zero OrderId marks the table as sent to the kitchen.
            table.Kitchen = (int)row["OrderId"] != 0;
            var menusString = (string)row["MenuNotification"];
            // Each '1' at zero-based position i adds notification i+1, and other characters are
            // ignored. For example, "0101" adds notifications 2 and 4.
            for (int i = 0; i < menusString.Length; i++)
            {
                if (menusString[i] == '1')
                {
                    table.AddNotification(i + 1);
                }
            }
            return table;
        }

        public OrderLine MapOrderLine(DataRow row)
        {
            OrderLine orderLine = new OrderLine();
            orderLine.Id = (int)row["LineId"];
            orderLine.ProductId = (string)row["ProductId"];
            orderLine.ProductDescription = (string)row["ProductDescription"];
            orderLine.Quantity = (double)row["Quantity"];
            orderLine.UnitPrice = (double)row["UnitPrice"];
            orderLine.Price = (double)row["Price"];
            orderLine.Group = (string)row["GroupId"];
            orderLine.Printed = (bool)row["LinePrinted"];
            orderLine.Kitchen = (bool)row["LineKitchen"];
            orderLine.Type = (string)row["ProductType"];

            List<int?> calificators = new List<int?>();
            // Reads Calificator1 to Calificator5 in order and stops at the first 0. For example,
            // 4, 9, 0, 7, 0 gives [4, 9]. With none, Calificators keeps the OrderLine default.
            for (int i = 1; i <= 5; i++)
            {
                int calificator = (int)row[string.Format("Calificator{0}", i)];
                if (calificator == 0)
                    break;
                calificators.Add(calificator);
            }
            if (calificators.Count > 0)
                orderLine.Calificators = calificators;
            // ReferenceId 0 marks a top-level line, which MapTables relies on.
            orderLine.ReferenceId = (int)row["ReferenceId"];
            orderLine.AskedQuantity = (double)row["AskedQuantity"];
            return orderLine;
        }

        public Dictionary<int, int>[,] MapSchedule(DataTable datatable)
        {
            // Seven days by 48 half-hour slots. Cells with no rows stay null.
            var schedule = new Dictionary<int, int>[7, 48];
            foreach (DataRow row in datatable.Rows)
            {
                // Day is 1-based in the data. Values outside 1 to 7 throw
                // IndexOutOfRangeException.
                int day = (int)row["Day"] - 1;
                var range = ((string)row["StartTime"]).Split(':');
                int hour = Int32.Parse(range[0]);
                int minutes = Int32.Parse(range[1]);
                // Any non-zero minutes select the second half-hour. For example, "13:00" maps to
                // 26, while "13:30" and "13:15" both map to 27.
                int index = hour * 2 + (minutes == 0 ? 0 : 1);
                var dict = schedule[day, index];
                if (dict == null)
                {
                    dict = new Dictionary<int, int>();
                    schedule[day, index] = dict;
                }
                int priceId = (int)row["PriceId"];
                int priceSlot = (int)row["PriceSlot"];
                // A PriceId repeated within the same day and slot throws ArgumentException.
                dict.Add(priceId, priceSlot);
            }
            return schedule;
        }

        /// <summary>
        /// Groups rows the same way as MapTables, so they must be ordered by GroupId. A group whose
        /// row has a null CalificatorId gets no calificator from that row.
        /// </summary>
        public List<CalificatorGroup> MapCalificatorGroups(DataTable table)
        {
            var groups = new List<CalificatorGroup>();
            CalificatorGroup lastGroup = null;
            foreach (DataRow row in table.Rows)
            {
                int groupId = (int)row["GroupId"];
                if (lastGroup == null || lastGroup.Id != groupId)
                {
                    lastGroup = MapCalificatorGroup(row);
                    groups.Add(lastGroup);
                }
                if (row["CalificatorId"] != DBNull.Value)
                {
                    Calificator calificator = MapCalificator(row);
                    lastGroup.AddCalificator(calificator);
                }
            }
            return groups;
        }

        public CalificatorGroup MapCalificatorGroup(DataRow row)
        {
            return new CalificatorGroup
            {
                Id = (int)row["GroupId"],
                Description = (string)row["GroupDescription"],
                All = (bool)row["GroupAll"]
            };
        }

        public Calificator MapCalificator(DataRow row)
        {
            return new Calificator
            {
                Id = Int32.Parse((string)row["CalificatorId"]),
                Description = (string)row["CalificatorDescription"]
            };
        }

        public Dictionary<string, string> MapGlobalParameters(DataTable datatable)
        {
            var table = new Dictionary<string, string>();
            foreach (DataRow row in datatable.Rows)
            {
                var key = (string)row["Id"];
                var value = (string)row["Value"];
                // A repeated Id throws ArgumentException.
                table.Add(key, value);
            }
            return table;
        }

        public List<Client> MapClients(DataTable datatable)
        {
            List<Client> list = new List<Client>();
            foreach (DataRow row in datatable.Rows)
            {
                var client = new Client();
                client.Id = (string)row["Id"];
                client.DNI = (string)row["Dni"];
                client.Name = (string)row["Name"];
                list.Add(client);
            }
            return list;
        }

        public List<PaymentWay> MapPaymentWays(DataTable datatable)
        {
            List<PaymentWay> list = new List<PaymentWay>();
            foreach (DataRow row in datatable.Rows)
            {
                var way = new PaymentWay();
                way.Id = (string)row["Id"];
                way.Description = (string)row["Description"];
                way.PrintType = (string)row["PrintingType"];
                way.Visible = (bool)row["Visible"];
                list.Add(way);
            }
            return list;
        }

        public List<PrintingModifier> MapPrintingModifiers(DataTable datatable)
        {
            List<PrintingModifier> list = new List<PrintingModifier>();
            foreach (DataRow row in datatable.Rows)
            {
                var mod = new PrintingModifier();
                mod.Id = (int)row["Id"];
                mod.Description = (string)row["Description"];
                list.Add(mod);
            }
            return list;
        }

        public List<ProductStock> MapProductStock(DataTable datatable)
        {
            List<ProductStock> list = new List<ProductStock>();
            foreach (DataRow row in datatable.Rows)
            {
                ProductStock productStock = new ProductStock();
                productStock.Id = (string)row["ProductId"];
                productStock.Stock = (double)row["CurrentStock"];
                list.Add(productStock);
            }
            return list;
        }

        public List<string> MapPlaceNotifications(DataTable datatable)
        {
            List<string> list = new List<string>();
            foreach (DataRow row in datatable.Rows)
            {
                list.Add((string)row["PlaceId"]);
            }
            return list;
        }

        public HotelRoom MapHotelRoom(DataRow row)
        {
            HotelRoom hotelRoom = new HotelRoom();
            hotelRoom.Id = (int)row["NumHab"];
            hotelRoom.Occupied = (bool)row["Ocupada"];
            // Each name is set only when present. Otherwise it keeps the HotelRoom default.
            if (!row.IsNull("Nombre1"))
                hotelRoom.Name1 = (string)row["Nombre1"];
            if (!row.IsNull("Nombre2"))
                hotelRoom.Name2 = (string)row["Nombre2"];
            if (!row.IsNull("Nombre3"))
                hotelRoom.Name3 = (string)row["Nombre3"];
            return hotelRoom;
        }

        /// <summary>
        /// Builds a lookup from group id to permission id to permission. Rows whose PermissionId is
        /// not recognised, so GetPermissionId returns null, are skipped.
        /// </summary>
        public Dictionary<string, Dictionary<string, GroupPermission>> MapGroupPermissions(DataTable datatable)
        {
            Dictionary<string, Dictionary<string, GroupPermission>> dict = new Dictionary<string, Dictionary<string, GroupPermission>>();
            foreach (DataRow row in datatable.Rows)
            {
                var permissionId = GroupPermission.GetPermissionId((string)row["PermissionId"]);
                if (permissionId != null)
                {
                    // Buscamos el diccionario de este grupo
                    var groupId = (string)row["GroupId"];
                    Dictionary<string, GroupPermission> groupPermissions;
                    // When the group is missing, TryGetValue leaves groupPermissions null, so a
                    // new inner dictionary is created and stored.
                    dict.TryGetValue(groupId, out groupPermissions);
                    if (groupPermissions == null)
                    {
                        groupPermissions = new Dictionary<string, GroupPermission>();
                        dict.Add(groupId, groupPermissions);
                    }
                    // Guardamos el permiso
                    if (!groupPermissions.ContainsKey(permissionId))
                    {
                        var perm = new GroupPermission();
                        perm.Permitted = (bool)row["Permitted"];
                        // Splits on commas. For example, "a,b" gives ["a", "b"], and an empty
                        // string gives one empty element.
                        perm.Password = ((string)row["PermissionPassword"]).Split(',');
                        perm.PasswordRequired = (bool)row["PasswordRequired"];
                        groupPermissions.Add(permissionId, perm);
                    }
                }
            }
            return dict;
        }                
    }
}
