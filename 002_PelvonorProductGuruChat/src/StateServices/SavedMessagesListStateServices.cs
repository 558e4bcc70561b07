using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Chat.StateServices.Base;

namespace Pelvonor.Product.Guru.Chat.StateServices;

public class SavedMessagesListStateServices : StateServiceBase
{
    private List<ChatMsgBookmark> _messages;
    public SavedMessagesListStateServices()
    {
        _messages = [];
        _messagesFiltered = [];
    }

    /// <summary>
    /// This property should be used for saving
    /// </summary>
    public List<ChatMsgBookmark> Messages
    {
        get => _messages;
        set { _messages = value; NotifyChanged(); }
    }

    private List<ChatMsgBookmark> _messagesFiltered;
    /// <summary>
    /// This value should be used for binding component lists
    /// </summary>
    public List<ChatMsgBookmark> MessagesFiltered
    {
        get => _messagesFiltered;
        set { _messagesFiltered = value; NotifyChanged(); }
    }
}
