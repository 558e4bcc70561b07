/*
 * Prompt engineering levels with explicit values System 0, Master 1 and Bot 2, each with a
 * matching Display label.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Pelvonor.Product.Guru.Domain
{
    public enum PromptsEngineeringTypes
    {
        [Display(Name = "System", Description = "System")]
        System = 0,

        [Display(Name = "Master", Description = "Master")]
        Master = 1,

        [Display(Name = "Bot", Description = "Bot")]
        Bot = 2
    }
}
