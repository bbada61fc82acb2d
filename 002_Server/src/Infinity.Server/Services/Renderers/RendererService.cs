/*
 * Reconciles the renderer records in dataService.Data with the groups, party lines, IFBs, virtual
 * ports and SAP-enabled destinations that need rendering, and keeps the RenderBudget of online
 * intercoms and expansion panels in step with how many renderers each hosts.
 * GenerateAllRenderersAsync is the entry point: it runs the per-kind generators, prunes stale CU
 * ids, re-derives SAP flags, removes unused renderers and refreshes budgets. Reads go straight to
 * dataService.Data, while changes are sent as ApiCommands through a CommandPipelineService
 * resolved from the provider. New renderers go to the allowed online panel with the highest
 * RenderBudget, narrowed by renderer-binding zones, with an optional backup on a different device.
 */
using Infinity.Server.Services.CommandPipeline;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;

namespace Infinity.Server.Services.Renderers
{
    /// <summary>
    /// Keeps only configuration and two injected services; renderer, destination and device state
    /// is read from dataService.Data and changed by executing ApiCommands, with some in-place edits
    /// of renderer objects (CuList, SapEnabled, Destinations) made just before an Update command
    /// carries them.
    /// </summary>
    public class RendererService
    {
        /// <summary>
        /// Shared live data model; every lookup and every in-place renderer edit in this class goes
        /// through it.
        /// </summary>
        private readonly DataService dataService;
        /// <summary>
        /// Used to resolve CommandPipelineService at the moment a command must be sent, rather than
        /// holding it from construction.
        /// </summary>
        private readonly IServiceProvider provider;
        /// <summary>
        /// Inclusive bounds of the automatic channel range read from Panels:RendererChannelRange;
        /// GetValue&lt;int&gt; yields 0 for a missing key, so an absent section gives a range of 0
        /// to 0.
        /// </summary>
        private readonly int channelRangeStart;
        private readonly int channelRangeEnd;

        /// <summary>
        /// Takes the channel range once at construction, so later configuration changes are not
        /// seen by this instance.
        /// </summary>
        public RendererService(DataService dataService, IServiceProvider provider, IConfiguration configuration)
        {
            this.dataService = dataService;
            this.provider = provider;
            // Start and End are nested under Panels:RendererChannelRange in configuration.
            var panelSection = configuration.GetSection("Panels");
            var channelRangeSection = panelSection.GetSection("RendererChannelRange");
            channelRangeStart = channelRangeSection.GetValue<int>("Start");
            channelRangeEnd = channelRangeSection.GetValue<int>("End");
        }

        /// <summary>
        /// Casts the raw int to PanelTypes without a range check; an int that is not a key of
        /// RenderBudgets ends in the ArgumentOutOfRangeException thrown by the enum overload.
        /// </summary>
        public int GetBaseRenderBudget(int panelType)
        {
            return GetBaseRenderBudget((PanelTypes)panelType);
        }

        /// <summary>
        /// Every other overload funnels into this one, so the static RenderBudgets table is the
        /// single source of base budgets per panel type.
        /// </summary>
        public int GetBaseRenderBudget(PanelTypes intercomType)
        {
            // TryGetValue keeps an unlisted panel type from returning a silent default of 0; such
            // a type throws instead.
            if (RenderBudgetResult.RenderBudgets.TryGetValue(intercomType, out var result))
            {
                return result;
            }
            // The parameter name reported is intercomType even when the value arrived through the
            // int or Intercom overloads.
            throw new ArgumentOutOfRangeException(nameof(intercomType));
        }

        /// <summary>
        /// Null is rejected here; otherwise the intercom's Type, which is an int, is resolved
        /// through the int overload and then the enum lookup.
        /// </summary>
        public int GetBaseRenderBudget(Intercom intercom)
        {
            ArgumentNullException.ThrowIfNull(intercom, nameof(intercom));
            return GetBaseRenderBudget(intercom.Type);
        }

        /// <summary>
        /// Looks the intercom up by id in dataService.Data; an unknown id throws
        /// ArgumentOutOfRangeException whose parameter name is the id value itself.
        /// </summary>
        public int GetBaseRenderBudget(string intercomId)
        {
            // A null id throws ArgumentNullException before any lookup is attempted.
            ArgumentNullException.ThrowIfNull(intercomId);
            Intercom? intercom = dataService.Data.Intercoms.GetIntercom(intercomId);
            if (intercom != null) return GetBaseRenderBudget(intercom);
            throw new ArgumentOutOfRangeException(intercomId);
        }

        /// <summary>
        /// Generate all of the renderers required for the system
        /// </summary>
        public async Task GenerateAllRenderersAsync()
        {
            // create renderers for the groups
            await GenerateGroupRenderersAsync();

            // create renderers for the party lines
            await GeneratePartyLineRenderersAsync();

            // create renderers for the IFBs
            await GenerateIfbRenderersAsync();

            // create renderers for the virtual ports
            await GenerateVirtualPortRenderersAsync();

            // create renderers for the destinations
            await GenerateDestinationRenderersAsync();

            // remove renderers that are pointing to deleted destinations
            await RemoveCus();

            // update user channels and render budgets in case that changed
            var commandPipelineService = provider.GetRequiredService<CommandPipelineService>();
            // ToArray takes a snapshot so the loop walks a fixed set of renderers while the
            // commands it sends are executed.
            var renderers = dataService.Data.Renderers.ToArray();
            // Each renderer's SAP flag is re-derived from its destinations after the generators
            // and RemoveCus have run.
            foreach (var renderer in renderers)
            {
                // Only renderers that are currently SAP-enabled are re-checked, so this pass can
                // switch the flag off but never on.
                if (renderer.SapEnabled)
                {
                    // The flag becomes the OR of the destinations' SapEnabled values; for
                    // destinations A (false) and B (true) it stays true, while all-false or
                    // all-deleted destinations make it false.
                    var sapEnabled = false;
                    foreach(var destinationId in renderer.Destinations)
                    {
                        // Destination ids that no longer resolve are skipped and contribute
                        // nothing to the OR.
                        var destination = dataService.Data.Destinations.GetDestination(destinationId);
                        if (destination != null)
                        {
                            sapEnabled |= destination.SapEnabled;    
                        }
                    }

                    // An Update is sent only when the derived flag differs from the stored one, so
                    // unchanged renderers cause no command.
                    if(renderer.SapEnabled != sapEnabled)
                    {
                        renderer.SapEnabled = sapEnabled;
                        // The renderer object is edited in place first and then passed whole in
                        // the Update command, with a null sender.
                        await commandPipelineService.ExecuteCommandAsync(
                            ApiCommand.Create().Renderer(renderer.Id)
                            .Update(renderer), null);                        
                    }
                }

                // Budgets are recomputed once for every renderer visited in this loop, whether or
                // not its flag changed.
                await CaculateRenderBudgetsAsync();
            }

            // remove renderers that we don't need
            await RemoveUnusedRenderersAsync();

            // update render budgets
            await CaculateRenderBudgetsAsync();
        }

        /// <summary>
        /// Strips CU ids from each renderer's CuList when the referenced group, party line, virtual
        /// port or IFB no longer exists or no longer shares a destination with the renderer, then
        /// sends an Update for every renderer.
        /// </summary>
        private async Task RemoveCus()
        {
            var commandPipelineService = provider.GetRequiredService<CommandPipelineService>();
            // ToList snapshots the renderer collection before the Update commands below are
            // executed.
            foreach (var renderer in dataService.Data.Renderers.ToList())
            {
                // Each entry maps a CU type to the list of CU ids the renderer serves for that
                // type; Destination-type entries match no case and are left untouched.
                foreach (var kvp in renderer.CuList)
                {
                    switch (kvp.Key)
                    {

                        case RendererCUTypes.Group:
                            // Iterating a ToArray copy lets ids be removed from kvp.Value inside
                            // the loop.
                            foreach (var id in kvp.Value.ToArray())
                            {
                                // A group is kept when its Destinations list is null or when any
                                // of its destinations is also one of the renderer's destinations;
                                // a missing group or one with no overlap drops the id.
                                var target = dataService.Data.Groups.GetGroup(id);
                                if (target != null)
                                {

                                    // A null Destinations list keeps the id; only a non-null list
                                    // is tested for overlap with the renderer.
                                    if (target.Destinations == null) continue;
                                    if (target.Destinations.Any(x => renderer.Destinations.Contains(x))) continue;
                                }
                                // Reached when the group is gone or none of its destinations
                                // appear in renderer.Destinations.
                                kvp.Value.Remove(id);
                            }
                            break;

                        // Same keep-or-drop rule as groups, applied to party lines and their
                        // Destinations lists.
                        case RendererCUTypes.PartyLine:
                            foreach (var id in kvp.Value.ToArray())
                            {
                                var target = dataService.Data.PartyLines.GetPartyLine(id);
                                if (target != null)
                                {

                                    if (target.Destinations == null) continue;
                                    if (target.Destinations.Any(x => renderer.Destinations.Contains(x))) continue;
                                }
                                kvp.Value.Remove(id);
                            }
                            break;

                        // A virtual port has a single Destination; the id is kept when that
                        // destination is null or is one of the renderer's destinations.
                        case RendererCUTypes.VirtualPort:
                            foreach (var id in kvp.Value.ToArray())
                            {
                                var target = dataService.Data.VirtualPorts.GetVirtualPort(id);
                                if (target != null)
                                {
                                   if (target.Destination == null) continue;
                                   // For example, a port whose Destination is d1 stays on a
                                   // renderer with Destinations [d1, d2] and is dropped from one
                                   // with [d3].
                                   if (renderer.Destinations.Contains(target.Destination)) continue;
                                }
                                kvp.Value.Remove(id);
                            }
                            break;

                        // Same keep-or-drop rule as groups, applied to IFBs and their Destinations
                        // lists.
                        case RendererCUTypes.Ifb:
                            foreach (var id in kvp.Value.ToArray())
                            {
                                var target = dataService.Data.Ifbs.GetIfb(id);
                                if (target != null)
                                {

                                    if (target.Destinations == null) continue;
                                    if (target.Destinations.Any(x => renderer.Destinations.Contains(x))) continue;
                                }
                                kvp.Value.Remove(id);
                            }
                            break;
                    }
                    // A CU type whose id list became empty is removed from CuList entirely, so
                    // later code can treat a missing key as no CUs of that type.
                    if (kvp.Value.Count == 0) renderer.CuList.Remove(kvp.Key);
                }

                // An Update is sent for every renderer visited, including those whose CuList did
                // not change.
                await commandPipelineService.ExecuteCommandAsync(
                   ApiCommand.Create().Renderer(renderer.Id)
                   .Update(renderer), null);
            }
        }

