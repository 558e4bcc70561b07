/*
 * Manages users in Cosmos DB. A user record holds the currently selected tenant, and one TenantACL
 * record per user and tenant holds that tenant's claims. Create adds an ACL and saves the user,
 * ChangeTenant copies an ACL's fields onto the user, and EditClaims rewrites an ACL's claims.
 * Removal is soft, through Deleted flags: DeleteInactiveUsers flags ACLs first and then flags each
 * user once HasActiveTenants reports none left. ImportFromFile reads a spreadsheet, calls Create
 * for each valid row, grants bot access and emails the configured notifications.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LinqKit;
using SendGrid.Helpers.Mail;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using LORVELOR.Guru.Framework.Base.Extensions;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.APIModels;
using Pelvonor.Product.Guru.Domain.Layouts;
using Pelvonor.Product.Guru.Domain.Request;
using Pelvonor.Product.Guru.Infrastructure;

namespace Pelvonor.Product.Guru.Application;

public class UserServices : IUserServices
{
    /// <summary>
    /// _tenantAclRepository is used only by GetPaginated; all other ACL work goes through
    /// _tenantAclServices.
    /// </summary>
    private readonly IBotAclServices _botAclServices;
    private readonly ITenantACLServices _tenantAclServices;
    private readonly INotificationServices _notificationServices;
    private readonly ISendEmailService _sendEmailService;
    private readonly ICosmosDbService<User> _userRepository;
    private readonly ICosmosDbService<TenantACL> _tenantAclRepository;
    private readonly ICosmosDbService<Tenant> _tenantRepository;
    private readonly ICosmosDbService<ContactBot> _contactBotRepository;
    private readonly IJwtTokenServices _jwtTokenServices;

    public UserServices(
        ICosmosDbService<User> userRepository,
        IBotAclServices botAclServices,
        ITenantACLServices tenantAclServices,
        IJwtTokenServices jwtTokenServices,
        ICosmosDbService<TenantACL> tenantAclRepository,
        ICosmosDbService<Tenant> tenantRepository,
        ICosmosDbService<ContactBot> contactBotRepository,
        INotificationServices notificationServices,
        ISendEmailService sendEmailService
    )
    {
        _userRepository = userRepository;
        _botAclServices = botAclServices;
        _tenantAclServices = tenantAclServices;
        _jwtTokenServices = jwtTokenServices;
        _tenantAclRepository = tenantAclRepository;
        _tenantRepository = tenantRepository;
        _contactBotRepository = contactBotRepository;
        _notificationServices = notificationServices;
        _sendEmailService = sendEmailService;
    }

    /// <summary>
    /// Normalizes the user, then takes one of three paths depending on the stored record with the
    /// same Id. If none exists, an ACL is created and the user is upserted. If one exists but is
    /// flagged Deleted, it is revived with the new tenant, all its old ACLs are removed and a fresh
    /// ACL is created. If an active one exists, only an ACL for the requested tenant is added, and
    /// the stored user is returned without the incoming name or claims.
    /// </summary>
    public async Task<User> Create(User user, Dictionary<string, string> otherData = null)
    {
        CleanSpecialCharacter(user);
        user.Email = user.Email.ToLower();
        user.Id = user.Email.ToGuid();
        user.PartitionKey = user.Id.ToString();
        user.CreatedAt = DateTime.UtcNow;
        user.ChangedAt = DateTime.UtcNow;
        var exist = await _userRepository.FirstOrDefaultAsync(x => x.Id == user.Id);
        if (exist != null)
        {
            if (exist.Deleted)
            {
                // Only tenant, Deleted and Author are taken from the incoming user; the stored
                // Name and Claims stay, and the new claims live on the ACL.
                exist.CurrentTenantName = user.CurrentTenantName;
                exist.CurrentTenantId = user.CurrentTenantId;
                exist.Deleted = false;
                exist.Author = user.Author;
                // ACLs left from before the deletion are removed, so the revived user is attached
                // only to the tenant in this request.
                var oldAcl = await _tenantAclServices.GetByUserEmail(user.Email);
                if (oldAcl.Any())
                {
                    foreach (var item in oldAcl)
                    {
                        await _tenantAclServices.Delete(item.Id);
                    }
                }

                await _tenantAclServices.Create(new TenantACL
                {
                    Author = user.Author,
                    TenantId = user.CurrentTenantId,
                    TenantName = user.CurrentTenantName,
                    Email = user.Email,
                    Name = user.Name,
                    UserId = exist.Id,
                    AccountCode = user.CurrentAccountCode,
                    Country = user.CurrentCountry,
                    Claims = user.Claims,
                    LimitDate = user.LimitDate,
                    OtherData = otherData ?? new Dictionary<string, string>()
                });
                // Saving through Update cleans the record again and refreshes ChangedAt, while the
                // original CreatedAt is kept.
                return await Update(exist);
            }

            await _tenantAclServices.Create(new TenantACL
            {
                Author = user.Author,
                TenantId = user.CurrentTenantId,
                TenantName = user.CurrentTenantName,
                Email = user.Email,
                Name = user.Name,
                UserId = exist.Id,
                AccountCode = user.CurrentAccountCode,
                Country = user.CurrentCountry,
                Claims = user.Claims,
                LimitDate = user.LimitDate,
                OtherData = otherData ?? new Dictionary<string, string>()
            });
            return exist;
        }

        await _tenantAclServices.Create(new TenantACL
        {
            Author = user.Author,
            TenantId = user.CurrentTenantId,
            TenantName = user.CurrentTenantName,
            Email = user.Email,
            Name = user.Name,
            UserId = user.Id,
            AccountCode = user.CurrentAccountCode,
            Country = user.CurrentCountry,
            Claims = user.Claims,
            LimitDate = user.LimitDate
        });

        return await _userRepository.UpsertItemAsync(user);
    }

    /// <summary>
    /// Most save paths (ChangeTenant, the cleanup methods and revival in Create) go through here,
    /// so names are cleaned and ChangedAt refreshed before the upsert.
    /// </summary>
    public async Task<User> Update(User user)
    {
        CleanSpecialCharacter(user);
        user.ChangedAt = DateTime.UtcNow;
        return await _userRepository.UpsertItemAsync(user);
    }

    /// <summary>
    /// Removes a user's access to one tenant in three steps: bot ACLs, the tenant ACL, then token
    /// expiry. Any exception yields false. Steps that finished before the exception are not undone,
    /// and the user record itself is not touched.
    /// </summary>
    public async Task<bool> Delete(string userEmail, Guid tenantId)
    {
        try
        {
            await _botAclServices.Delete(userEmail, tenantId);
            await _tenantAclServices.Delete(userEmail, tenantId);
            await _jwtTokenServices.ExpiredByUserAndTenant(userEmail, tenantId);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Both lookups skip records flagged Deleted, so a soft-deleted user reads as null here. Create
    /// queries without that filter so it can find and revive such a user.
    /// </summary>
    public async Task<User> GetByEmail(string email)
    {
        return await _userRepository.FirstOrDefaultAsync(x => x.Email == email && !x.Deleted);
    }

    public async Task<User> GetById(Guid userId)
    {
        return await _userRepository.FirstOrDefaultAsync(x => x.Id == userId && !x.Deleted);
    }

    /// <summary>
    /// Resolves users through the emails on the tenant's ACLs; with no ACLs it returns an empty
    /// list without querying users.
    /// </summary>
    public async Task<List<User>> GetByTenant(Guid tenantId)
    {
        var aclUsers = await _tenantAclServices.GetByTenantId(tenantId);
        var emails = aclUsers.Select(y => y.Email).ToList();
        if (aclUsers.Any())
        {
            return await _userRepository.GetItemsAsync(x => !x.Deleted && emails.Contains(x.Email));
        }

        return new List<User>();
    }

    /// <summary>
    /// The sort label is used only when it names a TenantACL property (any case); otherwise
    /// ordering is empty. The direction name loses 'ending' and is uppercased, so label Email with
    /// direction Ascending becomes 'Email ASC', and Descending gives 'DESC'.
    /// </summary>
    public async Task<Tuple<int, List<TenantACL>>> GetPaginated(TablePaginationState state)
    {
        var orderBy = string.IsNullOrEmpty(state.SortLabel) || !IsTenantAclProperty(state.SortLabel)
            ? ""
            : state.SortLabel + " " + state.SortDirection.ToString().Replace("ending", "").ToUpper();
        var predicate = CreatePredicateTenantACL(state);
        // Page is zero-based: page 2 with size 10 skips 20 items. The count uses the same
        // predicate without paging, giving the total across all pages.
        var data = await _tenantAclRepository.GetItemsAsync(
            predicate,
            state.PageSize,
            state.Page * state.PageSize,
            OrderType.Descending,
            sortLabel: orderBy
        );
        return Tuple.Create(await _tenantAclRepository.CountItemsAsync(predicate), data.Items);
    }

    /// <summary>
    /// Edits the claims on the user's ACL for the given tenant, not on the user record. With stored
    /// [A, B, C], removedClaims [B] and user.Claims [C, D], removal leaves [A, C], appending gives
    /// [A, C, C, D] and Distinct gives [A, C, D]. The input user is returned unchanged.
    /// </summary>
    public async Task<User> EditClaims(Guid tenantId, User user, List<string> removedClaims = null)
    {
        var rolesUser = await _tenantAclServices.GetByUserAndTenant(user.Email, tenantId);
        var result = rolesUser.FirstOrDefault();
        // Remove roles that are no longer in use
        result.Claims.RemoveAll(uc => removedClaims != null && removedClaims.Exists(rc => rc == uc));
        // Add or skip existing roles
        result.Claims.AddRange(user.Claims);
        // Remove duplicated roles
        result.Claims = result.Claims.Distinct().ToList();
        await _tenantAclServices.Update(result);
        await _jwtTokenServices.ExpiredByUserAndTenant(result.Email, tenantId);
        return user;
    }

    /// <summary>
    /// Switches the user's current tenant by copying claims, tenant, country and account code from
    /// the user's ACL for that tenant, then saving through Update. Precondition: an active user
    /// with that email and an ACL for that tenant must both exist.
    /// </summary>
    public async Task<User> ChangeTenant(string email, Guid tenantId)
    {
        var user = await GetByEmail(email);
        var tenantAcl = (await _tenantAclServices.GetByUserAndTenant(user.Email, tenantId)).FirstOrDefault();
        user.Claims = tenantAcl.Claims;
        user.CurrentTenantId = tenantAcl.TenantId;
        user.CurrentTenantName = tenantAcl.TenantName;
        user.CurrentCountry = tenantAcl.Country;
        user.CurrentAccountCode = tenantAcl.AccountCode;
        return await Update(user);
    }

    /// <summary>
    /// Flags every ACL returned for limitDate as Deleted first, then runs DeleteUsersBasedOnACL per
    /// email, so the active-tenant check runs after those flags are written. An email with several
    /// such ACLs is checked once per ACL. Later passes either repeat the same check or, once the
    /// user is flagged, return early because GetByEmail skips deleted users.
    /// </summary>
    public async Task DeleteInactiveUsers(DateTime limitDate = default)
    {
        var usersAcl = await _tenantAclServices.GetUserOnLimitDate(limitDate);
        foreach (var item in usersAcl)
        {
            item.Deleted = true;
            await _tenantAclServices.Update(item);
        }

        var emails = usersAcl.Select(x => x.Email);
        foreach (var item in emails)
        {
            await DeleteUsersBasedOnACL(item);
        }
    }

    /// <summary>
    /// Soft-deletes the user record only when HasActiveTenants reports none for the email; an email
    /// with no active user record is ignored.
    /// </summary>
    public async Task DeleteUsersBasedOnACL(string email)
    {
        var hasActiveTenants = await _tenantAclServices.HasActiveTenants(email);
        if (!hasActiveTenants)
        {
            var updateUser = await GetByEmail(email);
            if (updateUser == null)
                return;

            updateUser.Deleted = true;
            await Update(updateUser);
        }
    }

    /// <summary>
    /// Cleans up users whose ACLs come from GetWithoutLastLogin, grouped by email, skipping the
    /// emails listed below. A user with no tokens at all has the user record flagged Deleted, and
    /// its ACLs are left as they are. Otherwise an ACL is kept only if a token for that tenant was
    /// used in the last 30 days. For example, a token last used 45 days ago counts as not recent,
    /// so Delete removes that tenant's bot ACLs and tenant ACL and expires its tokens.
    /// </summary>
    public async Task DeleteUsersBasedToken()
    {
        // Emails exempt from this cleanup; List.Contains compares them exactly and
        // case-sensitively.
        var emailsPermited = new List<string>()
        {
            "person.one@corp.example",
            "person.two@corp.example",
            "person.three@corp.example",
            "person.four@corp.example",
            "person.five@corp.example",
            "person.six@corp.example",
            "person.seven@corp.example",
            "person.eight@corp.example",
            "person.nine@corp.example"
        };
        var users = await _tenantAclServices.GetWithoutLastLogin();
        var usersGroups = users.GroupBy(x => x.Email);
        foreach (var userGroup in usersGroups)
        {
            if (!emailsPermited.Contains(userGroup.Key))
            {
                var tokensInformation = await _jwtTokenServices.GetByEmail(userGroup.Key);
                if (!tokensInformation.Any())
                {
                    var userForUpdate = await GetByEmail(userGroup.Key);
                    if (userForUpdate != null)
                    {
                        userForUpdate.Deleted = true;
                        await Update(userForUpdate);
                    }

                    continue;
                }

                foreach (var user in userGroup)
                {
                    // Token Tenant is a string, so it is compared with the ACL's TenantId in
                    // ToString form. Ordering does not change Any; only the 30-day window decides.
                    var reviewTokens = tokensInformation
                        .Where(x => x.Tenant == user.TenantId.ToString())
                        .ToList()
                        .OrderByDescending(x => x.LastUse)
                        .Where(x => x.LastUse >= DateTime.UtcNow.AddDays(-30));
                    var reviewActive = reviewTokens.Any();
                    if (!reviewActive)
                    {
                        await Delete(user.Email, user.TenantId);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads ImportUser rows from a spreadsheet stream and creates each valid row's user in the
    /// layout's tenant. Returns (true, Finished) on success. Returns (false, Unknown) when the
    /// tenant is missing, has an empty id or is deleted, or when any exception occurs. Users, ACLs
    /// and bot grants made before an exception remain, and no notifications are sent.
    /// </summary>
    public async Task<Tuple<bool, ProcessStatus>> ImportFromFile(
        LayoutProcess layout,
        Stream document,
        bool sendWelcomeEmail = false
    )
    {
        // OtherData may arrive null; it is initialised so the item count can be recorded.
        layout.OtherData ??= new Dictionary<string, string>();
        var botDictionary = new Dictionary<string, ContactBot>();

        // Notifications are fetched before the try block, so a failure here propagates instead of
        // returning (false, Unknown).
        var notifications = await _notificationServices.GetType(
            layout.TenantId,
            NotificationType.UserCreation
        );

        var usersCreated = new List<string>();

        try
        {
            var dataFromExcel = ExcelManager.ReadFromExcel<ImportUser>(document, true);

            // TryAdd keeps an existing 'Items Found' value if the layout already has one.
            layout.OtherData.TryAdd("Items Found", dataFromExcel.Count.ToString());
            // Grouping keeps rows with the same email together, but each row is still handled on
            // its own. An email on two valid rows calls Create twice and is listed twice for
            // notification.
            var groupByEmail = dataFromExcel.GroupBy(x => x.Email);
            // The tenant id serves as both item id and partition key.
            var tenant = await _tenantRepository.GetItemAsync(
                layout.TenantId,
                $"{layout.TenantId}"
            );
            if (tenant is null || tenant.Id == Guid.Empty || tenant.Deleted)
            {
                return new Tuple<bool, ProcessStatus>(false, ProcessStatus.Unknown);
            }

            foreach (var users in groupByEmail)
            {
                foreach (var importUser in users)
                {
                    if (IsValidRecord(importUser))
                    {
                        // Claims come from the row's yes/no columns; tenant fields come from the
                        // stored tenant, not from the file.
                        var claims = GetClaimsRecord(importUser);

                        var user = new User()
                        {
                            Author = layout.Author,
                            Email = importUser.Email,
                            Claims = claims,
                            Name = importUser.Name,
                            CurrentTenantId = tenant.Id,
                            CurrentTenantName = tenant.Name,
                            CurrentCountry = tenant.Country,
                            CurrentAccountCode = tenant.AccountCode
                        };

                        var otherData = new Dictionary<string, string>()
                        {
                            { "Layout", layout.Id.ToString() }
                        };
                        // Create returns the stored user, which for an existing active user is the
                        // record already saved; its Email is used for bot grants and notifications
                        // below.
                        user = await Create(user, otherData);

                        if (string.IsNullOrEmpty(importUser.BotName))
                        {
                            continue;
                        }

                        // BotName may list several bots separated by '|' or ';'. For example,
                        // 'Sales|Support;HR' yields three names, each looked up as written,
                        // without trimming.
                        var botNameArray = importUser.BotName.Split(new[] { '|', ';' });
                        foreach (var botName in botNameArray)
                        {
                            ContactBot bot = null;
                            // The cache key combines bot name and tenant id. A name with no match
                            // is stored as null, and because null counts as a miss, it is queried
                            // again each time it reappears.
                            botDictionary.TryGetValue($"{botName}-{tenant.Id}", out bot);
                            if (bot is null)
                            {
                                bot = await _contactBotRepository.FirstOrDefaultAsync(x =>
                                    x.TenantId == tenant.Id && x.Name == botName
                                );
                                botDictionary[$"{botName}-{tenant.Id}"] = bot;
                            }

                            // Only existing, non-deleted bots get a BotACL; unknown names are
                            // skipped without error.
                            if (bot is not null && !bot.Deleted)
                            {
                                var botAcl = new BotACL()
                                {
                                    Author = layout.Author,
                                    TenantId = tenant.Id,
                                    TenantName = tenant.Name,
                                    Email = user.Email,
                                    ContactBotname = bot.Name,
                                    ContactBotId = bot.Id
                                };
                                await _botAclServices.Create(botAcl);
                            }
                        }

                        // Every valid row adds its email, whether Create made a new user or reused
                        // one.
                        usersCreated.Add(user.Email);
                    }
                }
            }

            await SendUserNotification(notifications, usersCreated);

            return new Tuple<bool, ProcessStatus>(true, ProcessStatus.Finished);
        }
        catch (Exception)
        {
            return new Tuple<bool, ProcessStatus>(false, ProcessStatus.Unknown);
        }
    }

    /// <summary>
    /// Sends every notification to every imported email, one message each, so 2 notifications and 3
    /// emails give 6 sends. An HTML template is fetched once per notification and decoded as UTF-8;
    /// otherwise the plain Body is used. Country, sender and app names are fixed values.
    /// </summary>
    private async Task SendUserNotification(
        List<Notification> notifications,
        List<string> usersCreated
    )
    {
        if (notifications.Any())
        {
            foreach (var notification in notifications)
            {
                string notificationBody;
                if (notification.HasTemplateHtml)
                {
                    byte[] templateBody = await _notificationServices.GetContent(notification);
                    notificationBody = Encoding.UTF8.GetString(templateBody);
                }
                else
                {
                    notificationBody = notification.Body;
                }

                foreach (var userEmail in usersCreated)
                {
                    var emailMessageRequest = new EmailMessageRequest()
                    {
                        TrackingId = Guid.NewGuid(),
                        Country = "mx",
                        AccountCode = "",
                        AppName = "Pelvonor-weguru",
                        ModuleName = "Pelvonor-weguru",
                        AppDataList = new List<AppData>(),
                        From = "notifications@sender.example",
                        To = userEmail,
                        Subject = notification.Subject,
                        Body = notificationBody
                    };

                    await _sendEmailService.SendEmailAsync(emailMessageRequest);
                }
            }
        }
    }

    /// <summary>
    /// Restricts the sort label to public instance property names of TenantACL, ignoring case,
    /// because the label is concatenated into the sort string passed to the repository.
    /// </summary>
    private static bool IsTenantAclProperty(string name)
    {
        return typeof(TenantACL)
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Any(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Only Name and CurrentTenantName are cleaned; Email is left as given.
    /// </summary>
    private static void CleanSpecialCharacter(User user)
    {
        user.Name = user.Name.RemoveNotAllowedChars();
        user.CurrentTenantName = user.CurrentTenantName.RemoveNotAllowedChars();
    }

    /// <summary>
    /// Starts from true and ANDs the non-deleted, non-disabled and tenant filters. A non-empty
    /// SearchText adds an OR across Email, Name and Author substrings.
    /// </summary>
    private static ExpressionStarter<TenantACL> CreatePredicateTenantACL(TablePaginationState state)
    {
        var predicate = PredicateBuilder.New<TenantACL>(true);
        predicate = predicate.And(x =>
            x.Deleted == false && x.Disabled == false && x.TenantId == state.TenantId
        );

        if (!string.IsNullOrEmpty(state.SearchText))
        {
            predicate = predicate.And(x =>
                x.Email.Contains(state.SearchText)
                || x.Name.Contains(state.SearchText)
                || x.Author.Contains(state.SearchText)
            );
        }

        return predicate;
    }

    /// <summary>
    /// A row is valid only with an email matching the pattern and a non-empty BotName.
    /// </summary>
    private bool IsValidRecord(ImportUser importUser)
    {
        if (!ValidEmail(importUser.Email))
        {
            return false;
        }

        if (String.IsNullOrEmpty(importUser.BotName))
        {
            return false;
        }

        return true;
    }

    private bool ValidEmail(string email)
    {
        string emailPattern = @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$";
        Regex regex = new Regex(emailPattern);
        return regex.IsMatch(email);
    }

    /// <summary>
    /// Maps each yes/no column to a fixed claim name; the result keeps this order and holds only
    /// the columns that pass ValidImportRol.
    /// </summary>
    private List<string> GetClaimsRecord(ImportUser importUser)
    {
        var claimsList = new List<string>();

        if (ValidImportRol(importUser.ChatWithBots))
            claimsList.Add("Chat with Bots");
        if (ValidImportRol(importUser.CreateBots))
            claimsList.Add("Create Bots");
        if (ValidImportRol(importUser.UpdateBots))
            claimsList.Add("Update Bots");
        if (ValidImportRol(importUser.SupplementaryInstructions))
            claimsList.Add("Supplementary Instructions");
        if (ValidImportRol(importUser.ListUsers))
            claimsList.Add("List Users");
        if (ValidImportRol(importUser.CreateUsers))
            claimsList.Add("Create Users");
        if (ValidImportRol(importUser.BuildDocuments))
            claimsList.Add("Build Documents");
        if (ValidImportRol(importUser.SaveResponse))
            claimsList.Add("Save Response");
        if (ValidImportRol(importUser.ShareResponse))
            claimsList.Add("Share Response");
        if (ValidImportRol(importUser.GuruVision))
            claimsList.Add("Guru Vision");

        return claimsList;
    }

    /// <summary>
    /// Null or empty gives false. Otherwise the value is lowercased, passed through RemoveAccents
    /// and trimmed, and must then equal 'si' or 'yes' exactly: ' YES ' passes, while 'y' and 'true'
    /// do not.
    /// </summary>
    private bool ValidImportRol(string rol)
    {
        if (String.IsNullOrEmpty(rol))
        {
            return false;
        }

        var cleanRol = StringExtensions.RemoveAccents(rol.ToLower()).Trim();
        if (cleanRol.Equals("si") || cleanRol.Equals("yes"))
        {
            return true;
        }

        return false;
    }
}
