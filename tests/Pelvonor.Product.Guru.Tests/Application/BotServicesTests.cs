using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Queues;
using Microsoft.Extensions.Configuration;
using Pelvonor.Product.Guru.Application;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Tests.Application
{
    public class BotServicesTests
    {
        private readonly CosmosDbService<ContactBot> _bots;
        private readonly CosmosDbService<BotACL> _botAcls;
        private readonly CosmosDbService<User> _users;
        private readonly BotServices _services;
        private readonly Guid _tenantId = Guid.NewGuid();

        public BotServicesTests()
        {
            // xUnit builds a new instance for each test, so each test gets its own folder and an
            // empty store.
            var folder = Path.Combine(Path.GetTempPath(), "guru-tests", Guid.NewGuid().ToString("N"));
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["CosmosDb:DataFolder"] = Path.Combine(folder, "cosmos"),
                ["Slot"] = "-tests",
            }).Build();
            _bots = new CosmosDbService<ContactBot>(configuration);
            _botAcls = new CosmosDbService<BotACL>(configuration);
            _users = new CosmosDbService<User>(configuration);
            _services = new BotServices(_bots, _botAcls, _users, configuration, new CosmosDbService<FileUpload>(configuration), new QueueService(configuration));
        }

        /// <summary>
        /// The partition key is the id as a string, the same as for every bot this helper creates.
        /// </summary>
        private async Task<ContactBot> Bot(string name, string owner = "boss@example.com", Guid? tenantId = null, bool accessAllTenant = false, bool accessAllUser = false, bool deleted = false)
        {
            var id = Guid.NewGuid();
            return (await _bots.CreateItemAsync(new ContactBot
            {
                Id = id, PartitionKey = id.ToString(), Name = name, Owner = owner, TenantId = tenantId ?? _tenantId,
                AccessAllTenant = accessAllTenant, AccessAllUser = accessAllUser, Deleted = deleted
            })).Resource;
        }

        [Fact]
        public async Task A_user_who_is_not_super_admin_gets_the_bots_owned_shared_with_them_or_public_in_the_tenant()
        {
            // A user record exists and is not a super admin, so this test covers only the filtered
            // path.
            await _users.CreateItemAsync(new User { Id = Guid.NewGuid(), Email = "ana@example.com", IsSuperAdmin = false });
            await Bot("Own", owner: "ana@example.com");
            var shared = await Bot("Shared");
            await _botAcls.CreateItemAsync(new BotACL { Id = Guid.NewGuid(), Email = "ana@example.com", TenantId = _tenantId, ContactBotId = shared.Id });
            // An ACL entry to a deleted bot must not bring the bot back.
            var sharedThenDeleted = await Bot("Shared deleted", deleted: true);
            await _botAcls.CreateItemAsync(new BotACL { Id = Guid.NewGuid(), Email = "ana@example.com", TenantId = _tenantId, ContactBotId = sharedThenDeleted.Id });
            await Bot("Tenant wide", accessAllTenant: true);
            await Bot("Tenant wide deleted", accessAllTenant: true, deleted: true);
            // AccessAllUser reaches across tenants. AccessAllTenant (next line) does not.
            await Bot("Everyone", tenantId: Guid.NewGuid(), accessAllUser: true);
            await Bot("Other tenant wide", tenantId: Guid.NewGuid(), accessAllTenant: true);
            await Bot("Someone else's");
            await Bot("Own elsewhere", owner: "ana@example.com", tenantId: Guid.NewGuid());

            // The e-mail differs in case from the owner and ACL entries. Matching must ignore case
            // to find "Own" and "Shared".
            var bots = await _services.GetByUser(_tenantId, "Ana@Example.com");

            Assert.Equal(new[] { "Everyone", "Own", "Shared", "Tenant wide" }, bots.Select(x => x.Name).Order());
        }

        [Fact]
        public async Task An_email_without_a_user_record_gets_the_bots_shared_with_it_or_public_in_the_tenant()
        {
            var shared = await Bot("Shared");
            await _botAcls.CreateItemAsync(new BotACL { Id = Guid.NewGuid(), Email = "new@example.com", TenantId = _tenantId, ContactBotId = shared.Id });
            await Bot("Tenant wide", accessAllTenant: true);
            await Bot("Someone else's");

            // Without a user record, only ACL entries and tenant-wide bots count. Owned and
            // AccessAllUser bots are not exercised here.
            var bots = await _services.GetByUser(_tenantId, "new@example.com");

            Assert.Equal(new[] { "Shared", "Tenant wide" }, bots.Select(x => x.Name).Order());
        }
    }
}