        /// <summary>
        /// Gives a destination an automatic channel and matching multicast address when it has none
        /// or when its non-manual channel falls outside the configured range; a null destination is
        /// ignored.
        /// </summary>
        private async Task FindNextChannelNumberAsync(Destination targetDestination)
        {
            if (targetDestination != null)
            {
                // Channel is nullable; null means no channel has been assigned yet.
                var newChannel = targetDestination.Channel;

                // Manual destinations keep whatever channel they have, even one outside the range;
                // only automatic ones are range-checked.
                if (newChannel != null && targetDestination.IsManual == false)
                {
                    // The range test is inclusive at both ends: with Start 100 and End 200, an
                    // automatic channel of 250 is discarded and reassigned, while 200 is kept.
                    if (newChannel < channelRangeStart || newChannel > channelRangeEnd)
                    {
                        newChannel = null;
                    }
                }

                // Only a destination still without a channel is assigned one; an in-range or
                // manual channel returns without any command.
                if (newChannel == null)
                {
                    // Scans upward from Start and stops before End; with Start 100 and channels
                    // 100 and 101 taken, the first free channel found is 102.
                    for (var ch = channelRangeStart; ch < channelRangeEnd; ch++)
                    {
                        // A channel counts as free when no destination is found on it, regardless
                        // of that destination's other settings.
                        var chDest = dataService.Data.Destinations.GetDestinationByChannelOnly(ch);
                        if (chDest == null)
                        {
                            // Copies the loop variable before it is captured in the command
                            // parameters.
                            var channel = ch;
                            var commandPiplineService = provider.GetRequiredService<CommandPipelineService>();
                            // Channel and MulticastAddress are set in one Update command, the
                            // address being derived from the channel by ToLivewireAddress, so both
                            // stay consistent.
                            await commandPiplineService.ExecuteCommandAsync(
                                ApiCommand.Create().Destination(targetDestination.Id).Update()
                                .AddParameters(nameof(Destination.Channel), channel, nameof(Destination.MulticastAddress), channel.ToLivewireAddress().ToString()), this);
                            // Stops at the first free channel; if no free channel is found the
                            // destination is left without one and no command is sent.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes RenderBudget for intercoms and then expansion panels; GetAllowedPanels orders
        /// candidate devices by this value when placing new renderers.
        /// </summary>
        public async Task CaculateRenderBudgetsAsync()
        {
            var commandPipelineService = provider.GetRequiredService<CommandPipelineService>();
            await CalculateIntercomBudgets(commandPipelineService);
            await CalculateExpansionBudgets(commandPipelineService);
        }

        /// <summary>
        /// For each online expansion panel with an id, sets RenderBudget to its base budget minus
        /// the renderers assigned to it, sending an update only on change.
        /// </summary>
        private async Task CalculateExpansionBudgets(CommandPipelineService commandPipelineService)
        {
            var panels = dataService.Data.ExpansionPanels;
            foreach (var panel in panels)
            {
                // Panels without an id are skipped, since renderers are looked up by device id.
                if (string.IsNullOrEmpty(panel.Id)) continue;
                // Offline panels keep their stored budget untouched.
                if (panel.IsOnline == false) continue;

                // Example: a panel type with a base of 8 hosting 3 renderers gets 5; with 10
                // renderers the result is -2, as nothing clamps it.
                var renderersPerIntercom = 0;
                var renderers = dataService.Data.Renderers.GetRenderersByDeviceId(panel.Id);
                // A null result from GetRenderersByDeviceId means the full base budget is
                // available.
                if (renderers != null)
                {
                    // GetBaseRenderBudget throws for a panel type absent from RenderBudgets, which
                    // stops the whole recalculation.
                    renderersPerIntercom = GetBaseRenderBudget(panel.Type) - renderers.Count;
                }
                else
                {
                    renderersPerIntercom = GetBaseRenderBudget(panel.Type);
                }
                // Skipping equal values avoids sending an ExpansionPanel update that would change
                // nothing.
                if (panel.RenderBudget != renderersPerIntercom)
                {
                    await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().ExpansionPanel(panel.Id).Update()
                        .AddParameter("RenderBudget", renderersPerIntercom), this);
                }
            }
        }

        /// <summary>
        /// Same budget rule as expansion panels, applied to intercoms that have no SceneId and are
        /// online.
        /// </summary>
        private async Task CalculateIntercomBudgets(CommandPipelineService commandPipelineService)
        {
            // get all of the intercoms that don't have a scene
            var intercoms = dataService.Data.Intercoms.Where(x => string.IsNullOrEmpty(x.SceneId));

            // now we need to figure out the renderer budget for each intercom
            foreach (var intercom in intercoms)
            {
                // Intercoms without an id cannot own renderers by device id and are skipped.
                if (string.IsNullOrEmpty(intercom.Id)) continue;
                // Offline intercoms keep their stored budget.
                if(intercom.IsOnline == false) continue;

                // Example: an intercom type with a base of 4 and 1 renderer gets 3; no renderers
                // found gives the full base.
                var renderersPerIntercom = 0;
                var renderers = dataService.Data.Renderers.GetRenderersByDeviceId(intercom.Id);
                if (renderers != null)
                {
                    // intercom.Type is an int here and goes through the int overload; an unlisted
                    // type throws.
                    renderersPerIntercom = GetBaseRenderBudget(intercom.Type) - renderers.Count;
                } 
                else
                {
                    renderersPerIntercom = GetBaseRenderBudget(intercom.Type);
                }
                // An update is sent only when the computed value differs from the stored
                // RenderBudget.
                if(intercom.RenderBudget != renderersPerIntercom)
                {
                    await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Intercom(intercom.Id).Update()
                        .AddParameter("RenderBudget", renderersPerIntercom), this);
                }              
            }
        }

        /// <summary>
        /// Creates one renderer for a destination, optionally serving a CU of the given type, and
        /// returns it; returns null when no device is found or the destination lacks an Id or Name.
        /// forbiddenIntercoms excludes device ids, which is how a backup avoids the primary's
        /// device.
        /// </summary>
        private async Task<Renderer?> AllocateRendererAsync(RendererCUTypes type, string? cuId, Destination destination, List<string>? forbiddenIntercoms = null)
        {

            // The pipeline is resolved before device selection, though it is used only when a
            // renderer is actually created.
            var commandPipeline = provider.GetRequiredService<CommandPipelineService>();

            // figure out which panel to allocate this to
            IDevice? target = null;
            // A destination that is an intercom is rendered on the intercom whose id equals
            // destination.Node; forbidden devices, zones, budgets and panel types are not
            // considered for it.
            if (destination.IsIntercom)
            {
                // An unknown Node yields null and therefore no renderer.
                target = dataService.Data.Intercoms.GetIntercom(destination.Node);
            }
            else
            {
                // Other destinations go to the allowed panels, already sorted by RenderBudget
                // descending, filtered by zone membership of the CU.
                var allowedPanels = GetAllowedPanels(forbiddenIntercoms);
                var filteredDevices = FilterDevicesByZone(allowedPanels, type, cuId);
                // Taking the first device picks the one with the highest remaining RenderBudget
                // among those that pass the filters.
                if (filteredDevices != null && filteredDevices.Count > 0)
                {
                    target = filteredDevices.First();
                }
            }

            // Id and Name are both required because the renderer records the destination id and
            // derives its own name from the destination name.
            if (target != null && string.IsNullOrEmpty(destination.Id) == false && string.IsNullOrEmpty(destination.Name) == false)
            {
                // CuList starts with type mapped to [cuId] when a CU id is given; destination-only
                // renderers start with an empty CuList.
                Renderer newRenderer = new Renderer()
                {
                    CuList = !string.IsNullOrEmpty(cuId) ? new Dictionary<RendererCUTypes, List<string>>() { { type, new List<string>() { cuId } } } : new Dictionary<RendererCUTypes, List<string>>(),
                    Id = Data.GenerateId(),
                    DeviceId = target.Id,
                    SapEnabled = destination.SapEnabled,
                    IsManual = false,
                    Destinations = [destination.Id],
                    Name = ApplicationConstants.GetRendererName(destination.Name),
                };
                // DeviceType follows the runtime type of the chosen device; a device of neither
                // class keeps the property's default.
                if (target is Intercom)
                {
                    newRenderer.DeviceType = RendererDeviceTypes.Intercom;
                }
                if (target is ExpansionPanel)
                {
                    newRenderer.DeviceType = RendererDeviceTypes.ExpansionPanel;
                }

                // The new renderer is handed to the pipeline as an Add command with this service
                // as sender.
                await commandPipeline.ExecuteCommandAsync(ApiCommand.Create().Renderer(newRenderer.Id)
                    .Add(newRenderer), this);
                // Callers use the returned object's DeviceId to exclude that device when
                // allocating a backup.
                return newRenderer;
            }

            // Null tells callers that no renderer was created; they do not retry.
            return null;
        }

        /// <summary>
        /// Keeps the incoming budget order; when the CU belongs to renderer-binding zones, only
        /// devices listed as members (same id and same command string) survive, otherwise every
        /// device passes.
        /// </summary>
        private List<IDevice> FilterDevicesByZone(IOrderedEnumerable<IDevice> devices, RendererCUTypes type, string? cuId)
        {
            //get zone members from intercom
            List<ZoneMember> members = new List<ZoneMember>();
            // Fills members from zone data; it stays empty for destination-only renderers and for
            // CUs in no binding zone.
            CalculateValidMembers(type, cuId, members); 

            List<IDevice> results = new List<IDevice>();
            // An empty member list means no zone restriction applies, not that no device is
            // allowed.
            if (members.Count > 0)
            {
                foreach (var device in devices)
                {
                    // Both MemberId and CommandString must match, so an intercom and an expansion
                    // panel sharing an id are told apart.
                    if (members.Any(x => x.MemberId == device.Id && x.CommandString == device.CommandString))
                    {
                        results.Add(device);
                    }
                }
            }
            else
            {
                // Without zone restrictions the full allowed list is returned in its budget order.
                results.AddRange(devices);
            }
            return results;
        }

        /// <summary>
        /// Appends to members every intercom or expansion-panel member of each zone that contains
        /// the CU and has BindsRenderers set, skipping duplicates of the same command string and
        /// member id.
        /// </summary>
        private void CalculateValidMembers(RendererCUTypes type, string? cuId, List<ZoneMember> members)
        {
            // The Destination type maps to Unknown, so renderers serving only a destination never
            // get a zone restriction.
            var commandString = RendererCuTypeToCommandStrings(type);

            if(commandString != CommandStrings.Unknown)
            {
                // Resolves the CU id to its data object through its command string; an id that
                // resolves to nothing adds no members.
                var cuObject = dataService.Data.GetObjectByCommandStringId(cuId, commandString);
                if (cuObject != null)
                {
                    // GetZoneMembership yields the zones that the CU object belongs to; null or
                    // empty leaves members unchanged.
                    var zoneInfo = dataService.Data.Zones.GetZoneMembership(cuObject);
                    if (zoneInfo != null && zoneInfo.Any())
                    {
                        foreach (var zone in zoneInfo)
                        {
                            // Zones without BindsRenderers, or with no members, do not restrict
                            // where renderers may go.
                            if (zone.Members != null && zone.BindsRenderers && zone.Members.Count > 0)
                            {
                                // Only intercom and expansion-panel members can host renderers;
                                // other member kinds in the zone are ignored.
                                var toPanels = zone.Members.Where((x) => x.CommandString == CommandStrings.Intercom || x.CommandString == CommandStrings.ExpansionPanel);
                                foreach (var toPanel in toPanels)
                                {
                                    ZoneMember? validMember = null;
                                    // Dedupe check: a panel listed by two binding zones is added
                                    // once.
                                    if (members.Count > 0)
                                    {
                                        validMember = members.FirstOrDefault(x => x.CommandString == toPanel.CommandString && x.MemberId == toPanel.MemberId);

                                    }
                                    if (validMember == null)
                                    {
                                        members.Add(toPanel);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a CU type to the command string used for data and zone lookups; Destination and any
        /// unlisted type map to Unknown, which disables zone filtering.
        /// </summary>
        private static CommandStrings RendererCuTypeToCommandStrings(RendererCUTypes type)
        {
            return type switch
            {
                RendererCUTypes.Group => CommandStrings.Group,
                RendererCUTypes.Destination => CommandStrings.Unknown,
                RendererCUTypes.PartyLine => CommandStrings.PartyLine,
                RendererCUTypes.VirtualPort => CommandStrings.VirtualPort,
                RendererCUTypes.Ifb => CommandStrings.Ifb,
                _ => CommandStrings.Unknown,
            };
        }

        /// <summary>
        /// Builds the list of devices that may host a new renderer, excluding forbidden ids, and
        /// orders it by RenderBudget from highest to lowest.
        /// </summary>
        private IOrderedEnumerable<IDevice> GetAllowedPanels(List<string>? forbiddenIntercoms)
        {
            // A null list is treated as forbidding nothing.
            if(forbiddenIntercoms == null) forbiddenIntercoms = new List<string>();
            var intercoms = dataService.Data.Intercoms;
            // A key panel here means any intercom of type Panel or Desktop, or any expansion panel
            // at all.
            bool containsKeyPanel = intercoms.ContainsPanlsOfType([(int)PanelTypes.Panel, (int)PanelTypes.Desktop])
                                    || dataService.Data.ExpansionPanels.Any();

            List<int> allowedIntercomTypesWithoutBeltpacks;
            // Beltpacks are excluded only when UseBeltpacksAsRenderers is false and a key panel
            // exists; a system with only beltpacks still gets them as candidates.
            if (dataService.Data.UseBeltpacksAsRenderers == false && containsKeyPanel != false)
            {
                //don't allow beltpacks by default, but allow key panels
                allowedIntercomTypesWithoutBeltpacks = [(int)PanelTypes.Panel, (int)PanelTypes.VirtualPanel, (int)PanelTypes.Expansion, (int)PanelTypes.Desktop];
            }
            else
            {
                //allow everything
                allowedIntercomTypesWithoutBeltpacks = [(int)PanelTypes.Panel, (int)PanelTypes.VirtualPanel, (int)PanelTypes.Beltpack, (int)PanelTypes.Expansion, (int)PanelTypes.Desktop];
            }

            // Intercoms must be outside any scene, online, not manual, not marked DoNotRender,
            // have an id, be of an allowed type and not be forbidden.
            List<IDevice> devices = [.. dataService.Data.Intercoms.Where(x => string.IsNullOrEmpty(x.SceneId) && x.IsOnline && x.IsManual == false && x.DoNotRender == false &&
                   string.IsNullOrEmpty(x.Id) == false && allowedIntercomTypesWithoutBeltpacks.Contains(x.Type) && forbiddenIntercoms.Contains(x.Id) == false)];
            // Expansion panels need not pass the SceneId or IsManual checks, but otherwise follow
            // the same online, id, DoNotRender, type and forbidden rules.
            devices.AddRange(dataService.Data.ExpansionPanels.Where(x => x.IsOnline && string.IsNullOrEmpty(x.Id) == false && x.DoNotRender == false && 
                allowedIntercomTypesWithoutBeltpacks.Contains(x.Type) && forbiddenIntercoms.Contains(x.Id) == false));

            // OrderByDescending is deferred, so RenderBudget is read when the result is
            // enumerated; each device must implement IRenderer or the cast throws at that point.
            // Ties keep list order, intercoms before expansion panels.
            return devices.OrderByDescending(x => ((IRenderer)x).RenderBudget);
        }


        /// <summary>
        /// Ensures each SAP-enabled destination has a channel and a renderer, backed up when
        /// configured, and syncs SapEnabled onto renderers it already has.
        /// </summary>
        private async Task GenerateDestinationRenderersAsync()
        {
            var destinations = dataService.Data.Destinations.GetSapEnabledDestinations();
            // A null or empty result from GetSapEnabledDestinations leaves the loop and the budget
            // pass below unrun.
            if (destinations != null && destinations.Count > 0)
            {
                foreach (var destination in destinations)
                {
                    // Destinations without an id are skipped, but the budget recalculation at the
                    // end of the iteration still runs.
                    if (string.IsNullOrEmpty(destination.Id) == false)
                    {
                        // The channel check runs before the renderer lookup on every pass, so an
                        // out-of-range automatic channel is corrected even for destinations that
                        // already have renderers.
                        await FindNextChannelNumberAsync(destination);

                        // All renderers that list this destination, regardless of which CUs they
                        // serve.
                        var renderers = dataService.Data.Renderers.GetRendererByDestination(destination.Id);
                        // if there are no renderers then this destination needs a renderer pair
                        if (renderers.Any() == false)
                        {
                            // No renderer yet: creates a primary and, when allowed, a backup.
                            await CreatePrimaryAndSecondaryRenderersAsync(destination);
                        }
                        else
                        {
                            // Resolved here because only the update paths below need it directly.
                            var commandPipelineService = provider.GetRequiredService<CommandPipelineService>();
                            //there are 2 or more renderers pointing to this destination, so this destination already has renderers generated
                            if (renderers.Count() == 2)
                            {
                                // A pair already exists; only their SapEnabled flags are brought
                                // in line with the destination.
                                await UpdatePrimaryAndSecondaryRenderersAsync(destination, renderers, commandPipelineService);
                            }
                            else if (renderers.Count() == 1)
                            {
                                // With one renderer, a backup is added only when
                                // UseBackupRenderers is set, except for an intercom destination
                                // whose renderer sits on the intercom named by its Node.
                                await UpdatePrimaryRendererAsync(destination, renderers, commandPipelineService);
                                //need to check if we need a second renderer
                                //if the destination is an intercom, don't create a second renderer, only use one renderer
                                if (destination.IsIntercom &&
                                    renderers.First().DeviceId == destination.Node)
                                {
                                    //don't create another renderer, we're using an internal renderer
                                }
                                else if (dataService.Data.UseBackupRenderers == true)
                                {
                                    // The existing renderer's device id is passed so the backup
                                    // lands on a different device.
                                    await CreateSecondaryRendererAsync(destination, renderers.First().DeviceId);
                                }
                            }
                            else
                            {
                                // More than two renderers: flags are synced and no renderer is
                                // added or removed.
                                await UpdatePrimaryRendererAsync(destination, renderers, commandPipelineService);
                            }
                        }
                    }
                    // Runs after every destination so the RenderBudget values that
                    // GetAllowedPanels sorts by include the renderers just created.
                    await CaculateRenderBudgetsAsync();
                }
            }
        }

        /// <summary>
        /// Copies the destination's SapEnabled onto every renderer passed in and sends an Update
        /// for each, whether or not the value changed.
        /// </summary>
        private static async Task UpdatePrimaryRendererAsync(Destination destination, IEnumerable<Renderer> renderers, CommandPipelineService commandPipelineService)
        {
            foreach (var renderer in renderers)
            {
                renderer.SapEnabled = destination.SapEnabled;
                await commandPipelineService.ExecuteCommandAsync(
                    ApiCommand.Create().Renderer(renderer.Id)
                    .Update(renderer), null);
            }
            await Task.CompletedTask;
        }

        /// <summary>
        /// Same effect as the single-renderer variant: each renderer gets the destination's
        /// SapEnabled and an Update is sent for it.
        /// </summary>
        private static async Task UpdatePrimaryAndSecondaryRenderersAsync(Destination destination, IEnumerable<Renderer> renderers, CommandPipelineService commandPipelineService)
        {
            foreach (var renderer in renderers)
            {
                renderer.SapEnabled = destination.SapEnabled;
                await commandPipelineService.ExecuteCommandAsync(
                        ApiCommand.Create().Renderer(renderer.Id)
                        .Update(renderer), null);
            }
        }

        /// <summary>
        /// Allocates a primary renderer with no CU for the destination, then a backup on another
        /// device when the primary found a device, the destination is not an intercom and
        /// UseBackupRenderers is set.
        /// </summary>
        private async Task CreatePrimaryAndSecondaryRenderersAsync(Destination targetDestination)
        {
            if (targetDestination != null)
            {
                // The primary may come back null when no device qualifies, in which case nothing
                // more is attempted.
                var renderer = await AllocateRendererAsync(RendererCUTypes.Destination, null, targetDestination);
                // Intercom destinations get a single renderer on their own node, so no backup is
                // tried for them.
                if (renderer != null && string.IsNullOrEmpty(renderer.DeviceId) == false && targetDestination.IsIntercom == false && dataService.Data.UseBackupRenderers == true)
                {
                    //only create a secondary (backup) renderer if the primary is on an expansion panel or a router

                    renderer.SapEnabled = targetDestination.SapEnabled;
                    // Forbidding the primary's DeviceId makes the backup go to the next-best
                    // allowed panel; if none qualifies, secondary is null.
                    var secondary = await AllocateRendererAsync(RendererCUTypes.Destination, null, targetDestination, [renderer.DeviceId]);
                    if (secondary != null)
                    {
                        secondary.SapEnabled = targetDestination.SapEnabled;
                        var allowedPanels = GetAllowedPanels(null);
                        var len = allowedPanels.Count();
                    }
                }
            }
        }

        /// <summary>
        /// Adds only the backup for a destination that already has one renderer, excluding the
        /// primary's device.
        /// </summary>
        private async Task CreateSecondaryRendererAsync(Destination targetDestination, string primaryDeviceId)
        {
            if (targetDestination != null)
            {
                // A null result means no other allowed device was available; the destination keeps
                // its single renderer.
                var secondary = await AllocateRendererAsync(RendererCUTypes.Destination, null, targetDestination, [primaryDeviceId]);
                if (secondary == null)
                {
                    var allowedPanels = GetAllowedPanels(null);
                    var len = allowedPanels.Count();
                }
            }
        }

        /// <summary>
        /// Generate renderers for all of the groups that need generateing
        /// </summary>
        private async Task GenerateGroupRenderersAsync()
        {
            // renderers that belong to groups should share the same renderer pair
            var groups = dataService.Data.Groups.GetRenderableGroups();
            // A null or empty result ends the method without the budget recalculation.
            if (groups != null && groups.Any())
            {
                // Groups are processed one at a time, and budgets are refreshed after each.
                foreach (var group in groups)
                {
                    // Groups without an id or with no destinations are skipped.
                    if (string.IsNullOrEmpty(group.Id) == false && group.Destinations != null && group.Destinations.Count > 0)
                    {

                        // ToList snapshots the group's destination ids before the commands below
                        // are executed.
                        foreach (var destinationId in group.Destinations.ToList())
                        {
                            // Destination ids that no longer resolve are skipped for this group.
                            var targetDestination = dataService.Data.Destinations.GetDestination(destinationId);
                            if (targetDestination != null)
                            {
                                // Checks whether any renderer already lists this destination, for
                                // any CU.
                                var renderersExist = dataService.Data.Renderers.Any(x => x.Destinations != null && x.Destinations.Contains(targetDestination.Id));
                                // The channel is (re)checked when the destination has no channel
                                // or no renderer yet; a destination with both keeps its current
                                // channel untouched here.
                                if (targetDestination.Channel == null || renderersExist == false)
                                {
                                    await FindNextChannelNumberAsync(targetDestination);
                                }

                                // Renderers serving this destination, whichever group or other CU
                                // they already carry.
                                var renderers = dataService.Data.Renderers.GetRendererByDestination(destinationId);
                                // if there are no renderers then this destination needs a renderer pair
                                if (renderers.Any() == false)
                                {
                                    // First renderer for this destination: the group is recorded
                                    // in the new renderer's CuList.
                                    await CreatePrimaryAndSecondaryRenderersAsync(group, targetDestination);
                                }
                                else
                                {
                                    //there are 2 or more renderers pointing to this group, so this group already has renderers generated
                                    var commandPipelineService = provider.GetRequiredService<CommandPipelineService>();

                                    // Two renderers form the primary and backup pair; both adopt
                                    // the group if not already present.
                                    if (renderers.Count() == 2)
                                    {
                                        // Calls the Group overload, which adopts the group rather
                                        // than touching SapEnabled.
                                        await UpdatePrimaryAndSecondaryRenderersAsync(group, renderers, commandPipelineService);
                                    }
                                    else if (renderers.Count() == 1)
                                    {
                                        // With one renderer, the group is adopted on it before
                                        // deciding on a backup.
                                        await UpdatePrimaryRendererAsync(group, renderers, commandPipelineService);

                                        // Looks up the renderer's device as an intercom; an
                                        // expansion-panel device yields null here.
                                        var intercom = dataService.Data.Intercoms.GetIntercom(renderers.First().DeviceId);
                                        //need to check if we need a second renderer
                                        //if the destination is an intercom and the renderer's device is unknown or a matrix, don't create a second renderer
                                        if (targetDestination.IsIntercom &&
                                            (intercom == null || intercom.Type == (int)PanelTypes.Unused))
                                        {
                                            //don't create another renderer
                                        } //if the destination is an intercom panel (omnistation/expansion panels for intercoms), don't create a second renderer
                                        else if (targetDestination.IsIntercom &&
                                            renderers.First().DeviceId == targetDestination.Node)
                                        {
                                            //don't create another renderer, we're using an internal renderer
                                        }
                                        else if (dataService.Data.UseBackupRenderers == true)
                                        {
                                            // Backup for this group, kept off the primary's
                                            // device.
                                            await CreateSecondaryRendererAsync(group, targetDestination, renderers.First().DeviceId);
                                        }
                                    }
                                    else
                                    {
                                        //there are more than 2 renderers, so don't add anymore
                                        await UpdatePrimaryRendererAsync(group, renderers, commandPipelineService);

                                    }
                                }
                            }
                        }
                    }
                    // Refreshes budgets after each group, whatever happened to its destinations,
                    // so later placements see current values.
                    await CaculateRenderBudgetsAsync();
                }
            }
        }

        /// <summary>
        /// Adopts the group on the first renderer only, via an Adopt command, when its Group list
        /// does not already hold the group id.
        /// </summary>
        private async Task UpdatePrimaryRendererAsync(Group group, IEnumerable<Renderer> renderers, CommandPipelineService commandPipelineService)
        {
            var renderer = renderers.First();
            // create the groups list for the renderer if it doesn't already exist
            if (renderer.CuList.ContainsKey(RendererCUTypes.Group) == false)
            {
                // Adds an empty Group list locally so the lookup below cannot fail on a missing
                // key.
                renderer.CuList.Add(RendererCUTypes.Group, new List<string>());
            }

            // An empty group id is never adopted, and an id already listed sends no command.
            if (string.IsNullOrEmpty(group.Id) == false && !renderer.CuList[RendererCUTypes.Group].Contains(group.Id))
            {
                // The Adopt command carries the kind name and id; the local list is not edited
                // here.
                await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Renderer(renderer.Id).Adopt(nameof(Group), group.Id), this);
            }
        }

        /// <summary>
        /// Like the single-renderer variant, but every renderer in the set adopts the group when
        /// missing.
        /// </summary>
        private async Task UpdatePrimaryAndSecondaryRenderersAsync(Group group, IEnumerable<Renderer> renderers, CommandPipelineService commandPipelineService)
        {
            foreach (var renderer in renderers)
            {
                // create the groups list for the renderer if it doesn't already exist
                if (renderer.CuList.ContainsKey(RendererCUTypes.Group) == false)
                {
                    // Creates the Group list locally so the Contains check has something to read.
                    renderer.CuList.Add(RendererCUTypes.Group, new List<string>());
                }

                // if the group doesn't already exist in this list, then add it
                // most of the renderers will already have the group in their cu lists
                if (string.IsNullOrEmpty(group.Id) == false && !renderer.CuList[RendererCUTypes.Group].Contains(group.Id))
                {
                    // Sends an Adopt per renderer still missing the group.
                    await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Renderer(renderer.Id).Adopt(nameof(Group), group.Id), this);
                }
            }
        }

        /// <summary>
        /// Allocates a primary renderer serving the group for this destination, and a backup on
        /// another device under the same conditions as destination-only renderers.
        /// </summary>
        private async Task CreatePrimaryAndSecondaryRenderersAsync(Group group, Destination targetDestination)
        {
            // allocate the renderer
            if (targetDestination != null)
            {
                // The group id becomes the first CU in the new renderer's CuList, which also
                // enables zone filtering for the group.
                var renderer = await AllocateRendererAsync(RendererCUTypes.Group, group.Id, targetDestination);
                // No backup for intercom destinations, when the primary got no device, or when
                // UseBackupRenderers is off.
                if (renderer != null && string.IsNullOrEmpty(renderer.DeviceId) == false && targetDestination.IsIntercom == false && dataService.Data.UseBackupRenderers == true)
                {
                    //only create a secondary (backup) renderer if the primary is on an expansion panel or a router
                    var secondary = await AllocateRendererAsync(RendererCUTypes.Group, group.Id, targetDestination, [renderer.DeviceId]);
                    if (secondary == null)
                    {
                        var allowedPanels = GetAllowedPanels(null);
                        var len = allowedPanels.Count();
                    }
                }
            }
        }

        /// <summary>
        /// Adds a backup serving the group, excluding the device that hosts the existing renderer.
        /// </summary>
        private async Task CreateSecondaryRendererAsync(Group group, Destination targetDestination, string primaryDeviceId)
        {
            if (targetDestination != null)
            {
                // Null means no other allowed, zone-permitted device was found.
                var secondary = await AllocateRendererAsync(RendererCUTypes.Group, group.Id, targetDestination, [primaryDeviceId]);
                if (secondary == null)
                {
                    var allowedPanels = GetAllowedPanels(null);
                    var len = allowedPanels.Count();
                }
            }
        }

        /// <summary>
        /// Mirrors the group generator for IFBs: channel check, primary and backup creation,
        /// adoption of the IFB on existing renderers, and a budget refresh after each IFB.
        /// </summary>
        private async Task GenerateIfbRenderersAsync()
        {
            // A null or empty result skips the whole pass, including the budget refresh.
            var ifbs = dataService.Data.Ifbs.GetRenderableIfbs();
            if (ifbs != null && ifbs.Any())
            {
                foreach (var ifb in ifbs)
                {
                    // IFBs without an id or destinations are skipped.
                    if (string.IsNullOrEmpty(ifb.Id) == false && ifb.Destinations != null && ifb.Destinations.Count > 0)
                    {
                        // ToList snapshots the destination ids before commands run.
                        foreach (var destinationId in ifb.Destinations.ToList())
                        {
                            //see if another group with the same destination already has renderers
                            var targetDestination = dataService.Data.Destinations.GetDestination(destinationId);
                            // Unresolvable destination ids are skipped.
                            if (targetDestination != null)
                            {
                                // True when any renderer already lists this destination.
                                var renderersExist = dataService.Data.Renderers.Any(x => x.Destinations != null && x.Destinations.Contains(targetDestination.Id));
                                // Channel assignment runs only when the destination lacks a
                                // channel or any renderer.
                                if (targetDestination.Channel == null || renderersExist == false)
                                {
                                    await FindNextChannelNumberAsync(targetDestination);
                                }

                                // Existing renderers for this destination decide between create,
                                // adopt on both, or adopt and maybe back up.
                                var renderers = dataService.Data.Renderers.GetRendererByDestination(destinationId);
                                // if there are no renderers then this destination needs a renderer pair
                                if (renderers.Any() == false)
                                {
                                    // First renderer for this destination starts with the IFB in
                                    // its CuList.
                                    await CreatePrimaryAndSecondaryRenderersAsync(ifb, targetDestination);
                                }
                                else
                                {
                                    //there are 2 or more renderers pointing to this group, so this group already has renderers generated
                                    var commandPipelineService = provider.GetRequiredService<CommandPipelineService>();

                                    // A pair exists; both adopt the IFB if missing.
                                    if (renderers.Count() == 2)
                                    {
                                        await UpdatePrimaryAndSecondaryRenderersAsync(ifb, renderers, commandPipelineService);
                                    }
                                    else if (renderers.Count() == 1)
                                    {
                                        // Single renderer adopts the IFB before the backup
                                        // decision below.
                                        await UpdatePrimaryRendererAsync(ifb, renderers, commandPipelineService);

                                        // Null when the renderer is on an expansion panel or its
                                        // device is not a known intercom.
                                        var intercom = dataService.Data.Intercoms.GetIntercom(renderers.First().DeviceId);
                                        //need to check if we need a second renderer
                                        //if the destination is an intercom and the renderer's device is unknown or a matrix, don't create a second renderer
                                        if (targetDestination.IsIntercom &&
                                            (intercom == null || intercom.Type == (int)PanelTypes.Unused))
                                        {
                                            //don't create another renderer
                                        } //if the destination is an intercom panel (omnistation/expansion panels for intercoms), don't create a second renderer
                                        else if (targetDestination.IsIntercom &&
                                            renderers.First().DeviceId == targetDestination.Node)
                                        {
                                            //don't create another renderer, we're using an internal renderer
                                        }
                                        else if (dataService.Data.UseBackupRenderers == true)
                                        {
                                            // Backup for this IFB on a device other than the
                                            // primary's.
                                            await CreateSecondaryRendererAsync(ifb, targetDestination, renderers.First().DeviceId);
                                        }
                                    }
                                    else
                                    {
                                        //there are more than 2 renderers, so don't add anymore
                                        await UpdatePrimaryRendererAsync(ifb, renderers, commandPipelineService);

                                    }
                                }
                            }
                        }
                    }
                    // Budgets are refreshed once per IFB processed.
                    await CaculateRenderBudgetsAsync();
                }
            }
        }


        /// <summary>
        /// Adopts the IFB on the first renderer only, when its Ifb list does not already contain
        /// the id.
        /// </summary>
        private async Task UpdatePrimaryRendererAsync(Ifb Ifb, IEnumerable<Renderer> renderers, CommandPipelineService commandPipelineService)
        {
            var renderer = renderers.First();
            // create the groups list for the renderer if it doesn't already exist
            if (renderer.CuList.ContainsKey(RendererCUTypes.Ifb) == false)
            {
                // Adds an empty Ifb list locally so the lookup below never misses the key.
                renderer.CuList.Add(RendererCUTypes.Ifb, new List<string>());
            }

            // Empty ids and ids already present send no command.
            if (string.IsNullOrEmpty(Ifb.Id) == false && !renderer.CuList[RendererCUTypes.Ifb].Contains(Ifb.Id))
            {
                // The kind name is passed as the literal "Ifb" together with the id.
                await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Renderer(renderer.Id).Adopt("Ifb", Ifb.Id), this);
            }
        }

        /// <summary>
        /// Every renderer in the set adopts the IFB when it is not already listed.
        /// </summary>
        private async Task UpdatePrimaryAndSecondaryRenderersAsync(Ifb Ifb, IEnumerable<Renderer> renderers, CommandPipelineService commandPipelineService)
        {
            foreach (var renderer in renderers)
            {
                // create the groups list for the renderer if it doesn't already exist
                if (renderer.CuList.ContainsKey(RendererCUTypes.Ifb) == false)
                {
                    // Creates the Ifb list locally before the Contains check.
                    renderer.CuList.Add(RendererCUTypes.Ifb, new List<string>());
                }

                // if the group doesn't already exist in this list, then add it
                // most of the renderers will already have the group in their cu lists
                if (string.IsNullOrEmpty(Ifb.Id) == false && !renderer.CuList[RendererCUTypes.Ifb].Contains(Ifb.Id))
                {
                    // One Adopt command per renderer that lacks the IFB.
                    await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Renderer(renderer.Id).Adopt("Ifb", Ifb.Id), this);
                }
            }
        }

        /// <summary>
        /// Allocates a primary serving the IFB and, under the usual backup conditions, a second one
        /// on another device.
        /// </summary>
        private async Task CreatePrimaryAndSecondaryRenderersAsync(Ifb Ifb, Destination targetDestination)
        {
            // allocate the renderer
            if (targetDestination != null)
            {
                // The IFB id seeds the CuList and drives zone filtering during device choice.
                var renderer = await AllocateRendererAsync(RendererCUTypes.Ifb, Ifb.Id, targetDestination);
                // Backup only for non-intercom destinations with UseBackupRenderers set and a
                // primary placed on a device.
                if (renderer != null && string.IsNullOrEmpty(renderer.DeviceId) == false && targetDestination.IsIntercom == false && dataService.Data.UseBackupRenderers == true)
                {
                    //only create a secondary (backup) renderer if the primary is on an expansion panel or a router
                    var secondary = await AllocateRendererAsync(RendererCUTypes.Ifb, Ifb.Id, targetDestination, [renderer.DeviceId]);
                    if (secondary == null)
                    {
                        var allowedPanels = GetAllowedPanels(null);
                        var len = allowedPanels.Count();
                    }
                }
            }
        }

        /// <summary>
        /// Adds an IFB backup renderer on a device other than primaryDeviceId.
        /// </summary>
        private async Task CreateSecondaryRendererAsync(Ifb Ifb, Destination targetDestination, string primaryDeviceId)
        {
            if (targetDestination != null)
            {
                // A null result leaves the IFB's destination with one renderer.
                var secondary = await AllocateRendererAsync(RendererCUTypes.Ifb, Ifb.Id, targetDestination, [primaryDeviceId]);
                if (secondary == null)
                {
                    var allowedPanels = GetAllowedPanels(null);
                    var len = allowedPanels.Count();
                }
            }
        }


        /// <summary>
        /// Mirrors the group generator for party lines, with adoption under the PartyLine kind and
        /// a budget refresh after each party line.
        /// </summary>
        private async Task GeneratePartyLineRenderersAsync()
        {
            // A null or empty result skips the pass entirely.
            var partyLines = dataService.Data.PartyLines.GetRenderablePartyLines();
            if (partyLines != null && partyLines.Any())
            {
                foreach (var partyline in partyLines)
                {
                    // Party lines without an id or destinations are skipped.
                    if (string.IsNullOrEmpty(partyline.Id) == false && partyline.Destinations != null && partyline.Destinations.Count > 0)
                    {
                        // ToList snapshots the destination ids before commands run.
                        foreach (var destinationId in partyline.Destinations.ToList())
                        {
                            //see if another group with the same destination already has renderers
                            var targetDestination = dataService.Data.Destinations.GetDestination(destinationId);
                            // Unresolvable destinations are skipped.
                            if (targetDestination != null)
                            {
                                // True when any renderer already lists this destination.
                                var renderersExist = dataService.Data.Renderers.Any(x => x.Destinations != null && x.Destinations.Contains(targetDestination.Id));
                                // Channel assignment runs only when the destination has no channel
                                // or no renderer.
                                if (targetDestination.Channel == null || renderersExist == false)
                                {
                                    await FindNextChannelNumberAsync(targetDestination);
                                }

                                // The count of renderers found chooses between create, adopt on
                                // both, or adopt plus possible backup.
                                var renderers = dataService.Data.Renderers.GetRendererByDestination(destinationId);
                                // if there are no renderers then this destination needs a renderer pair
                                if (renderers.Any() == false)
                                {
                                    // First renderer for this destination, seeded with the party
                                    // line.
                                    await CreatePrimaryAndSecondaryRenderersAsync(partyline, targetDestination);
                                }
                                else
                                {
                                    //there are 2 or more renderers pointing to this partyline, so this partyline already has renderers generated
                                    var commandPipelineService = provider.GetRequiredService<CommandPipelineService>();

                                    // A pair exists; each adopts the party line if missing.
                                    if (renderers.Count() == 2)
                                    {
                                        await UpdatePrimaryAndSecondaryRenderersAsync(partyline, renderers, commandPipelineService);
                                    }
                                    else if (renderers.Count() == 1)
                                    {
                                        // The single renderer adopts the party line before the
                                        // backup decision.
                                        await UpdatePrimaryRendererAsync(partyline, renderers, commandPipelineService);

                                        // Null when the renderer's device is not a known intercom.
                                        var intercom = dataService.Data.Intercoms.GetIntercom(renderers.First().DeviceId);
                                        //need to check if we need a second renderer
                                        //if the destination is an intercom and the renderer's device is unknown or a matrix, don't create a second renderer
                                        if (targetDestination.IsIntercom &&
                                            (intercom == null || intercom.Type == (int)PanelTypes.Unused))
                                        {
                                            //don't create another renderer
                                        } //if the destination is an intercom panel (omnistation/expansion panels for intercoms), don't create a second renderer
                                        else if (targetDestination.IsIntercom &&
                                            renderers.First().DeviceId == targetDestination.Node)
                                        {
                                            //don't create another renderer, we're using an internal renderer
                                        }
                                        else if (dataService.Data.UseBackupRenderers == true)
                                        {
                                            // Backup for this party line on a device other than
                                            // the primary's.
                                            await CreateSecondaryRendererAsync(partyline, targetDestination, renderers.First().DeviceId);
                                        }
                                    }
                                    else
                                    {
                                        //there are more than 2 renderers, so don't add anymore
                                        await UpdatePrimaryRendererAsync(partyline, renderers, commandPipelineService);

                                    }
                                }
                            }
                        }
                    }
                    // Budgets are refreshed after each party line.
                    await CaculateRenderBudgetsAsync();
                }
            }
        }


        /// <summary>
        /// Adopts the party line on the first renderer only, when its PartyLine list lacks the id.
        /// </summary>
        private async Task UpdatePrimaryRendererAsync(PartyLine PartyLine, IEnumerable<Renderer> renderers, CommandPipelineService commandPipelineService)
        {
            var renderer = renderers.First();
            // create the groups list for the renderer if it doesn't already exist
            if (renderer.CuList.ContainsKey(RendererCUTypes.PartyLine) == false)
            {
                // Adds an empty PartyLine list locally so the lookup below never misses.
                renderer.CuList.Add(RendererCUTypes.PartyLine, new List<string>());
            }

            // Empty ids and ids already present send no command.
            if (string.IsNullOrEmpty(PartyLine.Id) == false && !renderer.CuList[RendererCUTypes.PartyLine].Contains(PartyLine.Id))
            {
                // Adopt carries the PartyLine kind name and the party line id.
                await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Renderer(renderer.Id).Adopt(nameof(PartyLine), PartyLine.Id), this);
            }
        }

        /// <summary>
        /// Every renderer in the set adopts the party line when it is not already listed.
        /// </summary>
        private async Task UpdatePrimaryAndSecondaryRenderersAsync(PartyLine PartyLine, IEnumerable<Renderer> renderers, CommandPipelineService commandPipelineService)
        {
            foreach (var renderer in renderers)
            {
                // create the groups list for the renderer if it doesn't already exist
                if (renderer.CuList.ContainsKey(RendererCUTypes.PartyLine) == false)
                {
                    // Creates the PartyLine list locally before the Contains check.
                    renderer.CuList.Add(RendererCUTypes.PartyLine, new List<string>());
                }

                // if the group doesn't already exist in this list, then add it
                // most of the renderers will already have the group in their cu lists
                if (string.IsNullOrEmpty(PartyLine.Id) == false && !renderer.CuList[RendererCUTypes.PartyLine].Contains(PartyLine.Id))
                {
                    // One Adopt command per renderer that lacks the party line.
                    await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Renderer(renderer.Id).Adopt(nameof(PartyLine), PartyLine.Id), this);
                }
            }
        }

        /// <summary>
        /// Allocates a primary serving the party line and, under the usual backup conditions, a
        /// backup on another device.
        /// </summary>
        private async Task CreatePrimaryAndSecondaryRenderersAsync(PartyLine PartyLine, Destination targetDestination)
        {
            // allocate the renderer
            if (targetDestination != null)
            {
                // The party line id seeds CuList and is used for zone filtering.
                var renderer = await AllocateRendererAsync(RendererCUTypes.PartyLine, PartyLine.Id, targetDestination);
                // No backup for intercom destinations, unplaced primaries, or when
                // UseBackupRenderers is off.
                if (renderer != null && string.IsNullOrEmpty(renderer.DeviceId) == false && targetDestination.IsIntercom == false && dataService.Data.UseBackupRenderers == true)
                {
                    //only create a secondary (backup) renderer if the primary is on an expansion panel or a router
                    var secondary = await AllocateRendererAsync(RendererCUTypes.PartyLine, PartyLine.Id, targetDestination, [renderer.DeviceId]);
                    if (secondary == null)
                    {
                        var allowedPanels = GetAllowedPanels(null);
                        var len = allowedPanels.Count();
                    }
                }
            }
        }

        /// <summary>
        /// Adds a party line backup renderer on a device other than primaryDeviceId.
        /// </summary>
        private async Task CreateSecondaryRendererAsync(PartyLine PartyLine, Destination targetDestination, string primaryDeviceId)
        {
            if (targetDestination != null)
            {
                // Null when no other allowed device qualifies.
                var secondary = await AllocateRendererAsync(RendererCUTypes.PartyLine, PartyLine.Id, targetDestination, [primaryDeviceId]);
                if (secondary == null)
                {
                    var allowedPanels = GetAllowedPanels(null);
                    var len = allowedPanels.Count();
                }
            }
        }

        /// <summary>
        /// Go through an remove renderers that aren't being used
        /// </summary>
        private async Task RemoveUnusedRenderersAsync()
        {
            // Renderers collected here are removed only after the scan, together with any
            // temporary destinations they point to.
            List<Renderer> surplusRenderers = new List<Renderer>();
            // One pipeline instance serves all release and remove commands in this pass.
            var commandPipelineService = provider.GetRequiredService<CommandPipelineService>();
            var renderers = dataService.Data.Renderers;
            // With no renderers the method does nothing.
            if (renderers != null && renderers.Any())
            {
                // A renderer becomes surplus when it has no destinations, when a non-SAP renderer
                // has no CuList or no non-empty CU lists, or when a SAP-enabled renderer is left
                // without destinations.
                foreach (Renderer renderer in renderers)
                {
                    // A renderer with no destinations at all is surplus regardless of its SAP
                    // flag.
                    if (renderer.Destinations != null && renderer.Destinations.Count > 0)
                    {
                        // Only non-SAP renderers with a CuList get their CUs checked and released;
                        // SAP-enabled ones fall through to the destination clean-up below.
                        if (renderer.CuList != null && renderer.SapEnabled == false)
                        {
                            // ToArray copies the entries so release commands can change CuList
                            // without disturbing this loop.
                            var cuTypes = renderer.CuList.ToArray();

                            foreach (var cuType in cuTypes)
                            {
                                // Ids are copied as well, for the same reason.
                                var ids = cuType.Value.ToArray();
                                foreach(var id in ids)
                                {
                                    // Destination-type entries match no case and are never
                                    // released here.
                                    switch (cuType.Key)
                                    {
                                        // groups
                                        case RendererCUTypes.Group:
                                            // Releases the group when it is gone or no longer
                                            // shares a destination with this renderer.
                                            await RemoveUnusedGroupRenderers(commandPipelineService, renderer, id);
                                            break;

                                        // party line
                                        case RendererCUTypes.PartyLine:
                                            await RemoveUnusedPartyLineRenderers(commandPipelineService, renderer, id);
                                            break;

                                        // IFB
                                        case RendererCUTypes.Ifb:
                                            await RemoveUnusedIfbRenderers(commandPipelineService, renderer, id);
                                            break;

                                        // virtual ports
                                        case RendererCUTypes.VirtualPort:
                                            await RemoveUnusedVirtualPortRenderers(commandPipelineService, renderer, id);
                                            break;
                                    }
                                }
                            }
                        }
                        else if (renderer.SapEnabled == false)
                        {
                            // A non-SAP renderer with a null CuList serves nothing and is queued
                            // for removal.
                            surplusRenderers.Add(renderer);
                            continue;
                        }
                    }
                    else
                    {
                        // No destinations means nothing to render to.
                        surplusRenderers.Add(renderer);
                        continue;
                    }

                    // Non-SAP renderers are surplus once every CU list is empty, as read from
                    // CuList after the releases above.
                    if (renderer.SapEnabled == false)
                    {
                        // Set as soon as any CU type still has at least one id.
                        bool hasCus = false;
                        if (renderer.CuList != null)
                        {
                            foreach (var cu in renderer.CuList)
                            {
                                if (cu.Value.Count > 0)
                                {
                                    hasCus = true;
                                    break;
                                }
                            }
                            //if not anything in cu list, add it to surplus
                            if (hasCus == false)
                            {
                                // Only reached for a non-null CuList; for example, a CuList
                                // holding Group [] and Ifb [] counts as empty.
                                surplusRenderers.Add(renderer);
                            }
                        }
                    }
                    else //this is a dynamic renderer
                    {
                        //remove any destinations not valid anymore
                        renderer.Destinations.RemoveAll(x => dataService.Data.Destinations.GetDestination(x) == null);
                        
                        // ToList copies the destination ids because entries may be removed inside
                        // the loop.
                        foreach (var destId in renderer.Destinations.ToList())
                        {
                            //check to see if the dynamic renderer needs to be sap enabled
                            var dest = dataService.Data.Destinations.GetDestination(destId);
                            if (dest != null)
                            {
                                // This branch is for SAP-enabled renderers, so the test reduces to
                                // the destination having lost its SAP flag.
                                if (renderer.SapEnabled && dest.SapEnabled == false)
                                {
                                    // A destination that lost SAP is dropped only from renderers
                                    // that serve no CU; renderers with CUs keep it.
                                    if (renderer.CuList == null || renderer.CuList.Count == 0)
                                    {
                                        renderer.Destinations.Remove(destId);
                                    }
                                }
                            }
                        }
                        // A SAP-enabled renderer left without destinations is removed.
                        if (renderer.Destinations.Count == 0)
                        {
                            surplusRenderers.Add(renderer);
                        }
                    }
                }
            }

            // remove the surplus renderers
            if (surplusRenderers.Count > 0)
            {
                // Each surplus renderer's temporary destinations are removed first, then the
                // renderer itself.
                foreach (var renderer in surplusRenderers)
                {
                    //if the renderer has destinations created for it, those should
                    //get removed too
                    foreach(var destId in renderer.Destinations ?? new List<string>())
                    {
                        // Destination ids that no longer resolve are skipped.
                        var destination = dataService.Data.Destinations.GetDestination(destId);
                        if (destination != null)
                        {
                            // Only destinations flagged IsTemp are removed; regular destinations
                            // outlive the renderer.
                            if(destination.IsTemp == true)
                            {
                                await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Destination(destId).Remove(), this);
                            }
                        }
                    }

                    // Removal is sent even when the renderer listed no destinations.
                    await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Renderer(renderer.Id).Remove(), this);
                }
            }
        }


        /// <summary>
        /// Releases the virtual port from the renderer when the port no longer exists, has no
        /// destination, or its destination is not among the renderer's destinations.
        /// </summary>
        private async Task RemoveUnusedVirtualPortRenderers(CommandPipelineService commandPipelineService, Renderer renderer, string cu)
        {
            var vp = dataService.Data.VirtualPorts.GetVirtualPort(cu);
            if (vp != null)
            {
                if (vp.Destination != null)
                {
                    // A single destination id is compared, so the port stays only if that exact id
                    // is listed.
                    var found = renderer.Destinations.Contains(vp.Destination);
                    if (found == false)
                    {
                        await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Renderer(renderer.Id).Release(nameof(VirtualPort), cu), this);
                    }
                }
                else
                {
                    // A port without a destination cannot be served by any renderer and is
                    // released.
                    await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Renderer(renderer.Id).Release(nameof(VirtualPort), cu), this);
                }
            }
            else
            {
                // Unknown port id: released so the stale reference leaves the renderer.
                await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Renderer(renderer.Id).Release(nameof(VirtualPort), cu), this);
            }
        }

