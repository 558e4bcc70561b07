/*
 * Shows the selected bot's saved prompt templates in a sortable, paged MudTable inside a modal and
 * hands the clicked one to the caller. The table pulls its rows through HandleServerData, which
 * fetches every template for the bot, sorts by name when asked and cuts out the requested page in
 * memory. A row click stores the template in PromptTemplateState and PromptContent, awaits the
 * OnRowSelected callback and closes the modal. OnInitializedAsync subscribes to
 * ModalTablePromptTemplatesStateServices so the table reloads when that service signals a change,
 * and Dispose removes that handler again.
 */
using Blazored.LocalStorage;
using Markdig;
using Markdig.Renderers;
using Markdig.Syntax;
using Markdig.Syntax.Inlines;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;
using MudBlazor;
using System.Text.Json;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Pages.ChatBots.BaseStateServices;
using Pelvonor.Product.Guru.Chat.Shared.Component;
using Pelvonor.Product.Guru.Chat.StateServices.ContactBots;
using Pelvonor.Product.Guru.Chat.StateServices.Modals;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Modals
{
    /// <summary>
    /// IDisposable lets Dispose remove the handler that OnInitializedAsync adds to the shared table
    /// state service.
    /// </summary>
    public class ModalSelectPromptTemplate : ChatMessageBaseStateServices, IDisposable
    {
        private string _formId = "";
        [Inject]
        private IChatMsgPromptTemplateApiServices PromptTemplateApiService { get; set; }

        [Inject]
        private AuthStateServices AuthStateServices { get; set; }

        /// <summary>
        /// Holds the last clicked template, set before OnRowSelected is invoked.
        /// </summary>
        [Inject]
        private StateServices.PromptTemplateStateServices PromptTemplateState { get; set; }

        [Inject]
        private ModalTablePromptTemplatesStateServices ModalTablePromptTemplateStateServices { get; set; }

        /// <summary>
        /// Set by the outer reference capture; OnTableRowClicked uses it to close the modal.
        /// </summary>
        public Shared.Component.Modal Instance { get; set; }

        public ChatMsgPromptTemplate message { get; set; }
        /// <summary>
        /// MessageContent of the last clicked row.
        /// </summary>
        public string PromptContent { get; set; }

        /// <summary>
        /// Kept in a field so Dispose can unsubscribe the very same delegate; a new lambda there
        /// would not match, and the handler would stay attached.
        /// </summary>
        private Action _onTableChanged;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Shared.Component.Modal>(0);
            builder.AddAttribute(1, "ShowLoadBar", true);
            builder.AddAttribute(2, "Id", "modal-select-prompt");
            builder.AddAttribute(3, "Title", (RenderFragment)(title =>
            {
                title.AddMarkupContent(4, "Saved Prompts");
            }));
            builder.AddAttribute(5, "Body", (RenderFragment)(body =>
            {
                body.OpenComponent<MudTable<ChatMsgPromptTemplate>>(6);
                // MudTable calls HandleServerData on first load, on page and sort changes, and
                // whenever ReloadServerData is called.
                body.AddAttribute(7, "ServerData", new Func<TableState, CancellationToken, Task<TableData<ChatMsgPromptTemplate>>>(HandleServerData));
                body.AddAttribute(8, "Dense", true);
                body.AddAttribute(9, "Hover", true);
                body.AddAttribute(10, "FixedHeader", true);
                body.AddAttribute(11, "Height", "40vh");
                body.AddAttribute(12, "Class", "mud-Knowledge-table custom-hover-table");
                body.AddAttribute(13, "OnRowClick", EventCallback.Factory.Create<TableRowClickEventArgs<ChatMsgPromptTemplate>>(this, OnTableRowClicked));
                body.AddAttribute(14, "HeaderContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudTh>(15);
                    header.AddAttribute(16, "ChildContent", (RenderFragment)(th =>
                    {
                        th.OpenComponent<MudTableSortLabel<ChatMsgPromptTemplate>>(17);
                        // Must equal the Name check in HandleServerData; with any other label the
                        // rows come back unsorted.
                        th.AddAttribute(18, "SortLabel", "Name");
                        th.AddAttribute(19, "ChildContent", (RenderFragment)(label => label.AddContent(20, "Name")));
                        th.CloseComponent();
                    }));
                    header.CloseComponent();
                }));
                body.AddAttribute(21, "RowTemplate", (RenderFragment<ChatMsgPromptTemplate>)(context => row =>
                {
                    row.OpenComponent<MudTd>(22);
                    row.AddAttribute(23, "DataLabel", "Name");
                    row.AddAttribute(24, "ChildContent", (RenderFragment)(td =>
                    {
                        td.OpenComponent<MudTooltip>(25);
                        td.AddAttribute(26, "ChildContent", (RenderFragment)(tooltip =>
                        {
                            tooltip.OpenComponent<MudText>(27);
                            // Each row shows the template's Name.
                            tooltip.AddAttribute(28, "ChildContent", (RenderFragment)(text => text.AddContent(29, context.Name)));
                            tooltip.CloseComponent();
                        }));
                        td.AddAttribute(30, "TooltipContent", (RenderFragment)(tooltip =>
                        {
                            tooltip.OpenComponent<MudText>(31);
                            // Hovering the name shows the full MessageContent in the tooltip.
                            tooltip.AddAttribute(32, "ChildContent", (RenderFragment)(text => text.AddContent(33, context.MessageContent)));
                            tooltip.CloseComponent();
                        }));
                        td.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                body.AddAttribute(34, "NoRecordsContent", (RenderFragment)(noRecords =>
                {
                    noRecords.OpenComponent<MudText>(35);
                    noRecords.AddAttribute(36, "ChildContent", (RenderFragment)(text => text.AddContent(37, "No matching records found")));
                    noRecords.CloseComponent();
                }));
                body.AddAttribute(38, "LoadingContent", (RenderFragment)(loading =>
                {
                    loading.OpenComponent<MudText>(39);
                    loading.AddAttribute(40, "ChildContent", (RenderFragment)(text => text.AddContent(41, "Loading...")));
                    loading.CloseComponent();
                }));
                body.AddAttribute(42, "PagerContent", (RenderFragment)(pager =>
                {
                    pager.OpenComponent<MudTablePager>(43);
                    pager.CloseComponent();
                }));
                // Captured so Update can call ReloadServerData on this table.
                body.AddComponentReferenceCapture(44, value => Table = (MudTable<ChatMsgPromptTemplate>)value);
                body.CloseComponent();
            }));
            builder.AddComponentReferenceCapture(45, value => Instance = (Shared.Component.Modal)value);
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {

            _formId = $"{ContactBotStateServices.Bot.Id}-modal-select-prompt";

            // Reloads the table and re-renders. InvokeAsync runs StateHasChanged on the renderer's
            // context, because the event can be raised from other components.
            _onTableChanged = async () =>
            {
                Update();

                await InvokeAsync(StateHasChanged);
            };
            ModalTablePromptTemplateStateServices.OnStateChanged += _onTableChanged;
        }

        /// <summary>
        /// Awaited after a row click, once PromptTemplateState and PromptContent already hold the
        /// choice.
        /// </summary>
        public Func<Task> OnRowSelected { get; set; }

        public MudTable<ChatMsgPromptTemplate> Table;
        private int totalItems;
        private string searchString;
        private List<ChatMsgPromptTemplate> pagedData;

        /// <summary>
        /// ReloadServerData makes the table call HandleServerData again before the re-render.
        /// </summary>
        public async Task Update()
        {
            await Table.ReloadServerData();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Fetches every template of the selected bot on each call, then sorts and pages in memory;
        /// the total count sent back is the full list size, which the pager needs.
        /// </summary>
        private async Task<TableData<ChatMsgPromptTemplate>> HandleServerData(TableState state, CancellationToken cancellationToken)
        {
            var contactBotId = ContactBotStateServices.Bot.Id;

            var items = await PromptTemplateApiService.Get(contactBotId);
            // Sorting happens only for the Name label with a set direction; otherwise the API
            // order is kept.
            if (state.SortLabel == "Name" && state.SortDirection != SortDirection.None)
                items = (state.SortDirection == SortDirection.Ascending ? items.OrderBy(x => x.Name) : items.OrderByDescending(x => x.Name)).ToList();

            totalItems = items.Count();
            // Example: with 25 items, Page 2 and PageSize 10 skip 20 and take 10, which yields 5
            // items while TotalItems stays 25.
            pagedData = items.ToList().Skip(state.Page * state.PageSize).Take(state.PageSize).ToList();

            return new TableData<ChatMsgPromptTemplate>() { TotalItems = totalItems, Items = pagedData };
        }

        /// <summary>
        /// Order matters: the choice is stored before OnRowSelected runs, so the callback can read
        /// it.
        /// </summary>
        private async void OnTableRowClicked(TableRowClickEventArgs<ChatMsgPromptTemplate> args)
        {
            PromptContent = args.Item.MessageContent;
            PromptTemplateState.PromptTemplate = args.Item;

            await InvokeAsync(OnRowSelected);

            // The modal closes only after the callback's task has finished.
            Instance.Close();
        }

        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; }

        /// <summary>
        /// Unsubscribes the stored handler, so a disposed modal no longer reloads its table when
        /// the service signals.
        /// </summary>
        public void Dispose()
        {
            ModalTablePromptTemplateStateServices.OnStateChanged -= _onTableChanged;
        }
    }
}
