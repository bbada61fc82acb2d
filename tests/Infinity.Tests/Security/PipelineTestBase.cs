using Infinity.Server.Services.CommandPipeline;
using Infinity.Server.Services.InfinityApi;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Microsoft.Extensions.DependencyInjection;

namespace Infinity.Tests.Security;

/// <summary>
/// Starts the server as Program does and sends commands into its pipeline as the hub does, from a given user.
/// </summary>
public abstract class PipelineTestBase() : ServerTestBase(listen: false)
{
    protected User Admin => Data.Users.GetUserByUsername("admin");

    protected InfinityApiService Hub => app.Services.GetRequiredService<InfinityApiService>();

    /// <summary>
    /// Sends a command as the hub's PerformCommand does for a signed-in user.
    /// </summary>
    protected Task<ICommand> SendAsync(ApiCommand command, User user = null)
    {
        command.CurrentUser = user ?? Admin;
        var hub = app.Services.GetRequiredService<InfinityApiService>();
        return app.Services.GetRequiredService<CommandPipelineService>().EnqueueAndWaitForCompletionAsync(command, hub);
    }
}
