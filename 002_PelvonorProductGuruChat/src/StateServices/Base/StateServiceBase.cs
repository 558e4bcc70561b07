namespace Pelvonor.Product.Guru.Chat.StateServices.Base
{
    public class StateServiceBase
    {
        private event Action TriggerEvent;

        public event Action OnStateChanged
        {
            add
            {
                if (TriggerEvent is null)
                {
                    TriggerEvent += value;
                }
                else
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
    }
}
