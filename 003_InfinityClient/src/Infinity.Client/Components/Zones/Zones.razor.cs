/*
 * Renders the zone panel: a title bar with a search box, a virtualised multi-select list of zones
 * filtered by that search, a column of context buttons, and below them either an options panel for
 * one selected zone or a count when several are selected. The selection is not held here but in
 * StateService.SelectedZone, so other components share it, and the StateChange event re-renders
 * this component. OnInitialized, which Blazor runs before the first render, subscribes to that
 * event, seeds the selection and builds the button sets that BuildRenderTree hands to
 * ContextButtons. Changes to zones leave as API commands sent through ApiService.
 */
using Infinity.Client.Components.Buttons;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using System.ComponentModel.DataAnnotations;

namespace Infinity.Client.Components.Zones
{
    /// <summary>
    /// Implements IDisposable only to detach the StateChange handler attached in OnInitialized.
    /// </summary>
    public class Zones : ComponentBase, IDisposable
    {
        /// <summary>
        /// Extra CSS classes appended after the fixed flex classes on the outer div; a null value
        /// adds nothing.
        /// </summary>
        [Parameter]
        public string? Class { get; set; }

        [Inject]
        private IStringLocalizer<ResourceFiles.Resource> localizer { get; set; }

        [Inject]
        private UserService userService { get; set; }

        [Inject]
        private DialogService dialogService { get; set; }

        [Inject]
        private ApiService apiService { get; set; }

        [Inject]
        private StateService stateService { get; set; }

        [Inject]
        private DataService dataService { get; set; }

        /// <summary>
        /// Kept as a field as well as in contextButtons so a double-click in the list can run the
        /// same edit action; null until OnInitialized runs.
        /// </summary>
        private ContextButton? editButton;
        /// <summary>
        /// Text from the search box, written on every input event; null or empty shows every zone.
        /// </summary>
        private string? SearchCriteria { get; set; }
        private List<ContextButton>? globalButtons = null;
        /// <summary>
        /// Buttons shown for each type of selected object, and only Zone has an entry; both this
        /// and globalButtons stay null until OnInitialized fills them.
        /// </summary>
        private Dictionary<Type, List<ContextButton>>? contextButtons = null;

        /// <summary>
        /// Reads and writes the shared selection in StateService. When that is null the getter
        /// returns a fresh empty list, so items added to it are lost; OnInitialized therefore
        /// stores a real list first.
        /// </summary>
        public List<IDataObject>? SelectedItems
        {
            get
            {
                return stateService.SelectedZone ?? [];
            }
            set
            {
                stateService.SelectedZone = value;
            }
        }

        /// <summary>
        /// Builds markup by hand with the sequence numbers Blazor uses to diff renders. Each number
        /// is a fixed constant in source order, and the blocks inside if statements use their own
        /// numbers so the diff can tell them apart. This runs on every StateChange as well as after
        /// local events.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex flex-col flex-1 " + Class);

