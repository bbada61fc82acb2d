/*
 * Renders a 100-pixel square tile for one CPU core, or for all cores when CoreIndex is -1, whose
 * fill, border and text colours show how full the core is with intercoms. The three style helpers
 * each compute the same load percentage, intercom count over CoreMaxIntercoms times 100, and map
 * it into bands split at 75 and 100 percent. A click reports CoreIndex back through OnClick.
 */
using System.Linq;
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Infinity.Client.Components.Devices;

public class DockerCpu : ItemBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>((object) this, new Func<Task>(HandleClick)));
        __builder.AddAttribute(2, "style", GetBackgroundGradient());
        __builder.AddAttribute(3, "class", "w-[100px] h-[100px] flex flex-col border-2 relative " + GetBorderCSS());
        __builder.AddContent(4, CoreIndex == -1 ? "ALL" : CoreIndex.ToString());
        if (Intercoms != null)
        {
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "grid grid-col " + GetTextCSS() + " text-xs");
            __builder.OpenElement(7, "span");
            __builder.AddContent(8, "Containers: ");
            __builder.AddContent(9, ContainerCount);
            __builder.CloseElement();
            __builder.AddMarkupContent(10, "\n            ");
            __builder.OpenElement(11, "span");
            __builder.AddContent(12, "Intercoms: ");
            // The shown count skips intercoms with a null or empty Id, while the helpers compute
            // the load from the full list count, so the two can differ.
            __builder.AddContent(13, Enumerable.Count(Intercoms, (Func<Shared.Dtos.Intercom, bool>) (x => !string.IsNullOrEmpty(x.Id))));
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    [Parameter]
    public int CoreIndex { get; set; }

    [Parameter]
    public double CoreMaxIntercoms { get; set; }

    [Parameter]
    public int ContainerCount { get; set; }

    [Parameter]
    public List<Shared.Dtos.Intercom> Intercoms { get; set; }

    [Parameter]
    public EventCallback<int> OnClick { get; set; }

    private string GetTextCSS()
    {
        if (Intercoms == null)
            return string.Empty;
        // Example: 7 intercoms against CoreMaxIntercoms 8 gives 87.5, the middle band, so the text
        // is black; at or below 75 and above 100 it is white.
        double num = (double) Intercoms.Count / this.CoreMaxIntercoms * 100.0;
        if (num <= 75.0)
            return "text-white";
        if (num <= 100.0)
            return "text-black";
        return "text-white";
    }

    private string GetBorderCSS()
    {
        if (Intercoms == null)
            return string.Empty;
        double num = (double) Intercoms.Count / this.CoreMaxIntercoms * 100.0;
        // Selection overrides the load colour, though only once Intercoms is set, since the null
        // check above returns first.
        if (IsSelected)
            return "border-dashboard-item-highlight";
        if (num <= 75.0)
            return "border-green-500";
        if (num <= 100.0)
            return "border-yellow-500";
        return "border-red-500";
    }

    private string GetBackgroundGradient()
    {
        if (Intercoms == null)
            return string.Empty;
        // A CoreMaxIntercoms of zero yields infinity, or NaN when the list is also empty, which
        // fails both comparisons and picks red.
        double num = (double) Intercoms.Count / this.CoreMaxIntercoms * 100.0;
        string colour;
        if (num <= 75.0)
            colour = "green";
        else if (num <= 100.0)
            colour = "#ffe082";
        else
            colour = "red";
        // The colour fills from the bottom up to the load percentage and the rest is transparent;
        // above 100 the stop lies past the tile's top, so the whole tile is filled.
        return $"background:linear-gradient(to top, {colour} 0%, {colour} {num}%, transparent {num}%, transparent 100%);";
    }

    private async Task HandleClick()
    {
        await this.OnClick.InvokeAsync(this.CoreIndex);
    }
}
