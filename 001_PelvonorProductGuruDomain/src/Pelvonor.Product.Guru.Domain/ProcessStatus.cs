/*
 * Processing states with non-contiguous values: 0 to 3, -1 for Unknown, and four values in the
 * hundreds.
 */
using System.ComponentModel.DataAnnotations;

namespace Pelvonor.Product.Guru.Domain
{
    public enum ProcessStatus
    {
        [Display(Name = nameof(Processing), Description = "Processing")]
        Processing = 0,
        [Display(Name = nameof(Procesed), Description = "Procesed")]
        Procesed = 1,
        [Display(Name = "Created", Description = "Created")]
        Created = 201,
        [Display(Name = "Conflict", Description = "Conflict")]
        Conflict = 409,
        [Display(Name = "InternalError", Description = "InternalError")]
        InternalError = 500,
        [Display(Name = "ReadError", Description = "ReadError")]
        ReadError = 501,
        /// <summary>
        /// Declared after ReadError but valued 2, so declaration order does not match numeric
        /// order.
        /// </summary>
        [Display(Name = "Warning", Description = "Warning")]
        Warning = 2,
        [Display(Name = "Finished", Description = "Finished")]
        Finished = 3,
        /// <summary>
        /// Its negative value places Unknown below every other state in numeric comparisons.
        /// </summary>
        [Display(Name = "Unknown", Description = "Unknown")]
        Unknown = -1,
    }
}
