/*
 * Trigger modes Automatic 0 and Manual 1, each with a Display label.
 */
using System.ComponentModel.DataAnnotations;

namespace Pelvonor.Product.Guru.Domain
{
    public enum NotificationTriggerType
    {
        [Display(Name = nameof(Automatic), Description = "Automatic")]
        Automatic = 0,
        [Display(Name = nameof(Manual), Description = "Manual")]
        Manual = 1
    }
}
