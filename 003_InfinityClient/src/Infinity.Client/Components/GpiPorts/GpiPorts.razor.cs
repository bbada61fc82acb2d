/*
 * Shows the GPI pins of the selected scene in a virtual list beside a panel of context buttons.
 * StateChanged rebuilds sortedGpis by filtering DataService.GpiPins on scene, selected zones and
 * search text, then ordering by resolved name or device address. It runs once during
 * initialisation, on each GpiPortsChanged and SourceSearchCriteriaChanged event, and on each
 * sort-button click. The selection lives in StateService.SelectedGpiPin, which the list writes and
 * the Manage, Assign and Delete actions read. OnInitialized subscribes both handlers and Dispose
 * removes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Client.Components.Buttons;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared.Helpers;

namespace Infinity.Client.Components.GpiPorts
{
    public class GpiPorts : ComponentBase, IDisposable
    {
        private List<ContextButton> globalButtons;
        /// <summary>
        /// Button lists keyed by item type and passed to ContextButtons; only Services.GpiPin has
        /// an entry.
        /// </summary>
        private Dictionary<Type, List<ContextButton>> contextButtons;
        private ContextButton sortNameButton;
        private ContextButton sortIpButton;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "flex flex-row h-full p-1");
            __builder.OpenComponent<VirtualList>(2);
            __builder.AddComponentParameter(3, "Class", "flex grow overflow-y-auto");
            __builder.AddComponentParameter(4, "Items", (IEnumerable<IDataObject>)sortedGpis);
            __builder.AddComponentParameter(5, "SelectedItem", stateService.SelectedGpiPin);
            // The list reports selection into StateService, and its SelectedItem is read back from
            // there, so the selection survives each rebuild of sortedGpis.
            __builder.AddComponentParameter(6, "SelectedItemChanged", EventCallback.Factory.Create<IDataObject>(this, (IDataObject value) =>
            {
                stateService.SelectedGpiPin = value;
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(7, "\n    ");
            __builder.OpenElement(8, "div");
            __builder.AddAttribute(9, "class", "ml-1");
            __builder.OpenComponent<ContextButtons>(10);
            __builder.AddComponentParameter(11, "Data", stateService.SelectedGpiPin);
            __builder.AddComponentParameter(12, "Buttons", contextButtons);
            __builder.AddComponentParameter(13, "GlobalButtons", globalButtons);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        public IDataObject SelectedItem { get; set; }

        private enum Sorts
        {
            Name,
            IP,
            CHANNEL
        }

        /// <summary>
        /// Defaults to Name, the first enum member, which matches the sort-name button starting
        /// highlighted.
        /// </summary>
        private Sorts Sort { get; set; }
        private List<Services.GpiPin> sortedGpis = new();
        /// <summary>
        /// Resolves the display name used for search and sort. An intercom pin looks up its
        /// intercom by node id alone, without the scene, and other pins look up a node; the result
        /// is null when nothing is found.
        /// </summary>
        private string GetGpiPinName(Services.GpiPin gpiPin)
        {
            if (gpiPin.IsIntercom)
            {
                var intercom = dataService.Data.Intercoms.GetIntercom(gpiPin.NodeId);
                if (intercom is not null)
                {
                    return intercom.Name;
                }
            }
            else
            {
                var node = dataService.Data.Nodes.GetNode(gpiPin.NodeId);
                if (node is not null)
                {
                    return node.Name;
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup as GetGpiPinName but returns the IP address used by the IP sort; null when
        /// nothing is found.
        /// </summary>
        private string GetGpiPinDeviceAddress(Services.GpiPin gpiPin)
        {
            if (gpiPin.IsIntercom)
            {
                var intercom = dataService.Data.Intercoms.GetIntercom(gpiPin.NodeId);
                if (intercom is not null)
                {
                    return intercom.IpAddress;
                }
            }
            else
            {
                var node = dataService.Data.Nodes.GetNode(gpiPin.NodeId);
                if (node is not null)
                {
                    return node.IpAddress;
                }                
            }

            return null;
        }

        private void StateChanged()
        {
            // Null when no zone filter is set; a null or empty list means no zone filtering below.
            List<Zone> zones = stateService.FilterSelectedZone?.OfType<Zone>().ToList();

            // Deferred query: the scene, zone and search predicates run only when a sort calls
            // ToList. A pin passes the zone test if any selected zone accepts its parent port.
            var filteredGpis = dataService.GpiPins
                 .Where(x => x.SceneId == stateService.SelectedScene?.Id)
                 .Where(x => zones == null || !zones.Any() || zones.Any(zone => zone.CheckZoneMembership(x.ParentPort)));
                 
            if (!String.IsNullOrEmpty(stateService.SourceSearchCriteria))
            {
                filteredGpis = filteredGpis.Where(x =>
                {
                    string name = GetGpiPinName(x);
                    // Once a search is typed, pins whose name can't be resolved are dropped; the
                    // match is a case-insensitive substring test.
                    return !String.IsNullOrEmpty(name) && name.Contains(stateService.SourceSearchCriteria, StringComparison.InvariantCultureIgnoreCase);
                });
            }

            switch (Sort)
            {
                case Sorts.Name:
                    // The default string comparer puts null keys first, so pins with unresolved
                    // names head the list.
                    sortedGpis = filteredGpis?.OrderBy(x => GetGpiPinName(x)).ToList() ?? new();
                    break;
                case Sorts.IP:
                    // Addresses are ordered as strings, not numerically, so a last part of ".10"
                    // comes before ".9".
                    sortedGpis = filteredGpis?.OrderBy(x => GetGpiPinDeviceAddress(x)).ToList() ?? new();
                    break;
            }

            // Needed because this also runs from service events, which do not re-render the
            // component on their own.
            StateHasChanged();
        }

        public void Dispose()
        {
            // Removes the handlers added in OnInitialized so the services stop calling into this
            // component after disposal.
            dataService.GpiPortsChanged -= StateChanged;
            stateService.SourceSearchCriteriaChanged -= StateChanged;
        }

        [Inject]
        private IJSInProcessRuntime js { get; set; }

        [Inject]
        private ApiService apiService { get; set; }

        [Inject]
        private IStringLocalizer<Resource> localizer { get; set; }

        [Inject]
        private DialogService dialogService { get; set; }

        [Inject]
        private StateService stateService { get; set; }

        [Inject]
        private DataService dataService { get; set; }

        protected override void OnInitialized()
        {
            stateService.SourceSearchCriteriaChanged += StateChanged;
            dataService.GpiPortsChanged += StateChanged;

            SelectedItem = stateService.SelectedGpiPin;

            StateChanged();

            // Each sort action sets Sort, highlights its own button, resets the other one to the
            // default colour, and rebuilds the list.
            sortNameButton = new ContextButton()
            {
                DataId = "gpiPortsSortName",
                Text = "SORT NAME",
                Colour = "dashboard-item-highlight",
                Action = delegate (IDataObject x)
                {
                    this.Sort = Sorts.Name;
                    if (sortNameButton is not null) { sortNameButton.Colour = "dashboard-item-highlight"; }
                    if (sortIpButton is not null) { sortIpButton.Colour = "dashboard-button-default"; }
                    StateChanged();
                }
            };

            sortIpButton = new ContextButton()
            {
                DataId = "gpiPortsSortIp",
                Text = "SORT IP",
                Action = delegate (IDataObject x)
                {
                    this.Sort = Sorts.IP;
                    if (sortIpButton is not null) { sortIpButton.Colour = "dashboard-item-highlight"; }
                    if (sortNameButton is not null) { sortNameButton.Colour = "dashboard-button-default"; }
                    StateChanged();
                }
            };

            globalButtons = new()
            {
                sortNameButton,
                sortIpButton
            };

            contextButtons = new Dictionary<Type, List<ContextButton>>()
            {
                {
                    typeof(Services.GpiPin), new List<ContextButton>()
                    {
                        new() {
                            Text = "Manage",
                            Action = async delegate (Infinity.Shared.Dtos.IDataObject x)
                            {
                                // Opens the device's manager URL in a new browsing context through
                                // the page's blazorOpen function.
                                await js.InvokeVoidAsync("blazorOpen",  GetManagerUrl(), "_blank");
                            }
                        },
                        new() {
                            Text = "Assign",
                            DataId = "gpiPortsAssign",
                            Action = delegate (IDataObject x)
                            {
                                // Assigns the current StateService selection, not the action's
                                // argument.
                                dialogService.ShowDialog(typeof(AssignDialog), "Data", new IDataObject[] { stateService.SelectedGpiPin });
                            }
                        },
                        new () {
                            Text = "Delete",
                            DataId = "gpiPortsDelete",
                            Action = delegate (IDataObject x)
                            {
                                DeleteGpiopPort();
                            },
                            Colour = "dashboard-button-cancel"
                        }
                    }
                }
            };
        }

        /// <summary>
        /// The confirmation text is the localized template with "{i}" replaced by the lower-cased
        /// localized GPI word. On confirm it sends a remove command for the parent port (GpiPortId)
        /// of the selected pin and clears the selection once the command has been awaited. A
        /// selection that isn't a Services.GpiPin gives a null port id.
        /// </summary>
        private void DeleteGpiopPort()
        {
            if (stateService.SelectedGpiPin is not null)
            {
                dialogService.ShowAreYouSure(localizer[Resource.areyousuredelete].Value.Replace("{i}", localizer[Resource.gpi].Value.ToLower()), async () =>
                {
                    await apiService.SendCommandAsync(ApiCommandHelpers.Remove(ApiCommandHelpers.GpiPort(ApiCommand.Create(), (stateService.SelectedGpiPin as Infinity.Client.Services.GpiPin)?.GpiPortId)));
                    stateService.SelectedGpiPin = null;
                });
            }
        }

        private string GetManagerUrl()
        {
            string prefix = dataService.Data.ManagePrefix;
            if (String.IsNullOrEmpty(prefix))
            {
                prefix = "http://";
            }

            string urlOrIP = String.Empty;
            int? port = null;

            if (stateService.SelectedGpiPin is Services.GpiPin gpiPin && !String.IsNullOrEmpty(gpiPin.NodeId))
            {
                // Lookup by node id and scene. Intercoms and expansion panels supply a web port,
                // nodes and web links don't, and any other device type leaves the address empty.
                var device = dataService.Data.GetDeviceByIdScene(gpiPin.NodeId, gpiPin.SceneId);

                switch (device)
                {
                    case Intercom intercom:
                        urlOrIP = intercom.IpAddress ?? String.Empty;
                        port = intercom.WebPort;
                        break;
                    case Node node:
                        urlOrIP = node.IpAddress ?? String.Empty;
                        break;
                    case ExpansionPanel expansionPanel:
                        urlOrIP = expansionPanel.IpAddress ?? String.Empty;
                        port = expansionPanel.WebPort;
                        break;
                    case Shared.Dtos.WebLink webLink:
                        urlOrIP = webLink.Address;
                        break;
                }

                // StartsWith with ignoreCase true and a null culture compares case-insensitively
                // under the current culture.
                if (!String.IsNullOrEmpty(urlOrIP) && (urlOrIP.StartsWith("https:", true, null) || urlOrIP.StartsWith("http:", true, null) || urlOrIP.StartsWith("/")))
                {
                    return urlOrIP;
                }
            }

            string colonAndPort = !port.HasValue ? "" : $":{port}";
            return prefix + urlOrIP + colonAndPort;
        }
    }
}
