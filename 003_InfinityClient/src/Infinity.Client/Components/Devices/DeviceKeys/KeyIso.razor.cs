/*
 * Renders a row of selectable ISO options for a key and binds the chosen one two ways through
 * Value and ValueChanged. KeyMode decides which options exist. Nothing is rendered when it is
 * null, and only modes 1, 2, 3 and 5 offer options, 0 and 1, shown as Disabled and Enabled.
 * Clicking an option stores it in Value and raises ValueChanged, and the option equal to Value is
 * drawn highlighted.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Infinity.Client.Components.Devices.DeviceKeys
{
    public class KeyIso : ComponentBase
    {
        [Parameter] public virtual int? Value { get; set; }
        [Parameter] public EventCallback<int?> ValueChanged { get; set; }
        [Parameter] public int? KeyMode { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // With KeyMode null nothing is emitted. With an unsupported mode an empty FlowList is
            // emitted.
            if (KeyMode.HasValue)
            {
                builder.OpenComponent<FlowList>(0);
                builder.AddComponentParameter(1, "Class", "cursor-pointer select-none text-center");
                builder.AddAttribute(2, "ChildContent", (RenderFragment)(listBuilder =>
                {
                    // For example, KeyMode 3 yields options 0 and 1, rendered as "Disabled" and
                    // "Enabled".
                    foreach (int mode in GetAvailableIsoValues(KeyMode.GetValueOrDefault()))
                    {
                        // The selected and unselected options differ only in classes but use
                        // separate sequence numbers, so the diff treats them as distinct frames.
                        if (Value == mode)
                        {
                            listBuilder.OpenElement(3, "div");
                            listBuilder.AddAttribute(4, "class", "bg-dashboard-item-highlight text-dashboard-item-highlight-foreground rounded-md m-1 w-dashboard-icon-width h-[70px]");
                            // Each lambda captures its own foreach variable, so every option's
                            // handler receives its own mode. With this component as receiver, it
                            // re-renders after the click.
                            listBuilder.AddAttribute<MouseEventArgs>(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => OnClick(mode, e)));
                            listBuilder.OpenComponent<FlowList>(6);
                            listBuilder.AddComponentParameter(7, "class", "h-full w-full flex items-center justify-center");
                            listBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(itemBuilder =>
                            {
                                itemBuilder.AddContent(9, ConvertToDb(mode));
                            }));
                            listBuilder.CloseComponent();
                            listBuilder.CloseElement();
                        }
                        else
                        {
                            listBuilder.OpenElement(10, "div");
                            listBuilder.AddAttribute(11, "class", "bg-dashboard-item text-white rounded-md m-1 w-dashboard-icon-width h-[70px]");
                            listBuilder.AddAttribute<MouseEventArgs>(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => OnClick(mode, e)));
                            listBuilder.OpenComponent<FlowList>(13);
                            listBuilder.AddComponentParameter(14, "class", "h-full w-full flex items-center justify-center");
                            listBuilder.AddAttribute(15, "ChildContent", (RenderFragment)(itemBuilder =>
                            {
                                itemBuilder.AddContent(16, ConvertToDb(mode));
                            }));
                            listBuilder.CloseComponent();
                            listBuilder.CloseElement();
                        }
                    }
                }));
                builder.CloseComponent();
            }
        }

        protected override void OnParametersSet()
        {
            base.OnParametersSet();
        }

        private void OnClick(int mode, MouseEventArgs e)
        {
            // Setting Value locally moves the highlight at once, before the parent passes a new
            // Value back. The next parameter set from the parent overwrites it.
            Value = mode;
            ValueChanged.InvokeAsync(mode);
        }

        /// <summary>
        /// Modes 1, 2, 3 and 5 return the same two options. Any other mode, such as 0 or 4, returns
        /// an empty list.
        /// </summary>
        private List<int> GetAvailableIsoValues(int keyMode)
        {
            switch (keyMode)
            {
                case 1:
                    return new List<int> { 0, 1 };
                case 2:
                    return new List<int> { 0, 1 };
                case 3:
                    return new List<int> { 0, 1 };
                case 5:
                    return new List<int> { 0, 1 };
                default:
                    return new List<int>();
            }
        }

        /// <summary>
        /// Maps an option to its display text, and any value other than 0 or 1 shows "Unknown".
        /// </summary>
        private string ConvertToDb(int level)
        {
            switch (level)
            {
                case 0:  return "Disabled";
                case 1:  return "Enabled";
                default: return "Unknown";
            }
        }
    }
}
