/*
 * Holds a user stored as a CosmosDbBase record: the country, account, and tenant the user is
 * currently working in, profile data, deletion and super-admin flags, and login dates.
 */
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;

namespace Pelvonor.Product.Guru.Domain
{
    public class User : CosmosDbBase
    {
        public string CurrentCountry { get; set; }
        public string CurrentAccountCode { get; set; }
        public Guid CurrentTenantId { get; set; }
        public string CurrentTenantName { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Author { get; set; }
        public bool Deleted { get; set; }
        public bool IsSuperAdmin { get; set; }
        /// <summary>
        /// Starts as an empty list, so claims can be added without a null check.
        /// </summary>
        public List<string> Claims { get; set; } = new List<string>();
        public DateTime? LastLogin { get; set; }
        public DateTime? LimitDate { get; set; }
    }
}
