/*
 * Wraps child content and turns an Enter key press into the OnEnter callback. Other keys are
 * ignored.
 */
using Infinity.Client.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;

namespace Infinity.Client.Components
{
    public partial class KeyBehaviour : ComponentBase
    {
        [Parameter]
        public RenderFragment ChildContent { get; set; }
        [Parameter]
        public EventCallback OnEnter { get; set; }

        private async Task HandleKeyPress(KeyboardEventArgs e)
        {
            if (e.Key == "Enter") // Enter pressed
            {
                // Skips the call when no handler is bound.
                if (OnEnter.HasDelegate)
                {
                    await OnEnter.InvokeAsync();
                }
            }
        }
    }
}
