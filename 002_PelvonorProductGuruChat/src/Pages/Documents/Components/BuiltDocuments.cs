/*
 * Shows built documents in a searchable, sortable, paged MudTable assembled by hand with
 * RenderTreeBuilder, and keeps the list current. Rows come from BuiltDocumentApiServices through
 * LoadDocuments, which runs on initialisation, after each delete, whenever the shared
 * CreateBuildDocumentStateService raises OnStateChanged, and when the SignalR hub sends
 * DocumentBuilt. Initialisation loads the list first. It then starts the hub connection and logs
 * in until the connection leaves the Disconnected state, registers the hub handler, and points the
 * table at its last page. Row icons call the API to download or delete a document, and downloads
 * are handed to a browser-side DownloadFile function.
 */
using AngleSharp.Dom;
using Markdig;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;
using MudBlazor;
using System.Text.Json;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Global;
using Pelvonor.Product.Guru.Chat.Pages.Documents.BaseStateServices;
using Pelvonor.Product.Guru.Domain;
using MouseEventArgs = Microsoft.AspNetCore.Components.Web.MouseEventArgs;


namespace Pelvonor.Product.Guru.Chat.Pages.Documents.Components
{
    public class BuiltDocuments : BuiltDocumentsBaseStateServices, IDisposable
    {
        /// <summary>
        /// Display flags passed to the table on every render, so changing these defaults changes
        /// how the table looks.
        /// </summary>
        bool fixed_header = true;

        bool dense = false;
        bool striped = false;
        bool bordered = false;
        bool hover = true;
        /// <summary>
        /// Bound two-way to the toolbar search box and read by FilterBySearchString, so each value
        /// change re-filters the rows on the next render.
        /// </summary>
        private string searchString = "";


        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Inject] private HttpClient httpClient { get; set; }
        [Inject] private ClaimsChecker ClaimsChecker { get; set; }

        /// <summary>
        /// LoadDocuments replaces this list as a whole and never leaves it null, so the table and
        /// the page calculation can read Count without a null check.
        /// </summary>
        private List<BuiltDocument> documents = new List<BuiltDocument>();
        private BuiltDocument selectedDocument = null;
        /// <summary>
        /// Per-instance guard so this component registers the DocumentBuilt handler at most once,
        /// even if CheckServerConnection runs again.
        /// </summary>
        bool _loadedHubEvents = false;

        /// <summary>
        /// Set by the reference capture in BuildTable once the table has rendered and null before
        /// that, which is why OnInitializedAsync falls back to 10 rows per page.
        /// </summary>
        MudTable<BuiltDocument> mudTable;

