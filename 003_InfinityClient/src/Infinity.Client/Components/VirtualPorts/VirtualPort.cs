/*
 * Draws one virtual port as a dashboard item: an outlined icon, a small "VP" caption and the
 * port's name scaled to fit. Selection, accent and colour values come from ItemBase members and
 * are passed to ItemIcon. This class supplies only the outline path and the text. Nothing is
 * rendered while Data is null.
 */
using System;
using System.Linq.Expressions;
using Infinity.Client.Components.Dialogs;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;

namespace Infinity.Client.Components.VirtualPorts {
    public class VirtualPort : ItemBase, IDtoRenderer<Infinity.Shared.Dtos.VirtualPort> {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Data is cast to the VirtualPort DTO, so any other runtime type throws
            // InvalidCastException during render.
            if(this.Data != null) { var port = (Infinity.Shared.Dtos.VirtualPort)this.Data;
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "text-dashboard-text relative h-full w-full");
            // The data-type and data-id attributes tag the outer element with the item kind and
            // its Id.
            __builder.AddAttribute(2, "data-type", "VirtualPort");
            __builder.AddAttribute(3, "data-id", Data.Id);
            __builder.OpenComponent<ItemIcon>(4);
            // Selection, accent and colour values are forwarded unchanged to ItemIcon, which
            // handles how they look.
            __builder.AddComponentParameter(5, "IsSelected", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(this.IsSelected)
);
            __builder.AddComponentParameter(6, "AccentText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(this.AccentText)
);
            __builder.AddComponentParameter(7, "HideAccents", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(this.HideAccents)
);
            __builder.AddComponentParameter(8, "AccentBackgroundColour", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(this.AccentColour)
);
            __builder.AddComponentParameter(9, "AccentTextColour", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(this.AccentTextColour)
);
            __builder.AddComponentParameter(10, "BackgroundColour", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(this.BackgroundColour)
);
            __builder.AddComponentParameter(11, "ForegroundColour", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(this.ForegroundColour)
);
            __builder.AddAttribute(12, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenElement(13, "path");
                // The outline spans x 0 to 90 and y 0 to 50. It has straight top and bottom edges
                // from x 10 to 80, joined by curved ends on both sides.
                __builder2.AddAttribute(14, "d", "M80,50 L10,50 C7,50,0,32,0,26 L0,25 C0,17,7,0,10,0 L80,0 C83,0,90,18,90,25 L90,25 C90,34,83,50,80,50 Z");
                __builder2.CloseElement();
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(15, "\r\n\r\n        ");
            __builder.OpenElement(16, "div");
            __builder.AddAttribute(17, "class", "flex flex-col items-center relative h-full overflow-clip");
            // The same ForegroundColour passed to the icon also colours the caption and name, so
            // text and outline match.
            __builder.AddAttribute(18, "style", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>($"color: {(ForegroundColour)};"));
            __builder.AddMarkupContent(19, "<span class=\"text-[8px] min-h-[6px]\">VP</span>\r\n                ");
            __builder.OpenComponent<ScalingText>(20);
            // Name is read through a cast to DataObjectBase, the type that provides the Name shown
            // under the caption.
            __builder.AddComponentParameter(21, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(((Infinity.Shared.Dtos.DataObjectBase)(port)).Name)
);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            }

        }
    }
}
