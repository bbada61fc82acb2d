/*
 * Processes group commands. Add, update, remove and query reuse CommandProcessorHelpers over the
 * Groups collection, with extra steps for add, remove, adopt and release. Removing a group also
 * removes the keys of type Group assigned to it in that scene. Adopt adds sources, destinations,
 * intercoms or virtual ports to a group's member lists, and before each addition it issues zone
 * adopt commands for zones that lack the new member. Release only removes ids from the group's
 * lists. Follow-up commands go back through CommandPipelineService with this processor as origin.
 */
using Infinity.Server.Services.InfinityApi;
using Infinity.Server.Services.Security;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Dtos.Attributes;
using Infinity.Shared.Helpers;
using Serilog;

namespace Infinity.Server.Services.CommandPipeline.CommandProcessors;

public class GroupCommandProcessor : CuCommandProcessorBase, ICommandProcessor
{
    #region Properties
    [Ignore]
    public CommandStrings CommandString { get; }
    #endregion

    #region Fields
    private DataService _dataService;
    private InfinityApiService _apiService;
    private CommandPipelineService _commandPipelineService;
    private SecurityService _securityService;
    #endregion

    #region CTOR
    public GroupCommandProcessor(DataService dataService, InfinityApiService apiService, CommandPipelineService commandPipelineService, SecurityService securityService)
    {
        _dataService = dataService;
        _apiService = apiService;
        _commandPipelineService = commandPipelineService;
        _securityService = securityService;
        CommandString = CommandStrings.Group;
    }
    #endregion

    #region Methods
    /// <summary>
    /// Id and scene id are read once for every operator. Adopt and Release are handled alongside
    /// the standard operators, and AddUpdate or any other operator is ignored.
    /// </summary>
    public async Task ProcessCommandAsync(ICommand command)
    {
        string? id = command.Id;
        string? sceneId = command.GetParameter<string>("SCENEID");

        switch (command.CommandOperator)
        {
            case CommandOperators.Add:
                await PerformAdd(_dataService, _commandPipelineService, _securityService, command);
                break;
            case CommandOperators.Update:
                // Update goes straight to the helper, synchronously, with no group-specific step.
                CommandProcessorHelpers.PerformUpdate<Group>(_dataService.Data.Groups, id, command);
                break;
            case CommandOperators.Remove:
                await HandleRemoveAsync(id, sceneId, command);
                break;
            case CommandOperators.Query:
                await CommandProcessorHelpers.PerformQueryAsync<Group>(_dataService.Data.Groups, id, sceneId, _apiService, command.Origin);
                break;
            case CommandOperators.Adopt:
                await HandleAdopt(command);
                break;
            case CommandOperators.Release:
                // Release is not awaited because it only edits the group's lists and dispatches no
                // commands.
                HandleRelease(command);
                break;
        }
    }

    /// <summary>
    /// The group is created first. EnsureCuIsAccessible then runs only when the command carries a
    /// current user with a non-empty id, so a command without a user adds the group and stops
    /// there.
    /// </summary>
    private async Task PerformAdd(DataService dataService, CommandPipelineService commandPipelineService, SecurityService securityService, ICommand command)
    {
        await CommandProcessorHelpers.PerformAdd<Group>(dataService.Data.Groups, command, commandPipelineService, dataService, securityService);

        var currentUserId = command.CurrentUser?.Id;
        if (!string.IsNullOrEmpty(currentUserId))
            await EnsureCuIsAccessible(commandPipelineService, securityService, command, currentUserId);
    }

