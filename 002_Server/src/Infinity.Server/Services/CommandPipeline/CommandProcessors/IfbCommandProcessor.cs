/*
 * Handles IFB commands from the command pipeline and dispatches on the operator to add, update,
 * remove, query, adopt or release. Update and adopt link an IFB held in the shared data service to
 * sources, destinations and intercoms. Before a source or destination is linked, zone adopt
 * commands are issued so it joins each zone the IFB belongs to. Remove also issues remove commands
 * for the IFB's keys in the same scene. Follow-up commands go back through the pipeline with this
 * processor as sender, while link fields are changed directly on the stored objects.
 */
using Infinity.Server.Services.InfinityApi;
using Infinity.Server.Services.CommandPipeline;
using Infinity.Server.Services.Security;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Dtos.Attributes;
using Infinity.Shared.Helpers;

namespace Infinity.Server.Services.CommandPipeline.CommandProcessors;

/// <summary>
/// Command processor bound to the Ifb command string. It keeps the four services injected at
/// construction and uses them for every command it handles.
/// </summary>
public class IfbCommandProcessor : CuCommandProcessorBase, ICommandProcessor
{
    DataService _dataService;
    InfinityApiService _apiService;
    CommandPipelineService _commandPipelineService;
    SecurityService _securityService;

    public IfbCommandProcessor(DataService dataService, InfinityApiService apiService,
        CommandPipelineService commandPipelineService, SecurityService securityService)
    {
        _dataService = dataService;
        _apiService = apiService;
        _commandPipelineService = commandPipelineService;
        _securityService = securityService;
        // The property has only a getter, so the constructor is the only place this value is set.
        CommandString = CommandStrings.Ifb;
    }

    [Ignore] public CommandStrings CommandString { get; }
    /// <summary>
    /// The id and the "SCENEID" parameter are read once and used by the update, remove and query
    /// branches. Adopt and release read their own "SceneId" parameter. Operators without a case
    /// fall through and do nothing.
    /// </summary>
    public async Task ProcessCommandAsync(ICommand command)
    {
        var id = command.Id;
        string? sceneId = command.GetParameter<string?>("SCENEID");
        switch (command.CommandOperator)
        {
            case CommandOperators.Add:
                await PerformAdd(_dataService, _commandPipelineService, _securityService, command);
                break;
            case CommandOperators.Update:
                // An update only happens when the IFB exists in that scene; an unknown id or scene
                // is ignored without error.
                var existingIfb = _dataService.Data.Ifbs.GetIfb(id, sceneId);
                if (existingIfb != null)
                {
                    // Ensure zone membership of the new source before performing the update.
                    string? sourceId = command.GetParameter<string?>("ProgramSource") ?? command.GetParameter<string?>("ReverseSource");
                    // ProgramSource wins because of the null-coalescing read. When a command
                    // carries both ProgramSource "S1" and ReverseSource "S2", only "S1" gets its
                    // zone membership ensured here.
                    if (!string.IsNullOrEmpty(sourceId))
                    {
                        var source = _dataService.Data.Sources.GetSource(sourceId, sceneId);
                        if (source != null)
                        {
                            // Runs before the update so the source is already in the IFB's zones
                            // when the IFB starts referencing it.
                            await EnsureZoneMembership(existingIfb, source);
                        }
                    }
                    // The generic update still runs when no source parameter is given or the
                    // source cannot be found.
                    CommandProcessorHelpers.PerformUpdate(_dataService.Data.Ifbs, id, command);
                }
                break;
            case CommandOperators.Remove:
                await HandleRemoveAsync(id, sceneId, command);
                break;
            case CommandOperators.Query:
                await CommandProcessorHelpers.PerformQueryAsync(_dataService.Data.Ifbs, id, sceneId, _apiService, command.Origin);
                break;
            case CommandOperators.Adopt:
                await HandleAdopt(command);
                break;
            case CommandOperators.Release:
                HandleRelease(command);
                break;
        }
    }

    /// <summary>
    /// Performs the generic add first. The accessibility step then runs only when the API service
    /// has a current user with a non-empty id; without such a user the add happens alone.
    /// </summary>
    private async Task PerformAdd(DataService dataService, CommandPipelineService commandPipelineService,
        SecurityService securityService, ICommand command)
    {
        await CommandProcessorHelpers.PerformAdd(dataService.Data.Ifbs, command, commandPipelineService, dataService,
            securityService);
        
        var userId = _apiService.User?.Id;
        if (!string.IsNullOrEmpty(userId))
        {
            await EnsureCuIsAccessible(commandPipelineService, securityService, command, userId);
        }
    }

