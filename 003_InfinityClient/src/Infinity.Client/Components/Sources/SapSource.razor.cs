/*
 * Renders a SapSource DTO as a tile: a rounded-rectangle icon with status accents, and the source
 * name, falling back to its channel. UpdateAfterParametersSet picks the accent colour, text colour
 * and letter from the manual flag and the node state held in DataService, and BuildRenderTree
 * passes them to ItemIcon.
 */
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Infinity.Client.Components.Sources
{
    public class SapSource : ItemBase, IDtoRenderer<Infinity.Shared.Dtos.SapSource>
    {
        [Inject] private DataService dataService { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Data != null)
            {
                // Data is cast, not tested, so any non-null Data must be a SapSource DTO or this
                // line throws.
                var sapSource = (Infinity.Shared.Dtos.SapSource)Data;
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "text-dashboard-text");
                builder.OpenComponent<ItemIcon>(2);
                builder.AddComponentParameter(3, "IsSelected", IsSelected);
                builder.AddComponentParameter(4, "AccentText", AccentText);
                builder.AddComponentParameter(5, "HideAccents", HideAccents);
                builder.AddComponentParameter(6, "AccentBackgroundColour", AccentColour);
                builder.AddComponentParameter(7, "AccentTextColour", AccentTextColour);
                builder.AddAttribute(8, "ChildContent", (RenderFragment)(childBuilder =>
                {
                    childBuilder.OpenElement(9, "path");
                    childBuilder.AddAttribute(10, "d", "M84,50 L6,50 C3,50 0,48 0,45 L0,6 C0,3 3,0 6,0 L84,0 C87,0 90,3 90,6 L90,45 C90,48 87,50 84,50 Z");
                    childBuilder.CloseElement();
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(11, "\n        ");
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "flex flex-col items-center relative");
                builder.OpenComponent<ScalingText>(14);
                // Only a null Name falls back to the channel; an empty Name is shown as empty
                // text.
                builder.AddComponentParameter(15, "Text", sapSource.Name ?? sapSource.Channel.ToString());
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        public override void UpdateAfterParametersSet()
        {
            // Accents are cleared first so a tile whose source or node no longer qualifies drops
            // any accent set from earlier parameters.
            AccentColour = null;
            AccentTextColour = null;
            AccentText = null;

            // Accents are set only when Data is a Source whose non-empty Node is found in
            // DataService; in every other case the tile has none.
            var source = Data as Infinity.Shared.Dtos.Source;
            if (source != null)
            {
                var nodeId = string.IsNullOrEmpty(source.Node) ? null : source.Node;
                if (nodeId != null)
                {
                    var node = dataService.Data.Nodes.GetNode(nodeId);
                    if (node != null)
                    {
                        // A manual source gets the yellow "+" accent and returns at once, so node
                        // state is never considered for it.
                        if (source.IsManual)
                        {
                            AccentColour = "#E5E67E";
                            AccentTextColour = "black";
                            AccentText = "+";
                            return;
                        }

                        if (node.IsUnAuthorized) {
                            AccentColour = "Green";
                            AccentTextColour = "white";
                            AccentText = "A";
                        }

                        // Checked after the authorization test and overwriting its result, so
                        // offline wins: a node that is both unauthorized and offline shows the red
                        // "x", not the green "A".
                        if (!node.IsOnline) {
                            AccentColour = "#A5392E";
                            AccentTextColour = "white";
                            AccentText = "x";
                        }
                    }
                }
            }
        }
    }
}
