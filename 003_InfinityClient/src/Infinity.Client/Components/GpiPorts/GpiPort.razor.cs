/*
 * Renders one GPI port as a tile with the same icon outline as the pin tile, a small host label
 * and a scaled "PORT: index" line. All the work happens during rendering. Each render casts Data
 * to the shared GpiPort DTO and, for an intercom port, looks the intercom up through the injected
 * DataService by node and scene.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Client.Services;

namespace Infinity.Client.Components.GpiPorts
{
    public class GpiPort : ItemBase, IDtoRenderer<Infinity.Shared.Dtos.GpiPort>
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (Data is not null)
            {
                // Cast on every render; Data of another type throws InvalidCastException.
                Infinity.Shared.Dtos.GpiPort gpiPort = (Infinity.Shared.Dtos.GpiPort)Data;

                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "text-dashboard-text relative");
                __builder.OpenComponent<ItemIcon>(2);
                __builder.AddComponentParameter(3, "IsSelected", IsSelected);
                __builder.AddComponentParameter(4, "HideAccents", HideAccents);
                __builder.AddComponentParameter(5, "AccentText", AccentText);
                __builder.AddComponentParameter(6, "AccentBackgroundColour", AccentColour);
                __builder.AddComponentParameter(7, "AccentTextColour", AccentTextColour);
                __builder.AddAttribute(8, "ChildContent", (RenderFragment)((__builder2) => {
                    __builder2.OpenElement(9, "path");
                    __builder2.AddAttribute(10, "d", "M84,50 L6,50 C3,50 0,48 0,45 L0,6 C0,3 3,0 6,0 L84,0 C87,0 90,3 90,6 L90,45 C90,48 87,50 84,50 Z");
                    __builder2.CloseElement();
                }));
                __builder.CloseComponent();
                __builder.AddMarkupContent(11, "\n\n        ");
                __builder.OpenElement(12, "div");
                __builder.AddAttribute(13, "class", "flex flex-col items-center relative m-1");
                __builder.AddAttribute(14, "style", "color: " + this.ForegroundColour + ";");
                // An intercom port gets a label only when its node is non-empty and the intercom
                // is found. Otherwise no span is emitted at all, so unlike the other branch no
                // minimum height is reserved above the port line.
                if (gpiPort.IsIntercom)
                {
                    if (!String.IsNullOrEmpty(gpiPort.Node))
                    {
                        Intercom intercom = this.dataService.Data.Intercoms.GetIntercom(gpiPort.Node, gpiPort.SceneId);
                        if (intercom is not null)
                        {
                            __builder.OpenElement(15, "span");
                            __builder.AddAttribute(16, "class", "text-[8px]");
                            __builder.AddContent(17, intercom.Name);
                            __builder.CloseElement();
                        }
                    }
                }
                else
                {
                    // Non-intercom ports show the node string itself; min-h keeps the port line at
                    // the same height when that string is empty.
                    __builder.OpenElement(18, "span");
                    __builder.AddAttribute(19, "class", "text-[8px] min-h-[15px]");
                    __builder.AddContent(20, gpiPort.Node);
                    __builder.CloseElement();
                }
                __builder.OpenComponent<ScalingText>(21);
                __builder.AddComponentParameter(22, "AllowLineBreak", (bool)false);
                // Index is shown as stored, without the +1 offset the pin tile applies to pin
                // numbers.
                __builder.AddComponentParameter(23, "Text", (string)($"PORT: {gpiPort.Index}"));
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }

        [Inject]
        private DataService dataService { get; set; }
    }
}
