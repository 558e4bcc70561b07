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

        /// <summary>An open connection; readOnly: one that can read the tables but not change them.</summary>
        public static DbConnection Open(bool readOnly = false)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(DataSource)));
            var connection = new SqliteConnection($"Data Source={DataSource}" + (readOnly ? ";Mode=ReadOnly" : ""));
            connection.Open();
            return connection;
        }
    }
}
