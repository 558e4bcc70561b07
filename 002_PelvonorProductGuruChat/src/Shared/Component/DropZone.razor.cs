/*
 * Lets users pick files, keeps those that pass the extension, size and count checks, and sends the
 * running list to the parent through FilesLoaded. Accepted files build up in selectedFiles across
 * selections, and both the change handler and the drop handler raise FilesLoaded with that whole
 * list.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;


namespace Pelvonor.Product.Guru.Chat.Shared.Component
{
    public partial class DropZone
    {
        private InputFile fileInput;
        /// <summary>
        /// This list only grows here and is never cleared, so the count limit applies across
        /// repeated selections.
        /// </summary>
        private List<IBrowserFile> selectedFiles = new List<IBrowserFile>();
        [Parameter] public string AllowedExtensions { get; set; }
        [Parameter] public long MaxFileSize { get; set; }
        [Parameter] public int MaxFileCount { get; set; }
        [Parameter] public string CustomStyles { get; set; }
        [Parameter] public EventCallback<List<IBrowserFile>> FilesLoaded { get; set; }
        [Parameter] public RenderFragment<List<IBrowserFile>> DocumentRenderer { get; set; }
        [Parameter] public RenderFragment Text { get; set; }
        async Task HandleFileChange(InputFileChangeEventArgs e)
        {

            // Passing FileCount as the maximum lets every chosen file through, since
            // GetMultipleFiles throws when more files are chosen than its maximum, which defaults
            // to ten.
            foreach (var browserFile in e.GetMultipleFiles(e.FileCount))
            {
                if (ValidateFile(browserFile))
                {
                    selectedFiles.Add(browserFile);
                }
            }
            await FilesLoaded.InvokeAsync(selectedFiles);
        }


        private void HandleDragOver(DragEventArgs e)
        {
            e.DataTransfer.DropEffect = "move";
        }

        void HandleDragEnter(DragEventArgs args)
        {
            args.DataTransfer.EffectAllowed = "move";
        }

        async Task HandleDrop(DragEventArgs e)
        {
            string[] files = e.DataTransfer.Files;

            foreach (string file in files)
            {
                Console.WriteLine(file);
            }
            await FilesLoaded.InvokeAsync(selectedFiles);
        }

        private bool ValidateFile(IBrowserFile file)
        {
            if (AllowedExtensions != null && AllowedExtensions.Length > 0)
            {
                var fileExtension = Path.GetExtension(file.Name);
                // This is a substring test on the whole setting, so a value of ".pdf,.docx"
                // accepts a file ending in ".pdf".
                if (!AllowedExtensions.Contains(fileExtension))
                {
                    return false;
                }
            }

            if (MaxFileSize > 0 && file.Size > MaxFileSize)
            {
                return false;
            }

            // A value of zero or less turns this check off. With MaxFileCount set to 3 and three
            // files already kept, every further file is rejected.
            if (MaxFileCount > 0 && selectedFiles.Count >= MaxFileCount)
            {
                return false;
            }

            return true;
        }
    }
}
