/*
 * Renders one GPO pin as a dashboard tile: an ItemIcon outline with a small host label above a
 * one-line "PORT: x PIN: y" caption. UpdateAfterParametersSet casts Data to the client-side pin
 * record and works out the host label, and BuildRenderTree draws nothing until that cast record
 * exists. Intercom pins take their label from the intercom's name, looked up by node id and scene.
 * All other pins show their raw node id. Pin numbers are shown one higher than stored.
 */
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Infinity.Client.Components.GpoPorts
{
    public class GpoPin : ItemBase, IDtoRenderer<Client.Services.GpoPin>
    {
        /// <summary>
        /// Cached cast of Data, assigned by UpdateAfterParametersSet; while it is null the tile
        /// renders nothing.
        /// </summary>
        Client.Services.GpoPin gpoPin;
        /// <summary>
        /// Label shown above the caption; an intercom lookup that finds nothing, or an empty node
        /// id, leaves whatever value it already held.
        /// </summary>
        string portHost;

        [Inject]
        private DataService dataService { get; set; } = null!;

        public GpoPin()
        {
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Both checks are needed because Data can be set before UpdateAfterParametersSet has
            // produced the cast record.
            if (Data != null && gpoPin != null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "text-dashboard-text relative h-full");
                builder.OpenComponent<ItemIcon>(2);
                builder.AddComponentParameter(3, "IsSelected", IsSelected);
                builder.AddComponentParameter(4, "HideAccents", HideAccents);
                builder.AddComponentParameter(5, "AccentText", AccentText);
                builder.AddComponentParameter(6, "AccentBackgroundColour", AccentColour);
                builder.AddComponentParameter(7, "AccentTextColour", AccentTextColour);
                // The child fragment supplies the SVG path that ItemIcon draws, a 90 by 50
                // rectangle with rounded corners.
                builder.AddAttribute(8, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(9, "path");
                    content.AddAttribute(10, "d", "M84,50 L6,50 C3,50 0,48 0,45 L0,6 C0,3 3,0 6,0 L84,0 C87,0 90,3 90,6 L90,45 C90,48 87,50 84,50 Z");
                    content.CloseElement();
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(11, "\n\n        ");
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "flex flex-col justify-center items-center h-full relative");
                // The item's foreground colour is applied inline so the label and caption follow
                // the tile's theme.
                builder.AddAttribute(14, "style", "color: " + ForegroundColour + ";");
                builder.OpenElement(15, "span");
                builder.AddAttribute(16, "class", "text-[8px] min-h-[15px]");
                builder.AddContent(17, portHost);
                builder.CloseElement();
                builder.AddMarkupContent(18, "\n            ");
                builder.OpenComponent<ScalingText>(19);
                builder.AddComponentParameter(20, "AllowLineBreak", false);
                // Port is shown as stored, but the pin goes through UIOffsetPin, so a stored pin 0
                // reads "PIN: 1".
                builder.AddComponentParameter(21, "Text", $"PORT: {gpoPin.Port} PIN: {UIOffsetPin(gpoPin.Pin)}");
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Adds one for display, so 0 becomes 1 and 7 becomes 8; null stays null and interpolates
        /// as empty text, giving "PIN: ".
        /// </summary>
        private int? UIOffsetPin(int? pin)
        {
            return pin.HasValue ? pin + 1 : null;
        }

        public override void UpdateAfterParametersSet()
        {
            if (Data != null)
            {
                gpoPin = (Client.Services.GpoPin)Data;

                if (gpoPin.IsIntercom)
                {
                    // Intercom lookup needs both the node id and the scene, so an empty node id
                    // skips it.
                    if (!string.IsNullOrEmpty(gpoPin.NodeId))
                    {
                        var intercom = dataService.Data.Intercoms.GetIntercom(gpoPin.NodeId, gpoPin.SceneId);
                        if (intercom != null)
                        {
                            portHost = intercom.Name;
                        }
                    }
                }
                else
                {
                    // Non-intercom pins show the node id string itself, not a looked-up node name.
                    portHost = gpoPin.NodeId;
                }
            }
        }
    }
}
