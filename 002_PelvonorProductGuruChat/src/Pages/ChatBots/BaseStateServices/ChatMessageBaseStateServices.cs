/*
 * A Blazor component that renders no markup and only gathers injected dependencies: JS interop,
 * navigation, configuration, a SignalR hub connection container, API clients for prompts, users,
 * tenants and tenant ACLs, and state services for contact bots, groups, tenants, knowledge bases,
 * prompting, playground and chat messages. Blazor sets every [Inject] property after constructing
 * the component and before its lifecycle methods run, so none of them can be used inside a
 * constructor. The class holds no logic of its own.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using System.Collections.Generic;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Shared.Component;
using Pelvonor.Product.Guru.Chat.StateServices;
using Pelvonor.Product.Guru.Chat.StateServices.Base;
using Pelvonor.Product.Guru.Chat.StateServices.ContactBots;
using Pelvonor.Product.Guru.Chat.StateServices.KnowledgeBases;
using Pelvonor.Product.Guru.Chat.StateServices.Prompting;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.BaseStateServices
{
    public class ChatMessageBaseStateServices : ComponentBase
    {

        /// <summary>
        /// The empty body means this component emits no markup, and a subclass that overrides it
        /// replaces it outright.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
        }

        /// <summary>
        /// Protected rather than public, so only this class and its subclasses can make JS interop
        /// calls through it.
        /// </summary>
        [Inject]
        protected IJSRuntime JsRuntime { get; set; }

        [Inject]
        public NavigationManager NavigationManager { get; set; }

        [Inject]
        public ContactBotStateServices ContactBotStateServices { get; set; }

        [Inject]
        public ContactGroupsStateServices ContactGroupsStateServices { get; set; }

        /// <summary>
        /// The same generic type is also injected below with List&lt;TenantACL&gt;, and each closed
        /// generic type resolves separately, so the two properties never receive the same instance.
        /// </summary>
        [Inject]
        public GenericStateService<ContactGroup> CreateBotModalStateService { get; set; }

        [Inject]
        public AuthStateServices AuthStateServices { get; set; }

        [Inject]
        public GenericStateService<List<TenantACL>> TenantAclListState { get; set; }

        [Inject]
        public SelectedTenantStateServices SelectedTenantState { get; set; }

        [Inject]
        public KnowledgeBaseAdvanceViewStateService<bool> KnowledgeBaseAdvanceViewState { get; set; }

        [Inject]
        public ExternalConversationState<bool> ExternalConversation { get; set; }

        [Inject]
        public BotPromptEngineeringViewStateService BotPromptEngineeringViewStateService { get; set; }

        [Inject]
        public RightBarOpenCloseBtnStateServices RightBarOpenCloseBtnStateServices { get; set; }

        [Inject]
        public ChatMessagesStateService ChatMessagesStateService { get; set; }

        [Inject]
        public PlaygroundStateService PlaygroundStateService { get; set; }

        [Inject]
        public ChangePromptInputStateServices ChangePromptInputStateServices { get; set; }

        [Inject]
        public KnowledgeBaseStateService KnowledgeBaseStateService { get; set; }

        [Inject]
        public ApiServices.IPromptService PromptService { get; set; }

        [Inject]
        public IConfiguration Configuration { get; set; }

        [Inject]
        public SignalR.HubConnectionContainer HubConnectionContainer { get; set; }

        [Inject]
        public ApiServices.IUserApiServices UserApi { get; set; }

        [Inject]
        public ApiServices.ITenantAclApiServices TenantAclApi { get; set; }

        [Inject]
        public ApiServices.ITenantApiServices TenantApiServices { get; set; }

        /// <summary>
        /// Being private, this member cannot be reached from a derived component, though Blazor
        /// still injects non-public properties.
        /// </summary>
        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; }
    }
}
