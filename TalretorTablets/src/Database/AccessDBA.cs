/*
 * Opens a Jet OLE DB connection string built from a file path and credentials, and reads one hotel
 * room row by number. SetParameters must run before ReadHotelRoom.
 */
using System.Data;
using System.Data.OleDb;

namespace Talretor.Tablets.Database
{
    public class AccessDBA
    {
        private string ConnectionString { get; set; }

        /// <summary>
        /// Stores the connection string that each ReadHotelRoom call opens a fresh connection with.
        /// Until this runs, ConnectionString is null.
        /// </summary>
        public void SetParameters(string url, string user, string password)
        {            
            ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + url +";User Id=" + user+ ";Password=" + password + ";";
        }        

        public DataRow ReadHotelRoom(int roomId)
        {
            var table = new DataTable();
            using (var conn = new OleDbConnection(ConnectionString))
            {
                var adapter = new OleDbDataAdapter(
                    $@"
                SELECT * 
                FROM Habitaciones
                WHERE NumHab = {roomId}
                ", conn);
                // Fill opens and closes the connection itself. The using block then disposes it.
                adapter.Fill(table);
            }
            // No matching room gives null rather than an empty row. Only the first row is returned
            // if several match.
            if (table.Rows.Count == 0)
                return null;
            return table.Rows[0];
        }
    }

}
