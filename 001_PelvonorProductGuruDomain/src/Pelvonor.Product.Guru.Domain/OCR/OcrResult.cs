/*
 * OCR output for one file: its id, name and checksum, plus text blocks each tagged with a page and
 * block number.
 */
namespace Pelvonor.Product.Guru.Domain.OCR
{
    public class OcrResult
    {
        public Guid FileId { get; set; }
        public string FileName {  get; set; }
        public string CheckSum { get; set; }
        /// <summary>
        /// Starts empty, so blocks can be appended without a null check.
        /// </summary>
        public List<OcrBlockResult> Blocks { get; set; } = new List<OcrBlockResult>();

    }

    public class OcrBlockResult
    {
        public int Page { get; set; }
        public int TextBlock { get; set; }
        public string Text { get; set; }

    }
}
