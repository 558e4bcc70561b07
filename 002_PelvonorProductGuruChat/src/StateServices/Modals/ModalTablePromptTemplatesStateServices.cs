/*
 * Holds one bool flag whose setter calls NotifyChanged on every assignment, even when the new
 * value equals the old one.
 */
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Chat.StateServices.Base;

namespace Pelvonor.Product.Guru.Chat.StateServices.Modals;

public class ModalTablePromptTemplatesStateServices : StateServiceBase
{
    private bool _updateTable;

    public bool UpdateTable
    {
        get => _updateTable;
        set
        {
            _updateTable = value;
            NotifyChanged();
        }
    }
}
