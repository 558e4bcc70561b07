/*
 * Holds a Show flag that is false at construction and calls NotifyChanged from StateServiceBase on
 * every set, including sets that leave the value unchanged.
 */
using Pelvonor.Product.Guru.Chat.StateServices;
using Pelvonor.Product.Guru.Chat.StateServices.Base;

namespace Pelvonor.Product.Guru.Chat.StateServices.Prompting;

public class BotPromptEngineeringViewStateService : StateServiceBase
{
    private bool _showView;
    public BotPromptEngineeringViewStateService()
    {
    _showView = false;
    }
    public bool Show
    {
        get => _showView;
        set { _showView = value; NotifyChanged(); }
    }
}