    /// <summary>
    /// The group is removed before its keys are. Each key is then removed through its own Key
    /// remove command in the pipeline rather than by editing a list directly.
    /// </summary>
    private async Task HandleRemoveAsync(string id, string sceneId, ICommand command)
    {
        await CommandProcessorHelpers.PerformRemove<Group>(_dataService.Data.Groups, id, sceneId, command, _commandPipelineService, _dataService, _securityService);

        // Only keys of type Group in the same scene whose AssignmentId equals this group's id are
        // selected. ToArray snapshots them before the loop, so Keys is not being lazily enumerated
        // while the remove commands run.
        var keys = _dataService.Data.Keys.Where(x => x.AssignmentId == id && x.SceneId == sceneId && x.Type == KeyTypes.Group).ToArray();

        if (keys != null && keys.Length != 0)
        {
            foreach (var key in keys)
                await _commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Key(key.Id).Remove(sceneId), this);
        }
    }

    /// <summary>
    /// Each parameter is checked independently, so one command can adopt a source, a destination,
    /// an intercom and a virtual port together, in that order.
    /// </summary>
    private async Task HandleAdopt(ICommand command)
    {
        if (command.ContainsParameter("Source", true))
            await HandleAdoptSource(command);

        if (command.ContainsParameter("Destination", true))
            await HandleAdoptDestination(command);

        if (command.ContainsParameter("Intercom", true))
            await HandleAdoptIntercom(command);

        if (command.ContainsParameter("VirtualPort", true))
            await HandleAdoptVirtualPort(command);
    }

    /// <summary>
    /// Does nothing when the id or port id is empty, the group is not found in the scene, its
    /// VirtualPorts list is null, the port is already listed (duplicates are skipped), or the port
    /// does not exist in the scene.
    /// </summary>
    private async Task HandleAdoptVirtualPort(ICommand command)
    {
        var id = command.Id;
        var sceneId = command.GetParameter<string>("SceneId");
        var virtualPortId = command.GetParameter<string>("VirtualPort");

        if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(virtualPortId))
        {
            var targetGroup = _dataService.Data.Groups.GetGroup(id, sceneId);

            if (targetGroup != null && targetGroup.VirtualPorts != null && !targetGroup.VirtualPorts.Contains(virtualPortId))
            {
                var virtualPort = _dataService.Data.VirtualPorts.GetVirtualPort(virtualPortId, sceneId);

                if (virtualPort != null)
                {
                    // Zone membership is awaited before the id is added, so the zone adopt
                    // commands have completed by the time the group lists the port.
                    await EnsureZoneMembership(targetGroup, virtualPort);
                    targetGroup.VirtualPorts.Add(virtualPortId);
                }
            }
        }        
    }

    /// <summary>
    /// Uses the same guards and order as the virtual port case, applied to the Intercoms list and
    /// the scene's intercoms.
    /// </summary>
    private async Task HandleAdoptIntercom(ICommand command)
    {
        var id = command.Id;
        var sceneId = command.GetParameter<string>("SceneId");
        var intercomId = command.GetParameter<string>("Intercom");

        if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(intercomId))
        {
            var targetGroup = _dataService.Data.Groups.GetGroup(id, sceneId);

            if (targetGroup != null && targetGroup.Intercoms != null && !targetGroup.Intercoms.Contains(intercomId))
            {
                var intercom = _dataService.Data.Intercoms.GetIntercom(intercomId, sceneId);

                if (intercom != null)
                {
                    await EnsureZoneMembership(targetGroup, intercom);
                    targetGroup.Intercoms.Add(intercomId);
                }
            }
        }
    }

    /// <summary>
    /// Uses the same flow for destinations: only an existing destination that is not yet in the
    /// group is added, after zone membership has been ensured.
    /// </summary>
    private async Task HandleAdoptDestination(ICommand command)
    {
        var id = command.Id;
        var destinationId = command.GetParameter<string>("Destination");
        var sceneId = command.GetParameter<string>("SceneId");

        if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(destinationId))
        {
            var targetGroup = _dataService.Data.Groups.GetGroup(id, sceneId);

            if (targetGroup != null && targetGroup.Destinations != null && !targetGroup.Destinations.Contains(destinationId))
            {
                var destination = _dataService.Data.Destinations.GetDestination(destinationId, sceneId);
                if (destination != null)
                {
                    await EnsureZoneMembership(targetGroup, destination);
                    targetGroup.Destinations.Add(destinationId);
                }
            }
        }
    }

    /// <summary>
    /// Uses the same flow for sources. A source id already in the group's Sources list leaves both
    /// the group and its zones unchanged.
    /// </summary>
    private async Task HandleAdoptSource(ICommand command)
    {
        var id = command.Id;
        var sourceID = command.GetParameter<string>("Source");
        var sceneId = command.GetParameter<string>("SceneId");

        if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(sourceID))
        {
            var targetGroup = _dataService.Data.Groups.GetGroup(id, sceneId);

            if (targetGroup != null && targetGroup.Sources != null && !targetGroup.Sources.Contains(sourceID))
            {
                var source = _dataService.Data.Sources.GetSource(sourceID, sceneId);

                if (source != null)
                {
                    await EnsureZoneMembership(targetGroup, source);
                    targetGroup.Sources.Add(sourceID);
                }
            }
        }
    }

    /// <summary>
    /// Walks the zones that GetZoneMembership returns for the group, skipping null zones and zones
    /// with no members. Each remaining zone that lacks obj, checked by its command string and id,
    /// gets a Zone adopt command. Example: if zone Z1 already holds S1 and zone Z2 does not,
    /// adopting S1 sends a single adopt, to Z2.
    /// </summary>
    private async Task EnsureZoneMembership<T>(IDataObject cu, T obj) where T : IDataObject, ICommandStringMappable
    {
        if (obj != null && cu != null && !string.IsNullOrEmpty(obj.Id))
        {
            var zones = _dataService.Data.Zones.GetZoneMembership(cu);
            if (zones != null && zones.Any())
            {
                foreach (var zone in zones)
                {
                    if (zone != null && zone.Members != null && zone.Members.Count > 0)
                    {
                        var isMember = zone.CheckZoneMembership(obj.CommandString, obj.Id);

                        // typeof(T) is the compile-time type of the member argument, so the adopt
                        // parameter name follows the variable that the adopt handler passes in.
                        if (!isMember)
                            await _commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Zone(zone.Id).Adopt(typeof(T).Name, obj.Id), this);
                    }
                }
            }
        }
    }

    /// <summary>
    /// As with adopt, each parameter is checked on its own. Unlike adopt, no zone commands are
    /// sent, so zones keep any members the group drops.
    /// </summary>
    private void HandleRelease(ICommand command)
    {
        if (command.ContainsParameter("Source", true))
            HandleReleaseSource(command);

        if (command.ContainsParameter("Destination", true))
            HandleReleaseDestination(command);

        if (command.ContainsParameter("Intercom", true))
            HandleReleaseIntercom(command);

        if (command.ContainsParameter("VirtualPort", true))
            HandleReleaseVirtualPort(command);
    }

    /// <summary>
    /// Removes the port id only when the id and port id are non-empty, the group exists in the
    /// scene and its list contains the id; otherwise nothing happens.
    /// </summary>
    private void HandleReleaseVirtualPort(ICommand command)
    {
        var id = command.Id;
        var virtualPortId = command.GetParameter<string>("VirtualPort");
        var sceneId = command.GetParameter<string>("SceneId");

        if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(virtualPortId))
        {
            var targetGroup = _dataService.Data.Groups.GetGroup(id, sceneId);

            if (targetGroup != null && targetGroup.VirtualPorts != null && targetGroup.VirtualPorts.Contains(virtualPortId))
                targetGroup.VirtualPorts.Remove(virtualPortId);
        }
    }

    /// <summary>
    /// Applies the same conditional removal to the Intercoms list.
    /// </summary>
    private void HandleReleaseIntercom(ICommand command)
    {
        var id = command.Id;
        var intercomId = command.GetParameter<string>("Intercom");
        var sceneId = command.GetParameter<string>("SceneId");

        if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(intercomId))
        {
            var targetGroup = _dataService.Data.Groups.GetGroup(id, sceneId);

            if (targetGroup != null && targetGroup.Intercoms != null && targetGroup.Intercoms.Contains(intercomId))
                targetGroup.Intercoms.Remove(intercomId);
        }
    }

    /// <summary>
    /// Applies the same conditional removal to the Sources list.
    /// </summary>
    private void HandleReleaseSource(ICommand command)
    {
        var id = command.Id;
        var sourceID = command.GetParameter<string>("Source");
        var sceneId = command.GetParameter<string>("SceneId");

        if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(sourceID))
        {
            var targetGroup = _dataService.Data.Groups.GetGroup(id, sceneId);

            if (targetGroup != null && targetGroup.Sources != null && targetGroup.Sources.Contains(sourceID))
                targetGroup.Sources.Remove(sourceID);
        }
    }

    /// <summary>
    /// Applies the same conditional removal to the Destinations list.
    /// </summary>
    private void HandleReleaseDestination(ICommand command)
    {
        var id = command.Id;
        var destinationId = command.GetParameter<string>("Destination");
        var sceneId = command.GetParameter<string>("SceneId");

        if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(destinationId))
        {
            var targetGroup = _dataService.Data.Groups.GetGroup(id, sceneId);

            if (targetGroup != null && targetGroup.Destinations != null && targetGroup.Destinations.Contains(destinationId))
                targetGroup.Destinations.Remove(destinationId);
        }
    }
    #endregion
}