            // title bar with the search box
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "bg-dashboard-area-titlebar h-[30px] pl-1 rounded-tr-md flex flex-row");
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "flex grow");
            builder.AddContent(6, localizer[Infinity.Client.ResourceFiles.Resource.zones].Value);
            builder.CloseElement();
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "flex flex-row items-center p-1");
            builder.OpenElement(9, "input");
            builder.AddAttribute(10, "class", "bg-dashboard-search-background w-[200px]");
            builder.AddAttribute(11, "placeholder", localizer[Infinity.Client.ResourceFiles.Resource.search].Value);
            builder.AddAttribute(12, "value", BindConverter.FormatValue(SearchCriteria));
            // The binder writes each input event into SearchCriteria and the component re-renders,
            // which re-filters the list. SetUpdatesAttributeName marks value as changed by that
            // event so the renderer keeps it in step with what the user typed.
            builder.AddAttribute(13, "oninput", EventCallback.Factory.CreateBinder(this, (string? value) => { SearchCriteria = value; }, SearchCriteria));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // zone list and buttons
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "flex flex-row");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "flex flex-row flex-auto m-1");
            // Without loaded data the list area stays empty, but the buttons still render.
            if (dataService.Data != null)
            {
                // With SearchCriteria "lob" a zone named "Lobby" matches because case is ignored;
                // once any text is entered, zones with a null or empty name are always hidden.
                IEnumerable<IDataObject> filteredZones = dataService.Data.Zones.Where(x => string.IsNullOrEmpty(SearchCriteria) || (!string.IsNullOrEmpty(x.Name) && x.Name.Contains(SearchCriteria, StringComparison.InvariantCultureIgnoreCase)));

                builder.OpenComponent<VirtualList>(18);
                builder.AddComponentParameter(19, "Items", filteredZones);
                builder.AddComponentParameter(20, "ItemDoubleClicked", EventCallback.Factory.Create<IDataObject>(this, ItemDoubleClicked));
                builder.AddComponentParameter(21, "MultiSelect", true);
                // The list gets the shared selection and reports changes back through
                // SelectedItemsChanged, which replaces the list in StateService.
                builder.AddComponentParameter(22, "SelectedItems", SelectedItems);
                builder.AddComponentParameter(23, "SelectedItemsChanged", EventCallback.Factory.Create<List<IDataObject>>(this, value => { SelectedItems = value; }));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "p-1");
            builder.OpenComponent<ContextButtons>(26);
            // The buttons act on the current selection; the cast matches the parameter's
            // enumerable type.
            builder.AddComponentParameter(27, "DataCollection", (IEnumerable<IDataObject>?)SelectedItems);
            builder.AddComponentParameter(28, "Buttons", contextButtons);
            builder.AddComponentParameter(29, "GlobalButtons", globalButtons);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // options for the selected zone
            var selectedZones = SelectedItems?.OfType<Shared.Dtos.Zone>().ToList();
            // The options panel appears for exactly one zone, and never for the zone whose Id is
            // "ALL", which the Delete and CLEAR buttons also refuse to touch.
            if (selectedZones != null && selectedZones.Count == 1 && selectedZones[0].Id != "ALL")
            {
                // Capacity is recomputed on every render. The total > 0 check guards the division;
                // with used 6 and total 18 the percentage is 33.33, and the F0 format rounds it to
                // "33%", which both sets the bar width and labels it.
                var (used, total) = GetZoneRendererCapacity();
                double percentage = total > 0 ? (double)used / total * 100 : 0;
                string percentageText = percentage.ToString("F0") + "%";

                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "h-[160px] flex flex-col");
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "bg-dashboard-area-titlebar h-[30px] pl-1 rounded-tr-md flex flex-row");
                builder.OpenElement(34, "span");
                builder.AddAttribute(35, "class", "flex grow");
                builder.AddContent(36, selectedZones[0].Name);
                builder.AddContent(37, " ");
                builder.AddContent(38, localizer[Infinity.Client.ResourceFiles.Resource.options].Value);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "h-full w-full place-items-start pt-2");
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "flex flex-row p-1");
                builder.OpenElement(43, "label");
                builder.AddAttribute(44, "class", "min-w-[170px] text-left pr-4");
                builder.AddAttribute(45, "for", "bindsRenderers");
                builder.AddContent(46, localizer[Infinity.Client.ResourceFiles.Resource.bindsrenderers].Value);
                builder.CloseElement();
                builder.OpenComponent<ToggleButton>(47);
                // The toggle shows the zone's current BindsRenderers with AutoToggle off, so a
                // click only sends a command through BindRenderersButtonClick and the shown state
                // comes from the zone data on later renders.
                builder.AddComponentParameter(48, "Value", selectedZones[0].BindsRenderers);
                builder.AddComponentParameter(49, "AutoToggle", false);
                builder.AddComponentParameter(50, "OnClick", EventCallback.Factory.Create(this, BindRenderersButtonClick));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "w-[calc(100%-15px)] m-2");
                builder.AddMarkupContent(53, "<div class=\"text-m mb-1 mt-2\">Zone Renderer Capacity Usage</div>");
                builder.OpenElement(54, "div");
                builder.AddAttribute(55, "class", "flex justify-between text-sm text-gray-400 mb-1");
                builder.OpenElement(56, "span");
                builder.AddContent(57, "Used: ");
                builder.AddContent(58, used);
                builder.CloseElement();
                builder.OpenElement(59, "span");
                builder.AddContent(60, "Total: ");
                builder.AddContent(61, total);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(62, "div");
                builder.AddAttribute(63, "class", "bg-gray-600 rounded-full h-4 w-full");
                builder.OpenElement(64, "div");
                builder.AddAttribute(65, "class", "bg-green-500 h-4 rounded-full");
                builder.AddAttribute(66, "style", "width:" + percentageText);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(67, "div");
                builder.AddAttribute(68, "class", "text-right text-xs text-gray-400 mt-1");
                builder.AddContent(69, percentageText);
                builder.AddContent(70, " used");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (selectedZones != null && selectedZones.Count > 1)
            {
                // With several zones selected only a count is shown in place of the options.
                builder.OpenElement(71, "div");
                builder.AddAttribute(72, "class", "h-[130px] flex flex-col items-center justify-center");
                builder.OpenElement(73, "span");
                builder.AddContent(74, $"{selectedZones.Count} zones selected");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Runs the same action as the Edit button, which opens EditZoneDialog; that action does
        /// not use the item passed. Before OnInitialized the null check makes this do nothing.
        /// </summary>
        private void ItemDoubleClicked(IDataObject item)
        {
            editButton?.Action?.Invoke(item);
        }

        /// <summary>
        /// Sends an update that sets BindsRenderers to the opposite of the first selected zone's
        /// current value. The local zone object is not changed here.
        /// </summary>
        private async Task BindRenderersButtonClick()
        {
            var zone = SelectedItems?.OfType<Shared.Dtos.Zone>().FirstOrDefault();
            if (zone != null)
            {
                await apiService.SendCommandAsync(ApiCommandHelpers.Zone(ApiCommand.Create(), zone.Id).Update().AddParameter("BindsRenderers", !zone.BindsRenderers));
            }
        }

        /// <summary>
        /// Collects the devices of a zone that count toward its render capacity: intercoms with no
        /// SceneId that are not manual, and expansion panels that are not manual, each matched by a
        /// zone member's MemberId. Returns null when the zone is not found or has no intercom or
        /// expansion panel members, which GetZoneRendererCapacity treats as zero capacity.
        /// </summary>
        private List<IDevice>? GetRenderableDevices(string zoneId)
        {
            var zone = dataService.Data?.Zones.FirstOrDefault(x => x.Id == zoneId);
            if (zone == null)
            {
                return null;
            }

            // Members are first narrowed by CommandString, so the device lookups below only check
            // intercom and expansion panel entries.
            var
                zoneDevices = zone.Members.Where(x => x.CommandString == CommandStrings.Intercom || x.CommandString == CommandStrings.ExpansionPanel);
            if (zoneDevices is null || !zoneDevices.Any()) return null; // Exit early if zone devices are empty


            var intercoms = dataService.Data?.Intercoms.Where(intercom => string.IsNullOrEmpty(intercom.SceneId) && !intercom.IsManual && zoneDevices.Any(i => i.MemberId == intercom.Id)).AsEnumerable();
            var panels = dataService.Data?.ExpansionPanels
                       .Where(expansion => zoneDevices.Any(m => m.MemberId == expansion.Id && !expansion.IsManual))
                       .ToList();

            IEnumerable<IDevice> members = intercoms ?? Enumerable.Empty<IDevice>();
            IEnumerable<IDevice> devices = panels ?? Enumerable.Empty<IDevice>();

            // Intercoms come first, then panels; the result is materialised so the caller can
            // count it.
            return members.Concat(devices).ToList();
        }

        /// <summary>
        /// Looks up an intercom by id and returns its base budget from RenderBudgetResult. A null
        /// id throws ArgumentNullException and an id with no matching intercom throws
        /// ArgumentOutOfRangeException, so callers should pass only ids of intercoms present in
        /// DataService.Data, as GetZoneRendererCapacity does.
        /// </summary>
        public int GetBaseRenderBudget(string intercomId)
        {
            System.ArgumentNullException.ThrowIfNull(intercomId);
            var device = dataService.Data.Intercoms.GetIntercom(intercomId);
            if (device != null)
            {
                return RenderBudgetResult.GetBaseRenderBudget(device);
            }

            throw new ArgumentOutOfRangeException(intercomId);
        }

        /// <summary>
        /// Returns (used, total) for the single selected zone, or (0, 0) when the selection is not
        /// exactly one zone or the zone has no renderable devices. Inside, the local total holds
        /// the sum of RenderBudget values and max the sum of base budgets, and the tuple is (max -
        /// total, max). Example: base budgets 10 and 8 with RenderBudget 4 and 8 give max 18, total
        /// 12, so (6, 18).
        /// </summary>
        private (int, int) GetZoneRendererCapacity()
        {
            int total = 0;
            int max = 0;
            var zones = SelectedItems?.OfType<Shared.Dtos.Zone>().ToList();
            if (zones is not null) if (zones.Count == 1)
            {
                var renderables = GetRenderableDevices(zones.First().Id);

                if (renderables is not null) if (renderables.Count > 0)
                        {
                            // add up all the budgets of the renderers on this zone
                            foreach (var renderer in renderables)
                            {
                                // Devices that do not implement IRenderer add nothing to either
                                // sum.
                                var budgetRenderer = renderer as IRenderer;
                                if (budgetRenderer is not null)
                                {
                                    total += budgetRenderer.RenderBudget;
                                    // Expansion panels take their base budget from their Type;
                                    // other devices are looked up as intercoms by id.
                                    var expansion = renderer as ExpansionPanel;
                                    if (expansion is not null)
                                    {
                                        max += RenderBudgetResult.GetBaseRenderBudget(expansion.Type);
                                    }
                                    else
                                    {
                                        max += GetBaseRenderBudget(renderer.Id);
                                    }
                                }
                            }
                        }
            }
            return (max - total, max);
        }

        private async Task UpdateZone()
        {
            if (SelectedItems is not null) if (SelectedItems.Count == 1)
                {
                    if (SelectedItems.First() is Shared.Dtos.Zone zone)
                    {
                        await apiService.SendCommandAsync(ApiCommandHelpers.Zone(ApiCommand.Create()).Update(zone));
                    }
                }
        }

        public void Dispose()
        {
            // Detaches the handler added in OnInitialized so StateService no longer holds this
            // component or calls StateHasChanged on it after it is removed.
            stateService.StateChange -= StateHasChanged;
        }

        /// <summary>
        /// Subscribes to StateService changes, seeds the selection and builds the button sets. The
        /// selection list must exist in StateService before the emptiness check, or the Add below
        /// would go into a throwaway list. When nothing is selected and zones exist, the first zone
        /// is selected so the panel starts with something to show.
        /// </summary>
        protected override void OnInitialized()
        {
            stateService.StateChange += StateHasChanged;

            if (stateService.SelectedZone == null)
            {
                stateService.SelectedZone = [];
            }

            if (!SelectedItems.Any())
            {
                if (dataService.Data?.Zones.Any() == true)
                {
                    SelectedItems.Add(dataService.Data.Zones.First());
                }
            }

            editButton = new ContextButton()
            {
                Text = localizer[Infinity.Client.ResourceFiles.Resource.edit],
                DataId = "zonesEdit",
                Action = x => this.dialogService.ShowDialog(typeof(EditZoneDialog)),
                UpdateState = (ContextButton button, IDataObject item) =>
                {
                    // Each UpdateState sets IsEnabled from the user's permissions and the
                    // selection, ignoring the item argument; Edit needs exactly one selected item.
                    button.IsEnabled = userService.CanEditZones() && SelectedItems.Count == 1;
                },
            };

            // Add is a global button, shown whatever is selected.
            globalButtons =
                [
                    new ContextButton()
                    {
                        Text = localizer[Infinity.Client.ResourceFiles.Resource.add],
                        DataId = "zonesAdd",
                        Action = x => this.dialogService.ShowDialog(typeof(AddZoneDialog)),
                        UpdateState = (ContextButton button, IDataObject item) =>
                        {
                            button.IsEnabled = userService.CanAddZones();
                        },
                    }
                ];
            // Buttons for a selected Zone; the CLEAR, FIRMWARE and CONTAINER entries set no
            // DataId.
            contextButtons = new Dictionary<Type, List<ContextButton>>()
            {
                {
                    typeof(Shared.Dtos.Zone),
                    [
                        editButton,
                        new ContextButton()
                        {
                            Text = localizer[Infinity.Client.ResourceFiles.Resource.delete],
                            DataId = "zonesDelete",
                            Colour = "dashboard-button-cancel",
                            Action = x => DeleteZones(),
                            UpdateState = (ContextButton button, IDataObject item) =>
                            {
                                // Delete needs at least one selected item; the "ALL" check happens
                                // in DeleteZones.
                                button.IsEnabled = userService.CanDeleteZones() && SelectedItems.Any();
                            },
                        },
                        new ContextButton()
                        {
                            Text = localizer[Infinity.Client.ResourceFiles.Resource.set],
                            DataId = "zonesSet",
                            Action = x => this.SetZone(x),
                            UpdateState = (ContextButton button, IDataObject item) =>
                            {
                                // Set is enabled for one or more selected items.
                                button.IsEnabled = userService.CanSetZones() && SelectedItems.Count >= 1;
                            }
                        },

                        new ContextButton()
                        {
                            Text = "CLEAR",
                            UpdateState = (ContextButton button, IDataObject item) =>
                            {
                                button.IsEnabled = userService.CanSetZones();
                            },
                            Action = x =>
                            {
                                // Only the first selected zone is checked for the "ALL" id. If it
                                // is that zone a message is shown and nothing changes; otherwise
                                // the zone filter is removed and the System tab is shown.
                                var zone = SelectedItems?.OfType<Shared.Dtos.Zone>().FirstOrDefault();
                                if (zone is not null)
                                {
                                    if (zone.Id == "ALL")
                                    {
                                        this.dialogService.ShowMessageBox("Clear", "Can't clear ALL zone");
                                        return;
                                    }
                                }
                                stateService.FilterSelectedZone = null;
                                this.stateService.CurrentApplicationTab = ApplicationTabs.System;
                            }
                        },

                        new ContextButton()
                        {
                            Text = "FIRMWARE",
                            Action = x => this.dialogService.ShowDialog(typeof(ZoneFirmwareDialog), "Data", SelectedItems?.OfType<Shared.Dtos.Zone>().FirstOrDefault()),
                            UpdateState = (ContextButton button, IDataObject item) =>
                            {
                                // FIRMWARE and CONTAINER pass the first selected zone to their
                                // dialog as the Data parameter and are enabled only for admins.
                                button.IsEnabled = apiService.IsAdmin();
                            }
                        },

                        new ContextButton()
                        {
                            Text = "CONTAINER",
                            Action = x => this.dialogService.ShowDialog(typeof(ZoneContainerDialog), "Data", SelectedItems?.OfType<Shared.Dtos.Zone>().FirstOrDefault()),
                            UpdateState = (ContextButton button, IDataObject item) =>
                            {
                                button.IsEnabled = apiService.IsAdmin();
                            }
                        },
                    ]
                }
            };
        }

        /// <summary>
        /// Sets the System tab's zone filter to every selected zone, not only the object passed in;
        /// with no zones selected the filter becomes null. The tab switch follows, so the System
        /// view opens already filtered.
        /// </summary>
        private void SetZone(IDataObject zone)
        {
            List<Shared.Dtos.Zone>? zones = SelectedItems?.OfType<Shared.Dtos.Zone>().ToList();

            this.stateService.FilterSelectedZone = zones is not null && zones.Any() ? zones.Cast<IDataObject>().ToList() : null;
            this.stateService.CurrentApplicationTab = ApplicationTabs.System;
        }

        /// <summary>
        /// Refuses the whole request if any selected zone is "ALL". Otherwise it asks for
        /// confirmation and, in the callback, removes one zone with a single command or several in
        /// one batch. The zones list is captured when the button is pressed, so later selection
        /// changes do not alter what the callback deletes.
        /// </summary>
        private void DeleteZones()
        {
            List<Shared.Dtos.Zone>? zonesToDelete = SelectedItems?.OfType<Shared.Dtos.Zone>().ToList();

            if (zonesToDelete is not null)
            {
                if (zonesToDelete != null && zonesToDelete.Any())
                {
                    if (zonesToDelete.Any(z => z.Id == "ALL"))
                    {
                        this.dialogService.ShowMessageBox("Delete", "Can't delete ALL zone");
                        return;
                    }

                    if (zonesToDelete.Count == 1)
                    {
                        Shared.Dtos.Zone zone = zonesToDelete.First();
                        this.dialogService.ShowAreYouSure("Delete " + zone.Name + "?", async () =>
                        {
                            // After the remove, a System filter that names the deleted zone is
                            // dropped, the selection is emptied and ProcessGlobalStateChange is
                            // called on DataService.
                            await apiService.SendCommandAsync(ApiCommandHelpers.Zone(ApiCommand.Create(), zone.Id).Remove());

                            if (stateService.FilterSelectedZone != null)
                            {
                                if (stateService.FilterSelectedZone is not null) if (stateService.FilterSelectedZone.OfType<Shared.Dtos.Zone>().Any(z => zonesToDelete.Any(x => x.Id == z.Id)))
                                        stateService.FilterSelectedZone = null;
                            }

                            this.SelectedItems?.Clear();
                            this.dataService.ProcessGlobalStateChange();
                        });
                    }
                    else
                    {
                        this.dialogService.ShowAreYouSure($"Delete {zonesToDelete.Count} zones?", async () =>
                        {
                            // One Remove command per zone, all sent together in a single call.
                            var newCommands = new List<ApiCommand>();
                            foreach (var item in zonesToDelete)
                            {
                                newCommands.Add(ApiCommandHelpers.Zone(ApiCommand.Create(), item.Id).Remove());
                            }

                            await apiService.SendCommandAsync(newCommands);

                            // As in the single case, the filter is dropped if it names any deleted
                            // zone, matched by Id.
                            if (stateService.FilterSelectedZone != null)
                            {
                                if (stateService.FilterSelectedZone is not null) if (stateService.FilterSelectedZone.OfType<Shared.Dtos.Zone>().Any(z => zonesToDelete.Select(x => x.Id).Contains(z.Id)))
                                        stateService.FilterSelectedZone = null;
                            }

                            this.SelectedItems?.Clear();
                            this.dataService.ProcessGlobalStateChange();
                        });
                    }
                }
            }
        }
    }
}
