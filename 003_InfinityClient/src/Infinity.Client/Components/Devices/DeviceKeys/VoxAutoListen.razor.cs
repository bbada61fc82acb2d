/*
 * Shows a row of selectable latching choices and two-way binds the chosen one through Value and
 * ValueChanged. The choices depend on the key mode: modes 1, 2 and 4 offer 0 and 1, displayed as
 * Off and On. Any other mode, including null, offers none, so the list renders empty. The choice
 * equal to Value gets the highlight styling, and clicking any choice sets Value locally and raises
 * ValueChanged with it.
 */
namespace Infinity.Client.Components.Devices.DeviceKeys
{
    using System.Collections.Generic;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;

    public class VoxAutoListen : ComponentBase
    {
        /// <summary>
        /// Backing field for KeyMode, and the value AvailableLatchings switches on.
        /// </summary>
        private int? keyMode;

        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder __builder5)
        {
            __builder5.OpenComponent<Infinity.Client.Components.FlowList>(0);
            __builder5.AddComponentParameter(1, "Class", "cursor-pointer select-none text-center");
            __builder5.AddAttribute(2, "ChildContent", (RenderFragment)((__builder6) =>
            {
                // Evaluated again on every render, so a new KeyMode from the parent changes the
                // choices on its next render.
                foreach (var mode in AvailableLatchings(keyMode))
                {
                    // Compares an int? with an int, so a null Value highlights no choice.
                    if (Value == mode)
                    {
                        __builder6.OpenElement(3, "div");
                        __builder6.AddAttribute(4, "class", @"bg-dashboard-item-highlight text-dashboard-item-highlight-foreground rounded-md m-1 w-dashboard-icon-width h-[70px]");
                        // mode is the foreach variable, which is per iteration, so each click
                        // passes its own choice.
                        __builder6.AddAttribute(5, "onclick", EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (e) => { OnClick(mode, e); }));
                        __builder6.OpenComponent<Infinity.Client.Components.FlowList>(6);
                        __builder6.AddComponentParameter(7, "class", "h-full w-full flex items-center");
                        __builder6.AddAttribute(8, "ChildContent", (RenderFragment)((__builder7) =>
                        {
                            __builder7.OpenElement(9, "div");
                            __builder7.AddAttribute(10, "class", "h-full w-full justify-center items-center");
                            __builder7.AddContent(11, ConvertToDb((int)mode));
                            __builder7.CloseElement();

                        }
                        ));
                        __builder6.CloseComponent();
                        __builder6.CloseElement();
                    }
                    else
                    {
                        __builder6.OpenElement(12, "div");
                        __builder6.AddAttribute(13, "class", @"bg-dashboard-item text-white rounded-md m-1 w-dashboard-icon-width h-[70px] justify-center");
                        __builder6.AddAttribute(14, "onclick", EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (e) => { OnClick(mode, e); }));
                        __builder6.OpenComponent<Infinity.Client.Components.FlowList>(15);
                        __builder6.AddComponentParameter(16, "class", "h-full w-full flex items-center");
                        __builder6.AddAttribute(17, "ChildContent", (RenderFragment)((__builder7) =>
                        {
                            __builder7.OpenElement(18, "div");
                            __builder7.AddAttribute(19, "class", "h-full w-full justify-center items-center");
                            __builder7.AddContent(20, ConvertToDb((int)mode));
                            __builder7.CloseElement();
                        }
                        ));
                        __builder6.CloseComponent();
                        __builder6.CloseElement();
                    }
                }
            }));
            __builder5.CloseComponent();
        }

        [Parameter]
        public virtual int? Value { get; set; }

        [Parameter]
        public EventCallback<int?> ValueChanged { get; set; }

        [Parameter]
        public int? KeyMode {
            get => keyMode;
            set => keyMode = value;
        }

        /// <summary>
        /// Value is set before invoking, so this component highlights the new choice even if the
        /// parent does not bind back. The callback's task is not awaited.
        /// </summary>
        private void OnClick(int mode, MouseEventArgs e)
        {
            Value = mode;
            ValueChanged.InvokeAsync(mode);
        }

        /// <summary>
        /// Switches on the keyMode field, which the render above also passes as the argument. For
        /// example, KeyMode 2 yields [0, 1] and KeyMode 3 yields an empty list.
        /// </summary>
        private List<int> AvailableLatchings(int? KeyMode)
        {
            return keyMode switch
            {
                1 => [0, 1],
                2 => [0, 1],
                4 => [0, 1],
                _ => [],
            };
        }

        /// <summary>
        /// Any level other than 0 and 1 shows "Unknown", though the list above only produces 0 and
        /// 1.
        /// </summary>
        private string ConvertToDb(int level)
        {
            return level switch
            {
                0 => "Off",
                1 => "On",
                _ => "Unknown",
            };
        }
    }
}
