/*
 * Renders a two-tab editor for user-group permissions and user membership. Each render builds a
 * snapshot of the selected group's assigned objects, plus the objects it inherits through its
 * zones, and hands that snapshot to the render helpers. The selected group is read from the shared
 * StateService, which OnInitialized sets to the first user group. Every list shares one search
 * string and one multi-selection list. On the first tab, objects not yet assigned are listed in
 * sub-tabs next to a DragDropCommand target, configured with Adopt for drops and Release for drags
 * out. On the second tab, users are listed beside one such target per group, and context buttons
 * built once in OnInitialized open user dialogs, delete users after confirmation, or release
 * selected members through ApiService.
 */
#nullable disable
namespace Infinity.Client.Components.Users;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Infinity.Client.Components.Buttons;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Infinity.Shared.Tools;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

#pragma warning restore CS8618 

public class UserEditor : ComponentBase
{
    /// <summary>
    /// Button sets are built once in OnInitialized and reused on every render. The two dictionaries
    /// are keyed by the DTO type the buttons belong to, and the two lists hold buttons passed as
    /// GlobalButtons.
    /// </summary>
    private Dictionary<Type, List<ContextButton>> userGroupContextButtons;
    private Dictionary<Type, List<ContextButton>> userContextButtons;
    private List<ContextButton> userGlobalButtons;
    private List<ContextButton> userGroupAssignedGlobalButtons;
    
    [Parameter]
    public Data Database { get; set; }
    
    /// <summary>
    /// Filter text shared by every UserGroupMemberList on both tabs. It is written on each
    /// keystroke by the input in RenderSearchBox, so switching tabs keeps the same filter.
    /// </summary>
    private string searchCriteria { get; set; }
    
    /// <summary>
    /// Single selections of the available-object lists, one per sub-tab. Each is read and written
    /// through the getter and setter closures that RenderAvailableTabs passes to AddAvailableTab.
    /// The devices tab stores both intercoms and nodes in SelectedAvailableIntercom.
    /// </summary>
    public IDataObject SelectedAvailableGroup { get; set; }
    public IDataObject SelectedAvailableVirtualPort { get; set; }
    public IDataObject SelectedAvailableIfb { get; set; }
    public IDataObject SelectedAvailablePartyLine { get; set; }
    public IDataObject SelectedAvailableUser { get; set; }
    public IDataObject SelectedAvailableScene { get; set; }
    public IDataObject SelectedAvailableZone { get; set; }
    public IDataObject SelectedAvailableIntercom { get; set; }
    public IDataObject SelectedAvailableNode { get; set; }
    /// <summary>
    /// Passed to every UserGroupAssignedMembers as SelectedZone. DeleteUserAssigned reads it and
    /// clears it after a confirmed delete.
    /// </summary>
    public IDataObject SelectedAssignedMember { get; set; }
    public IDataObject SelectedAvailableSource { get; set; }
    public IDataObject SelectedAvailableDestination { get; set; }
    public IDataObject SelectedAvailableGpiPort { get; set; }
    public IDataObject SelectedAvailableGpoPort { get; set; }

    
    /// <summary>
    /// Multi-selection shared by every multi-select list. The lists write it back through
    /// SelectedItemsChanged, and TabChanged resets it to null, so a selection never carries over
    /// from one available tab to another.
    /// </summary>
    [Parameter]
    public List<IDataObject> SelectedItems { get; set; }
    
    [Parameter]
    public EventCallback<List<IDataObject>> SelectedItemsChanged { get; set; }

    [Inject] 
    private DialogService dialogService { get; set; }
    
    [Inject]
    private IStringLocalizer<Resource> localizer { get; set; }
    
    [Inject] 
    private ApiService apiService { get; set; }
    
    [Inject]
    private DragDropService dragDropService { get; set; }
    
    [Inject] 
    private StateService stateService { get; set; }
    
    [Inject]
    private DataService dataService { get; set; }

    /// <summary>
    /// Index of the active available-objects tab. It starts at 0 and is updated only by TabChanged.
    /// </summary>
    private int? CurrentTab { get; set; } = 0;

    /// <summary>
    /// Per-render snapshot of the selected group, built in BuildRenderTree and captured by the
    /// render fragments. Every collection is null when no group is selected, and the render helpers
    /// treat null as "nothing assigned".
    /// </summary>
    private sealed class UserGroupView
    {
        /// <summary>
        /// Objects from the Database collections whose ids appear in the group's id lists, in the
        /// order of those id lists.
        /// </summary>
        public Shared.Dtos.UserGroup UserGroup;
        public IEnumerable<Zone> Zones;
        public IEnumerable<Intercom> Intercoms;
        public IEnumerable<Node> Nodes;
        public IEnumerable<VirtualPort> VirtualPorts;
        public IEnumerable<Group> Groups;
        public IEnumerable<PartyLine> PartyLines;
        public IEnumerable<Ifb> Ifbs;
        public IEnumerable<Scene> Scenes;
        public IEnumerable<Source> Sources;
        public IEnumerable<Destination> Destinations;
        public IEnumerable<GpiPort> GpiPorts;
        public IEnumerable<GpoPort> GpoPorts;
        /// <summary>
        /// Objects of each kind that are members of the group's assigned zones, resolved by
        /// GetInheritecObjects; shown as inherited in the assigned-permissions panel.
        /// </summary>
        public IEnumerable<IDataObject> InheritedGroups;
        public IEnumerable<IDataObject> InheritedPartyLines;
        public IEnumerable<IDataObject> InheritedIfbs;
        public IEnumerable<IDataObject> InheritedScenes;
        public IEnumerable<IDataObject> InheritedIntercoms;
        public IEnumerable<IDataObject> InheritedNodes;
        public IEnumerable<IDataObject> InheritedVirtualPorts;
        public IEnumerable<IDataObject> InheritedSources;
        public IEnumerable<IDataObject> InheritedDestinations;
        public IEnumerable<IDataObject> InheritedGpiPorts;
        public IEnumerable<IDataObject> InheritedGpoPorts;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing is rendered until the Database parameter arrives, so the helpers below can read
        // Database without null checks.
        if (Database == null)
        {
            return;
        }

