/*
 * Draws a single Ifb as a dashboard tile. The tile is a rounded-rectangle icon, using the
 * selection, accent and colour values supplied by ItemBase, with an "IFB" caption and the Ifb's
 * name shown in scaling text over it. The data-type and data-id attributes tag the element with
 * its kind and id.
 */
using Infinity.Client.ResourceFiles;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Infinity.Client.Components.Ifbs
{
    public class Ifb : ItemBase, IDtoRenderer<Infinity.Shared.Dtos.Ifb>
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Renders nothing until Data is set.
            if (Data == null)
            {
                return;
            }

            // A direct cast, so Data holding some other DTO type throws InvalidCastException
            // rather than rendering.
            var ifb = (Infinity.Shared.Dtos.Ifb)Data;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "text-dashboard-text relative h-full w-full");
            builder.AddAttribute(2, "data-type", "Ifb");
            builder.AddAttribute(3, "data-id", Data.Id);

            builder.OpenComponent<ItemIcon>(4);
            builder.AddComponentParameter(5, "IsSelected", IsSelected);
            builder.AddComponentParameter(6, "AccentText", AccentText);
            builder.AddComponentParameter(7, "HideAccents", HideAccents);
            builder.AddComponentParameter(8, "AccentBackgroundColour", AccentColour);
            builder.AddComponentParameter(9, "AccentTextColour", AccentTextColour);
            builder.AddComponentParameter(10, "BackgroundColour", BackgroundColour);
            builder.AddComponentParameter(11, "ForegroundColour", ForegroundColour);
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(icon =>
            {
                icon.OpenElement(13, "path");
                // A 90 by 50 rectangle with corners rounded by 6 units, passed to ItemIcon as the
                // shape it fills and outlines.
                icon.AddAttribute(14, "d", "M84,50 L6,50 C3,50 0,48 0,45 L0,6 C0,3 3,0 6,0 L84,0 C87,0 90,3 90,6 L90,45 C90,48 87,50 84,50 Z");
                icon.CloseElement();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(15, "\n\n        ");

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "flex flex-col items-center relative h-full overflow-clip");
            // The text colour is applied inline, so the caption and name follow the Ifb's
            // foreground colour.
            builder.AddAttribute(18, "style", "color: " + ForegroundColour + ";");
            builder.AddMarkupContent(19, "<span class=\"text-[8px] min-h-[6px]\">IFB</span>\n           \n                ");
            builder.OpenComponent<ScalingText>(20);
            builder.AddComponentParameter(21, "Text", ifb.Name);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
