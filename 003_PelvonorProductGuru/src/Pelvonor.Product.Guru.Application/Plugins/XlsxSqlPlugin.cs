using System.Data;
using System.Data.Common;
using System.Text;
using SqlServer.StandIn;

namespace Pelvonor.Product.Guru.Application.Plugins
{
    /// <summary>Keeps the rows of a bot's Excel sheets in SQL tables (named by the sheet's alias) and runs the queries the model writes over them.</summary>
    public class XlsxSqlPlugin
    {
        /// <summary>
        /// Only the first names.Count values are used. With fewer values, the trailing columns are
        /// left out of the INSERT. Returns the affected row count.
        /// </summary>
        public int InsertData(string tableAlias, Dictionary<string, string> columns, IEnumerable<string> values)
        {
            using var connection = SqlServerStandIn.Open();
            EnsureTable(connection, tableAlias, columns.Keys);
            using var command = connection.CreateCommand();
            var names = columns.Keys.ToList();
            var row = values.Take(names.Count).ToList();
            // 3 columns, 2 values: INSERT INTO "t" ("a","b") VALUES (@p0,@p1). Values are always
            // bound as parameters.
            command.CommandText = $"INSERT INTO {Quote(tableAlias)} ({string.Join(",", names.Take(row.Count).Select(Quote))}) VALUES ({string.Join(",", row.Select((_, i) => "@p" + i))})";
            for (var i = 0; i < row.Count; i++) AddParameter(command, "@p" + i, row[i]);
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// All rows go in one transaction: they all commit or none do. Values are bound by
        /// position, so DataTable column order defines table column order.
        /// </summary>
        public void BulkInsert(string tableAlias, DataTable table)
        {
            using var connection = SqlServerStandIn.Open();
            var names = table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
            // An existing table keeps its columns. Callers drop it first when the column set may
            // have changed.
            EnsureTable(connection, tableAlias, names);
            using var transaction = connection.BeginTransaction();
            foreach (DataRow row in table.Rows)
            {
                using var command = connection.CreateCommand();
                command.Transaction = transaction;
                command.CommandText = $"INSERT INTO {Quote(tableAlias)} ({string.Join(",", names.Select(Quote))}) VALUES ({string.Join(",", names.Select((_, i) => "@p" + i))})";
                for (var i = 0; i < names.Count; i++) AddParameter(command, "@p" + i, row[i]);
                command.ExecuteNonQuery();
            }
            transaction.Commit();
        }

        /// <summary>Drops a sheet's table, so that loading the sheet again (re-index, publish) does not add its rows twice.</summary>
        public void DropTable(string tableAlias)
        {
            using var connection = SqlServerStandIn.Open();
            using var command = connection.CreateCommand();
            command.CommandText = $"DROP TABLE IF EXISTS {Quote(tableAlias)}";
            command.ExecuteNonQuery();
        }

        /// <summary>Runs a query on a read-only connection: (true, rows as tab-separated lines) or (false, the error).</summary>
        public Tuple<bool, string>? ExecuteQuery(string sql)
        {
            // Blank SQL returns null rather than a failure tuple.
            if (string.IsNullOrWhiteSpace(sql)) return null;
            try
            {
                using var connection = SqlServerStandIn.Open(readOnly: true);
                using var command = connection.CreateCommand();
                command.CommandText = sql;
                using var reader = command.ExecuteReader();
                var result = new StringBuilder();
                // The first line holds the column names; each row follows as one line. Null values
                // print as empty fields.
                result.AppendLine(string.Join("\t", Enumerable.Range(0, reader.FieldCount).Select(reader.GetName)));
                while (reader.Read())
                    result.AppendLine(string.Join("\t", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i)))));
                return Tuple.Create(true, result.ToString());
            }
            catch (Exception ex)
            {
                return Tuple.Create(false, ex.Message);
            }
        }

        private static void EnsureTable(DbConnection connection, string table, IEnumerable<string> columns)
        {
            using var command = connection.CreateCommand();
            command.CommandText = $"CREATE TABLE IF NOT EXISTS {Quote(table)} ({string.Join(",", columns.Select(Quote))})";
            command.ExecuteNonQuery();
        }

        private static void AddParameter(DbCommand command, string name, object value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            // A null value is sent as DBNull.
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// Wraps in double quotes and doubles embedded ones: my"col becomes "my""col".
        /// </summary>
        private static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
    }
}
