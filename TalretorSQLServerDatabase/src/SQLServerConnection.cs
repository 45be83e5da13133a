/*
 * Wraps SQL Server access around a connection string built once from SQLServerCredentials. Each
 * call opens its own connection, binds every entry of a SQLServerParameters by name, runs the
 * query and disposes the command and connection before returning, so instances keep no open
 * connection between calls. Read returns all rows as a DataTable, ReadRow reuses Read and keeps
 * only the first row, Execute runs a statement without reading results, and ExecuteScalar returns
 * a single value. The overloads without parameters pass an empty SQLServerParameters, so the
 * binding loop runs zero times.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using Talretor.Util;

namespace Talretor.SQLServer.Database
{
    public class SQLServerConnection
    {
        /// <summary>
        /// Set only in the constructor; every query method opens a new SqlConnection from it.
        /// </summary>
        private string ConnectionString           { get; set; }

        public SQLServerConnection(SQLServerCredentials credentials)
        {
            Guard.AgainstNull(credentials, "credentials");

            // Only data source, catalog, user and password are set, so the string uses SQL Server
            // login rather than integrated security; null fields are turned into empty strings so
            // each setter always receives a string.
            var builder = new SqlConnectionStringBuilder();
            builder.DataSource = credentials.Host ?? string.Empty;
            builder.InitialCatalog = credentials.DatabaseName ?? string.Empty;
            builder.UserID = credentials.Username ?? string.Empty;
            builder.Password = credentials.Password ?? string.Empty;

            this.ConnectionString = builder.ConnectionString;
        }

        public DataTable Read(string query)
        {
            Guard.AgainstNullOrEmpty(query, "query");

            return Read(query, new SQLServerParameters());
        }

        public DataTable Read(string query, SQLServerParameters parameters)
        {
            Guard.AgainstNullOrEmpty(query, "query");
            Guard.AgainstNull(parameters, "parameters");

            var dataTable = new DataTable();

            using (var conn = new SqlConnection(this.ConnectionString))
            {
                using (var cmd = conn.CreateCommand())
                {
                    conn.Open();

                    cmd.CommandText = query;

                    // AddWithValue infers the SQL type from the value's .NET type; each name must
                    // match a placeholder in the query text, e.g. "@id".
                    foreach (var parameter in parameters.Parameters)
                    {
                        cmd.Parameters.AddWithValue(parameter.Name,
                            parameter.Value);
                    }

                    using (var reader = cmd.ExecuteReader())
                    {
                        // Load consumes the whole result set before returning, so the table stays
                        // usable after the reader and connection are disposed by the using blocks.
                        dataTable.Load(reader);
                        return dataTable;
                    }
                }
            }
        }

        public DataRow ReadRow(string query)
        {
            Guard.AgainstNullOrEmpty(query, "query");

            return ReadRow(query, new SQLServerParameters());
        }

        public DataRow ReadRow(string query, SQLServerParameters parameters)
        {
            Guard.AgainstNullOrEmpty(query, "query");
            Guard.AgainstNull(parameters, "parameters");

            // The full result set is fetched even though only the first row is kept; zero rows
            // raises a plain Exception rather than returning null.
            var rows = Read(query, parameters).Rows;
            
            if (rows.Count == 0)
            {
                throw new Exception("No row found");
            }

            return rows[0];
        }

        public void Execute(string query)
        {
            Guard.AgainstNullOrEmpty(query, "query");

            Execute(query, new SQLServerParameters());
        }

        public void Execute(string query, SQLServerParameters parameters)
        {
            Guard.AgainstNullOrEmpty(query, "query");
            Guard.AgainstNull(parameters, "parameters");

            using (var conn = new SqlConnection(this.ConnectionString))
            {
                using (var cmd = conn.CreateCommand())
                {
                    conn.Open();

                    cmd.CommandText = query;

                    foreach (var parameter in parameters.Parameters)
                    {
                        cmd.Parameters.AddWithValue(parameter.Name,
                            parameter.Value);
                    }

                    // The affected-row count returned by ExecuteNonQuery is discarded.
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Unlike Read and Execute, this method has no overload without parameters.
        /// </summary>
        public object ExecuteScalar(string query, SQLServerParameters parameters)
        {
            Guard.AgainstNullOrEmpty(query, "query");
            Guard.AgainstNull(parameters, "parameters");

            object result = null;

            using (var conn = new SqlConnection(this.ConnectionString))
            {
                using (var cmd = conn.CreateCommand())
                {
                    conn.Open();

                    cmd.CommandText = query;

                    foreach (var parameter in parameters.Parameters)
                    {
                        cmd.Parameters.AddWithValue(parameter.Name,
                            parameter.Value);
                    }

                    // Yields the first column of the first row, null when there are no rows, and
                    // DBNull.Value when that value is SQL NULL.
                    result = cmd.ExecuteScalar();
                }
            }

            Console.WriteLine(result);
            return result;
        }
    }
}
