/*
 * Draws an empty slot: a dashed box filling the tile, with a plus sign centred in a 90 by 50 pixel
 * inner area layered above it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Infinity.Client.Components
{
    public class EmptyItem : ComponentBase
    {

        [Parameter]
        public bool IsSelected { get; set; }

        [Inject]
        private IJSRuntime js { get; set; }

        [Parameter]
        public string? Text { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "absolute inset-0 flex justify-center items-center z-5 border-2 border-dashed bg-dashboard-background border-dashboard-item");
            __builder.OpenElement(2, "div");
            // The inner size is built into arbitrary-value classes, which give w-[90px] and
            // h-[50px].
            __builder.AddAttribute(3, "class", "absolute inset-0 grid content-center w-[" + 90.ToString() + "px] h-[" + 50.ToString() + "px] z-10 p-3");
            __builder.AddMarkupContent(4, "<span class=\"text-white whitespace-nowrap text-center\">+</span>");
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
