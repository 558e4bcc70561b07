/*
 * Holds the partial prompt list, starting empty, and raises NotifyChanged whenever the whole list
 * is replaced through the property.
 */
using LORVELOR.Guru.Framework.Base;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Chat.StateServices.Base;

namespace Pelvonor.Product.Guru.Chat.StateServices.Prompting;

public class PartialPromptStateServices : StateServiceBase
{
    private List<PartialPrompt> _partialPrompts;

    public PartialPromptStateServices()
    {
        _partialPrompts = new List<PartialPrompt>();
    }

    public List<PartialPrompt> PartialPrompt
    {
        get => _partialPrompts;
        set { _partialPrompts = value; NotifyChanged(); }
    }
}
