/*
 * Holds one value of any type and notifies subscribers on every assignment, even when the value is
 * unchanged.
 */
namespace Pelvonor.Product.Guru.Chat.StateServices.Base;

public class GenericStateService<T> : StateServiceBase
{
    private T? _stateValue;

    public T? StateValue
    {
        get => _stateValue;
        set
        {
            _stateValue = value;
            NotifyChanged();
        }
    }
}
