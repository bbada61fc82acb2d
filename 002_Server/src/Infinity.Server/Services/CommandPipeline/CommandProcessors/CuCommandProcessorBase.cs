/*
 * For the given user's groups that do not already list the command's Id, subject to a check on the
 * group's admin and super flags, sends an Adopt command for that Id and command string through the
 * pipeline with the processor as origin.
 */
using Infinity.Server.Services.CommandPipeline.CommandProcessors;
using Infinity.Shared;
using Infinity.Shared.Helpers;

namespace Infinity.Server.Services.CommandPipeline.CommandProcessors;

public abstract class CuCommandProcessorBase
{
    public async Task EnsureCuIsAccessible(CommandPipelineService commandPipelineService, Infinity.Server.Services.Security.SecurityService securityService, ICommand command, string? userId)
    {
        var ugs = securityService.GetCurrentUserGroups(userId);
        // Nothing is sent when no groups are returned or the command has no Id.
        if (ugs != null && !string.IsNullOrEmpty(command.Id))
            foreach (var ug in ugs)
                if (!ug.Groups.Contains(command.Id) && (!ug.IsAdmin || !ug.IsSuper))
                    await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Adopt(ApiCommandHelpers.UserGroup(ApiCommand.Create(), ug.Id), command.CommandString.ToString(), command.Id), this);
    }
}
