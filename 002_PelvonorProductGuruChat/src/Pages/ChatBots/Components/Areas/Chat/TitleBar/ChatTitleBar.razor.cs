/*
 * Keeps the title bar showing the bot selected in ContactBotStateServices: the bot is copied when
 * the component starts, copied again and re-rendered on each state change, and the handler is
 * unsubscribed on dispose.
 */
using Microsoft.AspNetCore.Components;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.StateServices.ContactBots;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.Chat.TitleBar
{
    public partial class ChatTitleBar : IDisposable
    {
        [Inject] private ContactBotStateServices ContactBotStateServices { get; set; }
        [Inject] private ClaimsChecker ClaimsChecker { get; set; }

        private ContactBot _selectedContact;

        protected override void OnInitialized()
        {
            _selectedContact = ContactBotStateServices.Bot;
            // The circuit-scoped service outlives this component, so Dispose must remove the
            // handler or it keeps running after the component is gone.
            ContactBotStateServices.OnStateChanged += HandleTitleBarBotChanged;
        }

        private void HandleTitleBarBotChanged()
        {
            _selectedContact = ContactBotStateServices.Bot;
            // InvokeAsync moves the re-render onto the renderer's context, since the event can be
            // raised from other code.
            InvokeAsync(StateHasChanged);
        }

        public void Dispose()
        {
            ContactBotStateServices.OnStateChanged -= HandleTitleBarBotChanged;
        }
    }
}
