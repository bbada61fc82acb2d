/*
 * Wraps the child content in a wrapping flex container that grows to fill space, and appends the
 * caller's Class to the fixed classes.
 */
using Microsoft.AspNetCore.Components;

namespace Infinity.Client.Components
{
    public class FlowList : ComponentBase
    {

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public string Class { get; set; }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "flex flex-wrap content-start gap-1 p-1 grow " + Class);

            // A null ChildContent leaves the container empty.
            if (ChildContent != null)
            {
                __builder.AddContent(2, ChildContent);
            }

            __builder.CloseElement();
        }
    }
}
