/*
 * Converts between lists of objects and spreadsheet data: ReadFromExcel builds objects from the
 * first worksheet of an Excel stream, and GenerateCsv and GenerateExcel turn a list into CSV or
 * .xlsx bytes. All three match columns to properties through ColumnName, which prefers an [Excel]
 * attribute's column name over the property name. As a result, a header written by a generator
 * maps back to the same property on reading, as long as that property is writable. Both generators
 * take their columns from Properties, so CSV and Excel output have the same columns in the same
 * order.
 */
using System.Globalization;
using System.Reflection;
using System.Text;
using ClosedXML.Excel;

namespace Pelvonor.Product.Guru.Infrastructure.ExcelManager
{
    /// <summary>Reads typed rows from an Excel sheet and writes rows as CSV or Excel.</summary>
    public class ExcelManager
    {
        /// <summary>Reads the first worksheet into T, matching each header to a property's [Excel] column name (else its name).</summary>
        public static List<T> ReadFromExcel<T>(Stream stream, bool hasHeader) where T : new()
        {
            using var workbook = new XLWorkbook(stream);
            var sheet = workbook.Worksheets.First();
            // Only settable properties can receive cell values; without a header, their order as
            // GetProperties returns it decides which column fills which property.
            var properties = typeof(T).GetProperties().Where(p => p.CanWrite).ToList();
            var firstRow = sheet.FirstRowUsed();
            // On a sheet with no used column, lastColumn is 0 and no column is mapped.
            var lastColumn = sheet.LastColumnUsed()?.ColumnNumber() ?? 0;
            var columns = new Dictionary<int, PropertyInfo>();
            for (var column = 1; column <= lastColumn; column++)
            {
                var header = hasHeader ? firstRow.Cell(column).GetString().Trim() : null;
                // Header matching ignores case and surrounding spaces, and a header with no
                // matching property is left unmapped; without a header, column 3 takes the third
                // property and columns past the property count take none.
                var property = hasHeader
                    ? properties.FirstOrDefault(p => string.Equals(ColumnName(p), header, StringComparison.OrdinalIgnoreCase))
                    : properties.ElementAtOrDefault(column - 1);
                if (property != null) columns[column] = property;
            }

            var result = new List<T>();
            // The header row and any rows above it are skipped, and RowsUsed leaves out blank
            // rows, so they produce no objects.
            foreach (var row in sheet.RowsUsed().Where(r => !hasHeader || r.RowNumber() > firstRow.RowNumber()))
            {
                var item = new T();
                foreach (var (column, property) in columns)
                {
                    var text = row.Cell(column).GetString();
                    // An empty cell leaves the property at its default; a nullable target converts
                    // to its underlying type, so "42" fills an int? with 42, and text that cannot
                    // be converted throws and ends the whole read.
                    if (!string.IsNullOrEmpty(text))
                        property.SetValue(item, Convert.ChangeType(text, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType, CultureInfo.InvariantCulture));
                }
                result.Add(item);
            }
            return result;
        }

        /// <summary>CSV bytes (UTF-8) of the rows: a header of the column names, then one line a row.</summary>
        public byte[] GenerateCsv<T>(List<T> rows)
        {
            // The columns come from the first row's runtime type, so an empty list still gets a
            // header built from T.
            var properties = Properties(rows);
            var csv = new StringBuilder();
            // Each field, header included, is quoted with inner quotes doubled, so commas and
            // quotes stay inside one field: He said "hi" is written as "He said ""hi""".
            csv.AppendLine(string.Join(",", properties.Select(p => Quote(ColumnName(p)))));
            foreach (var row in rows)
                csv.AppendLine(string.Join(",", properties.Select(p => Quote(Convert.ToString(p.GetValue(row), CultureInfo.InvariantCulture)))));
            // Encoding.UTF8.GetBytes writes no byte-order mark.
            return Encoding.UTF8.GetBytes(csv.ToString());
        }

        /// <summary>An .xlsx workbook of the rows: a header of the column names, then one line a row.</summary>
        public byte[] GenerateExcel<T>(List<T> rows)
        {
            var properties = Properties(rows);
            using var workbook = new XLWorkbook();
            var sheet = workbook.AddWorksheet("Data");
            for (var column = 0; column < properties.Count; column++)
            {
                // Row 1 holds the headers and data starts at row 2 because cells are 1-based:
                // property index 0 of row index 0 goes to cell (2, 1).
                sheet.Cell(1, column + 1).Value = ColumnName(properties[column]);
                for (var row = 0; row < rows.Count; row++)
                    sheet.Cell(row + 2, column + 1).Value = Convert.ToString(properties[column].GetValue(rows[row]), CultureInfo.InvariantCulture);
            }
            using var output = new MemoryStream();
            workbook.SaveAs(output);
            return output.ToArray();
        }

        /// <summary>
        /// Only value types and strings become columns, so nested objects and collections are left
        /// out.
        /// </summary>
        private static List<PropertyInfo> Properties<T>(List<T> rows) =>
            (rows.FirstOrDefault()?.GetType() ?? typeof(T)).GetProperties().Where(p => p.CanRead && (p.PropertyType.IsValueType || p.PropertyType == typeof(string))).ToList();

        private static string ColumnName(PropertyInfo property) => property.GetCustomAttribute<ExcelAttribute>()?.ColumnName ?? property.Name;

        /// <summary>
        /// Null becomes an empty quoted field.
        /// </summary>
        private static string Quote(string value) => "\"" + (value ?? string.Empty).Replace("\"", "\"\"") + "\"";
    }
}
