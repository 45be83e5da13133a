// Stand-in for System.Data.OleDb, which reads the hotel's Access database on Windows only: the
// members that AccessDBA calls, handed on to Microsoft.Data.Sqlite on the file that the connection
// string's Data Source names (stubs/start makes it from hotel.sql).
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        internal SqliteConnection Connection { get; private set; }

        public OleDbConnection(string connectionString)
        {
            var given = new DbConnectionStringBuilder { ConnectionString = connectionString };
            var sqlite = new SqliteConnectionStringBuilder();
            sqlite.DataSource = (string)given["Data Source"];
            sqlite.Mode = SqliteOpenMode.ReadOnly;
            Connection = new SqliteConnection(sqlite.ConnectionString);
        }

        public void Dispose()
        {
            Connection.Dispose();
        }
    }

    public class OleDbDataAdapter
    {
        private string SelectCommandText { get; set; }
        private OleDbConnection Connection { get; set; }

        public OleDbDataAdapter(string selectCommandText, OleDbConnection connection)
        {
            SelectCommandText = selectCommandText;
            Connection = connection;
        }

        // Each column gets the type that hotel.sql declares for it, as the Access reader gives it.
        public int Fill(DataTable dataTable)
        {
            // Unlike OleDbDataAdapter.Fill, which closes a connection it opened itself, this stub
            // leaves it open.
            Connection.Connection.Open();
            using (var command = Connection.Connection.CreateCommand())
            {
                command.CommandText = SelectCommandText;
                using (var reader = command.ExecuteReader())
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // Columns are always added, so a table that already has one of these names
                        // throws; the real Fill matches rows to existing columns instead.
                        dataTable.Columns.Add(reader.GetName(i), DeclaredType(reader.GetDataTypeName(i)));
                    }
                    int count = 0;
                    while (reader.Read())
                    {
                        var row = dataTable.NewRow();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            row[i] = reader.IsDBNull(i) ? DBNull.Value : Convert.ChangeType(reader.GetValue(i), dataTable.Columns[i].DataType);
                        }
                        dataTable.Rows.Add(row);
                        count++;
                    }
                    return count;
                }
            }
        }

        private static Type DeclaredType(string declared)
        {
            switch (declared.ToUpperInvariant())
            {
                case "INTEGER":
                    return typeof(int);
                case "BIT":
                    return typeof(bool);
                default:
                    return typeof(string);
            }
        }
    }
}
