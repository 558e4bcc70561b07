/*
 * Reads CSV bytes as UTF-8 line by line and turns each non-empty line into its own block on page
 * 1, so later per-page grouping joins all rows back into one page of text. No field parsing
 * happens; each line is kept as is, delimiters included.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.OCR;

namespace Pelvonor.Product.Guru.Application.OCRServices.OCRFileTypes
{
    public class CsvDocumentServices : ICsvDocumentServices
    {
        public async Task<OcrResult> Process(byte[] csvByteArray, FileUpload doc)
        {
            var result = new OcrResult
            {
                FileName = doc.FileName,
                FileId = doc.Id
            };

            using var stream = new MemoryStream(csvByteArray);
            using var reader = new StreamReader(stream, Encoding.UTF8);

            // Processa cada linha do CSV
            int lineNumber = 1; // Linha 1 é o cabeçalho
            while (!reader.EndOfStream)
            {
                var line = await reader.ReadLineAsync();

                if (!string.IsNullOrEmpty(line))
                {
                    result.Blocks.Add(new OcrBlockResult
                    {
                        Text = line,
                        TextBlock = lineNumber,
                        Page = 1
                    });

                    // The counter only advances on kept lines, so the lines a, blank, b give
                    // blocks 1 and 2.
                    lineNumber++;
                }
            }

            return result;
        }
    }
}
