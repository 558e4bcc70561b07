/*
 * Turns a PDF into an OcrResult of page-numbered paragraphs using the Document Intelligence
 * "prebuilt-layout" model, and caches the serialized result in blob storage. Process checks the
 * cache first, with a key built from the file's checksum or, if there is none, from its bot and
 * file id. A cached result that has blocks is reused after the current file's name and id are
 * stamped on it. Otherwise each page's text is split on blank lines into numbered paragraphs, and
 * the result is uploaded as JSON so that later calls skip the analysis.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System.Text;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.DocumentIntelligence;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Blobs;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.OCR;

namespace Pelvonor.Product.Guru.Application.OCRServices.OCRFileTypes;

public class PdfDocumentServices : IPdfDocumentServices
{
    private readonly IDocumentIntelligenceServices _documentIntelligenceServices;
    private readonly IBlobService _blobServices;
    private readonly IConfiguration _configuration;

    public PdfDocumentServices(IDocumentIntelligenceServices documentIntelligenceServices,
        IBlobService blobServices,
        IConfiguration configuration)
    {
        _documentIntelligenceServices = documentIntelligenceServices;
        _blobServices = blobServices;
        _configuration = configuration;
    }

    public async Task<OcrResult> Process(Stream file, FileUpload doc)
    {
        if (_blobServices.Exists(_configuration["Blob:Container"], ResultCachePath(doc)))
        {
            var result = JsonConvert.DeserializeObject<OcrResult>(await _blobServices.GetText(_configuration["Blob:Container"], ResultCachePath(doc)));
            // A cached result with no blocks is ignored, so the document is analysed again and the
            // cache entry is overwritten.
            if (result.Blocks.Count != 0)
            {
                // Name and id are reset because a checksum-keyed entry can be shared by different
                // uploads with the same content.
                result.FileName = doc.FileName;
                result.FileId = doc.Id;
                return result;
            }
        }

        var ocrResult = new OcrResult
        {
            FileName = doc.FileName,
            FileId = doc.Id
        };

        // Each entry's key becomes the block's page number and its value is that page's full text.
        var pdfTextAnalysis = await _documentIntelligenceServices.GetAsPageString(file, "prebuilt-layout");

        foreach (var pageLayout in pdfTextAnalysis)
        {
            var paragraphs = SplitTextIntoParagraphs(pageLayout.Value);
            foreach (var paragraph in paragraphs)
            {
                ocrResult.Blocks.Add(new OcrBlockResult
                {
                    Page = pageLayout.Key,
                    Text = paragraph.Value,
                    TextBlock = paragraph.Key,
                });
            }
        }

        // The result is written to the cache even when it has no blocks.
        await _blobServices.Upload(_configuration["Blob:Container"], ResultCachePath(doc), Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(ocrResult)));

        return ocrResult;
    }

    private static Dictionary<int, string> SplitTextIntoParagraphs(string text)
    {
        var paragraph = new Dictionary<int, string>();
        // Example: "A\n\nB" gives {1:"A", 2:"B"}, text with no blank line gives a single
        // paragraph, and an empty string gives {1:""}.
        var paragraphs = text.Split(new[] { "\n\n" }, StringSplitOptions.None);
        for (int i = 0; i < paragraphs.Length; i++)
        {
            paragraph.Add(i + 1, paragraphs[i].Trim());
        }

        return paragraph;
    }

    private string ResultCachePath(FileUpload doc)
    {
        // A checksum key lets identical content share one cache entry across bots and uploads,
        // while the fallback path is scoped to a single bot and file.
        if (!string.IsNullOrEmpty(doc.CheckSum))
        {
            return $"/OcrProcessDocuments/Cache/CheckSum/{doc.CheckSum}.txt";
        }

        return $"/OcrProcessDocuments/Cache/ContactBot/{doc.ContactBotId}/{doc.Id}.txt";
    }
}
