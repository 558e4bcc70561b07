/*
 * Application service for contact bots stored in Cosmos DB, keeping their access-list entries, the
 * file-deletion queue and user records in step. Create sanitizes and validates the bot, writes ACL
 * entries for the author and, when different, the owner, then inserts the bot. Update sanitizes
 * again, may replace the Cosmos knowledge settings, upserts, and copies a changed name into every
 * ACL entry of the bot. Delete soft-deletes and queues each live uploaded file for removal.
 * GetByUser merges bots reachable through ACL entries, public flags or ownership, removing
 * duplicates by id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using Pelvonor.Product.Guru.Domain;
using LORVELOR.Guru.Framework.Base.Extensions;
using System;
using Microsoft.Extensions.Configuration;
using Pelvonor.Product.Guru.Infrastructure;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Queues;

namespace Pelvonor.Product.Guru.Application
{
    public class BotServices : IBotServices
    {
        private readonly ICosmosDbService<BotACL> _botAclRepository;
        private readonly ICosmosDbService<ContactBot> _botRepository;
        private readonly IConfiguration _configuration;
        private readonly ICosmosDbService<FileUpload> _fileUploadRepository;
        private readonly IQueueService _queueService;
        private readonly ICosmosDbService<User> _userRepository;

        public BotServices(ICosmosDbService<ContactBot> botRepository, ICosmosDbService<BotACL> botAclRepository, ICosmosDbService<User> userRepository, IConfiguration configuration, ICosmosDbService<FileUpload> fileUploadRepository, IQueueService queueService)
        {
            _botRepository = botRepository;
            _botAclRepository = botAclRepository;
            _userRepository = userRepository;
            _configuration = configuration;
            _fileUploadRepository = fileUploadRepository;
            _queueService = queueService;
        }

        public async Task<ContactBot> Create(ContactBot bot)
        {
            // Sanitizing runs before the length check, so the 25-character limit applies to the
            // cleaned name.
            CleanSpecialCharacter(bot);

            if (bot.Name.Length > 25)
                throw new Exception("Bot Name Exceed 25 length");

            // A fresh Guid always replaces any incoming id; its string becomes the partition key
            // that GetById reads with.
            bot.Id = Guid.NewGuid();
            bot.CreatedAt = DateTime.UtcNow;
            bot.ChangedAt = DateTime.UtcNow;
            bot.PartitionKey = bot.Id.ToString();

            BotACL botacl = new BotACL();
            // Same bot-id-plus-email derivation as BotAclServices.Create, so a later grant for
            // this author finds this entry instead of duplicating it.
            botacl.Id = (bot.Id.ToString() + bot.Author).ToGuid();
            botacl.PartitionKey = botacl.Id.ToString();
            botacl.TenantId = bot.TenantId;
            botacl.Email = bot.Author;
            botacl.ContactBotname = bot.Name;
            botacl.TenantName = bot.TenantName;
            botacl.ContactBotId = bot.Id;
            botacl.ChangedAt = DateTime.UtcNow;
            botacl.CreatedAt = DateTime.UtcNow;
            await _botAclRepository.CreateItemAsync(botacl);

            // String inequality is exact, so an owner differing from the author only in letter
            // case still gets a second entry.
            if (bot.Author != bot.Owner)
            {
                BotACL ownerBotAcl = new BotACL();
                ownerBotAcl.Id = (bot.Id.ToString() + bot.Owner).ToGuid();
                ownerBotAcl.PartitionKey = ownerBotAcl.Id.ToString();
                ownerBotAcl.TenantId = bot.TenantId;
                ownerBotAcl.Email = bot.Owner;
                ownerBotAcl.ContactBotname = bot.Name;
                ownerBotAcl.TenantName = bot.TenantName;
                ownerBotAcl.ContactBotId = bot.Id;
                ownerBotAcl.ChangedAt = DateTime.UtcNow;
                ownerBotAcl.CreatedAt = DateTime.UtcNow;
                await _botAclRepository.CreateItemAsync(ownerBotAcl);
            }

            // The ACL entries are already stored when this insert runs, so a failure here leaves
            // them in place.
            var response = await _botRepository.CreateItemAsync(bot);
            return response.Resource;
        }

        #region Delete
        public async Task<bool> Delete(Guid botId)
        {
            try
            {
                // A missing bot makes the next line throw, which the catch reports as false.
                var bot = await GetById(botId);
                bot.Deleted = true;
                await Update(bot);
                // Only files not yet marked deleted are queued; their records are not changed
                // here.
                var files = await _fileUploadRepository.GetItemsAsync(x => x.ContactBotId == botId && !x.Deleted);
                foreach (var file in files)
                {
                    // The queue name is the fixed prefix plus the Slot setting, e.g. a Slot of
                    // "-dev" gives guru-ondeletefile-dev; the message body is the file id.
                    _queueService.Send(file.Id.ToString(), "guru-ondeletefile" + _configuration["Slot"]);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        public async Task<List<ContactBot>> GetByUser(Guid tenantId, string email)
        {
            // The lower-cased email is used in the user, ACL and owner queries, so only stored
            // emails in lower case match.
            email = email.ToLower();
            // A missing user record counts as not a super admin, because the null-conditional
            // result must equal true.
            bool isSuperAdmin = (await _userRepository.FirstOrDefaultAsync(x => x.Email == email))?.IsSuperAdmin == true;

            // Super admins get every non-deleted bot of the tenant, bypassing ACL, public and
            // owner filters.
            if (isSuperAdmin)
                return await _botRepository.GetItemsAsync(x => !x.Deleted && x.TenantId == tenantId);

            List<ContactBot> bots = new List<ContactBot>();
            #region TenantPrincipalBots
            var botAcls = await _botAclRepository.GetItemsAsync(x => !x.Deleted && x.Email == email && x.TenantId == tenantId);
            // ACL-granted bots are loaded in one query by id list, and the helper drops bots that
            // are soft-deleted.
            bots.AddRange(await GetById(botAcls.Select(x => x.ContactBotId).ToList()));
            #endregion

            #region Publicbots 
            // Public bots are those open to the whole tenant, or open to all users in any tenant.
            var publicBots = await _botRepository.GetItemsAsync(x => !x.Deleted && ((x.AccessAllTenant && x.TenantId == tenantId) || x.AccessAllUser));
            #endregion

            #region OwnerBots 
            // Owned bots go into the same list, so it may already contain duplicates before the
            // union.
            publicBots.AddRange(await _botRepository.GetItemsAsync(x => x.Owner == email && !x.Deleted && x.TenantId == tenantId));
            #endregion

            // Union with the id comparer removes duplicates within and across the lists; a bot
            // both public and ACL-granted appears once, as the public list's instance.
            return publicBots.Union(bots, new ContactBotComparer()).ToList();
        }

        public async Task<ContactBot> GetById(Guid botId)
        {
            return await _botRepository.GetItemAsync(botId, botId.ToString());
        }

        public async Task<List<ContactBot>> GetAlls()
        {
            // Returns every bot, including soft-deleted ones, across all tenants.
            return await _botRepository.GetItemsAsync(x => true);
        }
        public async Task<ContactBot> GetEmbeddedAnonymousById(Guid botId)
        {
            // Returns null unless the bot is embedded, allows anonymous access and is not deleted.
            return await _botRepository.FirstOrDefaultAsync(x => x.Id == botId && x.PartitionKey == botId.ToString() && x.Embeded && x.AllowAnonymous && !x.Deleted);
        }

        public async Task<bool> AllowAnonymousConection(Guid botId)
        {
            // Counts rather than loading the bot; true when a non-deleted anonymous-enabled bot
            // with this id exists.
            return await _botRepository.CountItemsAsync(x => x.Id == botId && x.AllowAnonymous && !x.Deleted) > 0;
        }

        public async Task<ContactBot> Update(ContactBot bot)
        {
            CleanSpecialCharacter(bot);

            bot.ChangedAt = DateTime.UtcNow;
            // For Cosmos knowledge bots, every update replaces the knowledge settings with a fixed
            // descriptor, container and collection names, and a connection string read from
            // configuration, discarding caller values.
            if (bot.KnowledgeType == KnowledgeBaseType.Cosmos)
            {
                bot.CosmosKnowledge = new CosmosKnowledgeBase();
                bot.CosmosKnowledge.CollectionDesccriptor = @"
                    // Campos del JSON:
                    int EyValWarning: Valor entero que representa una advertencia.
                    int EyValError: Valor entero que representa un error.
                    string Country: País.Ej:mx
                    Guid CountryDocumentId: Identificador único del documento del país.
                    DateTime IssueTimestamp: Marca de tiempo del problema.
                    int IssueYear: Año del problema.
                    int IssueMonth: Mes del problema.
                    int IssueDay: Día del problema.
                    DateTime PaidLastTimestamp: Marca de tiempo del último pago.
                    int PaidLastYear: Año del último pago.
                    int PaidLastMonth: Mes del último pago.
                    int PaidLastDay: Día del último pago.
                    DateTime DateToPay: Fecha de vencimiento del pago.
                    DateTime? VoidedDate: Fecha anulada.
                    int TypeId: ID del tipo.
                    string SeriesNumber: Número de serie.
                    string Series: Serie.
                    int Number: Número.
                    string NumberStr: Número como cadena.
                    string SenderCode: Código del remitente.
                    string SenderName: Nombre del remitente.
                    string ReceiverCode: Código del receptor.
                    string ReceiverName: Nombre del receptor.
                    string CurrencyType: Tipo de moneda.
                    int CurrencySwapFactor: Factor de cambio de moneda.
                    decimal NetAmount: Monto neto.
                    decimal DiscountAmount: Monto de descuento.
                    decimal FreeAmount: Monto gratuito.
                    decimal VatTaxAmount: Monto del impuesto al valor agregado (IVA).
                    decimal VatWhithholdingTaxAmount: Monto de retención de impuesto al valor agregado (IVA).
                    decimal VatPaidTaxAmount: Monto de impuesto al valor agregado (IVA) pagado.
                    decimal OthersWhithholdingTaxAmount: Otros montos de retención de impuestos.
                    decimal OthersTaxAmount: Otros montos de impuestos.
                    decimal IncomeTaxAmount: Monto de impuesto a la renta.
                    decimal IncomeWhithholdingTaxAmount: Monto de retención de impuesto a la renta.
                    decimal SpecialTaxAmount: Monto de impuesto especial.
                    decimal SpecialWhithholdingTaxAmount: Monto de retención especial de impuestos.
                    decimal PaidAmount: Monto pagado
                    decimal TotalAmount:Monto total";
                bot.CosmosKnowledge.ContainerName = "Invoice-dev";
                bot.CosmosKnowledge.CollectionName = "GlobalDocuments";
                bot.CosmosKnowledge.ConectionStringName = _configuration["CosmosDb:ConnectionString:Invoice"];
            }

            // The stored copy is read before the upsert so the name check below sees the old name;
            // a missing original always counts as renamed.
            var original = await GetById(bot.Id);
            var resultBot = new ContactBot();
            // Errors are written to the console and rethrown unchanged.
            try { resultBot = await _botRepository.UpsertItemAsync(bot); }
            catch (Exception ex) { Console.WriteLine(ex.Message); throw; }

            // A rename is copied to all ACL entries of the bot, soft-deleted ones included, using
            // the name as saved.
            if (original?.Name != bot.Name)
            {
                var botAcls = await _botAclRepository.GetItemsAsync(x => x.ContactBotId == bot.Id);
                foreach (var botAcl in botAcls)
                {
                    botAcl.ContactBotname = resultBot.Name;
                    await _botAclRepository.UpsertItemAsync(botAcl);
                }
            }
            return resultBot;
        }

        private async Task<List<ContactBot>> GetById(List<Guid> botIds)
        {
            // Filters deleted bots; an empty id list matches no bots.
            return await _botRepository.GetItemsAsync(x => botIds.Contains(x.Id) && !x.Deleted);
        }

        private static void CleanSpecialCharacter(ContactBot bot)
        {
            // Fields are cleaned in place on the passed object, so callers see the sanitized
            // values after Create or Update.
            bot.Name = bot.Name.RemoveNotAllowedChars();
            bot.Description = bot.Description.RemoveNotAllowedChars();
            bot.Alias = bot.Alias.RemoveNotAllowedChars();
            bot.TenantName = bot.TenantName.RemoveNotAllowedChars();
        }

        /// <summary>
        /// Bots count as equal when their ids match, letting Union collapse the same bot returned
        /// by different queries.
        /// </summary>
        private class ContactBotComparer : IEqualityComparer<ContactBot>
        {
            public bool Equals(ContactBot x, ContactBot y)
            {
                return x.Id == y.Id;
            }

            public int GetHashCode(ContactBot obj)
            {
                return obj.Id.GetHashCode();
            }
        }
    }
}
