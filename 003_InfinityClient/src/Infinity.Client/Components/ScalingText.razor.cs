using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Infinity.Client.Components
{
    /// <summary>
    /// Class for the ScalingText component.
    /// </summary>
    public class ScalingText :ComponentBase
    {
        /// <summary>
        /// Gets or sets the text to be scaled.
        /// </summary>
        [Parameter]
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether line breaks are allowed.
        /// </summary>
        [Parameter]
        public bool AllowLineBreak { get; set; } = true;

        /// <summary>
        /// Gets or sets the CSS class for the component.
        /// </summary>
        [Parameter]
        public string Class { get; set; }

        /// <summary>
        /// Renders the text inside a label element.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "label");
            builder.AddAttribute(1, "class", $"{GetLabelClass()} {Class} text-center m-1 pl-1 pr-1 pb-1");
            // The label reference is only valid after rendering, which is why sizing runs in
            // OnAfterRenderAsync.
            builder.AddElementReferenceCapture(2, reference => div = reference);
            builder.AddContent(3, Text);
            builder.CloseElement();
        }

        /// <summary>
        /// Gets the CSS class for the label element based on the AllowLineBreak property.
        /// </summary>
        /// <returns>The CSS class for the label element.</returns>
        private string GetLabelClass()
        {
            // The same flag is passed to autoSizeText, so the CSS wrapping mode and the script's
            // sizing agree.
            if(!AllowLineBreak) { return "whitespace-nowrap"; }
            else { return "break-words"; }
        }

        /// <summary>
        /// Called after the component has rendered.
        /// </summary>
        /// <param name="firstRender">A boolean indicating whether it is the first render.</param>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Sizing runs only on first render or a text change; a change to AllowLineBreak or
            // Class alone does not resize.
            if (firstRender|| Text != previousText)
            {
                // Null or empty text skips sizing, but previousText is still updated so the check
                // stays in step.
                if (!string.IsNullOrEmpty(Text))
                {
                    // The call is not awaited, so rendering does not wait for the script to finish
                    // sizing.
                    _ = js.InvokeVoidAsync("autoSizeText", div, AllowLineBreak);
                }
                previousText = Text;
            }
            await base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// Gets or sets the IJSInProcessRuntime instance.
        /// </summary>
        [Inject]
        private IJSInProcessRuntime js { get; set; }

        /// <summary>
        /// The reference to the rendered label element.
        /// </summary>
        private ElementReference div;

        /// <summary>
        /// Gets or sets the previous text value before the last update.
        /// </summary>
        private string previousText;
    }
}
