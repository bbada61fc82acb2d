/*
 * Renders one GPO port tile with the same rounded outline as the pin tile, a small label, and a
 * "PORT: index" caption. Data is cast to the shared GpoPort DTO on every render, and the label is
 * resolved during rendering rather than cached. Intercom ports show the name of the intercom found
 * by node and scene. When the node is empty or no intercom matches, the label span is left out
 * entirely. Other ports show the Node string directly.
 */
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Infinity.Client.Components.GpoPorts
{
    public class GpoPort : ItemBase, IDtoRenderer<Shared.Dtos.GpoPort>
    {
        [Inject]
        private DataService dataService { get; set; } = null!;

        public GpoPort()
        {
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Data != null)
            {
                // Cast on each render with no cache; a Data object of another type throws
                // InvalidCastException here.
                var gpoPort = (Shared.Dtos.GpoPort)Data;
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "text-dashboard-text relative");
                builder.OpenComponent<ItemIcon>(2);
                builder.AddComponentParameter(3, "IsSelected", IsSelected);
                builder.AddComponentParameter(4, "HideAccents", HideAccents);
                builder.AddComponentParameter(5, "AccentText", AccentText);
                builder.AddComponentParameter(6, "AccentBackgroundColour", AccentColour);
                builder.AddComponentParameter(7, "AccentTextColour", AccentTextColour);
                // Child fragment gives ItemIcon the same 90 by 50 rounded-rectangle path used by
                // the pin tile.
                builder.AddAttribute(8, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(9, "path");
                    content.AddAttribute(10, "d", "M84,50 L6,50 C3,50 0,48 0,45 L0,6 C0,3 3,0 6,0 L84,0 C87,0 90,3 90,6 L90,45 C90,48 87,50 84,50 Z");
                    content.CloseElement();
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(11, "\n\n        ");
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "flex flex-col items-center relative m-1");
                builder.AddAttribute(14, "style", "color: " + ForegroundColour + ";");
                // The two label branches use distinct sequence numbers, 15–17 and 18–20, so the
                // render-tree diff treats them as different elements when IsIntercom flips.
                if (gpoPort.IsIntercom)
                {
                    if (!string.IsNullOrEmpty(gpoPort.Node))
                    {
                        var intercom = dataService.Data.Intercoms.GetIntercom(gpoPort.Node, gpoPort.SceneId);
                        if (intercom != null)
                        {
                            builder.OpenElement(15, "span");
                            builder.AddAttribute(16, "class", "text-[8px]");
                            builder.AddContent(17, intercom.Name);
                            builder.CloseElement();
                        }
                    }
                }
                else
                {
                    builder.OpenElement(18, "span");
                    // The minimum height reserves label space even when Node is empty, keeping the
                    // caption in place; the intercom label span has no such minimum.
                    builder.AddAttribute(19, "class", "text-[8px] min-h-[15px]");
                    builder.AddContent(20, gpoPort.Node);
                    builder.CloseElement();
                }
                builder.OpenComponent<ScalingText>(21);
                builder.AddComponentParameter(22, "AllowLineBreak", false);
                // Index is shown exactly as stored, with no display offset, unlike the pin number
                // on the pin tile.
                builder.AddComponentParameter(23, "Text", $"PORT: {gpoPort.Index}");
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
    }
}
