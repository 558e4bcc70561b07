/*
 * Holds one PromptEngineering object, created when constructed so it starts non-null. Notification
 * fires only when the whole object is assigned, not when its properties change.
 */
using Pelvonor.Product.Guru.Chat.StateServices.Base;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.StateServices.Prompting.Prompts;

public class SystemPromptStateService : StateServiceBase
{
   private PromptEngineering _systemPrompt;

    public SystemPromptStateService()
    {
        _systemPrompt = new PromptEngineering();
    }

    public PromptEngineering SystemPrompt
    {
        get => _systemPrompt;
        set { _systemPrompt = value; NotifyChanged(); }
    }
}
