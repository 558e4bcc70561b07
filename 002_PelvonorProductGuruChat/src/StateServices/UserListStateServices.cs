using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Chat.StateServices.Base;

namespace Pelvonor.Product.Guru.Chat.StateServices;

public class UserListStateServices : StateServiceBase
{
    private List<User> _userList;
    private List<User> _userListFiltered;
    public UserListStateServices()
    {
        _userList = _userListFiltered = new List<User>();
    }

    /// <summary>
    /// This property should be used for saving
    /// </summary>
    public List<User>? UserList
    {
        get => _userList;
        set { _userList = value!; NotifyChanged(); }
    }

    /// <summary>
    /// This value should be used for binding component lists
    /// </summary>
    public List<User>? FilteredUserList
    {
        get => _userListFiltered;
        set { _userListFiltered = value!; NotifyChanged(); }
    }
}
