
/*
 * Shows a row of six selectable dim-level tiles and highlights the one equal to Value. A click
 * sets Value and raises ValueChanged, so a parent can bind it two-way.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Infinity.Client.Components.Ifbs;
public class DimLevel : ComponentBase
{
    [Parameter] public virtual int? Value { get; set; }
    [Parameter] public EventCallback<int?> ValueChanged { get; set; }

    /// <summary>
    /// Levels in dB, from no attenuation down to -96; the list is static and shared by every
    /// instance.
    /// </summary>
    private static List<int> DimLevels = [0, -6, -9, -12, -18, -96];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FlowList>(0);
        builder.AddComponentParameter(1, "Class", "cursor-pointer select-none");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(listBuilder =>
        {
            foreach (int level in DimLevels)
            {
                // A null Value, or one outside this list, matches no level, so every tile renders
                // unhighlighted.
                if (Value == level)
                {
                    listBuilder.OpenElement(3, "div");
                    listBuilder.AddAttribute(4, "class", "bg-dashboard-item-highlight text-dashboard-item-highlight-foreground rounded-md m-1 w-[50px] h-dashboard-icon-height");
                    // Each foreach iteration has its own level variable, so every tile's handler
                    // passes its own value; for example, the third tile passes -9.
                    listBuilder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => OnClick(level, e)));
                    listBuilder.OpenElement(6, "div");
                    listBuilder.AddAttribute(7, "class", "h-full w-full flex items-center");
                    listBuilder.OpenComponent<ScalingText>(8);
                    listBuilder.AddComponentParameter(9, "Text", ConvertToDb(level));
                    listBuilder.CloseComponent();
                    listBuilder.CloseElement();
                    listBuilder.CloseElement();
                }
                else
                {
                    listBuilder.OpenElement(10, "div");
                    listBuilder.AddAttribute(11, "class", "bg-dashboard-item text-white rounded-md m-1 w-[50px] h-dashboard-icon-height");
                    listBuilder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => OnClick(level, e)));
                    listBuilder.OpenElement(13, "div");
                    listBuilder.AddAttribute(14, "class", "h-full w-full flex items-center");
                    listBuilder.OpenComponent<ScalingText>(15);
                    listBuilder.AddComponentParameter(16, "Text", ConvertToDb(level));
                    listBuilder.CloseComponent();
                    listBuilder.CloseElement();
                    listBuilder.CloseElement();
                }
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Sets Value locally first, so the clicked tile highlights on the re-render after the event,
    /// then notifies the parent.
    /// </summary>
    private void OnClick(int level, MouseEventArgs e)
    {
        Value = level;
        ValueChanged.InvokeAsync(Value);
    }

   /// <summary>
   /// Maps a level to its caption: -96 gives "Cut", 0 gives "None", and any other level gets a dB
   /// suffix, so -12 gives "-12dB".
   /// </summary>
   private string ConvertToDb(int level)
   {
        if (level == -96)
            return "Cut";
        if (level == 0)
            return "None";

        return $"{level}dB";
   }
}