    /// <summary>
    /// Removes the IFB through the shared helper, then removes every key of type Ifb that is
    /// assigned to this id in the same scene.
    /// </summary>
    private async Task HandleRemoveAsync(string? id, string? sceneId, ICommand command)
    {
        await CommandProcessorHelpers.PerformRemove(_dataService.Data.Ifbs, id, sceneId, command, _commandPipelineService, _dataService,
            _securityService);

        // Also remove zone keys for this IFB in this scene
        var myKeys = _dataService.Data.Keys.Where(x =>
            x.AssignmentId == id && x.SceneId == sceneId && x.Type == KeyTypes.Ifb).ToArray();
        // The matching keys are copied into an array first, so the loop does not enumerate Keys
        // while the remove commands it issues are running.
        if (myKeys is { Length: > 0 })
        {
            foreach (var myKey in myKeys)
            {
                await _commandPipelineService.ExecuteCommandAsync(
                    ApiCommandHelpers.Remove(
                        ApiCommandHelpers.Key(ApiCommand.Create(), myKey.Id), sceneId), this);
            }
        }
    }

    /// <summary>
    /// Returns at once if either object is null or obj has no id. For each zone that
    /// GetZoneMembership reports for cu, obj is checked by its command string and id. An adopt
    /// command is issued only where obj is missing, so repeated calls add nothing twice. Zones that
    /// are null or whose member list is null or empty are skipped.
    /// </summary>
    private async Task EnsureZoneMembership<T>(IDataObject cu, T obj) where T : IDataObject, ICommandStringMappable
    {
        // Ensure the given obj (Source or Destination) is a member of any zones the CU is a member of.
        if (obj == null || cu == null || string.IsNullOrEmpty(obj.Id)) return;

        var zones = _dataService.Data.Zones.GetZoneMembership(cu);
        if (zones != null && zones.Any())
        {
            foreach (var zone in zones)
            {
                if (zone == null || zone.Members == null || zone.Members.Count == 0)
                {
                    continue;
                }

                // Check if already a member
                var isMember = zone.CheckZoneMembership(obj.CommandString, obj.Id);
                if (!isMember)
                {
                    // The parameter name sent to the zone is the static type name of T, so the
                    // argument type the caller passes decides which member kind the zone adopts.
                    await _commandPipelineService.ExecuteCommandAsync(
                        ApiCommandHelpers.Adopt(
                            ApiCommandHelpers.Zone(ApiCommand.Create(), zone.Id), typeof(T).Name, obj.Id), this);
                }
            }
        }
    }

    /// <summary>
    /// Checks each link kind separately in a fixed order, so one adopt command can set a program
    /// source, reverse source, destination and intercom together.
    /// </summary>
    private async Task HandleAdopt(ICommand command)
    {
        if (command.ContainsParameter("ProgramSource", true))
        {
            await HandleAdoptProgramSource(command);
        }

        if (command.ContainsParameter("ReverseSource", true))
        {
            await HandleAdoptReverseSource(command);
        }

        if (command.ContainsParameter("Destination", true))
        {
            await HandleAdoptDestination(command);
        }

        if (command.ContainsParameter("Intercom", true))
        {
            await HandleAdoptIntercom(command);
        }
    }

