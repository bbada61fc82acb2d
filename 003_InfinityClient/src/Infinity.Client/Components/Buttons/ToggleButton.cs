/*
 * Renders a pill-shaped on/off switch followed by a text label, with two-way binding through Value
 * and ValueChanged. When on, the pill, knob and state text use ForegroundColour, with the knob on
 * the right. When off, they are grey and the knob sits on the left. A click can flip Value itself
 * (AutoToggle), then notifies OnClick and ValueChanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Infinity.Client.Components.Buttons;

public class ToggleButton:ComponentBase
{
    [Parameter] public string Text { set; get; }

    [Parameter] public string ForegroundColour { get; set; } = "dashboard-button-default";
    [Parameter] public string BackgroundColour { get; set; } ="dashboard-background";
    
    [Parameter] public string Class { get; set; }

    /// <summary>
    /// When false the component renders nothing at all: no greyed-out switch and no label.
    /// </summary>
    [Parameter] public bool IsEnabled { set; get; } = true;
    /// <summary>
    /// With AutoToggle false a click leaves Value unchanged, ValueChanged reports the current
    /// value, and the parent decides the new state.
    /// </summary>
    [Parameter] public bool AutoToggle { set; get; } = true;
    
    [Parameter] public bool Value { set; get; } = false;
    
    [Parameter] public EventCallback<bool> ValueChanged { set; get; }
    
    [Parameter] public EventCallback OnClick { set; get; }
    
    [Parameter] public string OnText { set; get; } ="On";
    
    [Parameter] public string OffText { set; get; } ="Off";

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {

        if (IsEnabled)
        {

            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "flex flex-row");

            if (Value)
            {
                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "class",
                    "cursor-pointer w-[60px] h-[30px] rounded-full p-[2px] bg-" + ForegroundColour + " min-w-[40px] " +
                    Class);
                __builder.AddAttribute(4, "onclick",
                    EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, DivClicked));
                __builder.OpenElement(5, "div");
                __builder.AddAttribute(6, "class", " relative w-full h-full rounded-full flex place-content-left font-bold bg-" +
                    BackgroundColour + " flex-row");
                __builder.OpenElement(7, "span");
                __builder.AddAttribute(8, "class", "absolute left-1  select-none text-" + ForegroundColour);
                // Inside this branch Value is true, so this always shows OnText; the off branch
                // likewise always shows OffText.
                __builder.AddContent(9, Value ? OnText : OffText);
                __builder.CloseElement();
                __builder.AddMarkupContent(10, "\n                    ");
                __builder.OpenElement(11, "div");
                __builder.AddAttribute(12, "class",
                    "absolute right-1 self-center cursor-pointer w-[20px] h-[20px] cursor-pointer rounded-full p-[2px] bg-" + ForegroundColour);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(13, "div");
                __builder.AddAttribute(14, "class", "cursor-pointer w-[60px] h-[30px] rounded-full p-[2px] bg-gray-500 min-w-[40px] " + Class);
                __builder.AddAttribute(15, "onclick",
                    EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, DivClicked));
                __builder.OpenElement(16, "div");
                __builder.AddAttribute(17, "class", " relative w-full h-full rounded-full flex place-content-left font-bold bg-" +
                    BackgroundColour + " flex-row");
                __builder.OpenElement(18, "span");
                __builder.AddAttribute(19, "class", "absolute right-1 select-none text-gray-500");
                __builder.AddContent(20, Value ? OnText : OffText);
                __builder.CloseElement();
                // The off-state knob is a literal markup string with fixed grey classes, unlike
                // the on-state knob, which is built from ForegroundColour.
                __builder.AddMarkupContent(21,
                    "\n                    <div class=\"absolute left-1 self-center cursor-pointer w-[20px] h-[20px] cursor-pointer rounded-full  p-[2px] bg-gray-500\"></div>");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            
            // The label span sits outside both branches, so it shows in either state.
            __builder.OpenElement(22, "span");
            __builder.AddAttribute(23, "class", "ml-2");
            __builder.AddContent(24, Text);
            __builder.CloseElement();
            __builder.CloseElement();

        }


    }

    void DivClicked()
    {
        // Example: Value false with AutoToggle true; a click sets Value to true, the switch
        // re-renders in the on view, and ValueChanged receives true.
        if (AutoToggle == true)
        {
            Value = !Value;
        }
        // OnClick fires before ValueChanged; neither call is awaited, so their handlers may still
        // be running when this method returns.
        OnClick.InvokeAsync();


        ValueChanged.InvokeAsync(Value);
    }
}
