/*
 * Hosts the /ChatBots page inside LeftMenuLayout. The bot list is always rendered. The chat area
 * shows a chat view or a home view, depending on whether ContactBotStateServices holds a selected
 * bot, and a bot-creation modal stays mounted. Two state-service events drive the page:
 * contact-bot changes trigger a re-render, and create-bot-modal changes prefill and open the
 * modal. The subscriptions made in OnInitialized are removed again in Dispose.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Pages.ChatBots.BaseStateServices;
using Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.Bots;
using Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.Chat;
using Pelvonor.Product.Guru.Chat.Pages.ChatBots.Ilustrations;
using Pelvonor.Product.Guru.Chat.Pages.ChatBots.Modals;
using Pelvonor.Product.Guru.Chat.Shared.Authenticated;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots
{
    [Layout(typeof(LeftMenuLayout))]
    [Route("/ChatBots")]
    public class ChatBots : ChatMessageBaseStateServices, IDisposable
    {
        [Inject] private ClaimsChecker ClaimsChecker { get; set; }

        private ModalAddBot AddBotModal { get; [param: AllowNull]set; }

        /// <summary>
        /// Kept in a field so Dispose can remove the exact delegate instance that was subscribed; a
        /// new lambda there would not match, and the subscription would remain.
        /// </summary>
        private Action _openNewBotModalHandler;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BotsContainer>(0);
            builder.CloseComponent();

            // A chat is shown only for a selected bot with a non-empty Id; a null bot or
            // Guid.Empty falls back to ChatHome, and the two branches use distinct sequence
            // numbers so the renderer treats them as different components.
            if (ContactBotStateServices?.Bot != null && ContactBotStateServices?.Bot.Id != Guid.Empty)
            {
                builder.OpenComponent<ChatContainer>(2);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<ChatHome>(1);
                builder.CloseComponent();
            }

            builder.OpenComponent<ModalAddBot>(3);
            // Captures the rendered modal instance; OpenNewBotModal reads this reference, so the
            // modal is rendered outside the branch above.
            builder.AddComponentReferenceCapture(4, value => AddBotModal = (ModalAddBot)value);
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            // The handler is fire-and-forget, so the event raiser does not wait for the modal to
            // open.
            _openNewBotModalHandler = async () => await OpenNewBotModal();
            ContactBotStateServices.OnStateChanged += UpdateChatBots;
            CreateBotModalStateService.OnStateChanged += _openNewBotModalHandler;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender) { }

        /// <summary>
        /// Builds a fresh ContactBot on the modal before opening it: a new Guid that doubles as
        /// PartitionKey, UTC timestamps, tenant and owner from the authenticated user, and the
        /// group from CreateBotModalStateService.StateValue. Needs AddBotModal to have been
        /// captured by an earlier render.
        /// </summary>
        private async Task OpenNewBotModal()
        {
            var contactGroup = CreateBotModalStateService.StateValue;
            AddBotModal.NewBot = new ContactBot();
            AddBotModal.NewBot.Id = Guid.NewGuid();
            AddBotModal.NewBot.CreatedAt = DateTime.UtcNow;
            AddBotModal.NewBot.ChangedAt = DateTime.UtcNow;
            AddBotModal.NewBot.TenantId = AuthStateServices.GetAuthenticatedUser().CurrentTenantId;
            AddBotModal.NewBot.TenantName = AuthStateServices.GetAuthenticatedUser().CurrentTenantName;
            AddBotModal.NewBot.Owner = AuthStateServices.GetAuthenticatedUser().Email;
            AddBotModal.NewBot.Alias= AddBotModal.NewBot.Name;
            AddBotModal.NewBot.PartitionKey = AddBotModal.NewBot.Id.ToString();
            AddBotModal.NewBot.GroupId = contactGroup.Id;
            AddBotModal.NewBot.GroupName = contactGroup.Name;
            await AddBotModal.Instance.Open();
        }

        /// <summary>
        /// The event may be raised outside the renderer's synchronization context, so the re-render
        /// is dispatched through InvokeAsync.
        /// </summary>
        private void UpdateChatBots() => InvokeAsync(StateHasChanged);

        /// <summary>
        /// Detaches both handlers so the state services stop calling into this component once it is
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            ContactBotStateServices.OnStateChanged -= UpdateChatBots;
            CreateBotModalStateService.OnStateChanged -= _openNewBotModalHandler;
        }
    }
}
