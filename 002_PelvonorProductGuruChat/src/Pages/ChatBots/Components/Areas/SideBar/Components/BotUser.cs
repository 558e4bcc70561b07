/*
 * Renders the bot-user list in the profile side bar and keeps it in sync with two injected state
 * services. On init it subscribes to changes of the selected contact bot, which reload the bot's
 * access list from the server, and to changes of that access list, which only re-render. Each
 * entry gets a Remove option that deletes the entry through BotAclStateServices. A header button
 * opens ModalAddUserToBot, whose instance is captured from the render tree. IsLoading swaps the
 * list for skeleton placeholders until the first load finishes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Humanizer;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Chat.Pages.ChatBots.Modals;
using Pelvonor.Product.Guru.Chat.Shared.Component;
using Pelvonor.Product.Guru.Chat.Shared.Component.ItemOption;
using Pelvonor.Product.Guru.Chat.Auth;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.SideBar.Components
{
    public class BotUser : ComponentBase, IDisposable
    {

        [Inject]
        private StateServices.ContactBots.ContactBotStateServices SelectedContactStateService { get; set; }

        [Inject]
        private StateServices.BotAclStateServices BotAclStateServices { get; set; }

        [Inject]
        private ApiServices.IBotAclApiServices BotAclApiServices { get; set; }

        /// <summary>
        /// Filled by the reference capture at the end of BuildRenderTree, so it is null until the
        /// first render completes; the header button reads it only when clicked.
        /// </summary>
        private ModalAddUserToBot? AddUserToBotModal { get; set; } = null;

        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; }

        /// <summary>
        /// Set true at the start of OnInitializedAsync and cleared after the first server load or
        /// by OnAfterRenderAsync; while true, the list is not built.
        /// </summary>
        private bool IsLoading { get; set; }

        /// <summary>
        /// Kept in a field so Dispose can unsubscribe the same delegate instance it added.
        /// </summary>
        private Action? _botAclStateChangedHandler;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "style", "margin-top: 20px; position:relative");
            __builder.AddAttribute(2, "class", "height-100");
            // While loading, ten identical skeleton placeholders fill the panel; they can share
            // one sequence number because they come from the same source location in a loop.
            if (IsLoading)
            {
                for (int c = 0; c < 10; c++)
                {
                    __builder.OpenComponent<LoadingSkeleton>(3);
                    __builder.CloseComponent();
                }
            }
            else
            {
                __builder.OpenComponent<ScrollContainer>(4);
                __builder.AddAttribute(5, "ChildContent", (RenderFragment)((__builder2) => {
                    __builder2.OpenComponent<ListSeparator>(6);
                    __builder2.AddComponentParameter(7, "UserCSS", "");
                    __builder2.AddComponentParameter(8, "LabelCSS", "font-size-13");
                    __builder2.AddComponentParameter(9, "Title", "Bot Users");
                    // The add button is shown only when ClaimsChecker.IsAllowed accepts these
                    // claim names for the current user.
                    __builder2.AddComponentParameter(10, "ShowButton", ClaimsChecker.IsAllowed(new[] { "Create Bots", "Create Users" }));
                    // Both arguments are null, so the modal is opened without preset values.
                    __builder2.AddComponentParameter(11, "HandleButton", (Action)(() => AddUserToBotModal.Instance.Open(null, null)));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(12, "\r\n            ");
                    __builder2.OpenElement(13, "div");
                    __builder2.AddAttribute(14, "class", "chat-message-list");
                    __builder2.OpenElement(15, "ul");
                    __builder2.AddAttribute(16, "class", "list-unstyled contact-list");
                    __builder2.AddAttribute(17, "id", "usersList");
                    foreach (var user in BotAclStateServices.BotAclList)
                    {
                        // Emails longer than 25 characters get a tooltip with the full address; an
                        // email of exactly 25 characters falls to the else branch and is shown
                        // whole.
                        if (user.Email.Length > 25)
                        {
                            __builder2.OpenComponent<MudBlazor.MudTooltip>(18);
                            __builder2.AddComponentParameter(19, "Text", user.Email);
                            __builder2.AddComponentParameter(20, "Arrow", true);
                            __builder2.AddComponentParameter(21, "Placement", MudBlazor.Placement.Top);
                            __builder2.AddAttribute(22, "ChildContent", (RenderFragment)((__builder3) => {
                                __builder3.OpenComponent<Item>(23);
                                // Humanizer's Truncate counts its ellipsis in the length, so a
                                // 30-character email shows as its first 24 characters plus "…".
                                __builder3.AddComponentParameter(24, "Text", user.Email.Truncate(25));
                                __builder3.AddAttribute(25, "ChildContent", (RenderFragment)((__builder4) => {
                                    __builder4.OpenComponent<ItemOption>(26);
                                    __builder4.AddAttribute(27, "ChildContent", (RenderFragment)((__builder5) => {
                                        __builder5.OpenComponent<ItemOptionButton>(28);
                                        __builder5.AddComponentParameter(29, "Text", "Remove");
                                        __builder5.AddComponentParameter(30, "Icon", "bx-trash");
                                        // The foreach variable is fresh on each iteration, so
                                        // every Remove button deletes its own entry rather than
                                        // the last one in the list.
                                        __builder5.AddComponentParameter(31, "Action", (Func<Task>)(async () => await HandleDeleteUser(user)));
                                        __builder5.CloseComponent();
                                    }));
                                    __builder4.CloseComponent();
                                }));
                                __builder3.CloseComponent();
                            }));
                            __builder2.CloseComponent();
                        }
                        else
                        {
                            __builder2.OpenComponent<Item>(32);
                            __builder2.AddComponentParameter(33, "Text", user.Email);
                            __builder2.AddAttribute(34, "ChildContent", (RenderFragment)((__builder3) => {
                                __builder3.OpenComponent<ItemOption>(35);
                                __builder3.AddAttribute(36, "ChildContent", (RenderFragment)((__builder4) => {
                                    __builder4.OpenComponent<ItemOptionButton>(37);
                                    __builder4.AddComponentParameter(38, "Text", "Remove");
                                    __builder4.AddComponentParameter(39, "Icon", "bx-trash");
                                    __builder4.AddComponentParameter(40, "Action", (Func<Task>)(async () => await HandleDeleteUser(user)));
                                    __builder4.CloseComponent();
                                }));
                                __builder3.CloseComponent();
                            }));
                            __builder2.CloseComponent();
                        }
                    }
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }));
                __builder.CloseComponent();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(41, "\r\n\r\n");
            __builder.OpenComponent<ModalAddUserToBot>(42);
            // Stores the rendered modal instance so the header button handler can call
            // Instance.Open on it.
            __builder.AddComponentReferenceCapture(43, (__value) => {
                AddUserToBotModal = (ModalAddUserToBot)__value;
            });
            __builder.CloseComponent();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Clears the loading state after a render only when the list is non-empty, its first
            // entry belongs to the currently selected bot, and loading is still on; an empty list
            // never passes this check.
            if (BotAclStateServices.BotAclList.Any() && BotAclStateServices.BotAclList.FirstOrDefault().ContactBotId == SelectedContactStateService.Bot.Id && IsLoading)
            {
                IsLoading = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        protected override async Task OnInitializedAsync()
        {
            IsLoading = true;

            // A new selected contact bot reloads the access list from the server and then
            // re-renders; InvokeAsync marshals StateHasChanged onto the renderer's context, since
            // the event may fire elsewhere.
            SelectedContactStateService.OnStateChanged += async () =>
            {
                await BotAclStateServices.RefreshListFromServer();
                await InvokeAsync(StateHasChanged);
            };

            // A change to the access list only re-renders, since the list is read from
            // BotAclStateServices.BotAclList on each render.
            _botAclStateChangedHandler = async () =>
            {
                await InvokeAsync(StateHasChanged);
            };
            BotAclStateServices.OnStateChanged += _botAclStateChangedHandler;

            // The first load happens after both subscriptions are in place, so a change raised
            // during the load still triggers a render.
            await BotAclStateServices.RefreshListFromServer();
            IsLoading = false;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Deletes by the entry's Id, not its email; nothing local changes here, so the list on
        /// screen updates only when a render runs, such as through the BotAclStateServices
        /// OnStateChanged handler.
        /// </summary>
        private async Task HandleDeleteUser(BotACL user)
        {
            await BotAclStateServices.DeleteUserFromBot(user.Id);
        }

        /// <summary>
        /// Removes only the stored access-list handler, and only if OnInitializedAsync got far
        /// enough to assign it.
        /// </summary>
        public void Dispose()
        {
            if (_botAclStateChangedHandler != null)
            {
                BotAclStateServices.OnStateChanged -= _botAclStateChangedHandler;
            }
        }
    }
}
