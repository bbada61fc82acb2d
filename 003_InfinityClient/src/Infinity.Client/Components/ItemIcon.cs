/*
 * Computes the CSS classes and inline fill style for an item icon whenever the base class calls
 * UpdateAfterParametersSet. Selection switches the shape to highlighted, thick-stroked, pulsing
 * classes, and a non-empty BackgroundColour becomes an inline fill style.
 */
using Microsoft.AspNetCore.Components;

namespace Infinity.Client.Components
{
    public partial class ItemIcon : ItemBase
    {
        [Parameter]
        public RenderFragment ChildContent { get; set; }
        [Parameter]
        public string AccentBackgroundColour { get; set; }
        [Parameter]
        public int Width { get; set; } = 90;
        [Parameter]
        public int Height { get; set; } = 50;
        [Parameter]
        public string Class { get; set; }

        private string currentBackgroundColour = "";
        private string gStyle = "";

        public override void UpdateAfterParametersSet()
        {
            SetupColours();
        }

        private void SetupColours()
        {
            currentBackgroundColour = IsSelected ? "fill-dashboard-item stroke-[3px] stroke-dashboard-item-highlight animate-pulseColor" : "fill-dashboard-item";
            // With BackgroundColour "#222" this gives "fill:#222;"; when it is empty, no inline
            // style is set and the class fill applies.
            gStyle = string.IsNullOrEmpty(BackgroundColour) ? "" : $"fill:{BackgroundColour};";
        }
    }
}
