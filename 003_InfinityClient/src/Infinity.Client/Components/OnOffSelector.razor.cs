using Infinity.Client.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Infinity.Client.Components
{
    /// <summary>
    /// Provides functionality for an on/off control within a component.
    /// </summary>
    public class OnOffSelector : ComponentBase
    {
        /// <summary>
        /// Gets or sets the value of the on/off control.
        /// </summary>
        [Parameter]
        public virtual int? Value { get; set; } = null;

        /// <summary>
        /// Gets or sets the callback that is invoked when the value of the on/off control changes.
        /// </summary>
        [Parameter]
        public EventCallback<int?> ValueChanged { get; set; }

        /// <summary>
        /// Renders one selectable tile per available mode, highlighting the current value.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed constants so the renderer can match each frame across
            // renders when diffing.
            builder.OpenComponent<FlowList>(0);
            builder.AddComponentParameter(1, "Class", "cursor-pointer select-none text-center");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(listBuilder =>
            {
                // Every tile reuses sequence numbers 3 to 11 and no key is set, so tiles are
                // matched by position in this list.
                foreach (var mode in AvailableLatchings())
                {
                    // A null Value equals neither mode, so no tile is highlighted until a value is
                    // chosen.
                    var itemClass = Value == mode
                        ? "bg-dashboard-item-highlight text-dashboard-item-highlight-foreground rounded-md m-1 w-dashboard-icon-width h-[70px]"
                        : "bg-dashboard-item text-white rounded-md m-1 w-dashboard-icon-width h-[70px] justify-center";

                    listBuilder.OpenElement(3, "div");
                    listBuilder.AddAttribute(4, "class", itemClass);
                    // A C# foreach gives each pass its own copy of mode, so each tile's handler
                    // reports its own mode.
                    listBuilder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnClick(mode, e)));
                    listBuilder.OpenComponent<FlowList>(6);
                    listBuilder.AddComponentParameter(7, "class", "h-full w-full flex items-center");
                    listBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(itemBuilder =>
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

        /// <summary>
        /// Handles the click event for the on/off control.
        /// </summary>
        /// <param name="mode">The mode indicating the state of the on/off control.</param>
        /// <param name="e">The mouse event arguments.</param>
        private void OnClick(int mode, MouseEventArgs e)
        {
            // Setting Value here highlights the clicked tile at once; the next parameter set from
            // the parent overwrites it.
            Value = mode;
            // The returned task is discarded, so OnClick returns before the parent's handler has
            // finished.
            ValueChanged.InvokeAsync(mode);
        }

        /// <summary>
        /// Gets a list of available modes within this defintition.
        /// </summary>
        private List<int> AvailableLatchings()
        {
            // List order is tile order; each mode also needs a label in ConvertToDb or it shows
            // "Unknown".
            return [
                0,
                1,
            ];
        }

        /// <summary>
        /// Converts modes to a string that can be displayed on a database value.
        /// </summary>
        private string ConvertToDb(int index)
        {
            // Any index other than 0 or 1 is shown as "Unknown".
            return index switch
            {
                0 => "Off",
                1 => "On",
                _ => "Unknown",
            };
        }
    }
}
