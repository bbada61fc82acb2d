/*
 * Builds a bordered card for one Renderer by writing the Blazor render tree by hand: an ID label
 * on the top border, a SAP on/off badge in the corner, a list of destinations, and the renderer's
 * control units grouped under a heading per type. Every ID stored on the Renderer is resolved
 * against the injected DataService's data through small private lookup helpers, once per ID on
 * every render. A resolved object is passed to its own component as the Data parameter, and
 * control units also pass their foreground and background colours. An ID that does not resolve
 * still shows up, as grey "Unknown … (ID: x)" text. The destination and control unit sections are
 * left out entirely when their collections are null or empty.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Infinity.Shared.Dtos;
using Infinity.Client.Services;
using DestinationComponent = Infinity.Client.Components.Destinations.Destination;
using GroupComponent = Infinity.Client.Components.Groups.Group;
using PartyLineComponent = Infinity.Client.Components.PartyLines.PartyLine;
using IfbComponent = Infinity.Client.Components.Ifbs.Ifb;
using VirtualPortComponent = Infinity.Client.Components.VirtualPorts.VirtualPort;

namespace Infinity.Client.Components.Renderers;

/// <summary>
/// Standardized card component for displaying RendererCU data object configurations.
/// </summary>
public class RendererCard : ComponentBase
{
    // -----------------------------------------------------------------
    // Parameters
    // -----------------------------------------------------------------
    
    /// <summary>
    /// The Renderer object to display.
    /// </summary>
    [Parameter]
    public Renderer Renderer { get; set; } = null!;
    
    /// <summary>
    /// DataService for resolving references, injected via dependency injection.
    /// </summary>
    [Inject] 
    private DataService dataService { get; set; } = null!;

    // -----------------------------------------------------------------
    // Rendering
    // -----------------------------------------------------------------

    /// <summary>
    /// Builds the card: ID header, SAP badge, destinations and the control units grouped by type.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The integer passed with each builder call is a sequence number that Blazor's diffing
        // uses to match nodes between renders. Each number belongs to one source position, so loop
        // iterations reuse the same numbers. Keep them unique and constant when editing. The
        // relative positioning here anchors the absolutely positioned ID label and SAP badge to
        // this card.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "border border-gray-600 rounded p-4 mr-1 mt-2 relative");

        builder.OpenElement(2, "div");
        // The negative Y translation lifts the ID label so it sits on the card's top border.
        builder.AddAttribute(3, "class", "absolute top-0 left-5 text-xs text-gray-300 font-medium -translate-y-[8px]");
        builder.AddMarkupContent(4, "\n        ID: ");
        // Renderer is dereferenced without a null check, so the parameter must be set before the
        // first render. The cast to DataObjectBase is what exposes Id.
        builder.AddContent(5, ((DataObjectBase)Renderer).Id);
        builder.CloseElement();
        builder.AddMarkupContent(6, "\n    ");

        // SAP badge
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "absolute top-2 right-2");
        // Exactly one of the two badge markups (sequence 9 or 10) is emitted inside the same
        // wrapper div.
        if (Renderer.SapEnabled)
        {
            builder.AddMarkupContent(9, "<span class=\"px-3 py-1 text-xs font-semibold rounded-full bg-green-800 text-green-100\">\n                SAP Enabled\n            </span>");
        }
        else
        {
            builder.AddMarkupContent(10, "<span class=\"px-3 py-1 text-xs font-semibold rounded-full bg-red-800 text-red-100\">\n                SAP Disabled\n            </span>");
        }
        builder.CloseElement();

        // Destinations
        if (Renderer.Destinations != null && Renderer.Destinations.Any())
        {
            // This section and its heading only appear when Destinations is non-null and holds at
            // least one ID.
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "mb-1");
            builder.AddMarkupContent(13, "<h4 class=\"text-sm text-gray-400\">Destinations</h4>\n            ");
            builder.OpenElement(14, "ul");
            builder.AddAttribute(15, "class", "mt-1 space-y-1");

            // IDs are shown in list order. A duplicate ID produces a duplicate entry because
            // nothing here deduplicates.
            foreach (var destinationId in Renderer.Destinations)
            {
                var destination = GetDestination(destinationId);
                // A null result means the lookup found nothing. That case falls through to the
                // fallback list item, so the entry is still visible.
                if (destination is not null)
                {
                    builder.OpenElement(16, "li");
                    builder.AddAttribute(17, "class", "text-sm text-gray-300");
                    builder.OpenElement(18, "div");
                    // This fixed 90×50 box matches the size of the control unit tiles further
                    // down.
                    builder.AddAttribute(19, "class", "w-[90px] h-[50px]");
                    builder.OpenComponent<DestinationComponent>(20);
                    // The destination is passed as IDataObject under the parameter name "Data",
                    // which must match the child component's parameter name.
                    builder.AddComponentParameter(21, "Data", (IDataObject)destination);
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(22, "li");
                    builder.AddAttribute(23, "class", "text-sm text-gray-400");
                    // The raw ID is included in the text so that a dangling reference can be
                    // traced back to its source.
                    builder.AddMarkupContent(24, "\n                            Unknown Destination (ID: ");
                    builder.AddContent(25, destinationId);
                    builder.AddMarkupContent(26, ")\n                        ");
                    builder.CloseElement();
                }
            }

            // This closes the ul first and then the section div. The order must mirror the opens
            // at 72 and 75.
            builder.CloseElement();
            builder.CloseElement();
        }

        // Control units, grouped by type
        if (Renderer.CuList != null && Renderer.CuList.Any())
        {
            // This is the container for all control unit type sections. The sections appear in the
            // enumeration order of CuList.
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "mt-4");

            foreach (KeyValuePair<RendererCUTypes, List<string>> entry in Renderer.CuList)
            {
                var cuType = entry.Key;
                var ids = entry.Value;
                // A type whose ID list is null or empty is skipped completely, heading included.
                // For example, {Group: [], Ifb: ["a"]} renders only an "Ifb" section with one
                // tile.
                if (ids == null || !ids.Any())
                    continue;

                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "h-auto");
                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "text-sm text-gray-400");
                // The section heading is the enum member's name exactly as ToString returns it.
                builder.AddContent(33, cuType.ToString());
                builder.CloseElement();
                builder.AddMarkupContent(34, "\n                        ");
                builder.OpenElement(35, "div");
                // The tiles for one type are laid out in a single horizontal row with spacing
                // between them.
                builder.AddAttribute(36, "class", "flex flex-row items-center w-full text-sm h-auto space-x-2");

                foreach (var id in ids)
                {
                    // Every ID gets a grey 90×50 tile whether or not it resolves, so the row
                    // length always equals the number of IDs.
                    builder.OpenElement(37, "div");
                    builder.AddAttribute(38, "class", "flex items-center justify-center w-[90px] h-[50px] bg-gray-700");

                    // The enum key decides which collection the ID is looked up in and which
                    // component renders it. The same ID string can therefore mean different
                    // objects under different types.
                    switch (cuType)
                    {
                        case RendererCUTypes.Group:
                            var group = GetGroup(id);
                            if (group is not null)
                            {
                                builder.OpenComponent<GroupComponent>(39);
                                builder.AddComponentParameter(40, "Data", (IDataObject)group);
                                // The colours are read from the resolved group and passed as
                                // separate parameters alongside Data.
                                builder.AddComponentParameter(41, "ForegroundColour", group.ForegroundColour);
                                builder.AddComponentParameter(42, "BackgroundColour", group.BackgroundColour);
                                builder.CloseComponent();
                            }
                            else
                            {
                                builder.OpenElement(43, "span");
                                builder.AddAttribute(44, "class", "text-gray-400");
                                // The fallback text is built from three content nodes around the
                                // ID rather than one formatted string.
                                builder.AddContent(45, "Unknown Group (ID: ");
                                builder.AddContent(46, id);
                                builder.AddContent(47, ")");
                                builder.CloseElement();
                            }
                            break;

                        case RendererCUTypes.PartyLine:
                            var partyLine = GetParty(id);
                            if (partyLine is not null)
                            {
                                builder.OpenComponent<PartyLineComponent>(48);
                                // This branch mirrors the Group case, with the party line lookup
                                // and component.
                                builder.AddComponentParameter(49, "Data", (IDataObject)partyLine);
                                builder.AddComponentParameter(50, "ForegroundColour", partyLine.ForegroundColour);
                                builder.AddComponentParameter(51, "BackgroundColour", partyLine.BackgroundColour);
                                builder.CloseComponent();
                            }
                            else
                            {
                                builder.OpenElement(52, "span");
                                builder.AddAttribute(53, "class", "text-gray-400");
                                builder.AddContent(54, "Unknown PartyLine (ID: ");
                                builder.AddContent(55, id);
                                builder.AddContent(56, ")");
                                builder.CloseElement();
                            }
                            break;

                        case RendererCUTypes.Ifb:
                            var ifb = GetIfb(id);
                            if (ifb is not null)
                            {
                                builder.OpenComponent<IfbComponent>(57);
                                // This branch mirrors the Group case, with the IFB lookup and
                                // component.
                                builder.AddComponentParameter(58, "Data", (IDataObject)ifb);
                                builder.AddComponentParameter(59, "ForegroundColour", ifb.ForegroundColour);
                                builder.AddComponentParameter(60, "BackgroundColour", ifb.BackgroundColour);
                                builder.CloseComponent();
                            }
                            else
                            {
                                builder.OpenElement(61, "span");
                                builder.AddAttribute(62, "class", "text-gray-400");
                                builder.AddContent(63, "Unknown IFB (ID: ");
                                builder.AddContent(64, id);
                                builder.AddContent(65, ")");
                                builder.CloseElement();
                            }
                            break;

                        case RendererCUTypes.VirtualPort:
                            var virtualPort = GetVirtualPort(id);
                            if (virtualPort is not null)
                            {
                                builder.OpenComponent<VirtualPortComponent>(66);
                                // This branch mirrors the Group case, with the virtual port lookup
                                // and component.
                                builder.AddComponentParameter(67, "Data", (IDataObject)virtualPort);
                                builder.AddComponentParameter(68, "ForegroundColour", virtualPort.ForegroundColour);
                                builder.AddComponentParameter(69, "BackgroundColour", virtualPort.BackgroundColour);
                                builder.CloseComponent();
                            }
                            else
                            {
                                builder.OpenElement(70, "span");
                                builder.AddAttribute(71, "class", "text-gray-400");
                                builder.AddContent(72, "Unknown VirtualPort (ID: ");
                                builder.AddContent(73, id);
                                builder.AddContent(74, ")");
                                builder.CloseElement();
                            }
                            break;

                        // Any enum value not handled above gets no lookup at all. It only shows
                        // "N/A" with the ID.
                        default:
                            builder.OpenElement(75, "span");
                            builder.AddAttribute(76, "class", "text-gray-400");
                            builder.AddContent(77, "N/A (ID: ");
                            builder.AddContent(78, id);
                            builder.AddContent(79, ")");
                            builder.CloseElement();
                            break;
                    }

                    // This closes the tile div opened at 133. The switch body must leave exactly
                    // that element open.
                    builder.CloseElement();
                }

                // This closes the tile row opened at 128 and then the type section opened at 121.
                builder.CloseElement();
                builder.CloseElement();
            }

            // This closes the control unit container opened at 111.
            builder.CloseElement();
        }

        // This closes the outer card div opened at 46. Every branch above must balance its own
        // opens before this point.
        builder.CloseElement();
    }
    
    /// <summary>
    /// Gets a destination by its ID reference from the installation data.
    /// </summary>
    /// <param name="id">The destination ID to look up.</param>
    /// <returns>The destination object or null if not found.</returns>
    private Destination? GetDestination(string id)
    {
        // The data is read through dataService.Data at call time with no caching here, so each
        // render shows the service's current data. The second argument is always passed as null.
        return dataService.Data.Destinations.GetDestination(id, null);
    }
    
    /// <summary>
    /// Gets a group by its ID reference from the installation data.
    /// </summary>
    /// <param name="id">The group ID to look up.</param>
    /// <returns>The group object or null if not found.</returns>
    private Group? GetGroup(string id)
    {
        // This follows the same pattern as GetDestination, against the Groups collection, once per
        // group ID per render.
        return dataService.Data.Groups.GetGroup(id, null);
    }
    
    /// <summary>
    /// Gets a party line by its ID reference from the installation data.
    /// </summary>
    /// <param name="id">The party line ID to look up.</param>
    /// <returns>The party line object or null if not found.</returns>
    private PartyLine? GetParty(string id)
    {
        // This delegates to GetPartyLine on the PartyLines collection, again with null as the
        // second argument.
        return dataService.Data.PartyLines.GetPartyLine(id, null);
    }
    
    /// <summary>
    /// Gets an IFB by its ID reference from the installation data.
    /// </summary>
    /// <param name="id">The IFB ID to look up.</param>
    /// <returns>The IFB object or null if not found.</returns>
    private Ifb? GetIfb(string id)
    {
        // This follows the same pattern, against the Ifbs collection, and is called only from the
        // Ifb case of the switch.
        return dataService.Data.Ifbs.GetIfb(id, null);
    }
    
    /// <summary>
    /// Gets a virtual port by its ID reference from the installation data.
    /// </summary>
    /// <param name="id">The virtual port ID to look up.</param>
    /// <returns>The virtual port object or null if not found.</returns>
    private VirtualPort? GetVirtualPort(string id)
    {
        // This follows the same pattern, against the VirtualPorts collection, and is called only
        // from the VirtualPort case of the switch.
        return dataService.Data.VirtualPorts.GetVirtualPort(id, null);
    }
}
