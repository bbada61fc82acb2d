/*
 * Shows caller-supplied content in a OneButtonDialog with a localized OK button and a settable
 * title (default "OK"). Pressing OK starts the caller's OnAddClick callback. Then, unless
 * AutoCloseOnOK is false, it closes the top dialog through DialogService.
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
    public class OkOnlyDialog : ComponentBase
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
        public bool AutoCloseOnOK { get; set; } = true;

        [Parameter]
        public string Title { get; set; } = "OK";

        [Parameter]
        public EventCallback<Task> OnAddClick { get; set; }

        [Parameter]
        public EventCallback<Task> OnCancelClick { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<OneButtonDialog>(0);
            builder.AddComponentParameter(1, "Title", Title);
            builder.AddComponentParameter(2, "Button1Text", (string)localizer[Resource.ok]);
            builder.AddComponentParameter(3, "OnButton1Click", EventCallback.Factory.Create<Task>(this, OK));
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(5, ChildContent);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// OnAddClick is started but not awaited, so closing happens as soon as the callback's
        /// synchronous part has run. An unset EventCallback does nothing, so in that case OK only
        /// closes the dialog.
        /// </summary>
        private void OK()
        {
            OnAddClick.InvokeAsync();

            if (AutoCloseOnOK)
            {
                dialogService.CloseTopDialog();
            }
        }
    }
}
