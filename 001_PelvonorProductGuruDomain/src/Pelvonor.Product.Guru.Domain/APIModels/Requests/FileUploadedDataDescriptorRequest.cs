/*
 * Attaches a data descriptor string to an uploaded file, given by its id.
 */
namespace Pelvonor.Product.Guru.Domain.APIModels.Requests
{
    public class FileUploadedDataDescriptorRequest
    {
        public Guid FileUploadedId { get; set; }
        public string DataDescriptor { get; set; }
    }
}
