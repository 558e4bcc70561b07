/*
 * Holds one ChatMsgPromptTemplate, created in the constructor so it is not null at start, and
 * raises its own OnStateChanged event on each assignment. It does not derive from
 * StateServiceBase.
 */
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.StateServices;

public class PromptTemplateStateServices
{
    private ChatMsgPromptTemplate _promptTemplate;
    public PromptTemplateStateServices()
    {
        _promptTemplate = new ChatMsgPromptTemplate();
    }

    public ChatMsgPromptTemplate PromptTemplate
    {
        get => _promptTemplate;
        set { _promptTemplate = value; NotifyChanged(); }
    }

    public event Action? OnStateChanged;
    private void NotifyChanged() => OnStateChanged?.Invoke();
}
