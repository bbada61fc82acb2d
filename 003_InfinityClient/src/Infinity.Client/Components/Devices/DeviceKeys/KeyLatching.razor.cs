/*
 * Renders a row of latching options for one key mode and keeps the chosen latchings in sync with
 * the parent through two-way binding. GetAvailableLatchings turns KeyMode into the latching codes
 * on offer. BuildRenderTree draws one tile per code, labelled by ConvertToDb. OnClick toggles that
 * code in Value and reports the list through ValueChanged. Nothing is rendered while KeyMode is
 * null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Infinity.Client.Components.Devices.DeviceKeys
{
    public class KeyLatching : ComponentBase
    {

        [Parameter]
        public virtual List<int>? Value { get; set; }

        [Parameter] public EventCallback<List<int>?> ValueChanged { get; set; }

        [Parameter] public int? KeyMode { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Without a key mode there is no set of latchings to offer, so the component renders
            // nothing at all.
            if (KeyMode.HasValue)
            {
                builder.OpenComponent<FlowList>(0);
                builder.AddComponentParameter(1, "Class", "cursor-pointer select-none text-center");
                builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(listBuilder =>
                {
                    // For example, KeyMode 5 yields codes 1 and 2, drawn as "Talk" and "Listen".
                    // An unmapped mode yields an empty list, leaving an empty FlowList.
                    foreach (int mode in GetAvailableLatchings(KeyMode.Value))
                    {
                        // A tile is highlighted only when its code is in Value; a null Value
                        // highlights none.
                        string itemClass = Value != null && Value.Contains(mode)
                            ? "bg-dashboard-item-highlight text-dashboard-item-highlight-foreground rounded-md m-1 w-dashboard-icon-width h-[70px]"
                            : "bg-dashboard-item text-white rounded-md m-1 w-dashboard-icon-width h-[70px]";
                        // Sequence numbers are fixed literals, so each loop pass reuses 3 to 9 and
                        // tiles are matched by position when the set of codes changes.
                        listBuilder.OpenElement(3, "div");
                        listBuilder.AddAttribute(4, "class", itemClass);
                        listBuilder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnClick(mode, e)));
                        listBuilder.OpenComponent<FlowList>(6);
                        listBuilder.AddComponentParameter(7, "class", "h-full w-full flex items-center justify-center");
                        listBuilder.AddComponentParameter(8, "ChildContent", (RenderFragment)(itemBuilder =>
                        {
                            itemBuilder.AddContent(9, ConvertToDb(mode));
                        }));
                        listBuilder.CloseComponent();
                        listBuilder.CloseElement();
                    }
                }));
                builder.CloseComponent();
            }
        }

        private void OnClick(int mode, MouseEventArgs e)
        {
            // A null Value is replaced by a new list so the first click has something to add to.
            if (Value == null)
            {
                Value = new List<int>();
            }
            if (Value.Contains(mode))
            {
                Value.Remove(mode);
            }
            else
            {
                Value.Add(mode);
            }
            // The same list instance that was edited in place is passed back. The returned task is
            // discarded, so OnClick does not wait for the parent's handler.
            _ = ValueChanged.InvokeAsync(Value);
        }

        private List<int> GetAvailableLatchings(int keyMode)
        {
            switch (keyMode)
            {
                case 1:
                    return new List<int> { 0, 1 };
                case 2:
                    return new List<int> { 1 };
                case 5:
                    return new List<int> { 1, 2 };
                case 3:
                    return new List<int> { 1 };
                case 4:
                    return new List<int> { 2 };
            }
            // Mode 0 and any unlisted value offer no latchings.
            return new List<int>();
        }

        private string ConvertToDb(int level)
        {
            switch (level)
            {
                case 0: return "Auto Listen";
                case 1: return "Talk";
                case 2: return "Listen";
            }
            // Codes outside 0 to 2 are shown as "Unknown".
            return "Unknown";
        }

    }
}
