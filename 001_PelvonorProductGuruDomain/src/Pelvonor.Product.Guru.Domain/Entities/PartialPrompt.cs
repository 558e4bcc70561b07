/*
 * Stores a named prompt fragment derived from CosmosDbBase, with its author and flags for
 * mandatory and dynamic use. Deleted starts false.
 */
using System;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;

namespace Pelvonor.Product.Guru.Domain
{
    public class PartialPrompt : CosmosDbBase
    {
        public string Name { get; set; }
        public string Prompt { get; set; }
        public bool Mandtory { get; set; }
        public bool Dynamic { get; set; }
        public String Author { get; set; }
        public bool Deleted { get; set; } = false;
    }
}
