using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Infinity.Server;
using Infinity.Server.Services;
using Infinity.Server.Services.CommandPipeline;
using Infinity.Server.Services.LivewireAdvertisement;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Infinity.Tests;

/// <summary>
/// Each test starts the server as Program does, on a free loopback port with its own data folder (only listening
/// when asked), sends commands into its pipeline and signs in through its login page.
/// </summary>
public abstract class ServerTestBase(string[] args = null, bool listen = true) : IAsyncLifetime
{
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "infinity-tests-" + Guid.NewGuid().ToString("N"));
    protected WebApplication app;

    protected DataService DataService => app.Services.GetRequiredService<DataService>();

    protected Data Data => DataService.Data;

    protected string Address => app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();

    public virtual Task InitializeAsync() => StartServerAsync();

    public virtual async Task DisposeAsync()
    {
        await StopServerAsync();
        Directory.Delete(dataPath, true);
    }

    protected async Task StartServerAsync()
    {
        app = Program.Build([$"--DataPath={dataPath}", "--urls=http://127.0.0.1:0", .. args ?? []]);
        await Program.StartAsync(app);
        if (listen)
        {
            await app.StartAsync();
        }
    }

    protected async Task StopServerAsync()
    {
        app.Services.GetRequiredService<CommandPipelineService>().Stop();
        app.Services.GetRequiredService<ILivewireAdvertisementService>().StopListeners();
        if (listen)
        {
            await app.StopAsync();
        }

        await app.DisposeAsync();
    }

    protected Task<ICommand> SendAsync(ApiCommand command)
    {
        return app.Services.GetRequiredService<CommandPipelineService>().EnqueueAndWaitForCompletionAsync(command, this);
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    protected HttpClient CreateClient(out CookieContainer cookies, bool allowAutoRedirect = false)
    {
        cookies = new CookieContainer();
        var handler = new HttpClientHandler { CookieContainer = cookies, AllowAutoRedirect = allowAutoRedirect };
        return new HttpClient(handler) { BaseAddress = new Uri(Address + "/") };
    }

    protected static async Task<HttpResponseMessage> PostLoginAsync(HttpClient client, string username, string password)
    {
        return await client.PostAsync("login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["Input.Username"] = username,
            ["Input.Password"] = password,
            ["__RequestVerificationToken"] = await FormTokenAsync(client, "login"),
        }));
    }

    // A client signed in as admin through the login page, as the browser is.
    protected async Task<HttpClient> LoginAsync()
    {
        var client = CreateClient(out _, true);
        await PostLoginAsync(client, "admin", "admin");
        return client;
    }

    protected static async Task<string> FormTokenAsync(HttpClient client, string page)
    {
        return Regex.Match(await client.GetStringAsync(page), "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
    }
}
