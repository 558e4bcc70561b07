using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using LORVELOR.Guru.Framework.Base.Extensions;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Pages.Notifications.BaseStateServices;

using Pelvonor.Product.Guru.Chat.Utils;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.APIModels;
using Notification = Pelvonor.Product.Guru.Domain.Notification;

namespace Pelvonor.Product.Guru.Chat.Pages.Notifications.Components
{
    /// <summary>
    /// Notification table paged on the server. Search text, page size and page go to the API on
    /// every reload.
    /// </summary>
    public class NotificationsTable : NotificationBaseStateServices, IDisposable
    {
        /// <summary>
        /// The icons are raw SVG path markup passed as MudBlazor icon strings.
        /// </summary>
        private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
        private const string SearchIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";
        private const string DownloadIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M5,20h14v-2H5V20z M19,9h-4V3H9v6H5l7,7L19,9z\"/></g>";
        private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

        private bool dense = false;
        private bool striped = false;
        private bool bordered = false;
        private bool fixed_header = true;
        private bool hover = true;

        private string searchString;

        [Inject] private IJSRuntime JSRuntime { get; set; }

        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; } = default!;

        private BuiltDocument selectedDocument;

        private bool _loadedHubEvents;

        /// <summary>
        /// Remembers the last page size the table reported, so OnAfterRenderAsync can apply it
        /// again. A value of 0 falls back to 10.
        /// </summary>
        public int pageSize = 10;

        private int currentPage = 0;
        public int currentPageNumber = 0;