        // The as cast yields null when the state holds no group or an object of another type.
        // GetAssigned and GetInheritecObjects then return null, so the view shows no assignments.
        var userGroup = stateService.SelectedUserGroup as Shared.Dtos.UserGroup;

        // Each kind is matched by id against the full Database collection, so the view holds the
        // same instances the available lists enumerate. That is what lets the Contains checks in
        // RenderAvailableTabs hide already-assigned items.
        var view = new UserGroupView
        {
            UserGroup = userGroup,
            Zones = GetAssigned(userGroup, userGroup?.Zones, Database.Zones),
            Groups = GetAssigned(userGroup, userGroup?.Groups, Database.Groups),
            PartyLines = GetAssigned(userGroup, userGroup?.Partylines, Database.PartyLines),
            Ifbs = GetAssigned(userGroup, userGroup?.Ifbs, Database.Ifbs),
            Scenes = GetAssigned(userGroup, userGroup?.Scenes, Database.Scenes),
            Intercoms = GetAssigned(userGroup, userGroup?.Intercoms, Database.Intercoms),
            Nodes = GetAssigned(userGroup, userGroup?.Nodes, Database.Nodes),
            VirtualPorts = GetAssigned(userGroup, userGroup?.VirtualPorts, Database.VirtualPorts),
            Sources = GetAssigned(userGroup, userGroup?.Sources, Database.Sources),
            Destinations = GetAssigned(userGroup, userGroup?.Destinations, Database.Destinations),
            GpiPorts = GetAssigned(userGroup, userGroup?.GpiPorts, Database.GpiPorts),
            GpoPorts = GetAssigned(userGroup, userGroup?.GpoPorts, Database.GpoPorts)
        };

        // Inherited lists are computed from view.Zones, so they must be filled after the assigned
        // collections above. Each call keeps only zone members whose CommandString matches the
        // kind named in its last argument.
        view.InheritedGroups = GetInheritecObjects(userGroup, view.Zones, Database.Groups.ToList<IDataObject>(), CommandStrings.Group);
        view.InheritedPartyLines = GetInheritecObjects(userGroup, view.Zones, Database.PartyLines.ToList<IDataObject>(), CommandStrings.PartyLine);
        view.InheritedIfbs = GetInheritecObjects(userGroup, view.Zones, Database.Ifbs.ToList<IDataObject>(), CommandStrings.Ifb);
        view.InheritedScenes = GetInheritecObjects(userGroup, view.Zones, Database.Scenes.ToList<IDataObject>(), CommandStrings.Scene);
        view.InheritedIntercoms = GetInheritecObjects(userGroup, view.Zones, Database.Intercoms.ToList<IDataObject>(), CommandStrings.Intercom);
        view.InheritedNodes = GetInheritecObjects(userGroup, view.Zones, Database.Nodes.ToList<IDataObject>(), CommandStrings.Node);
        view.InheritedVirtualPorts = GetInheritecObjects(userGroup, view.Zones, Database.VirtualPorts.ToList<IDataObject>(), CommandStrings.VirtualPort);
        view.InheritedSources = GetInheritecObjects(userGroup, view.Zones, Database.Sources.ToList<IDataObject>(), CommandStrings.Source);
        view.InheritedDestinations = GetInheritecObjects(userGroup, view.Zones, Database.Destinations.ToList<IDataObject>(), CommandStrings.Destination);
        view.InheritedGpiPorts = GetInheritecObjects(userGroup, view.Zones, Database.GpiPorts.ToList<IDataObject>(), CommandStrings.GpiPort);
        view.InheritedGpoPorts = GetInheritecObjects(userGroup, view.Zones, Database.GpoPorts.ToList<IDataObject>(), CommandStrings.GpoPort);

