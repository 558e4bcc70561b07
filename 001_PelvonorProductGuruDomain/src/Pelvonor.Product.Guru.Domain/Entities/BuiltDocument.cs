using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;

namespace Pelvonor.Product.Guru.Domain
{    
    public class BuiltDocument : CosmosDbBase
    {
        public string Name { get; set; }
        public string Author { get; set; }
        public DateTime Date { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Status is a bare int and this type defines no allowed values, so every writer and reader
        /// must agree on them.
        /// </summary>
        public int Status { get; set; }
        public string ContactBotName { get; set; }
        public Guid ContactBotId { get; set; }
        public Guid TenantId { get; set; }
        public string TenantName { get; set; }
        public bool Deleted { get; set; }
    }
}
