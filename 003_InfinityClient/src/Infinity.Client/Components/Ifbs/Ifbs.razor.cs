/*
 * Shows the IFBs of the selected scene in a multi-select virtual list, filtered by the zone filter
 * and the search text and sorted by name, with context buttons for the selected item. When the
 * list is not in multi-select mode, a details panel shows the selected IFB's input, reverse
 * source, outputs and four device levels. StateChanged is the single refresh path. It is
 * subscribed to three service events in OnInitialized and removed in Dispose, and it recomputes
 * the list, rebuilds the buttons and re-renders. Delete and device-removal buttons confirm through
 * dialogService and then send remove or release commands through apiService.
 */
using Infinity.Client.Components.Buttons;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components.Web;
using System.Xml.Serialization;
using Infinity.Shared.Tools;
using Microsoft.AspNetCore.Components.Rendering;

namespace Infinity.Client.Components.Ifbs;

public class Ifbs : ComponentBase, IDisposable
{
    /// <summary>
    /// Services are injected by the framework after construction, so they can be used from
    /// OnInitialized onward but not in field initializers.
    /// </summary>
    [Inject] private UserService userService { get; set; }
    [Inject] private DragDropService dragDropService { get; set; }
    [Inject] private IStringLocalizer<Resource> localizer { get; set; }
    [Inject] private DialogService dialogService { get; set; }
    [Inject] private ApiService apiService { get; set; }
    [Inject] private StateService stateService { get; set; }
    [Inject] private DataService dataService { get; set; }
    /// <summary>
    /// Rebuilt on each StateChanged; it holds the Add button only when the user has general Add
    /// access, and is otherwise empty.
    /// </summary>
    private List<ContextButton> globalButtons;
    /// <summary>
    /// Keyed by data type so ContextButtons can pick the list for the selected item's type; only
    /// the Ifb key is ever filled.
    /// </summary>
    private Dictionary<Type, List<ContextButton>> contextButtons;
    /// <summary>
    /// Buttons for the details panel, which act on the selected devices of the IFB rather than on
    /// the IFB itself.
    /// </summary>
    private Dictionary<Type, List<ContextButton>> contextButtons2;

    /// <summary>
    /// The filtered, sorted view; StateChanged replaces it with a new list instead of mutating it,
    /// so the VirtualList receives a new reference on the next render.
    /// </summary>
    private List<Shared.Dtos.Ifb> ifbs = new();
    /// <summary>
    /// Two-way bound to the VirtualList and read by DeleteIfb in multi-select mode to build one
    /// remove command per selected IFB.
    /// </summary>
    private List<IDataObject> selectedItems;
    /// <summary>
    /// Kept as a field so OnDoubleClick can reuse the same Action that the Edit button runs.
    /// </summary>
    private ContextButton editButton;
    /// <summary>
    /// Bound to the list's MultiItemsSelected; while true the details panel is not rendered, and
    /// Assign and Edit disable themselves.
    /// </summary>
    private bool isMultiSelect = false;

    /// <summary>
    /// Filled by reference capture only once the details panel renders, so these stay null while no
    /// IFB is selected or multi-select is on.
    /// </summary>
    IfbDestinations ifbDestinations;
    IfbDeviceLevel ifbDevicesLevel1;
    IfbDeviceLevel ifbDevicesLevel2;
    IfbDeviceLevel ifbDevicesLevel3;
    IfbDeviceLevel ifbDevicesLevel4;

