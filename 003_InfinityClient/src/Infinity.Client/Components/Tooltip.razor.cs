/*
 * Renders a wrapper div holding a span with the Text string, followed by the ChildContent
 * fragment, so the text and the wrapped content share one element.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Infinity.Client.Components
{
    public class Tooltip : ComponentBase
    {
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public string Text { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tooltip-wrapper");
            builder.AddAttribute(2, "b-h9mv6hme03");

            // The span is closed before ChildContent is added, so the wrapped content becomes a
            // sibling of the text and not a child of the span.
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "b-h9mv6hme03");
            builder.AddContent(5, Text);
            builder.CloseElement();

            builder.AddMarkupContent(6, "\n    ");
            builder.AddContent(7, ChildContent);
            builder.CloseElement();
        }
    }
}
