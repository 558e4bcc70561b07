/*
 * Shows trending topics for the bot held in the shared contact-bot state service. On
 * initialization it records that bot, subscribes to the service's change event and loads the
 * topics. Later changes reload the list only when the current bot's Id differs from the recorded
 * one, then re-render.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Shared.Component;
using Pelvonor.Product.Guru.Chat.StateServices.ContactBots;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.SideBar.Components
{
    public partial class TrendingTopics
    {
        [Inject]
        private ContactBotStateServices SelectedContactStateService { get; set; }
        [Inject]
        private ITrendingServices TrendingServices { get; set; }
        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; }

        private LoadingBar loadingBar { get; set; }

        /// <summary>
        /// Update compares this bot's Id with the state service's bot to skip reloads for the same
        /// bot.
        /// </summary>
        private ContactBot? _selectedContact;

        private List<string> TrendingTopicsList { get; set; } = new List<string>();

        protected override async Task OnInitializedAsync()
        {
            _selectedContact = SelectedContactStateService.Bot;

            SelectedContactStateService.OnStateChanged += async () => { await Update(); };

            if (this.TrendingServices != null)
                this.TrendingTopicsList = await this.TrendingServices.ListTrending(_selectedContact.Id);

            // Component references are filled only after rendering, so the loading bar may still
            // be null here.
            loadingBar?.Hide();
        }
        private async Task Update()
        {
            // If no bot was recorded at initialization, later state changes never load topics.
            if (_selectedContact == null)
            {
                return;
            }

            if (_selectedContact.Id != SelectedContactStateService.Bot.Id)
            {
                _selectedContact = SelectedContactStateService.Bot;

                this.TrendingTopicsList = await this.TrendingServices.ListTrending(_selectedContact.Id);

                // Update runs from the state event, so the re-render goes through InvokeAsync.
                await InvokeAsync(StateHasChanged);
            }
        }
    }

}
