/*
 * Renders a bordered panel whose clickable title shows or hides `ChildContent`, with an arrow icon
 * that changes with the state. The panel starts collapsed, and the open or closed state lives only
 * in this component instance.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Infinity.Client.Components
{
    public class Collapsible : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "border p-4 rounded");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flex justify-between items-center");
            builder.OpenElement(4, "h2");
            builder.AddAttribute(5, "class", "text-l cursor-pointer");
            // Only the title heading reacts to clicks; the handler flips `IsCollapsed`, and the
            // event callback re-renders the panel.
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleCollapse));
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "text-blue-600 underline hover:text-blue-800 flex items-center");
            builder.AddContent(9, Title);
            builder.OpenElement(11, "svg");
            builder.AddAttribute(12, "width", "20");
            builder.AddAttribute(13, "height", "20");
            builder.AddAttribute(14, "fill", "currentColor");
            builder.AddAttribute(15, "class", "ml-2");
            builder.AddAttribute(16, "viewBox", "0 0 16 16");
            builder.OpenElement(17, "path");
            // The two path strings draw differently oriented triangles, so the icon reflects the
            // current state.
            builder.AddAttribute(18, "d", IsCollapsed ? "M3 7l5 5 5-5H3z" : "M3 9l5-5 5 5H3z");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // When collapsed, the child content is removed from the render tree rather than
            // hidden, so components inside it are torn down and rebuilt on each expand.
            if (!IsCollapsed)
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "mt-4");
                builder.AddContent(21, ChildContent);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        private void ToggleCollapse()
        {
            IsCollapsed = !IsCollapsed;
        }

        /// <summary>
        /// Allow the title to be passed as a parameter, with a default value of "Header"
        /// </summary>
        [Parameter]
        public string Title { get; set; } = "Header";

        /// <summary>
        /// Every panel begins collapsed until its title is clicked.
        /// </summary>
        private bool IsCollapsed { get; set; } = true;

    }
}
