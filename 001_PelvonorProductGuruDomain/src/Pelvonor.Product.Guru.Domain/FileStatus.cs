/*
 * Upload states with explicit values Uploaded 0, Processed 1 and Waiting 2, where Display
 * attributes give each a label and description.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Pelvonor.Product.Guru.Domain
{
    public enum FileStatus
    {
        [Display(Name = nameof(Uploaded), Description = "Document Uploaded")]
        Uploaded = 0,
        [Display(Name = nameof(Processed), Description = "Document Processed")]
        Processed = 1,
        [Display(Name = "Wating", Description = "Wating to be processed")]
        Waiting = 2
    }
}
