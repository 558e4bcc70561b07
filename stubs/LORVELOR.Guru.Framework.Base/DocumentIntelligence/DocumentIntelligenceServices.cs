// Replaces the maker's framework (LORVELOR.Guru.Framework.Base), which cannot be had: PDF text per page, read with PdfPig instead of Azure Document Intelligence.
using UglyToad.PdfPig;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.DocumentIntelligence
{
    public interface IDocumentIntelligenceServices
    {
        Task<Dictionary<int, string>> GetAsPageString(Stream file, string modelId);
    }

    /// <summary>
    /// Text of each PDF page keyed by its 1-based page number, in reading order; paragraphs are separated by a blank
    /// line ("\n\n"). The model id (e.g. "prebuilt-layout") is not used: no layout model runs here.
    /// </summary>
    public class DocumentIntelligenceServices : IDocumentIntelligenceServices
    {
        public async Task<Dictionary<int, string>> GetAsPageString(Stream file, string modelId)
        {
            using var buffer = new MemoryStream();
            await file.CopyToAsync(buffer);
            using var pdf = PdfDocument.Open(buffer.ToArray());
            return pdf.GetPages().ToDictionary(
                page => page.Number,
                page => ContentOrderTextExtractor.GetText(page, true).Replace("\r\n", "\n"));
        }
    }
}
