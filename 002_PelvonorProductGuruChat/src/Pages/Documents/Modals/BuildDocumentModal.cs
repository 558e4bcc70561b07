/*
 * Renders a modal where the user picks one template file and one contact bot, then sends the file
 * bytes together with a BuiltDocument record to BuiltDocumentApiServices. On initialization it
 * loads contact groups from the server and preselects the first bot. A file change reads the
 * chosen file into memory. A valid form submit fills the document from the file, the selected bot
 * and the authenticated tenant, calls the API, closes the modal and publishes the document through
 * CreateBuildDocumentStateService.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Models;
using Pelvonor.Product.Guru.Chat.Pages.Documents.BaseStateServices;
using Pelvonor.Product.Guru.Chat.Shared.Component;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Infrastructure;

namespace Pelvonor.Product.Guru.Chat.Pages.Documents.Modals
{
    public class BuildDocumentModal : BuiltDocumentsBaseStateServices
    {
        private Guid _formId = Guid.NewGuid(); // Unique Id for the FORM part.
        private Guid _selectedContactBot;
        /// <summary>
        /// Holds at most one entry, because HandleFileChange clears it before adding; each entry
        /// pairs the wrapped browser file with its full contents.
        /// </summary>
        private List<Tuple<CustomBrowserFile, byte[]>> SelectedFiles { get; set; } = [];

        [Inject] private ClaimsChecker ClaimsChecker { get; set; }

        public BuiltDocument Document;
        public Modal Instance { get; [param: AllowNull]set; }
        private string ToString(BotACL x) => x?.ContactBotname ?? string.Empty;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Modal>(0);
            builder.AddComponentParameter(1, "ShowLoadBar", true);
            builder.AddAttribute(2, "Title", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.AddMarkupContent(3, "Build Document");
            }));
            builder.AddAttribute(4, "Body", (RenderFragment)(bodyBuilder =>
            {
                bodyBuilder.OpenComponent<EditForm>(5);
                bodyBuilder.AddComponentParameter(6, "Model", Document);
                bodyBuilder.AddComponentParameter(7, "id", _formId);
                bodyBuilder.AddComponentParameter(8, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleSubmit));
                bodyBuilder.AddAttribute(9, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
                {
                    formBuilder.OpenElement(10, "div");
                    formBuilder.AddAttribute(11, "class", "mb-3");
                    formBuilder.AddMarkupContent(12, "<label for=\"template\" class=\"form-label\">Select Template</label>");
                    formBuilder.OpenElement(13, "div");
                    formBuilder.AddAttribute(14, "id", "template");
                    formBuilder.AddAttribute(15, "class", "mb-3 input-group mb-3 input-group d-flex justify-content-center");
                    formBuilder.OpenComponent<InputFile>(16);
                    formBuilder.AddComponentParameter(17, "class", "form-control form-control-sm");
                    formBuilder.AddComponentParameter(18, "maxfilesize", "100485760");
                    // The accept filter and the extension check in HandleFileChange both read
                    // AcceptedFilesExtensions, so the picker and the check agree on allowed types.
                    formBuilder.AddComponentParameter(19, "accept", string.Join(',', StaticConfiguration.AcceptedFilesExtensions));
                    formBuilder.AddComponentParameter(20, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, args => HandleFileChange(args)));
                    formBuilder.CloseComponent();
                    formBuilder.AddMarkupContent(21, "<div class=\"input-group-append\"></div>");
                    formBuilder.CloseElement();
                    formBuilder.CloseElement();

                    formBuilder.OpenElement(23, "div");
                    formBuilder.AddAttribute(24, "class", "mb-3");
                    formBuilder.AddMarkupContent(25, "<label for=\"selectBot\" class=\"form-label\">Select Bot</label>");
                    formBuilder.OpenElement(26, "select");
                    formBuilder.AddAttribute(27, "class", "form-select");
                    formBuilder.AddAttribute(28, "aria-label", "Default select example");
                    formBuilder.AddAttribute(29, "value", BindConverter.FormatValue(_selectedContactBot));
                    // Binds the select to _selectedContactBot as a Guid; SetUpdatesAttributeName
                    // lets the renderer keep the value attribute in step with the user's choice.
                    formBuilder.AddAttribute(30, "onchange", EventCallback.Factory.CreateBinder<Guid>(this, value => _selectedContactBot = value, _selectedContactBot));
                    formBuilder.SetUpdatesAttributeName("value");
                    // Bots from every group are listed flat in group order, with the bot Id as
                    // each option value; group names are not shown.
                    foreach (var group in ContactGroupsStateServices.ContactListGroup)
                    {
                        foreach (var bot in group.ContactBots)
                        {
                            formBuilder.OpenElement(31, "option");
                            formBuilder.AddAttribute(32, "value", bot.Id);
                            formBuilder.AddContent(33, bot.Name);
                            formBuilder.CloseElement();
                        }
                    }
                    formBuilder.CloseElement();
                    formBuilder.CloseElement();
                }));
                bodyBuilder.CloseComponent();
            }));
            builder.AddAttribute(34, "Footer", (RenderFragment)(footerBuilder =>
            {
                footerBuilder.OpenElement(35, "button");
                // While loading, the button turns into a plain button, so another click cannot
                // submit the form a second time.
                footerBuilder.AddAttribute(36, "type", Instance.IsLoading ? "button" : "submit");
                // The footer sits outside the EditForm, so this button reaches the form through
                // the HTML form attribute, which must match the id given to the EditForm.
                footerBuilder.AddAttribute(37, "form", _formId);
                footerBuilder.AddAttribute(38, "class", "btn btn-action-modal");
                footerBuilder.AddContent(39, Instance.IsLoading ? "Processing..." : "Build Document");
                footerBuilder.CloseElement();
                footerBuilder.OpenElement(41, "button");
                footerBuilder.AddAttribute(42, "type", "button");
                footerBuilder.AddAttribute(43, "class", "btn btn-cancel-modal");
                footerBuilder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Instance.Close()));
                footerBuilder.AddContent(45, "Close");
                footerBuilder.CloseElement();
            }));
            // Instance is set only once the modal has rendered; the footer and HandleSubmit both
            // rely on it.
            builder.AddComponentReferenceCapture(46, value => Instance = (Modal)value);
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            Document = new BuiltDocument();
            await ContactGroupsStateServices.RefreshListFromServer();
            // Defaults to the first bot of the first group that has any, which matches the option
            // the select lists first; with no bots it stays Guid.Empty.
            _selectedContactBot = ContactGroupsStateServices.ContactListGroup.SelectMany(x => x.ContactBots).FirstOrDefault()?.Id ?? Guid.Empty;
        }

        private async Task HandleSubmit()
        {
            // With no accepted file, submit does nothing and the modal stays open.
            if (SelectedFiles.Count == 0) return;
            Instance.ShowLoading();
            // The chained assignment also sets TenantId, but TenantId is reassigned below from the
            // authenticated user, so only ContactBotId keeps the selected bot.
            Document.TenantId = Document.ContactBotId = _selectedContactBot;
            Document.Name = SelectedFiles.FirstOrDefault().Item1.BrowserFile.Name;
            // Type is the extension without its dot and keeps its case: 'Quote.DOCX' gives 'DOCX'.
            Document.Type = Path.GetExtension(SelectedFiles.FirstOrDefault().Item1.BrowserFile.Name).TrimStart('.');
            Document.TenantId = AuthStateServices.GetAuthenticatedUser().CurrentTenantId;
            Document.TenantName = AuthStateServices.GetAuthenticatedUser().CurrentTenantName;
            // Sends the bytes of the single selected file along with the filled document.
            await BuiltDocumentApiServices.Create(Document, SelectedFiles.FirstOrDefault().Item2);
            Instance.HideLoading();
            Instance.Close();
            // Publishing the document on the state service lets its subscribers react to the newly
            // built document after the modal closes.
            CreateBuildDocumentStateService.StateValue = Document;
            StateHasChanged();
        }

        private async Task HandleFileChange(InputFileChangeEventArgs args)
        {
            // Clearing first means a rejected file also discards any earlier selection, so a later
            // submit does nothing.
            SelectedFiles.Clear();
            var file = args.File;
            // Lower-casing lets 'Report.PDF' match as '.pdf', the dotted form that
            // Path.GetExtension returns.
            var fileExtension = Path.GetExtension(file.Name).ToLower();

            // Files over 104857600 bytes are dropped without notice; the same cap is passed to
            // OpenReadStream, whose much smaller default limit would otherwise reject large files.
            if (!StaticConfiguration.AcceptedFilesExtensions.Contains(fileExtension) || file.Size > 104857600) return;

            // Convert the file to a byte array
            await using var stream = file.OpenReadStream(104857600);

            // The whole file is buffered in memory because the API call takes the contents as a
            // byte array.
            using var memoryStream = new MemoryStream();
            await stream.CopyToAsync(memoryStream);
            var fileBytes = memoryStream.ToArray();
            var browserFile = new CustomBrowserFile(file);
            SelectedFiles.Add(new Tuple<CustomBrowserFile, byte[]>(browserFile, fileBytes));
        }
    }
}
