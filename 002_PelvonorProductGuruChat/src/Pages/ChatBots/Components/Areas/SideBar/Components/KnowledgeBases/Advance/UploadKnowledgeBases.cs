/*
 * Lets the user drop or pick up to 20 files, turns the accepted ones into in-memory uploads, and
 * shows them as cards above a table of existing knowledge bases. A pick goes to
 * OnInputFileChanged. It clears the previous selection, rejects files by extension or by a 100 MB
 * size cap with a snackbar warning, and reads each kept file fully into a byte array. Each kept
 * file is wrapped with the current anonymizer flag, then passed to
 * KnowledgeBaseStateService.Upload, and the table is reloaded afterwards. A change of selected
 * contact also reloads the table, through a handler kept in a field so Dispose can detach the same
 * delegate.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;
using MudBlazor;
using Newtonsoft.Json;
using System.Drawing;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Models;
using Pelvonor.Product.Guru.Chat.StateServices;
using Pelvonor.Product.Guru.Chat.StateServices.ContactBots;
using Pelvonor.Product.Guru.Chat.StateServices.KnowledgeBases;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Infrastructure;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.SideBar.Components.KnowledgeBases.Advance
{
    public class UploadKnowledgeBases : ComponentBase, IDisposable
    {
        [Inject] private ISnackbar Snackbar { get; set; } = null!;

        [Inject] private ClaimsChecker ClaimsChecker { get; set; } = null!;
        [Inject] private KnowledgeBaseStateService KnowledgeBaseStateService { get; set; }
        [Inject] private ContactBotStateServices SelectedContactState { get; set; }
        [Inject] private KnowledgeSourceAnonymizerStateService<bool> KnowledgeSourceAnonymizerStateService { get; set; }
        [Inject] private KnowledgeBaseAdvanceViewStateService<bool> KnowledgeBaseAdvanceViewState { get; set; }

        /// <summary>
        /// Filled by the reference capture in the render tree, so it stays null until the table has
        /// rendered once. Upload and Update dereference it without a check.
        /// </summary>
        private KnowledgeBasesTable KnowledgeBasesTable { get; set; }

        /// <summary>
        /// Drives the upload control's Disabled parameter, so the picker is blocked while an upload
        /// is running.
        /// </summary>
        private bool IsUploading { get; set; } = false;

        private bool _isSubscribed { get; set; } = false;

        private ContactBot _selectedContact;

        /// <summary>
        /// The lambda is kept so Dispose can pass the identical delegate instance to -=. A new
        /// lambda there would not match and would leave the subscription in place.
        /// </summary>
        private Action _contactChangedHandler;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The header component gets no parameters and takes the selected bot from shared state
            // itself.
            builder.OpenComponent<TopMainMessageKnowledge>(0);
            builder.CloseComponent();

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "background-default");
            builder.OpenComponent<MudContainer>(4);
            builder.AddComponentParameter(5, "MaxWidth", MaxWidth.Large);
            builder.AddComponentParameter(6, "Style", "height: 100%;");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                gridBuilder.OpenComponent<MudGrid>(8);
                gridBuilder.AddComponentParameter(9, "Justify", Justify.FlexStart);
                gridBuilder.AddAttribute(10, "ChildContent", (RenderFragment)(itemsBuilder =>
                {
                    itemsBuilder.OpenComponent<MudItem>(11);
                    itemsBuilder.AddComponentParameter(12, "xs", 12);
                    // The method group becomes a RenderFragment. Its sequence numbers 14–27 sit
                    // between the ones used here, so they stay unique within this frame.
                    itemsBuilder.AddAttribute(13, "ChildContent", (RenderFragment)BuildFileUpload);
                    itemsBuilder.CloseComponent();

                    itemsBuilder.OpenComponent<MudItem>(66);
                    itemsBuilder.AddComponentParameter(67, "xs", 12);
                    itemsBuilder.AddAttribute(68, "ChildContent", (RenderFragment)(tableBuilder =>
                    {
                        tableBuilder.OpenComponent<KnowledgeBasesTable>(69);
                        // Captures the rendered table instance after each render, so it can be
                        // reloaded after an upload or a contact change.
                        tableBuilder.AddComponentReferenceCapture(70, value => KnowledgeBasesTable = (KnowledgeBasesTable)value);
                        tableBuilder.CloseComponent();
                    }));
                    itemsBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void BuildFileUpload(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudFileUpload<IReadOnlyList<IBrowserFile>>>(14);
            // The accepted extensions are joined with commas into the browser's accept attribute,
            // for example [".pdf", ".txt"] becomes ".pdf,.txt". The same list is checked again on
            // the server side of the pick.
            builder.AddComponentParameter(15, "Accept", string.Join(',', StaticConfiguration.AcceptedFilesExtensions));
            builder.AddComponentParameter(16, "OnFilesChanged", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnInputFileChanged));
            builder.AddComponentParameter(17, "Hidden", false);
            builder.AddComponentParameter(18, "Class", "flex-1");
            // The real file input is stretched over the drop area and made fully transparent by
            // InputStyle. Clicking or dropping anywhere on the paper therefore reaches the input.
            builder.AddComponentParameter(19, "InputClass", "absolute mud-width-full mud-height-full overflow-hidden z-20");
            builder.AddComponentParameter(20, "InputStyle", "opacity:0");
            builder.AddComponentParameter(21, "ondragenter", EventCallback.Factory.Create<DragEventArgs>(this, SetDragClass));
            builder.AddComponentParameter(22, "ondragleave", EventCallback.Factory.Create<DragEventArgs>(this, ClearDragClass));
            builder.AddComponentParameter(23, "ondragend", EventCallback.Factory.Create<DragEventArgs>(this, ClearDragClass));
            // Kept equal to the count passed to GetMultipleFiles. That call throws when the
            // browser reports more files than the count it is given.
            builder.AddComponentParameter(24, "MaximumFileCount", 20);
            builder.AddComponentParameter(25, "Disabled", IsUploading);
            // An empty activator is enough because the invisible input itself acts as the trigger.
            builder.AddAttribute(26, "ActivatorContent", (RenderFragment)(_ => { }));
            // The template ignores its context and draws from SelectedFiles, which holds only
            // files that passed the filters.
            builder.AddAttribute(27, "SelectedTemplate", (RenderFragment<IReadOnlyList<IBrowserFile>>)(context => BuildDropArea));
            builder.CloseComponent();
        }

        private void BuildDropArea(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudPaper>(28);
            builder.AddComponentParameter(29, "Height", "200px");
            builder.AddComponentParameter(30, "Outlined", true);
            builder.AddComponentParameter(31, "Class", DragClass);
            builder.AddAttribute(32, "ChildContent", (RenderFragment)(paperBuilder =>
            {
                // With no accepted files the paper shows only the prompt text. The return ends
                // this fragment before the card grid is built.
                if (!SelectedFiles.Any())
                {
                    paperBuilder.OpenComponent<MudText>(33);
                    paperBuilder.AddComponentParameter(34, "Typo", Typo.h6);
                    paperBuilder.AddComponentParameter(35, "Align", Align.Center);
                    paperBuilder.AddAttribute(36, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddContent(37, "Drag and drop files here or click");
                    }));
                    paperBuilder.CloseComponent();
                    return;
                }

                paperBuilder.OpenComponent<MudContainer>(38);
                paperBuilder.AddComponentParameter(39, "MaxWidth", MaxWidth.ExtraExtraLarge);
                paperBuilder.AddComponentParameter(40, "Style", "overflow: auto; height: 100%");
                paperBuilder.AddAttribute(41, "ChildContent", (RenderFragment)(containerBuilder =>
                {
                    containerBuilder.OpenComponent<MudGrid>(42);
                    containerBuilder.AddAttribute(43, "ChildContent", (RenderFragment)(cardsBuilder =>
                    {
                        // Only the file wrapper is used for display. The byte array in each pair
                        // is ignored here.
                        foreach (var (selectedFile, _) in SelectedFiles)
                        {
                            cardsBuilder.OpenComponent<MudItem>(44);
                            // Three of the twelve grid columns per card puts four cards on a row.
                            cardsBuilder.AddComponentParameter(45, "xs", 3);
                            cardsBuilder.AddAttribute(46, "ChildContent", (RenderFragment)(cardBuilder => BuildFileCard(cardBuilder, selectedFile)));
                            cardsBuilder.CloseComponent();
                        }
                    }));
                    containerBuilder.CloseComponent();
                }));
                paperBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private static void BuildFileCard(RenderTreeBuilder builder, CustomBrowserFile selectedFile)
        {
            builder.OpenComponent<MudCard>(47);
            builder.AddComponentParameter(48, "Style", "max-height: 7rem; height: 7rem");
            builder.AddAttribute(49, "ChildContent", (RenderFragment)(cardBuilder =>
            {
                cardBuilder.OpenComponent<MudCardContent>(50);
                cardBuilder.AddAttribute(51, "ChildContent", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.OpenComponent<MudText>(52);
                    contentBuilder.AddAttribute(53, "ChildContent", (RenderFragment)(nameBuilder =>
                    {
                        nameBuilder.OpenElement(54, "strong");
                        nameBuilder.AddContent(55, selectedFile.BrowserFile.Name);
                        nameBuilder.CloseElement();
                    }));
                    contentBuilder.CloseComponent();

                    contentBuilder.OpenComponent<MudDivider>(57);
                    contentBuilder.CloseComponent();

                    contentBuilder.OpenComponent<MudText>(59);
                    contentBuilder.AddComponentParameter(60, "Typo", Typo.body2);
                    contentBuilder.AddAttribute(61, "ChildContent", (RenderFragment)(sizeBuilder =>
                    {
                        sizeBuilder.AddContent(62, "Size: ");
                        // Size is a long, so this is integer division. For example, 1536 bytes
                        // shows as 1 KB and anything under 1024 bytes shows as 0 KB.
                        sizeBuilder.AddContent(63, selectedFile.BrowserFile.Size / 1024);
                        sizeBuilder.AddContent(64, " KB");
                    }));
                    contentBuilder.CloseComponent();
                }));
                cardBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            _selectedContact = SelectedContactState.Bot;
            // The handler is attached only while _isSubscribed is false.
            if (!_isSubscribed)
            {
                _contactChangedHandler = async () =>
                {
                    await Update();
                };
                SelectedContactState.OnStateChanged += _contactChangedHandler;
            }

            await InvokeAsync(StateHasChanged);
        }


        private async Task OnInputFileChanged(InputFileChangeEventArgs e)
        {
            // Each new pick replaces the previous selection instead of adding to it, and also
            // resets the drag highlight.
            await Clear();

            var files = e.GetMultipleFiles(20);

            if (files.Any())
            {
                foreach (var file in files)
                {
                    // The extension is lower-cased before the Contains check, so "Guide.PDF" is
                    // compared as ".pdf".
                    var extension = Path.GetExtension(file.Name).ToLower();

                    // 104857600 is 100 × 1024 × 1024 bytes, the 100 MB the warning mentions. A
                    // file passes only if both the type and the size check hold.
                    if (StaticConfiguration.AcceptedFilesExtensions.Contains(extension) && file.Size <= 104857600L)
                    {
                        // The limit passed here matches the size check. OpenReadStream throws when
                        // a file exceeds its limit, and its default is far below 100 MB.
                        await using var stream = file.OpenReadStream(104857600L);

                        using MemoryStream memoryStream = new();
                        // The whole file is buffered in memory, and its bytes stay in
                        // SelectedFiles after the upload until the next pick clears them.
                        await stream.CopyToAsync(memoryStream);
                        var data = memoryStream.ToArray();
                        var customBrowserFile = new CustomBrowserFile(file);
                        // The anonymizer toggle is read once per file at selection time. Flipping
                        // it later does not change files already selected.
                        customBrowserFile.SanitizeData = KnowledgeSourceAnonymizerStateService.StateValue;
                        SelectedFiles.Add(new(customBrowserFile, data));

                    }
                    else if (file.Size > 104857600L)
                        Snackbar.Add($"{file.Name}: the file is larger than 100 MB", Severity.Warning);
                    else
                        Snackbar.Add($"{file.Name}: this type of file is not accepted", Severity.Warning);
                }

                // Rejected files do not stop the others. The upload runs if at least one file was
                // accepted and is skipped if none were.
                if (SelectedFiles.Any())
                    await Upload();

            }
        }

        private async Task Clear()
        {
            SelectedFiles.Clear();

            ClearDragClass();

            await Task.Delay(100);
        }

        private async Task Upload()
        {
            // The flag is set and a render is forced before the upload is awaited, so the disabled
            // picker is visible for the whole upload.
            IsUploading = true;
            await InvokeAsync(StateHasChanged);



            // The list itself is handed over. SelectedFiles is not emptied afterwards, so the
            // cards stay visible.
            await KnowledgeBaseStateService.Upload(SelectedFiles);

            IsUploading = false;
            // The table is reloaded only after the upload is awaited, so it can show the new
            // entries.
            await this.KnowledgeBasesTable.Table.ReloadServerData();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Read by BuildDropArea on each render. The drag callbacks swap it and then trigger a
        /// re-render through their EventCallback receiver.
        /// </summary>
        private string DragClass = DefaultDragClass;
        private List<Tuple<CustomBrowserFile, byte[]>> SelectedFiles { get; set; } = new();

        private void SetDragClass()
        {
            DragClass = $"{DefaultDragClass} mud-border-primary";
        }

        private void ClearDragClass()
        {
            DragClass = DefaultDragClass;
        }

        /// <summary>
        /// Runs on each contact change. It refreshes the cached bot and reloads the table so the
        /// list follows the new selection.
        /// </summary>
        private async Task Update()
        {
            _selectedContact = SelectedContactState.Bot;
            await this.KnowledgeBasesTable.Table.ReloadServerData();

            await InvokeAsync(StateHasChanged);
        }

        private async void GoBack()
        {
            KnowledgeBaseAdvanceViewState.StateValue = !KnowledgeBaseAdvanceViewState.StateValue;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Being static, it is set before any instance exists, so the DragClass field initializer
        /// can copy it even though it is declared later.
        /// </summary>
        private static string DefaultDragClass = "relative rounded-lg border-2 border-dashed pa-4 mt-4 mud-width-full mud-height-full z-10";

        /// <summary>
        /// If no handler was stored, the field is null and removing null from the event has no
        /// effect.
        /// </summary>
        public void Dispose()
        {
            SelectedContactState.OnStateChanged -= _contactChangedHandler;
        }
    }
}
