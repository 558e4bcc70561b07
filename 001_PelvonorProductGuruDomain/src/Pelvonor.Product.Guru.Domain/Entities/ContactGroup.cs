/*
 * Groups contact bots under a tenant and a user, derived from CosmosDbBase. The constructor starts
 * ContactBots as an empty list, so callers can add bots without checking for null first.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;

namespace Pelvonor.Product.Guru.Domain
{
    public class ContactGroup : CosmosDbBase
    {
        public ContactGroup()
        {
            ContactBots = new List<ContactBot>();
        }

        public Guid TenantId { get; set; }
        public Guid UserId { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
        public List<ContactBot> ContactBots { get; set; }
    }
}
