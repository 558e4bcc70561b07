// Replacement for the maker's framework (LORVELOR.Guru.Framework.Base), which cannot be had: the base of every stored entity.
namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB
{
    public abstract class CosmosDbBase
    {
        public Guid Id { get; set; }
        public string PartitionKey { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime ChangedAt { get; set; }
    }
}
