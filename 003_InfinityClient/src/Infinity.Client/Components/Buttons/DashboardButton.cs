/*
 * Renders a fixed-size button with an upper-cased label, styled by appending colour names to CSS
 * class prefixes. It has three views: active with a click handler, disabled without one, and a
 * countdown that shows the seconds left. When ClickDelay is positive, OnInitialized starts a
 * one-second timer that counts down and then re-enables the button. Clicks reach the parent's
 * OnClick only while IsEnabled is true.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Infinity.Client.Components.Buttons;

public class DashboardButton:ComponentBase
{
    [Inject]  IJSRuntime JSRuntime { get; set; }
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The countdown outranks IsEnabled: a parent that re-sends IsEnabled = true during the
        // delay still gets the countdown view. Only this branch attaches a click handler.
        if (IsEnabled && countdown<=0)
        {

        __builder.OpenElement(0, "div");
        // A null Class concatenates as an empty string; BorderColour "dashboard-button-default"
        // yields the class "bg-dashboard-button-default".
        __builder.AddAttribute(1, "class", "cursor-pointer w-[100px] h-[30px] rounded-md p-[2px] hover:bg-" + HoverForegroundColour + " bg-" + BorderColour + " " + Class);
        __builder.AddAttribute(2, "data-id", DataId);
        __builder.AddAttribute(3, "data-type", "button");
        __builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, DivClicked));
        // Stopping propagation keeps the click from also triggering onclick handlers on enclosing
        // elements.
        __builder.AddEventStopPropagationAttribute(5, "onclick", true);
        __builder.OpenElement(6, "div");
        __builder.AddAttribute(7, "class", "w-full h-full rounded-md flex place-content-center items-center font-bold bg-" + BackgroundColour);
        __builder.OpenElement(8, "span");
        __builder.AddAttribute(9, "class", "text-xs select-none hover:text-" + HoverForegroundColour + " text-" + ForegroundColour);
        __builder.AddContent(10, Text != null ? Text.ToUpper() : (object)null);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
            
        }else if (!IsEnabled  && countdown ==0)
        {

            // Disabled view: the same frame on the disabled background with no onclick, so clicks
            // do nothing.
            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "cursor-pointer w-[100px] h-[30px] rounded-md p-[2px] bg-dashboard-disabled " + Class);
            __builder.AddAttribute(13, "data-id", DataId);
            __builder.AddAttribute(14, "data-type", "button");
           
            __builder.OpenElement(15, "div");
            __builder.AddAttribute(16, "class", "w-full h-full rounded-md flex place-content-center items-center font-bold bg-" + BackgroundColour);
            __builder.OpenElement(17, "span");
            __builder.AddAttribute(18, "class", "text-xs select-none hover:text-" + HoverForegroundColour + " text-" + ForegroundColour);
            __builder.AddContent(19, Text != null ? Text.ToUpper() : (object)null);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            
        }else if (countdown >0)
        {

            __builder.OpenElement(20, "div");
            __builder.AddAttribute(21, "class", "cursor-pointer w-[100px] h-[30px] rounded-md p-[2px] bg-dashboard-disabled " + Class);
            __builder.AddAttribute(22, "data-id", DataId);
            __builder.AddAttribute(23, "data-type", "button");
           
            __builder.OpenElement(24, "div");
            __builder.AddAttribute(25, "class", "w-full h-full rounded-md flex place-content-center items-center font-bold bg-" + BackgroundColour);
            __builder.OpenElement(26, "span");
            __builder.AddAttribute(27, "class", "text-xs select-none text-" + ForegroundColour);
            __builder.AddContent(28, Text != null ? Text.ToUpper() : (object)null);
            // The non-breaking space keeps the count beside the label; with Text "Save" and 3
            // seconds left the span reads SAVE (3 s).
            __builder.AddContent(29, "\u00A0(");
            __builder.AddContent(30, countdown);
            __builder.AddContent(31, " s)");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        
    }

    

    [Parameter] public string Text { set; get; }

    

    [Parameter] public string ForegroundColour { get; set; } = "dashboard-button-default";
    [Parameter] public string BorderColour { get; set; } = "dashboard-button-default";
    [Parameter] public string HoverBorderColour { get; set; } ="dashboard-button-default";
    [Parameter] public string HoverForegroundColour { get; set; } ="dashboard-hover-button-default";
    [Parameter] public string BackgroundColour { get; set; } ="dashboard-background";
    [Parameter] public string Class { get; set; }
    
    [Parameter]
    public bool IsEnabled { get; set; } = true;
    
    [Parameter]
    public string DataId { get; set; } = "#notSet";

    /// <summary>
    /// Seconds to wait before the button becomes clickable; null, zero or negative means no delay.
    /// It is read only in OnInitialized, so later changes have no effect.
    /// </summary>
    [Parameter]
    public int? ClickDelay { get; set; } = null;
    
    
    [Parameter]
    public EventCallback OnClick { get; set; }


    protected override void OnInitialized()
    {
        if (ClickDelay != null)
        {
            if(ClickDelay.Value>0)
            {
                // Example: ClickDelay 3 sets countdown to 3. Ticks bring it to 2, 1, then 0, where
                // the timer stops and IsEnabled turns true about three seconds after
                // initialisation.
                countdown = ClickDelay.Value;
                IsEnabled = false;
               
                var timer = new System.Timers.Timer(1000); // Set interval to 1 second (1000 ms)
                timer.Elapsed += async (sender, e) =>
                {
                    countdown--;
                   
                        if (countdown <= 0)
                        {
                            timer.Stop();
                            IsEnabled = true;
                        }

                    

                    // Elapsed fires on a thread-pool thread, so the re-render is marshalled onto
                    // the component's dispatcher.
                    await InvokeAsync(StateHasChanged); // Trigger UI update

                 
                };
                timer.Start();
              
                
            }
        }

     
    }


    /// <summary>
    /// Seconds left on the click delay; stays 0 when no delay was set.
    /// </summary>
    private int countdown = 0;
    


    void DivClicked()
    {
        if (IsEnabled)
        {
            OnClick.InvokeAsync();
        }
    }
}
