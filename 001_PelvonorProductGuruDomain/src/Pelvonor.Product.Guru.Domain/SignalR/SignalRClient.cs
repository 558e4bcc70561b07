/*
 * SignalR client record on a Cosmos DB base type, holding a token id, optional email, client id
 * and page, and an Enabled flag.
 */
using System;

namespace Pelvonor.Product.Guru.Domain.SignalR
{
    public class SignalRClient : LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB.CosmosDbBase
    {
        public Guid TokenId { get; set; }
        public string? Email { get;set; }
        public string? ClientId { get; set; }
        public bool Enabled { get; set; }
        public string? Page { get; set; }
    }
}
