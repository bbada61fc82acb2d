/*
 * Builds an OK/Cancel confirmation on TwoButtonDialog, with a localized title and captions and the
 * caller's Message as the body. The two clicks are routed to OkAction and CancelAction. It has the
 * same structure as AreYouSureDialog and differs only in the captions and the names of the action
 * parameters.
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
    public class OkCancelDialog : ComponentBase
    {
        [Inject]
        IStringLocalizer<Resource> localizer { get; set; }

        [Inject]
        private ApiService apiService { get; set; }

        [Parameter]
        public Intercom Data { get; set; }

        [Parameter]
        public string Message { get; set; }

        [Parameter]
        public bool AutoCloseOnButton1 { get; set; } = true;

        [Parameter]
        public bool AutoCloseOnButton2 { get; set; } = true;

        [Parameter]
        public Action OkAction { get; set; }

        [Parameter]
        public Action CancelAction { get; set; }

        [Parameter]
        public int? Button1Delay { get; set; }

        [Parameter]
        public int? Button2Delay { get; set; }

        /// <summary>
        /// AutoCloseOnButton1 and AutoCloseOnButton2 default to true. They are handed to
        /// TwoButtonDialog as they are, together with the nullable Button1Delay and Button2Delay;
        /// this component never closes a dialog itself.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<TwoButtonDialog>(0);
            builder.AddComponentParameter(1, "Title", (string)localizer[Resource.sure]);
            builder.AddComponentParameter(2, "Button1Text", (string)localizer[Resource.ok]);
            builder.AddComponentParameter(3, "Button2Text", (string)localizer[Resource.cancel]);
            builder.AddComponentParameter(4, "AutoCloseOnButton1", AutoCloseOnButton1);
            builder.AddComponentParameter(5, "AutoCloseOnButton2", AutoCloseOnButton2);
            builder.AddComponentParameter(6, "Button1Delay", Button1Delay);
            builder.AddComponentParameter(7, "Button2Delay", Button2Delay);
            // Each void handler is wrapped as EventCallback<Task> with this component as the
            // receiver. The delegate runs only when TwoButtonDialog invokes the matching callback.
            builder.AddComponentParameter(8, "OnButton1Click", EventCallback.Factory.Create<Task>(this, Ok));
            builder.AddComponentParameter(9, "OnButton2Click", EventCallback.Factory.Create<Task>(this, Cancel));
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(11, "div");
                content.AddContent(12, Message);
                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// An unset action makes that button do nothing, through ?.
        /// </summary>
        private void Cancel()
        {
            CancelAction?.Invoke();
        }

        private void Ok()
        {
            OkAction?.Invoke();
        }
    }
}
