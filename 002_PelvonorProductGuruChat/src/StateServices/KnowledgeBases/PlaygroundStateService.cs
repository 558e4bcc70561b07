/*
 * Stores a playground flag for each bot, keyed by the Id of the bot currently selected in
 * ContactBotStateServices; a bot with no stored flag reads as false.
 */
using Pelvonor.Product.Guru.Chat.StateServices.Base;
using Pelvonor.Product.Guru.Chat.StateServices.ContactBots;

namespace Pelvonor.Product.Guru.Chat.StateServices.KnowledgeBases
{
    public class PlaygroundStateService : StateServiceBase
    {
        private readonly Dictionary<Guid, bool> _playground;

        public PlaygroundStateService(ContactBotStateServices selectedContactStateService)
        {
            SelectedContactStateService = selectedContactStateService;
            _playground = new Dictionary<Guid, bool>();
        }

        private ContactBotStateServices SelectedContactStateService { get; }

        public bool Playground
        {
            // Both accessors need a selected bot, because they read Bot.Id without a null check.
            get => _playground.TryGetValue(SelectedContactStateService.Bot.Id, out bool value) && value;
            set
            {
                _playground[SelectedContactStateService.Bot.Id] = value;
                // This notifies this service's own subscribers, not those of the contact bot
                // service.
                NotifyChanged();
            }
        }
    }
}
