/*
 * Blazor component that lists the party lines of the selected scene, narrowed by the zone filter
 * and search text, with a detail panel for the one selected. The panel shows its inputs, outputs
 * and devices inside a drag-and-drop area. Three service events drive StateChanged, which rebuilds
 * the list and the button sets and re-renders. OnInitialized subscribes to them and Dispose
 * unsubscribes. Selection is shared through stateService: SelectedPartyLine is bound to the list,
 * and SelectedPartylineDevice is what the lower Delete button releases and ClearSelected empties.
 * Buttons either open dialogs or send ApiCommand requests through apiService.
 */
using Infinity.Client.Components.Buttons;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Infinity.Shared.Tools;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Infinity.Client.Components.PartyLines
{
    public class PartyLines : ComponentBase, IDisposable
    {
        /// <summary>
        /// Services are injected by the framework after construction, so none of them can be used
        /// before OnInitialized.
        /// </summary>
        [Inject] private StateService stateService { get; set; }
        [Inject] UserService userService { get; set; }
        [Inject] DragDropService dragDropService { get; set; }
        [Inject] private IStringLocalizer<ResourceFiles.Resource> localizer { get; set; }
        [Inject] DialogService dialogService { get; set; }
        [Inject] ApiService apiService { get; set; }
        [Inject] DataService dataService { get; set; }

        /// <summary>
        /// Replaced as a whole by StateChanged rather than edited in place; it stays empty until
        /// the first StateChanged call.
        /// </summary>
        private List<Shared.Dtos.PartyLine> partyLines = new();

        /// <summary>
        /// Buttons shown in the upper bar whatever is selected; only Add lives here, and only when
        /// the user has Add access.
        /// </summary>
        private List<ContextButton> globalButtons;
        /// <summary>
        /// Upper-bar buttons keyed by item type; the only key is PartyLine, holding Edit, Assign
        /// and Delete in that order when each is permitted.
        /// </summary>
        private Dictionary<Type, List<ContextButton>> contextButtons;
        /// <summary>
        /// Buttons for the lower bar of the detail panel, holding only the device-removal Delete.
        /// </summary>
        private Dictionary<Type, List<ContextButton>> contextButtons2;
        /// <summary>
        /// Written back by the list through SelectedItemsChanged; the multi-select delete reads it
        /// to build its batch.
        /// </summary>
        private List<IDataObject> selectedItems;
        /// <summary>
        /// Kept as a field so OnDoubleClick can run the same action as the Edit button.
        /// </summary>
        private ContextButton editButton;
        /// <summary>
        /// Set by the list; when true, the detail panel becomes a placeholder and Assign and Edit
        /// are disabled.
        /// </summary>
        private bool isMultiSelect;

        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals because the render diff matches frames by them;
            // computing them at runtime would break that matching.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex flex-col h-full w-full overflow-y-hidden");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flex flex-row h-[calc(100%_-_200px)] w-full");
            builder.OpenComponent<FlowList>(4);
            builder.AddComponentParameter(5, "Class", "overflow-y-auto h-full");
            // The fragment reads the fields each time FlowList renders it, so changes to
            // partyLines or the selection show up after the next render.
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(listBuilder =>
            {
                listBuilder.OpenComponent<VirtualList>(7);
                listBuilder.AddComponentParameter(8, "MultiSelect", true);
                listBuilder.AddComponentParameter(9, "Items", (IEnumerable<IDataObject>)partyLines);
                listBuilder.AddComponentParameter(10, "ItemDoubleClicked", EventCallback.Factory.Create<IDataObject>(this, OnDoubleClick));
                listBuilder.AddComponentParameter(11, "MultiItemsSelected", isMultiSelect);
                // Callbacks made with this as the receiver re-render the component after they run,
                // so the new value is reflected at once.
                listBuilder.AddComponentParameter(12, "MultiItemsSelectedChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { isMultiSelect = value; }));
                listBuilder.AddComponentParameter(13, "SelectedItems", selectedItems);
                listBuilder.AddComponentParameter(14, "SelectedItemsChanged", EventCallback.Factory.Create<List<IDataObject>>(this, (List<IDataObject> value) => { selectedItems = value; }));
                // Binding to stateService makes the selection visible to other components that
                // read SelectedPartyLine.
                listBuilder.AddComponentParameter(15, "SelectedItem", stateService.SelectedPartyLine);
                listBuilder.AddComponentParameter(16, "SelectedItemChanged", EventCallback.Factory.Create<IDataObject>(this, (IDataObject value) => { stateService.SelectedPartyLine = value; }));
                listBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "p-1");
            builder.OpenComponent<ContextButtons>(20);
            builder.AddComponentParameter(21, "Data", stateService.SelectedPartyLine);
            builder.AddComponentParameter(22, "Buttons", contextButtons);
            builder.AddComponentParameter(23, "GlobalButtons", globalButtons);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // The detail area is built only for a single selection; otherwise a fixed-height
            // placeholder takes its place.
            if (!isMultiSelect) {
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "max-h-[500px] min-h-[240px] w-full flex-shrink ");
                // With nothing selected, only the empty sized wrapper div is emitted.
                if (stateService.SelectedPartyLine != null) {
                    builder.OpenElement(26, "div");
                    builder.AddAttribute(27, "class", "bg-dashboard-area-titlebar p-1");
                    builder.OpenElement(28, "p");
                    // The cast assumes the selection is a PartyLine; any other IDataObject here
                    // would throw InvalidCastException.
                    builder.AddContent(29, ((Shared.Dtos.PartyLine)stateService.SelectedPartyLine).Name);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(30, "div");
                    builder.AddAttribute(31, "class", "flex flex-row w-full h-[calc(100%_-_30px)] p-1 pb-2");
                    builder.OpenElement(32, "div");
                    builder.AddAttribute(33, "class", "flex flex-col grow overflow-y-scroll overflow-x-auto m-1");
                    // Drops accept only sources, destinations, intercoms and virtual ports, set up
                    // with Adopt for drop-in and Release for drag-out. Starting a drag clears the
                    // device selection.
                    builder.OpenComponent<DragDropCommand>(34);
                    builder.AddComponentParameter(35, "CommandString", CommandStrings.PartyLine);
                    builder.AddComponentParameter(36, "DropInCommandOperator", CommandOperators.Adopt);
                    builder.AddComponentParameter(37, "DragOutCommandOperator", CommandOperators.Release);
                    builder.AddComponentParameter(38, "AcceptableItemTypes", new List<CommandStrings> { CommandStrings.Source, CommandStrings.Destination, CommandStrings.Intercom, CommandStrings.VirtualPort });
                    builder.AddComponentParameter(39, "Parent", stateService.SelectedPartyLine);
                    builder.AddComponentParameter(40, "OnDrag", (Action)ClearSelected);
                    builder.AddAttribute(41, "ChildContent", (RenderFragment)(dropBuilder =>
                    {
                        dropBuilder.OpenElement(42, "div");
                        dropBuilder.AddAttribute(43, "class", "flex flex-row items-center");
                        dropBuilder.OpenElement(44, "p");
                        dropBuilder.AddAttribute(45, "class", "min-w-dashboard-icon-width");
                        // Each row label is the localized text followed by a colon, placed in a
                        // fixed-width cell so the three rows line up.
                        dropBuilder.AddContent(46, localizer[ResourceFiles.Resource.inputs].Value);
                        dropBuilder.AddContent(47, ":");
                        dropBuilder.CloseElement();
                        dropBuilder.OpenComponent<PartylineSources>(48);
                        dropBuilder.AddComponentParameter(49, "Data", stateService.SelectedPartyLine);
                        dropBuilder.CloseComponent();
                        dropBuilder.CloseElement();

                        dropBuilder.OpenElement(51, "div");
                        dropBuilder.AddAttribute(52, "class", "flex flex-row items-center");
                        dropBuilder.OpenElement(53, "p");
                        dropBuilder.AddAttribute(54, "class", "min-w-dashboard-icon-width");
                        dropBuilder.AddContent(55, localizer[ResourceFiles.Resource.outputs].Value);
                        dropBuilder.AddContent(56, ":");
                        dropBuilder.CloseElement();
                        dropBuilder.OpenComponent<PartylineDestinations>(57);
                        dropBuilder.AddComponentParameter(58, "Data", stateService.SelectedPartyLine);
                        dropBuilder.CloseComponent();
                        dropBuilder.CloseElement();

                        dropBuilder.OpenElement(60, "div");
                        dropBuilder.AddAttribute(61, "class", "flex flex-row items-center");
                        dropBuilder.OpenElement(62, "p");
                        dropBuilder.AddAttribute(63, "class", "min-w-dashboard-icon-width");
                        dropBuilder.AddContent(64, localizer[ResourceFiles.Resource.devices].Value);
                        dropBuilder.AddContent(65, ":");
                        dropBuilder.CloseElement();
                        dropBuilder.OpenComponent<PartylineDevices>(66);
                        dropBuilder.AddComponentParameter(67, "Data", stateService.SelectedPartyLine);
                        dropBuilder.CloseComponent();
                        dropBuilder.CloseElement();
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();
                    // The lower bar gets no global buttons, only contextButtons2.
                    builder.OpenComponent<ContextButtons>(69);
                    builder.AddComponentParameter(70, "Data", stateService.SelectedPartyLine);
                    builder.AddComponentParameter(71, "Buttons", contextButtons2);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                builder.CloseElement();
            } else {
                // Literal markup: the heading text is not localized.
                builder.AddMarkupContent(72, "<div class=\"h-[220px] w-full\"><div class=\"bg-dashboard-area-titlebar p-1\"><p>Multiple Selected</p></div></div>");
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Runs on every subscribed event. It recomputes partyLines, rebuilds every button set so
        /// access and multi-select state are current, then asks for a render.
        /// </summary>
        private void StateChanged()
        {
            // Null when no zone filter is set; only Zone entries are kept.
            var zones = stateService.FilterSelectedZone
                            ?.OfType<Zone>()
                            .ToList();

            // With no scene selected, the id compared is null, so only party lines whose SceneId
            // is null remain.
            partyLines = dataService.Data.PartyLines
                            .Where(x => x.SceneId == stateService.SelectedScene?.Id)
                            .Where(x => zones == null || !zones.Any() || zones.Any(zone => zone.CheckZoneMembership(x.CommandString, x.Id)))
                            .Where(x => stateService.CuSearchCriteria == null || (!string.IsNullOrEmpty(x.Name) && x.Name.Contains(stateService.CuSearchCriteria, StringComparison.InvariantCultureIgnoreCase)))
                            .OrderBy(x => x.Name ?? "", new CustomStringComparer())
                            .ToList();

            SetupContextButtons();
            StateHasChanged();
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Removes the same three handlers OnInitialized added, so the longer-lived services
            // stop calling into a disposed component.
            dataService.PartylinesChanged -= StateChanged;
            stateService.SelectedPartylineDeviceChanged -= StateChanged;
            stateService.CuSearchCriteriaChanged -= StateChanged;
        }

        /// <inheritdoc />
        protected override void OnInitialized()
        {
            dataService.PartylinesChanged += StateChanged;
            stateService.SelectedPartylineDeviceChanged += StateChanged;
            stateService.CuSearchCriteriaChanged += StateChanged;

            // Seeds the multi-selection with the current selection, which may be a single null
            // entry; the multi-delete loop skips it because null fails the type pattern.
            selectedItems = [stateService.SelectedPartyLine];

            StateChanged();
            SetupContextButtons();
        }

        /// <summary>
        /// Each call creates new button objects. Build-time access checks decide which buttons
        /// exist, and each UpdateState lambda then decides per item whether a button is enabled.
        /// </summary>
        private void SetupContextButtons()
        {
            globalButtons = new List<ContextButton>();

            contextButtons = new Dictionary<Type, List<ContextButton>>
            {
                { typeof(Shared.Dtos.PartyLine), new List<ContextButton>() {
                    new ContextButton() { Text = "Assign",
                        UpdateState = (button, selectedItem) =>
                        {
                            // Assign opens AssignDialog for the single current selection, so it is
                            // disabled while several items are selected.
                            button.IsEnabled = !isMultiSelect;
                        },
                        DataId = "partyLinesAssign", Action = x => dialogService.ShowDialog(typeof(AssignDialog), "Data", new IDataObject[] { stateService.SelectedPartyLine }) } } }
            };


            editButton = new ContextButton
            {
                UpdateState = (button, selectedItem) =>
                {
                    // Needs Update access on the given item as well as a single selection; this
                    // per-item check runs in addition to the general check that adds the button.
                    button.IsEnabled = userService.CheckAccess(CommandStrings.PartyLine, CommandOperators.Update, selectedItem) && !isMultiSelect;
                },
                CommandString = CommandStrings.PartyLine,
                CommandOperators = CommandOperators.Update,
                Text = "Edit",
                DataId = "partyEdit",
                Action = x => dialogService.ShowDialog(typeof(EditPartylineDialog), "PartyLine", (stateService.SelectedPartyLine as Shared.Dtos.PartyLine)?.DeepCopyByJson())
            };

            // Inserted at index 0 so Edit comes before Assign.
            if (userService.CheckAccess(CommandStrings.PartyLine, CommandOperators.Update)) {
                contextButtons[typeof(Shared.Dtos.PartyLine)].Insert(0, editButton);
            }

            ContextButton addPartyLine = new ContextButton
            {
                CommandString = CommandStrings.PartyLine,
                CommandOperators = CommandOperators.Add,
                Text = "Add",
                DataId = "partyLinesAdd",
                Action = x => dialogService.ShowDialog(typeof(AddPartylineDialog))
            };

            // Add has no UpdateState, so nothing here changes its enabled state.
            if (userService.CheckAccess(CommandStrings.PartyLine, CommandOperators.Add)) {
                globalButtons.Insert(0, addPartyLine);
            }

            var deletePartyButton = new ContextButton
            {
                UpdateState = (button, selectedItem) =>
                {
                    // Unlike Assign and Edit, Delete stays enabled during multi-select, which
                    // routes DeletePartyLine into its batch branch.
                    button.IsEnabled = userService.CheckAccess(CommandStrings.PartyLine, CommandOperators.Remove, selectedItem);
                },
                CommandString = CommandStrings.PartyLine,
                CommandOperators = CommandOperators.Remove,
                Text = "Delete",
                DataId = "partyDelete",
                Action = x => DeletePartyLine(),
                Colour = "dashboard-button-cancel"
            };

            if (userService.CheckAccess(CommandStrings.PartyLine, CommandOperators.Remove)) {
                contextButtons[typeof(Shared.Dtos.PartyLine)].Add(deletePartyButton);
            }

            contextButtons2 = new Dictionary<Type, List<ContextButton>>
            {
                {
                    typeof(Shared.Dtos.PartyLine), new List<ContextButton>() {
                        new ContextButton()
                        {
                            // Releases the devices selected in the detail panel. It is added
                            // without an access check, and its empty UpdateState leaves its
                            // enabled state unchanged.
                            CommandString = CommandStrings.PartyLine,
                            CommandOperators = CommandOperators.Update,
                            Text = "Delete",
                            DataId = "partyLinesDelete",
                            UpdateState = (b, i) => { },
                            Action = async x => await RemovePartyLineDevice(),
                            Colour = "dashboard-button-cancel" }
                    }
                }
            };
        }

        /// <summary>
        /// Double-clicking a party line runs the Edit action, but only once SetupContextButtons has
        /// built it and the user has general Update access.
        /// </summary>
        private void OnDoubleClick(IDataObject context)
        {
            if (context is Shared.Dtos.PartyLine) {
                if (editButton != null && editButton.Action != null) {
                    if (userService.CheckAccess(CommandStrings.PartyLine, CommandOperators.Update)) {
                        // Invoke the edit action directly without showing a context menu
                        editButton.Action(context);
                    }
                }
            }
        }

        /// <summary>
        /// Both branches need SelectedPartyLine to be non-null, even when several items are
        /// selected.
        /// </summary>
        private void DeletePartyLine()
        {
            if (stateService.SelectedPartyLine != null) {
                if (isMultiSelect) {
                    // This message is literal English, while the single-item message is localized.
                    dialogService.ShowAreYouSure("Are you sure you want to delete the selected partylines?", async () =>
                    {
                        List<ApiCommand> commands = new();
                        if (selectedItems != null && selectedItems.Count > 0) {
                            foreach (IDataObject dataObject in selectedItems) {
                                if (dataObject is Shared.Dtos.PartyLine partyLine) {
                                    // The first party line without Remove access shows a message
                                    // and returns. No command is sent for any item, and the
                                    // selection is kept.
                                    if (userService.CheckAccess(CommandStrings.PartyLine, CommandOperators.Remove, partyLine)) {
                                        // Items that are not PartyLine instances are skipped; the
                                        // others are sent together in one SendCommandAsync call.
                                        commands.Add(ApiCommand.Create().PartyLine(partyLine.Id).Remove());
                                    } else {
                                        dialogService.ShowMessageBox("Delete Partyline", $"You do not have permission to delete {partyLine.Name}");
                                        return;
                                    }
                                }
                            }

                            await apiService.SendCommandAsync(commands);
                        }

                        // Reached only if every party line passed the check, or when selectedItems
                        // was null or empty, in which case nothing is sent but the selection is
                        // still cleared.
                        stateService.SelectedPartyLine = null;
                    });
                } else {
                    // The localized template has "{i}" replaced by the lower-cased localized word
                    // for party line.
                    dialogService.ShowAreYouSure(localizer[ResourceFiles.Resource.areyousuredelete].Value.Replace("{i}", localizer[ResourceFiles.Resource.partyline].Value.ToLower()), async () =>
                    {
                        // Access is checked again when the deletion is confirmed, against whatever
                        // is selected at that moment.
                        if (userService.CheckAccess(CommandStrings.PartyLine, CommandOperators.Remove, stateService.SelectedPartyLine)) {
                            await apiService.SendCommandAsync(ApiCommand.Create().PartyLine(stateService.SelectedPartyLine.Id).Remove());
                            stateService.SelectedPartyLine = null;
                        } else {
                            // Set before the message box is shown, so that dialogService receives
                            // it before ShowMessageBox runs.
                            dialogService.SupressAutoClose = true;
                            dialogService.ShowMessageBox("Delete Partyline", $"You do not have permission to delete this partyline.");
                        }
                    }, () =>
                    {
                        // Cancelling just closes the topmost dialog.
                        dialogService.CloseTopDialog();
                    });
                }
            }

            // Runs after the confirmation call returns, not inside its callbacks, and also when
            // nothing was selected.
            ClearSelected();
        }

        /// <summary>
        /// Sends one Release per device, each awaited before the next, naming the runtime type. For
        /// example, a Source instance is sent as "Source" with its Id.
        /// </summary>
        private async Task RemovePartyLineDevice()
        {
            if (stateService.SelectedPartylineDevice != null && stateService.SelectedPartyLine != null) {
                foreach (var item in stateService.SelectedPartylineDevice) {
                    // Skips null entries, entries that are not IDataObject, and entries with an
                    // empty Id.
                    if (item != null && item is IDataObject dataObject && !string.IsNullOrEmpty(dataObject.Id)) {
                        await apiService.SendCommandAsync(ApiCommand.Create().PartyLine(stateService.SelectedPartyLine.Id).Release(item.GetType().Name, item.Id));
                    }
                }
            }

            ClearSelected();
        }

        /// <summary>
        /// Clears the shared collection in place, so every holder of that same collection sees it
        /// empty; a null collection is left alone.
        /// </summary>
        private void ClearSelected()
        {
            if (stateService.SelectedPartylineDevice != null) {
                stateService.SelectedPartylineDevice.Clear();
            }
        }
    }
}