        /// <summary>
        /// Zero-based page index passed one way to the table; it is set only at the end of
        /// OnInitializedAsync.
        /// </summary>
        private int currentPage;


        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudContainer>(0);
            builder.AddComponentParameter(1, "Class", "pa-8 ma-2");
            builder.AddComponentParameter(2, "Fixed", false);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)BuildTable);
            builder.CloseComponent();
        }

        private void BuildTable(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTable<BuiltDocument>>(0);
            builder.AddComponentParameter(1, "Items", documents);
            builder.AddComponentParameter(2, "FixedHeader", fixed_header);
            builder.AddComponentParameter(3, "Dense", dense);
            builder.AddComponentParameter(4, "Hover", hover);
            builder.AddComponentParameter(5, "Bordered", bordered);
            builder.AddComponentParameter(6, "Striped", striped);
            builder.AddComponentParameter(7, "SortLabel", "Sort By");
            // The delegate reads the current searchString each time the table evaluates it, so no
            // extra state is needed for filtering.
            builder.AddComponentParameter(8, "Filter", new Func<BuiltDocument, bool>(FilterBySearchString));
            builder.AddComponentParameter(9, "CurrentPage", currentPage);
            builder.AddComponentParameter(10, "SelectedItem", selectedDocument);
            // Selection is two-way: the table reports the clicked row here, and the next render
            // sends that row back as SelectedItem.
            builder.AddComponentParameter(11, "SelectedItemChanged", EventCallback.Factory.Create<BuiltDocument>(this, value => selectedDocument = value));
            builder.AddComponentParameter(12, "ToolBarContent", (RenderFragment)BuildToolBar);
            builder.AddComponentParameter(13, "HeaderContent", (RenderFragment)BuildHeader);
            // Each row's fragment closes over its own BuiltDocument, so the cell lambdas and the
            // download and delete callbacks act on that row's Id and Name.
            builder.AddComponentParameter(14, "RowTemplate", (RenderFragment<BuiltDocument>)(context => rowBuilder => BuildRow(rowBuilder, context)));
            builder.AddComponentParameter(15, "PagerContent", (RenderFragment)BuildPager);
            builder.AddComponentReferenceCapture(16, reference => mudTable = (MudTable<BuiltDocument>)reference);
            builder.CloseComponent();
        }

        private void BuildToolBar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Typo", Typo.h6);
            builder.CloseComponent();

            builder.OpenComponent<MudSpacer>(2);
            builder.CloseComponent();

            builder.OpenComponent<MudTextField<string>>(3);
            builder.AddComponentParameter(4, "Placeholder", "Search");
            builder.AddComponentParameter(5, "Adornment", Adornment.Start);
            builder.AddComponentParameter(6, "AdornmentIcon", Icons.Material.Filled.Search);
            builder.AddComponentParameter(7, "IconSize", Size.Medium);
            builder.AddComponentParameter(8, "Class", "mt-0 search-bar");
            builder.AddComponentParameter(9, "Value", searchString);
            builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<string>(this, value => searchString = value));
            builder.CloseComponent();
        }

        private void BuildHeader(RenderTreeBuilder builder)
        {
            // Only the Date column gets an initial direction, so the table starts sorted by date
            // ascending; the other columns sort only when their label is clicked.
            BuildSortHeader(builder, x => x.Date, "Date", SortDirection.Ascending);
            BuildSortHeader(builder, x => x.Name, "Document");
            BuildSortHeader(builder, x => x.Type, "Type");
            BuildSortHeader(builder, x => x.ContactBotName, "Bot");
            BuildSortHeader(builder, x => x.Author, "Author");
            BuildSortHeader(builder, x => x.Status, "Status");

            builder.OpenComponent<MudTh>(0);
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Options")));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps a sort label in a header cell; sortBy returns the key the table compares. Sequence
        /// numbers restart at 0 inside each fragment because every fragment is a separate render
        /// tree.
        /// </summary>
        private static void BuildSortHeader(RenderTreeBuilder builder, Func<BuiltDocument, object> sortBy, string title, SortDirection? initialDirection = null)
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudTableSortLabel<BuiltDocument>>(0);
                // InitialDirection is added only when one is supplied, so columns without it keep
                // the table's default unsorted state.
                if (initialDirection.HasValue)
                {
                    header.AddComponentParameter(1, "InitialDirection", initialDirection.Value);
                }
                header.AddComponentParameter(2, "SortBy", sortBy);
                header.AddComponentParameter(3, "ChildContent", (RenderFragment)(label => label.AddContent(0, title)));
                header.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildRow(RenderTreeBuilder builder, BuiltDocument context)
        {
            BuildCell(builder, "Date", content => content.AddContent(0, context.Date.ToString("dd/MM/yyyy")));
            BuildCell(builder, "Name", content => content.AddContent(0, context.Name));
            BuildCell(builder, "Type", content => content.AddContent(0, context.Type));
            BuildCell(builder, "ContactBotName", content => content.AddContent(0, context.ContactBotName));
            BuildCell(builder, "Author", content => content.AddContent(0, context.Author));
            BuildCell(builder, "Status", content =>
            {
                // A Status equal to its type's default value is treated as still processing, and
                // any other value counts as completed.
                if (context.Status == default)
                {
                    content.AddMarkupContent(0, "<span class=\"badge rounded-pill bg-soft-warning text-bg-success\">Processing</span>");
                    return;
                }

                content.AddMarkupContent(1, "<span class=\"badge rounded-pill bg-soft-success text-bg-success\">Completed</span>");
            });
            BuildCell(builder, "Options", content =>
            {
                // While the document is processing, the download icon is drawn grey with no click
                // handler. The delete icon below is available in both states.
                if (context.Status == default)
                {
                    content.AddMarkupContent(0, "<i class=\"mdi mdi-download\" style=\"font-size: 20px; color: #cdcdcd;\"></i>");
                }
                else
                {
                    content.OpenElement(1, "i");
                    content.AddAttribute(2, "class", "mdi mdi-download pointer");
                    content.AddAttribute(3, "style", "font-size: 20px; color:#fff");
                    // The file name given to the browser is the document name with a fixed prefix.
                    content.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Download(context.Id, "Contoso_" + context.Name)));
                    content.CloseElement();
                }

                content.OpenElement(5, "i");
                content.AddAttribute(6, "class", "mdi mdi-delete pointer");
                content.AddAttribute(7, "style", "font-size: 20px; color:#fff; margin-left: 10px");
                content.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context.Id)));
                content.CloseElement();
            });
        }

        /// <summary>
        /// DataLabel is the caption MudTd shows beside the value when the table switches to its
        /// stacked small-screen layout.
        /// </summary>
        private static void BuildCell(RenderTreeBuilder builder, string dataLabel, RenderFragment content)
        {
            builder.OpenComponent<MudTd>(0);
            builder.AddComponentParameter(1, "DataLabel", dataLabel);
            builder.AddComponentParameter(2, "ChildContent", content);
            builder.CloseComponent();
        }

        private void BuildPager(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTablePager>(0);
            builder.CloseComponent();
        }

        /// <summary>
        /// Subscribing only on the first render keeps it to one subscription per instance; Dispose
        /// removes the same handler.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                CreateBuildDocumentStateService.OnStateChanged += ReloadDocuments;
            }
        }

        /// <summary>
        /// The event expects a void handler, so the load task is started and discarded rather than
        /// awaited.
        /// </summary>
        private void ReloadDocuments() => _ = LoadDocuments();

        protected override async Task OnInitializedAsync()
        {
            await LoadDocuments();
            await CheckServerConnection();

            // Integer division gives the zero-based index of the last page. With 25 documents at
            // 10 per page, (25 - 1) / 10 = 2, which is the third page. With 0 documents, -1 / 10 =
            // 0, because C# division truncates toward zero.
            int totalPage = (documents.Count - 1) / (mudTable?.RowsPerPage ?? 10);

            currentPage = totalPage;
        }

        public async Task LoadDocuments()
        {
            // A null result from the API becomes an empty list.
            documents = await BuiltDocumentApiServices.Get();

            if (documents == null)
            {
                documents = new List<BuiltDocument>();
            }

            // InvokeAsync is needed because this method runs from the hub callback and from the
            // state-service event as well as from lifecycle code, and StateHasChanged must run on
            // the renderer's context.
            await InvokeAsync(StateHasChanged);
        }


        /// <summary>
        /// Deletes the document on the server, then fetches the whole list again and asks the table
        /// to reload.
        /// </summary>
        private async Task Delete(Guid documentId)
        {
            await BuiltDocumentApiServices.Delete(documentId);
            await LoadDocuments();
            await mudTable.ReloadServerData();
        }

        private async Task Download(Guid documentId, string fileName)
        {
           string fileContent =  await BuiltDocumentApiServices.DownloadBuiltDocument(documentId);
           // Passes the content string returned by the API unchanged to the JavaScript
           // DownloadFile function, together with the file name.
           await JSRuntime.InvokeVoidAsync("DownloadFile", fileContent, fileName);
        }

        private async Task CheckServerConnection()
        {
            // Each pass starts the connection and then sends Login with the JWT and the
            // "BuildDocument" argument. The loop repeats while the connection returned by the
            // container reports Disconnected.
            while (HubConnectionContainer.GetHubConnection().State == HubConnectionState.Disconnected)
            {
                await HubConnectionContainer.GetHubConnection().StartAsync();
                await HubConnectionContainer.GetHubConnection().SendAsync("Login", Configurations.JwtToken, "BuildDocument");
            }

            if (!_loadedHubEvents)
            {
                // The handler's document id is not used; any build notification reloads the full
                // list.
                HubConnectionContainer.GetHubConnection().On<Guid>("DocumentBuilt",
                    async (Guid documentId) =>
                    {
                        await UpdateDocuments(documentId);
                    });

                _loadedHubEvents = true;
            }
        }

        private async Task UpdateDocuments(Guid documentId)
        {
            await LoadDocuments();
        }

        /// <summary>
        /// Used as the table's Filter, so it reads the current searchString instead of taking it as
        /// a second parameter.
        /// </summary>
        private bool FilterBySearchString(BuiltDocument builtDocument) => FilterFunc(builtDocument, searchString);
        private bool FilterFunc(BuiltDocument builtDocument, string searchString)
        {
            // An empty or whitespace-only search shows every row.
            if (string.IsNullOrWhiteSpace(searchString))
            {
                return true;
            }

            // The name match ignores case, so "report" matches "Q3 Report".
            if (builtDocument.Name.Contains(searchString, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // The other fields are joined with spaces and matched ordinally, so this check is
            // case-sensitive: "alice" does not match the author "Alice" here. Date appears in its
            // default string form rather than the dd/MM/yyyy used in the rows.
            if ($"{builtDocument.Date} {builtDocument.Type} {builtDocument.ContactBotName} {builtDocument.Author} "
                .Contains(searchString))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Must run when the component is removed, so the shared service stops holding this
        /// instance through the ReloadDocuments handler.
        /// </summary>
        public void Dispose()
        {
            CreateBuildDocumentStateService.OnStateChanged -= ReloadDocuments;
        }
    }
}
