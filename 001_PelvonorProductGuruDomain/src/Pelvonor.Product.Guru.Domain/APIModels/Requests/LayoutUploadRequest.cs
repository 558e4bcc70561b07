/*
 * Uploads a layout as its LayoutProcess record, its file content as a string and a source.
 */
using Pelvonor.Product.Guru.Domain.Layouts;

namespace Pelvonor.Product.Guru.Domain.APIModels.Requests
{
    public class LayoutUploadRequest
    {
        public LayoutProcess Layout { get; set; }
        public string Content { get; set; }
        public string Source { get; set; }
    }
}