        // Sequence numbers are hand-assigned constants, kept distinct across the whole component
        // and increasing within each builder. Blazor's diffing matches frames by these numbers, so
        // new frames need unused numbers placed in order.
        builder.OpenComponent<TabControl>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(tabs =>
        {
            tabs.OpenComponent<TabPage>(2);
            tabs.AddComponentParameter(3, "Title", "User Groups");
            tabs.AddAttribute(4, "ChildContent", (RenderFragment)(content => RenderUserGroupsTab(content, view)));
            tabs.CloseComponent();
            // The numbering jumps to 280 because 2 to 279 are taken by the user groups tab and its
            // nested fragments.
            tabs.AddMarkupContent(280, "\n        ");
            tabs.OpenComponent<TabPage>(281);
            tabs.AddComponentParameter(282, "Title", "Users");
            tabs.AddAttribute(283, "ChildContent", (RenderFragment)RenderUsersTab);
            tabs.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private IEnumerable<T> GetAssigned<T>(Shared.Dtos.UserGroup userGroup, IEnumerable<string> ids, IEnumerable<T> all) where T : IDataObject
    {
        // A missing group yields null rather than an empty sequence; callers check for null before
        // using the result.
        if (Database == null || userGroup == null)
        {
            return null;
        }

        // Inner join from ids to objects, in the order of ids. For example, ids ["b","a"] against
        // objects a, b and c yields b then a. Ids with no matching object are dropped, and a
        // repeated id yields the object twice. The join is lazy, so it runs each time the result
        // is enumerated.
        return ids.Join(all, x => x, y => y.Id, (x, y) => y);
    }

    private void RenderUserGroupsTab(RenderTreeBuilder builder, UserGroupView view)
    {
        var userGroup = view.UserGroup;

        // Left half: group list on top and, below it, options for the selected group. Right half:
        // available-object tabs on top and the group's assigned permissions below.
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "w-full h-full flex");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "w-[50%] h-full");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "flex flex-col h-full");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "h-[50%] mb-1 mr-1 flex-row");
        builder.OpenComponent<UserGroups>(13);
        builder.AddComponentParameter(14, "Database", Database);
        builder.CloseComponent();
        builder.CloseElement();

