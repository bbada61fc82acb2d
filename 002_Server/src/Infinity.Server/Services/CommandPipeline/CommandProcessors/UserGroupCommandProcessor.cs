using System.Collections.Generic;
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
/// Processor for commands related to user groups within the Infinity system, i.e. update, remove, query, etc.
/// </summary>
/// <remarks>
/// Implements <see cref="ICommandProcessor"/>
/// </remarks>
public class UserGroupCommandProcessor : ICommandProcessor
{
    private DataService dataService;
    private InfinityApiService apiService;
    private CommandPipelineService commandPipelineService;
    private SecurityService securityService;

    public UserGroupCommandProcessor(DataService dataService, InfinityApiService apiService, CommandPipelineService commandPipelineService, SecurityService securityService)
    {
        this.dataService = dataService;
        this.apiService = apiService;
        this.commandPipelineService = commandPipelineService;
        this.securityService = securityService;
        CommandString = CommandStrings.UserGroup;
    }

    /// <summary>
    /// Commands string for this processor to handle, i.e. "VirtualPort", "Assignments", "User"
    /// </summary>
    [Ignore]
    public CommandStrings CommandString { get; }

    /// <summary>
    /// Processes a given command related to user groups within the Infinity system.
    /// </summary>
    /// <param name="command">The command to be processed, containing the operation type and related data.</param>
    /// <remarks>
    /// This method handles various operations such as adding, updating, removing, querying, adopting, and releasing user groups based on the provided command.
    /// It interacts with the DataService to perform data operations and may also execute additional commands through the CommandPipelineService.
    /// The method is asynchronous to accommodate operations that may require awaiting other asynchronous calls, especially during update and removal processes,
    /// which might involve complex data handling and inter-service communication.
    /// </remarks>
    public async Task ProcessCommandAsync(ICommand command)
    {
        var id = command.Id;

        var sceneId = command.GetParameter<string>("SCENEID");

        switch (command.CommandOperator)
        {
            case CommandOperators.Add:
                await CommandProcessorHelpers.PerformAdd(dataService.Data.UserGroups, command, commandPipelineService, dataService, securityService);
                break;

            case CommandOperators.Update:
                await PerformUpdate(dataService, command, id);
                break;

            case CommandOperators.Remove:
                await CommandProcessorHelpers.PerformRemove(dataService.Data.UserGroups, id, sceneId, command, commandPipelineService, dataService, securityService);
                break;

            case CommandOperators.Query:
                await CommandProcessorHelpers.PerformQueryAsync(dataService.Data.UserGroups, id, sceneId: sceneId, apiService, command.Origin);
                break;

            case CommandOperators.Adopt:
                HandleAdopt(command);
                break;

            case CommandOperators.Release:
                HandleRelease(command);
                break;
        }
    }

