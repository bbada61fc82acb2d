using Infinity.Server;
using Infinity.Server.Services;
using Infinity.Server.Services.CommandPipeline;
using Infinity.Server.Services.InfinityApi;
using Infinity.Server.Services.LivewireAdvertisement;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Infinity.Tests.Security;

/// <summary>
/// Starts the server as Program does and sends commands into its pipeline as the hub does, from a given user.
/// </summary>
public abstract class PipelineTestBase : IAsyncLifetime
{
    private readonly string dataPath = Path.Combine(Path.GetTempPath(), "infinity-tests-" + Guid.NewGuid().ToString("N"));
    private WebApplication app;

    protected Data Data => app.Services.GetRequiredService<DataService>().Data;

    protected User Admin => Data.Users.GetUserByUsername("admin");

    protected InfinityApiService Hub => app.Services.GetRequiredService<InfinityApiService>();

    public async Task InitializeAsync()
    {
        app = Program.Build([$"--DataPath={dataPath}", "--urls=http://127.0.0.1:0"]);
        await Program.StartAsync(app);
    }

    public async Task DisposeAsync()
    {
        app.Services.GetRequiredService<CommandPipelineService>().Stop();
        app.Services.GetRequiredService<ILivewireAdvertisementService>().StopListeners();
        await app.DisposeAsync();
        Directory.Delete(dataPath, true);
    }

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
