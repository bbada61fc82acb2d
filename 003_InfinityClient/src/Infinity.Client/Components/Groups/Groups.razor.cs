/*
 * Shows the groups of the selected scene as a selectable list, with a detail panel and action
 * buttons for the selected group. The component builds its markup by hand with RenderTreeBuilder.
 * Events from dataService and stateService all route to StateChanged, which filters the groups
 * again, rebuilds the buttons and re-renders. The detail panel lists the group's inputs, outputs
 * and devices inside a drag-drop area that sends Adopt and Release commands. OnInitialized
 * subscribes the handlers and Dispose must remove the same three, or the services keep calling
 * into a disposed component.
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
using Microsoft.Extensions.Localization;
using System.Collections.Generic;

namespace Infinity.Client.Components.Groups
{
    /// <summary>
    /// Implements IDisposable only to detach the service event handlers attached in OnInitialized.
    /// </summary>
    public class Groups : ComponentBase, IDisposable
    {
        [Inject]
        private StateService stateService { get; set; }
        [Inject]
        private UserService userService { get; set; }
        [Inject]
        private DragDropService dragDropService { get; set; }
        [Inject]
        private IStringLocalizer<Resource> localizer { get; set; }
        [Inject]
        private DialogService dialogService { get; set; }
        [Inject]
        private ApiService apiService { get; set; }
        [Inject]
        private DataService dataService { get; set; }

        /// <summary>
        /// Bound to the VirtualList as its Items; StateChanged replaces the whole list rather than
        /// editing it.
        /// </summary>
        private List<Shared.Dtos.Group> groups = new List<Shared.Dtos.Group>();
        /// <summary>
        /// Buttons passed as GlobalButtons to the top ContextButtons, so they do not depend on the
        /// selected item's type.
        /// </summary>
        private List<Infinity.Client.Components.Buttons.ContextButton> globalButtons;
        /// <summary>
        /// Per-type buttons for the top ContextButtons; the only key is the Group type.
        /// </summary>
        private Dictionary<Type, List<Components.Buttons.ContextButton>> contextButtons;
        /// <summary>
        /// Buttons for the detail panel's ContextButtons, which act on the devices selected inside
        /// the group rather than on the group itself.
        /// </summary>
        private Dictionary<Type, List<Components.Buttons.ContextButton>> contextButtons2;
        /// <summary>
        /// Written back by the list's SelectedItemsChanged callback and read by DeleteGroup for
        /// multi-item deletes.
        /// </summary>
        private List<IDataObject>? selectedItems;
        /// <summary>
        /// Set by the list's MultiItemsSelectedChanged callback; it hides the detail panel and
        /// disables the Assign and Edit buttons.
        /// </summary>
        private bool isMultiSelect = false;
        /// <summary>
        /// Kept in a field so OnDoubleClick can run the same dialog action as the Edit button.
        /// </summary>
        private ContextButton? editButton;

        /// <summary>
        /// Sequence numbers are fixed per source position and must not be computed or reused,
        /// because Blazor's diff matches elements by them across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex flex-col h-full w-full overflow-y-hidden");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flex flex-row h-[calc(100%_-_200px)] w-full");

            builder.OpenComponent<FlowList>(4);
            builder.AddComponentParameter(5, "Class", "overflow-y-auto h-full");
            // The fragment reads the fields when it runs, so each render passes the current groups
            // and selection to the list.
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(listBuilder =>
            {
                listBuilder.OpenComponent<VirtualList>(7);
                listBuilder.AddComponentParameter(8, "MultiSelect", true);
                listBuilder.AddComponentParameter(9, "Items", groups);
                listBuilder.AddComponentParameter(10, "ItemDoubleClicked", EventCallback.Factory.Create<IDataObject>(this, OnDoubleClick));
                listBuilder.AddComponentParameter(11, "MultiItemsSelected", isMultiSelect);
                // Callbacks are created with this as receiver, so after each assignment Blazor
                // re-renders this component and the new value flows back into the list.
                listBuilder.AddComponentParameter(12, "MultiItemsSelectedChanged", EventCallback.Factory.Create<bool>(this, value => isMultiSelect = value));
                listBuilder.AddComponentParameter(13, "SelectedItems", selectedItems);
                listBuilder.AddComponentParameter(14, "SelectedItemsChanged", EventCallback.Factory.Create<List<IDataObject>>(this, value => selectedItems = value));
                listBuilder.AddComponentParameter(15, "SelectedItem", stateService.SelectedGroup);
                // Selection is stored on the shared stateService rather than locally, so other
                // components that read SelectedGroup see the same group.
                listBuilder.AddComponentParameter(16, "SelectedItemChanged", EventCallback.Factory.Create<IDataObject>(this, value => stateService.SelectedGroup = value));
                listBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(17, "\n        ");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "p-1");
            builder.OpenComponent<ContextButtons>(20);
            builder.AddComponentParameter(21, "Data", stateService.SelectedGroup);
            builder.AddComponentParameter(22, "Buttons", contextButtons);
            builder.AddComponentParameter(23, "GlobalButtons", globalButtons);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            // With several items selected there is no single group to show, so a fixed-height
            // placeholder takes the panel's place.
            if (!isMultiSelect)
            {
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "max-h-[500px] min-h-[240px] w-full flex-shrink");
                if (stateService.SelectedGroup != null)
                {
                    builder.OpenElement(26, "div");
                    builder.AddAttribute(27, "class", "bg-dashboard-area-titlebar p-1");
                    builder.OpenElement(28, "p");
                    // Precondition: SelectedGroup must be a Shared.Dtos.Group here, or the cast
                    // throws InvalidCastException.
                    builder.AddContent(29, ((Shared.Dtos.Group)stateService.SelectedGroup).Name);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(30, "div");
                    builder.AddAttribute(31, "class", "flex flex-row w-full h-[calc(100%_-_30px)] p-1 pb-2");

                    builder.OpenElement(32, "div");
                    builder.AddAttribute(33, "class", "flex flex-col grow overflow-y-scroll overflow-x-auto m-1");
                    // Items of the four accepted types dropped here are sent as Adopt commands on
                    // the selected group, and items dragged out are sent as Release commands.
                    builder.OpenComponent<DragDropCommand>(34);
                    builder.AddComponentParameter(35, "CommandString", CommandStrings.Group);
                    builder.AddComponentParameter(36, "DropInCommandOperator", CommandOperators.Adopt);
                    builder.AddComponentParameter(37, "DragOutCommandOperator", CommandOperators.Release);
                    builder.AddComponentParameter(38, "AcceptableItemTypes", new List<CommandStrings>() { CommandStrings.Source, CommandStrings.Destination, CommandStrings.Intercom, CommandStrings.VirtualPort });
                    builder.AddComponentParameter(39, "Parent", stateService.SelectedGroup);
                    builder.AddAttribute(40, "ChildContent", (RenderFragment)(contentBuilder =>
                    {
                        contentBuilder.OpenElement(41, "div");
                        contentBuilder.AddAttribute(42, "class", "flex flex-row items-center");
                        contentBuilder.OpenElement(43, "p");
                        contentBuilder.AddAttribute(44, "class", "min-w-dashboard-icon-width");
                        contentBuilder.AddContent(45, localizer.GetString(Resource.inputs));
                        contentBuilder.AddContent(46, ":");
                        contentBuilder.CloseElement();
                        contentBuilder.OpenComponent<GroupSources>(47);
                        contentBuilder.AddComponentParameter(48, "Data", stateService.SelectedGroup);
                        // Passing StateChanged lets a child refresh this list after it changes the
                        // group's contents.
                        contentBuilder.AddComponentParameter(49, "OnUpdate", new Action(StateChanged));
                        contentBuilder.CloseComponent();
                        contentBuilder.CloseElement();

                        contentBuilder.AddMarkupContent(50, "\n                            ");
                        contentBuilder.OpenElement(51, "div");
                        contentBuilder.AddAttribute(52, "class", "flex flex-row items-center");
                        contentBuilder.OpenElement(53, "p");
                        contentBuilder.AddAttribute(54, "class", "min-w-dashboard-icon-width");
                        contentBuilder.AddContent(55, localizer.GetString(Resource.outputs));
                        contentBuilder.AddContent(56, ":");
                        contentBuilder.CloseElement();
                        contentBuilder.OpenComponent<GroupDestinations>(57);
                        contentBuilder.AddComponentParameter(58, "Data", stateService.SelectedGroup);
                        contentBuilder.AddComponentParameter(59, "OnUpdate", new Action(StateChanged));
                        contentBuilder.CloseComponent();
                        contentBuilder.CloseElement();

                        contentBuilder.AddMarkupContent(60, "\n                            ");
                        contentBuilder.OpenElement(61, "div");
                        contentBuilder.AddAttribute(62, "class", "flex flex-row items-center");
                        contentBuilder.OpenElement(63, "p");
                        contentBuilder.AddAttribute(64, "class", "min-w-dashboard-icon-width");
                        contentBuilder.AddContent(65, localizer.GetString(Resource.devices));
                        contentBuilder.AddContent(66, ":");
                        contentBuilder.CloseElement();
                        contentBuilder.OpenComponent<GroupDevices>(67);
                        contentBuilder.AddComponentParameter(68, "Data", stateService.SelectedGroup);
                        contentBuilder.AddComponentParameter(69, "OnUpdate", new Action(StateChanged));
                        contentBuilder.CloseComponent();
                        contentBuilder.CloseElement();
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();

                    builder.AddMarkupContent(70, "\n\n                    ");
                    // Gets no GlobalButtons, so only the per-type detail buttons appear under the
                    // panel.
                    builder.OpenComponent<ContextButtons>(71);
                    builder.AddComponentParameter(72, "Data", stateService.SelectedGroup);
                    builder.AddComponentParameter(73, "Buttons", contextButtons2);
                    builder.CloseComponent();

                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                // Fixed 220px height keeps the layout close to the height of the single-selection
                // panel.
                builder.AddMarkupContent(74, "<div class=\"h-[220px] w-full\"><div class=\"bg-dashboard-area-titlebar p-1\"><p>Multiple Selected</p></div></div>");
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Rebuilds the visible list from dataService. Example: zone filter empty and search "lob"
        /// keeps groups in the selected scene whose name contains "lob" in any case, such as
        /// "Lobby". When a search is set, groups with a null or empty name drop out.
        /// </summary>
        private void StateChanged()
        {
            // Null when no zone filter exists; the next query treats an empty list the same as
            // null, so both mean no zone filtering.
            var zones = stateService.FilterSelectedZone?.OfType<Zone>().ToList();

            // Null names sort as an empty string, so they come first under CustomStringComparer.
            groups = dataService.Data.Groups
                .Where(x => x.SceneId == stateService.SelectedScene?.Id)
                .Where(x =>zones == null || !zones.Any()|| zones.Any(zone => zone.CheckZoneMembership(x.CommandString, x.Id)))
                .Where(x => stateService.CuSearchCriteria == null || (!string.IsNullOrEmpty(x.Name) && x.Name.Contains(stateService.CuSearchCriteria, StringComparison.InvariantCultureIgnoreCase)))
                .OrderBy(x => x.Name ?? "", new CustomStringComparer())
                .ToList();

            // Buttons are rebuilt on every change so that access checks made during setup match
            // the current user and data.
            SetupContextButtons();
            StateHasChanged();
        }

        public void Dispose()
        {
            // Each handler here must match a subscription in OnInitialized.
            dataService.GroupsChanged -= this.StateChanged;
            stateService.SelectedGroupDeviceChanged -= StateChanged;
            stateService.CuSearchCriteriaChanged -= StateChanged;
        }

        /// <summary>
        /// Subscribes before the first StateChanged, so changes that arrive during setup still
        /// trigger a refresh.
        /// </summary>
        protected override void OnInitialized()
        {
            dataService.GroupsChanged += this.StateChanged;
            stateService.SelectedGroupDeviceChanged += StateChanged;
            stateService.CuSearchCriteriaChanged += StateChanged;
            // Seeds the list's multi-selection with the current group, which may be a list holding
            // a single null.
            selectedItems = new List<IDataObject>() { stateService.SelectedGroup };

            StateChanged();
            SetupContextButtons();
        }

        /// <summary>
        /// Creates new collections on every call, so ContextButtons always receives new instances.
        /// The Edit, Add and Delete buttons are added only when the user has the general permission
        /// for that operation. Their UpdateState delegates then check the specific item. With full
        /// access the group list reads Edit, Assign, Delete.
        /// </summary>
        private void SetupContextButtons()
        {
            globalButtons = new List<Components.Buttons.ContextButton>();
            contextButtons = new Dictionary<Type, List<Components.Buttons.ContextButton>>
            {
                { typeof(Shared.Dtos.Group), new List<Components.Buttons.ContextButton>()
                    {
                        new Buttons.ContextButton { Text = "Assign", UpdateState = (button, selectedItem) => { button.IsEnabled = !isMultiSelect; }, DataId = "groupsAssign", Action = x => dialogService.ShowDialog(typeof(AssignDialog), "Data", new IDataObject[]{stateService.SelectedGroup})},
                    }
                },
            };

            // The dialog receives the result of DeepCopyByJson on the selected group, or null when
            // the selection is not a Group. The button is enabled only for a single selection the
            // user may update.
            editButton = new Buttons.ContextButton
            {
                UpdateState = (button, selectedItem) => button.IsEnabled = userService.CheckAccess(CommandStrings.Group, CommandOperators.Update, selectedItem) && !isMultiSelect,
                CommandString = CommandStrings.Group,
                CommandOperators = CommandOperators.Update,
                Text = "Edit",
                DataId = "groupsEdit",
                Action = x => dialogService.ShowDialog(typeof(EditGroupDialog), "Group", stateService.SelectedGroup is Shared.Dtos.Group group ? DeepCopyByJsonSerializer.DeepCopyByJson(group) : null),
            };
            // Insert at index 0 puts Edit ahead of Assign.
            if (userService.CheckAccess(CommandStrings.Group, CommandOperators.Update)) contextButtons[typeof(Shared.Dtos.Group)].Insert(0, editButton);

            var addBtn = new Components.Buttons.ContextButton
            {
                CommandString = CommandStrings.Group,
                CommandOperators = CommandOperators.Add,
                Text = "Add",
                DataId = "groupsAdd",
                Action = x => dialogService.ShowDialog(typeof(AddGroupDialog)),
            };
            // Add needs no selection, so it goes in the global list.
            if (userService.CheckAccess(CommandStrings.Group, CommandOperators.Add)) globalButtons.Insert(0, addBtn);

            var delBtn = new Components.Buttons.ContextButton
            {
                UpdateState = (button, selectedItem) => button.IsEnabled = userService.CheckAccess(CommandStrings.Group, CommandOperators.Remove, selectedItem),
                CommandString = CommandStrings.Group,
                CommandOperators = CommandOperators.Remove,
                Text = "Delete",
                DataId = "groupsDelete",
                Action = x => DeleteGroup(),
                Colour = "dashboard-button-cancel"
            };
            // Appended last, after Assign and any Edit button.
            if (userService.CheckAccess(CommandStrings.Group, CommandOperators.Remove)) contextButtons[typeof(Shared.Dtos.Group)].Add(delBtn);

            // This Delete removes the selected devices from the group through RemoveGroupDevice.
            // It is tied to the Group Update operator, and its UpdateState is empty, so nothing
            // here changes its enabled state.
            contextButtons2 = new Dictionary<Type, List<Components.Buttons.ContextButton>>
            {
                { typeof(Shared.Dtos.Group), new List<Components.Buttons.ContextButton>()
                    {
                        new Buttons.ContextButton { CommandString = CommandStrings.Group, CommandOperators = CommandOperators.Update, Text = "Delete", DataId = "groupsDelete", UpdateState = (b, i) => { }, Action = async x => await RemoveGroupDevice(), Colour = "dashboard-button-cancel"}
                    }
                },
            };
        }

        /// <summary>
        /// Checks only the general Update permission; any per-item check happens inside the dialog
        /// action or on the server.
        /// </summary>
        private void OnDoubleClick(IDataObject context)
        {
            if (context is Shared.Dtos.Group && editButton != null && editButton.Action != null && userService.CheckAccess(CommandStrings.Group, CommandOperators.Update))
            {
                editButton.Action(context);
            }
        }

        /// <summary>
        /// Both branches ask for confirmation first, and the delete itself runs in the confirmation
        /// callback.
        /// </summary>
        private void DeleteGroup()
        {
            if (stateService.SelectedGroup != null)
            {
                if (isMultiSelect)
                {
                    // Builds one Remove command per selected Group and sends them all in one call.
                    // If any group fails the permission check, the method shows a message and
                    // returns before sending anything, so no group is deleted and the selection
                    // stays.
                    dialogService.ShowAreYouSure("Are you sure you want to delete the selected groups?", async () =>
                    {
                        var commands = new List<Infinity.Shared.ApiCommand>();
                        if (selectedItems != null && selectedItems.Count > 0)
                        {
                            foreach (var selectedItem in selectedItems)
                            {
                                // Items that are not Groups are skipped without a message.
                                var selectedZone = selectedItem as Shared.Dtos.Group;
                                if (selectedZone != null)
                                {
                                    if (userService.CheckAccess(CommandStrings.Group, CommandOperators.Remove, selectedZone))
                                    {
                                        commands.Add(ApiCommand.Create().Group(selectedZone.Id).Remove());
                                    }
                                    else
                                    {
                                        dialogService.ShowMessageBox("Delete Group", $"You do not have permission to delete {selectedZone.Name}");
                                        return;
                                    }
                                }
                            }
                            await apiService.SendCommandAsync(commands);

                        }
                        stateService.SelectedGroup = null;
                    });
                }
                else
                {
                    // The localized prompt contains an "{i}" placeholder, which is replaced with
                    // the lowercased localized word for group.
                    dialogService.ShowAreYouSure($"{localizer[Resource.areyousuredelete].Value.Replace("{i}", localizer[Resource.group].Value.ToLower())}", async () =>
                    {
                        // Permission is checked again when the user confirms, against the group
                        // selected at that moment.
                        if (userService.CheckAccess(CommandStrings.Group, CommandOperators.Remove, stateService.SelectedGroup))
                        {
                            await apiService.SendCommandAsync(ApiCommand.Create().Group(stateService.SelectedGroup.Id).Remove());
                            stateService.SelectedGroup = null;
                        }
                        else
                        {
                            // Keeps the message box open instead of letting the closing
                            // confirmation dialog close it too.
                            dialogService.SupressAutoClose = true;
                            dialogService.ShowMessageBox("Delete Group", $"You do not have permission to delete this group.");
                        }
                    }, () => dialogService.CloseTopDialog());
                }
            }
            // Runs at once, before the user answers, so the device selection is cleared even if
            // the delete is cancelled.
            if (stateService.SelectedGroupDevice != null) stateService.SelectedGroupDevice.Clear();
        }

        /// <summary>
        /// Sends one Release command per selected device, awaiting each before the next. The
        /// device's runtime type name is used as the item type and its Id as the key. Devices with
        /// an empty Id are skipped. The selection is cleared afterwards even if nothing was sent.
        /// </summary>
        private async Task RemoveGroupDevice()
        {
            if (stateService.SelectedGroupDevice != null)
            {
                if (stateService.SelectedGroup != null)
                {
                    foreach (var selectedGroupDevice in stateService.SelectedGroupDevice)
                    {
                        if (selectedGroupDevice != null)
                        {
                            if (selectedGroupDevice.GetType() != null)
                            {
                                if (!String.IsNullOrEmpty(selectedGroupDevice.Id)) await apiService.SendCommandAsync(ApiCommand.Create().Group(stateService.SelectedGroup.Id)
                                  .Release(selectedGroupDevice.GetType().Name, selectedGroupDevice.Id));
                            }
                        }
                    }
                }
            }
            // Clearing lets the child lists drop their highlighted devices once the release
            // commands have been sent.
            if (stateService.SelectedGroupDevice != null) stateService.SelectedGroupDevice.Clear();
        }

    }
}
