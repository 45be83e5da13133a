/*
 * Holds the four values SQLServerConnection builds its connection string from; null fields become
 * empty strings there.
 */
namespace Talretor.SQLServer.Database
{
    public class SQLServerCredentials
    {
        public string Host                           { get; set; }
        public string DatabaseName                   { get; set; }
        public string Username                       { get; set; }
        public string Password                       { get; set; }
    }
}
