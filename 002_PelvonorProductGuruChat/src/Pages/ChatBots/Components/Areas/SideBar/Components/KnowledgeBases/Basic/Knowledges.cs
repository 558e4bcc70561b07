/*
 * Sidebar panel that lists a contact's knowledge-base files and lets the user upload, download,
 * publish, unpublish and delete them, and edit an Excel file's structure. File data and toggle
 * values live in injected state services. The component subscribes to their change events during
 * initialisation, rerenders when they fire, and unsubscribes in Dispose. A file pick flows through
 * HandleFileChange into SelectedFiles, and Upload then hands them to the knowledge-base state
 * service. Until the first server load finishes, only skeleton placeholders are rendered; after
 * that come the header, two bound toggles, the uploader and the newest-first file cards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.StateServices.ContactBots;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.Models;
using Pelvonor.Product.Guru.Chat.Shared.Component;
using Pelvonor.Product.Guru.Chat.StateServices;
using Pelvonor.Product.Guru.Chat.StateServices.KnowledgeBases;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Infrastructure;
using Pelvonor.Product.Guru.Chat.Pages.ChatBots.Modals;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.SideBar.Components.KnowledgeBases.Basic;

public class Knowledges : ComponentBase, IDisposable
{
    [Inject]
    private IJSRuntime JSRuntime { get; set; } = null!;
    [Inject] 
    private ClaimsChecker ClaimsChecker { get; set; } = null!;
    [Inject] 
    private ContactBotStateServices SelectedContactStateService { get; set; } = null!;
    [Inject] 
    private KnowledgeBaseStateService KnowledgeBaseStateService { get; set; } = null!;
    [Inject] 
    private KnowledgeSourceAnonymizerStateService<bool> KnowledgeSourceAnonymizerStateService { get; set; } = null!;
    [Inject] 
    private PlaygroundStateService PlaygroundStateService { get; set; } = null!;
    [Inject] 
    private ChatMessagesStateService ChatMessagesStateService { get; set; } = null!;
    [Inject] 
    private KnowledgeBaseAdvanceViewStateService<bool> KnowledgeBaseAdvanceViewState { get; set; } = null!;
    [Inject] 
    private IExcelDataDescriptorApiServices _excelDataDescriptorApiServices { get; set; }

    /// <summary>
    /// Set by the component reference capture in BuildRenderTree. It stays null while the loading
    /// skeleton is shown, because the modal is only emitted once loading ends.
    /// </summary>
    private ModalExcelDescriptor? AddModalExcelDescriptor { get; set; }
    private bool _fileSelected;
    /// <summary>
    /// Both handler delegates are kept in fields so Dispose can unsubscribe the exact instances
    /// that were added; a fresh lambda there would not match, and the subscription would remain.
    /// </summary>
    private Action? _contactChangedHandler;
    private Action? _refreshViewHandler;
    
    /// <summary>
    /// True while Upload awaits the state service; BuildUploader swaps the file input for an
    /// animation during that time.
    /// </summary>
    private bool IsUploading { get; set; }
    /// <summary>
    /// Set at the start of initialisation; while it is true, the whole render is ten skeleton
    /// placeholders.
    /// </summary>
    private bool IsLoading { get; set; }
    private bool PlayGround { get; set; }
    /// <summary>
    /// The actual list of files that you would like to upload.
    /// </summary>
    List<Tuple<CustomBrowserFile, byte[]>> SelectedFiles { get; set; } = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Early return: while loading, none of the header, toggles, uploader, list or modal are
        // rendered.
        if (IsLoading)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "margin-top: 25px");
            for (var index = 0; index < 10; index++)
            {
                builder.OpenComponent<LoadingSkeleton>(2);
                builder.CloseComponent();
            }
            builder.CloseElement();
            return;
        }

        BuildHeader(builder);
        builder.AddMarkupContent(11, "\r\n    ");
        BuildSwitches(builder);
        BuildUploader(builder);
        builder.AddMarkupContent(49, "<hr>");

        builder.OpenComponent<ScrollContainer>(50);
        // The file list is handed to ScrollContainer as its child content, so BuildFileList runs
        // when the container renders it.
        builder.AddAttribute(51, "ChildContent", (RenderFragment)BuildFileList);
        builder.CloseComponent();

        builder.OpenComponent<ModalExcelDescriptor>(118);
        // Gives OpenExcelDataDescriptorModal access to the modal instance; the capture is applied
        // after this render completes.
        builder.AddComponentReferenceCapture(119, reference => AddModalExcelDescriptor = (ModalExcelDescriptor)reference);
        builder.CloseComponent();
    }

    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "style", "margin-top: 15px; margin-bottom: 15px; display: flex; justify-content: space-between; align-items: center");
        builder.AddMarkupContent(5, "<h5 class=\"font-size-13 text-white mb-0 default-Font\" style=\"margin-right: 10px;\">Knowledge Bases</h5>\r\n        ");
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "style", "display: flex; align-items: center; border-bottom: 1px dotted");
        builder.AddAttribute(8, "class", "pointer");
        // Clicking the Advance View label toggles the advanced view state and closes the sidebar
        // through HandleDisplayDropZone.
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleDisplayDropZone));
        builder.AddMarkupContent(10, "<h6 class=\"font-size-13 text-white mb-0\" style=\"margin-right: 10px;\">Advance View</h6>\r\n            <i class=\"bx bxs-cog\"></i>");
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildSwitches(RenderTreeBuilder builder)
    {
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "mb-3");

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "form-check form-switch");
        builder.AddAttribute(16, "style", "padding: 0");
        builder.AddMarkupContent(17, "<label class=\"form-check-label\" for=\"check-playground\" style=\"font-size: 12px;\">Playground</label>\r\n            ");
        builder.OpenElement(18, "input");
        builder.AddAttribute(19, "type", "checkbox");
        builder.AddAttribute(20, "class", "form-check-input");
        builder.AddAttribute(21, "id", "check-playground");
        // Input events clear the chat history and set the playground flag; the change binder below
        // also writes the flag from the checkbox value.
        builder.AddAttribute(22, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandlePlaygroundChange));
        builder.AddAttribute(23, "value", PlaygroundStateService.Playground);
        builder.AddAttribute(24, "style", "float: right");
        // The checked value, the onchange binder and SetUpdatesAttributeName together form
        // Blazor's two-way checkbox binding: the renderer treats the event as having already
        // updated checked, so the box stays in step with the state service.
        builder.AddAttribute(25, "checked", BindConverter.FormatValue(PlaygroundStateService.Playground));
        builder.AddAttribute(26, "onchange", EventCallback.Factory.CreateBinder(this, value => PlaygroundStateService.Playground = value, PlaygroundStateService.Playground));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(27, "\r\n        ");

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "form-check form-switch");
        builder.AddAttribute(30, "style", "padding: 0");
        builder.AddMarkupContent(31, "<label class=\"form-check-label\" for=\"check-sanitize-data\" style=\"font-size: 12px;\">Source Anonymizer</label>\r\n            ");
        builder.OpenElement(32, "input");
        builder.AddAttribute(33, "type", "checkbox");
        builder.AddAttribute(34, "class", "form-check-input");
        builder.AddAttribute(35, "id", "check-sanitize-data");
        builder.AddAttribute(36, "style", "float: right");
        // Same two-way binding, here against the anonymizer state; its value is copied onto each
        // file chosen later in HandleFileChange.
        builder.AddAttribute(37, "checked", BindConverter.FormatValue(KnowledgeSourceAnonymizerStateService.StateValue));
        builder.AddAttribute(38, "onchange", EventCallback.Factory.CreateBinder(this, value => KnowledgeSourceAnonymizerStateService.StateValue = value, KnowledgeSourceAnonymizerStateService.StateValue));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void BuildUploader(RenderTreeBuilder builder)
    {
        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "mb-3 input-group mb-3 input-group d-flex justify-content-center");
        // While an upload runs, the input is replaced, so a new selection can only start once
        // Upload resets IsUploading.
        if (IsUploading)
        {
            builder.AddMarkupContent(41, "<lottie-player src=\"assets/images/json/73655-upload-document.json\" background=\"transparent\" speed=\"1\" style=\"width: 100px; height: 100px;\" loop autoplay></lottie-player>");
        }
        else
        {
            builder.OpenComponent<InputFile>(42);
            builder.AddAttribute(43, "class", "form-control form-control-sm custom-input-file");
            builder.AddAttribute(44, "style", "border-radius: 25px");
            // This byte limit matches both the size check and the read-stream limit in
            // HandleFileChange; the three must stay equal, or accepted files could fail to read.
            builder.AddAttribute(45, "maxfilesize", "262144000");
            // The accept list comes from the same configured extensions that HandleFileChange
            // checks, so the picker filter and the later check agree.
            builder.AddAttribute(46, "accept", string.Join(',', StaticConfiguration.AcceptedFilesExtensions));
            builder.AddAttribute(47, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandleFileChange));
            builder.AddAttribute(48, "multiple", true);
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    private void BuildFileList(RenderTreeBuilder builder)
    {
        // Cards are ordered newest first by CreatedAt; the list itself is whatever the state
        // service last loaded.
        foreach (var fileUpload in KnowledgeBaseStateService.ContactFiles.OrderByDescending(x => x.CreatedAt))
        {
            BuildFileCard(builder, fileUpload);
        }

        // The hint appears only above 50 entries: 51 files shows it, while exactly 50 does not.
        if (KnowledgeBaseStateService.ContactFiles.Count > 50)
        {
            builder.OpenElement(109, "div");
            builder.AddAttribute(110, "style", "text-align: left");
            builder.OpenComponent<MudBlazor.MudTooltip>(111);
            builder.AddAttribute(112, "Text", "Showing the 50 recent uploaded documents, more information see Advance View");
            builder.AddAttribute(113, "Placement", MudBlazor.Placement.Bottom);
            builder.AddAttribute(114, "ChildContent", (RenderFragment)(tooltipBuilder =>
            {
                tooltipBuilder.OpenComponent<MudBlazor.MudIconButton>(115);
                tooltipBuilder.AddAttribute(116, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 15h-2v-6h2v6zm0-8h-2V7h2v2z\"/>");
                tooltipBuilder.AddAttribute(117, "Size", MudBlazor.Size.Small);
                tooltipBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    private void BuildFileCard(RenderTreeBuilder builder, FileUpload fileUpload)
    {
        // Display name: for example, FileName "report" and Extension "pdf" give "report.pdf". It
        // is also used as the download name.
        var fileFullName = fileUpload.FileName + "." + fileUpload.Extension;
        // A file counts as processing if it is uploaded but not live, or if it is being indexed
        // whatever its status. Processing files show a scan animation instead of the check-shield
        // icon.
        var isProcessing = fileUpload is { Status: (int)FileStatus.Uploaded, Live: false } || fileUpload is { Indexing: true };

        builder.OpenElement(52, "div");
        builder.AddAttribute(53, "class", "card p-2 border mb-2 " + GetPanelStyleClass(fileUpload));
        builder.AddAttribute(54, "style", "background: transparent; border: solid 0.5px #fff !important;");
        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "d-flex align-items-center");

        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "flex-grow-1 overflow-hidden");
        builder.OpenElement(59, "div");
        builder.AddAttribute(60, "class", "font-size-14 mb-1");
        builder.OpenElement(61, "div");
        builder.AddAttribute(62, "class", "row");
        if (isProcessing)
        {
            builder.AddMarkupContent(63, "<div class=\"col-2\"><lottie-player src=\"assets/images/json/40067-document-ocr-scan.json\" background=\"transparent\" speed=\"1\" style=\"width: 30px; height: 30px;\" loop autoplay></lottie-player></div>\r\n                                    ");
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "col-10 default-Font-Color");
            builder.AddContent(66, fileUpload.FileName);
            builder.AddContent(67, ".");
            builder.AddContent(68, fileUpload.Extension);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "default-Font-Color");
            builder.AddMarkupContent(71, "<i class=\"bx bxs-check-shield\"></i>\r\n                                        &nbsp;");
            builder.AddContent(72, fileUpload.FileName);
            builder.AddContent(73, ".");
            builder.AddContent(74, fileUpload.Extension);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(75, "\r\n                    ");

        builder.OpenElement(76, "div");
        builder.AddAttribute(77, "class", "flex-shrink-0 ms-3");
        builder.OpenElement(78, "div");
        builder.AddAttribute(79, "class", "d-flex gap-2");
        builder.OpenElement(80, "div");
        builder.AddAttribute(81, "class", "dropdown");
        builder.AddMarkupContent(82, "<a class=\"dropdown-toggle text-muted px-1\" href=\"#\" role=\"button\" data-bs-toggle=\"dropdown\" aria-haspopup=\"true\" aria-expanded=\"false\"><i class=\"bx bx-dots-horizontal-rounded\"></i></a>\r\n                                ");
        builder.OpenElement(83, "div");
        builder.AddAttribute(84, "class", "dropdown-menu dropdown-menu-end");

        // Each menu button takes four sequence numbers (element, class, onclick, content), so the
        // starting values step by four: 85, 89, 93, 97, 101, 105.
        AddMenuButton(builder, 85, () => Download(fileUpload.Id, fileFullName, false),
            "Download File <i class=\"bx bx-cloud-download text-muted ms-2\"></i>");

        // Extension is compared exactly, so only a lowercase "pdf" offers the metadata download.
        if (fileUpload.Extension == "pdf")
        {
            AddMenuButton(builder, 89, () => Download(fileUpload.Id, fileFullName, true),
                "Download metadata <i class=\"bx bx-cloud-download text-muted ms-2\"></i>");
        }

        // Publish and UnPublish both need Processed status and differ only in Live, so a processed
        // file shows exactly one of them and any other status shows neither.
        if (fileUpload is { Status: (int)FileStatus.Processed, Live: false })
        {
            AddMenuButton(builder, 93, () => OnPublishClick(fileUpload.Id),
                "Publish <i class=\"bx bx-message-square-check text-muted ms-2\"></i>");
        }

        if (fileUpload is { Status: (int)FileStatus.Processed, Live: true })
        {
            AddMenuButton(builder, 97, () => OnUnPublishClick(fileUpload.Id),
                "UnPublish <i class=\"bx bx-message-square-dots text-muted ms-2\"></i>");
        }

        // Only xlsx files get the structure entry, which opens the Excel descriptor modal for this
        // file.
        if (fileUpload.Extension == "xlsx")
        {
            AddMenuButton(builder, 101, () => OpenExcelDataDescriptorModal(fileUpload),
                "Handle Structure <i class=\"bx bx-grid text-muted ms-2\"></i>");
        }

        // Delete, like the plain download, is offered for every file whatever its status.
        AddMenuButton(builder, 105, () => OnDeleteClick(fileUpload.Id),
            "Delete File <i class=\"bx bx-message-square-x text-muted ms-2\"></i>");

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void AddMenuButton(RenderTreeBuilder builder, int sequence, Func<Task> onClick, string content)
    {
        // Uses sequence through sequence+3, so callers must leave that range free.
        builder.OpenElement(sequence, "button");
        builder.AddAttribute(sequence + 1, "class", "dropdown-item d-flex align-items-center justify-content-between");
        // The callback's receiver is this component, so Blazor rerenders it once the click's task
        // completes.
        builder.AddAttribute(sequence + 2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddMarkupContent(sequence + 3, content);
        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Drops the skeleton as soon as a render finds files already present while IsLoading is
        // still true, without waiting for initialisation to finish. With no files, loading only
        // ends in OnInitializedAsync.
        if (KnowledgeBaseStateService.ContactFiles.Any() && IsLoading)
        {
            IsLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }
    
    protected override async Task OnInitializedAsync()
    {
        IsLoading = true;

        // Loads the page's JS module first. DownloadFile and CloseSideBar are later invoked by
        // name as global JS functions.
        await JSRuntime.InvokeVoidAsync("import", "/assets/js/pages/knowledges.js");
        // On a contact switch, the list is reloaded with 50 as the argument and SourceFiles is
        // reset to a new empty list before rerendering.
        _contactChangedHandler = async () => 
        {
            await KnowledgeBaseStateService.RefreshListFromServer(50);
            KnowledgeBaseStateService.SourceFiles = new List<FileUpload>();
            await InvokeAsync(StateHasChanged);
        };
        
        // Change events may arrive outside the renderer's context, so StateHasChanged is
        // marshalled through InvokeAsync.
        _refreshViewHandler = async () =>
        {
            await InvokeAsync(StateHasChanged);
        };
        
        // Subscriptions are made before the first server load, so a change fired during that load
        // still rerenders the panel.
        SelectedContactStateService.OnStateChanged += _contactChangedHandler;
        KnowledgeBaseStateService.OnStateChanged += _refreshViewHandler;
        KnowledgeBaseAdvanceViewState.OnStateChanged += _refreshViewHandler;
        KnowledgeSourceAnonymizerStateService.OnStateChanged += _refreshViewHandler;
        
        // Initial load; IsLoading is cleared afterwards even if the list comes back empty.
        await KnowledgeBaseStateService.RefreshListFromServer(50);
        IsLoading = false;
        await InvokeAsync(StateHasChanged);
    }
    
    /// <summary>
    /// Uploads the selected files to the server.
    /// It sets the IsUploading flag to true, calls the Upload method of the KnowledgeBaseStateService,
    /// and sets the IsUploading flag to false and _fileSelected flag to false.
    /// Also, it invokes the StateHasChanged method to trigger UI updates.
    /// </summary>
    private async Task Upload()
    {
        // Rendering before the await lets the upload animation show while the transfer runs.
        IsUploading = true;
        await InvokeAsync(StateHasChanged);
        await KnowledgeBaseStateService.Upload(SelectedFiles);
        IsUploading = false;
        _fileSelected = false;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Gets the CSS style class for a panel based on the file upload status.
    /// </summary>
    /// <param name="fileUpload">The file upload containing the status.</param>
    /// <returns>The CSS style class corresponding to the status.</returns>
    private string GetPanelStyleClass(FileUpload fileUpload) =>
        fileUpload switch
        {
            { Status: (int)FileStatus.Uploaded, Live: false } => "info-panel",
            { Status: (int)FileStatus.Processed, Live: false } => "warning-panel",
            { Status: (int)FileStatus.Processed, Live: true } => "success-panel",
            _ => string.Empty
        };

    /// <summary>
    /// Handles the click event of the publish button.
    /// </summary>
    /// <param name="fileUploadId">The ID of the file upload to publish.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    private async Task OnPublishClick(Guid fileUploadId)
    {
        await KnowledgeBaseStateService.PublishFile(fileUploadId);
    }

    /// <summary>
    /// Event handler method for when the UnPublish button is clicked.
    /// </summary>
    /// <param name="fileUploadId">The ID of the file upload to be unpublished.</param>
    private async Task OnUnPublishClick(Guid fileUploadId)
    {
        await KnowledgeBaseStateService.UnPublishFile(fileUploadId);
    }

    /// <summary>
    /// Performs the delete operation on a file upload when the delete button is clicked.
    /// </summary>
    /// <param name="fileUploadId">The ID of the file upload to delete.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    private async Task OnDeleteClick(Guid fileUploadId)
    {
        await KnowledgeBaseStateService.DeleteFile(fileUploadId);
    }

    /// <summary>
    /// Handles the file change event.
    /// </summary>
    /// <param name="args">The arguments containing the input file change event.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    private async Task HandleFileChange(InputFileChangeEventArgs args)
    {
        // Each new pick replaces the previous selection rather than adding to it.
        SelectedFiles.Clear();
        // Passing FileCount as the maximum stops GetMultipleFiles from throwing when more files
        // are picked than its default limit allows.
        var files = args.GetMultipleFiles(maximumFileCount: args.FileCount);
        
        if (files.Any())
        {
            foreach (var iteratorFile in files)
            {
                // GetExtension keeps the leading dot, so "Report.PDF" becomes ".pdf" before the
                // lookup. Files with an unlisted extension or too large a size are skipped without
                // notice.
                var extension = Path.GetExtension(iteratorFile.Name).ToLower();

                if (StaticConfiguration.AcceptedFilesExtensions.Contains(extension) && iteratorFile.Size <= 262144000)
                {
                    // The whole file is copied into memory. maxAllowedSize must be at least the
                    // file size or the read throws, which the size check above ensures.
                    await using var stream = iteratorFile.OpenReadStream(maxAllowedSize: 262144000);
                    using var memoryStream = new MemoryStream();
                    await stream.CopyToAsync(memoryStream);

                    byte[] fileBytes = memoryStream.ToArray();

                    var customBrowserFile = new CustomBrowserFile(iteratorFile);
                    // Each file stores the anonymizer toggle's value as it was at pick time.
                    customBrowserFile.SanitizeData = KnowledgeSourceAnonymizerStateService.StateValue;
                    SelectedFiles.Add(new Tuple<CustomBrowserFile, byte[]>(customBrowserFile, fileBytes));
                }
            }

            _fileSelected = true;
        }

        // Upload is called even if every file was skipped, in which case SelectedFiles is empty.
        await Upload();
    }

    private void HandlePlaygroundChange(ChangeEventArgs args)
    {
        // Every playground toggle clears the chat messages, then sets the flag from the event
        // value; the cast requires that value to be a bool.
        ChatMessagesStateService.Messages = new List<ChatMsg>();
        PlaygroundStateService.Playground = (bool)args.Value!;
    }

    private async Task Download(Guid fileUploadId, string fileName, bool metadata)
    {
        // The metadata flag chooses, in the state service call, between the file itself and its
        // metadata.
        var data = await KnowledgeBaseStateService.DownloadFile(fileUploadId, metadata);

       // Metadata downloads get ".txt" appended, so "manual.pdf" is saved as "manual.pdf.txt".
       if (metadata)
           fileName += ".txt";

       await JSRuntime.InvokeVoidAsync("DownloadFile", data, fileName);
    }

    private async void HandleDisplayDropZone()
    {
        // Flips the advanced view flag, then asks the page script to close the sidebar.
        KnowledgeBaseAdvanceViewState.StateValue = !KnowledgeBaseAdvanceViewState.StateValue;
        await JSRuntime.InvokeVoidAsync("CloseSideBar");
    }
    
    /// <summary>
    /// Clears the descriptor of the Excel descriptor modal, sets its size and opens it,
    /// loading the Excel data descriptor of the given file upload when the modal opens.
    /// </summary>
    /// <returns>An asynchronous task representing the opening of the modal.</returns>
    private async Task OpenExcelDataDescriptorModal(FileUpload fileUpload)
    {
        // Clearing the descriptor first means the previous file's structure is not shown while the
        // new one loads. The reference is only set after a non-loading render, which any menu
        // click implies.
        AddModalExcelDescriptor!.DataDescriptor = null;
        AddModalExcelDescriptor!.Instance.Size = "modal-xl";
        
        await AddModalExcelDescriptor.Instance.Open(async () =>
        {
            // Runs as the modal's open callback, so the fetch uses this file's id and fills the
            // modal once the API returns.
            ExcelDataDescriptor excelDataDescriptor = await _excelDataDescriptorApiServices.GetByFileUploadId(fileUpload.Id);
            AddModalExcelDescriptor.DataDescriptor = excelDataDescriptor;
        });
    }
    public void Dispose()
    {
        // Resets the advanced view flag on teardown, then removes all four subscriptions using the
        // stored delegates.
        KnowledgeBaseAdvanceViewState.StateValue = false;
        SelectedContactStateService.OnStateChanged -= _contactChangedHandler;
        KnowledgeBaseStateService.OnStateChanged -= _refreshViewHandler;
        KnowledgeBaseAdvanceViewState.OnStateChanged -= _refreshViewHandler;
        KnowledgeSourceAnonymizerStateService.OnStateChanged -= _refreshViewHandler;
    }
}
