/*
 * Renders a search bar whose text filters the bot contacts held in the shared contact-group state.
 * Each search rebuilds ContactGroupsFiltered from ContactListGroup, so a new search never narrows
 * the result of an earlier one, and blank text restores the full list.
 */
using Pelvonor.Product.Guru.Chat.Pages.ChatBots.BaseStateServices;
using Pelvonor.Product.Guru.Domain;
using LORVELOR.Guru.Framework.Base.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Shared.Component;
using Pelvonor.Product.Guru.Chat.StateServices;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.Bots.BotList
{
    public class BotSearch : ChatMessageBaseStateServices
    {
        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SearchBar>(0);
            builder.AddComponentParameter(1, "InputId", "searchChatBotUser");
            builder.AddComponentParameter(2, "OnSearch", new Action<string>(HandleSearchBots));
            builder.AddComponentParameter(3, "PlaceHolder", "Search contact...");
            builder.CloseComponent();
        }

        private void HandleSearchBots(string searchText)
        {
            // Blank or whitespace-only text assigns the unfiltered list itself as the filtered
            // result.
            if (string.IsNullOrEmpty(searchText) || string.IsNullOrWhiteSpace(searchText))
                ContactGroupsStateServices.ContactGroupsFiltered = ContactGroupsStateServices.ContactListGroup;
            else
            {
                searchText = searchText.ToLower();

                var newList = new List<ContactGroup>();
                // Filtering is applied to what Clone returns, not directly to the entries of
                // ContactListGroup.
                foreach (var item in ContactGroupsStateServices.ContactListGroup.Select(item => item.Clone()))
                {
                    // Matching is a lower-cased substring test, so "ann" matches a bot named
                    // "Joanna"; a group with no match is still added, with an empty ContactBots
                    // list.
                    item.ContactBots = item.ContactBots.Where(x => x.Name.ToLower().Contains(searchText)).ToList();
                    newList.Add(item);
                }
                ContactGroupsStateServices.ContactGroupsFiltered = newList;
            }
        }
    }
}
