using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Infinity.Client.Components
{
    /// <summary>
    /// Represents the SubAreaTitleBar component.
    /// </summary>
    public class SubAreaTitleBar : ComponentBase
    {
        /// <summary>
        /// Gets or sets the title of the title bar.
        /// </summary>
        [Parameter]
        public string Title { get; set; }

        /// <summary>
        /// Renders the title bar with its title.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // grow-0 keeps the bar from taking extra space inside a flex container, leaving it to
            // the content area.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "bg-dashboard-area-titlebar grow-0 p-1");
            builder.OpenElement(2, "p");
            // A null Title renders an empty paragraph, so the bar keeps its height.
            builder.AddContent(3, Title);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
