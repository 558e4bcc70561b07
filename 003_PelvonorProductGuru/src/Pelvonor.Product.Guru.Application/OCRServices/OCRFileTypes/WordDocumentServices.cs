using Azure;
using Azure.AI.OpenAI;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.PiiEntityRecognition;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.OCR;
using Paragraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;
using Table = DocumentFormat.OpenXml.Wordprocessing.Table;

namespace Pelvonor.Product.Guru.Application.OCRServices.OCRFileTypes;

public class WordDocumentServices : IWordDocumentServices
{
    public async Task<OcrResult> Process(byte[] documentBytes, FileUpload doc)
    {
        var result = new OcrResult
        {
            FileName = doc.FileName,
            FileId = doc.Id
        };

        // The bytes are copied into a resizable stream, because a MemoryStream built around an
        // existing array cannot grow.
        using var stream = new MemoryStream();
        using var streamBytes = new MemoryStream(documentBytes);
        await streamBytes.CopyToAsync(stream);

        // Markup compatibility content in every part is resolved as Office 2016 would read it
        // before any text is extracted.
        var openSettings = new OpenSettings { AutoSave = true, MarkupCompatibilityProcessSettings = new MarkupCompatibilityProcessSettings(MarkupCompatibilityProcessMode.ProcessAllParts, FileFormatVersions.Office2016) };

        using (WordprocessingDocument word = WordprocessingDocument.Open(stream, false, openSettings))
        {
            int textBlock = 1;
            // Only direct children of the body are read; content nested in other containers is not
            // extracted.
            foreach (var element in word.MainDocumentPart.Document.Body.Elements())
            {
                if (element is Paragraph paragraph)
                {
                    var text = paragraph.InnerText;
                    // Empty paragraphs use no block number, so numbers stay contiguous.
                    if (!string.IsNullOrEmpty(text))
                    {
                        result.Blocks.Add(new OcrBlockResult
                        {
                            TextBlock = textBlock,
                            Text = text
                        });

                        textBlock++;
                    }

                }
                else if (element is Table table)
                {
                    // Tables always add a block, even when every cell is empty.
                    var tableText = ConvertTableToString(table);
                    result.Blocks.Add(new OcrBlockResult
                    {
                        TextBlock = textBlock,
                        Text = tableText
                    });

                    textBlock++;
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Each row becomes one line, with cell paragraphs joined by "|". TrimEnd drops all trailing
    /// pipes, so cells "A", "", "" give "A". A cell with two paragraphs yields two columns.
    /// </summary>
    private static string ConvertTableToString(Table table)
    {
        var tablePipeStr = "";
        foreach (var row in table.Elements<TableRow>())
        {
            string rowString = "";
            foreach (var cell in row.Elements<TableCell>())
            {
                // Only direct paragraphs of a cell are read, so tables nested inside cells are
                // skipped.
                foreach (var paragraph in cell.Elements<DocumentFormat.OpenXml.Wordprocessing.Paragraph>())
                {
                    string valor = paragraph.InnerText.Trim();
                    rowString += valor + "|";
                }
            }
            tablePipeStr += rowString.TrimEnd('|') + Environment.NewLine;
        }

        return tablePipeStr;
    }
}
