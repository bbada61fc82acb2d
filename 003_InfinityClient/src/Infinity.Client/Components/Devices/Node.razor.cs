/*
 * Draws a node device as a dashboard tile: an icon with an accent badge and the node's name, faded
 * when its IP is excluded. UpdateAfterParametersSet computes the badge from the node's status
 * flags, and BuildRenderTree passes it to ItemIcon on the next render.
 */
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Infinity.Client.Components.Devices
{
    public partial class Node : ItemBase, IDtoRenderer<Shared.Dtos.Node>
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Data == null)
                return;

            // Data must be a Node here. The direct cast throws on any other type, while a null
            // Data returns before any markup is written.
            Shared.Dtos.Node node = (Shared.Dtos.Node)Data;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "text-dashboard-text relative h-full");
            // Half opacity for IP-excluded nodes, written with the invariant culture so the value
            // uses a dot as the decimal separator.
            builder.AddAttribute(2, "style", "opacity:" + (node.IsIpExcluded ? 0.5 : 1d).ToString(System.Globalization.CultureInfo.InvariantCulture));
            builder.AddAttribute(3, "data-devicetype", "Node");

            builder.OpenComponent<ItemIcon>(4);
            builder.AddComponentParameter(5, "Class", "border-2 border-dashboard-background");
            builder.AddComponentParameter(6, "IsSelected", IsSelected);
            builder.AddComponentParameter(7, "AccentText", AccentText);
            builder.AddComponentParameter(8, "HideAccents", HideAccents);
            builder.AddComponentParameter(9, "AccentBackgroundColour", AccentColour);
            builder.AddComponentParameter(10, "AccentTextColour", AccentTextColour);
            builder.AddComponentParameter(11, "BackgroundColour", BackgroundColour);
            builder.AddComponentParameter(12, "ForegroundColour", ForegroundColour);
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(iconBuilder =>
            {
                iconBuilder.OpenElement(14, "path");
                iconBuilder.AddAttribute(15, "d", "M90,5.67v39a5.68,5.68,0,0,1-5.67,5.67H79.68V45.86h-5v4.47H70V45.86h-5v4.47H60.18V45.86h-5v4.47H50.07V45.86h-5v4.47H40.28V45.86h-5v4.47H30.38V45.86h-5v4.47H5.67A5.68,5.68,0,0,1,0,44.66v-39A5.68,5.68,0,0,1,5.67,0H25.42V4.47h5V0h4.95V4.47h5V0h4.84V4.47h5V0h5.15V4.47h5V0h4.88V4.47h5V0h4.71V4.47h5V0h4.65A5.68,5.68,0,0,1,90,5.67Z");
                iconBuilder.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "flex flex-col justify-center items-center  h-full relative");
            // The name takes ForegroundColour to match the icon.
            builder.AddAttribute(19, "style", "color: " + ForegroundColour + ";");
            builder.OpenComponent<ScalingText>(20);
            builder.AddComponentParameter(21, "Text", node.Name);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Badges depend only on the node's own flags; no scene selection is consulted.
        /// </summary>
        public override void UpdateAfterParametersSet()
        {
            // Cleared on each update so that a status which no longer holds leaves no old badge; a
            // non-Node Data ends with no badge.
            AccentColour = null;
            AccentTextColour = null;
            AccentText = null;
            Shared.Dtos.Node node = Data as Shared.Dtos.Node;
            if (node != null)
            {
                // Manual nodes never show the offline badge. Unauthorized ones get a green "+",
                // and the rest get the #E5E67E accent with no text, since AccentText stays null.
                if (node.IsManual)
                {
                    if (node.IsUnAuthorized)
                    {
                        AccentColour = "Green";
                        AccentTextColour = "white";
                        AccentText = "+";
                    }
                    else
                    {
                        AccentColour = "#E5E67E";
                        AccentTextColour = "black";
                    }
                }
                else
                {
                    if (!node.IsOnline)
                    {
                        AccentColour = "#A5392E";
                        AccentTextColour = "white";
                        AccentText = "x";
                    }

                    // Unauthorized is checked after offline and overwrites it, so a node that is
                    // both offline and unauthorized shows the green "A" rather than "x".
                    if (node.IsUnAuthorized)
                    {
                        AccentColour = "Green";
                        AccentTextColour = "white";
                        AccentText = "A";
                    }
                }
            }
        }
    }
}
