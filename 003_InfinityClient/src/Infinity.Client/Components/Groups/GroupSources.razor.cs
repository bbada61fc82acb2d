/*
 * Shows the sources of the group passed as Data: a DtoVisualizer, then a multi-select VirtualList
 * of those sources. The group's source ids are matched against all sources in DataService, and
 * only sources with an id in the selected scene are kept. The multi-selection is stored in
 * StateService.SelectedGroupDevice. When the list reports an update, the component re-renders and
 * passes the notice on to its parent through OnUpdate.
 */
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;
using System.Linq;
using static Infinity.Shared.Dtos.Source;

namespace Infinity.Client.Components.Groups
{
    public class GroupSources : ComponentBase
    {
        [Parameter]
        public IDataObject Data { get; set; } = null!;
        [Parameter]
        public Action? OnUpdate { get; set; }
        [Inject]
        private UserService userService { get; set; } = null!;
        [Inject]
        private DialogService dialogService { get; set; } = null!;
        [Inject]
        private ApiService apiService { get; set; } = null!;
        [Inject]
        private DragDropService dragDropService { get; set; } = null!;
        [Inject]
        private StateService stateService { get; set; } = null!;
        [Inject]
        private DataService dataService { get; set; } = null!;

        public GroupSources()
        {
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Cast of the bound item; a null Data gives a null group, which the later checks
            // handle by rendering only the wrapper and visualizer.
            var group = (Shared.Dtos.Group)Data;
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "data-type", "groupSources");
            builder.AddAttribute(2, "data-id", group?.Id);
            builder.AddAttribute(3, "class", "flex flex-row gap-1 p-1 w-[200px]");
            builder.OpenElement(4, "div");
            builder.OpenComponent<DtoVisualizer>(5);
            builder.CloseComponent();
            builder.CloseElement();
            if (group != null && group.Sources != null)
            {
                // Join keeps the order of the group's id list and drops ids with no matching
                // source, so ids ["a","x"] where only "a" exists give one item; a repeated id
                // yields that source twice.
                var groupSources = group.Sources
                    .Join(dataService.Data.Sources, groupId => groupId, source => source.Id, (groupId, source) => source)
                    .Where(x => !string.IsNullOrEmpty(x.Id) && x.SceneId == stateService.SelectedScene?.Id)
                    .ToList();
                builder.OpenComponent<VirtualList>(6);
                builder.AddComponentParameter(7, "Class", "h-dashboard-icon-height w-full h-full relative");
                builder.AddComponentParameter(8, "MultiSelect", true);
                builder.AddComponentParameter(9, "UseFlow", false);
                builder.AddComponentParameter(10, "Items", (IEnumerable<IDataObject>)groupSources);
                // The group itself is handed to the list as its parent object.
                builder.AddComponentParameter(11, "UseParent", (IDataObject)group);
                builder.AddComponentParameter(12, "OnUpdate", (Action)Update);
                // Selection is shared through the state service and written back by the callback
                // below, so it outlives this component's renders.
                builder.AddComponentParameter(13, "SelectedItems", stateService.SelectedGroupDevice);
                builder.AddComponentParameter(14, "SelectedItemsChanged", EventCallback.Factory.Create<List<IDataObject>>(this, value => stateService.SelectedGroupDevice = value));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Passed to the list as its OnUpdate; it re-renders this component first, then notifies
        /// the parent if one subscribed.
        /// </summary>
        private void Update()
        {
            StateHasChanged();
            OnUpdate?.Invoke();
        }
    }
}
