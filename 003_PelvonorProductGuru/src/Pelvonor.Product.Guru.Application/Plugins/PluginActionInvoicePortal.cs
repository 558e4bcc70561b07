namespace Pelvonor.Product.Guru.Application.Plugins
{
    /// <summary>The invoice portal's monthly network statistics, queried with the SQL the model writes.</summary>
    public class PluginActionInvoicePortal
    {
        /// <summary>
        /// Schema text given to the model, so the SQL it writes uses these table and column names.
        /// </summary>
        public string DataDescriptor { get; } =
            "Tabla mx_invoices_db.dbo.networkstatsmonthly: Year (int), Month (int), SenderCode (varchar), ReceiverCode (varchar), DocumentType (varchar), Documents (int), Amount (decimal)";

        /// <summary>
        /// Each call builds a new XlsxSqlPlugin and runs the SQL on its read-only connection.
        /// </summary>
        public Tuple<bool, string>? ExecuteQuery(string sql) => new XlsxSqlPlugin().ExecuteQuery(sql);
    }

    /// <summary>The invoice portal's document collection, queried with the Cosmos DB SQL the model writes.</summary>
    public static class InvoicePortalPlugin
    {
        public static string DatabaseDescription =
            "Collection GlobalDocuments: id, SenderCode, ReceiverCode, DocumentType, IssueDate, Total, Currency, Country";
    }
}
