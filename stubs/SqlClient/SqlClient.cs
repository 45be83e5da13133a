// Stand-in for System.Data.SqlClient (SQL Server's client): no SQL Server can be had here, so the
// members that SQLServerConnection and OrderDBA call hand their work on to PostgreSQL through Npgsql.
// The restaurant database it talks to is made by schema.sql and sample.sql (see stubs/start).
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Npgsql;

namespace System.Data.SqlClient
{
    public class SqlConnectionStringBuilder
    {
        public string DataSource { get; set; }
        public string InitialCatalog { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }

        public string ConnectionString
        {
            get
            {
                var builder = new DbConnectionStringBuilder();
                builder["Data Source"] = DataSource;
                builder["Initial Catalog"] = InitialCatalog;
                builder["User ID"] = UserID;
                builder["Password"] = Password;
                return builder.ConnectionString;
            }
        }
    }

    public class SqlConnection : IDisposable
    {
        internal NpgsqlConnection Connection { get; private set; }

        /// <summary>
        /// Only the server, database, user and password keys carry over; other SqlClient keys in
        /// the string, such as Integrated Security, are ignored.
        /// </summary>
        public SqlConnection(string connectionString)
        {
            var given = new DbConnectionStringBuilder { ConnectionString = connectionString };
            var npgsql = new NpgsqlConnectionStringBuilder();
            npgsql.Host = Find(given, "Data Source", "Server");
            npgsql.Database = Find(given, "Initial Catalog", "Database");
            npgsql.Username = Find(given, "User ID", "User Id");
            npgsql.Password = Find(given, "Password");
            Connection = new NpgsqlConnection(npgsql.ConnectionString);
        }

        private static string Find(DbConnectionStringBuilder builder, params string[] keys)
        {
            foreach (var key in keys)
            {
                object value;
                if (builder.TryGetValue(key, out value))
                {
                    return (string)value;
                }
            }
            return null;
        }

        public void Open()
        {
            Connection.Open();
        }

        public void Close()
        {
            Connection.Close();
        }

        public SqlCommand CreateCommand()
        {
            return new SqlCommand(null, this);
        }

        public void Dispose()
        {
            Connection.Dispose();
        }
    }

    public class SqlParameter
    {
        public string ParameterName { get; set; }
        public SqlDbType SqlDbType { get; set; }
        public string TypeName { get; set; }
        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public object Value { get; set; }

        internal string Name
        {
            get { return PostgreSqlName(ParameterName); }
        }

        // A parameter's name as PostgreSQL knows it: without the @ and folded to lower case.
        internal static string PostgreSqlName(string parameterName)
        {
            return parameterName.TrimStart('@').ToLowerInvariant();
        }
    }

    public class SqlParameterCollection : List<SqlParameter>
    {
        public SqlParameter AddWithValue(string parameterName, object value)
        {
            var parameter = new SqlParameter { ParameterName = parameterName, Value = value };
            Add(parameter);
            return parameter;
        }

        public SqlParameter Add(string parameterName, SqlDbType sqlDbType)
        {
            var parameter = new SqlParameter { ParameterName = parameterName, SqlDbType = sqlDbType };
            Add(parameter);
            return parameter;
        }

        public SqlParameter this[string parameterName]
        {
            // A name not in the list gives null here, where SqlClient throws
            // IndexOutOfRangeException; the match also ignores a leading @ and letter case.
            get { return Find(parameter => parameter.Name == SqlParameter.PostgreSqlName(parameterName)); }
        }
    }

    public class SqlCommand : IDisposable
    {
        private static readonly Regex Top = new Regex(@"\bSELECT\s+TOP\s+(\d+)\s", RegexOptions.IgnoreCase);

        private SqlConnection Connection { get; set; }
        public string CommandText { get; set; }
        public CommandType CommandType { get; set; } = CommandType.Text;
        public SqlParameterCollection Parameters { get; } = new SqlParameterCollection();

