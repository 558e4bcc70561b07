/*
 * Lets components subscribe to OnStateChanged; NotifyChanged calls every handler at once, and with
 * no subscribers it does nothing.
 */
namespace Pelvonor.Product.Guru.Chat.StateServices.Base
{
    public class StateServiceBase
    {
        private event Action TriggerEvent;

        public event Action OnStateChanged
        {
            add => TriggerEvent += value;
            remove => TriggerEvent -= value;
        }

        public void NotifyChanged()
        {
            TriggerEvent?.Invoke();
        }
    }
}
