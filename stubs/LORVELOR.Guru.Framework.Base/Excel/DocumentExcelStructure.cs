// Replaces the maker's framework (LORVELOR.Guru.Framework.Base), which cannot be had: the workbook structure the Excel service reads.
namespace LORVELOR.Guru.Framework.Base.Office.Excel
{
    public class DocumentExcelStructure
    {
        public List<ExcelWorksheetStructure> Worksheets { get; set; } = new();
    }

    public class ExcelWorksheetStructure
    {
        public string Name { get; set; }
        /// <summary>Row number (1-based) of the header row; data rows start at NumberPosition + 1.</summary>
        public int NumberPosition { get; set; }
        /// <summary>The name reduced to letters, digits and '_' (usable as a table name).</summary>
        public string Alias { get; set; }
        public List<ExcelColumnStructure> Columns { get; set; } = new();
    }

    public class ExcelColumnStructure
    {
        public string Name { get; set; }
        /// <summary>SQL-like type read from the data rows: INT, FLOAT, DATETIME, BIT or NVARCHAR(MAX).</summary>
        public string OriginalFormat { get; set; }
        /// <summary>Worksheet column number, 1-based (column A = 1).</summary>
        public int ColumnIndex { get; set; }
        /// <summary>The name reduced to letters, digits and '_' (usable as a column name).</summary>
        public string Alias { get; set; }
        public string UserDefinedFormat { get; set; }
    }
}
