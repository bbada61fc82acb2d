/*
 * Renders one destination as a dashboard tile. The tile shows an icon, an optional link badge, the
 * owning node's name, and the destination's name or, when it has none, its multicast address.
 * `UpdateAfterParametersSet` reads `Data` as a destination and picks accent colours and text.
 * Manual destinations get fixed accent values. Otherwise the linked intercom or node is looked up
 * through `DataService`, and its status sets the accent only while no scene is selected in
 * `StateService`. The render method then draws from the fields that update fills in, and it
 * outputs nothing if `Data` was not a destination.
 */
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Infinity.Client.Components.Destinations
{
    public class Destination : ItemBase, IDtoRenderer<Shared.Dtos.Destination>
    {
        private string destinationName;

        private string nodeName;

        private Shared.Dtos.Destination destination;

        [Inject]
        private StateService stateService { get; set; }

        [Inject]
        private DataService dataService { get; set; }

        private bool isLink = false;

        /// <summary>
        /// Nothing is rendered until UpdateAfterParametersSet has set destination.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (destination == null)
            {
                return;
            }

            builder.OpenElement(0, "div");
            // Temporary destinations are drawn at half opacity.
            builder.AddAttribute(1, "class", "text-dashboard-text relative h-full w-full " + (destination.IsTemp ? "opacity-50" : string.Empty));

            builder.OpenComponent<ItemIcon>(2);
            builder.AddComponentParameter(3, "IsSelected", IsSelected);
            builder.AddComponentParameter(4, "AccentText", AccentText);
            builder.AddComponentParameter(5, "HideAccents", HideAccents);
            builder.AddComponentParameter(6, "AccentBackgroundColour", AccentColour);
            builder.AddComponentParameter(7, "AccentTextColour", AccentTextColour);
            builder.AddComponentParameter(8, "BackgroundColour", BackgroundColour);
            builder.AddComponentParameter(9, "ForegroundColour", ForegroundColour);
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(iconBuilder =>
            {
                iconBuilder.OpenElement(11, "path");
                iconBuilder.AddAttribute(12, "d", "M82,50 L2,50 C-3,49,5,47,7,25 L7,24 C4,3,-3,2,2,0 L82,0 C85,0,88,3,88,6 L88,45 C88,48,85,50,82,50 Z");
                iconBuilder.CloseElement();
            }));
            builder.CloseComponent();

            // isLink is set only in GetIntercomInfo, after a matching intercom is found.
            if (isLink)
            {
                // link symbol
                builder.AddMarkupContent(13,
                    "<div class=\"absolute bottom-1 right-1\" style=\"margin-bottom: -8px; margin-right: -6px;\">" +
                    "<svg class=\"h-5 w-5 text-white\" fill=\"none\" viewBox=\"0 0 24 24\">" +
                    "<g transform=\"translate(1, 1) scale(0.25)\">" +
                    "<g><path style=\"fill:#ffffb3;\" d=\"M36,41c-3,0-7-1-9-4c-1-1-1-3,0-4 c1-1,3-1,4,0c1,1,3,2,5,2c2,0,4-1,5-2l8-8 c3-3,3-7,0-10c-3-3-7-3-10,0l-3,3c-1,1-3,1-4,0 c-1-1-1-3,0-4L34,12c5-5,13-5,18,0c5,5,5,13,0,18l-8,8 C42,40,39,41,36,41z\"></path></g>\n                        " +
                    "<g><path style=\"fill:#ffffb3;\" d=\"M21,56c-3,0-7-1-9-4c-5-5-5-13,0-18l8-8 c5-5,13-5,18,0c1,1,1,3,0,4c-1,1-3,1-4,0 c-3-3-7-3-10,0l-8,8c-3,3-3,7,0,10c1,1,3,2,5,2 c2,0,4-1,5-2l3-3c1-1,3-1,4,0c1,1,1,3,0,4L30,52 C28,54,24,56,21,56z\"></path></g>" +
                    "</g></svg></div>");
            }

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "flex flex-col items-center relative h-full overflow-clip");
            builder.AddAttribute(33, "style", "color: " + ForegroundColour + ";");
            builder.OpenElement(34, "span");
            builder.AddAttribute(35, "class", "text-[8px] min-h-[6px]");
            builder.AddContent(36, nodeName);
            builder.CloseElement();
            builder.AddMarkupContent(37, "\n            ");
            builder.OpenComponent<ScalingText>(38);
            // When Channel is null and there is no name, destinationName is the empty string from
            // the nullable's ToString, so the multicast address is shown instead.
            builder.AddComponentParameter(39, "Text", string.IsNullOrEmpty(destinationName) ? destination.MulticastAddress : destinationName);
            builder.CloseComponent();
            // Manual tiles also show the address in small text under the name.
            if (destination.IsManual)
            {
                builder.OpenElement(40, "label");
                builder.AddAttribute(41, "class", "!text-[8px] relative -translate-y-[5px]");
                builder.AddContent(42, destination.MulticastAddress);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Chooses the accent source in a fixed order: manual first, then intercom, then ordinary
        /// node.
        /// </summary>
        public override void UpdateAfterParametersSet()
        {
            destination = Data as Shared.Dtos.Destination;
            if (destination == null)
            {
                return;
            }

            var accentInfo = destination.IsManual ?
                GetManualInfo() :
                destination.IsIntercom ? 
                    GetIntercomInfo(destination) : 
                    GetNodeInfo(destination);
            
            nodeName = accentInfo.NodeName;
            // Falls back to the channel number when Name is null; an empty Name is kept as is and
            // causes the address fallback at render.
            destinationName = destination.Name ?? destination.Channel.ToString();
            AccentColour = accentInfo.AccentColour;
            AccentTextColour = accentInfo.AccentTextColour;
            // Manual and temporary destinations always show "+", whatever the status accent was.
            AccentText = GetAccentText(accentInfo.AccentText, destination.IsManual, destination.IsTemp);
            // Temporary tiles hide accents altogether, even though AccentText is still set.
            HideAccents = destination.IsTemp;
        }

        private AccentInfo GetManualInfo()
        {
            return new AccentInfo()
            {
                AccentColour = "#E5E67E",
                AccentTextColour = "black",
                AccentText = "+",

            };
        }

        /// <summary>
        /// A missing node id or an unknown intercom returns an empty AccentInfo, so there is no
        /// node name and no accent.
        /// </summary>
        private AccentInfo GetIntercomInfo(Shared.Dtos.Destination destination)
        {
            if (string.IsNullOrEmpty(destination.Node))
            {
                return new AccentInfo();
            }

            var intercom = dataService.Data.Intercoms.GetIntercom(destination.Node, destination.SceneId);
            if (intercom == null)
            {
                return new AccentInfo();
            }

            // has a node, check its status
            string accentColour = null;
            string accentTextColour = null;
            string accentText = null;

            isLink = intercom.IsLink; // intercom has been link, show link symbol

            // Status accents apply only when no scene is selected; with a scene selected the tile
            // shows just the intercom name.
            if (stateService.SelectedScene == null) // not scene filtering
            {
                // Checks run in priority order, so only the first failing state is shown:
                // unauthorized "A", then invalid firmware "F", then offline "x", then updating
                // "U".
                if (intercom.IsUnAuthorized) // intercom is not authorized
                {
                    accentColour = "Green";
                    accentTextColour = "white";
                    accentText = "A";
                }
                else if (!intercom.IsFirmwareValid) // firmware is not valid
                {
                    accentColour = "Orange";
                    accentTextColour = "white";
                    accentText = "F";
                }
                else if (!intercom.IsOnline) // node is offline
                {
                    accentColour = "#A5392E";
                    accentTextColour = "white";
                    accentText = "x";
                }
                else if (intercom.IsFirmwareUpdating) // firmware is updating
                {
                    accentColour = "Orange";
                    accentTextColour = "white";
                    accentText = "U";
                }
            }

            return new AccentInfo()
            {
                NodeName = intercom.Name,
                AccentColour = accentColour,
                AccentTextColour = accentTextColour,
                AccentText = accentText,
            };
        }

        /// <summary>
        /// Same lookup as for intercoms, but through the node list and without a scene id.
        /// </summary>
        private AccentInfo GetNodeInfo(Shared.Dtos.Destination destination)
        {
            if (string.IsNullOrEmpty(destination.Node))
            {
                return new AccentInfo();
            }

            var node = dataService.Data.Nodes.GetNode(destination.Node);
            if (node == null)
            {
                return new AccentInfo();
            }

            // has a node, check its status
            string accentColour = null;
            string accentTextColour = null;
            string accentText = null;
            if (stateService.SelectedScene == null) // not scene filtering
            {
                // The order differs from intercoms: here offline "x" wins over unauthorized "A".
                if (!node.IsOnline) // node is offline
                {
                    accentColour = "#A5392E";
                    accentTextColour = "white";
                    accentText = "x";
                }
                else if (node.IsUnAuthorized) // node is not authorized
                {
                    accentColour = "Green";
                    accentTextColour = "white";
                    accentText = "A";
                }
            }

            return new AccentInfo()
            {
                NodeName = node.Name,
                AccentColour = accentColour,
                AccentTextColour = accentTextColour,
                AccentText = accentText,
            };
        }

        private string GetAccentText(string existingAccentText, bool isManual, bool isTemp)
        {
            if (isManual || isTemp)
            {
                return "+";
            }
            return existingAccentText;
        }

        /// <summary>
        /// Display values for one tile; any property left null means that accent is not set.
        /// </summary>
        private class AccentInfo
        {
            public string NodeName { get; set; }

            public string AccentColour { get; set; }

            public string AccentTextColour { get; set; }

            public string AccentText { get; set; }
        }
    }
}
