// Stand-in for the SQL server behind XlsxSqlPlugin and the invoice plug-ins, which cannot be had here:
// every plug-in connection opens the same in-process SQLite database file.
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace SqlServer.StandIn
{
    public static class SqlServerStandIn
    {
        /// <summary>The database file; the API host sets it from its settings.</summary>
        public static string DataSource { get; set; } = Path.Combine("App_Data", "plugins.db");

        public static DbConnection Open()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(DataSource)));
            var connection = new SqliteConnection($"Data Source={DataSource}");
            connection.Open();
            return connection;
        }
    }
}
