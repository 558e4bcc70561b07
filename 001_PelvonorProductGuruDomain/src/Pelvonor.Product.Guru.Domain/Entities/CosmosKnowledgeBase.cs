/*
 * Names the container, collection, descriptor and connection string setting that a ContactBot
 * holds for a Cosmos knowledge base.
 */
using System.Text.Json.Serialization;

namespace Pelvonor.Product.Guru.Domain
{
    public class CosmosKnowledgeBase
    {
        public string ContainerName { get; set; }
        public string CollectionName { get; set; }
        public string CollectionDesccriptor { get; set; }
        public string ConectionStringName { get; set; }
    }
}
