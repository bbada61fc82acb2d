/*
 * Renders a fixed logo image centred in a full-size row; it has no parameters or services, so its
 * output is the same on every render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Infinity.Client.Components.ApplicationBar
{
    public class Logo : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div class=\"w-full h-full flex flex-row place-items-center justify-center\"><img class=\"w-[180px] h-dashboard-icon-height\" src=\"LogoBlack2.png\"></div>");
        }
    }
}
