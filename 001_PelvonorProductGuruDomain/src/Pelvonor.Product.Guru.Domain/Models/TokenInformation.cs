using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;

namespace Pelvonor.Product.Guru.Domain
{
    public class TokenInformation : CosmosDbBase
    {
        public String Country { get; set; }
        public String AccountCode { get; set; }
        public String Tenant { get; set; }
        public String TenantName { get; set; }
        public String AppName { get; set; }
        public String Email { get; set; }
        public String Oti { get; set; }
        /// <summary>
        /// Both flags are stored as is. Nothing in this class derives Expired from ValidTo, so
        /// checks should look at both.
        /// </summary>
        public bool Expired { get; set; }
        public bool SessionClosed { get; set; }
        public DateTime LastUse { get; set; }
        public DateTime ValidFrom { get; set; }
        public DateTime ValidTo { get; set; }
    }
}
