// Replaces the maker's framework (LORVELOR.Guru.Framework.Base), which cannot be had: workbook structure read with ClosedXML.
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.OpenAI.GPT;
using LORVELOR.Guru.Framework.Base.Extensions;

namespace LORVELOR.Guru.Framework.Base.Office.Excel
{
    public interface IExcelServices
    {
        DocumentExcelStructure GetExcelStructure(Stream stream, int headerScanRows);
        Task<DocumentExcelStructure> GetExcelStructureWithAi(Stream stream, int headerScanRows, IOpenAiGPTService service, string model);
    }

    /// <summary>
    /// Every non-empty worksheet in workbook order. The header row is, among the first <c>headerScanRows</c> used rows
    /// (at least one), the row with the most filled cells (the first such row on a tie). Columns run from column 1 to the
    /// last used column, so that column n of a data row is Columns[n - 1]; an empty header cell is named "Column{n}".
    /// A column's type comes from the data rows below the header (up to 100): INT when every value is a whole number,
    /// FLOAT when every value is a number, DATETIME / BIT when every value is a date / boolean, else NVARCHAR(MAX).
    /// The stream is left at the position it had, for the caller to read the workbook again.
    /// </summary>
    public class ExcelServices : IExcelServices
    {
        private const int TypeScanRows = 100;

        public DocumentExcelStructure GetExcelStructure(Stream stream, int headerScanRows)
        {
            long start = stream.CanSeek ? stream.Position : 0;
            try
            {
                using var workbook = new XLWorkbook(stream);
                var structure = new DocumentExcelStructure();
                foreach (var sheet in workbook.Worksheets)
                {
                    var used = sheet.RangeUsed();
                    if (used == null) continue;
                    int firstRow = used.FirstRow().RowNumber(), lastRow = used.LastRow().RowNumber();
                    int lastColumn = used.LastColumnUsed().ColumnNumber();

                    int headerRow = Enumerable.Range(firstRow, Math.Min(Math.Max(headerScanRows, 1), lastRow - firstRow + 1))
                        .Select(r => (Row: r, Filled: Enumerable.Range(1, lastColumn).Count(c => !sheet.Cell(r, c).IsEmpty())))
                        .OrderByDescending(x => x.Filled).ThenBy(x => x.Row).First().Row;

                    var worksheet = new ExcelWorksheetStructure { Name = sheet.Name, NumberPosition = headerRow, Alias = ToAlias(sheet.Name) };
                    for (int c = 1; c <= lastColumn; c++)
                    {
                        var header = sheet.Cell(headerRow, c).GetFormattedString().Trim();
                        var name = string.IsNullOrEmpty(header) ? $"Column{c}" : header;
                        var format = ColumnType(sheet, c, headerRow + 1, Math.Min(lastRow, headerRow + TypeScanRows));
                        worksheet.Columns.Add(new ExcelColumnStructure
                        {
                            Name = name, ColumnIndex = c, OriginalFormat = format, UserDefinedFormat = format, Alias = ToAlias(name),
                        });
                    }
                    structure.Worksheets.Add(worksheet);
                }
                return structure;
            }
            finally
            {
                if (stream.CanSeek) stream.Position = start;
            }
        }

        /// <summary>No language model is asked here: the structure read from the workbook is returned as it is.</summary>
        public Task<DocumentExcelStructure> GetExcelStructureWithAi(Stream stream, int headerScanRows, IOpenAiGPTService service, string model) =>
            Task.FromResult(GetExcelStructure(stream, headerScanRows));

        private static string ColumnType(IXLWorksheet sheet, int column, int fromRow, int toRow)
        {
            var cells = Enumerable.Range(fromRow, Math.Max(0, toRow - fromRow + 1))
                .Select(r => sheet.Cell(r, column)).Where(cell => !cell.IsEmpty()).ToList();
            if (cells.Count == 0) return "NVARCHAR(MAX)";
            if (cells.All(x => x.DataType == XLDataType.Number))
                return cells.All(x => x.GetDouble() % 1 == 0 && Math.Abs(x.GetDouble()) <= int.MaxValue) ? "INT" : "FLOAT";
            if (cells.All(x => x.DataType == XLDataType.DateTime)) return "DATETIME";
            if (cells.All(x => x.DataType == XLDataType.Boolean)) return "BIT";
            return "NVARCHAR(MAX)";
        }

        private static string ToAlias(string name)
        {
            var alias = Regex.Replace(name.RemoveAccents(), @"[^A-Za-z0-9_]+", "_").Trim('_');
            return alias.Length == 0 || char.IsDigit(alias[0]) ? "_" + alias : alias;
        }
    }
}
