/*
 * Renders the devices panel in Blazor: a title bar with the scene and zone filter, a search box, a
 * virtual list of devices taken from the data service, and type-specific context buttons. The list
 * is rebuilt by PerformFiltering, which filters each device category, joins the results, drops
 * hidden kinds and sorts them. That rebuild runs when the search text changes, when parameters are
 * set, when a sort button is clicked and when either service event fires. Selection lives in
 * stateService.SelectedDevice, which the list, the context buttons and every edit, delete, remote
 * and URL method read. The event handlers attached in OnInitialized are removed again in Dispose.
 */
using Infinity.Client.Components.Buttons;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Infinity.Shared.Tools;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;

namespace Infinity.Client.Components.Devices;

using WebLink = Infinity.Shared.Dtos.WebLink;

/// <summary>
/// Implements IDisposable so Blazor calls Dispose when the component leaves the render tree, which
/// is where the service event handlers are detached.
/// </summary>
public class Devices : ComponentBase, IDisposable
{
    #region Properties

    /// <summary>
    /// In-process JS runtime; the Manage and Navigate buttons call its blazorOpen function with a
    /// URL and "_blank".
    /// </summary>
    [Inject] private IJSInProcessRuntime js { get; set; }

    [Inject] private NavigationManager NavigationManager { get; set; }

    [Inject] private UserService userService { get; set; }

    [Inject] private ApiService apiService { get; set; }

    [Inject] private IStringLocalizer<Resource> localizer { get; set; }

    [Inject] private DialogService dialogService { get; set; }

    [Inject] private StateService stateService { get; set; }

    [Inject] private DataService dataService { get; set; }

    /// <summary>
    /// Called by Update after a list click, once the component has re-rendered; it may be null, and
    /// the null-conditional call allows for that.
    /// </summary>
    [Parameter] public Action OnUpdate { get; set; }

    private string _searchCritera;

    /// <summary>
    /// The search box's oninput binder writes this property on every keystroke, and the setter
    /// reruns the whole filter pipeline at once.
    /// </summary>
    private string SearchCriteria
    {
        get => _searchCritera;

        set
        {
            _searchCritera = value;
            PerformFiltering();
        }
    }
    
    public List<IDataObject> SelectedItems { get; set; } = new();

    /// <summary>
    /// Maps each DTO type to its own list of context buttons. OnInitialized replaces it, and it is
    /// passed whole to ContextButtons together with the first selected item.
    /// </summary>
    private Dictionary<Type, List<ContextButton>> contextButtons = new();

    // Globals
    private List<ContextButton> globalButtons;

    // Global buttons
    private ContextButton sortNameButton;
    private ContextButton sortTypeButton;

    // Node buttons
    private ContextButton editNodeButton;

    // Intercom buttons
    private ContextButton editIntercomButton;

    // Virtual Port buttons
    private ContextButton editVirtualPortButton;

    // Expansion Panel Buttons
    private ContextButton editExpansionPanelButton;

    // WebLink buttons
    private ContextButton editWebLinkButton;

    #region Search
    /// <summary>
    /// sortedDevices is the only list the VirtualList shows. The others are intermediate stages of
    /// PerformFiltering and are cleared at its start.
    /// </summary>
    List<IDataObject> sortedDevices = [];
    List<IDataObject> concatinatedDevices = [];
    List<IDataObject> filteredIntercoms = [];
    List<IDataObject> filteredNodes = [];
    List<IDataObject> filteredVirtualPorts = [];
    List<IDataObject> filteredExpansionPanels = [];
    List<IDataObject> filteredWebLinks = [];
    #endregion

    #endregion

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // scene is null when no scene is selected or the selection is not a Scene; in that case
        // the title shows the LIVE label instead of a scene name.
        var scene = stateService.SelectedScene as Scene;
        // Only the first selected item drives the context buttons, even when several items are
        // selected.
        var selectedDevice = stateService.SelectedDevice?.FirstOrDefault();

        // Sequence numbers are fixed literals per call site, as Blazor's diffing expects; keep
        // existing numbers stable and give new frames unused ones.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex flex-col flex-1 h-full");

