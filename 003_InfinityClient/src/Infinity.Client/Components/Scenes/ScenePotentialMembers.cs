/*
 * Renders a scene's candidate members as a tab strip of lists, with a context-button bar
 * alongside. Each tab shows the Data objects of one kind, filtered to the scene held in
 * StateService; the devices tab gathers four device collections without a scene filter. Picking an
 * item in any list stores it in selectedObject, which the next render passes to ContextButtons
 * together with the per-type button map built in OnInitialized. Tab pages are built only while
 * DataService.Data is set.
 */
using Infinity.Client.Components.Buttons;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Infinity.Client.Components.Scenes;

public class ScenePotentialMembers : ComponentBase
{
    [Inject] private IStringLocalizer<Resource> localizer { get; set; }
    [Inject] private DragDropService dragDropService { get; set; }
    [Inject] private StateService stateService { get; set; }
    [Inject] private DataService dataService { get; set; }
    [Parameter] public Data Database { get; set; }

    /// <summary>
    /// Shared by every tab's list and the context bar; set only by the SelectedItemChanged callback
    /// in ItemList.
    /// </summary>
    private IDataObject selectedObject { get; set; }

    private void TabChanged() { StateHasChanged(); }

    /// <summary>
    /// Flips a flag held in StateService, so the new value is visible to every component that
    /// injects the same service.
    /// </summary>
    private void ContextToggleClick()
    {
        stateService.ContextNodeObjects = !stateService.ContextNodeObjects;
    }

    private List<ContextButton> globalButtons;

    /// <summary>
    /// Keyed by the runtime type of the selected object; only Source has buttons here, a single
    /// "Assign" entry.
    /// </summary>
    private Dictionary<Type, List<ContextButton>> contextButtons;

    protected override void OnInitialized()
    {
        globalButtons = [];
        contextButtons = new Dictionary<Type, List<ContextButton>>
        {
            {
                typeof(Source),
                [
                    new ContextButton
                    {
                        Text = "Assign",
                        DataId = "scenePotentialMembersAssign"
                    }
                ]
            }
        };
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "rounded-bl-md rounded-tl-md mb-[0.5px] flex flex-row");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex overflow-x-auto");
        // BuildTabPages dereferences dataService.Data, so the tab control is left out entirely
        // until it is loaded.
        if (dataService.Data != null)
        {
            builder.OpenComponent<TabControl>(4);
            builder.AddComponentParameter(5, "TabChanged", EventCallback.Factory.Create<TabPage>(this, TabChanged));
            builder.AddAttribute(6, "ChildContent", (RenderFragment)BuildTabPages);
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "flex flex-grow justify-end mt-10");
        builder.OpenComponent<ContextButtons>(9);
        builder.AddComponentParameter(10, "Data", selectedObject);
        builder.AddComponentParameter(11, "Buttons", contextButtons);
        builder.AddComponentParameter(12, "GlobalButtons", globalButtons);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// The Where filters are deferred, so each scene comparison runs when the list enumerates its
    /// items and reads the selected scene at that moment.
    /// </summary>
    private void BuildTabPages(RenderTreeBuilder builder)
    {
        var sceneId = stateService.SelectedScene?.Id;

        AddTabPage(builder, 0, localizer[Resource.inputs], CommandStrings.Source,
            ItemList(dataService.Data.Sources.Where(x => x.SceneId == stateService.SelectedScene?.Id)));
        AddTabPage(builder, 1, localizer[Resource.outputs], CommandStrings.Destination,
            ItemList(dataService.Data.Destinations.Where(x => x.SceneId == stateService.SelectedScene?.Id)));
        AddTabPage(builder, 2, localizer[Resource.gpi], null,
            ItemList(dataService.Data.GpiPorts.Where(x => x.SceneId == stateService.SelectedScene?.Id)));
        AddTabPage(builder, 3, localizer[Resource.gpo], null,
            ItemList(dataService.Data.GpoPorts.Where(x => x.SceneId == stateService.SelectedScene?.Id)));
        AddTabPage(builder, 4, localizer[Resource.group], null,
            ItemList(dataService.Data.Groups.Where(x => x.SceneId == stateService.SelectedScene?.Id)));
        AddTabPage(builder, 5, localizer[Resource.partyline], null,
            ItemList(dataService.Data.PartyLines.Where(x => x.SceneId == stateService.SelectedScene?.Id)));
        AddTabPage(builder, 6, localizer[Resource.ifb], null,
            ItemList(dataService.Data.Ifbs.Where(x => x.SceneId == stateService.SelectedScene?.Id)));
        // DeviceList is passed as a method group, so the device collections are gathered again on
        // every render.
        AddTabPage(builder, 7, localizer[Resource.devices], null, DeviceList);
    }

    /// <summary>
    /// The region scopes sequence numbers, letting every tab reuse 0 to 3 without clashing with the
    /// other tabs in the same builder.
    /// </summary>
    private void AddTabPage(RenderTreeBuilder builder, int region, string title, CommandStrings? commandString, RenderFragment content)
    {
        builder.OpenRegion(region);
        builder.OpenComponent<TabPage>(0);
        builder.AddComponentParameter(1, "Title", title);
        // Only the Source and Destination tabs pass a command string; for the others the parameter
        // is left unset instead of being sent as null.
        if (commandString != null)
        {
            builder.AddComponentParameter(2, "CommandString", commandString);
        }
        builder.AddAttribute(3, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void DeviceList(RenderTreeBuilder builder)
    {
        // Joins intercoms, expansion panels, nodes and virtual ports in that order into one list
        // and hands it to the same rendering used by the other tabs.
        var deviceList = new List<IDataObject>();
        deviceList.AddRange(dataService.Data.Intercoms);
        deviceList.AddRange(dataService.Data.ExpansionPanels);
        deviceList.AddRange(dataService.Data.Nodes);
        deviceList.AddRange(dataService.Data.VirtualPorts);
        ItemList(deviceList)(builder);
    }

    /// <summary>
    /// Returns a fragment, not markup, so the list is rendered lazily inside the TabPage's
    /// ChildContent.
    /// </summary>
    private RenderFragment ItemList(IEnumerable<IDataObject> items) => builder =>
    {
        builder.OpenComponent<FlowList>(0);
        builder.AddComponentParameter(1, "class", "flex flex-auto");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(listBuilder =>
        {
            listBuilder.OpenComponent<VirtualList>(3);
            listBuilder.AddComponentParameter(4, "Items", items);
            listBuilder.AddComponentParameter(5, "SelectedItem", selectedObject);
            listBuilder.AddComponentParameter(6, "SelectedItemChanged",
                EventCallback.Factory.Create<IDataObject>(this, value => selectedObject = value));
            listBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    };
}
