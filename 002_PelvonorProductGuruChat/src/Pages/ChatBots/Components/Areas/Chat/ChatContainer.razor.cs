/*
 * Blazor component that hosts the chat area and re-renders whenever shared view state changes. On
 * initialization it copies three view flags from injected state services, forces the right-bar
 * toggle closed and subscribes one handler to four services' change events. After the first render
 * it runs two page scripts, and Dispose removes the same four subscriptions.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using MudBlazor;
using System;
using System.Security.Policy;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Pages.ChatBots.BaseStateServices;
using Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.Chat.Messages;
using Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.Chat.Prompt;
using Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.Chat.TitleBar;
using Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.SideBar;
using Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.SideBar.Components.KnowledgeBases.Advance;
using Pelvonor.Product.Guru.Chat.Pages.Prompting;
using Pelvonor.Product.Guru.Chat.Utils;



namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.Chat
{
    public partial class ChatContainer : ChatMessageBaseStateServices, IDisposable
    {
        [Inject]ClaimsChecker ClaimsChecker { get; set; }
        private MessageList ChatConversationComponent { get; set; } = new MessageList();

        private bool _knowledgeBaseAdvanceViewEnabled;
        private bool _botPromptEngineeringViewEnabled;


        private bool _isExternalConversationEnabled;



        protected override Task OnInitializedAsync()
        {
           // These flags are read once here, so later changes only show through the subscribed
           // re-renders, and the external-conversation flag has no subscription at all.
           _knowledgeBaseAdvanceViewEnabled= KnowledgeBaseAdvanceViewState.StateValue;
            _botPromptEngineeringViewEnabled=BotPromptEngineeringViewStateService.Show;
            _isExternalConversationEnabled = ExternalConversation.StateValue;

            RightBarOpenCloseBtnStateServices.StateValue = false;
            RightBarOpenCloseBtnStateServices.OnStateChanged += UpdateChatContainer;
            ContactBotStateServices.OnStateChanged += UpdateChatContainer;
            BotPromptEngineeringViewStateService.OnStateChanged += UpdateChatContainer;
            KnowledgeBaseAdvanceViewState.OnStateChanged+= UpdateChatContainer;
            return Task.CompletedTask;
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Runs only on the first render, once the markup exists in the DOM, and the two
                // scripts run in this order.
                await JsRuntime.InvokeVoidAsync("InitPage_ChatMessage");
                await JsRuntime.InvokeVoidAsync("CodeStyle");
            }
        }
        private void UpdateChatContainer()
        {
           
            // InvokeAsync queues the re-render on the component's own dispatcher, since the events
            // can be raised from other components.
            InvokeAsync(StateHasChanged);
        }
        public void Dispose()
        {
            // Each handler added in OnInitializedAsync must be removed here, or the services keep
            // calling StateHasChanged on the disposed component.
            ContactBotStateServices.OnStateChanged-=UpdateChatContainer;
            RightBarOpenCloseBtnStateServices.OnStateChanged-=UpdateChatContainer;
            BotPromptEngineeringViewStateService.OnStateChanged -= UpdateChatContainer;
            KnowledgeBaseAdvanceViewState.OnStateChanged -= UpdateChatContainer;
        }
    }
}
