/*
 * Lists the destinations that belong to a group and sit in the currently selected scene, inside a
 * multi-select VirtualList. The list's selection is shared through
 * StateService.SelectedGroupDevice. On every render, Data is read as a group, its Destinations ids
 * are matched against DataService's destinations, and the result is filtered by scene. Updates
 * from the list refresh this component and are then passed on to the parent through OnUpdate.
 */
using Infinity.Client.Components;
using Infinity.Client.Services;
using Infinity.Shared.Dtos;

using Microsoft.AspNetCore.Components;

namespace Infinity.Client.Components.Groups {
    public class GroupDestinations : ComponentBase {
        [Parameter] public IDataObject Data { get; set; }
        [Inject] private UserService userService { get; set; }
        [Inject] private DialogService dialogService { get; set; }
        [Inject] private ApiService apiService { get; set; }
        [Inject] private DragDropService dragDropService { get; set; }
        [Inject] private StateService stateService { get; set; }
        [Inject] private DataService dataService { get; set; }
        /// <summary>
        /// Optional; Update calls it after re-rendering and skips it when it is null.
        /// </summary>
        [Parameter] public Action OnUpdate { get; set; }

        private void Update() {
            // Re-render first so this list reflects the change, then let the parent react.
            StateHasChanged();
            OnUpdate?.Invoke();
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
            // A null Data gives a null group, and then only the outer frame renders; Data of any
            // other type throws InvalidCastException here.
            var group = (Shared.Dtos.Group)Data;
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "flex flex-row gap-1 p-1 w-[200px]");
        __builder.OpenElement(2, "div");
        // DtoVisualizer is rendered with no parameters.
        __builder.OpenComponent(3, typeof(Components.DtoVisualizer));
        __builder.CloseComponent();
        __builder.CloseElement();
        if (group != null && group.Destinations != null) {
            // Join keeps the order of group.Destinations and drops ids with no matching
            // destination, so ids ["b","x","a"] with destinations a and b give [b, a], and a
            // repeated id gives repeated entries. The scene test uses SelectedScene?.Id, so with
            // no scene selected only destinations whose SceneId is null remain.
            var groupDevices = group.Destinations.Join(dataService.Data.Destinations, groupId => groupId, destination => destination.Id, (groupId, destination) => destination).Where(x => !string.IsNullOrEmpty(x.Id) && x.SceneId == stateService.SelectedScene?.Id).ToList();
        __builder.OpenComponent(4, typeof(Components.VirtualList));
        __builder.AddComponentParameter(5, "Class", "h-dashboard-icon-height w-full h-full relative");
        __builder.AddComponentParameter(6, "MultiSelect", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
        __builder.AddComponentParameter(7, "UseFlow", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
        __builder.AddComponentParameter(8, "Items", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<Infinity.Shared.Dtos.IDataObject>>(groupDevices));
        // The group is passed as the list's parent object alongside its items.
        __builder.AddComponentParameter(9, "UseParent", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Infinity.Shared.Dtos.IDataObject>(group));
        __builder.AddComponentParameter(10, "OnUpdate", (System.Action)(() => Update()));
        __builder.AddComponentParameter(11, "SelectedItems", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.List<Infinity.Shared.Dtos.IDataObject>>(stateService.SelectedGroupDevice));
        // Selection is two-way bound to StateService, so it is shared with any other reader of
        // SelectedGroupDevice rather than held in this component.
        __builder.AddComponentParameter(12, "SelectedItemsChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Collections.Generic.List<Infinity.Shared.Dtos.IDataObject>>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Collections.Generic.List<Infinity.Shared.Dtos.IDataObject>>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => stateService.SelectedGroupDevice = __value, stateService.SelectedGroupDevice))));
        __builder.CloseComponent();
        }
        __builder.CloseElement();
    }
}
}
