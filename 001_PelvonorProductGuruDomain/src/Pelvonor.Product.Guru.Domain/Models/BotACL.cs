using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;

namespace Pelvonor.Product.Guru.Domain
{
    public class BotACL : CosmosDbBase
    {
        public Guid ContactBotId { get; set; }
        public string ContactBotname { get; set; }
        public string Email { get; set; }
        public Guid TenantId { get; set; }
        public string TenantName { get; set; }
        public string Author { get; set; }

        public bool Deleted { get; set; } = false;

        #region methods--------------------------------------------------------------------------------------------

        /// <summary>
        /// Identity is Id alone: two entries with the same Id are equal whatever their other fields
        /// hold. A null or non-BotACL argument gives false.
        /// </summary>
        public override bool Equals(object o)
        {
            var botAcl = o as BotACL;
            if (botAcl?.Id is null)
                return false;
            return botAcl.Id == Id;
        }

        /// <summary>
        /// Hashes Id only, matching Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        #endregion

    }
}
