/*
 * Creates a partial prompt from a modal form: submission stamps the signed-in user's email as
 * author, posts it to the API, adds the returned item to the shared list state with a change
 * notification, then resets and closes the modal.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Shared.Component;
using Pelvonor.Product.Guru.Chat.StateServices.Base;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.Pages.Prompting.Modals
{

    public partial class ModalAddPartialPrompt
    {
        [Inject]
        private AuthStateServices AuthStateServices { get; set; }

        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; }

        [Inject]
        private GenericStateService<List<Domain.PartialPrompt>> PartialPromptState { get; set; }

        [Inject]
        private IPartialPromptApiServices _partialPromptApiServices { get; set; }

        private Guid _formId = Guid.NewGuid();

        public Domain.PartialPrompt PartialPrompt = new();

        public Modal Instance { get; set; }

        public async Task HandleSubmit()
        {
            // An empty name or prompt text stops the submission silently, leaving the modal open
            // without a loading indicator.
            if (string.IsNullOrEmpty(PartialPrompt.Name) || string.IsNullOrEmpty(PartialPrompt.Prompt))
            {
                return;
            }
            Instance.ShowLoading();
            var currentUser = AuthStateServices.GetAuthenticatedUser();
            PartialPrompt.Author = currentUser.Email;

            var result = await _partialPromptApiServices.Create(PartialPrompt);

            // On a null result the shared list is left unchanged, yet the modal still closes.
            if (result != null)
            {
                PartialPromptState.StateValue.Add(result);
                PartialPromptState.NotifyChanged();
            }
            // A fresh object replaces the submitted one, so the next opening starts blank.
            PartialPrompt = new Domain.PartialPrompt();
            Instance.HideLoading();
            Instance.Close();
            StateHasChanged();
           
        }
    }
}
