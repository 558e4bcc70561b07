using Microsoft.AspNetCore.Components.Forms;

namespace Pelvonor.Product.Guru.Tests.Chat
{
    /// <summary>A file picked in the browser, as Blazor hands it over: opening it for more than the allowed size throws.</summary>
    public sealed class BrowserFile(string name, long size) : IBrowserFile
    {
        public string Name => name;
        public DateTimeOffset LastModified => DateTimeOffset.Now;
        public long Size => size;
        public string ContentType => "application/octet-stream";

        /// <summary>
        /// The default limit is the interface's own 512000 bytes, so callers that omit the size
        /// fail on bigger files as they would in the browser. Only the length of the content
        /// matters.
        /// </summary>
        public Stream OpenReadStream(long maxAllowedSize = 512000, CancellationToken cancellationToken = default) =>
            size > maxAllowedSize ? throw new IOException($"Supplied file with size {size} bytes exceeds the maximum of {maxAllowedSize} bytes.") : new MemoryStream(new byte[size]);
    }
}
