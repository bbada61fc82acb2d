/*
 * Abstract Blazor base for item components that takes a data object, a selection flag, and accent
 * and colour settings as parameters. After each parameter update it calls the overridable
 * UpdateAfterParametersSet hook, then ComponentBase's own handling.
 */
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;

namespace Infinity.Client.Components
{
    public abstract class ItemBase : ComponentBase, Shared.Dtos.IColoured
    {
        [Parameter]
        public IDataObject Data { get; set; }

        [Parameter]
        public bool IsSelected { get; set; }

        [Parameter]
        public string AccentText { get; set; }

        [Parameter]
        public string AccentColour { get; set; }

        [Parameter]
        public string AccentTextColour { get; set; }

        [Parameter]
        public string BackgroundColour { get; set; }

        [Parameter]
        public string ForegroundColour { get; set; }

        [Parameter]
        public bool HideAccents { get; set; }

        protected override void OnParametersSet()
        {
            UpdateAfterParametersSet();
            base.OnParametersSet();
        }

        /// <summary>
        /// Does nothing by default; subclasses override it to work out state from the newly set
        /// parameters.
        /// </summary>
        public virtual void UpdateAfterParametersSet()
        {
        }
    }
}
