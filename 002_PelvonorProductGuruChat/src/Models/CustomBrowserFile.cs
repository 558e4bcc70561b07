/*
 * Pairs a browser-uploaded file with per-file UI flags. The wrapped IBrowserFile is fixed at
 * construction, while the flags can change later.
 */
using Microsoft.AspNetCore.Components.Forms;

namespace Pelvonor.Product.Guru.Chat.Models
{
    public class CustomBrowserFile
    {
        public readonly IBrowserFile BrowserFile;

        public CustomBrowserFile(IBrowserFile browserFile)
        {
            BrowserFile = browserFile;
        }

        /// <summary>
        /// Both flags start false.
        /// </summary>
        public bool SanitizeData { get; set; }
        public bool IsLoading { get; set; }
    }
}
