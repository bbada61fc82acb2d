using System.Linq;
using System.Threading.Tasks;

using Infinity.Server.Services.InfinityApi;
using Infinity.Server.Services.Security;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Dtos.Attributes;
using Infinity.Shared.Helpers;

namespace Infinity.Server.Services.CommandPipeline.CommandProcessors;

/// <summary>
/// Processor for managing commands associated with virtual ports.
/// </summary>
/// <remarks>
/// Inherits from <see cref="CuCommandProcessorBase"/>
/// </remarks>
public class VirtualPortCommandProcessor : CuCommandProcessorBase, ICommandProcessor
{
    private DataService dataService;
    private InfinityApiService infinityApiService;
    private CommandPipelineService commandPipelineService;
    private SecurityService securityService;

    public VirtualPortCommandProcessor(DataService dataService, InfinityApiService apiService, CommandPipelineService commandPipelineService, SecurityService securityService)
    {
        this.dataService = dataService;
        infinityApiService = apiService;
        this.commandPipelineService = commandPipelineService;
        this.securityService = securityService;
        CommandString = CommandStrings.VirtualPort;
    }

    /// <summary>
    /// Commands string for this processor to handle, i.e. "VirtualPort", "Assignments", "User"
    /// </summary>
    [Ignore]
    public CommandStrings CommandString { get; }