    /// <summary>
    /// Updates a user group by applying a specified command and, if the group becomes an admin or super group,
    /// releases all of its members other than users.
    /// </summary>
    /// <param name="dataService">The data service used to access and manipulate user group data.</param>
    /// <param name="command">The command representing the update operation to be performed on the user group.</param>
    /// <param name="id">The unique identifier of the user group to be updated.</param>
    private async Task PerformUpdate(DataService dataService, ICommand command, string id)
    {
        var userGroup = CommandProcessorHelpers.PerformUpdate(dataService.Data.UserGroups, id, command);

        if (userGroup is not null)
        {
            if (userGroup.IsAdmin || userGroup.IsSuper)
            {
                foreach (var intercomId in userGroup.Intercoms.ToArray())
                {
                    await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.UserGroup(ApiCommand.Create(), userGroup.Id).Release(nameof(Intercom), intercomId), this);
                }
                foreach (var nodeId in userGroup.Nodes.ToArray())
                {
                    await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.UserGroup(ApiCommand.Create(), userGroup.Id).Release(nameof(Node), nodeId), this);
                }
                foreach (var groupId in userGroup.Groups.ToArray())
                {
                    await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.UserGroup(ApiCommand.Create(), userGroup.Id).Release(nameof(Group), groupId), this);
                }
                foreach (var ifbId in userGroup.Ifbs.ToArray())
                {
                    await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.UserGroup(ApiCommand.Create(), userGroup.Id).Release(nameof(Ifb), ifbId), this);
                }
                foreach (var patryLineId in userGroup.Partylines.ToArray())
                {
                    await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.UserGroup(ApiCommand.Create(), userGroup.Id).Release(nameof(PartyLine), patryLineId), this);
                }
                foreach (var virtualPortId in userGroup.VirtualPorts.ToArray())
                {
                    await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.UserGroup(ApiCommand.Create(), userGroup.Id).Release(nameof(VirtualPort), virtualPortId), this);
                }
                foreach (var sourceId in userGroup.Sources.ToArray())
                {
                    await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.UserGroup(ApiCommand.Create(), userGroup.Id).Release(nameof(Source), sourceId), this);
                }
                foreach (var destinationId in userGroup.Destinations.ToArray())
                {
                    await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.UserGroup(ApiCommand.Create(), userGroup.Id).Release(nameof(Destination), destinationId), this);
                }
                foreach (var gpiPortId in userGroup.GpiPorts.ToArray())
                {
                    await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.UserGroup(ApiCommand.Create(), userGroup.Id).Release(nameof(GpiPort), gpiPortId), this);
                }
                foreach (var gpoPortId in userGroup.GpoPorts.ToArray())
                {
                    await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.UserGroup(ApiCommand.Create(), userGroup.Id).Release(nameof(GpoPort), gpoPortId), this);
                }
                foreach (var sceneId in userGroup.Scenes.ToArray())
                {
                    await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.UserGroup(ApiCommand.Create(), userGroup.Id).Release(nameof(Scene), sceneId), this);
                }
                foreach (var zoneId in userGroup.Zones.ToArray())
                {
                    await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.UserGroup(ApiCommand.Create(), userGroup.Id).Release(nameof(Zone), zoneId), this);
                }
            }
        }
    }

    /// <summary>
    /// Handles the adoption of various entities into the specified user group.
    /// </summary>
    /// <param name="command">The parameters for the command to be executed.</param>
    private void HandleAdopt(ICommand command)
    {
        var userGroup = dataService.Data.UserGroups.GetUserGroup(command.Id);

        if (userGroup is not null)
        {

            if (command.ContainsParameter(nameof(User), true))
            {
                HandleAdoptMember(command, dataService.Data.Users.GetUser(command.GetParameter<string>(nameof(User))), userGroup.Users);
            }

            if (command.ContainsParameter(nameof(Group), true))
            {
                HandleAdoptMember(command, dataService.Data.Groups.GetGroup(command.GetParameter<string>(nameof(Group))), userGroup.Groups);
            }

            if (command.ContainsParameter(nameof(Ifb), true))
            {
                HandleAdoptMember(command, dataService.Data.Ifbs.GetIfb(command.GetParameter<string>(nameof(Ifb))), userGroup.Ifbs);
            }

            if (command.ContainsParameter(nameof(PartyLine), true))
            {
                HandleAdoptMember(command, dataService.Data.PartyLines.GetPartyLine(command.GetParameter<string>(nameof(PartyLine))), userGroup.Partylines);
            }

            if (command.ContainsParameter(nameof(Scene), true))
            {
                HandleAdoptMember(command, dataService.Data.Scenes.GetScene(command.GetParameter<string>(nameof(Scene))), userGroup.Scenes);
            }

            if (command.ContainsParameter(nameof(Zone), true))
            {
                HandleAdoptMember(command, dataService.Data.Zones.GetZone(command.GetParameter<string>(nameof(Zone))), userGroup.Zones);
            }

            if (command.ContainsParameter(nameof(Intercom), true))
            {
                HandleAdoptMember(command, dataService.Data.Intercoms.GetIntercom(command.GetParameter<string>(nameof(Intercom))), userGroup.Intercoms);
            }

            if (command.ContainsParameter(nameof(Node), true))
            {
                HandleAdoptMember(command, dataService.Data.Nodes.GetNode(command.GetParameter<string>(nameof(Node))), userGroup.Nodes);
            }

            if (command.ContainsParameter(nameof(VirtualPort), true))
            {
                HandleAdoptMember(command, dataService.Data.VirtualPorts.GetVirtualPort(command.GetParameter<string>(nameof(VirtualPort))), userGroup.VirtualPorts);
            }

            if (command.ContainsParameter(nameof(Source), true))
            {
                HandleAdoptMember(command, dataService.Data.Sources.GetSource(command.GetParameter<string>(nameof(Source))), userGroup.Sources);
            }

            if (command.ContainsParameter(nameof(Destination), true))
            {
                HandleAdoptMember(command, dataService.Data.Destinations.GetDestination(command.GetParameter<string>(nameof(Destination))), userGroup.Destinations);
            }

            if (command.ContainsParameter(nameof(GpiPort), true))
            {
                HandleAdoptMember(command, dataService.Data.GpiPorts.GetGpiPort(command.GetParameter<string>(nameof(GpiPort))), userGroup.GpiPorts);
            }

            if (command.ContainsParameter(nameof(GpoPort), true))
            {
                HandleAdoptMember(command, dataService.Data.GpoPorts.GetGpoPort(command.GetParameter<string>(nameof(GpoPort))), userGroup.GpoPorts);
            }
        }
        else
        {
            command.AddError($"User group {command.Id} doesn't exist.");
        }
    }

    /// <summary>
    /// Handles the adoption of a member into a user group collection.
    /// </summary>
    /// <typeparam name="T">The type of the member, which must implement <see cref="IDataObject"/>.</typeparam>
    /// <param name="command">The command containing the adoption details.</param>
    /// <param name="member">The member to be adopted.</param>
    /// <param name="collection">The collection to which the member will be adopted.</param>
    private static void HandleAdoptMember<T>(ICommand command, T? member, List<string> collection) where T : IDataObject
    {
        if ((member is not null) && (!string.IsNullOrEmpty(member.Id)))
        {
            if (member is not null)
            {
                if (!string.IsNullOrEmpty(member.Id))
                {
                    if (!collection.Contains(member.Id))
                    {
                        collection.Add(member.Id);
                    }
                }
                else
                {
                    command.AddError("member id is blank");
                }
            }
        }
    }

    /// <summary>
    /// Releases the members within the user group associated with the provided command
    /// </summary>
    /// <param name="command">The command containing the info on the members to release.</param>
    private void HandleRelease(ICommand command)
    {
        var userGroup = dataService.Data.UserGroups.GetUserGroup(command.Id);

        if (userGroup is not null)
        {

            if (command.ContainsParameter(nameof(User), true))
            {
                HandleReleaseMember(command, dataService.Data.Users.GetUser(command.GetParameter<string>(nameof(User))), userGroup.Users);
            }

            if (command.ContainsParameter(nameof(Group), true))
            {
                HandleReleaseMember(command, dataService.Data.Groups.GetGroup(command.GetParameter<string>(nameof(Group))), userGroup.Groups);
            }

            if (command.ContainsParameter(nameof(Ifb), true))
            {
                HandleReleaseMember(command, dataService.Data.Ifbs.GetIfb(command.GetParameter<string>(nameof(Ifb))), userGroup.Ifbs);
            }

            if (command.ContainsParameter(nameof(PartyLine), true))
            {
                HandleReleaseMember(command, dataService.Data.PartyLines.GetPartyLine(command.GetParameter<string>(nameof(PartyLine))), userGroup.Partylines);
            }

            if (command.ContainsParameter(nameof(Scene), true))
            {
                HandleReleaseMember(command, dataService.Data.Scenes.GetScene(command.GetParameter<string>(nameof(Scene))), userGroup.Scenes);
            }

            if (command.ContainsParameter(nameof(Zone), true))
            {
                HandleReleaseMember(command, dataService.Data.Zones.GetZone(command.GetParameter<string>(nameof(Zone))), userGroup.Zones);
            }

            if (command.ContainsParameter(nameof(Intercom), true))
            {
                HandleReleaseMember(command, dataService.Data.Intercoms.GetIntercom(command.GetParameter<string>(nameof(Intercom))), userGroup.Intercoms);
            }

            if (command.ContainsParameter(nameof(Node), true))
            {
                HandleReleaseMember(command, dataService.Data.Nodes.GetNode(command.GetParameter<string>(nameof(Node))), userGroup.Nodes);
            }

            if (command.ContainsParameter(nameof(VirtualPort), true))
            {
                HandleReleaseMember(command, dataService.Data.VirtualPorts.GetVirtualPort(command.GetParameter<string>(nameof(VirtualPort))), userGroup.VirtualPorts);
            }

            if (command.ContainsParameter(nameof(Source), true))
            {
                HandleReleaseMember(command, dataService.Data.Sources.GetSource(command.GetParameter<string>(nameof(Source))), userGroup.Sources);
            }

            if (command.ContainsParameter(nameof(Destination), true))
            {
                HandleReleaseMember(command, dataService.Data.Destinations.GetDestination(command.GetParameter<string>(nameof(Destination))), userGroup.Destinations);
            }

            if (command.ContainsParameter(nameof(GpiPort), true))
            {
                HandleReleaseMember(command, dataService.Data.GpiPorts.GetGpiPort(command.GetParameter<string>(nameof(GpiPort))), userGroup.GpiPorts);
            }

            if (command.ContainsParameter(nameof(GpoPort), true))
            {
                HandleReleaseMember(command, dataService.Data.GpoPorts.GetGpoPort(command.GetParameter<string>(nameof(GpoPort))), userGroup.GpoPorts);
            }
        }
        else
        {
            command.AddError($"User group {command.Id} doesn't exist.");
        }
    }

    /// <summary>
    /// Handles the release of a member from user group.
    /// </summary>
    /// <typeparam name="T">The type of the member, which must implement <see cref="IDataObject"/>.</typeparam>
    /// <param name="command">The command containing the release request.</param>
    /// <param name="member">The member to be released from the user group.</param>
    /// <param name="collection">The user group collection from which the member will be released.</param>
    private static void HandleReleaseMember<T>(ICommand command, T? member, List<string> collection) where T : IDataObject
    {
        var userGroupId = command.Id;

        if ((member is not null) && (!string.IsNullOrEmpty(member.Id)))
        {
            if (member is not null)
            {
                if (!string.IsNullOrEmpty(member.Id))
                {
                    if (collection.Contains(member.Id))
                    {
                        collection.Remove(member.Id);
                    }
                    else
                    {
                        command.AddError($"member {member.Id} doesn't exists in user group {userGroupId}");
                    }
                }
                else
                {
                    command.AddError("member id is blank");
                }
            }
        }
        else
        {
            collection.Remove(command.GetParameter<string>(typeof(T).Name)!);
        }
    }
}
