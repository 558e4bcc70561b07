using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;

namespace Pelvonor.Product.Guru.Domain
{
    public class TenantACL : CosmosDbBase
    {
        public String Country { get; set; }
        public String AccountCode { get; set; }
        public Guid TenantId { get; set; }
        public string TenantName { get; set; }
        public Guid UserId { get; set; }
        public string Email { get; set; } // Email de Tenant, copia del email de User. Replica para mejorar la consulta
        public string UserEmail { get; set; } // Email del usuario en Tenant. Posiblemente sea distintos
        public string Name { get; set; } //Copia del useName de user. Denormalización para mejorar la consulta
        public List<String> Claims { get; set; }
        public string Author { get; set; }
        public bool Deleted { get; set; } = false;
        public bool Disabled { get; set; } = false;
        public DateTime? LastLogin { get; set; }
        public DateTime? LimitDate { get; set; }

        public Dictionary<string, string> OtherData { get; set; } = new Dictionary<string, string>();
    }
}