        /// <summary>
        /// Releases the IFB from the renderer when the IFB is gone, has no destinations, or shares
        /// none with the renderer.
        /// </summary>
        private async Task RemoveUnusedIfbRenderers(CommandPipelineService commandPipelineService, Renderer renderer, string cu)
        {
            var ifb = dataService.Data.Ifbs.GetIfb(cu);
            if (ifb != null)
            {
                if (ifb.Destinations != null && ifb.Destinations.Count > 0)
                {
                    // Overlap test: renderer [d1, d2] and IFB [d2, d5] intersect on d2, so the IFB
                    // stays; with IFB [d5] it is released.
                    var found = renderer.Destinations.Select(x => x).Intersect(ifb.Destinations).Any();
                    if (found == false)
                    {
                        await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Renderer(renderer.Id).Release(nameof(Ifb), cu), this);
                    }
                }
                else
                {
                    // An IFB with a null or empty destination list is released.
                    await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Renderer(renderer.Id).Release(nameof(Ifb), cu), this);
                }

            }
            else
            {
                // Unknown IFB id: released.
                await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Renderer(renderer.Id).Release(nameof(Ifb), cu), this);
            }
        }

        /// <summary>
        /// Releases the party line when it is gone, has no destinations, or shares none with the
        /// renderer.
        /// </summary>
        private async Task RemoveUnusedPartyLineRenderers(CommandPipelineService commandPipelineService, Renderer renderer, string cu)
        {
            var pl = dataService.Data.PartyLines.GetPartyLine(cu);
            if (pl != null)
            {
                if (pl.Destinations != null && pl.Destinations.Count > 0)
                {
                    // Any single shared destination id keeps the party line on the renderer.
                    var found = renderer.Destinations.Select(x => x).Intersect(pl.Destinations).Any();
                    if (found == false)
                    {
                        await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Renderer(renderer.Id).Release(nameof(PartyLine), cu), this);
                    }
                }
                else
                {
                     // A party line with no destinations is released.
                     await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Renderer(renderer.Id).Release(nameof(PartyLine), cu), this);
                }
            }
            else
            {
                // Unknown party line id: released.
                await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Renderer(renderer.Id).Release(nameof(PartyLine), cu), this);
            }
        }

        /// <summary>
        /// Releases the group when it is gone, has no destinations, or shares none with the
        /// renderer.
        /// </summary>
        private async Task RemoveUnusedGroupRenderers(CommandPipelineService commandPipelineService, Renderer renderer, string cu)
        {
            var group = dataService.Data.Groups.GetGroup(cu);
            if (group != null)
            {
                if (group.Destinations != null && group.Destinations.Count > 0)
                {
                    // Any single shared destination id keeps the group on the renderer.
                    var found = renderer.Destinations.Select(x => x).Intersect(group.Destinations).Any();
                    if (found == false)
                    {
                        await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Renderer(renderer.Id).Release(nameof(Group), cu), this);
                    }
                }
                else
                {
                    // A group with no destinations is released.
                    await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Renderer(renderer.Id).Release(nameof(Group), cu), this);
                }
            }
            else
            {
                // Unknown group id: released.
                await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Renderer(renderer.Id).Release(nameof(Group), cu), this);
            }
        }

        /// <summary>
        /// Same flow as the other generators, for virtual ports, each of which has a single
        /// Destination rather than a list.
        /// </summary>
        private async Task GenerateVirtualPortRenderersAsync()
        {

            // A null or empty result skips the pass, including the budget refresh.
            var ports = dataService.Data.VirtualPorts.GetRenderableVirtualPorts();
            if (ports != null && ports.Any())
            {
                // ToList snapshots the ports before commands run.
                foreach (var vp in ports.ToList())
                {
                    // Ports without an id or destination are skipped, but budgets are still
                    // refreshed for that iteration.
                    if (string.IsNullOrEmpty(vp.Id) == false && vp.Destination != null)
                    {
                        string destinationId = vp.Destination;

                        //see if another group with the same destination already has renderers
                        var targetDestination = dataService.Data.Destinations.GetDestination(destinationId);
                        // An unresolvable destination leaves the port without renderers this pass.
                        if (targetDestination != null)
                        {
                            // True when any renderer already lists the port's destination.
                            var renderersExist = dataService.Data.Renderers.Any(x => x.Destinations != null && x.Destinations.Contains(targetDestination.Id));
                            // Channel assignment runs only when the destination lacks a channel or
                            // any renderer.
                            if (targetDestination.Channel == null || renderersExist == false)
                            {
                                await FindNextChannelNumberAsync(targetDestination);
                            }

                            // The renderer count decides between create, adopt on both, or adopt
                            // plus possible backup.
                            var renderers = dataService.Data.Renderers.GetRendererByDestination(destinationId);
                            // if there are no renderers then this destination needs a renderer pair
                            if (renderers.Any() == false)
                            {
                                // First renderer for this destination, seeded with the virtual
                                // port.
                                await CreatePrimaryAndSecondaryRenderersAsync(vp, targetDestination);
                            }
                            else
                            {
                                //there are 2 or more renderers pointing to this vp, so this vp already has renderers generated
                                var commandPipelineService = provider.GetRequiredService<CommandPipelineService>();

                                // A pair exists; each adopts the port if missing.
                                if (renderers.Count() == 2)
                                {
                                    await UpdatePrimaryAndSecondaryRenderersAsync(vp, renderers, commandPipelineService);
                                }
                                else if (renderers.Count() == 1)
                                {
                                    // The single renderer adopts the port before the backup
                                    // decision.
                                    await UpdatePrimaryRendererAsync(vp, renderers, commandPipelineService);

                                    // Null when the renderer's device is not a known intercom.
                                    var intercom = dataService.Data.Intercoms.GetIntercom(renderers.First().DeviceId);
                                    //need to check if we need a second renderer
                                    //if the destination is an intercom and the renderer's device is unknown or a matrix, don't create a second renderer
                                    if (targetDestination.IsIntercom &&
                                        (intercom == null || intercom.Type == (int)PanelTypes.Unused))
                                    {
                                        //don't create another renderer
                                    } //if the destination is an intercom panel (omnistation/expansion panels for intercoms), don't create a second renderer
                                    else if (targetDestination.IsIntercom &&
                                        renderers.First().DeviceId == targetDestination.Node)
                                    {
                                        //don't create another renderer, we're using an internal renderer
                                    }
                                    else if (dataService.Data.UseBackupRenderers == true)
                                    {
                                        // Backup for this port on a device other than the
                                        // primary's.
                                        await CreateSecondaryRendererAsync(vp, targetDestination, renderers.First().DeviceId);
                                    }
                                }
                                else
                                {
                                    //there are more than 2 renderers, so don't add anymore
                                    await UpdatePrimaryRendererAsync(vp, renderers, commandPipelineService);

                                }
                            }
                        }
                    }
                    // Budgets are refreshed after each port.
                    await CaculateRenderBudgetsAsync();
                }
            }
        }


        /// <summary>
        /// Adopts the virtual port on the first renderer only, when its VirtualPort list lacks the
        /// id.
        /// </summary>
        private async Task UpdatePrimaryRendererAsync(VirtualPort VirtualPort, IEnumerable<Renderer> renderers, CommandPipelineService commandPipelineService)
        {
            var renderer = renderers.First();
            // create the groups list for the renderer if it doesn't already exist
            if (renderer.CuList.ContainsKey(RendererCUTypes.VirtualPort) == false)
            {
                // Adds an empty VirtualPort list locally so the lookup below never misses.
                renderer.CuList.Add(RendererCUTypes.VirtualPort, new List<string>());
            }

            // Empty ids and ids already present send no command.
            if (string.IsNullOrEmpty(VirtualPort.Id) == false && !renderer.CuList[RendererCUTypes.VirtualPort].Contains(VirtualPort.Id))
            {
                // Adopt carries the VirtualPort kind name and the port id.
                await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Renderer(renderer.Id).Adopt(nameof(VirtualPort), VirtualPort.Id), this);
            }
        }

        /// <summary>
        /// Every renderer in the set adopts the port when it is not already listed.
        /// </summary>
        private async Task UpdatePrimaryAndSecondaryRenderersAsync(VirtualPort VirtualPort, IEnumerable<Renderer> renderers, CommandPipelineService commandPipelineService)
        {
            foreach (var renderer in renderers)
            {
                // create the groups list for the renderer if it doesn't already exist
                if (renderer.CuList.ContainsKey(RendererCUTypes.VirtualPort) == false)
                {
                    // Creates the VirtualPort list locally before the Contains check.
                    renderer.CuList.Add(RendererCUTypes.VirtualPort, new List<string>());
                }

                // if the group doesn't already exist in this list, then add it
                // most of the renderers will already have the group in their cu lists
                if (string.IsNullOrEmpty(VirtualPort.Id) == false && !renderer.CuList[RendererCUTypes.VirtualPort].Contains(VirtualPort.Id))
                {
                    // One Adopt command per renderer lacking the port.
                    await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Renderer(renderer.Id).Adopt(nameof(VirtualPort), VirtualPort.Id), this);
                }
            }
        }

        /// <summary>
        /// Allocates a primary serving the virtual port and, under the usual backup conditions, a
        /// backup on another device.
        /// </summary>
        private async Task CreatePrimaryAndSecondaryRenderersAsync(VirtualPort VirtualPort, Destination targetDestination)
        {
            // allocate the renderer
            if (targetDestination != null)
            {
                // The port id seeds CuList and drives zone filtering for device choice.
                var renderer = await AllocateRendererAsync(RendererCUTypes.VirtualPort, VirtualPort.Id, targetDestination);
                // No backup for intercom destinations, unplaced primaries, or when
                // UseBackupRenderers is off.
                if (renderer != null && string.IsNullOrEmpty(renderer.DeviceId) == false && targetDestination.IsIntercom == false && dataService.Data.UseBackupRenderers == true)
                {
                    //only create a secondary (backup) renderer if the primary is on an expansion panel or a router
                    var secondary = await AllocateRendererAsync(RendererCUTypes.VirtualPort, VirtualPort.Id, targetDestination, [renderer.DeviceId]);
                    if (secondary == null)
                    {
                        var allowedPanels = GetAllowedPanels(null);
                        var len = allowedPanels.Count();
                    }
                }
            }
        }

        /// <summary>
        /// Adds a virtual port backup renderer on a device other than primaryDeviceId.
        /// </summary>
        private async Task CreateSecondaryRendererAsync(VirtualPort VirtualPort, Destination targetDestination, string primaryDeviceId)
        {
            if (targetDestination != null)
            {
                // Null when no other allowed, zone-permitted device qualifies; the port keeps one
                // renderer.
                var secondary = await AllocateRendererAsync(RendererCUTypes.VirtualPort, VirtualPort.Id, targetDestination, [primaryDeviceId]);
                if (secondary == null)
                {
                    var allowedPanels = GetAllowedPanels(null);
                    var len = allowedPanels.Count();
                }
            }
        }
    }
}
