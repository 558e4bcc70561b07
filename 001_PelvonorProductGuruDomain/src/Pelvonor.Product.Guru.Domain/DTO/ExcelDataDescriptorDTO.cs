/*
 * Describes an uploaded spreadsheet: the upload, tenant and bot it belongs to, its country,
 * account code and file name, and its worksheet structures; it holds data only.
 */
namespace Pelvonor.Product.Guru.Domain.DTO
{
    public class ExcelDataDescriptorDTO
    {
        public Guid Id { get; set; }
        public Guid FileUploadId { get; set; }
        public Guid TenantId { get; set; }
        public Guid BotId { get; set; }
        public string Country { get; set; }
        public string AccountCode { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// Worksheets is nullable, so readers must handle a missing list as well as an empty one.
        /// </summary>
        public List<WorksSheetExtructure>? Worksheets { get; set; }
        public bool Deleted { get; set; }
        public string Author { get; set; }
    }
}
