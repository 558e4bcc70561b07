/*
 * Holds one PromptEngineering object, created in the constructor so it is not null at start.
 * Replacing it calls NotifyChanged, but editing its members in place does not.
 */
using Pelvonor.Product.Guru.Chat.StateServices.Base;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.StateServices.Prompting.Prompts;

public class MasterPromptStateService : StateServiceBase
{
    private PromptEngineering _masterPrompt;

    public MasterPromptStateService()
    {
        _masterPrompt = new PromptEngineering();
    }

    public PromptEngineering MasterPrompt
    {
        get => _masterPrompt;
        set { _masterPrompt = value; NotifyChanged(); }
    }
}
