/*
 * Shows the destinations attached to an Ifb inside a drag-and-drop zone. Dropping destination
 * items into the zone adopts them into the Ifb, and dragging them out releases them. The listed
 * destinations are found by resolving the Ifb's destination ids against the cached data and
 * keeping only those in the selected scene. Selection lives in StateService, so it is shared with
 * other components, and any list change re-renders this component and raises OnUpdate for the
 * parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Infinity.Client.Components.Ifbs
{
    public class IfbDestinations : ComponentBase
    {
        [Parameter]
        public IDataObject? Data { get; set; }

        [Inject]
        private UserService userService { get; set; }

        [Inject]
        private DialogService dialogService { get; set; }

        [Inject]
        private ApiService apiService { get; set; }

        [Inject]
        private DragDropService dragDropService { get; set; }

        [Inject]
        private StateService stateService { get; set; }

        [Inject]
        private DataService dataService { get; set; }


        [Parameter]
        public Action OnUpdate { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A null Data casts to null and only hides the list; a non-Ifb object throws.
            var ifb = (Infinity.Shared.Dtos.Ifb)Data;

            builder.OpenComponent<DragDropCommand>(0);
            // Drop-in uses Adopt and drag-out uses Release, and only Destination items are
            // accepted. The parent is the selected Ifb from StateService, not the Data parameter,
            // so the two must refer to the same Ifb for commands to target what is shown.
            builder.AddComponentParameter(1, "CommandString", CommandStrings.Ifb);
            builder.AddComponentParameter(2, "DropInCommandOperator", CommandOperators.Adopt);
            builder.AddComponentParameter(3, "DragOutCommandOperator", CommandOperators.Release);
            builder.AddComponentParameter(4, "AcceptableItemTypes", new List<CommandStrings> { CommandStrings.Destination });
            builder.AddComponentParameter(5, "Parent", stateService.SelectedIfb);
            builder.AddComponentParameter(6, "OnDrag", new Action(ClearSelected));
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(8, "div");
                content.AddAttribute(9, "class", "flex flex-row gap-1 p-1 w-full");

                content.OpenElement(10, "div");
                content.OpenComponent<DtoVisualizer>(11);
                content.CloseComponent();
                content.CloseElement();

                if (ifb != null && ifb.Destinations != null)
                {
                    // Join keeps the order of the Ifb's id list, drops ids with no cached
                    // destination and repeats duplicated ids. For example, ids ["d1","d9"] with
                    // only d1 cached yields [d1]. If no scene is selected, only destinations whose
                    // SceneId is null are kept.
                    var destinations = ifb.Destinations
                        .Join(dataService.Data.Destinations, ifbId => ifbId, destination => destination.Id, (ifbId, destination) => destination)
                        .Where(x => !string.IsNullOrEmpty(x.Id) && x.SceneId == stateService.SelectedScene?.Id)
                        .ToList();

                    content.OpenComponent<VirtualList>(12);
                    content.AddComponentParameter(13, "Class", "h-dashboard-icon-height w-full h-full relative");
                    content.AddComponentParameter(14, "MultiSelect", true);
                    content.AddComponentParameter(15, "UseFlow", false);
                    content.AddComponentParameter(16, "Items", (IEnumerable<IDataObject>)destinations);
                    content.AddComponentParameter(17, "UseParent", (IDataObject)ifb);
                    content.AddComponentParameter(18, "OnUpdate", new Action(Update));
                    content.AddComponentParameter(19, "SelectedItems", stateService.SelectedIfbDevice);
                    // Stores the list the VirtualList reports as the shared selection.
                    content.AddComponentParameter(20, "SelectedItemsChanged", EventCallback.Factory.Create<List<IDataObject>>(this, value => stateService.SelectedIfbDevice = value));
                    content.CloseComponent();
                }

                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Re-renders this component and then notifies the parent.
        /// </summary>
        private void Update()
        {
            StateHasChanged();
            OnUpdate?.Invoke();
        }
        /// <summary>
        /// Empties the shared selection list in place when a drag starts, so every holder of that
        /// list sees it cleared; nothing happens if no selection list exists.
        /// </summary>
        private void ClearSelected()
        {
            stateService.SelectedIfbDevice?.Clear();
        }
    }
}
