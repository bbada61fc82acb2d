/*
 * Renders a row of round colour swatches for choosing a string colour value and reports each pick
 * through two-way binding. OnInitialized turns the fixed keys in tailwindColours into colour
 * values via TailwindColourService. BuildRenderTree then draws a clear swatch, one swatch per
 * resolved colour and a trailing custom swatch. Clicking the clear swatch or a palette swatch sets
 * Value and raises both ValueChanged and ColourChanged, while the custom swatch opens a
 * ColourPicker dialog instead.
 */
using System.Linq.Expressions;
using Infinity.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Infinity.Client.Components;


public class ColourSelector : ComponentBase
{
    [Parameter]
    public virtual string Value { get; set; }

    [Parameter]
    public EventCallback<string> ValueChanged { get; set; }

    [Parameter]
    public Expression<Func<string>> ValueExpression { get; set; }

    [Parameter]
    public EventCallback<string> ColourChanged { get; set; }

    [Parameter]
    public string DataType { get; set; }

    [Inject] private TailwindColourService tailwindColourService { get; set; }

    [Inject] private DialogService dialogService { get; set; }

    /// <summary>
    /// Set again during each render; it stays true only when Value is non-empty and equals no
    /// palette colour.
    /// </summary>
    private bool isCustomColour = true;
    private List<string> colours = new();
    private List<string> tailwindColours = new()
    {
        "dashboard-custom-colour-1", "dashboard-custom-colour-2", "dashboard-custom-colour-3", "dashboard-custom-colour-4", "dashboard-custom-colour-5", "dashboard-custom-colour-6", "dashboard-custom-colour-7", "dashboard-custom-colour-8"
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "data-type", "colourpicker");
        builder.AddAttribute(2, "class", "flex flex-wrap gap-1");
        // Reset at the start of every render so a result from an earlier Value cannot carry over.
        isCustomColour = true;

        // An empty or null Value highlights the clear swatch and gives it no click handler;
        // otherwise the clear swatch is plain and clicking it calls NullClick.
        if (string.IsNullOrEmpty(Value))
        {
            builder.AddMarkupContent(3, "<div class=\"rounded-full p-2 w-[50px] h-dashboard-icon-height bg-transparent border-2 border-dashboard-item-highlight\"></div>");
            isCustomColour = false;
        }
        else
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "rounded-full p-2 bg-dashboard-item w-[50px] h-dashboard-icon-height");
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NullClick));
            builder.CloseElement();
        }

        foreach (var colour in colours)
        {
            // The selected colour gets the highlight border and no onclick, so clicking it again
            // does nothing.
            if (Value == colour)
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "data-type", DataType ?? "colour");
                builder.AddAttribute(9, "data-id", colour);
                builder.AddAttribute(10, "class", $"rounded-full p-2 bg-{colour} w-[50px] h-dashboard-icon-height border-2 border-dashboard-item-highlight");
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "rounded-full w-full h-full");
                builder.AddAttribute(13, "style", $"background:{colour}");
                builder.CloseElement();
                builder.CloseElement();
                isCustomColour = false;
            }
            else
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "data-type", DataType ?? "colour");
                builder.AddAttribute(16, "data-id", colour);
                builder.AddAttribute(17, "class", "rounded-full p-2 bg-dashboard-item w-[50px] h-dashboard-icon-height");
                // Each foreach iteration has its own colour variable, so every swatch's lambda
                // passes its own colour rather than the last one.
                builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => ColourClick(colour, e)));
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "rounded-full w-full h-full");
                builder.AddAttribute(21, "style", $"background:{colour}");
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        // For example, a Value of "#123456" that is in no palette entry shows a highlighted swatch
        // filled with that value; a palette match or an empty Value shows a plain swatch instead.
        if (isCustomColour)
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "rounded-full p-2 w-[50px] h-dashboard-icon-height border-2 border-dashboard-item-highlight");
            builder.AddAttribute(24, "style", $"background:{Value}");
            builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CustomClick));
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "flex items-center justify-center rounded-full w-full h-full");
            builder.AddAttribute(28, "style", $"background:{Value}");
            builder.AddMarkupContent(29, "<span>...</span>");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "rounded-full p-2 bg-dashboard-item w-[50px] h-dashboard-icon-height");
            builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CustomClick));
            builder.AddMarkupContent(33, "<div class=\"flex items-center justify-center rounded-full w-full h-full\"><span>...</span></div>");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        foreach (var colourpair in tailwindColours)
        {
            // Keys are looked up once per component instance, so colours keeps the same order as
            // tailwindColours and the swatches render in that order.
            colours.Add(tailwindColourService.Items[colourpair]);
        }

        base.OnInitialized();
    }
    private void NullClick()
    {
        Value = null;
        // Both callbacks are started without being awaited, so this handler returns before any
        // parent handler finishes.
        _ = ValueChanged.InvokeAsync(Value);
        _ = ColourChanged.InvokeAsync(Value);
    }
    private void CustomClick()
    {
        // The picker receives this component, the name SelectedColour and the current Value; this
        // method does not change Value itself.
        dialogService.ShowDialog(typeof(ColourPicker), "ColourSelector", this, "SelectedColour", Value);
    }
    public void ColourClick(string colour, MouseEventArgs e)
    {
        isCustomColour = true;
        Value = colour;
        _ = ValueChanged.InvokeAsync(Value);
        _ = ColourChanged.InvokeAsync(Value);
    }
}
