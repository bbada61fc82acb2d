/*
 * Renders one level of an IFB's intercom list inside a drag-and-drop target. Dropping an intercom
 * adopts it into the IFB selected in the state service, with this level sent as PRIORITY, and
 * dragging one out releases it. Inside the target, the intercom ids stored for this level are
 * matched against the loaded intercoms of the selected scene and shown in a multi-select virtual
 * list. That list's selection is shared with sibling components through
 * StateService.SelectedIfbDevice, and list updates re-render this level before calling the
 * parent's OnUpdate.
 */
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Infinity.Client.Components.Ifbs;
public class IfbDeviceLevel : ComponentBase
{
    [Inject] private UserService userService { get; set; }
    [Inject] private DialogService dialogService { get; set; }
    [Inject] private ApiService apiService { get; set; }
    [Inject] private DragDropService dragDropService { get; set; }
    [Inject] private StateService stateService { get; set; }
    [Inject] private DataService dataService { get; set; }

    [Parameter] public IDataObject Data { get; set; }
    [Parameter] public int Level { get; set; }

    [Parameter] public Action OnUpdate { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Data must be an Ifb or null, and any other IDataObject type throws here. A null Data
        // skips the list but still draws the outer drop target and the empty visualizer.
        var ifb = (Shared.Dtos.Ifb)Data;
        // Sequence numbers are fixed per source position, as Blazor diffing expects, so the
        // conditional list keeps the same numbers whether or not it is rendered.
        builder.OpenComponent<DragDropCommand>(0);
        builder.AddComponentParameter(1, "CommandString", CommandStrings.Ifb);
        builder.AddComponentParameter(2, "DropInCommandOperator", CommandOperators.Adopt);
        builder.AddComponentParameter(3, "DragOutCommandOperator", CommandOperators.Release);
        builder.AddComponentParameter(4, "AcceptableItemTypes", new List<CommandStrings> { CommandStrings.Intercom });
        builder.AddComponentParameter(5, "Parent", (IDataObject)stateService.SelectedIfb);
        // Level travels with the adopt command so a dropped intercom lands on this level; for
        // example, Level 2 yields PRIORITY = 2.
        builder.AddComponentParameter(6, "ExtraParameters", new Dictionary<string, object> { { "PRIORITY", Level } });
        builder.AddComponentParameter(7, "GroupKey", "ifblevel");
        builder.AddComponentParameter(8, "GroupIgnoreDragOut", true);
        // Each drag reported by the drop target empties the shared device selection.
        builder.AddComponentParameter(9, "OnDrag", new Action(ClearSelected));
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(childBuilder =>
        {
            childBuilder.OpenElement(11, "div");
            childBuilder.AddAttribute(12, "class", "flex flex-row gap-1 p-1 w-full");
            childBuilder.OpenElement(13, "div");
            childBuilder.OpenComponent<DtoVisualizer>(14);
            childBuilder.CloseComponent();
            childBuilder.CloseElement();
            // A level with no key in ifb.Intercoms renders no list, only the empty DtoVisualizer
            // above.
            if (ifb != null && ifb.Intercoms.ContainsKey(Level))
            {
                var intercoms = ifb.Intercoms[Level];
                // An intercom is shown only when it has an id, is listed for this level and
                // belongs to the selected scene. For example, ids ["a","b"] on level 1, with "b"
                // in another scene, show only "a". With no selected scene, SceneId is compared
                // with null.
                var items = dataService.Data.Intercoms
                    .Where(x => !string.IsNullOrEmpty(x.Id) && ifb.Intercoms != null && intercoms.Contains(x.Id) && x.SceneId == stateService.SelectedScene?.Id)
                    .Cast<IDataObject>()
                    .ToList();
                childBuilder.OpenComponent<VirtualList>(15);
                childBuilder.AddComponentParameter(16, "Class", "h-dashboard-icon-height w-full h-full relative");
                childBuilder.AddComponentParameter(17, "MultiSelect", true);
                childBuilder.AddComponentParameter(18, "UseFlow", false);
                childBuilder.AddComponentParameter(19, "Items", (IEnumerable<IDataObject>)items);
                childBuilder.AddComponentParameter(20, "UseParent", (IDataObject)ifb);
                childBuilder.AddComponentParameter(21, "OnUpdate", new Action(Update));
                childBuilder.AddComponentParameter(22, "SelectedItems", stateService.SelectedIfbDevice);
                // Selection changes made in the list are written back to the shared state, where
                // the program and reverse source slots read them.
                childBuilder.AddComponentParameter(23, "SelectedItemsChanged", EventCallback.Factory.Create<List<IDataObject>>(this, value => stateService.SelectedIfbDevice = value));
                childBuilder.CloseComponent();
            }
            childBuilder.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Re-renders this level first, then lets the parent refresh.
    /// </summary>
    void Update()
    {
        StateHasChanged();
        OnUpdate?.Invoke();
    }
     private void ClearSelected()
    {
        stateService.SelectedIfbDevice?.Clear();
    }
}
