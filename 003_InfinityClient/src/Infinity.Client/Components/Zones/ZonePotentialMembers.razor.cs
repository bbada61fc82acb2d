/*
 * Shows a searchable, tabbed picker of objects from `dataService.Data`, with one tab each for
 * scenes, inputs, outputs, GPI, GPO, groups, party lines, IFBs and devices. `OnParametersSet`
 * rebuilds all nine lists from the loaded data and the current search text. Typing in the search
 * box stores the text and calls `OnParametersSet` again, so the lists are refiltered on every
 * keystroke. `BuildRenderTree` adds the tab control only once data is loaded, and every tab's
 * virtual list reads and writes the single `selectedObject` field.
 */
using Infinity.Client.Components.Buttons;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Infinity.Client.Components.Zones
{
    /// <summary>
    /// A component for displaying potential zone members.
    /// </summary>
    public class ZonePotentialMembers : ComponentBase
    {
        /// <summary>
        /// Gets or sets the localizer.
        /// </summary>
        [Inject]
        IStringLocalizer<Resource> localizer { get; set; }

        /// <summary>
        /// Gets or sets the drag-drop service.
        /// </summary>
        [Inject]
        DragDropService dragDropService { get; set; }

        /// <summary>
        /// Gets or sets the state service.
        /// </summary>
        [Inject]
        StateService stateService { get; set; }

        /// <summary>
        /// Gets or sets the data service.
        /// </summary>
        [Inject]
        DataService dataService { get; set; }

        /// <summary>
        /// Gets or sets the database.
        /// </summary>
        [Parameter]
        public Data Database { get; set; }

        /// <summary>
        /// Shared by every tab: each `VirtualList` receives it as `SelectedItem`, and whichever
        /// list last reports a change overwrites it.
        /// </summary>
        private IDataObject selectedObject { get; set; }

        /// <summary>
        /// Starts empty; `LoadDevices` replaces it with a new list each time rather than clearing
        /// it.
        /// </summary>
        private List<IDataObject> deviceList = new List<IDataObject>();
        /// <summary>
        /// Null or empty means no filtering; otherwise the loaders keep items whose text contains
        /// it, ignoring case.
        /// </summary>
        private string searchCriteria { get; set; }

        private List<ContextButton> globalButtons;
        private Dictionary<Type, List<ContextButton>> contextButtons;

        /// <summary>
        /// Renders two nested divs; the `TabControl` is added only when `dataService.Data` is
        /// non-null, so before loading the divs render empty.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rounded-bl-md rounded-tl-md mb-[0.5px] flex flex-row h-full");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flex w-full h-full");
            if (dataService.Data != null)
            {
                builder.OpenComponent<TabControl>(4);
                // Switching tabs only requests a rerender of this component.
                builder.AddComponentParameter(5, "TabChanged", EventCallback.Factory.Create<TabPage>(this, TabChanged));
                builder.AddComponentParameter(6, "TabBoxItem", (RenderFragment)BuildSearchBox);
                builder.AddComponentParameter(7, "ChildContent", (RenderFragment)BuildTabPages);
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The input's value is written from `searchCriteria` but not bound back; `HandleInput`
        /// updates the field on each `oninput` event.
        /// </summary>
        private void BuildSearchBox(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mr-2");
            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "class", "bg-dashboard-search-background w-[200px]");
            builder.AddAttribute(4, "value", searchCriteria);
            builder.AddAttribute(5, "placeholder", (string)localizer[Resource.search]);
            builder.AddAttribute(6, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleInput));
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Each tab gets its own outer sequence number 0–8, and `BuildTabPage` wraps it in a
        /// region, so the inner numbers can repeat across tabs.
        /// </summary>
        private void BuildTabPages(RenderTreeBuilder builder)
        {
            BuildTabPage(builder, 0, localizer[Resource.scenes], CommandStrings.Scene, scenes);
            BuildTabPage(builder, 1, localizer[Resource.inputs], CommandStrings.Source, sources);
            BuildTabPage(builder, 2, localizer[Resource.outputs], CommandStrings.Destination, destinations);
            BuildTabPage(builder, 3, localizer[Resource.gpi], null, gpiPorts);
            BuildTabPage(builder, 4, localizer[Resource.gpo], null, gpoPorts);
            BuildTabPage(builder, 5, localizer[Resource.group], null, groups);
            BuildTabPage(builder, 6, localizer[Resource.partyline], null, partyLines);
            BuildTabPage(builder, 7, localizer[Resource.ifb], null, ifbs);
            BuildTabPage(builder, 8, localizer[Resource.devices], null, deviceList);
        }

        /// <summary>
        /// Builds `TabPage` &gt; `FlowList` &gt; `VirtualList`; when `items` is null the `FlowList`
        /// is rendered with no list inside it.
        /// </summary>
        private void BuildTabPage(RenderTreeBuilder builder, int sequence, string title, CommandStrings? commandString, IEnumerable<IDataObject> items)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<TabPage>(0);
            builder.AddComponentParameter(1, "Title", title);
            // Five tabs pass null, so for them `CommandString` is left at the `TabPage`'s own
            // default rather than set to null.
            if (commandString.HasValue)
            {
                builder.AddComponentParameter(2, "CommandString", commandString);
            }
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(pageBuilder =>
            {
                pageBuilder.OpenComponent<FlowList>(0);
                pageBuilder.AddComponentParameter(1, "class", "flex flex-auto h-[calc(100%_-_30px)]");
                pageBuilder.AddComponentParameter(2, "ChildContent", (RenderFragment)(listBuilder =>
                {
                    if (items != null)
                    {
                        listBuilder.OpenComponent<VirtualList>(0);
                        listBuilder.AddComponentParameter(1, "MultiSelect", true);
                        // Apart from `deviceList`, these are deferred LINQ queries. The list
                        // enumerates them against the current data collections, and the search
                        // lambdas read the `searchCriteria` field at that moment.
                        listBuilder.AddComponentParameter(2, "Items", items);
                        listBuilder.AddComponentParameter(3, "SelectedItem", selectedObject);
                        // The callback only stores the value. Because the callback is created with
                        // this component as receiver, Blazor rerenders the component after
                        // invoking it.
                        listBuilder.AddComponentParameter(4, "SelectedItemChanged", EventCallback.Factory.Create<IDataObject>(this, value => { selectedObject = value; }));
                        listBuilder.CloseComponent();
                    }
                }));
                pageBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void TabChanged()
        {
            StateHasChanged();
        }
            /// <summary>
            /// Makes the clicked device the shared selection; the mouse arguments are not used.
            /// </summary>
            private void OnDeviceClick(IDataObject device, MouseEventArgs e)
            {
                selectedObject = device;
            }
            /// <summary>
            /// Merges four collections into one materialized list: intercoms and virtual ports with
            /// no `SceneId`, plus all expansion panels and all nodes. Items are then filtered by
            /// name, so a search for "pan" keeps "Panel A" and drops unnamed items.
            /// </summary>
            private void LoadDevices()
            {
                deviceList = new List<IDataObject>();
                deviceList.AddRange(dataService.Data.Intercoms.Where(x => string.IsNullOrEmpty(x.SceneId)));
                deviceList.AddRange(dataService.Data.ExpansionPanels);
                deviceList.AddRange(dataService.Data.Nodes);
                deviceList.AddRange(dataService.Data.VirtualPorts.Where(x => string.IsNullOrEmpty(x.SceneId)));
                if (!string.IsNullOrEmpty(searchCriteria))
                {
                    // The null check is only here because this list mixes several collections; the
                    // other loaders do not guard against null elements.
                    deviceList = deviceList.Where(x => x != null && !string.IsNullOrEmpty(x.Name) && x.Name.Contains(searchCriteria, StringComparison.OrdinalIgnoreCase)).ToList();
                }
            }

        private void HandleInput(ChangeEventArgs e)
        {
            // A null event or value yields a null criterion, which clears the filter.
            searchCriteria = e?.Value?.ToString();
            // Calls the lifecycle method directly to reload every list; it ends with
            // `StateHasChanged`.
            OnParametersSet();
        }

        private IEnumerable<Group> groups;
        /// <summary>
        /// Keeps groups without a `SceneId` whose name matches the search.
        /// </summary>
        private void LoadGroups()
        {
            groups = dataService.Data.Groups.Where(x => string.IsNullOrEmpty(x.SceneId));
            if (!string.IsNullOrEmpty(searchCriteria))
            {
                groups = groups.Where(x => !string.IsNullOrEmpty(x.Name) && x.Name.Contains(searchCriteria, StringComparison.OrdinalIgnoreCase));
            }
        }

        private IEnumerable<Ifb> ifbs;
        private void LoadIfbs()
        {
            // Same as groups: only unassigned IFBs, matched on name.
            ifbs = dataService.Data.Ifbs.Where(x => string.IsNullOrEmpty(x.SceneId));
            if (!string.IsNullOrEmpty(searchCriteria))
            {
                ifbs = ifbs.Where(x => !string.IsNullOrEmpty(x.Name) && x.Name.Contains(searchCriteria, StringComparison.OrdinalIgnoreCase));
            }
        }
        private IEnumerable<PartyLine> partyLines;
        private void LoadPartyLines()
        {
            // Only party lines without a `SceneId`, matched on name.
            partyLines = dataService.Data.PartyLines.Where(x => string.IsNullOrEmpty(x.SceneId));
            if (!string.IsNullOrEmpty(searchCriteria))
            {
                partyLines = partyLines.Where(x => !string.IsNullOrEmpty(x.Name) && x.Name.Contains(searchCriteria, StringComparison.OrdinalIgnoreCase));
            }
        }
        private IEnumerable<GpiPort> gpiPorts;
        private void LoadGpiPorts()
        {
            // GPI ports are matched on `Node` rather than `Name`, so a search is compared against
            // the node text only.
            gpiPorts = dataService.Data.GpiPorts.Where(x => string.IsNullOrEmpty(x.SceneId));
            if (!string.IsNullOrEmpty(searchCriteria))
            {
                gpiPorts = gpiPorts.Where(x => !string.IsNullOrEmpty(x.Node) && x.Node.Contains(searchCriteria, StringComparison.OrdinalIgnoreCase));
            }
        }
        private IEnumerable<GpoPort> gpoPorts;
        private void LoadGpoPorts()
        {
            // GPO ports follow the GPI rule: no `SceneId`, matched on `Node`.
            gpoPorts = dataService.Data.GpoPorts.Where(x => string.IsNullOrEmpty(x.SceneId));
            if (!string.IsNullOrEmpty(searchCriteria))
            {
                gpoPorts = gpoPorts.Where(x => !string.IsNullOrEmpty(x.Node) && x.Node.Contains(searchCriteria, StringComparison.OrdinalIgnoreCase));
            }
        }
        private IEnumerable<Source> sources;
        private void LoadSources()
        {
            // Sources match on either name or node; for example, "stu" keeps a source named
            // "Studio Mic" and one whose `Node` is "Studio2".
            sources = dataService.Data.Sources.Where(x => string.IsNullOrEmpty(x.SceneId));
            if (!string.IsNullOrEmpty(searchCriteria))
            {
                sources = sources.Where(x => (!string.IsNullOrEmpty(x.Name) && x.Name.Contains(searchCriteria, StringComparison.OrdinalIgnoreCase)) || (!string.IsNullOrEmpty(x.Node) && x.Node.Contains(searchCriteria, StringComparison.OrdinalIgnoreCase)));
            }
        }
        private IEnumerable<Scene> scenes;
        private void LoadScenes()
        {
            // Scenes are not filtered by `SceneId`. Unnamed scenes and any name containing "live
            // backup" in any case, such as "Live Backup 2", are dropped before the search applies.
            scenes = dataService.Data.Scenes.Where(x => !string.IsNullOrEmpty(x.Name) && !x.Name.Contains("live backup", StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(searchCriteria))
            {
                scenes = scenes.Where(x => !string.IsNullOrEmpty(x.Name) && x.Name.Contains(searchCriteria, StringComparison.OrdinalIgnoreCase));
            }
        }
        private IEnumerable<Destination> destinations;
        private void LoadDestinations()
        {
            // Destinations use the same rule as sources: no `SceneId`, then a name or node match.
            destinations = dataService.Data.Destinations.Where(x => string.IsNullOrEmpty(x.SceneId));
            if (!string.IsNullOrEmpty(searchCriteria))
            {
                destinations = destinations.Where(x => (!string.IsNullOrEmpty(x.Name) && x.Name.Contains(searchCriteria, StringComparison.OrdinalIgnoreCase)) || (!string.IsNullOrEmpty(x.Node) && x.Node.Contains(searchCriteria, StringComparison.OrdinalIgnoreCase)));
            }
        }
        /// <summary>
        /// Without data, the method returns early and leaves every list at its previous value;
        /// before the first load, all lists except `deviceList` are null.
        /// </summary>
        protected override void OnParametersSet()
            {
                if (dataService.Data == null)
                {
                    return;
                }
                // The loaders are independent of each other; each reads `dataService.Data` and
                // `searchCriteria` and replaces one field.
                LoadDevices();
                LoadSources();
                LoadDestinations();
                LoadGpiPorts();
                LoadGpoPorts();
                LoadGroups();
                LoadIfbs();
                LoadPartyLines();
                LoadScenes();
                // Needed because `HandleInput` calls this method outside the normal parameter
                // cycle.
                StateHasChanged();
            }

        void ContextToggleClick()
        {
            // Flips the `ContextNodeObjects` flag held by the injected state service.
            stateService.ContextNodeObjects = !stateService.ContextNodeObjects;
        }

        /// <summary>
        /// Runs before the first `OnParametersSet`. It creates an empty global button list and a
        /// per-type map in which only `Source` has a button, labelled "Assign".
        /// </summary>
        protected override void OnInitialized()
        {
            globalButtons = new List<ContextButton>();
            contextButtons = new Dictionary<Type, List<ContextButton>>
            {
                { typeof(Source), new List<ContextButton> { new ContextButton { Text = "Assign", DataId = "zonePotentialMembersAssign" } } }
            };
        }
    }
}
