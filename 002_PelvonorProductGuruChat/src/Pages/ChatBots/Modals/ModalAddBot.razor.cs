/*
 * Modal logic for creating a bot: on load it fetches the tenant's users and defaults the bot owner
 * to the signed-in user's email. On submit it stamps the current tenant, creates the bot through
 * the contact-groups state service behind a loading indicator, then closes the modal and resets
 * the form model.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using MudBlazor;
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Shared.Component;
using Pelvonor.Product.Guru.Chat.StateServices;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Infrastructure;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Modals
{
    public partial class ModalAddBot
    {
        [Inject]
        private ContactGroupsStateServices ContactGroupsStateServices { get; set; }

        [Inject]
        private IBotApiServices BotApiServices { get; set; }

        [Inject]
        private IUserApiServices UserApiServices { get; set; }

        [Inject]
        private AuthStateServices AuthStateServices { get; set; }

        public Modal Instance { get; set; }

        private Guid _formId = Guid.NewGuid();

        /// <summary>
        /// Form model; it is replaced with a fresh instance after every submit so the next use
        /// starts blank.
        /// </summary>
        public ContactBot NewBot = new();

        public List<User> Users = new();

        protected override async Task OnInitializedAsync()
        {
            Users = await UserApiServices.GetByTenant();

            // Only an empty owner is defaulted, so an owner already set on the model is kept.
            if (string.IsNullOrEmpty(NewBot.Owner))
            {
                NewBot.Owner = AuthStateServices.GetAuthenticatedUser().Email;
            }
        }

        private async Task HandleAddBotSubmit()
        {
            // When the state service or its contact list group is null, no bot is created; the
            // form is only reset and the modal closed.
            if (ContactGroupsStateServices?.ContactListGroup != null)
            {
                await Instance.ShowLoading();

                // The tenant comes from the authenticated user at submit time, not from form
                // input.
                NewBot.TenantName = AuthStateServices.GetAuthenticatedUser().CurrentTenantName;
                await ContactGroupsStateServices.CreateBot(NewBot);
                await Instance.HideLoading();

                await Instance.Close(null);
                InvokeAsync(StateHasChanged);
                NewBot = new();

            }
            else
            {
                NewBot = new();
                await Instance.HideLoading();
                await Instance.Close(null);
                InvokeAsync(StateHasChanged);
            }
        }

        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; }
    }
}
