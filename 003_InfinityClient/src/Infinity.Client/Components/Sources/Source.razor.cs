/*
 * Renders a source tile: an icon with status accents, an optional link badge, the node or intercom
 * name in small text, and the source name. UpdateAfterParametersSet does the state work: it casts
 * Data and takes accent info from one of three paths, depending on whether the source is manual,
 * an intercom or node-backed. It stores the results in fields and inherited accent properties that
 * BuildRenderTree then reads. Node and intercom status accents appear only while StateService has
 * no selected scene, and temporary sources are dimmed with their accents hidden.
 */
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Infinity.Client.Components.Sources
{
    public class Source : ItemBase, IDtoRenderer<Infinity.Shared.Dtos.Source>
    {
        [Inject] private StateService stateService { get; set; }

        [Inject] private DataService dataService { get; set; }

        /// <summary>
        /// Render-time state filled by UpdateAfterParametersSet; BuildRenderTree does no lookups of
        /// its own.
        /// </summary>
        private string sourceName;
        private string nodeName;
        private bool isLink;
        
        /// <summary>
        /// Data cast to a Source; while null, nothing is rendered.
        /// </summary>
        private Infinity.Shared.Dtos.Source source;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (source != null)
            {
                builder.OpenElement(0, "div");
                // Temporary sources are drawn at half opacity.
                builder.AddAttribute(1, "class", "text-dashboard-text relative h-full " + (source.IsTemp ? "opacity-50" : string.Empty));
                builder.OpenComponent<ItemIcon>(2);
                builder.AddComponentParameter(3, "IsSelected", IsSelected);
                builder.AddComponentParameter(4, "AccentText", AccentText);
                builder.AddComponentParameter(5, "HideAccents", HideAccents);
                builder.AddComponentParameter(6, "AccentBackgroundColour", AccentColour);
                builder.AddComponentParameter(7, "AccentTextColour", AccentTextColour);
                builder.AddComponentParameter(8, "BackgroundColour", BackgroundColour);
                builder.AddComponentParameter(9, "ForegroundColour", ForegroundColour);
                builder.AddAttribute(10, "ChildContent", (RenderFragment)(childBuilder =>
                {
                    childBuilder.OpenElement(11, "path");
                    childBuilder.AddAttribute(12, "d", "M80.331,50.332 L5.67,50.332 C2.552,50.332,0,47.782,0,44.664 L0,5.668 C0,2.55,2.552,-0.001,5.67,-0.001 L81.331,-0.001 C84.449,-0.001,90,18.374,90,25.216 L90,24.663 C90,34.25,83.449,50.332,80.331,50.332 Z");
                    childBuilder.CloseElement();
                }));
                builder.CloseComponent();

                // The link badge is drawn only when an intercom lookup has set isLink.
                if (isLink)
                {
                    builder.OpenElement(13, "div");
                    builder.AddAttribute(14, "class", "absolute bottom-1 right-1");
                    builder.AddAttribute(15, "style", "margin-bottom: -8px; margin-right: -6px;");
                    builder.OpenElement(16, "svg");
                    builder.AddAttribute(17, "class", "h-5 w-5 text-white");
                    builder.AddAttribute(18, "fill", "none");
                    builder.AddAttribute(19, "viewBox", "0 0 24 24");
                    builder.OpenElement(20, "g");
                    builder.AddAttribute(21, "transform", "translate(1, 1) scale(0.25)");
                    builder.OpenElement(22, "g");
                    builder.OpenElement(23, "path");
                    builder.AddAttribute(24, "style", "fill:#ffffb3;");
                    builder.AddAttribute(25, "d", "M36,41c-3,0-7-1-9-4c-1-1-1-3,0-4 c1-1,3-1,4,0c1,1,3,2,5,2c2,0,4-1,5-2l8-8 c3-3,3-7,0-10c-3-3-7-3-10,0l-3,3c-1,1-3,1-4,0 c-1-1-1-3,0-4L34,12c5-5,13-5,18,0c5,5,5,13,0,18l-8,8 C42,40,39,41,36,41z");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(26, "\n                        ");
                    builder.OpenElement(27, "g");
                    builder.OpenElement(28, "path");
                    builder.AddAttribute(29, "style", "fill:#ffffb3;");
                    builder.AddAttribute(30, "d", "M21,56c-3,0-7-1-9-4c-5-5-5-13,0-18l8-8 c5-5,13-5,18,0c1,1,1,3,0,4c-1,1-3,1-4,0 c-3-3-7-3-10,0l-8,8c-3,3-3,7,0,10c1,1,3,2,5,2 c2,0,4-1,5-2l3-3c1-1,3-1,4,0c1,1,1,3,0,4L30,52 C28,54,24,56,21,56z");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "flex flex-col items-center relative h-full overflow-clip");
                builder.AddAttribute(33, "style", "color: " + ForegroundColour + ";");
                builder.OpenElement(34, "span");
                builder.AddAttribute(35, "class", "text-[8px] min-h-[6px]");
                // nodeName is null for manual sources and for sources whose node or intercom is
                // not found; the minimum height keeps this row in place so the name below does not
                // shift.
                builder.AddContent(36, nodeName);
                builder.CloseElement();
                builder.AddMarkupContent(37, "\n            ");
                builder.OpenComponent<ScalingText>(38);
                // Falls back to the multicast address when sourceName is null or empty.
                builder.AddComponentParameter(39, "Text", string.IsNullOrEmpty(sourceName) ? source.MulticastAddress : sourceName);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        public override void UpdateAfterParametersSet() {
            // If Data is not a Source, the method returns before touching names or accents, and
            // the render draws nothing because source is null.
            source = Data as Infinity.Shared.Dtos.Source;
            if(source == null) {
                return;
            }
            AccentInfo accentInfo = new();
            // Manual is tested before intercom, so a source flagged as both gets the manual
            // accent.
            if (source.IsManual) {
                accentInfo = GetManualInfo();
            }else if (source.IsIntercom) {
                accentInfo = GetIntercomInfo(source);
            }
            else
            {
                accentInfo = GetNodeInfo(source);
            }

            nodeName = accentInfo.NodeName;
            // Name is used whenever it is non-null; only a null Name falls back to the channel's
            // string form.
            sourceName = source.Name ?? source.Channel.ToString();
            AccentColour = accentInfo.AccentColour;
            AccentTextColour = accentInfo.AccentTextColour;
            // Manual and temporary sources always show "+", whatever the node or intercom state;
            // for a temporary, offline, node-backed source, the text is "+" but the colour stays
            // the red from GetNodeInfo.
            AccentText = GetAccentText(accentInfo.AccentText, source.IsManual, source.IsTemp);
            // Temporary sources pass HideAccents to ItemIcon.
            HideAccents = source.IsTemp;
        }

        /// <summary>
        /// Yellow "+" accent with no node name, used for every manual source.
        /// </summary>
        private AccentInfo GetManualInfo()
        {
            var info = new AccentInfo
            {
                AccentColour = "#E5E67E",
                AccentTextColour = "black",
                AccentText = "+"
            };

            return info;
        }

        private AccentInfo GetIntercomInfo(Infinity.Shared.Dtos.Source source)
        {
            // An empty Node, or no intercom found for Node and SceneId, yields empty info: no name
            // and no accent.
            if(string.IsNullOrEmpty(source.Node))
            {
                return new AccentInfo();
            }

            var intercom = dataService.Data.Intercoms.GetIntercom(source.Node, source.SceneId);
            if(intercom == null)
            {
                return new AccentInfo();
            }

            string accentColour = null;
            string accentTextColour = null;
            string accentText = null;

            // The only place isLink is assigned, taken from the matched intercom.
            isLink = intercom.IsLink;

            // Status accents are computed only while no scene is selected; with a scene selected,
            // the intercom name is still returned but without accents.
            if (stateService.SelectedScene == null)
            {
                // The first match wins in this order: unauthorized "A", invalid firmware "F",
                // offline "x", firmware updating "U"; an offline intercom with invalid firmware
                // therefore shows "F".
                if (intercom.IsUnAuthorized) {
                    accentColour = "Green";
                    accentTextColour = "white";
                    accentText = "A";
                } else if(!intercom.IsFirmwareValid) {
                    accentColour = "Orange";
                    accentTextColour = "white";
                    accentText = "F";
                } else if (!intercom.IsOnline) {
                    accentColour = "#A5392E";
                    accentTextColour = "white";
                    accentText = "x";
                } else if (intercom.IsFirmwareUpdating) {
                    accentColour = "Orange";
                    accentTextColour = "white";
                    accentText = "U";
                }
            }

            return new AccentInfo
            {
                NodeName = intercom.Name,
                AccentColour = accentColour,
                AccentTextColour = accentTextColour,
                AccentText = accentText
            };
        }

        private AccentInfo GetNodeInfo(Infinity.Shared.Dtos.Source source)
        {
            if(string.IsNullOrEmpty(source.Node)) {
                return new AccentInfo();
            }

            var node = dataService.Data.Nodes.GetNode(source.Node);
            if(node == null) {
                return new AccentInfo();
            }

            string accentColour = null;
            string accentTextColour = null;
            string accentText = null;
            // Offline is checked before unauthorized here, the reverse of the intercom order, so
            // an offline unauthorized node shows the red "x".
            if (stateService.SelectedScene == null)
            {
                if (!node.IsOnline) {
                    accentColour = "#A5392E";
                    accentTextColour = "white";
                    accentText = "x";
                }else if (node.IsUnAuthorized) {
                    accentColour = "Green";
                    accentTextColour = "white";
                    accentText = "A";
                } 
            }

            return new AccentInfo
            {
                NodeName = node.Name,
                AccentColour = accentColour,
                AccentTextColour = accentTextColour,
                AccentText = accentText
            };
        }

        /// <summary>
        /// Returns "+" for manual or temporary sources, otherwise the accent text from the node or
        /// intercom state, which may be null.
        /// </summary>
        private string GetAccentText(string existingAccentText, bool isManual, bool isTemp) {
            if(isManual || isTemp) {
                return "+";
            }

            return existingAccentText;
        }

        /// <summary>
        /// Result of the per-kind lookups; a default instance has every property null, meaning no
        /// node name and no accent.
        /// </summary>
        private class AccentInfo {
            public string NodeName { get; set; }
            public string AccentColour { get; set; }
            public string AccentTextColour { get; set; }
            public string AccentText { get; set; }
        }
    }
}
