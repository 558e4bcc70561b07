/*
 * Notification kinds with explicit values 0 to 2, where Display names differ from member names,
 * for example UserCreation shows as Create User.
 */
using System.ComponentModel.DataAnnotations;

namespace Pelvonor.Product.Guru.Domain
{
    public enum NotificationType
    {
        [Display(Name = "Create User" , Description = "Create User")]
        UserCreation = 0,
        [Display(Name = "User Added To Bot" , Description = "User Added To Bot")]
        UserAddedToBot = 1,
        [Display(Name = "Create Bot", Description = "Create Bot")]
        CreateBot = 2,
    }
}
