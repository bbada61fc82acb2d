/*
 * Backs an add/cancel dialog. Add awaits OnAddClick, then closes the topmost dialog when
 * AutoCloseOnUpdate is set. Cancel starts OnCancelClick without awaiting it, then closes when
 * AutoCloseOnCancel is set.
 */
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Infinity.Client.Components.Dialogs
{
    public partial class UpdateCancelDialog : ComponentBase
    {
        [Inject] private IStringLocalizer<Resource> localizer { get; set; } = default!;
        [Inject] private DialogService dialogService { get; set; } = default!;
        [Inject] private ApiService apiService { get; set; } = default!;

        [Parameter]
        public Boolean AutoCloseOnCancel { get; set; } = true;
        /// <summary>
        /// Despite its name, this governs the Add handler, which is the only non-cancel action
        /// here.
        /// </summary>
        [Parameter]
        public Boolean AutoCloseOnUpdate { get; set; } = true;

        [Parameter]
        public Intercom? Data { get; set; }

        [Parameter]
        public RenderFragment? ChildContent { get; set; }

        /// <summary>
        /// This literal is the default when no title is passed, and it is not run through the
        /// localizer.
        /// </summary>
        [Parameter]
        public string Title { get; set; } = "Add";

        [Parameter]
        public Boolean IsButton1Enabled { get; set; } = true;
        [Parameter]
        public Boolean IsButton2Enabled { get; set; } = true;

        [Parameter]
        public EventCallback<Task> OnAddClick { get; set; }

        [Parameter]
        public EventCallback<Task> OnCancelClick { get; set; }

        private async Task Add()
        {
            // Awaited, so the dialog stays open until the add callback completes.
            await OnAddClick.InvokeAsync();

            if (AutoCloseOnUpdate)
            {
                dialogService.CloseTopDialog();
            }
        }

        private void Cancel()
        {
            // Not awaited, so the close below happens at once while the callback may still be
            // running.
            OnCancelClick.InvokeAsync();

            if (AutoCloseOnCancel)
            {
                dialogService.CloseTopDialog();
            }
        }
    }
}
