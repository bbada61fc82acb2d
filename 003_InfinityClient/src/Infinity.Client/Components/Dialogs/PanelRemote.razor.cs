/*
 * Declares only parameters: a Url, a Title, and a Width and Height that default to 1140 and 900
 * when not set.
 */
using Microsoft.AspNetCore.Components;

namespace Infinity.Client.Components.Dialogs
{
    public partial class PanelRemote : ComponentBase
    {
        [Parameter]
        public String? Url { get; set; }

        [Parameter]
        public String? Title { get; set; }

        [Parameter]
        public int Width { get; set; } = 1140;
        [Parameter]
        public int Height { get; set; } = 900;
    }
}