    /// <summary>
    /// Needs a PRIORITY that parses as an int, plus a non-empty intercom id and IFB id. Intercoms
    /// maps a priority to a list of intercom ids.
    /// </summary>
    private async Task HandleAdoptIntercom(ICommand command)
    {
        string? intercomId = command.GetParameter<string>("Intercom");
        string? priority = command.GetParameter<string>("PRIORITY");
        string? sceneId = command.GetParameter<string>("SceneId");
        string? ifbId = command.Id;
        if (int.TryParse(priority, out var prty) && !string.IsNullOrEmpty(intercomId) && !string.IsNullOrEmpty(ifbId))
        {
            var targetIfb = _dataService.Data.Ifbs.GetIfb(ifbId, sceneId);
            if (targetIfb != null)
            {
                // get priority of intercom if assigned already to ensure we only adopt the intercom if it isn't already assigned to the same priority
                var priorityInt =
                    targetIfb.Intercoms?.Where(x => x.Value.Contains(intercomId)).Select(x => x.Key).FirstOrDefault() ?? 0;
                // The lookup takes the first priority whose list holds the intercom. It yields 0
                // when none does, so 0 means "not assigned". Example: the intercom sits under 2
                // and the command asks for 3, so a release is issued first and the intercom is
                // then added under 3.
                if (priorityInt > 0 && priorityInt != prty)
                {
                    // need to release intercom from the current priority first
                    await _commandPipelineService.ExecuteCommandAsync(
                        ApiCommandHelpers.Release(
                            ApiCommandHelpers.Ifb(ApiCommand.Create(), ifbId), "Intercom", intercomId, sceneId), this);
                }

                // Creates the priority map and the list for this priority on first use, so the
                // indexer on the following lines finds an entry.
                targetIfb.Intercoms ??= new();
                if (!targetIfb.Intercoms.ContainsKey(prty))
                {
                    DictionaryHelpers.AddOrUpdate(targetIfb.Intercoms, prty, new());
                }

                targetIfb.Intercoms![prty].Add(intercomId);
            }
        }
    }

    /// <summary>
    /// The destination is added only when the IFB's Destinations list already exists and does not
    /// hold the id yet, and when the destination exists in the same scene. A null list is left null
    /// and nothing is added.
    /// </summary>
    private async Task HandleAdoptDestination(ICommand command)
    {
        string? ifbId = command.Id;
        string? destinationId = command.GetParameter<string>("Destination");
        string? sceneId = command.GetParameter<string>("SceneId");
        if (!string.IsNullOrEmpty(ifbId) && !string.IsNullOrEmpty(destinationId))
        {
            var targetIfb = _dataService.Data.Ifbs.GetIfb(ifbId, sceneId);
            if (targetIfb != null && targetIfb.Destinations != null && !targetIfb.Destinations.Contains(destinationId))
            {
                var destination = _dataService.Data.Destinations.GetDestination(destinationId, sceneId);
                if (destination != null)
                {
                    // Ensure the destination is a member of any zones the CU is a member of
                    await EnsureZoneMembership(targetIfb, destination);
                    targetIfb.Destinations.Add(destinationId);
                }
            }
        }
    }

    /// <summary>
    /// Replaces any earlier program source without releasing it. Only the new source is put into
    /// the IFB's zones.
    /// </summary>
    private async Task HandleAdoptProgramSource(ICommand command)
    {
        string? ifbId = command.Id;
        string? sourceID = command.GetParameter<string>("ProgramSource");
        string? sceneId = command.GetParameter<string>("SceneId");
        if (!string.IsNullOrEmpty(ifbId) && !string.IsNullOrEmpty(sourceID))
        {
            var targetIfb = _dataService.Data.Ifbs.GetIfb(ifbId, sceneId);
            if (targetIfb != null)
            {
                var targetSource = _dataService.Data.Sources.GetSource(sourceID, sceneId);
                if (targetSource != null)
                {
                    // Ensure the source is a member of any zones the CU is a member of
                    await EnsureZoneMembership(targetIfb, targetSource);
                    targetIfb.ProgramSource = sourceID;
                }
            }
        }
    }

