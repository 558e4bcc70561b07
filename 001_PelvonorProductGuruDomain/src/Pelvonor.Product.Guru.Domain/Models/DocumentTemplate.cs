/*
 * Stores a named document template string together with a Node value, tied to a tenant and a user,
 * derived from CosmosDbBase.
 */
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;

namespace Pelvonor.Product.Guru.Domain
{
    public class DocumentTemplate : CosmosDbBase
    {
        public string Name { get; set; }
        public Node Node { get; set; }
        public string Template { get; set; }
        public Guid TenantId { get; set; }
        public Guid UserId { get; set; }
        public bool Deleted { get; set; }
    }
}
