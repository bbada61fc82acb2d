/*
 * Draws one firmware item as a tile. The tile is an ItemIcon that uses the selection, accent and
 * colour settings inherited from ItemBase, with the firmware version written in scaling text on
 * top. The icon outline depends on IsBeltpack. Non-beltpack firmware gets a 90 by 50 rectangle
 * with rounded corners. Beltpack firmware gets a 90 by 50 shape whose straight sides rise to y=16
 * and then curve into a domed top. When Data is null the component renders nothing.
 */
using Infinity.Shared.Dtos;

using Microsoft.AspNetCore.Components;

namespace Infinity.Client.Components.Firmware
{
    public class Firmware : ItemBase, IDtoRenderer<Shared.Dtos.Firmware>
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (Data is not null)
            {
                // The cast requires Data to be a Firmware DTO. Any other IDataObject throws
                // InvalidCastException while rendering.
                var firmware = (Shared.Dtos.Firmware)Data;
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "text-dashboard-text relative h-full");
                __builder.OpenComponent<ItemIcon>(2);
                __builder.AddComponentParameter(3, "IsSelected", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(IsSelected));
                __builder.AddComponentParameter(4, "AccentText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(AccentText));
                __builder.AddComponentParameter(5, "HideAccents", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(HideAccents));
                __builder.AddComponentParameter(6, "AccentBackgroundColour", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(AccentColour));
                __builder.AddComponentParameter(7, "AccentTextColour", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(AccentTextColour));
                __builder.AddComponentParameter(8, "BackgroundColour", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(BackgroundColour));
                __builder.AddComponentParameter(9, "ForegroundColour", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(ForegroundColour));
                __builder.AddAttribute(10, "ChildContent", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.RenderFragment>((__builder2) =>
                {
                    // Only one of the two paths is emitted per render, chosen by the IsBeltpack
                    // flag.
                    if (!firmware.IsBeltpack)
                    {
                        __builder2.OpenElement(11, "path");
                        __builder2.AddAttribute(12, "d", "M84,50 L6,50 C3,50 0,48 0,45 L0,6 C0,3 3,0 6,0 L84,0 C87,0 90,3 90,6 L90,45 C90,48 87,50 84,50 Z");
                        __builder2.CloseElement();
                    }
                    else
                    {
                        __builder2.OpenElement(13, "path");
                        __builder2.AddAttribute(14, "d", "M83,50 L7,50 C3,50,0,47,0,43 L0,16 C0,9,14,0,44,0 L46,0 C77,0,90,8,90,16 L90,43 C90,47,87,50,83,50 Z");
                        __builder2.CloseElement();
                    }

                }));
                __builder.CloseComponent();
                __builder.AddMarkupContent(15, "\n\n        ");
                __builder.OpenElement(16, "div");
                __builder.AddAttribute(17, "class", "flex flex-col justify-center items-center  h-full relative");
                // The version text takes the same ForegroundColour that is passed to the icon.
                __builder.AddAttribute(18, "style", "color: " + ForegroundColour + ";");
                __builder.OpenComponent<ScalingText>(19);
                // ScalingText receives the version string, which is the only text shown on the
                // tile.
                __builder.AddComponentParameter(20, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>((firmware).Version));
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
    }
}