    /// <summary>
    /// Sequence numbers identify each frame position for render diffing, so each must stay fixed
    /// and unique per position; new markup needs new numbers rather than shifting existing ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "flex flex-col h-full overflow-hidden");

        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "flex flex-row w-full h-[calc(100%_-_200px)] flex-grow");

        __builder.OpenComponent<FlowList>(4);
        __builder.AddComponentParameter(5, "Class", "overflow-y-auto");
        __builder.AddAttribute(6, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.OpenComponent<VirtualList>(7);
            __builder2.AddComponentParameter(8, "MultiSelect", true);
            // The list reference is passed as it stands, so whatever StateChanged last assigned is
            // what the VirtualList enumerates.
            __builder2.AddComponentParameter(9, "Items", (IEnumerable<IDataObject>)ifbs);
            __builder2.AddComponentParameter(10, "ItemDoubleClicked", EventCallback.Factory.Create<IDataObject>(this, s =>
            {
                OnDoubleClick(s);
            }));
            __builder2.AddComponentParameter(11, "MultiItemsSelected", isMultiSelect);
            // Each Changed callback is created with this component as receiver, so Blazor
            // re-renders this component after the callback writes the new value back.
            __builder2.AddComponentParameter(12, "MultiItemsSelectedChanged", EventCallback.Factory.Create<bool>(this, __value => isMultiSelect = __value));
            __builder2.AddComponentParameter(13, "SelectedItems", selectedItems);
            __builder2.AddComponentParameter(14, "SelectedItemsChanged", EventCallback.Factory.Create<List<IDataObject>>(this, __value => selectedItems = __value));
            __builder2.AddComponentParameter(15, "SelectedItem", stateService.SelectedIfb);
            // Selection is written straight into stateService, so every component reading
            // SelectedIfb sees the same item.
            __builder2.AddComponentParameter(16, "SelectedItemChanged", EventCallback.Factory.Create<IDataObject>(this, __value => stateService.SelectedIfb = __value));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();

        __builder.AddMarkupContent(17, "\n        ");
        __builder.OpenElement(18, "div");
        __builder.AddAttribute(19, "class", "p-1");

        __builder.OpenComponent<ContextButtons>(20);
        // The top ContextButtons receives both the type-keyed list and the global list; the
        // details panel instance further down receives no global buttons.
        __builder.AddComponentParameter(21, "Data", stateService.SelectedIfb);
        __builder.AddComponentParameter(22, "Buttons", contextButtons);
        __builder.AddComponentParameter(23, "GlobalButtons", globalButtons);
        __builder.CloseComponent();

        __builder.CloseElement(); // End of context buttons wrapper div

        __builder.CloseElement(); // End of list row div

        // In multi-select mode the whole details panel is skipped, and only the outer div is
        // closed at the end.
        if (!isMultiSelect)
        {
            __builder.OpenElement(24, "div");
            __builder.AddAttribute(25, "class", "max-h-[500px] min-h-[240px] w-full flex-shrink overflow-y-auto");

            if (stateService.SelectedIfb != null)
            {
                __builder.OpenElement(26, "div");
                __builder.AddAttribute(27, "class", "bg-dashboard-area-titlebar h-[30px] grow-0 p-1");
                __builder.OpenElement(28, "p");
                // The cast requires SelectedIfb to hold an Ifb; any other IDataObject stored there
                // would throw InvalidCastException during rendering.
                __builder.AddContent(29, ((Shared.Dtos.Ifb)stateService.SelectedIfb).Name);
                __builder.CloseElement();
                __builder.CloseElement();

                __builder.AddMarkupContent(30, "\n                ");
                __builder.OpenElement(31, "div");
                __builder.AddAttribute(32, "class", "flex flex-row w-full h-[calc(100%_-_30px)] p-1 pb-2");

                __builder.OpenElement(33, "div");
                __builder.AddAttribute(34, "class", "flex flex-col grow overflow-y-scroll overflow-x-auto m-1");

                __builder.OpenElement(35, "div");
                __builder.AddAttribute(36, "class", "flex flex-row");
                __builder.OpenElement(37, "div");
                __builder.AddAttribute(38, "class", "flex flex-row items-center");
                __builder.OpenElement(39, "p");
                __builder.AddAttribute(40, "class", "min-w-dashboard-icon-width");
                __builder.AddContent(41, localizer.GetString(Resource.input));
                __builder.AddContent(42, ":");
                __builder.CloseElement();

                __builder.OpenComponent<IfbProgramSources>(43);
                __builder.AddComponentParameter(44, "Data", stateService.SelectedIfb);
                // Passing StateChanged lets child edits recompute the list and re-render this
                // component, not only the child.
                __builder.AddComponentParameter(45, "OnUpdate", (Action)StateChanged);
                __builder.CloseComponent();
                __builder.CloseElement(); // Input source div

                __builder.AddMarkupContent(46, "\n                            ");
                __builder.OpenElement(47, "div");
                __builder.AddAttribute(48, "class", "flex flex-row items-center ml-5");
                __builder.OpenElement(49, "p");
                __builder.AddAttribute(50, "class", "min-w-dashboard-icon-width");
                __builder.AddContent(51, localizer.GetString(Resource.reverse));
                __builder.AddContent(52, ":");
                __builder.CloseElement();
                __builder.OpenComponent<IfbReverseSource>(53);
                __builder.AddComponentParameter(54, "Data", stateService.SelectedIfb);
                __builder.AddComponentParameter(55, "OnUpdate", (Action)StateChanged);
                __builder.CloseComponent();
                __builder.CloseElement(); //reverse source div
                __builder.CloseElement(); // input and reverse source div
                __builder.AddMarkupContent(56, "\n                        ");
                __builder.OpenElement(57, "div");
                __builder.AddAttribute(58, "class", "flex flex-row items-center");
                __builder.OpenElement(59, "p");
                __builder.AddAttribute(60, "class", "min-w-dashboard-icon-width");
                __builder.AddContent(61, localizer.GetString(Resource.outputs));
                __builder.AddContent(62, ":");
                __builder.CloseElement();
                __builder.OpenComponent<IfbDestinations>(63);
                __builder.AddComponentParameter(64, "Data", stateService.SelectedIfb);
                // The capture runs after the child instance is created and stores it in
                // ifbDestinations.
                __builder.AddComponentReferenceCapture(65, (__value) => ifbDestinations = (IfbDestinations)__value);
                __builder.CloseComponent();
                __builder.CloseElement();

                __builder.AddMarkupContent(66, "\n                        ");
                __builder.OpenElement(67, "div");
                __builder.AddAttribute(68, "class", "flex flex-row items-center");
                __builder.OpenElement(69, "p");
                __builder.AddAttribute(70, "class", "min-w-dashboard-icon-width");
                __builder.AddContent(71, localizer.GetString(Resource.level1));
                __builder.AddContent(72, ":");
                __builder.CloseElement();
                __builder.OpenComponent<IfbDeviceLevel>(73);
                // The Level value is what distinguishes the four IfbDeviceLevel instances, which
                // otherwise receive the same Data and OnUpdate.
                __builder.AddComponentParameter(74, "Level", 1);
                __builder.AddComponentParameter(75, "Data", stateService.SelectedIfb);
                __builder.AddComponentParameter(76, "OnUpdate", (Action)StateChanged);
                __builder.AddComponentReferenceCapture(77, (__value) => ifbDevicesLevel1 = (IfbDeviceLevel)__value);
                __builder.CloseComponent();
                __builder.CloseElement();

                __builder.AddMarkupContent(78, "\n                        ");
                __builder.OpenElement(79, "div");
                __builder.AddAttribute(80, "class", "flex flex-row items-center");
                __builder.OpenElement(81, "p");
                __builder.AddAttribute(82, "class", "min-w-dashboard-icon-width");
                __builder.AddContent(83, localizer.GetString(Resource.level2));
                __builder.AddContent(84, ":");
                __builder.CloseElement();
                __builder.OpenComponent<IfbDeviceLevel>(85);
                __builder.AddComponentParameter(86, "Level", 2);
                __builder.AddComponentParameter(87, "Data", stateService.SelectedIfb);
                __builder.AddComponentParameter(88, "OnUpdate", (Action)StateChanged);
                __builder.AddComponentReferenceCapture(89, (__value) => ifbDevicesLevel2 = (IfbDeviceLevel)__value);
                __builder.CloseComponent();
                __builder.CloseElement();

                __builder.AddMarkupContent(90, "\n                        ");
                __builder.OpenElement(91, "div");
                __builder.AddAttribute(92, "class", "flex flex-row items-center");
                __builder.OpenElement(93, "p");
                __builder.AddAttribute(94, "class", "min-w-dashboard-icon-width");
                __builder.AddContent(95, localizer.GetString(Resource.level3));
                __builder.AddContent(96, ":");
                __builder.CloseElement();
                __builder.OpenComponent<IfbDeviceLevel>(97);
                __builder.AddComponentParameter(98, "Level", 3);
                __builder.AddComponentParameter(99, "Data", stateService.SelectedIfb);
                __builder.AddComponentParameter(100, "OnUpdate", (Action)StateChanged);
                __builder.AddComponentReferenceCapture(101, (__value) => ifbDevicesLevel3 = (IfbDeviceLevel)__value);
                __builder.CloseComponent();
                __builder.CloseElement();

                __builder.AddMarkupContent(102, "\n                        ");
                __builder.OpenElement(103, "div");
                __builder.AddAttribute(104, "class", "flex flex-row items-center");
                __builder.OpenElement(105, "p");
                __builder.AddAttribute(106, "class", "min-w-dashboard-icon-width");
                __builder.AddContent(107, localizer.GetString(Resource.level4));
                __builder.AddContent(108, ":");
                __builder.CloseElement();
                __builder.OpenComponent<IfbDeviceLevel>(109);
                __builder.AddComponentParameter(110, "Level", 4);
                __builder.AddComponentParameter(111, "Data", stateService.SelectedIfb);
                __builder.AddComponentParameter(112, "OnUpdate", (Action)StateChanged);
                __builder.AddComponentReferenceCapture(113, (__value) => ifbDevicesLevel4 = (IfbDeviceLevel)__value);
                __builder.CloseComponent();
                __builder.CloseElement();

                __builder.CloseElement(); // Sources and outputs column
                __builder.AddMarkupContent(114, "\n                    ");
                __builder.OpenComponent<ContextButtons>(115);
                __builder.AddComponentParameter(116, "Data", stateService.SelectedIfb);
                // Only contextButtons2 is passed here, so this bar shows just the device-release
                // button.
                __builder.AddComponentParameter(117, "Buttons", contextButtons2);
                __builder.CloseComponent();
                __builder.CloseElement(); // Details row
            }
            __builder.CloseElement(); // Configuration right panel of the Ifb
        }

        __builder.CloseElement(); // end of main 
    }

    /// <summary>
    /// Refreshes the list and its buttons. An IFB passes only if its SceneId equals the selected
    /// scene's Id; with no scene selected, the comparison is against null.
    /// </summary>
    void StateChanged()
    {
        // This is null when no zone filter is set; OfType drops any entry that is not a Zone.
        var zones = stateService.FilterSelectedZone?.OfType<Zone>().ToList();

        // For example, with zones null or empty every IFB passes the zone test; otherwise it must
        // match at least one zone. With search "mix", "Main MIX" passes but an unnamed IFB does
        // not; a null search passes all. Null names sort as "" through CustomStringComparer.
        ifbs = dataService.Data.Ifbs.Where(x => x.SceneId == stateService.SelectedScene?.Id)
        .Where(x => zones == null || !zones.Any() || zones.Any(zone => zone.CheckZoneMembership(x.CommandString, x.Id)))
            .Where(x => stateService.CuSearchCriteria == null ||
                        !string.IsNullOrEmpty(x.Name) && x.Name.Contains(stateService.CuSearchCriteria, StringComparison.InvariantCultureIgnoreCase))
            .OrderBy(x => x.Name ?? "", new CustomStringComparer()).ToList();
        // Rebuilding re-runs the general CheckAccess calls, which decide whether Edit, Add and
        // Delete appear at all.
        SetupContextButtons();
        // Handlers raised by service events do not trigger rendering on their own, so the
        // component asks for it explicitly.
        StateHasChanged();
    }

    public void Dispose()
    {
        // Removes the same three handlers added in OnInitialized; otherwise the services would
        // keep this component alive and call StateChanged after it leaves the page.
        dataService.IfbsChanged -= StateChanged;
        stateService.SelectedIfbDeviceChanged -= StateChanged;
        stateService.CuSearchCriteriaChanged -= StateChanged;
    }

    protected override void OnInitialized()
    {
        // Subscribing before the first StateChanged means no data or search change after this
        // point is missed.
        dataService.IfbsChanged += StateChanged;
        stateService.SelectedIfbDeviceChanged += StateChanged;
        stateService.CuSearchCriteriaChanged += StateChanged;
        // When nothing is selected, the list holds a single null entry, which DeleteIfb's type
        // test skips.
        selectedItems = new List<IDataObject> { stateService.SelectedIfb };
        StateChanged();
        // StateChanged has already built the buttons, so this builds them a second time.
        SetupContextButtons();
        base.OnInitialized();
    }
    
    /// <summary>
    /// Builds Assign first, inserts Edit at index 0 with Update access and appends Delete with
    /// Remove access. For example, a user with Update but not Remove gets [Edit, Assign].
    /// </summary>
    private void SetupContextButtons()
    {
        globalButtons = new List<ContextButton>();

        contextButtons = new Dictionary<Type, List<ContextButton>>
        {
            // Ifb context buttons
            [typeof(Shared.Dtos.Ifb)] = new()
            {
                new()
                {
                    Text = "Assign",
                    UpdateState = new Action<ContextButton, IDataObject>((button, selectedItem) =>
                    {
                        // Can only assign on single selection
                        button.IsEnabled = !isMultiSelect;
                    }),
                    DataId = "ifbsAssign",
                    Action = x => { dialogService.ShowDialog(typeof(AssignDialog), "Data", new[] { stateService.SelectedIfb }); }
                },
            }
        };

        editButton = new ContextButton
        {
            UpdateState = new Action<ContextButton, IDataObject>((button, selectedItem) =>
            {
                // Unlike the general check at 294, this check is per item and also disables Edit
                // in multi-select mode.
                button.IsEnabled = userService.CheckAccess(CommandStrings.Ifb, CommandOperators.Update, selectedItem) && !isMultiSelect;
            }),
            CommandString = CommandStrings.Ifb,
            CommandOperators = CommandOperators.Update,
            Text = "Edit",
            DataId = "ifbsEdit",
            Action = x => dialogService.ShowDialog(typeof(EditIfbDialog), "Ifb", (stateService.SelectedIfb as Shared.Dtos.Ifb)?.DeepCopyByJson())
        };

        if (userService.CheckAccess(CommandStrings.Ifb, CommandOperators.Update))
        {
            // Inserting at 0 puts Edit ahead of Assign in the bar.
            contextButtons[typeof(Shared.Dtos.Ifb)].Insert(0, editButton);
        }

        var addButton = new ContextButton
        {
            CommandString = CommandStrings.Ifb,
            CommandOperators = CommandOperators.Add,
            Text = "Add",
            DataId = "ifbsAdd",
            Action = x => dialogService.ShowDialog(typeof(AddIfbDialog))
        };

        if (userService.CheckAccess(CommandStrings.Ifb, CommandOperators.Add))
        {
            globalButtons.Insert(0, addButton);
        }

        var deleteButton = new ContextButton
        {
            UpdateState = new Action<ContextButton, IDataObject>((button, selectedItem) =>
            {
                // The enable test checks only per-item Remove access, so Delete stays enabled in
                // multi-select, where DeleteIfb handles the batch.
                button.IsEnabled = userService.CheckAccess(CommandStrings.Ifb, CommandOperators.Remove,
                    selectedItem);
            }),
            CommandString = CommandStrings.Ifb,
            CommandOperators = CommandOperators.Remove,
            Text = "Delete",
            DataId = "ifbsDelete",
            Action = x => { DeleteIfb(); },
            Colour = "dashboard-button-cancel"
        };

        if (userService.CheckAccess(CommandStrings.Ifb, CommandOperators.Remove))
        {
            contextButtons[typeof(Shared.Dtos.Ifb)].Add(deleteButton);
        }

        contextButtons2 = new Dictionary<Type, List<ContextButton>>
        {
            [typeof(Shared.Dtos.Ifb)] = new()
            {
                new ContextButton
                {
                    // This button is gated by Update rather than Remove because releasing devices
                    // changes the IFB instead of deleting it; its UpdateState does nothing, so
                    // IsEnabled is left unchanged.
                    CommandString = CommandStrings.Ifb,
                    CommandOperators = CommandOperators.Update,
                    Text = "Delete",
                    DataId = "ifbsDelete",
                    UpdateState = new Action<ContextButton, IDataObject>((b, i) =>
                    {
                    }),
                    Action = async x => { await RemoveIfbDevice(); },
                    Colour = "dashboard-button-cancel"
                }
            },
        };
    }

    private void OnDoubleClick(IDataObject context)
    {
        // This runs only for Ifb items, only after SetupContextButtons has created editButton and
        // only with general Update access.
        if (context is Shared.Dtos.Ifb && editButton != null && editButton.Action != null && userService.CheckAccess(CommandStrings.Ifb, CommandOperators.Update))
        {
            editButton.Action(context);
        }
    }

    private void DeleteIfb()
    {
        // Without a SelectedIfb nothing is deleted, even when several items are selected.
        if (stateService.SelectedIfb != null)
        {
            if (isMultiSelect)
            {
                dialogService.ShowAreYouSure("Are you sure you want to delete the selected ifbs?", async () =>
                {
                    // One remove command per selected Ifb is collected and sent as a single batch.
                    var commands = new List<ApiCommand>();
                    if (selectedItems != null && selectedItems.Count > 0)
                    {
                        foreach (var item in selectedItems)
                        {
                            if (item is Shared.Dtos.Ifb ifb)
                            {
                                if (userService.CheckAccess(CommandStrings.Ifb, CommandOperators.Remove, ifb))
                                {
                                    commands.Add(ApiCommandHelpers.Ifb(ApiCommand.Create(), ifb.Id)
                                        .Remove());
                                }
                                else
                                {
                                    dialogService.ShowMessageBox("Delete Ifb",
                                        $"You do not have permission to delete {ifb.Name}");
                                    // The return leaves the lambda before sending, so for example
                                    // with three selected and the second denied, no IFB is deleted
                                    // and the selection is kept.
                                    return;
                                }
                            }
                        }

                        await apiService.SendCommandAsync(commands);
                    }

                    stateService.SelectedIfb = null;
                });
            }
            else
            {
                dialogService.ShowAreYouSure(
                    localizer[Resource.areyousuredelete].Value.Replace("{i}", localizer[Resource.ifb].Value.ToLower()),
                    async () =>
                    {
                        // Access is checked again when the user confirms, not when the dialog
                        // opens.
                        if (userService.CheckAccess(CommandStrings.Ifb, CommandOperators.Remove,
                                stateService.SelectedIfb))
                        {
                            await apiService.SendCommandAsync(
                                ApiCommandHelpers.Ifb(ApiCommand.Create(), stateService.SelectedIfb.Id).Remove());
                            stateService.SelectedIfb = null;
                        }
                        else
                        {
                            // This keeps the confirm dialog from closing on its own so the
                            // permission message stays visible.
                            dialogService.SupressAutoClose = true;
                            dialogService.ShowMessageBox("Delete Ifb", "You do not have permission to delete this ifb.");
                        }
                    },
                    () => { dialogService.CloseTopDialog(); });
            }
        }

        // This runs right after the confirm dialog is shown, before the user answers, so the
        // selected devices are cleared on every call.
        ClearSelected();
    }

    /// <summary>
    /// Sends one release command per selected device, each awaited in turn. Devices with an empty
    /// Id, or that do not implement ICommandStringMappable, are skipped.
    /// </summary>
    private async Task RemoveIfbDevice()
    {
        if (stateService.SelectedIfbDevice is not null && stateService.SelectedIfb is not null)
        {
            // Loop through each device and send a command
            foreach (var data in stateService.SelectedIfbDevice)
            {
                if (stateService.SelectedIfb is not null && stateService.SelectedIfbDevice is not null &&
                    !string.IsNullOrEmpty(data.Id))
                {
                    if (data is ICommandStringMappable m)
                    {
                        // Depending on the device meta type, call the right command
                        if (stateService.SelectedIfbDeviceMeta == "program")
                        {
                            await apiService.SendCommandAsync(
                                ApiCommandHelpers.Ifb(ApiCommand.Create(), stateService.SelectedIfb.Id)
                                    .Release("ProgramSource", data.Id));
                        }
                        else if (stateService.SelectedIfbDeviceMeta == "reverse")
                        {
                            await apiService.SendCommandAsync(
                                ApiCommandHelpers.Ifb(ApiCommand.Create(), stateService.SelectedIfb.Id)
                                    .Release("ReverseSource", data.Id));
                        }
                        else
                        {
                            await apiService.SendCommandAsync(
                                ApiCommandHelpers.Ifb(ApiCommand.Create(), stateService.SelectedIfb.Id)
                                    .Release(m.CommandString.ToString(), data.Id));
                        }
                    }
                }
            }
        }

        // This clears the selection only after every release has been awaited.
        ClearSelected();
    }

    private void ClearSelected()
    {
        // Clear empties the shared collection in place, so other components holding it see it
        // emptied; a null collection is left alone.
        stateService.SelectedIfbDevice?.Clear();
    }
}
