/*
 * Renders a single zone tile. Nothing is drawn when Data is null. Otherwise the tile is an
 * ItemIcon drawing a rounded rectangle, with the selection and accent settings passed in from
 * ItemBase, and the zone name is shown centred on top through ScalingText.
 */
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Infinity.Client.Components.Zones
{
    public class Zone : ItemBase, IDtoRenderer<Infinity.Shared.Dtos.Zone>
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (Data != null)
            {
                // The cast throws if Data is not a Zone DTO.
                Infinity.Shared.Dtos.Zone zone = (Infinity.Shared.Dtos.Zone)Data;

                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "text-dashboard-text relative h-full");
                __builder.AddAttribute(2, "data-type", "Zone");
                // The data-type and data-id attributes identify the tile in the DOM by kind and by
                // zone Id.
                __builder.AddAttribute(3, "data-id", Data.Id);

                __builder.OpenComponent<ItemIcon>(4);
                __builder.AddComponentParameter(5, "IsSelected", IsSelected);
                __builder.AddComponentParameter(6, "AccentText", AccentText);
                __builder.AddComponentParameter(7, "HideAccents", HideAccents);
                __builder.AddComponentParameter(8, "AccentBackgroundColour", AccentColour);
                __builder.AddComponentParameter(9, "AccentTextColour", AccentTextColour);

                __builder.AddAttribute(10, "ChildContent", (RenderFragment)((__builder2) =>
                {
                    __builder2.OpenElement(11, "path");
                    // Traces a 90×50 rectangle whose corners are rounded over about 6 units by
                    // cubic curves.
                    __builder2.AddAttribute(12, "d", "M84,50 L6,50 C3,50 0,48 0,45 L0,6 C0,3 3,0 6,0 L84,0 C87,0 90,3 90,6 L90,45 C90,48 87,50 84,50 Z");
                    __builder2.CloseElement();

                }));
                __builder.CloseComponent();

                __builder.AddMarkupContent(13, "\n\n        ");

                __builder.OpenElement(14, "div");
                __builder.AddAttribute(15, "class", "flex flex-col justify-center items-center  h-full relative");
                // The colour is concatenated directly into the style, so a null ForegroundColour
                // yields "color: ;" and the inherited colour applies.
                __builder.AddAttribute(16, "style", "color: " + ForegroundColour + ";");

                __builder.OpenComponent<ScalingText>(17);
                __builder.AddComponentParameter(18, "Text", zone.Name);
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.CloseElement();

            }
        }
    }
}
