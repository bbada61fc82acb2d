/*
 * Lays out an edit form as a titled column: a header line, the caller's ChildContent in a growing
 * middle area, and localized Update and Cancel DashboardButtons. Update and Cancel can be
 * triggered by the buttons or by Enter and Escape on the keyboard. Each one first closes the top
 * dialog through DialogService, if its auto-close flag is set, and then runs the caller's
 * callback.
 */
using Infinity.Client.Components.Buttons;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Infinity.Client.Components.Dialogs
{
    public class EditDialog : ComponentBase
    {
        [Inject]
        private DialogService dialogService { get; set; }

        [Inject]
        IStringLocalizer<Resource> localizer { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public string Title { get; set; }

        [Parameter]
        public string Class { get; set; }

        [Parameter]
        public bool AutoCloseOnCancel { get; set; } = true;

        [Parameter]
        public bool AutoCloseOnUpdate { get; set; } = true;

        [Parameter]
        public EventCallback<Task> OnUpdateClick { get; set; }

        [Parameter]
        public EventCallback<Task> OnCancelClick { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // Class is appended after a space; a null Class leaves only a trailing space, which
            // the browser ignores.
            builder.AddAttribute(1, "class", "flex flex-col " + Class);
            // Keydown is caught on the outer div, so it reacts to keys pressed while focus is on
            // any element inside the form, such as an input in ChildContent.
            builder.AddAttribute(2, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));

            builder.OpenElement(3, "p");
            builder.AddAttribute(4, "class", "bg-dashboard-item p-1");
            builder.AddContent(5, Title);
            builder.CloseElement();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "grow");
            builder.AddContent(9, ChildContent);
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "flex flex-row place-content-center gap-1 p-1");

            builder.OpenComponent<DashboardButton>(13);
            builder.AddComponentParameter(14, "Text", (string)localizer[Resource.update]);
            builder.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create(this, Update));
            builder.AddComponentParameter(16, "DataId", "editDialogOk");
            builder.CloseComponent();

            builder.OpenComponent<DashboardButton>(18);
            builder.AddComponentParameter(19, "Text", (string)localizer[Resource.cancel]);
            builder.AddComponentParameter(20, "ForegroundColour", "dashboard-button-cancel");
            builder.AddComponentParameter(21, "DataId", "editDialogCancel");
            builder.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create(this, Cancel));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Unlike AssignCancelDialog, this closes the dialog before OnUpdateClick is awaited, so
        /// the callback runs after CloseTopDialog has already been called.
        /// </summary>
        private async Task Update()
        {
            if (AutoCloseOnUpdate)
            {
                dialogService.CloseTopDialog();
            }

            await OnUpdateClick.InvokeAsync();
        }

        /// <summary>
        /// Cancel closes first and then starts OnCancelClick without awaiting it.
        /// </summary>
        private void Cancel()
        {
            if (AutoCloseOnCancel)
            {
                dialogService.CloseTopDialog();
            }

            OnCancelClick.InvokeAsync();
        }

        /// <summary>
        /// Key names are compared exactly against the standard KeyboardEvent.key values Enter and
        /// Escape; every other key is ignored.
        /// </summary>
        async Task HandleKeyDown(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
            {
                await Update();
            }
            else if (e.Key == "Escape")
            {
                Cancel();
            }
        }
    }
}