        // Title bar
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "bg-dashboard-area-titlebar h-[30px] pl-1 rounded-tr-md flex flex-row");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "flex flex-grow");

        if (scene is null)
        {
            builder.OpenElement(6, "span");
            builder.AddContent(7, localizer[Resource.devices].Value);
            builder.CloseElement();
            builder.AddMarkupContent(8, "\n                ");
            builder.AddMarkupContent(9, "<span class=\"pl-1\">-</span>\n                ");
            builder.AddMarkupContent(10, "<span class=\"flex text-red-500 pl-1 animate-pulse\">LIVE</span>");
        }
        else
        {
            builder.OpenElement(11, "span");
            builder.AddContent(12, localizer[Resource.devices].Value);
            builder.AddContent(13, " - ");
            builder.AddContent(14, scene.Name?.ToUpper());
            builder.CloseElement();
        }

        // Zone names appear only while a zone filter is active. OfType drops entries that are not
        // Zones, so two zones named North and South show as "North, South".
        if (stateService.FilterSelectedZone != null && stateService.FilterSelectedZone.Any())
        {
            var zones = stateService.FilterSelectedZone.OfType<Zone>().ToList();

            builder.AddMarkupContent(15, "<span class=\"pl-1\">-</span>\n                ");
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "flex text-blue-500 pl-1");
            builder.AddContent(18, string.Join(", ", zones.Select(z => z.Name)));
            builder.CloseElement();
        }

        // Closes the flex-grow label area; the DeviceFilters component and the search box that
        // follow still sit inside the title bar div.
        builder.CloseElement();

        builder.AddMarkupContent(19, "\n\n\n        ");
        builder.OpenComponent<DeviceFilters>(20);
        builder.CloseComponent();
        builder.AddMarkupContent(21, "\n\n        ");

        // Search box
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "flex flex-row items-center p-1");
        builder.OpenElement(24, "input");
        builder.AddAttribute(25, "class", "bg-dashboard-search-background w-[200px]");
        builder.AddAttribute(26, "placeholder", localizer[Resource.search].Value);
        // Two-way binding written by hand: the value is rendered from SearchCriteria, and the
        // oninput binder writes it back. SetUpdatesAttributeName tells the renderer that this
        // handler updates value, so a re-render does not overwrite what the user is typing.
        builder.AddAttribute(27, "value", BindConverter.FormatValue(SearchCriteria));
        builder.AddAttribute(28, "oninput", EventCallback.Factory.CreateBinder(this, value => SearchCriteria = value, SearchCriteria));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(29, "\n\n    ");

        // Device list and context buttons
        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "flex flex-row w-full h-[calc(100%_-_30px)]");

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "p-1 grow");
        builder.OpenComponent<VirtualList>(34);
        // The list gets the final sorted result. Its selection is bound both ways to
        // stateService.SelectedDevice, so every reader of the state service sees list clicks.
        builder.AddComponentParameter(35, "Items", (IEnumerable<IDataObject>)sortedDevices);
        builder.AddComponentParameter(36, "MultiSelect", true);
        builder.AddComponentParameter(37, "ItemDoubleClicked", EventCallback.Factory.Create<IDataObject>(this, OnDoubleClick));
        builder.AddComponentParameter(38, "ItemClicked", EventCallback.Factory.Create<ItemClickedEventArgs>(this, OnClick));
        builder.AddComponentParameter(39, "SelectedItems", stateService.SelectedDevice);
        builder.AddComponentParameter(40, "SelectedItemsChanged",
            EventCallback.Factory.Create<List<IDataObject>>(this, value => stateService.SelectedDevice = value));
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(41, "\n\n        ");

        builder.OpenComponent<ContextButtons>(42);
        // Data is the first selected item, or null when nothing is selected.
        builder.AddComponentParameter(43, "Data", selectedDevice);
        builder.AddComponentParameter(44, "Buttons", contextButtons);
        builder.AddComponentParameter(45, "GlobalButtons", globalButtons);
        builder.CloseComponent();

        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Re-renders, then notifies the parent through OnUpdate if one is set.
    /// </summary>
    private void Update()
    {
        StateHasChanged();
        OnUpdate?.Invoke();
    }

    /// <summary>
    /// Reruns the filter whenever the parent supplies parameters, so the list matches the current
    /// data on each parent render.
    /// </summary>
    protected override Task OnParametersSetAsync()
    {
        PerformFiltering();

        return base.OnParametersSetAsync();
    }


    /// <summary>
    /// Rebuilds sortedDevices from scratch, and the order of the steps matters. The lists are
    /// cleared first because concatenation appends, so without the clear every call would duplicate
    /// every item. Hidden kinds are removed before sorting, so the sort only handles what will be
    /// shown.
    /// </summary>
    private void PerformFiltering()
    {
        ClearLists();

        // zones is null when no zone filter is set. Each Filter method treats both null and an
        // empty list as "no zone restriction".
        var zones = stateService.FilterSelectedZone?.OfType<Zone>().ToList();

        filteredIntercoms = FilterIntercoms(zones, SearchCriteria);
        filteredNodes = FilterNodes(zones, SearchCriteria);
        filteredVirtualPorts = FilterVirtualPorts(zones, SearchCriteria);
        filteredExpansionPanels = FilterExpansionPanels(zones, SearchCriteria);
        filteredWebLinks = FilterWebLinks(zones, SearchCriteria);

        // Items are appended by category (intercoms, nodes, virtual ports, expansion panels, web
        // links); the sort that follows decides the final order.
        ConcatinateSearchResults();

        RemoveUncheckedItemTypes();

        SortResults();

        StateHasChanged();
    }

    /// <summary>
    /// Sort defaults to Name, the enum's first value, which matches the name button being
    /// highlighted at start. Type sorting groups items by their numeric Type and then by name
    /// within each group. A null entry gets type 0 and name "". Every non-null item must implement
    /// ITyped, because the cast is direct.
    /// </summary>
    private void SortResults()
    {
        // Sort the combined list
        switch (Sort)
        {
            case Sorts.Name:
                {
                    // Name order uses CustomStringComparer on the name, with null names treated as
                    // "".
                    sortedDevices = concatinatedDevices
                    .OrderBy(x => x?.Name ?? "", new CustomStringComparer()).ToList();
                }
                break;

            case Sorts.Type:
                {
                    sortedDevices = concatinatedDevices
                        .OrderBy(x => x == null ? 0 : ((ITyped)x).Type)
                        .ThenBy(x => x?.Name ?? "", new CustomStringComparer()).ToList();
                }
                break;
        }
    }

    /// <summary>
    /// Applies the device-kind toggles from the state service to the combined list. Intercoms are
    /// split by their Type value. Types 1 and 4, and any intercom with IsLink, follow
    /// ShowDeviceIntercoms. Type 2 follows ShowDeviceBeltpacks. Types 6 and 7 follow
    /// ShowVirtualPanels. An intercom with any other Type and IsLink false stays whatever these
    /// toggles say.
    /// </summary>
    private void RemoveUncheckedItemTypes()
    {
        if (!stateService.ShowDeviceIntercoms)
        {
            // IsLink is checked regardless of Type, so a link intercom of type 2 is removed by
            // this toggle as well as by the beltpack one.
            concatinatedDevices.RemoveAll(x => x is Shared.Dtos.Intercom && (((Shared.Dtos.Intercom)x).Type == 1 || ((Shared.Dtos.Intercom)x).Type == 4 || ((Shared.Dtos.Intercom)x).IsLink));
        }

        if (!stateService.ShowDeviceBeltpacks)
        {
            concatinatedDevices.RemoveAll(x => x is Shared.Dtos.Intercom && ((Shared.Dtos.Intercom)x).Type == 2);
        }

        if (!stateService.ShowDeviceVirtualPorts)
        {
            concatinatedDevices.RemoveAll(x => x is VirtualPort);
        }

        if (!stateService.ShowDeviceXNodes)
        {
            concatinatedDevices.RemoveAll(x => x is Shared.Dtos.Node);
        }

        if (!stateService.ShowVirtualPanels)
        {
            // Types 6 and 7 are removed in two passes, and both count as virtual panels.
            concatinatedDevices.RemoveAll(x => x is Shared.Dtos.Intercom intercom && intercom.Type == 6);
            concatinatedDevices.RemoveAll(x => x is Shared.Dtos.Intercom intercom && intercom.Type == 7);
        }

        if (!stateService.ShowExpansionPanels)
        {
            concatinatedDevices.RemoveAll(x => x is Shared.Dtos.ExpansionPanel);
        }

        if (!stateService.ShowMisc)
        {
            // Web links fall under the misc toggle.
            concatinatedDevices.RemoveAll(x => x is Shared.Dtos.WebLink);
            concatinatedDevices.RemoveAll(x => x is ManualAdvert);
        }
    }

    private void ConcatinateSearchResults()
    {
        concatinatedDevices.AddRange(filteredIntercoms);
        concatinatedDevices.AddRange(filteredNodes);
        concatinatedDevices.AddRange(filteredVirtualPorts);
        concatinatedDevices.AddRange(filteredExpansionPanels);
        concatinatedDevices.AddRange(filteredWebLinks);
    }

    /// <summary>
    /// Clears the current list objects in place. The Filter methods then assign new lists to the
    /// filtered fields, and SortResults replaces sortedDevices.
    /// </summary>
    private void ClearLists()
    {
        sortedDevices.Clear();
        concatinatedDevices.Clear();
        filteredIntercoms.Clear();
        filteredNodes.Clear();
        filteredVirtualPorts.Clear();
        filteredExpansionPanels.Clear();
        filteredWebLinks.Clear();
    }

    /// <summary>
    /// Web links are matched by name alone; empty search criteria keep every web link.
    /// </summary>
    private List<IDataObject> FilterWebLinks(IEnumerable<Zone> zones, string searchCritera)
    {
        var filteredDevices = new List<IDataObject>();

        if (!string.IsNullOrEmpty(searchCritera))
        {
            // Case-insensitive substring match, done with ToLower on both sides: "desk" matches
            // "Front Desk 2". A null name becomes "", so it never matches a non-empty search.
            filteredDevices.AddRange(dataService.Data.WebLinks.Where(x => (x.Name ?? "").ToLower().Contains(searchCritera.ToLower())));
        }
        else
        {
            filteredDevices.AddRange(dataService.Data.WebLinks);
        }

        return filteredDevices;
    }

    /// <summary>
    /// Keeps intercoms in the selected scene, then applies the name search and zone membership,
    /// then drops IP-excluded devices unless the data service asks to show them. An intercom passes
    /// the zone test if any one selected zone's CheckZoneMembership accepts its command string and
    /// id.
    /// </summary>
    private List<IDataObject> FilterIntercoms(IEnumerable<Zone> zones, string searchCritera)
    {
        var filteredDevices = new List<IDataObject>();

        if (!string.IsNullOrEmpty(searchCritera))
        {
            // With no scene selected, SceneId is compared against null.
            filteredDevices.AddRange(dataService.Data.Intercoms.Where(x => x.SceneId == stateService.SelectedScene?.Id)
                .Where(x => (x.Name ?? "").ToLower().Contains(searchCritera.ToLower()))
                .Where(x => zones is null ||
                            !zones.Any() ||
                            zones.Any(zone => zone.CheckZoneMembership(x.CommandString, x.Id))));
        }
        else
        {
            filteredDevices.AddRange(
                dataService.Data.Intercoms.Where(x => x.SceneId == stateService.SelectedScene?.Id)
                    .Where(x => zones is null ||
                                !zones.Any() ||
                                zones.Any(zone => zone.CheckZoneMembership(x.CommandString, x.Id))));
        }

        // The exclusion step runs after either branch, so it applies whether or not a search is
        // active.
        if (!dataService.Data.ShowExcludedDevices)
        {
            filteredDevices.RemoveAll(x => x is IDevice device && device.IsIpExcluded);
        }

        return filteredDevices;
    }

    /// <summary>
    /// Follows the same search, zone and exclusion rules as FilterIntercoms, but with no scene
    /// restriction, so panels from every scene can appear.
    /// </summary>
    private List<IDataObject> FilterExpansionPanels(IEnumerable<Zone> zones, string searchCritera)
    {
        var filteredDevices = new List<IDataObject>();

        if (!string.IsNullOrEmpty(searchCritera))
        {
            filteredDevices.AddRange(dataService.Data.ExpansionPanels.Where(x => (x.Name ?? "").ToLower().Contains(searchCritera.ToLower()))
                .Where(x => zones is null ||
                            !zones.Any() ||
                            zones.Any(zone => zone.CheckZoneMembership(x.CommandString, x.Id))));
        }
        else
        {
            filteredDevices.AddRange(
                dataService.Data.ExpansionPanels.Where(x => zones is null ||
                            !zones.Any() ||
                            zones.Any(zone => zone.CheckZoneMembership(x.CommandString, x.Id))));
        }

        if (!dataService.Data.ShowExcludedDevices)
        {
            filteredDevices.RemoveAll(x => x is IDevice device && device.IsIpExcluded);
        }

        return filteredDevices;
    }

    /// <summary>
    /// Follows the same search, zone and exclusion rules as FilterIntercoms, but nodes are not
    /// restricted to the selected scene.
    /// </summary>
    private List<IDataObject> FilterNodes(IEnumerable<Zone> zones, string searchCritera)
    {
        var filteredDevices = new List<IDataObject>();

        if (!string.IsNullOrEmpty(searchCritera))
        {
            filteredDevices.AddRange(dataService.Data.Nodes.Where(x => (x.Name ?? "").ToLower().Contains(searchCritera.ToLower()))
                .Where(x => zones is null ||
                            !zones.Any() ||
                            zones.Any(zone => zone.CheckZoneMembership(x.CommandString, x.Id))));
        }
        else
        {
            filteredDevices.AddRange(
                dataService.Data.Nodes.Where(x => zones is null ||
                            !zones.Any() ||
                            zones.Any(zone => zone.CheckZoneMembership(x.CommandString, x.Id))));
        }

        if (!dataService.Data.ShowExcludedDevices)
        {
            filteredDevices.RemoveAll(x => x is IDevice device && device.IsIpExcluded);
        }

        return filteredDevices;
    }

    /// <summary>
    /// Applies the same scene, search and zone rules as for intercoms. There is no exclusion step
    /// here, so virtual ports are listed whatever ShowExcludedDevices says.
    /// </summary>
    private List<IDataObject> FilterVirtualPorts(IEnumerable<Zone> zones, string searchCritera)
    {
        var filteredDevices = new List<IDataObject>();

        if (!string.IsNullOrEmpty(searchCritera))
        {
            filteredDevices.AddRange(dataService.Data.VirtualPorts.Where(x => x.SceneId == stateService.SelectedScene?.Id)
                .Where(x => (x.Name ?? "").ToLower().Contains(searchCritera.ToLower()))
                .Where(x => zones is null ||
                            !zones.Any() ||
                            zones.Any(zone => zone.CheckZoneMembership(x.CommandString, x.Id))));
        }
        else
        {
            filteredDevices.AddRange(dataService.Data.VirtualPorts.Where(x => x.SceneId == stateService.SelectedScene?.Id)
                .Where(x => zones is null ||
                            !zones.Any() ||
                            zones.Any(zone => zone.CheckZoneMembership(x.CommandString, x.Id))));
        }

        return filteredDevices;
    }

    private enum Sorts
    {
        Name,
        Type
    }

    private Sorts Sort { get; set; }

    /// <summary>
    /// Handles both service events, so outside changes to filters, toggles or device data reach the
    /// list.
    /// </summary>
    private void StateChanged()
    {
        PerformFiltering();
        StateHasChanged();
    }

    /// <summary>
    /// Subscribes to the service events, which Dispose must undo, and builds all context buttons
    /// once. The button lambdas read stateService.SelectedDevice when they run rather than
    /// capturing a selection here.
    /// </summary>
    protected override void OnInitialized()
    {
        // Handle State Changes
        stateService.StateChange += StateChanged;
        dataService.DevicesChanged += StateChanged;


        #region Context Commands

        //
        // Globals
        //
        sortNameButton = new ContextButton()
        {
            DataId = "devicesSortName",
            Text = "SORT NAME",
            Colour = "dashboard-item-highlight",
            Action = x =>
            {
                // Moves the highlight so only the active sort button is coloured, then refilters,
                // which also re-sorts and re-renders. The null checks cover field order:
                // sortTypeButton is assigned only after this lambda is created.
                Sort = Sorts.Name;

                if (sortNameButton is not null)
                {
                    sortNameButton.Colour = "dashboard-item-highlight";
                }

                if (sortTypeButton is not null)
                {
                    sortTypeButton.Colour = "dashboard-button-default";
                }

                PerformFiltering();
            }
        };

        sortTypeButton = new ContextButton()
        {
            DataId = "devicesSortType",
            Text = "SORT TYPE",
            Action = x =>
            {
                Sort = Sorts.Type;

                if (sortTypeButton is not null)
                {
                    sortTypeButton.Colour = "dashboard-item-highlight";
                }

                if (sortNameButton is not null)
                {
                    sortNameButton.Colour = "dashboard-button-default";
                }

                PerformFiltering();
            }
        };

        // These global buttons are shown whatever is selected: Add opens the add dialog without
        // data, followed by the two sort buttons.
        globalButtons = new List<ContextButton>()
        {
            new()
            {
                Text = "Add",
                DataId = "devicesAdd",
                Action = x => dialogService.ShowDialog(typeof(AddDeviceDialog))
            },
            sortNameButton,
            sortTypeButton
        };

        editNodeButton = new ContextButton()
        {
            DataId = "devicesEdit",
            Text = "Edit",
            Action = _ =>
            {
                // The action ignores its argument and reads the first selected item. A selection
                // that is not a node passes null as the dialog's Data.
                var node = stateService.SelectedDevice?.FirstOrDefault() as Shared.Dtos.Node;
                dialogService.ShowDialog(typeof(EditNodeDialog), "Data",
                    node is null ? null : DeepCopyByJsonSerializer.DeepCopyByJson(node));
            },
            UpdateState = (button, items) =>
            {
                // Enabled only when exactly one item is selected and it is a node. The other Edit
                // buttons use the same rule for their own type; a null selection leaves the button
                // disabled.
                button.IsEnabled = stateService.SelectedDevice?.Count == 1 &&
                                   stateService.SelectedDevice?.FirstOrDefault() is Shared.Dtos.Node;
            }
        };

        editIntercomButton = new ContextButton()
        {
            DataId = "devicesEdit",
            Text = "Edit",
            Action = _ =>
            {
                var intercom = stateService.SelectedDevice?.FirstOrDefault() as Shared.Dtos.Intercom;
                dialogService.ShowDialog(typeof(EditIntercomDialog), "Data",
                    intercom is null ? null : DeepCopyByJsonSerializer.DeepCopyByJson(intercom));
            },
            UpdateState = (button, items) =>
            {
                button.IsEnabled = stateService.SelectedDevice?.Count == 1 &&
                                   stateService.SelectedDevice?.FirstOrDefault() is Shared.Dtos.Intercom;
            }
        };

        editExpansionPanelButton = new ContextButton()
        {
            DataId = "devicesEdit",
            Text = "Edit",
            Action = _ =>
            {
                var panel = stateService.SelectedDevice?.FirstOrDefault() as Shared.Dtos.ExpansionPanel;
                dialogService.ShowDialog(typeof(EditExpansionPanelDialog), "Data",
                    panel is null ? null : DeepCopyByJsonSerializer.DeepCopyByJson(panel));
            },
            UpdateState = (button, items) =>
            {
                button.IsEnabled = stateService.SelectedDevice?.Count == 1 &&
                                   stateService.SelectedDevice?.FirstOrDefault() is Shared.Dtos.ExpansionPanel;
            }
        };


        editVirtualPortButton = new ContextButton()
        {
            DataId = "devicesEdit",
            Text = "Edit",
            Action = _ =>
            {
                var virtualPort = stateService.SelectedDevice?.FirstOrDefault() as VirtualPort;
                dialogService.ShowDialog(typeof(EditVirtualPortDialog), "Data",
                    virtualPort is null ? null : DeepCopyByJsonSerializer.DeepCopyByJson(virtualPort));
            },
            UpdateState = (button, items) =>
            {
                button.IsEnabled = stateService.SelectedDevice?.Count == 1 &&
                                   stateService.SelectedDevice?.FirstOrDefault() is VirtualPort;
            }
        };

        editWebLinkButton = new ContextButton()
        {
            DataId = "webLinkEdit",
            Text = "Edit",
            Action = _ =>
            {
                // Uses the edit dialog from the WebLink components namespace, not one from this
                // folder.
                var selectedWebLink = stateService.SelectedDevice?.FirstOrDefault() as Shared.Dtos.WebLink;
                dialogService.ShowDialog(typeof(Components.WebLink.EditWebLinkDialog), "Data",
                    selectedWebLink is null ? null : DeepCopyByJsonSerializer.DeepCopyByJson(selectedWebLink));
            },
            UpdateState = (button, items) =>
            {
                // Enabled only for a single selected web link whose WasConfigCreated is false. The
                // loop ANDs that flag over every selected web link.
                button.IsEnabled = stateService.SelectedDevice?.Count == 1 &&
                                   stateService.SelectedDevice?.FirstOrDefault() is Shared.Dtos.WebLink;

                // All selected need to have WasConfigCreated set to false
                if (stateService.SelectedDevice is not null)
                {
                    foreach (var item in stateService.SelectedDevice)
                    {
                        if (item is Shared.Dtos.WebLink webLink)
                        {
                            button.IsEnabled = button.IsEnabled && !webLink.WasConfigCreated;
                        }
                    }
                }
            }
        };


        // Rules for the type-keyed buttons: Delete is enabled for any non-empty selection. Manage,
        // Navigate and Assign need exactly one selected item of any kind. Edit and Remote need
        // exactly one item of the matching type. Manage passes its argument through an as-cast, so
        // an item of another type makes GetManagerUrl return an empty string.
        contextButtons = new()
        {
            { typeof(Shared.Dtos.Intercom), new()
                {
                    editIntercomButton,
                    new ContextButton()
                    {
                        Text = "Manage",
                        DataId = "devicesManage",
                        Action = async x => await js.InvokeVoidAsync("blazorOpen", GetManagerUrl(x as Shared.Dtos.Intercom), "_blank"),
                        UpdateState = (button, items) => button.IsEnabled = stateService.SelectedDevice?.Count == 1
                    },
                    new ContextButton()
                    {
                        Text = "Assign",
                        DataId = "devicesAssign",
                        Action = x => dialogService.ShowDialog(typeof(AssignDialog), "Data", stateService.SelectedDevice?.ToArray()),
                        UpdateState = (button, items) => button.IsEnabled = stateService.SelectedDevice?.Count == 1
                    },
                    new ContextButton()
                    {
                        Text = "Remote",
                        DataId = "devicesRemote",
                        Action = x => ShowRemote(x as Shared.Dtos.Intercom),
                        UpdateState = (button, items) => button.IsEnabled = stateService.SelectedDevice?.Count == 1 &&
                                                                            stateService.SelectedDevice
                                                                                ?.FirstOrDefault() is Shared.Dtos.Intercom
                    },
                    new ContextButton()
                    {
                        Text = "Delete",
                        DataId = "devicesDelete",
                        Action = x => DeleteDevice(),
                        Colour = "dashboard-button-cancel",
                        UpdateState = (button, items) =>
                        {
                            // For a null selection the lifted comparison is false, so Delete stays
                            // disabled.
                            button.IsEnabled = stateService.SelectedDevice?.Count > 0;
                        }
                    }
                }
            },
            { typeof(Shared.Dtos.Node), new()
                {
                    editNodeButton,
                    new ContextButton()
                    {
                        Text = "Manage",
                        DataId = "devicesManage",
                        Action = async x => await js.InvokeVoidAsync("blazorOpen", GetManagerUrl(x as Shared.Dtos.Node), "_blank"),
                        UpdateState = (button, items) => button.IsEnabled = stateService.SelectedDevice?.Count == 1
                    },
                    new ContextButton()
                    {
                        Text = "Delete",
                        DataId = "devicesDelete",
                        Action = x => DeleteDevice(),
                        Colour = "dashboard-button-cancel",
                        UpdateState = (button, items) =>
                        {
                            button.IsEnabled = stateService.SelectedDevice?.Count > 0;
                        }
                    }
                }
            },
            { typeof(VirtualPort), new()
                {
                    editVirtualPortButton,
                    new ContextButton()
                    {
                        Text = "Delete",
                        DataId = "devicesDelete",
                        Action = x => DeleteDevice(),
                        Colour = "dashboard-button-cancel",
                        UpdateState = (button, items) =>
                        {
                            button.IsEnabled = stateService.SelectedDevice?.Count > 0;
                        }
                    }
                }
            },
            {
                typeof(DtoVisualizer), new()
                {
                    new ContextButton()
                    {
                        Text = "Delete",
                        DataId = "devicesDelete",
                        UpdateState = (b, i) => { }
                    }
                }
            },
            { typeof(Shared.Dtos.ExpansionPanel), new()
                {
                    editExpansionPanelButton,
                    new ContextButton()
                    {
                        Text = "Manage",
                        DataId = "devicesManage",
                        Action = async x => await js.InvokeVoidAsync("blazorOpen", GetManagerUrl(x as Shared.Dtos.ExpansionPanel), "_blank"),
                        UpdateState = (button, items) => button.IsEnabled = stateService.SelectedDevice?.Count == 1
                    },
                    new ContextButton()
                    {
                        Text = "Delete",
                        DataId = "devicesDelete",
                        Action = x => DeleteDevice(),
                        Colour = "dashboard-button-cancel",
                        UpdateState = (button, items) =>
                        {
                            button.IsEnabled = stateService.SelectedDevice?.Count > 0;
                        }
                    }
                }
            },
            { typeof(Shared.Dtos.WebLink), new()
                {
                    editWebLinkButton,
                    new ContextButton()
                    {
                        Text = "Navigate",
                        DataId = "webLinkManage",
                        Action = async x => await js.InvokeVoidAsync("blazorOpen", GetWebLinkManagerUrl(x as Shared.Dtos.WebLink), "_blank"),
                        UpdateState = (button, items) => button.IsEnabled = stateService.SelectedDevice?.Count == 1
                    },
                    new ContextButton()
                    {
                        Text = "Delete",
                        DataId = "webLinkDelete",
                        Action = x => DeleteDevice(),
                        Colour = "dashboard-button-cancel",
                        UpdateState = (button, items) =>
                        {
                            // Example: with three items selected and one web link having
                            // WasConfigCreated true, the button is disabled. Selected items that
                            // are not web links do not affect this check.
                            button.IsEnabled = stateService.SelectedDevice?.Count > 0;

                            // Check and make sure none of the selected have WasConfigCreated set to true
                            if (stateService.SelectedDevice is not null)
                            {
                                foreach (var item in stateService.SelectedDevice)
                                {
                                    if (item is Shared.Dtos.WebLink webLink)
                                    {
                                        button.IsEnabled = button.IsEnabled && !webLink.WasConfigCreated;
                                    }
                                }
                            }
                        }
                    }
                }
            },
        };
        #endregion
    }

    /// <summary>
    /// Confirms the deletion and then removes the selected devices through the API, with one path
    /// for several items and another for a single item. The selection is copied into an array up
    /// front; the confirmation callbacks work from that snapshot, while the last statement clears
    /// the live list.
    /// </summary>
    private void DeleteDevice()
    {
        var selectedItems = stateService.SelectedDevice?.ToArray();

        if (stateService.SelectedDevice is null)
        {
            return;
        }

        // With exactly one item selected, isMultipleSelection is false and the single-device path
        // runs.
        var isMultipleSelection = stateService.SelectedDevice.Count > 1;

        if (stateService.SelectedDevice is null)
        {
            return;
        }

        if (isMultipleSelection)
        {
            dialogService.ShowAreYouSure("Are you sure you want to delete the selected devices?", async () =>
            {
                var sendCommands = new List<ApiCommand>();

                if (selectedItems is not null && selectedItems.Any())
                {
                    foreach (var device in selectedItems)
                    {
                        // Items that do not expose a command string cannot be addressed by an API
                        // command and are skipped.
                        if (device is not ICommandStringMappable commandMappable)
                        {
                            continue;
                        }

                        // Permission is checked item by item. The first refusal shows a message
                        // and returns before anything is sent, so a selection with any refused
                        // item deletes nothing.
                        if (userService.CheckAccess(commandMappable.CommandString, CommandOperators.Remove, device))
                        {
                            // Builds each remove command from a fresh one: first the command
                            // string, then the id, then the Remove operation. All the commands go
                            // out together in one SendCommandAsync call.
                            sendCommands.Add(ApiCommandHelpers.Remove(ApiCommandHelpers.ID(
                                ApiCommandHelpers.CommandString(ApiCommand.Create(), commandMappable.CommandString),
                                device.Id)));
                        }
                        else
                        {
                            dialogService.ShowMessageBox("Delete Device",
                                "You do not have permission to delete " + device.Id);
                            return;
                        }
                    }

                    await apiService.SendCommandAsync(sendCommands);
                }

                // Reached only when no permission was refused, including when the snapshot was
                // empty.
                stateService.SelectedDevice = null;
            });
        }
        else
        {
            // The second callback handles cancel by closing the top dialog.
            dialogService.ShowAreYouSure("Are you sure you want to delete this device?", async () =>
            {
                if (stateService.SelectedDevice is not null)
                {
                    if (selectedItems?.Any() == true)
                    {
                        var singleDeviceToDelete = selectedItems.First();
                        if (singleDeviceToDelete is ICommandStringMappable commandMappable)
                        {
                            // A successful removal also clears the shared selection; a refusal
                            // leaves it as it was and shows a message.
                            if (userService.CheckAccess(commandMappable.CommandString, CommandOperators.Remove, singleDeviceToDelete))
                            {
                                await apiService.SendCommandAsync(ApiCommandHelpers.Remove(ApiCommandHelpers.ID(
                                    ApiCommandHelpers.CommandString(ApiCommand.Create(), commandMappable.CommandString),
                                    singleDeviceToDelete.Id)));

                                stateService.SelectedDevice = null;
                            }
                            else
                            {
                                dialogService.SupressAutoClose = true;
                                dialogService.ShowMessageBox("Delete Device",
                                    "You do not have permission to delete this device.");
                            }
                        }
                    }
                }
            }, () => { dialogService.CloseTopDialog(); });
        }

        // Runs on every path through the method; the delete callbacks use the selectedItems
        // snapshot rather than this list.
        stateService.SelectedDevice?.Clear();
    }

    /// <summary>
    /// Opens an intercom's remote page in a PanelRemote dialog sized from its type, key count and
    /// attached expansion panels. For a proxied intercom with base B and id X, B/proxy/X/system
    /// loses "/system" and becomes B/proxy/X/remote?nomenu=1.
    /// </summary>
    private void ShowRemote(Shared.Dtos.Intercom intercom)
    {
        var managerUrl = GetManagerUrl(intercom)?.Replace("/system", string.Empty);

        if (!string.IsNullOrEmpty(managerUrl) && intercom is not null)
        {
            managerUrl += "/remote?nomenu=1";

            // Defaults are 1536 wide and 320 high, or 640 high above 16 keys. Type 2 narrows the
            // width to 640. For type 6 with 8 keys the size is 1140 by 260; with 4 keys it is 375
            // by 260.
            var width = 1536;
            var height = intercom?.KeyCount > 16 ? 640 : 320;

            // Adjust the width and height based on the intercom type
            switch (intercom?.Type)
            {
                case 2:
                    width = 640;
                    break;
                case 6:
                    width = intercom?.KeyCount > 4 ? 1140 : 375;
                    height = intercom?.KeyCount > 16 ? 420 : 260;
                    break;
            }

            // Check if this device has expansion panels and adjust the remote size
            var expansionPanelCount =
                dataService.Data.ExpansionPanels.Where(x =>
                    !string.IsNullOrEmpty(x.Id) && !x.IsManual && intercom != null &&
                    intercom.ExpansionPanels.Contains(x.Id)).Count();

            // Each matching panel adds 320, so a type 6 intercom with 8 keys and 2 panels ends at
            // 260 + 640 = 900 high. Only panels with a non-empty id, not marked manual, and listed
            // in the intercom's ExpansionPanels are counted.
            height += 320 * expansionPanelCount;

            dialogService.ShowDialog(typeof(Components.Dialogs.PanelRemote), new Dictionary<string, object>()
            {
                { "Url", managerUrl },
                { "Width", width },
                { "Height", height },
                { "Title", intercom?.Name }
            });
        }
    }

    /// <summary>
    /// Detaches both handlers. Without this the services would keep a reference to this instance
    /// and keep calling StateChanged on it after it is removed.
    /// </summary>
    void IDisposable.Dispose()
    {
        stateService.StateChange -= StateChanged;
        dataService.DevicesChanged -= StateChanged;
    }

    /// <summary>
    /// A double-click runs the same action as the Edit button for the item's type. Those actions
    /// ignore the argument passed here and read the first selected item instead.
    /// </summary>
    private void OnDoubleClick(IDataObject context)
    {
        if (context is Shared.Dtos.Node)
        {
            if (editNodeButton is not null && editNodeButton.Action is not null)
            {
                editNodeButton.Action(context);
            }
        }
        else if (context is Shared.Dtos.Intercom)
        {
            if (editIntercomButton is not null && editIntercomButton.Action is not null)
            {
                editIntercomButton.Action(context);
            }
        }
        else if (context is Shared.Dtos.ExpansionPanel)
        {
            if (editExpansionPanelButton is not null && editExpansionPanelButton.Action is not null)
            {
                editExpansionPanelButton.Action(context);
            }
        }
        else if (context is VirtualPort)
        {
            if (editVirtualPortButton is not null && editVirtualPortButton.Action is not null)
            {
                editVirtualPortButton.Action(context);
            }
        }
        else if (context is Shared.Dtos.WebLink)
        {
            if (editWebLinkButton is not null && editWebLinkButton.Action is not null)
            {
                editWebLinkButton.Action(context);
            }
        }
    }

    /// <summary>
    /// Publishes the first selected item as SelectedVirtualPort when it is a virtual port,
    /// otherwise null, then re-renders and notifies the parent.
    /// </summary>
    public void OnClick(ItemClickedEventArgs e)
    {
        stateService.SelectedVirtualPort = stateService.SelectedDevice?.FirstOrDefault() as VirtualPort;
        Update();
    }

    /// <summary>
    /// Without proxying, this falls back to the direct URL built from the first selected item. With
    /// proxying, a trailing slash is added to the base URI if missing, so base B and id X give
    /// B/proxy/weblink/X/; an empty id gives an empty string.
    /// </summary>
    private string GetWebLinkManagerUrl(Shared.Dtos.WebLink? device)
    {
        if (device is null)
        {
            return string.Empty;
        }

        if (!device.UseProxy)
        {
            return GetDirectManagerUrl();
        }

        var managerUri = NavigationManager.BaseUri.EndsWith('/')
            ? NavigationManager.BaseUri
            : NavigationManager.BaseUri + "/";

        var id = string.Empty;
        var ending = "";

        if (device is not null)
        {
            id = device.Id;
            ending = "/";
        }

        if (string.IsNullOrEmpty(id))
        {
            return string.Empty;
        }

        return managerUri + "proxy/weblink/" + id + ending;
    }

    /// <summary>
    /// A proxied URL is the base URI plus "proxy/", the id and an ending that depends on the type:
    /// /system for intercoms and expansion panels, / for nodes. Any other device type leaves id
    /// empty, and the method returns an empty string.
    /// </summary>
    private string GetManagerUrl(IDevice? device)
    {
        if (device is null)
        {
            return string.Empty;
        }

        if (!device.UseProxy)
        {
            return GetDirectManagerUrl();
        }

        var managerUri = NavigationManager.BaseUri.EndsWith('/')
            ? NavigationManager.BaseUri
            : NavigationManager.BaseUri + "/";

        var id = string.Empty;
        var ending = "";

        switch (device)
        {
            case Shared.Dtos.Intercom intercom:
                id = intercom.Id;
                ending = "/system";
                break;
            case Shared.Dtos.Node node:
                id = node.Id;
                ending = "/";
                break;
            case Shared.Dtos.ExpansionPanel panel:
                id = panel.Id;
                ending = "/system";
                break;
            case Shared.Dtos.WebLink webLink:
                // Returns before the id check, so a proxied web link yields its raw Address and
                // never gets a proxy path here.
                return webLink.Address;
        }

        if (string.IsNullOrEmpty(id))
        {
            return string.Empty;
        }

        return managerUri + "proxy/" + id + ending;
    }

    private string GetDirectManagerUrl()
    {
        var managePrefix = dataService.Data.ManagePrefix;

        if (string.IsNullOrEmpty(managePrefix))
        {
            managePrefix = "http://";
        }

        var ip = string.Empty;
        int? webPort = null;

        // A selection of any other type, or none, leaves ip empty and webPort null.
        switch (stateService.SelectedDevice?.FirstOrDefault())
        {
            case Shared.Dtos.Intercom intercom:
                ip = intercom.IpAddress ?? string.Empty;
                webPort = intercom.WebPort;
                break;

            case Shared.Dtos.Node node:
                ip = node.IpAddress ?? string.Empty;
                break;

            case Shared.Dtos.ExpansionPanel panel:
                ip = panel.IpAddress ?? string.Empty;
                webPort = panel.WebPort;
                break;
            case Shared.Dtos.WebLink webLink:
                ip = webLink.Address;
                break;
        }

        if (!string.IsNullOrEmpty(ip))
        {
            // Check if the ip has a protocol on the front of it
            if (ip.StartsWith("https:", true, null) || ip.StartsWith("http:", true, null) || ip.StartsWith("/"))
            {
                return ip;
            }
        }

        // An empty address still produces the prefix plus any port.
        var portSection = webPort is null ? "" : $":{webPort}";

        return managePrefix + ip + portSection;
    }
}