        public SqlCommand(string commandText, SqlConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        /// <summary>
        /// Every row is read into a DataTable before this returns, and the returned reader reads
        /// that table, unlike SqlClient's SqlDataReader, which fetches rows from the server as they
        /// are read.
        /// </summary>
        public DbDataReader ExecuteReader()
        {
            using (var command = Build())
            {
                using (var reader = command.ExecuteReader())
                {
                    var table = new DataTable();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        var type = reader.GetFieldType(i);
                        table.Columns.Add(reader.GetName(i), type == typeof(TimeOnly) ? typeof(TimeSpan) : type == typeof(DateOnly) ? typeof(DateTime) : type);
                    }
                    while (reader.Read())
                    {
                        var values = new object[reader.FieldCount];
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            values[i] = SqlServerValue(reader.GetValue(i));
                        }
                        table.Rows.Add(values);
                    }
                    return table.CreateDataReader();
                }
            }
        }

        public object ExecuteScalar()
        {
            using (var command = Build())
            {
                return SqlServerValue(command.ExecuteScalar());
            }
        }

        // SQL Server gives a time as TimeSpan and a date as DateTime.
        private static object SqlServerValue(object value)
        {
            if (value is TimeOnly) return ((TimeOnly)value).ToTimeSpan();
            if (value is DateOnly) return ((DateOnly)value).ToDateTime(TimeOnly.MinValue);
            return value;
        }

        public int ExecuteNonQuery()
        {
            var outputs = Parameters.Where(parameter => parameter.Direction != ParameterDirection.Input).ToList();
            if (outputs.Count == 0)
            {
                using (var command = Build())
                {
                    return command.ExecuteNonQuery();
                }
            }
            // A procedure hands its OUT and INOUT values back as the row that CALL returns.
            using (var reader = ExecuteReader())
            {
                reader.Read();
                foreach (var output in outputs)
                {
                    output.Value = reader[output.Name];
                }
            }
            return -1;
        }

        private NpgsqlCommand Build()
        {
            var command = Connection.Connection.CreateCommand();
            if (CommandType == CommandType.StoredProcedure)
            {
                var arguments = Parameters.Select(parameter => string.Format("\"{0}\" => {1}", parameter.Name,
                    parameter.Direction == ParameterDirection.Output ? "NULL"
                    : parameter.SqlDbType == SqlDbType.Structured ? "@" + parameter.Name + "::" + parameter.TypeName + "[]"
                    : "@" + parameter.Name));
                command.CommandText = string.Format("CALL {0}({1})", CommandText, string.Join(", ", arguments));
            }
            else
            {
                // SQL Server runs the text as given; here only TOP is rewritten, so any other
                // T-SQL syntax reaches PostgreSQL unchanged.
                command.CommandText = RewriteTop(CommandText);
            }
            foreach (var parameter in Parameters.Where(parameter => parameter.Direction != ParameterDirection.Output))
            {
                var value = parameter.SqlDbType == SqlDbType.Structured ? RowsLiteral((DataTable)parameter.Value) : parameter.Value;
                command.Parameters.AddWithValue(parameter.Name, value ?? DBNull.Value);
            }
            return command;
        }

        // SQL Server's "SELECT TOP n ..." becomes "SELECT ... LIMIT n" at the end of the same sub-query.
        private static string RewriteTop(string sql)
        {
            Match match;
            while ((match = Top.Match(sql)).Success)
            {
                int depth = 0;
                int end = match.Index + match.Length;
                bool quoted = false;
                for (; end < sql.Length; end++)
                {
                    char c = sql[end];
                    if (c == '\'') quoted = !quoted;
                    if (quoted) continue;
                    if (c == '(') depth++;
                    if (c == ')' && --depth < 0) break;
                    if (c == ';' && depth == 0) break;
                }
                sql = sql.Substring(0, match.Index) + "SELECT " + sql.Substring(match.Index + match.Length, end - match.Index - match.Length)
                    + " LIMIT " + match.Groups[1].Value + " " + sql.Substring(end);
            }
            return sql;
        }

        // A table-valued parameter goes as the text of an array of rows of its table type,
        // each row's values in the DataTable's column order.
        private static string RowsLiteral(DataTable table)
        {
            var rows = table.Rows.Cast<DataRow>().Select(row =>
                "(" + string.Join(",", row.ItemArray.Select(FieldLiteral)) + ")");
            return "{" + string.Join(",", rows.Select(Quote)) + "}";
        }

        private static string FieldLiteral(object value)
        {
            if (value == null || value == DBNull.Value) return string.Empty;
            if (value is bool) return (bool)value ? "t" : "f";
            if (value is DateTime) return Quote(((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture));
            return Quote(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        private static string Quote(string text)
        {
            return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        public void Dispose()
        {
        }
    }
}
