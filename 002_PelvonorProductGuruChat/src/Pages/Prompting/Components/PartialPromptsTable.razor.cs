/*
 * Re-renders the partial-prompt table whenever the circuit's shared partial-prompt list state
 * changes, and opens the add or update modal that the parent passes in. It subscribes when
 * initialized and unsubscribes on dispose.
 */
using Microsoft.AspNetCore.Components;
using Pelvonor.Product.Guru.Chat.Pages.Prompting.Modals;
using Pelvonor.Product.Guru.Chat.StateServices.Base;

namespace Pelvonor.Product.Guru.Chat.Pages.Prompting.Components
{
    public partial class PartialPromptsTable : IDisposable
    {
        [Parameter] public bool _loading { get; set; }
        [Parameter] public ModalAddPartialPrompt _modalAddPartialPrompt { get; set; }
        [Parameter] public ModalUpdatePartialPrompt _modalUpdatePartialPrompt { get; set; }

        [Inject] private GenericStateService<List<Domain.PartialPrompt>> PartialPromptState { get; set; }

        protected override void OnInitialized()
        {
            // The state service is circuit-scoped and shared by every component injecting the same
            // closed type, so this handler must be removed in Dispose.
            PartialPromptState.OnStateChanged += HandlePartialPromptsChanged;
        }

        private void HandlePartialPromptsChanged()
        {
            InvokeAsync(StateHasChanged);
        }

        private async Task OpenAddModal()
        {
            await _modalAddPartialPrompt.Instance.Open();
        }

        private async Task OpenUpdateModal(Domain.PartialPrompt partialPrompt)
        {
            // The prompt is set before Open, so the modal already has it when it renders open.
            _modalUpdatePartialPrompt.PartialPrompt = partialPrompt;
            await _modalUpdatePartialPrompt.Instance.Open();
        }

        public void Dispose()
        {
            PartialPromptState.OnStateChanged -= HandlePartialPromptsChanged;
        }
    }
}
