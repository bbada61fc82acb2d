/*
 * Wraps TwoButtonDialog as an assign/cancel form. The caller's ChildContent becomes the body,
 * Title is shown as given (default "Add"), and the button captions are localized. Clicks go to the
 * caller's OnAddClick and OnCancelClick callbacks. Afterwards this component closes the top dialog
 * through DialogService when the matching auto-close flag is set.
 */
using Infinity.Client.Components.Buttons;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Infinity.Client.Components.Dialogs
{
    public class AssignCancelDialog : ComponentBase
    {
        [Inject]
        IStringLocalizer<Resource> localizer { get; set; }

        [Inject]
        private DialogService dialogService { get; set; }

        [Inject]
        private ApiService apiService { get; set; }

        [Parameter]
        public Intercom Data { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public bool AutoCloseOnCancel { get; set; } = true;

        [Parameter]
        public bool AutoCloseOnUpdate { get; set; } = true;

        [Parameter]
        public string Title { get; set; } = "Add";

        [Parameter]
        public EventCallback<Task> OnAddClick { get; set; }

        [Parameter]
        public EventCallback<Task> OnCancelClick { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<TwoButtonDialog>(0);
            builder.AddComponentParameter(1, "Title", Title);
            builder.AddComponentParameter(2, "Button1Text", (string)localizer[Resource.assign]);
            builder.AddComponentParameter(3, "Button2Text", (string)localizer[Resource.cancel]);
            builder.AddComponentParameter(4, "OnButton1Click", EventCallback.Factory.Create<Task>(this, Add));
            builder.AddComponentParameter(5, "OnButton2Click", EventCallback.Factory.Create<Task>(this, Cancel));
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(7, ChildContent);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The add callback is awaited before closing, so an async handler finishes while the
        /// dialog is still open. With AutoCloseOnUpdate false, the caller must close the dialog
        /// itself.
        /// </summary>
        private async Task Add()
        {
            await OnAddClick.InvokeAsync();

            if (AutoCloseOnUpdate)
            {
                dialogService.CloseTopDialog();
            }
        }

        /// <summary>
        /// OnCancelClick is started without being awaited and the dialog is closed straight after.
        /// Only the synchronous part of that handler is sure to have run before CloseTopDialog.
        /// </summary>
        private void Cancel()
        {
            OnCancelClick.InvokeAsync();

            if (AutoCloseOnCancel)
            {
                dialogService.CloseTopDialog();
            }
        }
    }
}
