/*
 * Holds the currently selected contact bot and notifies subscribers whenever it is assigned.
 * HandleFavorite flips the bot's favorite flag, saves it through the bot API, and stores the
 * returned bot.
 */
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.StateServices.ContactBots
{
    public class ContactBotStateServices(IBotApiServices botApiServices)
    {
        private IBotApiServices BotApiServices { get; } = botApiServices;

        public ContactBot? Bot
        {
            get => _selectContactBot;
            set
            {
                _selectContactBot = value;
                NotifyChanged();
            }
        }

        private ContactBot? _selectContactBot;

        private event Action TriggerEvent;

        public event Action OnStateChanged
        {
            add
            {
                // A handler is skipped when one with the same method name and target is already
                // attached, so a component that subscribes twice gets called only once.
                if (TriggerEvent is null || TriggerEvent.GetInvocationList().ToList().All(x => x.Method.Name != value.Method.Name || !Equals(x.Target, value.Target)))
                {
                    TriggerEvent += value;
                }
            }
            remove => TriggerEvent -= value;
        }

        public void NotifyChanged()
        {
            TriggerEvent?.Invoke();
        }

        public async Task HandleFavorite()
        {
            if (Bot is not null)
            {
                Bot.Favorite = !Bot.Favorite;
                // Storing the API result goes through the setter and fires the change
                // notification; if Update throws, the local flag stays flipped and nothing is
                // fired.
                Bot = await BotApiServices.Update(Bot);
            }
        }
    }
}