        // When no group is selected, a prompt takes the place of the options panel inside the same
        // column.
        if (userGroup != null)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "h-[50%] mr-1 mt-1 rounded-tr-md mt-[1px] bg-dashboard-background p-1");
            builder.OpenComponent<UserGroupOptions>(17);
            builder.AddComponentParameter(18, "UserGroup", userGroup);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(19, "<p>Select a user group.</p>");
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(20, "\n                ");

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "flex flex-col w-[50%] ");
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "rounded-bl-md bg-dashboard-background p-1 h-[50%] flex flex-col");
        builder.OpenComponent<TabControl>(25);
        // The tab control reports changes to TabChanged, which clears the shared multi-selection.
        // Its TabBoxItem slot holds the search input.
        builder.AddComponentParameter(26, "TabChanged", EventCallback.Factory.Create<TabPage>(this, TabChanged));
        builder.AddAttribute(27, "TabBoxItem", (RenderFragment)RenderSearchBox);
        builder.AddAttribute(35, "ChildContent", (RenderFragment)(tabs => RenderAvailableTabs(tabs, view)));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(154, "\n                    ");

        builder.OpenElement(155, "div");
        builder.AddAttribute(156, "class", "flex flex-row h-[50%] rounded-tl-md mt-1 mb-[0.5px] bg-dashboard-background p-1 h-[50%]");
        // Admin and super groups get a notice instead of a drop target, so nothing can be dragged
        // in or out of them. A null group falls through to the editable branch and renders with a
        // null Parent.
        if (userGroup != null && (userGroup.IsAdmin || userGroup.IsSuper))
        {
            builder.AddMarkupContent(157, "<div class=\"flex items-center justify-center h-full w-full\"><p>This user group contains everything and cannot be edited. </p></div>");
        }
        else
        {
            // Drop target for the selected group. Dropping an item is configured with the Adopt
            // operator and dragging one out with Release, limited to the twelve listed object
            // kinds.
            builder.OpenComponent<DragDropCommand>(158);
            builder.AddComponentParameter(159, "CommandString", CommandStrings.UserGroup);
            builder.AddComponentParameter(160, "DropInCommandOperator", CommandOperators.Adopt);
            builder.AddComponentParameter(161, "DragOutCommandOperator", CommandOperators.Release);
            builder.AddComponentParameter(162, "AcceptableItemTypes", new List<CommandStrings>
            {
                CommandStrings.Source, CommandStrings.Destination, CommandStrings.GpiPort, CommandStrings.GpoPort,
                CommandStrings.Group, CommandStrings.Ifb, CommandStrings.PartyLine, CommandStrings.VirtualPort,
                CommandStrings.Scene, CommandStrings.Zone, CommandStrings.Intercom, CommandStrings.Node
            });
            builder.AddComponentParameter(163, "Parent", (IDataObject)userGroup);
            builder.AddAttribute(164, "ChildContent", (RenderFragment)(content => RenderAssignedPermissions(content, view)));
            builder.CloseComponent();
        }

        // The remove button appears only while the state service holds a selected assigned member.
        // Its action, RemoveMemberFromUserGroup, reads that same state.
        if (stateService.UserEditorSelectedAssignedMember != null)
        {
            builder.OpenElement(276, "div");
            builder.AddAttribute(277, "class", "p-1");
            builder.OpenComponent<ContextButtons>(278);
            builder.AddComponentParameter(279, "GlobalButtons", userGroupAssignedGlobalButtons);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderSearchBox(RenderTreeBuilder builder)
    {
        // Search input with two-way binding to searchCriteria.
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "mr-2");
        builder.OpenElement(30, "input");
        builder.AddAttribute(31, "class", "bg-dashboard-search-background w-[200px] items-start");
        builder.AddAttribute(32, "placeholder", localizer[Resource.search].Value);
        builder.AddAttribute(33, "value", BindConverter.FormatValue(searchCriteria, null));
        // Bound to oninput rather than onchange, so the filter updates and the lists re-render on
        // every keystroke.
        builder.AddAttribute(34, "oninput", EventCallback.Factory.CreateBinder(this, value => searchCriteria = value, searchCriteria, null));
        // Tells the renderer that the event changes the element's value attribute, so diffing
        // keeps the input and searchCriteria in step while typing.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderAvailableTabs(RenderTreeBuilder builder, UserGroupView view)
    {
        // Zones named "all" in any letter case are left out, while a zone with a null name is
        // kept. Zones already assigned to the group are hidden, and this tab allows only a single
        // selection.
        AddAvailableTab(builder, 36, localizer[Resource.zones].Value,
            () => Database.Zones.Where(x => x.Name?.ToLower() != "all").ToList().OrderBy(x => x.Name)
                .Where(x => view.Zones == null || !view.Zones.Contains(x)),
            () => SelectedAvailableZone, value => SelectedAvailableZone = value, false);
        builder.AddMarkupContent(44, "\n                                ");

        // Intercoms without a scene come first, then all nodes, each sorted by name. Both share
        // one list and the single selection SelectedAvailableIntercom.
        AddAvailableTab(builder, 45, localizer[Resource.devices].Value,
            () =>
            {
                var intercoms = Database.Intercoms.Where(x => string.IsNullOrEmpty(x.SceneId)).OrderBy(x => x.Name)
                    .Where(x => view.Intercoms == null || !view.Intercoms.Contains(x));
                var nodes = Database.Nodes.OrderBy(x => x.Name)
                    .Where(x => view.Nodes == null || !view.Nodes.Contains(x));
                var devices = new List<IDataObject>();
                devices.AddRange(intercoms);
                devices.AddRange(nodes);
                return devices;
            },
            () => SelectedAvailableIntercom, value => SelectedAvailableIntercom = value, true);
        builder.AddMarkupContent(55, "\n                                ");

        // This tab and most below it list only items whose SceneId is empty, skipping items that
        // belong to a scene. Items already assigned to the group are hidden.
        AddAvailableTab(builder, 56, "Virtual Ports",
            () => Database.VirtualPorts.Where(x => string.IsNullOrEmpty(x.SceneId)).OrderBy(x => x.Name)
                .Where(x => view.VirtualPorts == null || !view.VirtualPorts.Contains(x)),
            () => SelectedAvailableVirtualPort, value => SelectedAvailableVirtualPort = value, true);
        builder.AddMarkupContent(66, "\n                                ");

        AddAvailableTab(builder, 67, localizer[Resource.groups].Value,
            () => Database.Groups.Where(x => string.IsNullOrEmpty(x.SceneId)).OrderBy(x => x.Name)
                .Where(x => view.Groups == null || !view.Groups.Contains(x)),
            () => SelectedAvailableGroup, value => SelectedAvailableGroup = value, true);
        builder.AddMarkupContent(77, "\n                                ");

        AddAvailableTab(builder, 78, localizer[Resource.partylines].Value,
            () => Database.PartyLines.Where(x => string.IsNullOrEmpty(x.SceneId)).OrderBy(x => x.Name)
                .Where(x => view.PartyLines == null || !view.PartyLines.Contains(x)),
            () => SelectedAvailablePartyLine, value => SelectedAvailablePartyLine = value, true);
        builder.AddMarkupContent(88, "\n                                ");

        AddAvailableTab(builder, 89, localizer[Resource.ifbs].Value,
            () => Database.Ifbs.Where(x => string.IsNullOrEmpty(x.SceneId)).OrderBy(x => x.Name)
                .Where(x => view.Ifbs == null || !view.Ifbs.Contains(x)),
            () => SelectedAvailableIfb, value => SelectedAvailableIfb = value, true);
        builder.AddMarkupContent(99, "\n                                ");

        // Scenes are listed when they have a name, are not yet assigned, and do not contain "live
        // backup" in any letter case.
        AddAvailableTab(builder, 100, localizer[Resource.scenes].Value,
            () => Database.Scenes.OrderBy(x => x.Name)
                .Where(x => (view.Scenes == null || !view.Scenes.Contains(x))
                            && !string.IsNullOrEmpty(x.Name)
                            && !x.Name.Contains("live backup", StringComparison.OrdinalIgnoreCase)),
            () => SelectedAvailableScene, value => SelectedAvailableScene = value, true);
        builder.AddMarkupContent(110, "\n                                ");

        AddAvailableTab(builder, 111, localizer[Resource.source].Value,
            () => Database.Sources.Where(x => string.IsNullOrEmpty(x.SceneId)).OrderBy(x => x.Name)
                .Where(x => view.Sources == null || !view.Sources.Contains(x)),
            () => SelectedAvailableSource, value => SelectedAvailableSource = value, true);
        builder.AddMarkupContent(121, "\n                                ");

        AddAvailableTab(builder, 122, localizer[Resource.destination].Value,
            () => Database.Destinations.Where(x => string.IsNullOrEmpty(x.SceneId)).OrderBy(x => x.Name)
                .Where(x => view.Destinations == null || !view.Destinations.Contains(x)),
            () => SelectedAvailableDestination, value => SelectedAvailableDestination = value, true);
        builder.AddMarkupContent(132, "\n                                ");

        // GPI and GPO ports are ordered by Node rather than by Name.
        AddAvailableTab(builder, 133, localizer[Resource.gpi].Value,
            () => Database.GpiPorts.Where(x => string.IsNullOrEmpty(x.SceneId)).OrderBy(x => x.Node)
                .Where(x => view.GpiPorts == null || !view.GpiPorts.Contains(x)),
            () => SelectedAvailableGpiPort, value => SelectedAvailableGpiPort = value, true);
        builder.AddMarkupContent(143, "\n                                ");

        AddAvailableTab(builder, 144, localizer[Resource.gpo].Value,
            () => Database.GpoPorts.Where(x => string.IsNullOrEmpty(x.SceneId)).OrderBy(x => x.Node)
                .Where(x => view.GpoPorts == null || !view.GpoPorts.Contains(x)),
            () => SelectedAvailableGpoPort, value => SelectedAvailableGpoPort = value, true);
    }

    /// <summary>
    /// Uses sequence to sequence+2 for the tab page and up to sequence+9 inside it. For example,
    /// the zones tab at 36 with multiSelect false uses 36 to 43, and the devices tab at 45 with
    /// multiSelect true uses 45 to 54. That is why the callers space their blocks eleven apart.
    /// </summary>
    private void AddAvailableTab(RenderTreeBuilder builder, int sequence, string title,
        Func<IEnumerable<IDataObject>> getItems, Func<IDataObject> getSelectedItem,
        Action<IDataObject> setSelectedItem, bool multiSelect)
    {
        builder.OpenComponent<TabPage>(sequence);
        builder.AddComponentParameter(sequence + 1, "Title", title);
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(content =>
        {
            // Numbering continues from sequence+3, and next++ advances once per frame. The
            // multi-select branch therefore shifts the SelectedItem numbers up by two.
            var next = sequence + 3;
            content.OpenComponent<UserGroupMemberList>(next++);
            // getItems runs each time this fragment renders, so the list reflects the current
            // Database and view on every render.
            content.AddComponentParameter(next++, "Items", getItems());
            content.AddComponentParameter(next++, "SearchCriteria", searchCriteria);
            if (multiSelect)
            {
                content.AddComponentParameter(next++, "SelectedItems", SelectedItems);
                // The callback assigns the shared list directly, so a selection made in any
                // multi-select list replaces the one made in another.
                content.AddComponentParameter(next++, "SelectedItemsChanged",
                    EventCallback.Factory.Create<List<IDataObject>>(this, value => SelectedItems = value));
            }
            content.AddComponentParameter(next++, "SelectedItem", getSelectedItem());
            content.AddComponentParameter(next, "SelectedItemChanged",
                EventCallback.Factory.Create<IDataObject>(this, setSelectedItem));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderAssignedPermissions(RenderTreeBuilder builder, UserGroupView view)
    {
        var userGroup = view.UserGroup;

        builder.OpenElement(165, "div");
        builder.AddAttribute(166, "class", "w-full h-full");
        builder.OpenElement(167, "div");
        builder.AddAttribute(168, "class", "bg-dashboard-area-titlebar h-[30px] pl-1 rounded-tr-md flex flex-row");
        // The header mentions inherited items only when the group has at least one zone, since
        // inheritance comes only from zones.
        if (userGroup != null && userGroup.Zones != null && userGroup.Zones.Any())
        {
            builder.OpenElement(169, "span");
            builder.AddAttribute(170, "class", "flex grow");
            builder.AddContent(171, " Assigned ");
            builder.AddContent(172, userGroup.Name);
            builder.AddContent(173, " permissions - Transparent items are inherited from zones");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(174, "span");
            builder.AddAttribute(175, "class", "flex grow");
            builder.AddContent(176, " Assigned ");
            builder.AddContent(177, userGroup?.Name);
            builder.AddContent(178, " permissions");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(179, "\n                                    ");

        builder.OpenElement(180, "div");
        builder.AddAttribute(181, "class", "flex flex-col w-full h-[calc(100%_-_30px)] overflow-y-scroll");

        // Each AddAssignedMembers call uses sequence to sequence+6, and each separator takes the
        // next number. For example, Groups uses 189 to 195 and its separator uses 196.
        const string separator = "\n                                        ";
        // Zones are the source of inheritance, so they are shown without an inherited list.
        AddAssignedMembers(builder, 182, "Zones", view.Zones, null, false);
        builder.AddMarkupContent(188, separator);
        AddAssignedMembers(builder, 189, "Groups", view.Groups, view.InheritedGroups, true);
        builder.AddMarkupContent(196, separator);
        AddAssignedMembers(builder, 197, "Partylines", view.PartyLines, view.InheritedPartyLines, true);
        builder.AddMarkupContent(204, separator);
        AddAssignedMembers(builder, 205, "Ifbs", view.Ifbs, view.InheritedIfbs, true);
        builder.AddMarkupContent(212, separator);
        AddAssignedMembers(builder, 213, "Scenes", view.Scenes, view.InheritedScenes, true);
        builder.AddMarkupContent(220, separator);
        AddAssignedMembers(builder, 221, "Intercoms", view.Intercoms, view.InheritedIntercoms, true);
        builder.AddMarkupContent(228, separator);
        AddAssignedMembers(builder, 229, "Nodes", view.Nodes, view.InheritedNodes, true);
        builder.AddMarkupContent(236, separator);
        AddAssignedMembers(builder, 237, "Virtual Ports", view.VirtualPorts, view.InheritedVirtualPorts, true);
        builder.AddMarkupContent(244, separator);
        AddAssignedMembers(builder, 245, "Sources", view.Sources, view.InheritedSources, true);
        builder.AddMarkupContent(252, separator);
        AddAssignedMembers(builder, 253, "Destinations", view.Destinations, view.InheritedDestinations, true);
        builder.AddMarkupContent(260, separator);
        AddAssignedMembers(builder, 261, "Gpi", view.GpiPorts, view.InheritedGpiPorts, true);
        builder.AddMarkupContent(268, separator);
        AddAssignedMembers(builder, 269, "Gpo", view.GpoPorts, view.InheritedGpoPorts, true);

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders one titled section of assigned members. Passing StateHasChanged as OnUpdate lets the
    /// section trigger a re-render of this editor.
    /// </summary>
    private void AddAssignedMembers(RenderTreeBuilder builder, int sequence, string title,
        IEnumerable<IDataObject> assignedMembers, IEnumerable<IDataObject> inheritedMembers, bool showInherited)
    {
        builder.OpenComponent<UserGroupAssignedMembers>(sequence);
        builder.AddComponentParameter(sequence + 1, "Title", title);
        builder.AddComponentParameter(sequence + 2, "OnUpdate", (Action)StateHasChanged);
        builder.AddComponentParameter(sequence + 3, "Database", Database);
        builder.AddComponentParameter(sequence + 4, "AssignedMembers", assignedMembers);
        builder.AddComponentParameter(sequence + 5, "SelectedZone", SelectedAssignedMember);
        // When showInherited is false, InheritedMembers is not passed at all, so the child keeps
        // its own value for it.
        if (showInherited)
        {
            builder.AddComponentParameter(sequence + 6, "InheritedMembers", inheritedMembers);
        }
        builder.CloseComponent();
    }

    private void RenderUsersTab(RenderTreeBuilder builder)
    {
        builder.OpenElement(284, "div");
        builder.AddAttribute(285, "class", "w-full h-full bg-dashboard-titlebar flex flex-row");
        // The tab body stays empty until both the user and user group collections of the data
        // service are loaded. The user list itself is read from the Database parameter.
        if (dataService.Data.Users != null && dataService.Data.UserGroups != null)
        {
            builder.OpenElement(286, "div");
            builder.AddAttribute(287, "class", "flex rounded-tr-md rounded-br-md flex-col bg-dashboard-background w-[50%] mr-1 p-1");
            builder.AddMarkupContent(288, "<p class=\"bg-dashboard-area-titlebar p-1 mb-1\">Available users</p>\n                        ");
            builder.OpenElement(289, "div");
            builder.AddAttribute(290, "class", "w-full flex flex-row");
            builder.OpenElement(291, "div");
            builder.AddAttribute(292, "class", "flex-grow");
            builder.OpenComponent<UserGroupMemberList>(293);
            // Users are sorted by username. A double-click opens the edit dialog through
            // EditObject, with the same result as the Edit context button.
            builder.AddComponentParameter(294, "Items", (IEnumerable<IDataObject>)Database.Users.OrderBy(x => x.Username).Select(x => x));
            builder.AddComponentParameter(295, "SearchCriteria", searchCriteria);
            builder.AddComponentParameter(296, "ItemDoubleClicked", EventCallback.Factory.Create<IDataObject>(this, EditObject));
            builder.AddComponentParameter(297, "SelectedItems", SelectedItems);
            builder.AddComponentParameter(298, "SelectedItemsChanged",
                EventCallback.Factory.Create<List<IDataObject>>(this, value => SelectedItems = value));
            builder.AddComponentParameter(299, "SelectedItem", SelectedAvailableUser);
            builder.AddComponentParameter(300, "SelectedItemChanged",
                EventCallback.Factory.Create<IDataObject>(this, value => SelectedAvailableUser = value));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(301, "\n                            ");
            builder.OpenElement(302, "div");
            builder.AddAttribute(303, "class", "flex-grow-0");
            builder.OpenComponent<ContextButtons>(304);
            builder.AddComponentParameter(305, "Data", SelectedAvailableUser);
            builder.AddComponentParameter(306, "GlobalButtons", userGlobalButtons);
            builder.AddComponentParameter(307, "Buttons", userContextButtons);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(308, "div");
            builder.AddAttribute(309, "class", "rounded-tl-md rounded-bl-md bg-dashboard-background flex w-[50%] flex-col p-1");
            builder.AddMarkupContent(310, "<p class=\"bg-dashboard-area-titlebar p-1 mb-1\">Available user groups</p>\n                        ");
            builder.AddMarkupContent(311, "<p class=\"bg-yellow-200 text-black mb-1 text-xs\">Drag users in to the user groups below, permissions can be set on the user groups tab.</p>\n                        ");
            builder.OpenElement(312, "div");
            builder.AddAttribute(313, "class", "flex flex-row h-[calc(100%_-_50px)]");
            builder.OpenElement(314, "div");
            builder.AddAttribute(315, "class", "w-full h-[calc(100%_-_20px)] overflow-y-auto mr-1");

            // Groups flagged IsAdmin come first, then IsSuper, then the rest by name in descending
            // order. For example, an admin group, then a super group, then "Ops" before "Audio".
            var userGroups = dataService.Data.UserGroups
                .OrderByDescending(group => group.IsAdmin)
                .ThenByDescending(group => group.IsSuper)
                .ThenByDescending(group => group.Name)
                .ToList();

            // Every drop target reuses the same sequence numbers 316 to 343, so the renderer
            // matches groups to frames by their position in this loop. Null entries are skipped.
            foreach (var userGroup in userGroups)
            {
                if (userGroup != null)
                {
                    RenderUserGroupDropTarget(builder, userGroup);
                }
            }

            builder.CloseElement();
            builder.AddMarkupContent(344, "\n                            ");
            builder.OpenElement(345, "div");
            builder.AddAttribute(346, "class", "flex-grow-0");
            builder.OpenComponent<UserGroupsContextOnly>(347);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private void RenderUserGroupDropTarget(RenderTreeBuilder builder, Shared.Dtos.UserGroup userGroup)
    {
        builder.OpenElement(316, "div");
        builder.AddAttribute(317, "class", "flex flex-col");
        builder.OpenElement(318, "div");
        builder.AddAttribute(319, "class", "flex flex-row items-end m-2");
        builder.OpenElement(320, "span");
        builder.AddAttribute(321, "class", "text-blue-500");
        builder.AddContent(322, userGroup.Name);
        builder.CloseElement();
        // The separator, description and divider line are rendered only when the group has a
        // description.
        if (!string.IsNullOrEmpty(userGroup.Description))
        {
            builder.AddMarkupContent(323, "<span>&nbsp;-&nbsp;</span>\n                                                    ");
            builder.OpenElement(324, "span");
            builder.AddContent(325, userGroup.Description);
            builder.CloseElement();
            builder.AddMarkupContent(326, "\n                                                    <div class=\"bg-gradient-to-r from-dashboard-item to-transparent m-2 flex flex-grow h-0.5\"></div>");
        }
        builder.CloseElement();

        // Resolves the group's user ids to User objects. Without a Database, GetAssigned returns
        // null.
        var groupAssignedUsers = GetAssigned(userGroup, userGroup.Users, Database?.Users);

        builder.OpenComponent<DragDropCommand>(327);
        builder.AddComponentParameter(328, "CommandString", CommandStrings.UserGroup);
        builder.AddComponentParameter(329, "DropInCommandOperator", CommandOperators.Adopt);
        builder.AddComponentParameter(330, "DragOutCommandOperator", CommandOperators.Release);
        // Only users are accepted here. Permission objects are assigned on the user groups tab
        // instead.
        builder.AddComponentParameter(331, "AcceptableItemTypes", new List<CommandStrings> { CommandStrings.User });
        builder.AddComponentParameter(332, "Parent", (IDataObject)userGroup);
        builder.AddAttribute(333, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(334, "div");
            content.AddAttribute(335, "class", "flex flex-col min-h-[150px] border border-dashed border-white/5");
            // With a null group the lifted comparison is false, and the hint text is shown instead
            // of a member list.
            if (userGroup?.Users.Count > 0)
            {
                content.OpenComponent<UserGroupAssignedMembers>(336);
                content.AddComponentParameter(337, "HideHeadder", true);
                content.AddComponentParameter(338, "Title", "Users");
                content.AddComponentParameter(339, "OnUpdate", (Action)StateHasChanged);
                content.AddComponentParameter(340, "Database", Database);
                content.AddComponentParameter(341, "AssignedMembers", (IEnumerable<IDataObject>)groupAssignedUsers);
                content.AddComponentParameter(342, "SelectedZone", SelectedAssignedMember);
                content.CloseComponent();
            }
            else
            {
                content.AddMarkupContent(343, "<div class=\"flex grow items-center justify-center\"><p class=\"text-center text-blue-500\">Drag users here to add them to this group.</p></div>");
            }
            content.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void OnDeviceClick(IDataObject device, MouseEventArgs e)
    {
        SelectedAvailableIntercom = device;
    }

    /// <summary>
    /// Collects the objects of one kind that the group reaches through its assigned zones. For
    /// example, zones Z1 with group members G1 and G2 and Z2 with member G1, queried for Group,
    /// give G1, G1, G2, which Distinct reduces to G1, G2 before they are joined with the Database
    /// groups.
    /// </summary>
    private IEnumerable<IDataObject> GetInheritecObjects(Shared.Dtos.UserGroup? userGroup, IEnumerable<Zone> assignedCollection, List<IDataObject> list, CommandStrings commandString)
    {
        if (Database != null && userGroup != null)
        {
            // Member ids equal to one of the assigned zones' own ids are excluded before the join.
            // A null zone collection makes the ?. return null, and the query is lazy, running each
            // time it is enumerated.
            return assignedCollection?.SelectMany(x => x.Members)
                .Where(x => x.CommandString == commandString).Select(x => x.MemberId).Distinct()
                .Where(x => !assignedCollection.Any(y => y.Id == x)).Join(list, x => x,
                    x => x.Id, (x, y) => y);
        }

        return null;
    }

    protected override void OnInitialized()
    {
        // First throws when the data service holds no user groups, so at least one must be loaded
        // before this component initializes.
        stateService.SelectedUserGroup = this.dataService.Data.UserGroups.First();

        userGroupContextButtons = new()
        {
            {
                typeof(Shared.Dtos.User), new()
                {
                    new ContextButton()
                    {
                        Text = "Save Changes", DataId = "userDetailSaveChanges",
                        Action = (x) =>
                        {
                        }
                    },
                    new ContextButton()
                    {
                        Text = "Reset Pass", DataId = "userDetailsResetPassword", Action = (x) =>
                        {
                        },
                        Colour = "dashboard-button-cancel"
                    },
                }
            }
        };

        // Add opens AddUserDialog with no user, as opposed to EditObject, which passes one.
        userGlobalButtons = new()
        {
            new ContextButton()
            {
                Text = "Add", DataId = "userAdd", Action = (x) =>
                {
                    dialogService.ShowDialog(typeof(AddUserDialog));
                }
            },
        };

        userContextButtons = new()
        {
            {
                typeof(Shared.Dtos.User), new()
                {
                    new ContextButton()
                    {
                        // Edit acts on SelectedAvailableUser rather than on the button's argument.
                        Text = "Edit", DataId = "userEdit", Action = (x) =>
                        {
                            EditObject(SelectedAvailableUser);
                        }
                    },
                    new ContextButton()
                    {
                        Text = "Delete", DataId = "userDelete", Action = (x) =>
                        {
                            DeleteUserAvailable();
                        },
                        Colour = "dashboard-button-cancel"
                    },
                }
            }
        };

        userGroupAssignedGlobalButtons = new()
        {
            new ContextButton()
            {
                // Despite its text, this button releases the selected members from the group; it
                // does not delete them.
                Text = "Delete", DataId = "userDelete", Action = async (x) =>
                {
                    await RemoveMemberFromUserGroup();
                }, Colour = "dashboard-button-cancel"
            }
        };
    }

    /// <summary>
    /// Builds a type-keyed entry holding one Remove button. Its DataId ends with the type's name,
    /// for example "userGroupRemoveZone" for Zone, and it also calls RemoveMemberFromUserGroup.
    /// </summary>
    private KeyValuePair<Type, List<ContextButton>> GenerateRemoveButton(Type buttonType) =>
        new KeyValuePair<Type, List<ContextButton>>(buttonType,
            new List<ContextButton>()
            {
                new ContextButton()
                {
                    Text = "Remove", DataId = "userGroupRemove" + buttonType.Name, Action = async (x) =>
                    {
                        await RemoveMemberFromUserGroup();
                    }
                }
            });
    
    private void TabChanged(TabPage page)
    {
        // Clearing the shared multi-selection keeps items picked on one tab from staying selected
        // on the next.
        SelectedItems = null;
        CurrentTab = page.Index;
        StateHasChanged();
    }

    private void SaveUserChanges()
    {
      
    }
    
    private async Task RemoveMemberFromUserGroup()
    {
        var member = stateService.UserEditorSelectedAssignedMember;
        var group = stateService.SelectedUserGroup;

        // Does nothing unless at least one member is selected and the group has a non-empty id.
        // Every selected member goes into one batch command that releases it from the group.
        if (member != null && member.Count > 0 && group != null && !string.IsNullOrEmpty(group.Id))
        {
            var command = ApiService.BuildBatchCommands(CommandStrings.UserGroup, group.Id,
                CommandOperators.Release, member);
            
            // The selection in the state service is left unchanged after sending.
            await apiService.SendCommandAsync(command);
        }
    }
    
    private void DeleteUserAvailable()
    {
        if (SelectedAvailableUser != null && apiService.CurrentUser != null)
        {
            // Deleting the signed-in account is refused with a message box before any confirmation
            // is asked.
            if (SelectedAvailableUser.Id == apiService.CurrentUser.Id)
            {
                dialogService.ShowMessageBox("Delete user", "You can't delete the account you're logged in with");
                return;
            }
            
            // The localized confirmation text has its "{i}" placeholder replaced with "user". The
            // remove command is sent only if the user confirms.
            dialogService.ShowAreYouSure(localizer[Resource.areyousuredelete].Value.Replace("{i}", "user"), async () =>
            {
                await apiService.SendCommandAsync(ApiCommandHelpers.User(ApiCommand.Create(), SelectedAvailableUser.Id)
                    .Remove());
                // Cleared only after the command is awaited. The id sent is read when the
                // confirmation runs, not when the dialog opened.
                SelectedAvailableUser = null;
            });
        }
    }

    private void DeleteUserAssigned()
    {
        // Same checks and flow as DeleteUserAvailable, applied to SelectedAssignedMember.
        if (SelectedAssignedMember != null && apiService.CurrentUser != null)
        {
            if (SelectedAssignedMember.Id == apiService.CurrentUser.Id)
            {
                dialogService.ShowMessageBox("Delete user", "You can't delete the account you're logged in with");
                return;
            }
            
            dialogService.ShowAreYouSure(localizer[Resource.areyousuredelete].Value.Replace("{i}", "user"), async () =>
            {
                await apiService.SendCommandAsync(ApiCommandHelpers.User(ApiCommand.Create(), SelectedAssignedMember.Id)
                    .Remove());
                SelectedAssignedMember = null;
            });
        }
    }
    
    private void EditObject(IDataObject obj)
    {
        // A null object and any type other than User are ignored.
        if (obj == null) return;
        if (obj is Shared.Dtos.User user)
        {
            // The dialog receives the result of DeepCopyByJson rather than the object shown in the
            // list.
            dialogService.ShowDialog(typeof(AddUserDialog), "User", DeepCopyByJsonSerializer.DeepCopyByJson(user));
        }
    }

    /// <summary>
    /// Forwards to EditObject, which handles null and non-user objects.
    /// </summary>
    private void OnDoubleClick(IDataObject context)
    {
        EditObject(context);
    }
}
