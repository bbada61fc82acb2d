/*
 * Routes renderer commands by operator. Add, update, remove and query go to shared helpers over
 * the renderers collection, while adopt and release edit a renderer's command-unit lists here. A
 * renderer keeps a dictionary from unit type (group, IFB, virtual port, party line) to unit ids,
 * plus a list of destinations. Adopting a unit records it on the renderer and then sends adopt
 * commands back through the command pipeline, so the unit gains each of the renderer's
 * destinations. Adopting a destination does the reverse for every recorded unit. Release only
 * edits the renderer's own lists and sends no commands.
 */
using Infinity.Server.Services.InfinityApi;
using Infinity.Server.Services.Renderers;
using Infinity.Server.Services.Security;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Dtos.Attributes;
using Infinity.Shared.Helpers;

namespace Infinity.Server.Services.CommandPipeline.CommandProcessors;

public class RendererCommandProcessor : ICommandProcessor
{
    /// <summary>
    /// Services come in through the constructor. The pipeline service sends the follow-up adopt and
    /// release commands, with this processor passed alongside each one.
    /// </summary>
    DataService _dataService;
    InfinityApiService _infinityApiService;
    CommandPipelineService _commandPipelineService;
    SecurityService _securityService;
    RendererService _rendererService;
    public RendererCommandProcessor(DataService dataService, InfinityApiService apiService, CommandPipelineService commandPipelineService, SecurityService securityService, RendererService rendererService)
    {
        _dataService = dataService;
        _infinityApiService = apiService;
        _commandPipelineService = commandPipelineService;
        _securityService = securityService;
        _rendererService = rendererService;
    }

    /// <summary>
    /// Reports CommandStrings.Renderer as the command kind this processor handles.
    /// </summary>
    [Ignore]
    public CommandStrings CommandString { get; } = CommandStrings.Renderer;

    public async Task ProcessCommandAsync(ICommand command)
    {
        // Id may be null. The adopt and release handlers treat a null or empty id as nothing to
        // do, and remove treats "*" as every renderer. SCENEID is read for every operator but
        // passed on only to remove and query.
        string? id = command.Id;
        string? sceneId = command.GetParameter<string>("SCENEID");

        // An operator without a case here is ignored.
        switch (command.CommandOperator)
        {
            case CommandOperators.Add:
                await CommandProcessorHelpers.PerformAdd(_dataService.Data.Renderers, command, _commandPipelineService, _dataService, _securityService);
                break;

            case CommandOperators.Update:
                CommandProcessorHelpers.PerformUpdate(_dataService.Data.Renderers, id, command);
                break;

            case CommandOperators.Remove:
                // A remove with id "*" deletes every renderer. Looping over a ToList copy keeps
                // the loop off the live collection that PerformRemove is given. Render budgets are
                // recalculated once after all removals, and the method then returns so the
                // single-id remove below does not also run.
                if (command.Id == "*")
                {
                    foreach (var x in _dataService.Data.Renderers.ToList())
                    {
                        await CommandProcessorHelpers.PerformRemove(_dataService.Data.Renderers, x.Id, sceneId, command, _commandPipelineService, _dataService, _securityService);
                    }
                    await _rendererService.CaculateRenderBudgetsAsync();
                    return;
                }
                await CommandProcessorHelpers.PerformRemove(_dataService.Data.Renderers, id, sceneId, command, _commandPipelineService, _dataService, _securityService);
                break;

            case CommandOperators.Query:
                await CommandProcessorHelpers.PerformQueryAsync(_dataService.Data.Renderers, id, sceneId, _infinityApiService, command.Origin);
                break;


            case CommandOperators.Adopt:
                await HandleAdoptAsync(id, command);
                break;

            case CommandOperators.Release:
                HandleRelease(id, command);
                break;
        }
    }

    /// <summary>
    /// Looks the renderer up by id and, if found, runs each unit-type handler and then the
    /// destination handler. Each handler reads its own parameter, so one command may adopt several
    /// units at once. Destination runs last, so units added by this same command are already in
    /// CuList when the new destination is pushed out to them. A null or empty id, or an unknown
    /// renderer, does nothing.
    /// </summary>
    private async Task HandleAdoptAsync(string id, ICommand command)
    {
        if (!string.IsNullOrEmpty(id))
        {
            Renderer? targetRenderer = _dataService.Data.Renderers.GetRenderer(id);

            if (targetRenderer is not null)
            {
                await HandleAdoptGroupAsync(targetRenderer, command);
                await HandleAdoptIfbAsync(targetRenderer, command);
                await HandleAdoptVirtualPortAsync(targetRenderer, command);
                await HandleAdoptPartyLineAsync(targetRenderer, command);
                await HandleAdoptDestinationAsync(targetRenderer, command);
            }
        }
    }

