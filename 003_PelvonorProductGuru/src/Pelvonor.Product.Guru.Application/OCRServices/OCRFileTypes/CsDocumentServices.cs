/*
 * Decodes an uploaded source-code file as UTF-8 and returns its whole text unsplit as a single
 * block on page 1, block 0, tagged with the upload's name and id.
 */
using System.Text;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.OCR;

namespace Pelvonor.Product.Guru.Application.OCRServices.OCRFileTypes
{
    public class CsDocumentServices : ICsDocumentServices
    {
        public async Task<OcrResult> Process(byte[] documentBytes, FileUpload doc)
        {
            var ocrResult = new OcrResult()
            {
                FileName = doc.FileName,
                FileId = doc.Id
            };

            var csContent = Encoding.UTF8.GetString(documentBytes);

            // Because everything sits on one page, later per-page grouping yields exactly one
            // record.
            ocrResult.Blocks.Add(new OcrBlockResult()
            {
                Page = 1,
                Text = csContent,
                TextBlock = 0
            });

            return ocrResult;
        }
    }
}