        MudTable<Notification> Table = null!;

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
            builder.OpenComponent<MudTable<Notification>>(0);
            // Every page, sort and search reload calls HandleServerData, which queries the API.
            builder.AddComponentParameter(1, "ServerData", new Func<TableState, CancellationToken, Task<TableData<Notification>>>(HandleServerData));
            builder.AddComponentParameter(2, "Hover", true);
            builder.AddComponentParameter(3, "FixedHeader", true);
            builder.AddComponentParameter(4, "Dense", true);
            builder.AddComponentParameter(5, "Class", "mud-Knowledge-table");
            builder.AddComponentParameter(6, "ToolBarContent", (RenderFragment)BuildToolBar);
            builder.AddComponentParameter(7, "HeaderContent", (RenderFragment)BuildHeader);
            builder.AddComponentParameter(8, "RowTemplate", new RenderFragment<Notification>(BuildRow));
            builder.AddComponentParameter(9, "NoRecordsContent", (RenderFragment)(content => AddText(content, 0, "No matching records found")));
            builder.AddComponentParameter(10, "LoadingContent", (RenderFragment)(content => AddText(content, 0, "Loading...")));
            builder.AddComponentParameter(11, "PagerContent", (RenderFragment)BuildPager);
            builder.AddComponentReferenceCapture(12, component => Table = (MudTable<Notification>)component);
            builder.CloseComponent();
        }

        private void BuildToolBar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudGrid>(0);
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(0);
                grid.AddComponentParameter(1, "xs", 12);
                grid.AddComponentParameter(2, "lg", 6);
                grid.AddComponentParameter(3, "Class", "align-content-end");
                grid.AddComponentParameter(4, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudButtonGroup>(0);
                    item.AddComponentParameter(1, "Color", Color.Default);
                    item.AddComponentParameter(2, "Size", Size.Small);
                    item.AddComponentParameter(3, "Variant", Variant.Outlined);
                    item.AddComponentParameter(4, "ChildContent", (RenderFragment)(group =>
                    {
                        group.OpenComponent<MudIconButton>(0);
                        group.AddComponentParameter(1, "Size", Size.Small);
                        group.AddComponentParameter(2, "Icon", AddIcon);
                        group.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAddNotificationModal));
                        group.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(5);
                grid.AddComponentParameter(6, "xs", 12);
                grid.AddComponentParameter(7, "lg", 6);
                grid.AddComponentParameter(8, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(0);
                    item.AddComponentParameter(1, "ValueChanged", EventCallback.Factory.Create<string>(this, s => OnSearch(s)));
                    item.AddComponentParameter(2, "Placeholder", "Search");
                    item.AddComponentParameter(3, "Adornment", Adornment.Start);
                    item.AddComponentParameter(4, "AdornmentIcon", SearchIcon);
                    item.AddComponentParameter(5, "IconSize", Size.Medium);
                    item.AddComponentParameter(6, "Class", "mt-0");
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildHeader(RenderTreeBuilder builder)
        {
            // Each sort label reaches HandleServerData in TableState.SortLabel. The sequence
            // numbers open separate regions for each header.
            AddSortHeader(builder, 0, "CreatedAt", "Date");
            AddSortHeader(builder, 1, "Name", "Name");
            AddSortHeader(builder, 2, "Subject", "Subject");
            AddSortHeader(builder, 3, "Body", "Body");
            AddSortHeader(builder, 4, "Author", "Author");
            AddSortHeader(builder, 5, "Type", "Type");

            builder.OpenComponent<MudTh>(6);
            builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(th => th.AddContent(0, "Options")));
            builder.CloseComponent();
        }

        private static void AddSortHeader(RenderTreeBuilder builder, int sequence, string sortLabel, string title)
        {
            // The region gives each helper call its own sequence space, so the inner 0..n numbers
            // do not clash with other calls in the render diff.
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTh>(0);
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(th =>
            {
                th.OpenComponent<MudTableSortLabel<Notification>>(0);
                th.AddComponentParameter(1, "SortLabel", sortLabel);
                th.AddComponentParameter(2, "ChildContent", (RenderFragment)(label => label.AddContent(0, title)));
                th.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private RenderFragment BuildRow(Notification context) => builder =>
        {
            AddCell(builder, 0, "CreatedAt", cell => cell.AddContent(0, context.CreatedAt.ToString("dd/MM/yyyy")));
            AddCell(builder, 1, "Name", cell => cell.AddContent(0, context.Name));
            AddCell(builder, 2, "Subject", cell => AddTooltipText(cell, 0, context.Subject, context.Subject));
            AddCell(builder, 3, "Body", cell => BuildBodyCell(cell, context));
            AddCell(builder, 4, "Author", cell => cell.AddContent(0, context.Author));
            // Passing null leaves out the DataLabel parameter for this cell.
            AddCell(builder, 5, null, cell => AddText(cell, 0, context.Type.GetDescription()));
            AddCell(builder, 6, null, cell => BuildOptionsCell(cell, context));
        };

        private static void AddCell(RenderTreeBuilder builder, int sequence, string dataLabel, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTd>(0);
            if (dataLabel != null)
            {
                builder.AddComponentParameter(1, "DataLabel", dataLabel);
            }
            builder.AddComponentParameter(2, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void BuildBodyCell(RenderTreeBuilder builder, Notification notification)
        {
            // Notifications with template HTML get a download button instead of text. A body of 30
            // or more characters is shown cut, with the full text in the tooltip. Shorter or null
            // bodies are shown as they are.
            if (notification.HasTemplateHtml)
            {
                builder.OpenComponent<MudIconButton>(0);
                builder.AddComponentParameter(1, "Icon", DownloadIcon);
                builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Download(notification)));
                builder.CloseComponent();
            }
            else if (notification.Body != null && notification.Body.Length >= 30)
            {
                AddTooltipText(builder, 3, WebUtils.CutOnMax(notification.Body, 30), notification.Body);
            }
            else
            {
                AddText(builder, 4, notification.Body);
            }
        }

        private void BuildOptionsCell(RenderTreeBuilder builder, Notification notification)
        {
            builder.OpenComponent<MudButtonGroup>(0);
            builder.AddComponentParameter(1, "Color", Color.Default);
            builder.AddComponentParameter(2, "Variant", Variant.Outlined);
            builder.AddComponentParameter(3, "Size", Size.Small);
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(group =>
            {
                group.OpenComponent<MudIconButton>(0);
                group.AddComponentParameter(1, "Icon", DeleteIcon);
                group.AddComponentParameter(2, "Size", Size.Small);
                group.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleDeleteNotification(notification)));
                group.AddComponentParameter(4, "Color", Color.Error);
                group.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildPager(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTablePager>(0);
            // The default pageSize of 10 matches the first option here.
            builder.AddComponentParameter(1, "PageSizeOptions", new int[] { 10, 25, 50 });
            builder.AddComponentParameter(2, "ShowFirstLastButtons", "true");
            builder.AddComponentParameter(3, "ShowNumericButtons", "true");
            builder.AddComponentParameter(4, "ShowPageSize", "true");
            builder.AddComponentParameter(5, "ShowPrevNextButtons", "true");
            builder.CloseComponent();
        }

        private static void AddText(RenderTreeBuilder builder, int sequence, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private static void AddTooltipText(RenderTreeBuilder builder, int sequence, string text, string tooltip)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTooltip>(0);
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(content => AddText(content, 0, text)));
            builder.AddComponentParameter(2, "TooltipContent", (RenderFragment)(content => AddText(content, 0, tooltip)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Runs after every render and reapplies the remembered page size, resetting 0 to 10. Table
        /// has been captured by the time this first runs.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (pageSize == 0)
            {
                pageSize = 10;
            }

            Table.SetRowsPerPage(pageSize);

            await base.OnAfterRenderAsync(firstRender);
        }

        protected override async Task OnInitializedAsync()
        {
            NotificationTableManagementState.OnStateChanged += ReloadData;
        }

        private async Task<TableData<Notification>> HandleServerData(TableState state, CancellationToken cancellationToken)
        {
            var pagination = state.Cast<TableState, TablePaginationState>();

            // The current search text is sent with every request, so paging keeps the active
            // filter.
            pagination.SearchText = searchString;

            // A page size of 0 or less from the table is replaced by the remembered pageSize.
            if (state.PageSize > 0)
            {
                pagination.PageSize = state.PageSize;
                pageSize = state.PageSize;
            }
            else
            {
                pagination.PageSize = pageSize;
            }

            if (state.Page > 0)
            {
                currentPageNumber = state.Page;
            }

            var (count, data) = await _NotificationsApiServices?.GetNotificationsPaginated(pagination);

            return new TableData<Notification>()
                { TotalItems = count, Items = data };
        }

        private void OpenAddNotificationModal()
        {
            // The button only raises a change on the modal's state service. Whatever listens to it
            // shows the add modal.
            AddNotificationModalStateService?.NotifyChanged();
        }

        private async Task HandleDeleteNotification(Notification notification)
        {
            // The row disappears only after the API delete, when the table reloads from the
            // server.
            await _NotificationsApiServices.Delete(notification.Id);
            Table.ReloadServerData();
        }

        private void OnSearch(string text)
        {
            // Set before the reload so HandleServerData sends the new search text.
            searchString = text;
            Table.ReloadServerData();
        }

        private void ReloadData()
        {
            Table.ReloadServerData();
        }

        public void Dispose()
        {
            NotificationTableManagementState.OnStateChanged -= ReloadData;
        }

        private async Task Download(Notification notification)
        {
            var fileContent = await _NotificationsApiServices.DownloadContent(notification.Id);

            // The download is always saved as the notification name with a ".txt" extension.
            await JSRuntime.InvokeVoidAsync("DownloadFile", fileContent, notification.Name+".txt");
        }
    }
}
