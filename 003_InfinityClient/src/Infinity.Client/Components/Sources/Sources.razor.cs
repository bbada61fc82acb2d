/*
 * Code-behind for the sources list, which shows the current scene's sources after zone and search
 * filters and a chosen sort order. StateChanged rebuilds sortedSources and re-renders; it runs
 * once in OnInitialized and again on each of the three change events subscribed there, which
 * Dispose removes. OnInitialized also builds the global and per-type context buttons, whose
 * actions sort, play or stop audio, open the manager page, or show assign, edit, add and delete
 * dialogs for stateService.SelectedSource. Play and stop visibility is driven only by the play
 * button's UpdateState, using the shared IsPlayingAudio flag.
 */
using Infinity.Client.Components.Buttons;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Infinity.Shared.Tools;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Infinity.Client.Components.Sources
{
    public partial class Sources : ComponentBase, IDisposable
    {
        [Inject] UserService userService { get; set; } = default!;
        [Inject] IJSInProcessRuntime js { get; set; } = default!;
        [Inject] AudioService audioService { get; set; } = default!;
        [Inject] ApiService apiService { get; set; } = default!;
        [Inject] IStringLocalizer<Resource> localizer { get; set; } = default!;
        [Inject] DialogService dialogService { get; set; } = default!;
        [Inject] StateService stateService { get; set; } = default!;
        [Inject] DataService dataService { get; set; } = default!;

        /// <summary>
        /// Rebuilt from scratch by each StateChanged call; starts empty so rendering before the
        /// first call has nothing to show.
        /// </summary>
        List<Shared.Dtos.Source> sortedSources = new();
        List<ContextButton> globalButtons = default!;
        /// <summary>
        /// Maps a selected item's type to the buttons offered for it; only the Source type has an
        /// entry here.
        /// </summary>
        Dictionary<Type, List<ContextButton>> contextButtons = default!;
        ContextButton sortNameButton = default!;
        ContextButton sortIpButton = default!;
        ContextButton sortChannelButton = default!;
        ContextButton playButton = default!;
        ContextButton stopButton = default!;
        bool isMultiSelect = false;
        List<IDataObject> selectedItems = default!;

        /// <summary>
        /// Defaults to Sorts.Name, the enum's zero value, which matches the name sort button being
        /// highlighted at start.
        /// </summary>
        private Sorts Sort { get; set; }

        private enum Sorts
        {
            Name,
            IP,
            CHANNEL,
        };

        /// <summary>
        /// Does nothing when no source is selected, in either mode; the actual removal happens only
        /// in the confirm callback of the are-you-sure dialog.
        /// </summary>
        void DeleteSource()
        {
            if (stateService.SelectedSource is not null)
            {
                // The multi-select path asks about all of selectedItems, while the single path
                // acts on SelectedSource alone.
                if (isMultiSelect)
                {
                    dialogService.ShowAreYouSure("Are you sure you want to delete the selected inputs?", async () =>
                    {
                        List<ApiCommand> commands = new();
                        // With no selected items no command is sent, but SelectedSource is still
                        // cleared below.
                        if (selectedItems is not null && selectedItems.Count > 0)
                        {
                            foreach (IDataObject item in selectedItems)
                            {
                                // Items that are not sources are skipped silently rather than
                                // denied.
                                if (item is Shared.Dtos.Source source)
                                {
                                    if (userService.CheckAccess(CommandStrings.Source, CommandOperators.Remove, source))
                                    {
                                        commands.Add(ApiCommandHelpers.Remove(ApiCommandHelpers.Source(ApiCommand.Create(), source.Id)));
                                    }
                                    else
                                    {
                                        dialogService.ShowMessageBox("Delete Source", $"You do not have permission to delete {source.Name}");
                                        // One denied item aborts the whole batch: nothing is sent,
                                        // even for items already checked, and SelectedSource is
                                        // left as it was.
                                        return;
                                    }
                                }
                            }

                            // All permitted removals go out together as one list of commands.
                            await apiService.SendCommandAsync(commands);
                        }

                        stateService.SelectedSource = null;
                    });
                }
                else
                {
                    // The localized prompt has its "{i}" placeholder replaced with the lower-cased
                    // localized word for source.
                    dialogService.ShowAreYouSure(localizer[Resource.areyousuredelete].Value.Replace("{i}", localizer[Resource.source].Value.ToLower()),
                        async () =>
                        {
                            // Permission is checked only after the user confirms, so a denied user
                            // still sees the prompt first.
                            if (userService.CheckAccess(CommandStrings.Source, CommandOperators.Remove, stateService.SelectedSource))
                            {
                                await apiService.SendCommandAsync(ApiCommandHelpers.Remove(ApiCommandHelpers.Source(ApiCommand.Create(), stateService.SelectedSource.Id)));
                                stateService.SelectedSource = null;
                                dialogService.CloseTopDialog();
                            }
                            else
                            {
                                // Set before the denial message is shown; on success the top
                                // dialog is instead closed explicitly.
                                dialogService.SupressAutoClose = true;
                                dialogService.ShowMessageBox("Delete Source", "You do not have permission to delete this source.");
                            }
                        },
                        () => { dialogService.CloseTopDialog(); });
                }
            }
        }

        /// <summary>
        /// Filters run in order scene, zone, then search, and the sort is applied last. The result
        /// replaces sortedSources before StateHasChanged re-renders.
        /// </summary>
        void StateChanged()
        {
            // A null or empty zone filter lets every source in the scene through; otherwise a
            // source passes if any chosen zone claims its command string and id.
            var zones = stateService.FilterSelectedZone?.OfType<Zone>().ToList();
            // The query is lazy, so the search filter added below is applied in the same pass when
            // the sort calls ToList.
            var list = dataService.Data.Sources
                .Where(x => x.SceneId == stateService.SelectedScene?.Id)
                .Where(x =>
                zones is null ||
                zones.Count == 0 ||
                zones.Any(zone => zone.CheckZoneMembership(x.CommandString, x.Id)));

            //Apply search filter
            if (!string.IsNullOrEmpty(stateService.SourceSearchCriteria))
            {
                //Search node
                list = list.Where(x =>
                {
                    // The search matches, case-insensitively, the name of the node, intercom or
                    // expansion panel found under the source's Node key, and falls back to the
                    // source's own name; the first hit wins.
                    Node? node = dataService.Data.Nodes.GetNode(x.Node);

                    if (node is not null && !string.IsNullOrEmpty(node.Name))
                    {
                        if (node.Name.Contains(stateService.SourceSearchCriteria, StringComparison.InvariantCultureIgnoreCase))
                            return true;
                    }

                    Intercom? intercom = dataService.Data.Intercoms.GetIntercom(x.Node);

                    if (intercom is not null && !string.IsNullOrEmpty(intercom.Name))
                    {
                        if (intercom.Name.Contains(stateService.SourceSearchCriteria, StringComparison.InvariantCultureIgnoreCase))
                            return true;
                    }

                    ExpansionPanel? expansionPanel = dataService.Data.ExpansionPanels.GetExpansionPanel(x.Node);

                    if (expansionPanel is not null && !string.IsNullOrEmpty(expansionPanel.Name))
                    {
                        if (expansionPanel.Name.Contains(stateService.SourceSearchCriteria, StringComparison.InvariantCultureIgnoreCase))
                            return true;
                    }

                    // A source with no name matches only through one of the device names above.
                    return !string.IsNullOrEmpty(x.Name) && x.Name.Contains(stateService.SourceSearchCriteria, StringComparison.InvariantCultureIgnoreCase);
                });
            }

            // Each case orders a fresh list; the enum has no other values, so sortedSources is
            // always replaced.
            switch (Sort)
            {
                case Sorts.Name:
                    // Null names are ordered as empty strings by the custom comparer.
                    sortedSources = list?.OrderBy(x => x.Name ?? "", new CustomStringComparer()).ToList();
                    break;
                case Sorts.IP:
                    sortedSources = list?.OrderBy(x => dataService.Data.Nodes.GetNode(x.Node)?.IpAddress).ToList();
                    break;
                case Sorts.CHANNEL:
                    // Channel is nullable, and sources without a channel sort ahead of numbered
                    // ones.
                    sortedSources = list?.OrderBy(x => x.Channel).ToList();
                    break;
            }

            // Needed because the event sources call in from outside the component's own render
            // cycle.
            StateHasChanged();
        }

        /// <summary>
        /// Removes the same three handlers added in OnInitialized, so the services stop calling
        /// StateChanged on this instance once it is gone.
        /// </summary>
        public void Dispose()
        {
            dataService.SourcesChanged -= StateChanged;
            stateService.SourceSearchCriteriaChanged -= StateChanged;
            stateService.StateChange -= StateChanged;
        }

        /// <summary>
        /// Subscribing before the first StateChanged call means later data or search changes always
        /// re-sort the list.
        /// </summary>
        protected override void OnInitialized()
        {
            dataService.SourcesChanged += StateChanged;
            stateService.SourceSearchCriteriaChanged += StateChanged;
            stateService.StateChange += StateChanged;

            // Safe to run before the buttons exist, since StateChanged touches none of them.
            StateChanged();

            // Starts as a one-item list holding the current SelectedSource, which may be null at
            // this point.
            selectedItems = new List<IDataObject>() { stateService.SelectedSource! };
            // After playing, the action sets IsPlayingAudio and swaps button visibility even when
            // the source has no channel and nothing was played.
            playButton = new ContextButton()
            {
                DataId = "sourcesplayButton",
                Text = "Play",
                Colour = "dashboard-item-highlight",
                IsVisible = true,
                Action = async x =>
                {
                    await PlaySource();

                    stateService.IsPlayingAudio = true;

                    stopButton.IsVisible = true;
                    playButton.IsVisible = false;
                },
                UpdateState = (x, y) =>
                {
                    // Non-admins see neither audio button, whatever IsPlayingAudio says.
                    if (!apiService.IsAdmin())
                    {
                        stopButton.IsVisible = false;
                        playButton.IsVisible = false;
                        return;
                    }

                    // Exactly one of play and stop is shown, taken from the flag shared through
                    // stateService.
                    playButton.IsVisible = !stateService.IsPlayingAudio;
                    stopButton.IsVisible = stateService.IsPlayingAudio;
                }
            };

            // Stop has no UpdateState of its own; the play button's UpdateState sets its
            // visibility.
            stopButton = new ContextButton()
            {
                DataId = "sourcesStopButton",
                Text = "Stop",
                Colour = "dashboard-item-highlight",
                IsVisible = false,
                Action = async x =>
                {
                    // The flag is cleared before awaiting the stop call, so it is already false if
                    // StopAudio throws.
                    stateService.IsPlayingAudio = false;
                    await StopSource();
                }
            };

            // The three sort buttons work as a radio group: each highlights itself, resets the
            // other two to the default colour and re-sorts through StateChanged.
            sortNameButton = new ContextButton()
            {
                DataId = "sourcesSortName",
                Text = "SORT NAME",
                Colour = "dashboard-item-highlight",
                Action = x =>
                {
                    Sort = Sorts.Name;

                    // The closures read the fields when clicked, after all three buttons are
                    // assigned in OnInitialized.
                    if (sortNameButton is not null)
                        sortNameButton.Colour = "dashboard-item-highlight";

                    if (sortIpButton is not null)
                        sortIpButton.Colour = "dashboard-button-default";

                    if (sortChannelButton is not null)
                        sortChannelButton.Colour = "dashboard-button-default";

                    StateChanged();
                }
            };

            sortIpButton = new ContextButton()
            {
                DataId = "sourcesSortIp",
                Text = "SORT IP",
                Action = x =>
                {
                    Sort = Sorts.IP;

                    if (sortIpButton is not null)
                        sortIpButton.Colour = "dashboard-item-highlight";

                    if (sortNameButton is not null)
                        sortNameButton.Colour = "dashboard-button-default";

                    if (sortChannelButton is not null)
                        sortChannelButton.Colour = "dashboard-button-default";

                    StateChanged();
                }
            };

            sortChannelButton = new ContextButton()
            {
                DataId = "sourcesSortChannel",
                Text = "SORT CHANNEL",
                Action = x =>
                {
                    Sort = Sorts.CHANNEL;

                    if (sortChannelButton is not null)
                        sortChannelButton.Colour = "dashboard-item-highlight";

                    if (sortNameButton is not null)
                        sortNameButton.Colour = "dashboard-button-default";

                    if (sortIpButton is not null)
                        sortIpButton.Colour = "dashboard-button-default";

                    StateChanged();
                }
            };

            // Global buttons appear whatever is selected: Add plus the three sort toggles.
            globalButtons = new List<ContextButton>()
            {
                new ContextButton
                {
                    Text = "Add",
                    DataId = "sourcesAdd",
                    Action = x => dialogService.ShowDialog(typeof(AddSourceDialog))
                },
                sortNameButton,
                sortIpButton,
                sortChannelButton,
            };

            // Manage, Assign and Edit are disabled during multi-select because they act on
            // SelectedSource alone; Delete stays enabled and handles both modes.
            contextButtons = new Dictionary<Type, List<ContextButton>>()
            {
                {
                    typeof(Shared.Dtos.Source),
                    new()
                    {
                        playButton,
                        stopButton,
                        new ContextButton
                        {
                            Text = "Manage",
                            UpdateState = (button, selectedItem) =>
                            {
                                // Manage opens GetManagerUrl's result through the blazorOpen JS
                                // function with a "_blank" target.
                                button.IsEnabled = !isMultiSelect;
                            },
                            Action = async x => await js.InvokeVoidAsync("blazorOpen", GetManagerUrl(), "_blank")
                        },
                        new ContextButton
                        {
                            Text = "Assign",
                            UpdateState = (button, selectedItem) =>
                            {
                                button.IsEnabled = !isMultiSelect;
                            },
                            DataId = "sourcesAssign",
                            Action = x => dialogService.ShowDialog(typeof(AssignDialog), "Data", new[] { stateService.SelectedSource })
                        },
                        new ContextButton
                        {
                            Text = "Edit",
                            UpdateState = (button, selectedItem) =>
                            {
                                button.IsEnabled = !isMultiSelect;
                            },
                            DataId = "sourcesEdit",
                            Action = x => ShowEditSource()
                        },
                        new ContextButton
                        {
                            Text = "Delete",
                            DataId = "sourcesDelete",
                            Action = x => DeleteSource(),
                            Colour = "dashboard-button-cancel"
                        }
                    }
                }
            };
        }

        /// <summary>
        /// The dialog gets the DeepCopyByJson result of the selected source rather than the
        /// instance held by stateService, or null when the selection is not a Source.
        /// </summary>
        void ShowEditSource()
        {
            dialogService.ShowDialog(typeof(EditSourceDialog), "Data", stateService.SelectedSource as Shared.Dtos.Source is null ? null : (stateService.SelectedSource as Shared.Dtos.Source)!.DeepCopyByJson());
        }

        /// <summary>
        /// Plays only when a Source with a channel is selected; the component re-renders either
        /// way.
        /// </summary>
        async Task PlaySource()
        {
            if (stateService.SelectedSource is Shared.Dtos.Source source)
            {
                if (source.Channel is not null && audioService is not null)
                    await audioService.PlayAudio(source.Channel.Value);
            }

            StateHasChanged();
        }

        /// <summary>
        /// Awaits the audio service, then re-renders so the button state shows.
        /// </summary>
        async Task StopSource()
        {
            await audioService.StopAudio();

            StateHasChanged();
        }

        string GetManagerUrl()
        {
            var domain = dataService.Data.ManagePrefix;

            if (string.IsNullOrEmpty(domain))
                domain = "http://";

            var ipAddress = string.Empty;
            int? port = null;

            if (stateService.SelectedSource is Shared.Dtos.Source source)
            {
                if (!string.IsNullOrEmpty(source.Node))
                {
                    // The device is looked up by node id within the source's scene and may be any
                    // of the four types in the switch.
                    var device = dataService.Data.GetDeviceByIdScene(source.Node, source.SceneId);

                    // An unmatched device type leaves the address empty and the port null.
                    switch (device)
                    {
                        case Intercom intercom:
                            ipAddress = intercom.IpAddress ?? string.Empty;
                            // Only intercoms and expansion panels supply a port.
                            port = intercom.WebPort;
                            break;
                        case Node node:
                            ipAddress = node.IpAddress ?? string.Empty;
                            break;
                        case ExpansionPanel expansionPanel:
                            ipAddress = expansionPanel.IpAddress ?? string.Empty;
                            port = expansionPanel.WebPort;
                            break;
                        case Shared.Dtos.WebLink webLink:
                            ipAddress = webLink.Address;
                            break;
                    }

                    if (!string.IsNullOrEmpty(ipAddress))
                    {
                        // Addresses that are already absolute http or https URLs (prefix checked
                        // case-insensitively) or root-relative paths are returned as they are,
                        // without domain or port.
                        if (ipAddress.StartsWith("https:", true, null) 
                            || ipAddress.StartsWith("http:", true, null)
                            || ipAddress.StartsWith("/"))
                        {
                            return ipAddress;
                        }
                    }
                }
            }

            // The port suffix is added only when a port was found, e.g. 8080 becomes ":8080".
            var p = port is null ? "" : $":{port}";
            return domain + ipAddress + p;
        }
    }
}
