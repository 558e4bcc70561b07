/*
 * Loads an Excel workbook's rows into SQL tables through XlsxSqlPlugin, driven by a stored
 * descriptor of the workbook's sheets and columns. Process reuses the descriptor saved for the
 * upload or generates one from the workbook structure, which is AI-assisted by default. It saves
 * that descriptor, then rebuilds each sheet's table by dropping it and bulk-inserting typed rows
 * in batches. The OcrResult it returns is empty; the extracted data ends up in the tables, not in
 * text blocks.
 */
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Spreadsheet;
using LinqKit;
using System.Net.NetworkInformation;
using System.Reflection.Metadata;
using System.Security.Cryptography;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.DocumentIntelligence;
using LORVELOR.Guru.Framework.Base.Office.Excel;
using Pelvonor.Product.Guru.Application.Plugins;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.OCR;

namespace Pelvonor.Product.Guru.Application.OCRServices.OCRFileTypes;

public class XlsxDocumentServices : IXlsxDocumentServices
{
    private readonly IExcelServices _excelServices;
    private readonly XlsxSqlPlugin _xlsxSqlPlugin;
    private readonly IExcelDataDescriptorServices _excelDataDescriptorServices;
    private readonly IOpenAiMultiConnectionServices _openAiMultiConnectionServices;
    public XlsxDocumentServices(
        IExcelServices excelServices,
        XlsxSqlPlugin xlsxSqlPlugin,
        IExcelDataDescriptorServices excelDataDescriptorServices,
        IOpenAiMultiConnectionServices openAiMultiConnectionServices)
    {
        _excelServices = excelServices;
        _xlsxSqlPlugin = xlsxSqlPlugin;
        _excelDataDescriptorServices = excelDataDescriptorServices;
        _openAiMultiConnectionServices = openAiMultiConnectionServices;
    }

    public async Task<OcrResult> Process(Stream stream, FileUpload doc)
    {
        // A new descriptor is generated only when none exists for this upload, so structure
        // detection runs once per file.
        var descriptor = await _excelDataDescriptorServices.GetByFileUploadId(doc.Id) ?? await _excelDataDescriptorServices.GenerateExcelDataDescriptor(
            await GetExcelStructure(stream),
            doc);
        // Update runs in both cases: it either saves the newly generated descriptor or rewrites
        // the existing one.
        await _excelDataDescriptorServices.Update(descriptor);

        // Rows are sent in batches of 10000.
        await InsertRowsBulk(stream, descriptor, 10000);

        return new OcrResult();
    }

    /// <summary>
    /// Inserts a sheet's rows one at a time, passing trimmed cell strings together with a map from
    /// column alias to user-defined format, and adds up the counts that InsertData returns.
    /// </summary>
    private async Task<bool> InsertRows(Stream stream, DocumentExcelStructure structure) 
    {
        using var workbook = new XLWorkbook(stream);

        foreach (var worksheetExcel in structure.Worksheets)
        {
            var worksheet = workbook.Worksheet(worksheetExcel.Name);
            var lastColumn = worksheet.RangeUsed().LastColumnUsed().ColumnNumber();
            var lastRow = worksheet.RangeUsed().LastRowUsed().RowNumber();

            var columns = worksheetExcel.Columns.ToDictionary(col => col.Alias, col => col.UserDefinedFormat);
            var registers = 0;

            // Data rows run from the row after NumberPosition through the last used row; for
            // example, with NumberPosition 1, reading starts at row 2.
            for (int row = worksheetExcel.NumberPosition + 1; row <= lastRow; row++)
            {
                var values = Enumerable.Range(1, lastColumn)
                    .Select(col => worksheet.Cell(row, col).GetValue<string>().Trim());

                registers += _xlsxSqlPlugin.InsertData(
                    worksheetExcel.Alias,
                    columns,
                    values);
            }
        }
        return true;
    }

