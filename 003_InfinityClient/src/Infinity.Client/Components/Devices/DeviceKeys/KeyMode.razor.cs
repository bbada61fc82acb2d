/*
 * Renders each entry of KeyModes as a clickable tile and highlights the one equal to Value. A
 * click makes that mode the new Value and reports it through ValueChanged for two-way binding.
 * Tile text comes from ConvertToDb, which maps codes 0 to 5 to mode names.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Infinity.Client.Components.Devices.DeviceKeys
{
    public class KeyMode : ComponentBase
    {

        [Parameter]
        public virtual int? Value { get; set; } 

        /// <summary>
        /// Defaults to the single code 0, so without a bound list the component shows one
        /// "Disabled" tile.
        /// </summary>
        [Parameter] public List<int>? KeyModes { get; set; } = [0];

        [Parameter] public EventCallback<int?> ValueChanged { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FlowList>(0);
            builder.AddComponentParameter(1, "Class", "cursor-pointer select-none text-center");
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(listBuilder =>
            {
                foreach (int mode in KeyModes!)
                {
                    // Value is nullable, so when it is null the comparison is false for every mode
                    // and no tile is highlighted.
                    string itemClass = Value == mode
                        ? "bg-dashboard-item-highlight text-dashboard-item-highlight-foreground rounded-md m-1 w-dashboard-icon-width h-[70px]"
                        : "bg-dashboard-item text-white rounded-md m-1 w-dashboard-icon-width h-[70px]";
                    listBuilder.OpenElement(3, "div");
                    listBuilder.AddAttribute(4, "class", itemClass);
                    // The lambda captures the foreach variable, which is fresh on each iteration,
                    // so each tile reports its own mode.
                    listBuilder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnClick(mode, e)));
                    listBuilder.OpenComponent<FlowList>(6);
                    listBuilder.AddComponentParameter(7, "class", "h-full w-full flex items-center");
                    listBuilder.AddComponentParameter(8, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenElement(9, "div");
                        itemBuilder.AddAttribute(10, "class", "h-full w-full justify-center items-center");
                        itemBuilder.AddContent(11, ConvertToDb(mode));
                        itemBuilder.CloseElement();
                    }));
                    listBuilder.CloseComponent();
                    listBuilder.CloseElement();
                }
            }));
            builder.CloseComponent();
        }

        private void OnClick(int mode, MouseEventArgs e)
        {
            // Value is also set locally, so the highlight moves on the next render even before the
            // parent passes the value back down.
            Value = mode;
            // The task is not awaited, so the click returns without waiting for the parent's
            // handler.
            ValueChanged.InvokeAsync(mode);
        }

        private string ConvertToDb(int level)
        {
            switch (level)
            {
                case 0: return "Disabled";
                case 1: return "Talk + Auto Listen";
                case 2: return "Force Listener";
                case 3: return "Talk Only";
                case 4: return "Listen Only";
                case 5: return "Talk + Listen";
            }
            // Any code outside 0 to 5 is labelled "Unknown".
            return "Unknown";
        }

    }
}
