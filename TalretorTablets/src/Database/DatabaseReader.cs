/*
 * Reads restaurant data through the order, master and Access data-access objects, and turns the
 * returned tables and rows into domain objects through one shared MasterMapper. Most methods pass
 * one query result straight to a mapper method. ReadFamilyTree instead loads seven tables into a
 * new FamilyTreeMapper before deserializing them. AccessDBA is not set by the constructor, so a
 * caller must assign it before ReadHotelRoom is used. OpenTable reads a table's lock owner and may
 * write a new one inside one TransactionScope.
 */
using System.Collections.Generic;
using Talretor.Tablets.Domain;
using System;
using System.Linq;
using System.Transactions;
using Talretor.Tablets.Domain.Mappers;
using Talretor.Tablets.Model;
using Talretor.Tablets.Model.Hotel;
using Talretor.Util;

namespace Talretor.Tablets.Database
{
    /// <summary>
    /// Database reader class.
    /// </summary>
    public class DatabaseReader
    {
        /// <summary>
        /// Replaced on every ReadFamilyTree call, so no loaded tables carry over between calls.
        /// </summary>
        private FamilyTreeMapper FamilyTreeMapper { get; set; }
        private MasterMapper MasterMapper { get; set; }
        /// <summary>
        /// Public and left unset by the constructor. ReadHotelRoom dereferences it, so it must be
        /// assigned, with its parameters set, first.
        /// </summary>
        public AccessDBA AccessDBA { get; set; }
        private MasterDBA MasterDBA { get; set; }
        private OrderDBA OrderDBA { get; set; }

        /// <summary>
        /// Both data-access objects are required. The mapper holds no per-call state, so one
        /// instance is reused by every read.
        /// </summary>
        public DatabaseReader(MasterDBA masterDba, OrderDBA orderDba)
        {
            Guard.AgainstNull(masterDba, "masterDba");
            Guard.AgainstNull(orderDba, "orderDba");
            MasterDBA = masterDba;
            OrderDBA = orderDba;
            MasterMapper = new MasterMapper();
        }               

        /// <summary>
        /// All seven tables must be assigned before DeserializeFamilyTree runs, because it combines
        /// them into one tree of families.
        /// </summary>
        public List<Family> ReadFamilyTree()
        {
            FamilyTreeMapper = new FamilyTreeMapper();
            FamilyTreeMapper.FamilyDT = MasterDBA.GetFamilies();
            FamilyTreeMapper.ProductDT = MasterDBA.GetProducts();
            FamilyTreeMapper.BasicDT = MasterDBA.GetBasics();
            FamilyTreeMapper.ExtraDT = MasterDBA.GetExtras();
            FamilyTreeMapper.FamilyRegisterDT = MasterDBA.GetFamilyRegister();
            FamilyTreeMapper.FastDT = MasterDBA.GetFastProductLines();
            FamilyTreeMapper.MenuDT = MasterDBA.GetMenuLines();
            return FamilyTreeMapper.DeserializeFamilyTree();
        }

        /// <summary>
        /// The result is the 7-by-48 day and half-hour grid built by MasterMapper.MapSchedule.
        /// </summary>
        public Dictionary<int, int>[,] ReadSchedule()
        {
            return MasterMapper.MapSchedule(MasterDBA.GetSchedule());
        }

        public List<ServicePlace> ReadServicePlaces()
        {
            return MasterMapper.MapServicePlaces(MasterDBA.GetPlaces());
        }

        public List<Table> ReadTables()
        {
            return MasterMapper.MapTables(MasterDBA.GetTables());
        }

        public List<Table> ReadTablesByServicePlace(string id)
        {
            return MasterMapper.MapTables(MasterDBA.GetTablesByServicePlace(id));
        }

        /// <summary>
        /// First throws InvalidOperationException when the query returns no row for the id, instead
        /// of returning null.
        /// </summary>
        public Table ReadTable(int id)
        {
            return MasterMapper.MapTables(MasterDBA.GetTable(id)).First();
        }

        public List<Client> ReadClients(int page, int count, string searchToken)
        {
            return MasterMapper.MapClients(MasterDBA.SearchClients(page, count, searchToken));
        }

        public List<ProductStock> ReadProductStock()
        {
            return MasterMapper.MapProductStock(MasterDBA.GetProductStock());
        }

        public List<string> ReadPlaceNotifications()
        {
            return MasterMapper.MapPlaceNotifications(MasterDBA.RetrievePlaceNotifications());
        }

        /// <summary>
        /// Null means no room with that number was found.
        /// </summary>
        public HotelRoom ReadHotelRoom(int roomId)
        {
            var row = AccessDBA.ReadHotelRoom(roomId);
            if (row == null)
                return null;
            return MasterMapper.MapHotelRoom(row);
        }

        /// <summary>
        /// Maps only the table's own columns, without lines, client or reservation.
        /// </summary>
        public Table GetTableDef(int tableId)
        {
            var datatable = MasterDBA.GetTableDef(tableId);
            return MasterMapper.MapTableDef(datatable);
        }

        /// <summary>
        /// Returns the operator id that has opened the table, which might be operatorId
        /// if the table was not locked by other operator.
        /// </summary>
        public string OpenTable(int tableId, string operatorId)
        {
            string result;
            // Complete is reached only if no exception is thrown. Disposing an uncompleted scope
            // aborts the transaction, so a failure in OrderDBA.OpenTable is not committed.
            using (TransactionScope transaction = new TransactionScope())
            {
                var table = GetTableDef(tableId);
                // An empty BlockOperator means nobody holds the table. For example, with "" and
                // operator "7", the lock is written and "7" is returned.
                if (table.BlockOperator.Equals(string.Empty))
                {
                    OrderDBA.OpenTable(tableId, operatorId);
                    result = operatorId;
                }
                else if (table.BlockOperator.Equals(operatorId))
                {
                    result = operatorId;
                }
                else
                {
                    // Another operator holds it. For example, BlockOperator "3" with operator "7"
                    // returns "3", and the caller sees that the result differs from its own id.
                    result = table.BlockOperator;
                }
                transaction.Complete();
            }
            return result;
        }
    }
}