    /// <summary>
    /// Adds the destination to the renderer once, then walks every unit id under every type in
    /// CuList and sends an adopt command for each unit that lacks it. Example: CuList holds Group
    /// [G1] and Ifb [I1], and the command carries Destination=D3. If G1 lacks D3 and I1 already has
    /// it, one adopt is sent, for G1.
    /// </summary>
    private async Task HandleAdoptDestinationAsync(Renderer renderer, ICommand command)
    {
        string? destinationId = command.GetParameter<string>("Destination");

        if (!string.IsNullOrEmpty(destinationId))
        {
            if (!renderer.Destinations.Contains(destinationId))
            {
                // Add to Renderers destinations list
                renderer.Destinations.Add(destinationId);
            }

            // Add this Command unit to all destination's Command unit list
            foreach (var cuList in renderer.CuList)
            {
                RendererCUTypes cuType = cuList.Key;
                List<string> cus = cuList.Value;

                foreach (var cu in cus)
                {
                    switch (cuType)
                    {
                        case RendererCUTypes.Group:
                            Group? group = _dataService.Data.Groups.GetGroup(cu);

                            // Units whose Destinations list is null are skipped here, whereas the
                            // per-unit handlers below first replace a null list with an empty one.
                            if (group is not null && group.Destinations is not null && !group.Destinations.Contains(destinationId))
                            {
                                await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Adopt(ApiCommandHelpers.Group(ApiCommand.Create(), cu), "Destination", destinationId), this);
                            }
                            break;

                        case RendererCUTypes.PartyLine:
                            PartyLine? partyLine = _dataService.Data.PartyLines.GetPartyLine(cu);

                            if (partyLine is not null && partyLine.Destinations is not null && !partyLine.Destinations.Contains(destinationId))
                            {
                                await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Adopt(ApiCommandHelpers.PartyLine(ApiCommand.Create(), cu), "Destination", destinationId), this);
                            }
                            break;

                        // A virtual port holds a single Destination rather than a list, so any
                        // current one is released before the new destination is adopted.
                        case RendererCUTypes.VirtualPort:
                            VirtualPort? virtualPort = _dataService.Data.VirtualPorts.GetVirtualPort(cu);

                            if (virtualPort is not null && virtualPort.Destination is not null)
                            {
                                await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Release(ApiCommandHelpers.VirtualPort(ApiCommand.Create(), cu), "Destination", virtualPort.Destination), this);
                            }

                            // The adopt is sent after the release, so the last command the port
                            // receives is for destinationId.
                            await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Adopt(ApiCommandHelpers.VirtualPort(ApiCommand.Create(), cu), "Destination", destinationId), this);
                            break;

                        case RendererCUTypes.Ifb:
                            Ifb? ifb = _dataService.Data.Ifbs.GetIfb(cu);

                            if (ifb is not null && ifb.Destinations is not null && !ifb.Destinations.Contains(destinationId))
                            {
                                await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Adopt(ApiCommandHelpers.Ifb(ApiCommand.Create(), cu), "Destination", destinationId), this);
                            }
                            break;

                    }

                }
            }
        }
    }



    /// <summary>
    /// Records groupId under the Group type, creating that list on first use and never adding an id
    /// twice. Then, for each renderer destination the group lacks, it sends an adopt command for
    /// the group. The IFB and party-line handlers below follow the same steps.
    /// </summary>
    private async Task HandleAdoptGroupAsync(Renderer renderer, ICommand command)
    {
        string? groupId = command.GetParameter<string>("Group");

        if (groupId is not null)
        {
            if (!renderer.CuList.ContainsKey(RendererCUTypes.Group))
            {
                // Add a Command unit type
                renderer.CuList.Add(RendererCUTypes.Group, new List<string>());
            }

            if (!renderer.CuList[RendererCUTypes.Group].Contains(groupId))
            {
                // Add the Command unit to the Command unit type list
                renderer.CuList[RendererCUTypes.Group].Add(groupId);
            }

            // Add destinations to the command unit destination list
            if (renderer.CuList.TryGetValue(RendererCUTypes.Group, out var cus) && cus.Count > 0 && renderer.Destinations.Count != 0)
            {
                foreach (var destination in renderer.Destinations)
                {
                    // The group is looked up again on every pass of the loop. A missing group
                    // sends nothing.
                    Group groupToAdopt = _dataService.Data.Groups.GetGroup(groupId);

                    if (groupToAdopt is not null)
                    {
                        // A null Destinations list is replaced with an empty one so Contains can
                        // be called. Example: with renderer destinations [D1, D2] and a group
                        // already on D1, one adopt is sent, for D2.
                        groupToAdopt.Destinations ??= [];

                        if (!groupToAdopt.Destinations.Contains(destination))
                        {
                            await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Adopt(ApiCommandHelpers.Group(ApiCommand.Create(), groupId), "Destination", destination), this);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same steps as the group handler, keyed by the "Ifb" parameter and RendererCUTypes.Ifb.
    /// </summary>
    private async Task HandleAdoptIfbAsync(Renderer renderer, ICommand command)
    {
        string? ifbId = command.GetParameter<string>("Ifb");

        if (ifbId is not null)
        {
            if (!renderer.CuList.ContainsKey(RendererCUTypes.Ifb))
            {
                // Add a Command unit type
                renderer.CuList.Add(RendererCUTypes.Ifb, new List<string>());
            }

            if (!renderer.CuList[RendererCUTypes.Ifb].Contains(ifbId))
            {
                // Add the Command unit to the Command unit type list
                renderer.CuList[RendererCUTypes.Ifb].Add(ifbId);
            }


            // Add destinations to the command unit destination list
            if (renderer.CuList.TryGetValue(RendererCUTypes.Ifb, out var cus) && cus.Count > 0 && renderer.Destinations.Count != 0)
            {
                foreach (var destination in renderer.Destinations)
                {
                    Ifb ifbToAdopt = _dataService.Data.Ifbs.GetIfb(ifbId);

                    if (ifbToAdopt is not null)
                    {
                        ifbToAdopt.Destinations ??= [];

                        if (!ifbToAdopt.Destinations.Contains(destination))
                        {
                            await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Adopt(ApiCommandHelpers.Ifb(ApiCommand.Create(), ifbId), "Destination", destination), this);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same steps as the group handler, keyed by the "PartyLine" parameter and
    /// RendererCUTypes.PartyLine.
    /// </summary>
    private async Task HandleAdoptPartyLineAsync(Renderer renderer, ICommand command)
    {
        string? partyId = command.GetParameter<string>("PartyLine");

        if (partyId is not null)
        {
            if (!renderer.CuList.ContainsKey(RendererCUTypes.PartyLine))
            {
                // Add a Command unit type
                renderer.CuList.Add(RendererCUTypes.PartyLine, new List<string>());
            }

            if (!renderer.CuList[RendererCUTypes.PartyLine].Contains(partyId))
            {
                // Add the Command unit to the Command unit type list
                renderer.CuList[RendererCUTypes.PartyLine].Add(partyId);
            }

            // Add destinations to the command unit destination list
            if (renderer.CuList.TryGetValue(RendererCUTypes.PartyLine, out var cus) && cus.Count > 0 && renderer.Destinations.Count != 0)
            {
                foreach (var destination in renderer.Destinations)
                {
                    PartyLine PartyToAdopt = _dataService.Data.PartyLines.GetPartyLine(partyId);

                    if (PartyToAdopt is not null)
                    {
                        PartyToAdopt.Destinations ??= [];

                        if (!PartyToAdopt.Destinations.Contains(destination))
                        {
                            await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Adopt(ApiCommandHelpers.PartyLine(ApiCommand.Create(), partyId), "Destination", destination), this);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Records the port like the group handler. Because a virtual port carries one Destination,
    /// each renderer destination that differs from it causes the port's current destination, if
    /// set, to be released and the renderer destination to be adopted.
    /// </summary>
    private async Task HandleAdoptVirtualPortAsync(Renderer renderer, ICommand command)
    {
        string? vpId = command.GetParameter<string>("VirtualPort");

        if (vpId is not null)
        {
            if (!renderer.CuList.ContainsKey(RendererCUTypes.VirtualPort))
            {
                // Add a Command unit type
                renderer.CuList.Add(RendererCUTypes.VirtualPort, new List<string>());
            }

            if (!renderer.CuList[RendererCUTypes.VirtualPort].Contains(vpId))
            {
                // Add the Command unit to the Command unit type list
                renderer.CuList[RendererCUTypes.VirtualPort].Add(vpId);
            }

            // Add destinations to the command unit destination list
            if (renderer.CuList.TryGetValue(RendererCUTypes.VirtualPort, out var cus) && cus.Count > 0 && renderer.Destinations.Count != 0)
            {
                foreach (var destination in renderer.Destinations)
                {
                    VirtualPort virtualPortToAdopt = _dataService.Data.VirtualPorts.GetVirtualPort(vpId);

                    // Example: renderer destinations [D1] and a port currently on D0 give a
                    // release of D0, then an adopt of D1. A port already on D1 sends nothing.
                    if (virtualPortToAdopt is not null && virtualPortToAdopt.Destination != destination)
                    {
                        if (virtualPortToAdopt.Destination is not null)
                        {
                            await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Release(ApiCommandHelpers.VirtualPort(ApiCommand.Create(), vpId), "Destination", virtualPortToAdopt.Destination), this);
                        }
                        await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Adopt(ApiCommandHelpers.VirtualPort(ApiCommand.Create(), vpId), "Destination", destination), this);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Release only removes unit ids from the renderer's CuList. It sends no commands, leaves the
    /// units' own destinations and the renderer's destinations unchanged, and has no destination
    /// case. A null or empty id, or an unknown renderer, does nothing.
    /// </summary>
    private void HandleRelease(string id, ICommand command)
    {
        if (!string.IsNullOrEmpty(id))
        {
            Renderer? targetRenderer = _dataService.Data.Renderers.GetRenderer(id);

            if (targetRenderer is not null)
            {
                HandleReleaseGroup(targetRenderer, command);
                HandleReleaseIfb(targetRenderer, command);
                HandleReleaseVirtualPort(targetRenderer, command);
                HandleReleasePartyLine(targetRenderer, command);
            }
        }
    }

    /// <summary>
    /// Removes groupId from the Group list if it is there, and drops the Group key once the list is
    /// empty, so CuList keeps no empty list for a type. Adopt recreates the key when needed. An id
    /// not in the list changes nothing.
    /// </summary>
    private static void HandleReleaseGroup(Renderer renderer, ICommand command)
    {
        string? groupId = command.GetParameter<string>("Group");

        if (groupId is not null)
        {
            if (renderer.CuList.TryGetValue(RendererCUTypes.Group, out var cus) && cus.Contains(groupId))
            {
                renderer.CuList[RendererCUTypes.Group].Remove(groupId);

                if (renderer.CuList[RendererCUTypes.Group].Count == 0)
                {
                    renderer.CuList.Remove(RendererCUTypes.Group);
                }
            }
        }
    }

    /// <summary>
    /// Same removal rule as the group handler, for the "Ifb" parameter.
    /// </summary>
    private static void HandleReleaseIfb(Renderer renderer, ICommand command)
    {
        string? ifbId = command.GetParameter<string>("Ifb");

        if (ifbId is not null)
        {
            if (renderer.CuList.TryGetValue(RendererCUTypes.Ifb, out var cus) && cus.Contains(ifbId))
            {
                renderer.CuList[RendererCUTypes.Ifb].Remove(ifbId);

                if (renderer.CuList[RendererCUTypes.Ifb].Count == 0)
                {
                    renderer.CuList.Remove(RendererCUTypes.Ifb);
                }
            }
        }
    }

    /// <summary>
    /// Same removal rule as the group handler, for the "PartyLine" parameter.
    /// </summary>
    private static void HandleReleasePartyLine(Renderer renderer, ICommand command)
    {
        string? partyId = command.GetParameter<string>("PartyLine");

        if (partyId is not null)
        {
            if (renderer.CuList.TryGetValue(RendererCUTypes.PartyLine, out var cus) && cus.Contains(partyId))
            {
                renderer.CuList[RendererCUTypes.PartyLine].Remove(partyId);

                if (renderer.CuList[RendererCUTypes.PartyLine].Count == 0)
                {
                    renderer.CuList.Remove(RendererCUTypes.PartyLine);
                }
            }
        }
    }

    /// <summary>
    /// Same removal rule as the group handler, for the "VirtualPort" parameter.
    /// </summary>
    private static void HandleReleaseVirtualPort(Renderer renderer, ICommand command)
    {
        string? vpId = command.GetParameter<string>("VirtualPort");

        if (vpId is not null)
        {
            if (renderer.CuList.TryGetValue(RendererCUTypes.VirtualPort, out var cus) && cus.Contains(vpId))
            {
                renderer.CuList[RendererCUTypes.VirtualPort].Remove(vpId);
                if (renderer.CuList[RendererCUTypes.VirtualPort].Count == 0)
                {
                    renderer.CuList.Remove(RendererCUTypes.VirtualPort);
                }
            }
        }
    }
}
