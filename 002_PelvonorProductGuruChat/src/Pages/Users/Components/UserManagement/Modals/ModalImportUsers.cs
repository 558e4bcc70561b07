/*
 * Modal dialog for importing users from a spreadsheet. Choosing an .xlsx file makes
 * HandleFileChange read it fully into memory and keep it in SelectedFile, and the Import button
 * then sends that file and its bytes to the user API. The file name link in the body fetches a
 * blank layout as base64 and passes it to a browser-side DownloadFile function. Instance is filled
 * by the reference capture during rendering and is used by the import, download and close actions,
 * so those can only run after the modal has rendered.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Shared.Component;

namespace Pelvonor.Product.Guru.Chat.Pages.Users.Components.UserManagement.Modals
{
    public class ModalImportUsers : ComponentBase
    {
        /// <summary>
        /// Stays null until the first render has captured the Modal component.
        /// </summary>
        public Modal Instance { get; [param: AllowNull] set; }

        /// <summary>
        /// Pairs the chosen browser file with its full contents; both items are default until a
        /// valid .xlsx file has been read, and the import handler treats a null first item as no
        /// file chosen.
        /// </summary>
        private Tuple<IBrowserFile, byte[]?> SelectedFile { get; set; } = new Tuple<IBrowserFile, byte[]?>(default, default);
        
        [Inject] private IUserApiServices UserApiServices { get; set; }
        [Inject] private ISnackbar Snackbar { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Inject] private ClaimsChecker ClaimsChecker { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Modal>(0);
            builder.AddComponentParameter(1, "ShowLoadBar", true);
            builder.AddAttribute(2, "Title", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.AddMarkupContent(3, "\r\n        Import Layout\r\n    ");
            }));
            builder.AddAttribute(4, "Body", (RenderFragment)(bodyBuilder =>
            {
                bodyBuilder.OpenComponent<MudGrid>(5);
                bodyBuilder.AddAttribute(6, "ChildContent", (RenderFragment)(gridBuilder =>
                {
                    gridBuilder.OpenComponent<MudItem>(7);
                    gridBuilder.AddComponentParameter(8, "xs", 12);
                    gridBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenComponent<InputFile>(10);
                        itemBuilder.AddComponentParameter(11, "class", "form-control form-control-sm custom-input-file");
                        itemBuilder.AddComponentParameter(12, "style", "border-radius: 25px");
                        // The same byte limit is passed to OpenReadStream in HandleFileChange, so
                        // keep the two values equal.
                        itemBuilder.AddComponentParameter(13, "maxfilesize", "262144000");
                        itemBuilder.AddComponentParameter(14, "accept", "xlsx");
                        // Each change replaces the selection; the extension check in
                        // HandleFileChange is what keeps non-.xlsx files out of SelectedFile.
                        itemBuilder.AddComponentParameter(15, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, new Func<InputFileChangeEventArgs, Task>(args => HandleFileChange(args))));
                        itemBuilder.CloseComponent();
                    }));
                    gridBuilder.CloseComponent();
                    gridBuilder.AddMarkupContent(16, "\r\n        ");
                    gridBuilder.OpenComponent<MudItem>(17);
                    gridBuilder.AddComponentParameter(18, "xs", 12);
                    gridBuilder.AddAttribute(19, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenElement(20, "span");
                        itemBuilder.AddAttribute(21, "class", "pointer");
                        // Clicking the file name downloads the blank import layout; it does not
                        // choose a file.
                        itemBuilder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(HandleDownloadLayout)));
                        itemBuilder.AddMarkupContent(23, "<h6 class=\"font-size-12 text-white mb-0 text-dotted\">Import_Layout_Users.xlsx</h6>");
                        itemBuilder.CloseElement();
                    }));
                    gridBuilder.CloseComponent();
                }));
                bodyBuilder.CloseComponent();
            }));
            builder.AddAttribute(24, "Footer", (RenderFragment)(footerBuilder =>
            {
                footerBuilder.OpenElement(25, "button");
                footerBuilder.AddAttribute(26, "type", "button");
                footerBuilder.AddAttribute(27, "class", "btn btn-action-modal");
                footerBuilder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(async () => await HandleUploadLayout())));
                footerBuilder.AddContent(29, "Import");
                footerBuilder.CloseElement();
                footerBuilder.AddMarkupContent(30, "\r\n        ");
                footerBuilder.OpenElement(31, "button");
                footerBuilder.AddAttribute(32, "type", "button");
                footerBuilder.AddAttribute(33, "class", "btn btn-cancel-modal");
                // Closing does not reset SelectedFile, so a file chosen earlier stays selected if
                // this same instance is shown again.
                footerBuilder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => Instance.Close())));
                footerBuilder.AddContent(35, "Close");
                footerBuilder.CloseElement();
            }));
            // Stores the rendered Modal in Instance; every handler that touches Instance depends
            // on this capture having run.
            builder.AddComponentReferenceCapture(36, component => Instance = (Modal)component);
            builder.CloseComponent();
            builder.AddMarkupContent(37, "\r\n\r\n\r\n\r\n");
        }

        /// <summary>
        /// Shows the load bar, sends the selected file, then reports the outcome in a snackbar; the
        /// dialog closes only on success, so after a failure the user can pick another file and try
        /// again.
        /// </summary>
        private async Task HandleUploadLayout()
        {
            await Instance.ShowLoading();

            // The null check short-circuits, so with no file chosen the API is not called and the
            // error branch runs; a false result from ImportFromFile lands in the same branch.
            if (SelectedFile.Item1 != null && await UserApiServices?.ImportFromFile(SelectedFile.Item1, SelectedFile.Item2))
            {
                await Instance.HideLoading();
                // A true result is reported as still processing, not as finished, and the dialog
                // closes right after.
                Snackbar.Add("The Layout is processing", Severity.Info);
                await Instance.Close();
            }
            else
            {
                await Instance.HideLoading();
                Snackbar.Add("The Layout could not be imported", Severity.Error);
            }
        }

        /// <summary>
        /// Fetches the layout as a base64 string and triggers a browser download named
        /// Import_Layout_Users.xlsx; a null or empty string skips the download without a message,
        /// and the load bar is hidden in both cases.
        /// </summary>
        private async Task HandleDownloadLayout()
        {
            await Instance.ShowLoading();

            string base64File = await UserApiServices?.DownloadImportLayout();
            if (!string.IsNullOrEmpty(base64File))
            {
                // DownloadFile must be a JavaScript function available on the page that takes the
                // base64 data and a file name.
                await JSRuntime.InvokeVoidAsync("DownloadFile", base64File, "Import_Layout_Users.xlsx");
            }

            await Instance.HideLoading();
        }

        private async Task HandleFileChange(InputFileChangeEventArgs args)
        {
            // Clearing first means a rejected or unreadable file leaves nothing selected instead
            // of the previous file.
            SelectedFile = new Tuple<IBrowserFile, byte[]?>(default, default);

            IBrowserFile fileSelected = args.File;
            // The extension is lower-cased before comparing, so Data.XLSX gives .xlsx and is
            // accepted, while data.csv returns here with SelectedFile still empty.
            if (Path.GetExtension(fileSelected.Name).ToLower() != ".xlsx") return;

            // OpenReadStream rejects files above this byte limit, which equals the maxfilesize
            // given to InputFile.
            await using var fs = fileSelected.OpenReadStream(maxAllowedSize: 262144000);
            using var ms = new MemoryStream();

            await fs.CopyToAsync(ms);
            // The whole file is buffered in memory, so the size limit also bounds the memory this
            // component holds.
            byte[] bytes = ms.ToArray();
            SelectedFile = new Tuple<IBrowserFile, byte[]?>(fileSelected, bytes);
        }
    }
}
