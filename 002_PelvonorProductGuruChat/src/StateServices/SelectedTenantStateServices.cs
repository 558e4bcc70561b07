/*
 * Holds the selected Tenant and User, each created in the constructor so neither starts null.
 * Assigning either one calls NotifyChanged, while changing their members in place raises no
 * notification.
 */
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Chat.StateServices.Base;


namespace Pelvonor.Product.Guru.Chat.StateServices;

public class SelectedTenantStateServices : StateServiceBase
{
    private Tenant _tenant;
    private User _user;
    public SelectedTenantStateServices()
    {
        _tenant = new Tenant();
        _user = new User();
    }

    public Tenant Tenant
    {
        get => _tenant;
        set { _tenant = value; NotifyChanged(); }
    }    
    
    public User User
    {
        get => _user;
        set { _user = value; NotifyChanged(); }
    }
}