    /// <summary>
    /// Processes a command related to a virtual port operation.
    /// </summary>
    /// <param name="command">The command containing the virtual port operation details.</param>
    /// <remarks>
    /// This method processes commands for adding, updating, removing, querying, adopting, and releasing virtual ports. 
    /// It also ensures that zone membership is maintained for virtual port sources and destinations. 
    /// Each operation is asynchronous and may involve interactions with the DataService and CommandPipelineService.
    /// </remarks>
    public async Task ProcessCommandAsync(ICommand command)
    {
        var id = command.Id;

        var sceneId = command.GetParameter<string>("SCENEID");

        switch (command.CommandOperator)
        {
            case CommandOperators.Add:
                await PerformAdd(dataService, commandPipelineService, securityService, command);
                break;

            case CommandOperators.Update:
                CommandProcessorHelpers.PerformUpdate(dataService.Data.VirtualPorts, id, command);
                break;

            case CommandOperators.Remove:
                await HandleRemoveAsync(id, sceneId, command);
                break;

            case CommandOperators.Query:
                await CommandProcessorHelpers.PerformQueryAsync(dataService.Data.VirtualPorts, id, sceneId: sceneId, infinityApiService, command.Origin);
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
    /// Asynchronously removes a virtual port and its associated keys and group memberships.
    /// </summary>
    /// <param name="id">The unique identifier of the virtual port to be removed.</param>
    /// <param name="sceneId">The unique identifier of the scene from which the virtual port is being removed.</param>
    /// <remarks>
    /// This method performs several operations beyond simple removal. It first removes the virtual port itself from the system's data store.
    /// Next, it removes dependent keys associated with the virtual port. Finally, it releases the virtual port from all groups and partylines that reference it.
    /// </remarks>
    private async Task HandleRemoveAsync(string id, string sceneId, ICommand command)
    {
        await CommandProcessorHelpers.PerformRemove(dataService.Data.VirtualPorts, id, sceneId, command, commandPipelineService, dataService, securityService);

        // Also need to remove remembered Keys (using VirtualPort id) for this VirtualPort
        var keys = dataService.Data.Keys
            .Where(x => x.AssignmentId == id && x.SceneId == sceneId && x.Type == KeyTypes.VirtualPort)
            .ToArray();

        if (keys is not null && keys.Length > 0)
        {
            foreach (var key in keys)
            {
                await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Key(ApiCommand.Create(), key.Id).Remove(sceneId), this);
            }
        }

        if (!string.IsNullOrEmpty(id))
        {
            // A virtual port could belong to a Group and/or partyline, so it is released from each of them
            var groups = dataService.Data.Groups
                .Where(x => (x.VirtualPorts is not null) && x.VirtualPorts.Contains(id))
                .ToArray();

            if (groups is not null)
            {
                foreach (var group in groups)
                {
                    await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Group(ApiCommand.Create(), group.Id).Release("VirtualPort", id, sceneId), this);
                }
            }

            var partyLines = dataService.Data.PartyLines
                .Where(x => (x.VirtualPorts is not null) && x.VirtualPorts.Contains(id))
                .ToArray();

            if (partyLines is not null)
            {
                foreach (var line in partyLines)
                {
                    await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.PartyLine(ApiCommand.Create(), line.Id).Release("VirtualPort", id, sceneId), this);
                }
            }
        }
    }

    private async Task PerformAdd(DataService dataService, CommandPipelineService commandPipelineService, SecurityService securityService, ICommand command)
    {
        await CommandProcessorHelpers.PerformAdd(dataService.Data.VirtualPorts, command, commandPipelineService, dataService, securityService);

        var userId = infinityApiService.User?.Id;

        if (!string.IsNullOrEmpty(userId))
        {
            await EnsureCuIsAccessible(commandPipelineService, securityService, command, userId);
        }
    }

    /// <summary>
    /// Releases a source or destination from a virtual port based on the specified command parameters.
    /// </summary>
    /// <param name="command">The command containing the parameters for the release operation.</param>
    /// <remarks>
    /// This method processes the release operation by first checking the command parameters to determine whether
    /// to release a source or destination from a virtual port. It invokes the appropriate release method, `HandleReleaseSource`
    /// or `HandleReleaseDestination`, based on the presence of 'Source' or 'Destination' in the command parameters.
    /// </remarks>
    private void HandleRelease(ICommand command)
    {
        var sourceId = command.GetParameter<string>(nameof(Source));
        if (!string.IsNullOrEmpty(sourceId))
        {
            HandleReleaseSource(command);
        }

        var destinationId = command.GetParameter<string>(nameof(Destination));
        if (!string.IsNullOrEmpty(destinationId))
        {
            HandleReleaseDestination(command);
        }
    }

    /// <summary>
    /// Releases the source from a virtual port.
    /// </summary>
    /// <param name="command">The command containing the virtual port ID, source ID, and scene ID.</param>
    private void HandleReleaseSource(ICommand command)
    {
        var id = command.Id;

        var sourceId = command.GetParameter<string>(nameof(Source));

        var sceneId = command.GetParameter<string>("SceneId");

        if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(sourceId))
        {
            var virtualPort = dataService.Data.VirtualPorts.GetVirtualPort(id, sceneId);

            if (virtualPort is not null)
            {
                virtualPort.Source = null;
            }
        }
    }

    /// <summary>
    /// Releases the destination from a virtual port.
    /// </summary>
    /// <param name="command">The command containing the virtual port ID, destination ID, and scene ID.</param>
    private void HandleReleaseDestination(ICommand command)
    {
        var id = command.Id;

        var destinationId = command.GetParameter<string>(nameof(Destination));

        var sceneId = command.GetParameter<string>("SceneId");

        if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(destinationId))
        {
            var virtualPort = dataService.Data.VirtualPorts.GetVirtualPort(id, sceneId);

            if (virtualPort is not null)
            {
                virtualPort.Destination = null;
            }
        }
    }

    /// <summary>
    /// Adopts a source or destination based on the provided command.
    /// </summary>
    /// <param name="command">The command specifying the type (Source or Destination) and the ID to adopt.</param>
    private async Task HandleAdopt(ICommand command)
    {
        var sourceId = command.GetParameter<string>(nameof(Source));
        if (!string.IsNullOrEmpty(sourceId))
        {
            await HandleAdoptSource(command);
        }

        var destinationId = command.GetParameter<string>(nameof(Destination));
        if (!string.IsNullOrEmpty(destinationId))
        {
            await HandleAdoptDestination(command);
        }
    }

    /// <summary>
    /// Handles the adoption of a destination by a virtual port.
    /// </summary>
    /// <param name="command">The command containing the virtual port ID, destination ID, and scene ID.</param>
    private async Task HandleAdoptDestination(ICommand command)
    {
        var id = command.Id;

        var destinationId = command.GetParameter<string>(nameof(Destination));

        var sceneId = command.GetParameter<string>("SceneId");

        if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(destinationId))
        {
            var targetVirtualPort = dataService.Data.VirtualPorts.GetVirtualPort(id, sceneId);

            if (targetVirtualPort is not null)
            {
                var destination = dataService.Data.Destinations.GetDestination(destinationId, sceneId);
                if (destination is not null)
                {
                    await EnsureZoneMembership(targetVirtualPort, destination);
                    targetVirtualPort.Destination = destinationId;
                }
            }
        }
    }

    /// <summary>
    /// Handles the adoption of a source by a virtual port.
    /// </summary>
    /// <param name="command">The command containing the virtual port ID, source ID, and scene ID.</param>
    private async Task HandleAdoptSource(ICommand command)
    {
        var id = command.Id;
        var sourceID = command.GetParameter<string>(nameof(Source));
        var sceneId = command.GetParameter<string>("SceneId");

        if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(sourceID))
        {
            var targetVirtualPort = dataService.Data.VirtualPorts.GetVirtualPort(id, sceneId);

            if (targetVirtualPort is not null)
            {
                var source = dataService.Data.Sources.GetSource(sourceID, sceneId);
                if (source is not null)
                {
                    await EnsureZoneMembership(targetVirtualPort, source);
                    targetVirtualPort.Source = sourceID;
                }
            }
        }
    }

    /// <summary>
    /// Ensures that the specified data object is a member of every zone the zone member belongs to.
    /// </summary>
    /// <typeparam name="T">The type of the data object, which must implement <see cref="IDataObject"/>.</typeparam>
    /// <param name="zoneMember">The data type object assigned to a zone.</param>
    /// <param name="obj">The source or destination being processed.</param>
    /// <remarks>
    /// For each zone that contains the zone member, this method adds the specified data object to the zone if it is not already a member.
    /// </remarks>
    private async Task EnsureZoneMembership<T>(IDataObject zoneMember, T obj) where T : IDataObject, ICommandStringMappable
    {
        if (obj is not null && zoneMember is not null && !string.IsNullOrEmpty(obj.Id))
        {
            // Check the zones the zone member belongs to
            var zones = dataService.Data.Zones.GetZoneMembership(zoneMember);

            if (zones is not null && zones.Any())
            {
                foreach (var zone in zones)
                {
                    if (zone is not null && zone.Members is not null && zone.Members.Count > 0)
                    {
                        var hasMemberOfType = zone.CheckZoneMembership(obj.CommandString, obj.Id);

                        if (!hasMemberOfType)
                        {
                            await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Zone(ApiCommand.Create(), zone.Id).Adopt(typeof(T).Name, obj.Id), this);
                        }
                    }
                }
            }
        }
    }
}