    /// <summary>
    /// After the reverse source is set, the IFB's keys in this scene whose T is Listen and whose L
    /// is Disabled are changed.
    /// </summary>
    private async Task HandleAdoptReverseSource(ICommand command)
    {
        string? ifbId = command.Id;
        string? sourceID = command.GetParameter<string>("ReverseSource");
        string? scene = command.GetParameter<string>("SceneId");
        if (!string.IsNullOrEmpty(ifbId) && !string.IsNullOrEmpty(sourceID))
        {
            var targetIfb = _dataService.Data.Ifbs.GetIfb(ifbId, scene);
            if (targetIfb != null)
            {
                var targetSource = _dataService.Data.Sources.GetSource(sourceID, scene);
                if (targetSource != null)
                {
                    // Ensure the reverse source is a member of any zones the CU is a member of
                    await EnsureZoneMembership(targetIfb, targetSource);
                    targetIfb.ReverseSource = sourceID;

                    // update keys of this IFB whose L role is off so that they grant TL
                    var keys = _dataService.Data.Keys.Where(x =>
                        x.AssignmentId == targetIfb.Id && x.SceneId == scene && x.Type == KeyTypes.Ifb &&
                        x.T == RoleTL.Listen && x.L == RoleTL.Disabled).ToList();
                    // The keys were collected into a list before this loop. Each key object is
                    // changed in place so that L becomes ListenWhileTalk, and T is set to Listen
                    // as before. The changed key is then sent in an Update command so the pipeline
                    // sees the new roles.
                    if (keys is { Count: > 0 })
                    {
                        foreach (var key in keys)
                        {
                            key.T = RoleTL.Listen;
                            key.L = RoleTL.ListenWhileTalk;
                            await _commandPipelineService.ExecuteCommandAsync(
                                ApiCommandHelpers.Update(ApiCommandHelpers.Key(ApiCommand.Create(), key.Id), key), this);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Mirrors the adopt order, but all release steps are synchronous and change only the stored
    /// IFB; they issue no zone or key commands.
    /// </summary>
    private void HandleRelease(ICommand command)
    {
        if (command.ContainsParameter("ProgramSource", true))
        {
            HandleReleaseProgramSource(command);
        }

        if (command.ContainsParameter("ReverseSource", true))
        {
            HandleReleaseReverseSource(command);
        }

        if (command.ContainsParameter("Destination", true))
        {
            HandleReleaseDestination(command);
        }

        if (command.ContainsParameter("Intercom", true))
        {
            HandleReleaseIntercom(command);
        }
    }

    /// <summary>
    /// Removes the intercom from every priority list that holds it, not only one priority. The
    /// lists are changed while the dictionary is enumerated; the dictionary itself is not changed.
    /// Emptied lists stay in the map under their priority.
    /// </summary>
    private void HandleReleaseIntercom(ICommand command)
    {
        string? intercomId = command.GetParameter<string>("Intercom");
        string? sceneId = command.GetParameter<string?>("SceneId");
        string? ifbId = command.Id;
        if (!string.IsNullOrEmpty(intercomId) && !string.IsNullOrEmpty(ifbId))
        {
            var ifb = _dataService.Data.Ifbs.GetIfb(ifbId, sceneId);
            if (ifb is { Intercoms: not null })
            {
                foreach (var pair in ifb.Intercoms)
                {
                    if (pair.Value is { Count: > 0 } && pair.Value!.Contains(intercomId))
                    {
                        pair.Value.Remove(intercomId);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears the reverse source whenever the given source id is non-empty, even if it differs from
    /// the one currently set. Keys changed on adopt are not reverted.
    /// </summary>
    private void HandleReleaseReverseSource(ICommand command)
    {
        string? ifbId = command.Id;
        string? sourceId = command.GetParameter<string>("ReverseSource");
        string? scene = command.GetParameter<string?>("SceneId");
        if (!string.IsNullOrEmpty(ifbId) && !string.IsNullOrEmpty(sourceId))
        {
            var ifb = _dataService.Data.Ifbs.GetIfb(ifbId, scene);
            if (ifb != null)
            {
                ifb.ReverseSource = null;
            }
        }
    }

    /// <summary>
    /// Like the reverse source release, the program source is cleared without comparing the given
    /// id with the current value.
    /// </summary>
    private void HandleReleaseProgramSource(ICommand command)
    {
        string? ifbId = command.Id;
        string? sourceId = command.GetParameter<string>("ProgramSource");
        string? scene = command.GetParameter<string?>("SceneId");
        if (!string.IsNullOrEmpty(ifbId) && !string.IsNullOrEmpty(sourceId))
        {
            var ifb = _dataService.Data.Ifbs.GetIfb(ifbId, scene);
            if (ifb != null)
            {
                ifb.ProgramSource = null;
            }
        }
    }

    /// <summary>
    /// Removing an id the list does not hold changes nothing; a null Destinations list is skipped.
    /// </summary>
    private void HandleReleaseDestination(ICommand command)
    {
        string? ifbId = command.Id;
        string? destinationId = command.GetParameter<string>("Destination");
        string? sceneId = command.GetParameter<string?>("SceneId");
        if (!string.IsNullOrEmpty(ifbId) && !string.IsNullOrEmpty(destinationId))
        {
            var ifb = _dataService.Data.Ifbs.GetIfb(ifbId, sceneId);
            if (ifb != null && ifb.Destinations != null)
            {
                ifb.Destinations.Remove(destinationId);
            }
        }
    }
}
