/*
 * Renders the bot sidebar: a Favorites section pooling named favorite bots from every filtered
 * group, then one headed section per group with its other named bots sorted by name. Group data
 * comes from the contact-group state inherited from the base class. When that list is null or
 * empty at init, a server refresh runs while a loading skeleton shows. Clicking a bot stores it as
 * the selected bot, which the active-class check reads on the next render. The component
 * subscribes to the group state's change event at init and unsubscribes in Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Pages.ChatBots.BaseStateServices;
using Pelvonor.Product.Guru.Chat.Shared.Component;
using Pelvonor.Product.Guru.Chat.StateServices;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.Bots.BotList
{
    public class BotGroupList : ChatMessageBaseStateServices, IDisposable
    {
        /// <summary>
        /// True only while OnInitializedAsync awaits the server refresh; while it is set, the whole
        /// render tree is the skeleton alone.
        /// </summary>
        private bool IsLoading { get; set; }

        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (IsLoading)
            {
                builder.OpenComponent<LoadingSkeleton>(0);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(1, "div");

            // Favorites are taken from all groups without sorting. Bots with a null or empty name
            // are dropped here and below, which keeps Substring(0, 1) in RenderContactList from
            // failing.
            var favorites = ContactGroupsStateServices.ContactGroupsFiltered
                .SelectMany(x => x.ContactBots)
                .Where(x => x.Favorite && !string.IsNullOrEmpty(x.Name))
                .ToList();

            if (favorites.Any())
            {
                builder.AddMarkupContent(2, "<div class=\"d-flex align-items-center px-4 mt-5 mb-2\"><div class=\"flex-grow-1\"><h4 class=\"mb-0 font-size-15 text-uppercase text-light default-Font\">Favorites</h4></div></div>\r\n            ");
                builder.OpenComponent<Separator>(3);
                builder.CloseComponent();
                RenderContactList(builder, 4, favorites);
            }

            foreach (var contactGroupItem in ContactGroupsStateServices.ContactGroupsFiltered)
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "d-flex align-items-center px-4 mt-45 mb-2");

                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "flex-grow-1");
                builder.OpenElement(9, "h4");
                builder.AddAttribute(10, "class", "mb-0 font-size-15 text-uppercase text-light default-Font");
                builder.AddContent(11, contactGroupItem.Name);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(12, "\r\n\r\n                ");

                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "flex-shrink-0");
                builder.AddAttribute(15, "style", "position: relative;");
                // Only users holding the 'Create Bots' claim get the add button; the wrapping div
                // is emitted either way.
                if (ClaimsChecker.IsAllowed("Create Bots"))
                {
                    builder.OpenElement(16, "button");
                    builder.AddAttribute(17, "type", "button");
                    builder.AddAttribute(18, "class", "btn btn-icon btn-sm");
                    // foreach gives each iteration its own variable, so each button captures and
                    // passes its own group.
                    builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenNewBotModal(contactGroupItem)));
                    builder.AddMarkupContent(20, "<i class=\"bx bx-plus\"></i>");
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();
                builder.AddMarkupContent(21, "\r\n            ");

                builder.OpenComponent<Separator>(22);
                builder.CloseComponent();

                // Favorites are excluded here, so each favorite appears once, under Favorites.
                // Example: a group with Zed (favorite), Bo and Al shows Zed under Favorites and
                // Al, Bo under the group heading.
                var groupContacts = contactGroupItem.ContactBots
                    .OrderBy(x => x.Name)
                    .Where(x => !x.Favorite && !string.IsNullOrEmpty(x.Name));
                RenderContactList(builder, 23, groupContacts);
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Sequence numbers inside a region are scoped to it, so this method can reuse 0 to 26 even
        /// though it is called at outer sequences 4 and 23.
        /// </summary>
        private void RenderContactList(RenderTreeBuilder builder, int sequence, IEnumerable<ContactBot> contacts)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "chat-message-list");
            builder.OpenElement(2, "ul");
            builder.AddAttribute(3, "class", "list-unstyled chat-list chat-user-list custom-list");
            builder.AddAttribute(4, "id", "usersList");

            foreach (var contact in contacts)
            {
                // Yields 'active' only for the selected bot; others get an empty string, giving
                // classes like 'li-' and a trailing space.
                var activeClass = HandleActiveClass(contact.Id);

                builder.OpenElement(5, "li");
                builder.AddAttribute(6, "class", "custom-list-item li-" + activeClass);
                builder.OpenElement(7, "a");
                builder.AddAttribute(8, "class", "custom-list-link " + activeClass);
                builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToChatMessage(contact)));

                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "pointer d-flex align-items-center");

                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "chat-user-img align-self-center me-2 ms-0 online");
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "avatar-sm");
                builder.OpenElement(16, "span");
                builder.AddAttribute(17, "class", "avatar-title rounded-circle text-uppercase text-black");
                builder.OpenElement(18, "span");
                builder.AddAttribute(19, "class", "username");
                builder.AddContent(20, contact.Name.Substring(0, 1));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(21, "\r\n                                    ");

                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "overflow-hidden");
                builder.OpenElement(24, "p");
                builder.AddAttribute(25, "class", "text-truncate mb-0");
                builder.AddContent(26, contact.Name);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            builder.CloseRegion();
        }

        protected override async Task OnInitializedAsync()
        {
            // Subscribing before the refresh lets change events raised during
            // RefreshListFromServer re-render this component.
            ContactGroupsStateServices.OnStateChanged += HasChanged;

            if (ContactGroupsStateServices.ContactGroupsFiltered == null || !ContactGroupsStateServices.ContactGroupsFiltered.Any())
            {
                IsLoading = true;
                // Forces a render so the skeleton shows before the await; the call after the await
                // shows the loaded groups.
                HasChanged();
                await ContactGroupsStateServices.RefreshListFromServer();
                IsLoading = false;
                HasChanged();
            }
        }

        private void NavigateToChatMessage(ContactBot contact)
        {
            // The selected bot is what HandleActiveClass compares against on the re-render that
            // follows.
            ContactBotStateServices.Bot = contact;
            HasChanged();
        }

        private string HandleActiveClass(Guid contactId)
        {
            // If the selected bot is null, reading Id throws, and the catch returns an empty class
            // so no item is highlighted.
            try
            {
                return ContactBotStateServices.Bot.Id == contactId ? "active" : "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        private async Task OpenNewBotModal(ContactGroup contactGroupItem)
        {
            // Only stores the group in the create-bot modal state; nothing here opens a dialog
            // directly.
            CreateBotModalStateService.StateValue = contactGroupItem;
            await Task.CompletedTask;
        }

        public void HasChanged()
        {
            // InvokeAsync runs StateHasChanged on the renderer's synchronization context, because
            // the state event may be raised outside it; the task is not awaited.
            InvokeAsync(StateHasChanged);
        }

        public void Dispose()
        {
            // Removes the handler added in OnInitializedAsync so the shared state service stops
            // calling this disposed component.
            ContactGroupsStateServices.OnStateChanged -= HasChanged;
        }
    }
}
