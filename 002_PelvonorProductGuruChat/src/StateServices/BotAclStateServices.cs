/*
 * Holds the access-control entries of the selected bot and reloads them from the API. The bot id
 * is read from the shared ContactBotStateServices at call time, so a refresh uses whichever bot is
 * selected then.
 */
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.StateServices.Base;
using Pelvonor.Product.Guru.Chat.StateServices.ContactBots;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.StateServices
{
    public class BotAclStateServices : StateServiceBase
    {
        private readonly IBotAclApiServices _aclApiServices;
        private readonly ContactBotStateServices _selectedContact;

        public BotAclStateServices(IBotAclApiServices aclApiServices, ContactBotStateServices selectedContact)
        {
            _aclApiServices = aclApiServices;
            _selectedContact = selectedContact;
            // Starts empty so consumers can enumerate before the first refresh.
            BotAclList = new List<BotACL>();
        }

        public List<BotACL> BotAclList { get; private set; }

        public async Task RefreshListFromServer()
        {
            BotAclList = await _aclApiServices.GetByBotId(_selectedContact.Bot.Id);
            NotifyChanged();
        }

        public async Task DeleteUserFromBot(Guid aclId)
        {
            // The list is refetched rather than edited locally, and that refresh also notifies
            // listeners.
            await _aclApiServices.Delete(aclId);
            await RefreshListFromServer();
        }
    }
}