    /// <summary>
    /// Per sheet, builds a DataTable typed from the descriptor's columns, fills it with converted
    /// cell values, and sends it to the plugin in batches, flushing any remaining rows at the end.
    /// </summary>
    private async Task<bool> InsertRowsBulk(Stream stream, ExcelDataDescriptor structure, int bulkRange=0) 
    {
        using var workbook = new XLWorkbook(stream);
        foreach (var worksheetExcel in structure.Worksheets)
        {
            var worksheet = workbook.Worksheet(worksheetExcel.Name);
            var lastColumn = worksheet.RangeUsed().LastColumnUsed().ColumnNumber();
            var lastRow = worksheet.RangeUsed().LastRowUsed().RowNumber();
            var dataTable = new System.Data.DataTable();
            _xlsxSqlPlugin.DropTable(worksheetExcel.Alias);

            worksheetExcel.Columns.ToList().ForEach(col =>
            {
                // Columns are added in descriptor order, because cells are later matched to them
                // by position.
                dataTable.Columns.Add(col.Alias, HandleType(col.DataType));
            });

            for (int row = worksheetExcel.NumberPosition + 1; row <= lastRow; row++)
            {
                var values =  Enumerable.Range(1, lastColumn)
                    .Select(col => {
                        // Sheet column N fills DataTable column N-1, so the first used column maps
                        // to the first descriptor column.
                        var dataType = dataTable.Columns[col-1].DataType;
                        var value = worksheet.Cell(row, col).GetValue<string>();

                        return ConvertToType(value, dataType);
                    })
                    .ToArray();

                var dataRow = dataTable.NewRow();

                // If the assignment throws, the message goes to the console and the row is still
                // added to the table.
                try
                {
                    dataRow.ItemArray = values;

                }
                catch (Exception ex) {
                    Console.WriteLine(ex.Message);
                }
                dataTable.Rows.Add(dataRow);

                // A flush happens when the absolute sheet row number is a multiple of bulkRange;
                // with NumberPosition 1 and a bulkRange of 10000, the first batch holds rows 2 to
                // 10000, which is 9999 rows. A bulkRange of 0 turns batching off, so everything is
                // flushed at the end.
                if (bulkRange != 0 && row % bulkRange == 0)
                {
                    _xlsxSqlPlugin.BulkInsert(worksheetExcel.Alias, dataTable);
                    dataTable.Rows.Clear();
                }
            }

            // Sends the rows left after the last full batch, or all of the rows when batching is
            // off.
            if (dataTable.Rows.Count > 0)
            {
                _xlsxSqlPlugin.BulkInsert(worksheetExcel.Alias, dataTable);
            }
        }

        return true;
    }

    private async Task<DocumentExcelStructure> GetExcelStructure(Stream stream, bool useAi = true, string source=null)
    {
        // Without AI, the structure comes straight from the Excel service; otherwise a completion
        // service chosen by source supplies the service and model used to infer the structure.
        if (!useAi)
        {
            return _excelServices.GetExcelStructure(stream, 10);
        }
        var promptService = _openAiMultiConnectionServices.GetCompletionService(source);
        var structure = await _excelServices.GetExcelStructureWithAi(stream, 10, promptService.Service, promptService.Model);
        return structure;
    }

    /// <summary>
    /// Matching ignores case: "INT" maps to int and "FLOAT" to float, any name containing "DECIMAL"
    /// (such as "DECIMAL(18,2)") maps to decimal, and every other name maps to string.
    /// </summary>
    private System.Type HandleType(string type)
    {
        switch (type.ToUpper())
        {
            case "INT":
                return typeof(int);
            case "FLOAT":
                return typeof(float);
        }

        if (type.ToUpper().Contains("DECIMAL"))
            return typeof(decimal);

        switch (type.ToUpper())
        {
            case "NVARCHAR(MAX)":
                return typeof(string);
            default:
                return typeof(string);
        }
    }

    /// <summary>
    /// Parsing uses the current culture, and a value that fails to parse becomes zero of the target
    /// type; for example, "abc" in an int column is stored as 0. String columns keep the raw text
    /// untrimmed.
    /// </summary>
    private object ConvertToType(string value, System.Type type)
    {
        if (type == typeof(int))
        {
            return int.TryParse(value, out var result) ? result : 0;
        }
        if (type == typeof(float))
        {
            return float.TryParse(value, out var result) ? result : 0f;
        }
        if (type == typeof(decimal))
        {
            return decimal.TryParse(value, out var result) ? result : 0m;
        }
        return value;
    }

}
