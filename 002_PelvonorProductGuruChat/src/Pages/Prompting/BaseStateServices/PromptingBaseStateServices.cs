/*
 * Collects the prompting pages' shared services into one Blazor component base with no logic of
 * its own. Blazor fills each [Inject] property from the service container when it creates a
 * component, so any component inheriting this class can use these services without declaring them
 * again.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.StateServices;
using Pelvonor.Product.Guru.Chat.StateServices.Base;
using Pelvonor.Product.Guru.Chat.StateServices.ContactBots;
using Pelvonor.Product.Guru.Chat.StateServices.Prompting;
using Pelvonor.Product.Guru.Chat.StateServices.Prompting.Prompts;
using Pelvonor.Product.Guru.Domain;
namespace Pelvonor.Product.Guru.Chat.Pages.Prompting.BaseStateServices
{
    public class PromptingBaseStateServices: ComponentBase
    {
        #region DI
        /// <summary>
        /// Injected properties are still null inside the constructor and are set before
        /// OnInitialized runs, so code that uses them belongs in lifecycle methods.
        /// </summary>
        [Inject]
        public AuthStateServices AuthStateServices { get; set; }
        [Inject]
        public GenericStateService<List<Domain.PartialPrompt>> PartialPromptState { get; set; }
        [Inject]
        public SystemPromptStateService SystemPromptStateService { get; set; }
        [Inject]
        public MasterPromptStateService MasterPromptStateService { get; set; }
        /// <summary>
        /// Blazor still injects this private property, but inheriting components cannot see it, so
        /// only this class itself could call ClaimsChecker.
        /// </summary>
        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; }
        [Inject]
        public ContactBotStateServices ContactBotStateServices { get; set; }
        [Inject]
        public BotPromptEngineeringViewStateService BotPromptEngineeringViewStateService { get; set; }
        [Inject]
        public GenericStateService<PromptEngineering> BotPromptStateService { get; set; }
        [Inject]
        public ExternalConversationState<bool> ExternalConversation { get; set; }
        [Inject]
        public IJSRuntime JSRuntime { get; set; }
        [Inject]
        public RightBarOpenCloseBtnStateServices RightBarOpenCloseBtnStateServices { get; set; }
        [Inject]
        public IPartialPromptApiServices _partialPromptApi { get; set; }

        [Inject]
        public IPromptEngineeringApiServices PromptEngineeringApiServices { get; set; }
        [Inject]
        public IPromptService _promptService { get; set; }

        #endregion
    }
}
