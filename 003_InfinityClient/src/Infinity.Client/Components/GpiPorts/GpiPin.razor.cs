/*
 * Renders one GPI pin as a tile: a rounded-rectangle icon carrying the selection and accent
 * settings, a small host label, and a scaled "PORT: p PIN: n" line. UpdateAfterParametersSet casts
 * Data to a Services.GpiPin and fills portHost, the state both methods share. An intercom pin
 * shows the name of the intercom found by its node id and scene, and any other pin shows its node
 * id as is. BuildRenderTree draws nothing until both Data and the cast pin are set.
 */
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;

namespace Infinity.Client.Components.GpiPorts
{
    public class GpiPin : ItemBase, IDtoRenderer<Infinity.Client.Services.GpiPin>
    {
        /// <summary>
        /// Set only by UpdateAfterParametersSet and null until then, which is why rendering checks
        /// it as well as Data.
        /// </summary>
        private Infinity.Client.Services.GpiPin gpiPin;
        private string portHost;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Both checks are needed: Data can be present before the cast has run, and the port
            // text dereferences gpiPin.
            if (Data is not null && gpiPin is not null)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "text-dashboard-text relative h-full");
                __builder.OpenComponent<ItemIcon>(2);
                __builder.AddComponentParameter(3, "IsSelected", IsSelected);
                __builder.AddComponentParameter(4, "HideAccents", HideAccents);
                __builder.AddComponentParameter(5, "AccentText", AccentText);
                __builder.AddComponentParameter(6, "AccentBackgroundColour", AccentColour);
                __builder.AddComponentParameter(7, "AccentTextColour", AccentTextColour);
                __builder.AddAttribute(8, "ChildContent", (RenderFragment)((__builder2) => {
                    __builder2.OpenElement(9, "path");
                    // A fixed 90 by 50 outline with rounded corners, the same shape the port tile
                    // uses.
                    __builder2.AddAttribute(10, "d", "M84,50 L6,50 C3,50 0,48 0,45 L0,6 C0,3 3,0 6,0 L84,0 C87,0 90,3 90,6 L90,45 C90,48 87,50 84,50 Z");
                    __builder2.CloseElement();
                }));
                __builder.CloseComponent();
                __builder.AddMarkupContent(11, "\n\n        ");
                __builder.OpenElement(12, "div");
                __builder.AddAttribute(13, "class", "flex flex-col justify-center items-center h-full relative");
                __builder.AddAttribute(14, "style", "color: " + ForegroundColour + ";");
                __builder.OpenElement(15, "span");
                // The minimum height keeps the port line in place when portHost is null or empty.
                __builder.AddAttribute(16, "class", "text-[8px] min-h-[15px]");
                __builder.AddContent(17, portHost);
                __builder.CloseElement();
                __builder.AddMarkupContent(18, "\n            ");
                __builder.OpenComponent<ScalingText>(19);
                __builder.AddComponentParameter(20, "AllowLineBreak", false);
                __builder.AddComponentParameter(21, "Text", $"PORT: {gpiPin.Port} PIN: {UIOffsetPin(gpiPin.Pin)}");
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }

        /// <summary>
        /// Turns the stored pin number into the one shown, so pin 0 appears as 1; a null pin stays
        /// null through the lifted addition and prints as nothing after "PIN: ".
        /// </summary>
        private int? UIOffsetPin(int? pin)
        {
            return pin + 1;
        }

        [Inject]
        private DataService dataService { get; set; }

        public override void UpdateAfterParametersSet()
        {
            if (Data is not null)
            {
                // Direct cast, so Data of any other type throws InvalidCastException here.
                gpiPin = (Infinity.Client.Services.GpiPin)Data;

                if (gpiPin.IsIntercom)
                {
                    if (!String.IsNullOrEmpty(gpiPin.NodeId))
                    {
                        // The lookup is given both the node id and the scene id of the pin.
                        Intercom intercom = dataService.Data.Intercoms.GetIntercom(gpiPin.NodeId, gpiPin.SceneId);

                        if (intercom is not null)
                        {
                            portHost = intercom.Name;
                        }
                    }
                }
                else
                {
                    // No name lookup on this path: the label is the raw node id.
                    portHost = gpiPin.NodeId;
                }
            }
        }
    }
}
