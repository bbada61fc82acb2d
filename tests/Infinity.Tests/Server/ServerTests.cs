using System.Net;
using System.Text.RegularExpressions;
using Infinity.Server;
using Infinity.Server.Services;
using Infinity.Server.Services.CommandPipeline;
using Infinity.Server.Services.IntercomApi;
using Infinity.Server.Services.LivewireAdvertisement;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Infinity.Tests.Server;

/// <summary>
/// Each test starts the server as Program does, on a free loopback port with its own data folder.
/// </summary>
public class ServerTests : IAsyncLifetime
{
    private readonly string dataPath = Path.Combine(Path.GetTempPath(), "infinity-tests-" + Guid.NewGuid().ToString("N"));
    private WebApplication app;

    private DataService DataService => app.Services.GetRequiredService<DataService>();

    public Task InitializeAsync() => StartServerAsync();

    public async Task DisposeAsync()
    {
        await StopServerAsync();
        Directory.Delete(dataPath, true);
    }

    private async Task StartServerAsync()
    {
        app = Program.Build([$"--DataPath={dataPath}", "--urls=http://127.0.0.1:0"]);
        await Program.StartAsync(app);
        await app.StartAsync();
    }

    private async Task StopServerAsync()
    {
        app.Services.GetRequiredService<CommandPipelineService>().Stop();
        app.Services.GetRequiredService<ILivewireAdvertisementService>().StopListeners();
        await app.StopAsync();
        await app.DisposeAsync();
    }

    private Task<ICommand> SendAsync(ApiCommand command)
    {
        return app.Services.GetRequiredService<CommandPipelineService>().EnqueueAndWaitForCompletionAsync(command, this);
    }

    private static ApiCommand AddWebLink(string id) => ApiCommand.Create().WebLink(id).Add().AddParameter("Address", "127.0.0.1:8080");

    [Fact]
    public async Task CommandReachesItsProcessorAndChangesData()
    {
        var command = await SendAsync(AddWebLink("wl1"));

        Assert.False(command.HasError);
        Assert.Equal("127.0.0.1:8080", DataService.Data.WebLinks.Single(x => x.Id == "wl1").Address);
    }

    [Fact]
    public async Task SavedDatabaseLoadsBackAfterRestart()
    {
        await SendAsync(AddWebLink("wl1"));
        await DataService.SaveAsync();
        await StopServerAsync();

        await StartServerAsync();

        Assert.True(File.Exists(Path.Combine(dataPath, "db.dat")));
        Assert.Contains(DataService.Data.WebLinks, x => x.Id == "wl1");
    }

    [Fact]
    public void UnchangedDataKeepsThePanelApiAndAChangeMarksIt()
    {
        var intercom = new Intercom { Id = "ic-equality", Name = "Studio", IpAddress = "127.0.0.1", IsOnline = true };
        DataService.Data.Intercoms.Add(intercom);
        ApiCache.RecordApi(ApiD.FromIntercom(intercom, DataService, false));
        var intercomApiService = app.Services.GetRequiredService<IntercomApiService>();

        intercomApiService.GenerateNewApis(ApiCommand.Create());
        Assert.False(ApiCache.DeviceApis[intercom.Id].Changed);

        intercom.Name = "Studio 2";
        intercomApiService.GenerateNewApis(ApiCommand.Create());
        Assert.True(ApiCache.DeviceApis[intercom.Id].Changed);
        ApiCache.DeviceApis.TryRemove(intercom.Id, out _);
    }

    [Fact]
    public async Task LoginIssuesATokenTheServerAccepts()
    {
        using var client = CreateClient(out _);

        var response = await PostLoginAsync(client, "admin", "admin");

        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        var token = response.Headers.GetValues("Set-Cookie").Single(x => x.StartsWith("Infinity.Dashboard.jwtToken="));
        var jwt = token.Split(';')[0].Split('=', 2)[1];
        Assert.Equal("admin", Jwt.DecodeJwtToken(jwt, app.Configuration["Secrets:Login"]).Subject);
        var negotiate = await client.PostAsync("apiservice/negotiate?negotiateVersion=1", null);
        Assert.Equal(HttpStatusCode.OK, negotiate.StatusCode);
    }

    [Fact]
    public async Task HubLoginWithTheLoginPagesTokenAnswersWithThatUser()
    {
        using var client = CreateClient(out var cookies);
        await PostLoginAsync(client, "admin", "admin");
        var jwt = cookies.GetCookies(client.BaseAddress!)["Infinity.Dashboard.jwtToken"]!.Value;
        await using var hub = new HubConnectionBuilder().WithUrl(new Uri(client.BaseAddress!, "apiservice"), o => o.Cookies = cookies).Build();
        var answer = new TaskCompletionSource<ApiCommand>();
        hub.On<ApiCommand>("COMMANDRECEIVED", answer.SetResult);
        await hub.StartAsync();

        await hub.SendAsync("PerformCommand", ApiCommand.Create().Security().Login().AddParameter("jwt", jwt), 0);

        var login = await answer.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.False(login.HasError);
        Assert.Equal(DataService.Data.Users.GetUserByUsername("admin").Id, login.GetParameter<string>("USERID"));
    }

    [Fact]
    public async Task WrongPasswordIsRefusedAndLocksOutAfterThreeTries()
    {
        using var client = CreateClient(out var cookies);

        for (var i = 0; i < 3; i++)
        {
            var refused = await PostLoginAsync(client, "admin", "wrong");
            Assert.Contains("Invalid login attempt.", await refused.Content.ReadAsStringAsync());
        }
        var lockedOut = await PostLoginAsync(client, "admin", "admin");

        Assert.Contains("User locked out.", await lockedOut.Content.ReadAsStringAsync());
        Assert.True(DataService.Data.Users.GetUserByUsername("admin").IsLockedOut);
        Assert.DoesNotContain(cookies.GetCookies(client.BaseAddress!), x => x.Name == "Infinity.Dashboard.jwtToken" && x.Value != "");
    }

    private HttpClient CreateClient(out CookieContainer cookies)
    {
        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        cookies = new CookieContainer();
        var handler = new HttpClientHandler { CookieContainer = cookies, AllowAutoRedirect = false };
        return new HttpClient(handler) { BaseAddress = new Uri(address + "/") };
    }

    private static async Task<HttpResponseMessage> PostLoginAsync(HttpClient client, string username, string password)
    {
        var page = await client.GetStringAsync("login");
        var token = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        return await client.PostAsync("login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["Input.Username"] = username,
            ["Input.Password"] = password,
            ["__RequestVerificationToken"] = token,
        }));
    }
}
