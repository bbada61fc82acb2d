/*
 * Shows an intercom between two drop zones: the panels above it and the panels below it. On every
 * render, the two lists are rebuilt from the intercom's ExpansionPanels Ids, which are looked up
 * in dataService. Ids that resolve to nothing are skipped, and each panel that is found is sorted
 * by its IsAbove flag. Dropping an expansion panel on a zone first sends an Update that sets
 * IsAbove for that zone, then an Adopt that attaches the panel to this intercom.
 */
using Infinity.Shared;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Infinity.Client.Components.Devices
{
    public class AssignedExpansionsDialog : ComponentBase
    {
        [Inject]
        private ApiService apiService { get; set; }
        [Inject]
        private DragDropService dragDropService { get; set; }
        [Inject]
        private DataService dataService { get; set; }
        [Parameter]
        public Shared.Dtos.Intercom Data { get; set; }
        /// <summary>
        /// Although these lists are parameters, they are cleared and refilled on every render, so
        /// any values a parent passes in are replaced.
        /// </summary>
        [Parameter]
        public List<Shared.Dtos.ExpansionPanel> aboveExpanions { get; set; } = new ();
        [Parameter]
        public List<Shared.Dtos.ExpansionPanel> belowExpansions { get; set; } = new();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Data == null)
            {
                return;
            }

            // Clearing first keeps panels from the previous render from being duplicated. For
            // example, with Ids [a, b], where a has IsAbove true and b has false, a ends up in the
            // above list and b in the below list.
            aboveExpanions.Clear();
            belowExpansions.Clear();
            foreach (string panelId in Data.ExpansionPanels)
            {
                Shared.Dtos.ExpansionPanel found = dataService.Data.ExpansionPanels.GetExpansionPanel(panelId);
                if (found is not null)
                {
                    if (found.IsAbove)
                    {
                        aboveExpanions.Add(found);
                    }
                    else
                    {
                        belowExpansions.Add(found);
                    }
                }
            }

            builder.OpenElement(0, "div");

            builder.OpenElement(1, "div");
            // justify-end stacks the above panels against the bottom edge of this zone, next to
            // the intercom. The below zone uses justify-start for the same reason.
            builder.AddAttribute(2, "class", "flex flex-col min-w-[200px] min-h-[200px] border-2 border-dashed bg-dashboard-area-titlebar bg-dashboard-background border-dashboard-item  flex place-items-center justify-end flex-col");
            builder.AddAttribute(3, "dropzone", "allow");
            builder.AddAttribute(4, "ondragover", "event.preventDefault();");
            builder.AddAttribute(5, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, AboveZoneDropped));
            // Stopping propagation keeps this drop from bubbling to the enclosing
            // AssignExpansionsDialog, whose drop handler would release the panel.
            builder.AddEventStopPropagationAttribute(6, "ondrop", true);
            foreach (Shared.Dtos.ExpansionPanel above in aboveExpanions)
            {
                builder.OpenComponent<DtoVisualizer>(7);
                builder.AddComponentParameter(8, "Data", above);
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "flex justify-center items-center m-2");
            builder.OpenComponent<DtoVisualizer>(12);
            builder.AddComponentParameter(13, "Data", Data);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "flex flex-col min-w-[200px] min-h-[200px] border-2 border-dashed bg-dashboard-area-titlebar bg-dashboard-background border-dashboard-item flex place-items-center justify-start flex-col");
            builder.AddAttribute(17, "dropzone", "allow");
            builder.AddAttribute(18, "ondragover", "event.preventDefault();");
            builder.AddAttribute(19, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, BelowZoneDropped));
            builder.AddEventStopPropagationAttribute(20, "ondrop", true);
            foreach (Shared.Dtos.ExpansionPanel below in belowExpansions)
            {
                builder.OpenComponent<DtoVisualizer>(21);
                builder.AddComponentParameter(22, "Data", below);
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Acts on the item tracked by dragDropService, not on the DragEventArgs. Only an
        /// ExpansionPanel with an Id is handled, and only when an intercom is bound.
        /// </summary>
        private async Task BelowZoneDropped()
        {
            if (Data != null)
            {
                if (dragDropService.DraggedItem != null)
                {
                    if (!string.IsNullOrEmpty(dragDropService.DraggedItem.Id))
                    {
                        var item = dragDropService.DraggedItem;
                        if (item is Shared.Dtos.ExpansionPanel ExpansionPanel)
                        {
                            if (!string.IsNullOrEmpty(ExpansionPanel?.Id))
                            {
                                bool IsAbove = false;
                                // The IsAbove update is awaited before the Adopt is sent, so the
                                // position is sent before the panel is attached to the intercom.
                                await apiService.SendCommandAsync(ApiCommandHelpers.ExpansionPanel(ApiCommand.Create(), ExpansionPanel.Id).Update().AddParameter("IsAbove", IsAbove));
                                await apiService.SendCommandAsync(ApiCommandHelpers.Intercom(ApiCommand.Create(), Data.Id).Adopt("ExpansionPanel", ExpansionPanel.Id));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same as BelowZoneDropped, except that IsAbove is set to true, which places the panel in
        /// the upper zone.
        /// </summary>
        private async Task AboveZoneDropped()
        {
            if (Data != null)
            {
                if (dragDropService.DraggedItem != null)
                {
                    if (!string.IsNullOrEmpty(dragDropService.DraggedItem.Id))
                    {
                        var item = dragDropService.DraggedItem;
                        if (item is Shared.Dtos.ExpansionPanel ExpansionPanel)
                        {
                            if (!string.IsNullOrEmpty(ExpansionPanel?.Id))
                            {
                                bool IsAbove = true;
                                // As in the below case, the position update is sent first and the
                                // Adopt on this intercom follows.
                                await apiService.SendCommandAsync(ApiCommandHelpers.ExpansionPanel(ApiCommand.Create(), ExpansionPanel.Id).Update().AddParameter("IsAbove", IsAbove));
                                await apiService.SendCommandAsync(ApiCommandHelpers.Intercom(ApiCommand.Create(), Data.Id).Adopt("ExpansionPanel", ExpansionPanel.Id));
                            }
                        }
                    }
                }
            }
        }
    }
}
