/*
 * Shows the destinations of the selected scene in a multi-select virtual list next to a column of
 * context buttons, and offers adding, editing, assigning and deleting destinations and opening a
 * device's management page. OnInitialized subscribes StateChanged to the destination and
 * search-text change events, and Dispose removes both handlers. StateChanged rebuilds
 * sortedDestinations from dataService by filtering on scene, zone and search text, orders it by
 * the current Sort, and asks for a re-render. The single selection is shared through
 * stateService.SelectedDestination, while multi-selection is kept locally in selectedItems and
 * isMultiSelect, which DeleteDestination reads to choose between bulk and single removal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Infinity.Client.Components.Buttons;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Infinity.Shared.Tools;
using Microsoft.Extensions.Localization;
using Infinity.Client.ResourceFiles;

namespace Infinity.Client.Components.Destinations
{
    /// <summary>
    /// Implements IDisposable so the service event subscriptions made in OnInitialized can be
    /// removed when the component goes away.
    /// </summary>
    public class Destinations : ComponentBase, IDisposable
    {
        #region Services/DI
        [Inject]
        UserService userService { get; set; } = default!;
        [Inject]
        IJSInProcessRuntime js { get; set; } = default!;
        [Inject]
        ApiService apiService { get; set; } = default!;
        [Inject]
        DialogService dialogService { get; set; } = default!;
        [Inject]
        IStringLocalizer<Resource> localizer { get; set; } = default!;
        [Inject]
        StateService stateService { get; set; } = default!;
        [Inject]
        DataService dataService { get; set; } = default!;
        #endregion

        #region Member Variables
        /// <summary>
        /// Buttons passed to ContextButtons as GlobalButtons: Add plus the three sort buttons,
        /// built once in OnInitialized.
        /// </summary>
        List<ContextButton> globalButtons = default!;
        /// <summary>
        /// Per-type buttons: the Destination DTO type maps to Manage, Assign, Edit and Delete.
        /// </summary>
        Dictionary<Type, List<ContextButton>> contextButtons = default!;

        #endregion

        /// <summary>
        /// The filtered, ordered view handed to the VirtualList; StateChanged replaces it with a
        /// new list each time.
        /// </summary>
        List<Shared.Dtos.Destination> sortedDestinations = new();
        private enum Sorts
        {
            Name,
            IP,
            CHANNEL
        }

        /// <summary>
        /// Starts at Sorts.Name, the enum's default value, which matches sortNameButton being the
        /// one created highlighted.
        /// </summary>
        private Sorts Sort { get; set; }

        ContextButton sortNameButton = default!;
        ContextButton sortIpButton = default!;
        ContextButton sortChannelButton = default!;
        /// <summary>
        /// Two-way bound to the list's MultiItemsSelected; DeleteDestination uses it to pick the
        /// bulk path.
        /// </summary>
        bool isMultiSelect = false;
        /// <summary>
        /// Two-way bound to the list's SelectedItems and seeded in OnInitialized with the current
        /// selection, which can be null.
        /// </summary>
        List<IDataObject> selectedItems = default!;

        /// <summary>
        /// Sequence numbers are fixed literals so the renderer can match frames between renders;
        /// the list's change callbacks write back into isMultiSelect, selectedItems and
        /// stateService.SelectedDestination.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex flex-row h-full p-1");

            builder.OpenComponent<VirtualList>(2);
            builder.AddComponentParameter(3, "Class", "flex grow overflow-y-auto");
            builder.AddComponentParameter(4, "MultiSelect", true);
            builder.AddComponentParameter(5, "Items", (IEnumerable<IDataObject>)sortedDestinations);
            // The clicked item is ignored; the editor opens for stateService.SelectedDestination.
            builder.AddComponentParameter(6, "ItemDoubleClicked", EventCallback.Factory.Create<IDataObject>(this, s => ShowEditDestination()));
            builder.AddComponentParameter(7, "MultiItemsSelected", isMultiSelect);
            builder.AddComponentParameter(8, "MultiItemsSelectedChanged", EventCallback.Factory.Create<bool>(this, value => isMultiSelect = value));
            builder.AddComponentParameter(9, "SelectedItems", selectedItems);
            builder.AddComponentParameter(10, "SelectedItemsChanged", EventCallback.Factory.Create<List<IDataObject>>(this, value => selectedItems = value));
            builder.AddComponentParameter(11, "SelectedItem", stateService.SelectedDestination);
            builder.AddComponentParameter(12, "SelectedItemChanged", EventCallback.Factory.Create<IDataObject>(this, value => stateService.SelectedDestination = value));
            builder.CloseComponent();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "ml-1");
            builder.OpenComponent<ContextButtons>(15);
            builder.AddComponentParameter(16, "Data", stateService.SelectedDestination);
            builder.AddComponentParameter(17, "Buttons", contextButtons);
            builder.AddComponentParameter(18, "GlobalButtons", globalButtons);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        private void StateChanged()
        {
            // A null or empty zone selection disables zone filtering; only Zone instances in the
            // selection are used.
            var zones = stateService.FilterSelectedZone?.OfType<Zone>().ToList();
            // With no scene selected the scene comparison is made against null.
            var destinations = dataService.Data.Destinations
                .Where(x => x.SceneId == stateService.SelectedScene?.Id)
                .Where(x => zones is null || zones.Count == 0 || zones.Any(zone => zone.CheckZoneMembership(x.CommandString, x.Id)));

            // An empty search text skips this filter; otherwise a destination passes when its
            // node, intercom or expansion panel (all looked up by x.Node) or its own name contains
            // the text, ignoring case, so "cam" keeps a destination named "Out 3" whose node is
            // "Camera 1".
            if (!string.IsNullOrEmpty(stateService.SourceSearchCriteria))
            {
                destinations = destinations
                    .Where(x =>
                    {
                        var node = dataService.Data.Nodes.GetNode(x.Node);
                        if (node is not null && !string.IsNullOrEmpty(node.Name))
                        {
                            if (node.Name.Contains(stateService.SourceSearchCriteria, StringComparison.InvariantCultureIgnoreCase)) return true;
                        }

                        var intercom = dataService.Data.Intercoms.GetIntercom(x.Node);
                        if (intercom is not null && !string.IsNullOrEmpty(intercom.Name))
                        {
                            if (intercom.Name.Contains(stateService.SourceSearchCriteria, StringComparison.InvariantCultureIgnoreCase)) return true;
                        }

                        var ep = dataService.Data.ExpansionPanels.GetExpansionPanel(x.Node);

                        if (ep is not null && !string.IsNullOrEmpty(ep.Name))
                        {
                            if (ep.Name.Contains(stateService.SourceSearchCriteria, StringComparison.InvariantCultureIgnoreCase)) return true;
                        }

                        if (!string.IsNullOrEmpty(x.Name))
                        {
                            if (x.Name.Contains(stateService.SourceSearchCriteria, StringComparison.InvariantCultureIgnoreCase)) return true;
                        }

                        return false;
                    });
            }
            // There is no default case, so a Sort value outside the three leaves
            // sortedDestinations as it was.
            switch (Sort)
            {
                case Sorts.Name:
                    // A null name is ordered as the empty string.
                    sortedDestinations = destinations?.ToList().OrderBy(x => x.Name ?? "", new CustomStringComparer()).ToList()!;
                    break;
                case Sorts.IP:
                    sortedDestinations = destinations?.ToList().OrderBy(x => dataService.Data.Nodes.GetNode(x.Node)?.IpAddress).ToList()!;
                    break;
                case Sorts.CHANNEL:
                    sortedDestinations = destinations?.ToList().OrderBy(x => x.Channel).ToList()!;
                    break;
            }

            // Needed because StateChanged also runs from service events raised outside the
            // component's own event handling.
            StateHasChanged();
        }

        public void Dispose()
        {
            dataService.DestinationsChanged -= StateChanged;
            stateService.SourceSearchCriteriaChanged -= StateChanged;
        }

        /// <summary>
        /// StateChanged runs once here so the list is filled before the first render, not only
        /// after a later change event.
        /// </summary>
        protected override void OnInitialized()
        {
            stateService.SourceSearchCriteriaChanged += StateChanged;
            dataService.DestinationsChanged += StateChanged;
            StateChanged();

            selectedItems = new List<IDataObject> { stateService.SelectedDestination };

            // Each sort button's action sets Sort, colours itself highlighted and the other two
            // default, then calls StateChanged to re-order; the colour classes are how the active
            // sort is shown.
            sortNameButton = new ContextButton
            {
                DataId = "destinationsSortName",
                Text = "SORT NAME",
                Colour = "dashboard-item-highlight",
                Action = x =>
                {
                    Sort = Sorts.Name;
                    if (sortNameButton is not null)
                    {
                        sortNameButton.Colour = "dashboard-item-highlight";
                    }
                    if (sortIpButton is not null)
                    {
                        sortIpButton.Colour = "dashboard-button-default";
                    }
                    if (sortChannelButton is not null)
                    {
                        sortChannelButton.Colour = "dashboard-button-default";
                    }
                    StateChanged();
                }
            };

            sortIpButton = new ContextButton
            {
                DataId = "destinationsSortIp",
                Text = "SORT IP",
                Action = x =>
                {
                    Sort = Sorts.IP;
                    if (sortIpButton is not null)
                    {
                        sortIpButton.Colour = "dashboard-item-highlight";
                    }
                    if (sortNameButton is not null)
                    {
                        sortNameButton.Colour = "dashboard-button-default";
                    }
                    if (sortChannelButton is not null)
                    {
                        sortChannelButton.Colour = "dashboard-button-default";
                    }
                    StateChanged();
                }
            };

            sortChannelButton = new ContextButton
            {
                DataId = "destinationsSortChannel",
                Text = "SORT CHANNEL",
                Action = x =>
                {
                    Sort = Sorts.CHANNEL;
                    if (sortChannelButton is not null)
                    {
                        sortChannelButton.Colour = "dashboard-item-highlight";
                    }
                    if (sortNameButton is not null)
                    {
                        sortNameButton.Colour = "dashboard-button-default";
                    }
                    if (sortIpButton is not null)
                    {
                        sortIpButton.Colour = "dashboard-button-default";
                    }
                    StateChanged();
                }
            };

            // Add opens AddDestinationDialog with no data; the sort buttons follow it in the same
            // list.
            globalButtons = new List<ContextButton>{
                new ContextButton{
                    Text = "Add",
                    Action = (x) => { dialogService.ShowDialog(typeof(AddDestinationDialog)); },
                    DataId = "destinationsAdd"
                },
                sortNameButton,
                sortIpButton,
                sortChannelButton
            };

            contextButtons = new Dictionary<Type, List<ContextButton>>
            {
                {
                    typeof(Shared.Dtos.Destination),
                    new List<ContextButton>
                    {
                        new ContextButton{
                            // Opens the management URL from GetManagerUrl in a new browser tab
                            // through the JS function blazorOpen.
                            Text = "Manage",
                            Action = async (x) => { await js.InvokeVoidAsync("blazorOpen", GetManagerUrl(), "_blank"); }
                        },
                        new ContextButton{
                            Text = "Assign",
                            DataId = "destinationsAssign",
                            Action = (x) => {
                                // Passes only the single selected destination, even while several
                                // items are multi-selected.
                                dialogService.ShowDialog(typeof(Components.AssignDialog), "Data", new IDataObject[] { stateService.SelectedDestination });
                            }
                        },
                        new ContextButton{
                            Text = "Edit",
                            DataId = "destinationsEdit",
                            Action = (x) => {
                                ShowEditDestination();
                            }
                        },
                        new ContextButton{
                            Text = "Delete",
                            DataId = "destinationsDelete",
                            Action = (x) => { DeleteDestination(); },
                            Colour = "dashboard-button-cancel"
                        },
                    }
                }
            };
        }

        /// <summary>
        /// The dialog's Data is the DeepCopyByJson result for the selection, or null when the
        /// selection is not a Destination.
        /// </summary>
        private void ShowEditDestination() => dialogService.ShowDialog(typeof(EditDestinationDialog), "Data", (stateService.SelectedDestination as Shared.Dtos.Destination)?.DeepCopyByJson());

        private void DeleteDestination()
        {
            // Both paths require a single selected destination; with none, nothing happens even in
            // multi-select mode.
            if (stateService.SelectedDestination is null) return;
            if (isMultiSelect)
            {
                dialogService.ShowAreYouSure("Are you sure you want to delete the selected outputs?", async () =>
                {
                    List<ApiCommand> commands = new();
                    // Items that are not Destination objects, including a null seed entry, are
                    // skipped by the pattern match below.
                    if (selectedItems is not null && selectedItems.Count > 0)
                    {
                        foreach (var item in selectedItems)
                        {
                            if (item is Shared.Dtos.Destination destination)
                            {
                                if (userService.CheckAccess(CommandStrings.Destination, CommandOperators.Remove, destination))
                                {
                                    commands.Add(ApiCommand.Create().Destination(destination.Id).Remove());
                                }
                                else
                                {
                                    // The return leaves the callback before any command is sent
                                    // and before the selection is cleared, so one refused item
                                    // cancels the whole batch.
                                    dialogService.ShowMessageBox("Delete Destination", "You do not have permission to delete " + destination.Name);

                                    return;
                                }
                            }
                        }
                        // All removals go out together as one list of commands.
                        await apiService.SendCommandAsync(commands);
                    }
                    stateService.SelectedDestination = null;
                });
            }
            else
            {
                // The localized confirm text has its "{i}" placeholder replaced with the
                // lower-cased localized word for destination.
                dialogService.ShowAreYouSure(localizer[Resource.areyousuredelete].Value.Replace("{i}", localizer[Resource.destination].Value.ToLower()), async () =>
                {
                    if (userService.CheckAccess(CommandStrings.Destination, CommandOperators.Remove, stateService.SelectedDestination))
                    {
                        await apiService.SendCommandAsync(ApiCommand.Create().Destination(stateService.SelectedDestination.Id).Remove());
                        stateService.SelectedDestination = null;
                        dialogService.CloseTopDialog();
                    }
                    else
                    {
                        // Set before the message box is shown; the confirm dialog's cancel
                        // callback below closes the top dialog itself.
                        dialogService.SupressAutoClose = true;
                        dialogService.ShowMessageBox("Delete Destination", "You do not have permission to delete this destination.");
                    }
                }, () => { dialogService.CloseTopDialog(); });
            }
        }

        string GetManagerUrl()
        {
            string manage = dataService.Data.ManagePrefix;
            if (string.IsNullOrEmpty(manage))
            {
                manage = "http://";
            }

            string ipAddr = string.Empty;
            int? webPort = null;
            if (stateService.SelectedDestination is Shared.Dtos.Destination d && !string.IsNullOrEmpty(d.Node))
            {
                // Only intercoms and expansion panels supply a web port; nodes and web links leave
                // it null so no port is appended.
                var device = dataService.Data.GetDeviceByIdScene(d.Node, d.SceneId);
                if (device is Intercom intercom)
                {
                    ipAddr = intercom.IpAddress ?? string.Empty;
                    webPort = intercom.WebPort;
                }
                else if (device is Node node)
                {
                    ipAddr = node.IpAddress ?? string.Empty;
                }
                else if (device is ExpansionPanel ep)
                {
                    ipAddr = ep.IpAddress ?? string.Empty;
                    webPort = ep.WebPort;
                }
                else if (device is Shared.Dtos.WebLink webLink)
                {
                    ipAddr = webLink.Address;
                }

                if (!string.IsNullOrEmpty(ipAddr))
                {
                    // An address that already starts with "http:", "https:" (case-insensitive) or
                    // "/" is returned as is, without prefix or port.
                    if (ipAddr.StartsWith("https:", true, null) || ipAddr.StartsWith("http:", true, null) || ipAddr.StartsWith("/"))
                        return ipAddr;
                }
            }

            var portStr = webPort == null ? "" : $":{webPort}";

            return $"{manage}{ipAddr}{portStr}";
        }

    }
}
