/*
 * Offers a three-way choice about a message by wrapping ThreeButtonDialog. It uses the fixed
 * English title Copy/Merge and the captions Copy, Merge and Cancel. Each button calls the matching
 * caller-supplied Action. No code here closes a dialog, so closing is left to ThreeButtonDialog or
 * to the actions.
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
    public class CopyMergeDialog : ComponentBase
    {
        [Inject]
        IStringLocalizer<Resource> localizer { get; set; }

        [Inject]
        private ApiService apiService { get; set; }

        [Parameter]
        public string Message { get; set; }

        [Parameter]
        public Action CopyAction { get; set; }

        [Parameter]
        public Action MergeAction { get; set; }

        [Parameter]
        public Action CancelAction { get; set; }

        /// <summary>
        /// The parameter names passed as strings must match ThreeButtonDialog's parameter
        /// properties. A misspelled name fails at render time rather than at compile time.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ThreeButtonDialog>(0);
            builder.AddComponentParameter(1, "Title", "Copy/Merge");
            builder.AddComponentParameter(2, "Button1Text", "Copy");
            builder.AddComponentParameter(3, "Button2Text", "Merge");
            builder.AddComponentParameter(4, "Button3Text", "Cancel");
            builder.AddComponentParameter(5, "OnButton1Click", EventCallback.Factory.Create<Task>(this, Copy));
            builder.AddComponentParameter(6, "OnButton2Click", EventCallback.Factory.Create<Task>(this, Merge));
            builder.AddComponentParameter(7, "OnButton3Click", EventCallback.Factory.Create<Task>(this, Cancel));
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(9, "div");
                content.AddContent(10, Message);
                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Null actions are skipped through ?., so an unset button does nothing.
        /// </summary>
        private void Merge()
        {
            MergeAction?.Invoke();
        }

        private void Copy()
        {
            CopyAction?.Invoke();
        }

        private void Cancel()
        {
            CancelAction?.Invoke();
        }
    }
}
