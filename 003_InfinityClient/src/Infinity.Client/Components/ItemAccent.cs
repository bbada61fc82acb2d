/*
 * Carries the accent text and its background and text colours as parameters; the class adds no
 * logic.
 */
using Microsoft.AspNetCore.Components;

namespace Infinity.Client.Components
{
    public partial class ItemAccent : ComponentBase
    {
        [Parameter]
        public string AccentText { get; set; }
        [Parameter]
        public string AccentBackgroundColour { get; set; }
        [Parameter]
        public string AccentTextColour { get; set; }
    }
}
