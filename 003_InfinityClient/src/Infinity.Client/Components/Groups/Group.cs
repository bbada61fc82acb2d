/*
 * Draws a group as a dashboard tile: a rounded outline from ItemIcon, coloured with the accent and
 * colour values inherited from ItemBase, with a small GROUP caption and the group's name scaled to
 * fit over it. Nothing is rendered while Data is null.
 */
using Infinity.Client.Services;
using Infinity.Shared.Dtos;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Infinity.Client.Components.Groups {
    public class Group : ItemBase, IDtoRenderer<Shared.Dtos.Group> {
        protected override void BuildRenderTree(RenderTreeBuilder __builder) {
            if (Data != null) {
                // Data is cast directly, so any non-null Data that is not a Shared.Dtos.Group
                // throws InvalidCastException during rendering.
                var group = (Shared.Dtos.Group)Data;
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "text-dashboard-text relative h-full w-full");
        // The root div carries the item type and its Data.Id as data attributes on the rendered
        // element.
        __builder.AddAttribute(2, "data-type", "Group");
        __builder.AddAttribute(3, "data-id", Data.Id);
        __builder.OpenComponent(4, typeof(Components.ItemIcon));
        __builder.AddComponentParameter(5, "IsSelected", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(IsSelected));
        __builder.AddComponentParameter(6, "AccentText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(AccentText));
        __builder.AddComponentParameter(7, "HideAccents", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(HideAccents));
        __builder.AddComponentParameter(8, "AccentBackgroundColour", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(AccentColour));
        __builder.AddComponentParameter(9, "AccentTextColour", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(AccentTextColour));
        __builder.AddComponentParameter(10, "BackgroundColour", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(BackgroundColour));
        __builder.AddComponentParameter(11, "ForegroundColour", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(ForegroundColour));
        __builder.AddAttribute(12, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenElement(13, "path");
            // The path outlines a 90 by 50 box whose corners are rounded over 6 units and is drawn
            // as the tile's shape inside ItemIcon.
            __builder2.AddAttribute(14, "d", "M84,50 L6,50 C3,50 0,48 0,45 L0,6 C0,3 3,0 6,0 L84,0 C87,0 90,3 90,6 L90,45 C90,48 87,50 84,50 Z");
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(15, "\n\n        ");
        __builder.OpenElement(16, "div");
        __builder.AddAttribute(17, "class", "flex flex-col items-center relative h-full overflow-clip");
        // The text colour is set inline from ForegroundColour; when that is null the concatenation
        // gives "color: ;", which sets no colour.
        __builder.AddAttribute(18, "style", "color: " + ForegroundColour + ";");
        __builder.AddMarkupContent(19, "<span class=\"text-[8px] min-h-[6px]\">GROUP</span>\n            ");
        __builder.OpenComponent(20, typeof(Components.ScalingText));
        // The name comes from the cast group rather than from Data, because Name is a
        // Group-specific property.
        __builder.AddComponentParameter(21, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(group.Name));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
            }
        }
    }
}
