/*
 * Wraps an entire document, decoded as UTF-8, into a single unsplit block on page 1 with TextBlock
 * 0. The work completes synchronously even though the method is async.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System.Text;
using System.Threading.Channels;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.PiiEntityRecognition;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Blobs;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.OCR;

namespace Pelvonor.Product.Guru.Application.OCRServices.OCRFileTypes;

public class TextDocumentServices : ITextDocumentServices
{
    public async Task<OcrResult> Process(byte[] documentBytes, FileUpload doc)
    {
        var result = new OcrResult
        {
            FileName = doc.FileName,
            FileId = doc.Id
        };

        // With the standard UTF-8 encoder, invalid byte sequences are replaced with a replacement
        // character instead of raising an error.
        var content = Encoding.UTF8.GetString(documentBytes);

        result.Blocks.Add(new OcrBlockResult
        {
            Page = 1,
            Text = content,
            TextBlock = 0
        });

        return result;
    }
}
