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
/// Command processor for user-specific commands in the Infinity system
/// </summary>
/// <remarks>
/// Implements <see cref="ICommandProcessor"/>
/// </remarks>
public class UserCommandProcessor : ICommandProcessor
{
    private DataService dataService;
    private InfinityApiService apiService;
    private CommandPipelineService commandPipelineService;
    private SecurityService securityService;

    public UserCommandProcessor(DataService dataService, InfinityApiService apiService, CommandPipelineService commandPipelineService, SecurityService securityService)
    {
        this.dataService = dataService;
        this.apiService = apiService;
        this.commandPipelineService = commandPipelineService;
        this.securityService = securityService;
        CommandString = CommandStrings.User;
    }

    /// <summary>
    /// Commands string for this processor to handle, i.e. "VirtualPort", "Assignments", "User"
    /// </summary>
    [Ignore]
    public CommandStrings CommandString { get; }

    /// <summary>
    /// Processes a command related to a user operation.
    /// </summary>
    /// <param name="command">The command containing the user operation details.</param>
    /// <remarks>
    /// This method processes commands for adding, updating, removing or querying a user. 
    /// It checks if the user is authorized to perform the command before making any changes. 
    /// </remarks>
    public async Task ProcessCommandAsync(ICommand command)
    {
        var id = command.Id;

        var sceneId = command.GetParameter<string>("SCENEID");

        if (!securityService.IsAuthorized(command))
            return;

        switch (command.CommandOperator)
        {
            case CommandOperators.Add:
                var username = command.GetParameter<string>(nameof(User.Username));
                if (string.IsNullOrEmpty(username) || dataService.Data.Users.GetUserByUsername(username) != null)
                {
                    command.AddError($"Username \"{username}\" is empty or already taken.");
                    break;
                }
                await CommandProcessorHelpers.PerformAdd(dataService.Data.Users, command, commandPipelineService, dataService, securityService);
                break;

            case CommandOperators.Update:
                CommandProcessorHelpers.PerformUpdate(dataService.Data.Users, id, command);
                break;

            case CommandOperators.Remove:
                await PerformRemoveUser(id, command);
                break;

            case CommandOperators.Query:
                await CommandProcessorHelpers.PerformQueryAsync(dataService.Data.Users, id, sceneId: sceneId, apiService, command.Origin);
                break;
        }
    }

    /// <summary>
    /// Performs the removal of a user, identified by its ID, from the system's data.
    /// </summary>
    /// <param name="id">The unique identifier of the user to be removed.</param>
    private async Task PerformRemoveUser(string id, ICommand command)
    {
        if (!string.IsNullOrEmpty(id))
        {
            // Members in UserGroups need to be removed, otherwise user groups may still contain references to nonexistent users
            await RemoveUserFromUserGroups(id);

            await CommandProcessorHelpers.PerformRemove(dataService.Data.Users, id, null, command, commandPipelineService, dataService, securityService);
        }
    }

    /// <summary>
    /// Removes a user by their unique identifier from all associated user groups in the system's data store.
    /// </summary>
    /// <param name="id">The unique identifier of the user to remove.</param>
    private async Task RemoveUserFromUserGroups(string id)
    {
        var userGroups = dataService.Data.UserGroups.Where(x => x.Users.Contains(id));

        if (userGroups.Any())
        {
            foreach (var userGroup in userGroups)
            {
                await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.UserGroup(ApiCommand.Create(), userGroup.Id).Release(nameof(User), id), this);
            }
        }
    }
}
