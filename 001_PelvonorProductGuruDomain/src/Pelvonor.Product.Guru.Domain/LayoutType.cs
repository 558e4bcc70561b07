/*
 * Layout kinds with no explicit values, so AddUsers is 0 and Users is 1.
 */
using System.ComponentModel.DataAnnotations;

namespace Pelvonor.Product.Guru.Domain
{
    public enum LayoutType
    {
        [Display(Name = nameof(AddUsers), Description = "Add Users")]
        AddUsers,
        [Display(Name = nameof(Users), Description = "Users")]
        Users
    }
}
