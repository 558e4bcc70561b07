/*
 * Stores a tenant's country, account code, name and author, derived from CosmosDbBase, with a
 * Deleted flag.
 */
using System.ComponentModel.DataAnnotations;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;

namespace Pelvonor.Product.Guru.Domain
{
    public class Tenant : CosmosDbBase
    {
        public String Country { get; set; }

        public String AccountCode { get; set; }

        public string Name { get; set; }

        public string Author { get; set; }

        public bool Deleted { get; set; }
    }
}
