/*
 * Declares the parameters an item template renders: an identifier, a selection flag, a content
 * fragment, text, and an accent label with its background and text colours.
 */
using Microsoft.AspNetCore.Components;

namespace Infinity.Client.Components
{
    public partial class ItemTemplate : ComponentBase
    {
        [Parameter]
        public string Id { get; set; }
        [Parameter]
        public bool IsSelected { get; set; }


        [Parameter]
        public RenderFragment Content { get; set; }

        [Parameter]
        public string Text { get; set; }
        [Parameter]
        public string AccentText { get; set; }
        [Parameter]
        public string AccentColour { get; set; }
        [Parameter]
        public string AccentTextColour { get; set; }
    }
}
