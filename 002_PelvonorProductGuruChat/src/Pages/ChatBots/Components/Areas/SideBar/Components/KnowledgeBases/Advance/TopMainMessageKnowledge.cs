/*
 * Renders the header bar of the advanced knowledge-base view: an avatar with the selected bot's
 * initial, the bot's name and its Knowledges text, and a close button unless an external
 * conversation is active. On initialization it reads the bot from ContactBotStateServices and
 * sends the user to /Chat when no bot with an Id is selected. It then re-reads the bot whenever
 * the contact or playground state raises OnStateChanged. The close button flips the advanced-view
 * and right-bar flags together. Dispose removes both event subscriptions.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;
using MudBlazor;
using Newtonsoft.Json;
using System.Runtime;
using System.Text.Json.Nodes;
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Models;
using Pelvonor.Product.Guru.Chat.StateServices;
using Pelvonor.Product.Guru.Chat.StateServices.ContactBots;
using Pelvonor.Product.Guru.Chat.StateServices.KnowledgeBases;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Infrastructure;
using static MudBlazor.Colors;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.SideBar.Components.KnowledgeBases.Advance
{
    public class TopMainMessageKnowledge : ComponentBase, IDisposable
    {

        [Inject] private ExternalConversationState<bool> ExternalConversation { get; set; }

        [Inject] private NavigationManager Navigation { get; set; } = null!;
        [Inject] private ClaimsChecker ClaimsChecker { get; set; } = null!;
        [Inject] private ContactBotStateServices SelectedContactStateService { get; set; }
        [Inject] private KnowledgeBaseStateService KnowledgeBaseStateService { get; set; }
        [Inject] private PlaygroundStateService PlaygroundStateService { get; set; }
        [Inject] private IBotApiServices _botApiServices { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Inject] private ChatMessagesStateService ChatMessagesStateService { get; set; }
        [Inject] private KnowledgeBaseAdvanceViewStateService<bool> KnowledgeBaseAdvanceViewState { get; set; }
        [Inject] private RightBarOpenCloseBtnStateServices RightBarOpenCloseBtnStateServices { get; set; }



        /// <summary>
        /// Starts with an empty name so the first render has something to draw before
        /// OnInitializedAsync replaces it with the shared bot.
        /// </summary>
        private ContactBot _selectedContact = new() { Name = "" };

        /// <summary>
        /// Sequence numbers are fixed per call site so the renderer can diff successive renders.
        /// Every OpenElement must be matched by a CloseElement in the same order.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "p-3 p-lg-4 user-chat-topbar");
            builder.AddAttribute(2, "style", "padding: 15px 24px; position:relative ; z-index:1;");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "row align-items-center");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "col-sm-8 col-8");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "d-flex align-items-center");
            builder.AddMarkupContent(9, "<div class=\"flex-shrink-0 d-block d-lg-none me-3\"><a href=\"/Chat\" class=\"user-chat-remove font-size-18 p-1\"><i class=\"bx bx-chevron-left align-middle\"></i></a></div>");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "flex-grow-1 overflow-hidden");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "d-flex align-items-center");

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "flex-shrink-0 chat-user-img online user-own-img align-self-center me-3 ms-0");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "id", "avatar");
            builder.AddAttribute(18, "class", "avatar-xs");
            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "avatar-title rounded-circle text-uppercase text-black");
            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", "username");
            // Shows only the first character of the name as the avatar letter, for example
            // "Support" gives "S", and the CSS class upper-cases it. A null or empty name yields
            // an empty string rather than letting Substring throw.
            builder.AddContent(23, string.IsNullOrEmpty(_selectedContact?.Name) ? "" : _selectedContact.Name.Substring(0, 1));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "flex-grow-1 overflow-hidden");
            builder.OpenElement(27, "h6");
            builder.AddAttribute(28, "class", "text-truncate mb-0 font-size-18");
            builder.OpenElement(29, "a");
            builder.AddAttribute(30, "class", "user-profile-show text-reset");
            builder.AddContent(31, _selectedContact?.Name);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(33, "span");
            builder.AddAttribute(34, "class");
            builder.AddAttribute(35, "style", "color: #a49fa2;font-size:12px;font-weight: 600;");
            builder.AddContent(36, _selectedContact?.Knowledges);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The close button is rendered only when the external-conversation flag is false, so
            // that mode has no way to leave the advanced view from here.
            if (!ExternalConversation.StateValue)
            {
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "col-sm-4 col-4");
                builder.OpenElement(39, "ul");
                builder.AddAttribute(40, "class", "list-inline user-chat-nav text-end mb-0");
                builder.OpenElement(41, "button");
                builder.AddAttribute(42, "type", "button");
                builder.AddAttribute(43, "class", "btn px-0");
                builder.AddAttribute(44, "style", "position: absolute; right: 25px; top: 5px");
                builder.AddAttribute(45, "title", "close");
                // The callback is created with this component as receiver, so Blazor re-renders it
                // after GoBack runs.
                builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
                builder.AddMarkupContent(47, "<i type=\"solid\" class=\"bx bx-x-circle\" style=\"color: white;font-size:24px;margin-top: 5px;\"></i>");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // These two closes end the row div and the outer top-bar div opened at the start.
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override Task OnInitializedAsync()
        {
            // Takes the bot currently held by the shared contact state. It may be null if nothing
            // was selected.
            _selectedContact = SelectedContactStateService.Bot;

            // A missing bot or one whose Id still has its default value counts as no selection.
            // Navigation starts, but the subscriptions below are still registered.
            if (_selectedContact == null || _selectedContact.Id == default)
            {
                Navigation.NavigateTo("/Chat");
            }

            // Both services call the same handler. Dispose must remove it from both, or the
            // services keep this component alive and keep calling into it.
            SelectedContactStateService.OnStateChanged += HandleStateChanged;

            PlaygroundStateService.OnStateChanged += HandleStateChanged;

            return Task.CompletedTask;
        }

        /// <summary>
        /// This is async void so it fits the parameterless event signature. The event returns
        /// before Update completes.
        /// </summary>
        private async void HandleStateChanged()
        {
            await Update();
        }


        private async Task Update()
        {
            _selectedContact = SelectedContactStateService.Bot;
            // InvokeAsync marshals the re-render onto the renderer's dispatcher, because the event
            // may be raised outside the component's own event flow.
            await InvokeAsync(StateHasChanged);
        }


        private async Task HandleFavorite()
        {
            _selectedContact.Favorite = !_selectedContact.Favorite;

            SelectedContactStateService.Bot = await _botApiServices.Update(_selectedContact);
        }

        private string HandleFavoriteIcon()
        {
            if (_selectedContact.Favorite)
            {
                return "bxs-star favorite-filled";
            }

            return "bx-star";
        }

        private async Task CleanChat()
        {
            ChatMessagesStateService.Messages = new List<ChatMsg>();

            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Both shared flags are toggled rather than set, so each click flips them together from
        /// whatever state they hold. Other components subscribed to those services see the change.
        /// </summary>
        private void GoBack()
        {
            KnowledgeBaseAdvanceViewState.StateValue = !KnowledgeBaseAdvanceViewState.StateValue;
            RightBarOpenCloseBtnStateServices.StateValue = !RightBarOpenCloseBtnStateServices.StateValue;
            this.StateHasChanged();
        }

        /// <summary>
        /// Method-group delegates for the same method and target compare equal, so -= removes
        /// exactly the handlers added in OnInitializedAsync.
        /// </summary>
        public void Dispose()
        {
            SelectedContactStateService.OnStateChanged -= HandleStateChanged;

            PlaygroundStateService.OnStateChanged -= HandleStateChanged;
        }
    }


}
