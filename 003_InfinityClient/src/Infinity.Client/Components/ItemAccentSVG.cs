/*
 * Carries the text and colours for the SVG version of the accent badge as parameters, with no
 * logic of its own.
 */
using Microsoft.AspNetCore.Components;

namespace Infinity.Client.Components
{
    public partial class ItemAccentSVG : ComponentBase
    {
        [Parameter]
        public string AccentText { get; set; }
        [Parameter]
        public string AccentBackgroundColour { get; set; }
        [Parameter]
        public string AccentTextColour { get; set; }
    }
}
