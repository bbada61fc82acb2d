/*
 * Draws one web link as a dashboard item: an ItemIcon shape in the item's colours and selection
 * state, holding a small WEB caption and the link's name scaled to fit. Data, IsSelected and the
 * accent values are members not declared here, coming from ItemBase. Nothing is drawn while Data
 * is null.
 */
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
namespace Infinity.Client.Components.WebLink
{
    public class WebLink : ItemBase, IDtoRenderer<Infinity.Shared.Dtos.WebLink>
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (Data is not null)
            {
                // This is a direct cast, so a Data object of another DTO type throws
                // InvalidCastException instead of rendering.
                Infinity.Shared.Dtos.WebLink webLink = (Infinity.Shared.Dtos.WebLink)Data;
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "text-dashboard-text relative h-full");
                // data-type and data-id tag the element with the item kind and its Id, so both can
                // be read from the DOM.
                __builder.AddAttribute(2, "data-type", "WebLink");
                __builder.AddAttribute(3, "data-id", Data.Id);
                __builder.OpenComponent<ItemIcon>(4);
                __builder.AddComponentParameter(5, "IsSelected", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(IsSelected));
                __builder.AddComponentParameter(6, "HideAccents", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                __builder.AddComponentParameter(7, "AccentBackgroundColour", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(AccentColour));
                // The colours are read through the IColoured interface, so the DTO must implement
                // it or this cast throws.
                __builder.AddComponentParameter(8, "BackgroundColour", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(((IColoured)Data).BackgroundColour));
                __builder.AddComponentParameter(9, "ForegroundColour", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(((IColoured)Data).ForegroundColour));
                __builder.AddComponentParameter(10, "AccentTextColour", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(AccentTextColour));
                __builder.AddAttribute(11, "ChildContent", (RenderFragment)((__builder2) =>
                {
                    __builder2.OpenElement(12, "path");
                    // SVG path for a 90 by 50 rectangle whose corners are rounded with cubic
                    // curves spanning about 6 units, drawn inside ItemIcon.
                    __builder2.AddAttribute(13, "d", "M84,50 L6,50 C3,50 0,48 0,45 L0,6 C0,3 3,0 6,0 L84,0 C87,0 90,3 90,6 L90,45 C90,48 87,50 84,50 Z");
                    __builder2.CloseElement();
                }
                ));
                __builder.CloseComponent();
                __builder.AddMarkupContent(14, "\n\n        ");
                __builder.OpenElement(15, "div");
                __builder.AddAttribute(16, "class", "flex flex-col items-center relative h-full overflow-clip");
                // The text colour uses the ForegroundColour member, not the IColoured value passed
                // to ItemIcon above.
                __builder.AddAttribute(17, "style", "color: " + ForegroundColour + ";");
                __builder.AddMarkupContent(18, "<span class=\"text-[8px] min-h-[6px] relative\">WEB</span>\n            ");
                __builder.OpenComponent<Components.ScalingText>(19);
                // ScalingText receives only the Name, so the Address never appears on the item.
                __builder.AddComponentParameter(20, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(webLink.Name));
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
    }
}
