/*
 * Lays out the zones view with the zone list on the left 40 percent. On the right, a top panel of
 * potential members sits above a bottom panel for editing the selected zones' members. The bottom
 * panel is swapped for a notice whenever any selected zone has the Id "ALL". Because that choice
 * reads StateService.SelectedZone, the component subscribes to the service's StateChange event on
 * initialization and re-renders on every state change until disposed.
 */
using Infinity.Client.Components.Zones;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using System.Linq;

namespace Infinity.Client.Components.DashboardLayout
{
    public class ZonesLayout : ComponentBase, IDisposable
    {
        [Inject]
        private IStringLocalizer<Resource> localizer { get; set; } = default!;

        [Inject]
        private DragDropService dragDropService { get; set; } = default!;

        [Inject]
        private StateService stateService { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex flex-row h-full w-full");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flex flex-col mr-[1px] h-full w-[40%] rounded-r-lg mb-[1px] bg-dashboard-background");
            builder.OpenComponent<Zones.Zones>(4);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(5, "\n\n    ");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "flex flex-col w-[60%]");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "rounded-l-lg ml-[2px] bg-dashboard-background p-1 h-[50%] w-full");
            builder.OpenComponent<Zones.ZonePotentialMembers>(10);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(11, "\n\n        ");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "rounded-l-lg ml-[2px] mt-1 bg-dashboard-background p-1 h-[50%] w-full");
            // A null selection falls through to the member editor. Example: selecting two zones
            // where one has Id "ALL" gives a Count of 2, so the plural notice is shown and
            // ZoneMembers is not rendered.
            if (stateService.SelectedZone != null && stateService.SelectedZone.Any(zone => zone.Id == "ALL"))
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "flex items-center justify-center h-full w-full");
                // Count decides only the wording of the notice: singular for one selected zone and
                // plural otherwise.
                if (stateService.SelectedZone.Count == 1)
                {
                    builder.AddMarkupContent(16, "<p>This zone contains 'ALL' members and cannot be edited.</p>");
                }
                else
                {
                    builder.AddMarkupContent(17, "<p>These zones contain 'ALL' members and cannot be edited.</p>");
                }
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<Zones.ZoneMembers>(18);
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        public void Dispose()
        {
            // Unsubscribing matches the subscription in OnInitialized, so the service stops
            // repainting this component once it is disposed.
            stateService.StateChange -= this.StateHasChanged;
        }

        protected override void OnInitialized()
        {
            stateService.StateChange += this.StateHasChanged;
        }
    }
}
