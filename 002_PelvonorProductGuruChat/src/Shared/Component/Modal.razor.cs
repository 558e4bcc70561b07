/*
 * Shows a dialog that its parent drives by calling methods on it. Open and Close set _isOpen and
 * copy it into the circuit-scoped ModalStateService<bool>, so other components in the circuit can
 * tell whether a modal is open. ShowLoading and HideLoading toggle IsLoading for the load bar.
 * Each action re-renders through InvokeAsync, so it works when called from outside the renderer's
 * context.
 */
using Microsoft.AspNetCore.Components;
using Pelvonor.Product.Guru.Chat.StateServices.Modals;

namespace Pelvonor.Product.Guru.Chat.Shared.Component
{
    public partial class Modal
    {
        #region Parameters
        [Parameter] public string Id { get; set; }
        [Parameter] public bool ShowLoadBar { get; set; } = true;
        [Parameter] public RenderFragment Title { get; set; }
        [Parameter] public RenderFragment Body { get; set; }
        [Parameter] public RenderFragment Footer { get; set; }
        [Parameter] public EventCallback OnClose { get; set; }
        #endregion

        [Inject] private ModalStateService<bool> ModalStateService { get; set; }

        public bool IsLoading { get; set; }
        public string Size { get; set; }
        private bool _isOpen;

        #region Actions
        public async Task Open(Func<Task> onOpen = null, Func<Task> onOpened = null)
        {
            _isOpen = true;
            ModalStateService.StateValue = true;
            // onOpen runs before the re-render, so data it loads shows as the modal opens;
            // onOpened runs after the re-render has been requested.
            if (onOpen != null) await onOpen();
            await InvokeAsync(StateHasChanged);
            if (onOpened != null) await onOpened();
        }

        public async Task Close(Action onClose = null)
        {
            _isOpen = false;
            // Loading is cleared on close, so the next Open does not start with a stale load bar.
            IsLoading = false;
            ModalStateService.StateValue = false;
            // The caller's onClose runs first, then the OnClose parameter, and the re-render comes
            // last.
            onClose?.Invoke();
            await OnClose.InvokeAsync();
            await InvokeAsync(StateHasChanged);
        }

        public async Task ShowLoading()
        {
            IsLoading = true;
            await InvokeAsync(StateHasChanged);
        }

        public async Task HideLoading()
        {
            IsLoading = false;
            await InvokeAsync(StateHasChanged);
        }
        #endregion
    }
}
