/*
 * Holds the contact groups built from the user's bots. RefreshListFromServer fetches the bots,
 * places them in one fixed "Bots" group, and sets both the saving list and the filtered list to
 * that same new list. DeleteBot and CreateBot call the API and refresh the list. Both then reset
 * the selected bot and set the right bar state to false.
 */
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.StateServices.ContactBots;
using Pelvonor.Product.Guru.Chat.StateServices.Base;

namespace Pelvonor.Product.Guru.Chat.StateServices;

public class ContactGroupsStateServices : StateServiceBase
{
    private readonly IBotApiServices _botApiServices;
    private readonly ContactBotStateServices? _botStateServices;
    private List<ContactGroup>? _contactGroupsFiltered;
    private readonly RightBarOpenCloseBtnStateServices? _rightBarOpenCloseBtnStateServices;

    public ContactGroupsStateServices(IBotApiServices botApiServices, ContactBotStateServices botStateServices, RightBarOpenCloseBtnStateServices rightBarOpenCloseBtnStateServices)
    {
        _botApiServices = botApiServices;
        _botStateServices = botStateServices;
        _rightBarOpenCloseBtnStateServices = rightBarOpenCloseBtnStateServices;
        ContactListGroup = new List<ContactGroup>();
    }

    /// <summary>
    /// This property should be used for saving
    /// </summary>
    public List<ContactGroup> ContactListGroup { get; private set; }

    /// <summary>
    /// This value should be used for binding component lists
    /// </summary>
    public List<ContactGroup>? ContactGroupsFiltered
    {
        get => _contactGroupsFiltered;
        set { _contactGroupsFiltered = value; NotifyChanged(); }
    }

    public async Task RefreshListFromServer()
    {
        var bots = await _botApiServices.GetUserBots(); // Optimistic getting
        var contactList = new List<ContactGroup>()
        {
            new ContactGroup()
            {
                // A fixed Id keeps the group's identity the same across refreshes.
                Id = Guid.Parse("774b027b-5890-4275-a146-764a31350b3c"),
                Name = "Bots",
                Alias = "Bots",
                ContactBots = new List<ContactBot>(),
            }
        };

        // The group was just built above, so this lookup finds it.
        var group = contactList.FirstOrDefault(x => x.Name == "Bots");

        foreach (var bot in bots)
            group!.ContactBots.Add(bot);

        // This compares references, and contactList is a new list on each call, so the assignment
        // runs every time.
        if (ContactListGroup != contactList)
        {
            ContactListGroup = contactList;
            // The backing field is set directly, so one NotifyChanged covers both lists.
            _contactGroupsFiltered = contactList;
            NotifyChanged();
        }

    }

    public async Task DeleteBot(Guid botId)
    {
        // The list is refreshed only when the delete succeeds; the selection is reset either way.
        if (await _botApiServices.Delete(botId))
        {
            await RefreshListFromServer();
        }

        if (_botStateServices is not null && _rightBarOpenCloseBtnStateServices is not null)
        {
            _botStateServices.Bot = new ContactBot();
            _rightBarOpenCloseBtnStateServices.StateValue = false;
        }
    }

    public async Task CreateBot(ContactBot bot)
    {
        var newBot = await _botApiServices.Create(bot);
        await RefreshListFromServer();
        // A null result from Create leaves an empty bot selected.
        _botStateServices!.Bot = newBot ?? new ContactBot();
        _rightBarOpenCloseBtnStateServices!.StateValue = false;
    }

}
