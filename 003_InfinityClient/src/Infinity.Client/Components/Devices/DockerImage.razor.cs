/*
 * Shows one Docker image as an icon tile with the image's first tag and its creation time.
 * OnParametersSet copies those two values from Data into fields, which the render then reads. The
 * tag and the time both get a blue class when the tag is "latest" in any letter case. Nothing
 * renders while Data is null.
 */
using System.Linq;
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Infinity.Client.Components.Devices;

public class DockerImage : ItemBase, IDtoRenderer<Shared.Dtos.DockerImage>
{
    private string tag;
    private string createdAt;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (Data != null)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "text-dashboard-text relative h-full");
            // The data-type and data-id attributes mark the element with the DTO kind and its id
            // in the page markup.
            __builder.AddAttribute(2, "data-type", "DockerImage");
            __builder.AddAttribute(3, "data-id", Data.Id);
            __builder.OpenComponent<ItemIcon>(4);
            __builder.AddComponentParameter(5, nameof(IsSelected), (object)base.IsSelected);
            __builder.AddComponentParameter(6, nameof(AccentText), (object)base.AccentText);
            __builder.AddComponentParameter(7, nameof(HideAccents), (object)base.HideAccents);
            __builder.AddComponentParameter(8, "AccentBackgroundColour", (object)AccentColour);
            __builder.AddComponentParameter(9, "AccentTextColour", (object)AccentTextColour);
            __builder.AddComponentParameter(10, "BackgroundColour", (object)BackgroundColour);
            __builder.AddComponentParameter(11, "ForegroundColour", (object)ForegroundColour);
            __builder.AddAttribute(12, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenElement(13, "path");
                // The icon's shape is a 90 by 50 rectangle with rounded corners, drawn inside
                // ItemIcon.
                __builder2.AddAttribute(14, "d", "M84,50 L6,50 C3,50 0,48 0,45 L0,6 C0,3 3,0 6,0 L84,0 C87,0 90,3 90,6 L90,45 C90,48 87,50 84,50 Z");
                __builder2.CloseElement();
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(15, "\n\n        ");
            __builder.OpenElement(16, "div");
            __builder.AddAttribute(17, "class", "flex flex-col items-center justify-center h-full relative");
            __builder.AddAttribute(18, "style", "color: " + ForegroundColour + ";");
            __builder.OpenComponent<ScalingText>(19);
            __builder.AddComponentParameter(20, "Text", (object)tag);
            // The same tag-based class is applied to the creation time below, so both lines turn
            // blue together.
            __builder.AddComponentParameter(21, "Class", (object)buildTagCss());
            __builder.CloseComponent();
            __builder.AddMarkupContent(22, "\n            ");
            __builder.OpenElement(23, "div");
            __builder.AddAttribute(24, "class", "w-[100px] h-[20px] relative left-1 bottom-2");
            __builder.OpenComponent<ScalingText>(25);
            __builder.AddComponentParameter(26, "Text", (object)createdAt);
            __builder.AddComponentParameter(27, "Class", (object)buildTagCss());
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }

    private string buildTagCss()
    {
        string tag = this.tag;
        // Images without tags leave the tag null here and so take no extra class.
        if (string.IsNullOrEmpty(tag))
            return string.Empty;
        return !tag.Equals("latest", StringComparison.OrdinalIgnoreCase) ? string.Empty : "text-blue-400";
    }

    protected override void OnParametersSet()
    {
        // If Data is not a DockerImage, both fields keep the values set by an earlier parameter
        // pass, or null on the first one.
        Shared.Dtos.DockerImage dataObject = Data as Shared.Dtos.DockerImage;
        if (dataObject != null)
        {
            // Only the first tag is shown; a null or empty Tags list leaves the tag null.
            tag = dataObject.Tags?.FirstOrDefault();
            createdAt = dataObject.CreatedAt.ToString();
        }
        base.OnParametersSet();
    }
}
