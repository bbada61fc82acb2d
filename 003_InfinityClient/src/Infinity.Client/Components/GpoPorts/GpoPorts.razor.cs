/*
 * Lists the GPO pins of the selected scene in a VirtualList, with a column of context buttons
 * beside it. OnInitialized subscribes StateChanged to the search-criteria and GPO-port change
 * events, builds the list once, then creates the sort buttons and per-pin actions; Dispose removes
 * both subscriptions. StateChanged is where the list is rebuilt: it filters by scene, selected
 * zones and search text, orders by name or IP, then asks for a re-render. The current selection
 * lives in StateService.SelectedGpoPin. The list writes it through its callback, and the context
 * buttons and the manage, assign and delete actions read it.
 */
using Infinity.Client.Components.Buttons;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Infinity.Client.Components.GpoPorts
{
    public class GpoPorts : ComponentBase, IDisposable
    {
        /// <summary>
        /// The two sort toggle buttons, passed to ContextButtons as GlobalButtons; filled in
        /// OnInitialized.
        /// </summary>
        private List<ContextButton>? globalButtons;
        /// <summary>
        /// Per-item actions keyed by the selected item's type; only the client GpoPin type has
        /// entries.
        /// </summary>
        private Dictionary<Type, List<ContextButton>>? contextButtons;
        private enum Sorts { Name, IP, CHANNEL };
        /// <summary>
        /// Kept in fields so each sort action can recolour both buttons: the active one gets
        /// "dashboard-item-highlight" and the other "dashboard-button-default".
        /// </summary>
        private ContextButton? sortNameButton;
        private ContextButton? sortIpButton;

        /// <summary>
        /// Copied once from the state service in OnInitialized; rendering reads
        /// stateService.SelectedGpoPin directly instead.
        /// </summary>
        public IDataObject? SelectedItem { get; set; }

        [Inject]
        private IJSInProcessRuntime js { get; set; } = null!;
        [Inject]
        private ApiService apiService { get; set; } = null!;
        [Inject]
        private IStringLocalizer<Client.ResourceFiles.Resource> localizer { get; set; } = null!;
        [Inject]
        private DialogService dialogService { get; set; } = null!;
        [Inject]
        private StateService stateService { get; set; } = null!;
        [Inject]
        private DataService dataService { get; set; } = null!;
        /// <summary>
        /// Filtered and ordered pins handed to the VirtualList; StateChanged replaces the whole
        /// list each time.
        /// </summary>
        private List<Client.Services.GpoPin> sortedGpos = [];
        /// <summary>
        /// Starts as Name, which matches the name button being created already highlighted.
        /// </summary>
        private Sorts Sort { get; set; } = Sorts.Name;

        public GpoPorts()
        {
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex flex-row h-full  p-1");
            builder.OpenComponent<VirtualList>(2);
            builder.AddComponentParameter(3, "Class", "flex grow overflow-y-auto");
            builder.AddComponentParameter(4, "Items", (IEnumerable<IDataObject>)sortedGpos);
            builder.AddComponentParameter(5, "SelectedItem", stateService.SelectedGpoPin);
            // List selection is written straight back into the state service, so ContextButtons
            // and the actions see the same pin.
            builder.AddComponentParameter(6, "SelectedItemChanged", EventCallback.Factory.Create<IDataObject>(this, value => stateService.SelectedGpoPin = value));
            builder.CloseComponent();
            builder.AddMarkupContent(7, "\n    ");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "ml-1");
            builder.OpenComponent<ContextButtons>(10);
            builder.AddComponentParameter(11, "Data", stateService.SelectedGpoPin);
            builder.AddComponentParameter(12, "Buttons", contextButtons);
            builder.AddComponentParameter(13, "GlobalButtons", globalButtons);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Resolves a pin's display name from the intercoms or the nodes by node id alone, without
        /// the scene, and returns null when nothing matches; used by both the search filter and the
        /// name sort.
        /// </summary>
        private string? GetGpoPinName(Client.Services.GpoPin gpoPin)
        {
            if (gpoPin.IsIntercom)
            {
                var intercom = dataService.Data.Intercoms.GetIntercom(gpoPin.NodeId);
                if (intercom != null)
                {
                    return intercom.Name;
                }
            }
            else
            {
                var node = dataService.Data.Nodes.GetNode(gpoPin.NodeId);
                if (node != null)
                {
                    return node.Name;
                }
            }
            return null;
        }
        /// <summary>
        /// Same lookup as GetGpoPinName but returns the device's IP address, which the IP sort
        /// orders by.
        /// </summary>
        private string? GetGpoPinDeviceAddress(Client.Services.GpoPin gpoPin)
        {
            if (gpoPin.IsIntercom)
            {
                var intercom = dataService.Data.Intercoms.GetIntercom(gpoPin.NodeId);
                if (intercom != null)
                {
                    return intercom.IpAddress;
                }
            }
            else
            {
                var node = dataService.Data.Nodes.GetNode(gpoPin.NodeId);
                if (node != null)
                {
                    return node.IpAddress;
                }
            }
            return null;
        }

        private void StateChanged()
        {
            // OfType keeps only Zone entries from the filter; a null or empty result means no zone
            // filtering.
            List<Zone>? zones = stateService.FilterSelectedZone?.OfType<Zone>().ToList();
            // A pin stays if its scene equals the selected scene's id (compared with null when no
            // scene is selected) and, when zones are chosen, at least one zone contains its
            // ParentPort.
            var sorted = dataService.GpoPins.Where(x => x.SceneId == stateService.SelectedScene?.Id).Where(x => zones == null || !zones.Any() || zones.Any(zone => zone.CheckZoneMembership(x.ParentPort)));
            // While searching, a pin needs a resolvable name that contains the criteria
            // case-insensitively, so "lob" matches "Main Lobby"; pins with no name are dropped.
            if (!string.IsNullOrEmpty(stateService.SourceSearchCriteria))
            {
                sorted = sorted.Where(x =>
                {
                    var contextName = GetGpoPinName(x);
                    return (!string.IsNullOrEmpty(contextName)) && contextName.Contains(stateService.SourceSearchCriteria, StringComparison.InvariantCultureIgnoreCase);
                });
            }

            // Keys are ordered as text with the default string comparer, so pins whose name or
            // address resolves to null sort first.
            switch (Sort)
            {
                case Sorts.Name:
                    sortedGpos = sorted.OrderBy(x => GetGpoPinName(x))?.ToList() ?? [];
                    break;
                case Sorts.IP:
                    sortedGpos = sorted.OrderBy(x => GetGpoPinDeviceAddress(x))?.ToList() ?? [];
                    break;
            }

            // These calls come from service events rather than UI events, so a render has to be
            // requested explicitly.
            StateHasChanged();
        }

        public void Dispose()
        {
            // Unsubscribing keeps the services from calling back into a disposed component.
            dataService.GpoPortsChanged -= StateChanged;
            stateService.SourceSearchCriteriaChanged -= StateChanged;
        }

        protected override void OnInitialized()
        {
            // Handlers are attached before the first build so later data or search changes rebuild
            // the list.
            stateService.SourceSearchCriteriaChanged += StateChanged;
            dataService.GpoPortsChanged += StateChanged;
            SelectedItem = stateService.SelectedGpoPin;
            StateChanged();

            // Each sort action sets Sort, swaps the two button colours, and rebuilds the list so
            // the new order shows at once.
            sortNameButton = new ContextButton { DataId = "gpoPortsSortName", Text = "SORT NAME", Colour = "dashboard-item-highlight", Action = (IDataObject x) => { Sort = Sorts.Name; if (sortNameButton != null) { sortNameButton.Colour = "dashboard-item-highlight"; } if (sortIpButton != null) { sortIpButton.Colour = "dashboard-button-default"; } StateChanged(); } };
            sortIpButton = new ContextButton { DataId = "gpoPortsSortIp", Text = "SORT IP", Action = (IDataObject x) => { Sort = Sorts.IP; if (sortIpButton != null) { sortIpButton.Colour = "dashboard-item-highlight"; } if (sortNameButton != null) { sortNameButton.Colour = "dashboard-button-default"; } StateChanged(); } };
            globalButtons = [
                sortNameButton,
                sortIpButton
            ];

            contextButtons = new Dictionary<Type, List<ContextButton>>
            {
                {
                    typeof(Client.Services.GpoPin),
                    new List<ContextButton>
                    {
                        new() {
                            Text = "Manage",
                            Action = async (IDataObject x) =>
                            {
                                // Opens the device's manager page in a new browser tab through the
                                // page's "blazorOpen" JavaScript function.
                                await js.InvokeVoidAsync("blazorOpen", GetManagerUrl(), "_blank");
                            }
                        },
                        new() {
                            Text = "Assign",
                            DataId = "gpoPortsAssign",
                            Action = (IDataObject x) =>
                            {
                                // Passes the pin currently selected in the state service rather
                                // than the action's argument.
                                dialogService.ShowDialog(typeof(Components.AssignDialog), "Data", new IDataObject[] { stateService.SelectedGpoPin! });
                            }
                        },
                        new() {
                            Text = "Delete",
                            DataId = "gpoPortsDelete",
                            Action = (IDataObject x) =>
                            {
                                // Deletion goes through a confirmation dialog first.
                                DeleteGpoopPort();
                            },
                            Colour = "dashboard-button-cancel"
                        }
                    }
                }
            };
        }

        /// <summary>
        /// The prompt is the localized are-you-sure text with "{i}" replaced by the lowercased
        /// localized GPO word; on confirmation it sends a remove command for the selected pin's
        /// GpoPortId, then clears the selection.
        /// </summary>
        private void DeleteGpoopPort()
        {
            if (stateService.SelectedGpoPin != null)
            {
                dialogService.ShowAreYouSure(localizer[Client.ResourceFiles.Resource.areyousuredelete].Value.Replace("{i}", localizer[Client.ResourceFiles.Resource.gpo].Value.ToLower()), async () =>
                {
                    // The selected pin is read again when the user confirms, not when the dialog
                    // opens.
                    await apiService.SendCommandAsync(ApiCommandHelpers.Remove(ApiCommand.Create().GpoPort((stateService.SelectedGpoPin as Infinity.Client.Services.GpoPin)?.GpoPortId)));
                    stateService.SelectedGpoPin = null;
                });
            }
        }

        private string GetManagerUrl()
        {
            string prefix = dataService.Data.ManagePrefix;
            if (string.IsNullOrEmpty(prefix))
            {
                prefix = "http://";
            }
            string address = string.Empty;
            int? port = null;
            if (stateService.SelectedGpoPin is Client.Services.GpoPin gpoPinRecord && !string.IsNullOrEmpty(gpoPinRecord.NodeId))
            {
                var device = dataService.Data.GetDeviceByIdScene(gpoPinRecord.NodeId, gpoPinRecord.SceneId);
                if (device is Intercom intercom)
                {
                    address = intercom.IpAddress ?? string.Empty;
                    port = intercom.WebPort;
                }
                else if (device is Node node)
                {
                    address = node.IpAddress ?? string.Empty;
                }
                else if (device is ExpansionPanel expansionPanel)
                {
                    address = expansionPanel.IpAddress ?? string.Empty;
                    port = expansionPanel.WebPort;
                }
                else if (device is Shared.Dtos.WebLink webLink)
                {
                    address = webLink.Address;
                }

                if (!string.IsNullOrEmpty(address))
                {
                    // StartsWith with ignoreCase true matches "HTTP:" too; such addresses, and
                    // ones starting with "/", are returned as they are, without the prefix or
                    // port.
                    if (address.StartsWith("https:", true, null) || address.StartsWith("http:", true, null) || address.StartsWith("/"))
                    {
                        return address;
                    }
                }
            }
            return prefix + address + (port == null ? "" : $":{port}");
        }
    }
}
