using System.Net;
using Infinity.Server;
using Infinity.Server.Services.CommandPipeline;
using Infinity.Server.Services.IntercomApi;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Infinity.Tests.Server;

/// <summary>
/// Each test starts the server as Program does, on a free loopback port with its own data folder.
/// </summary>
public class ServerTests : ServerTestBase
{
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
    public async Task DatabaseLeftOnlyInTheTempFileLoadsBackAfterRestart()
    {
        await SendAsync(AddWebLink("wl1"));
        await DataService.SaveAsync();
        await StopServerAsync();
        File.Move(Path.Combine(dataPath, "db.dat"), Path.Combine(dataPath, "db.dat.temp"));

        await StartServerAsync();

        Assert.Contains(DataService.Data.WebLinks, x => x.Id == "wl1");
    }

    [Fact]
    public async Task TwoWaitingCommandsForTheSameIdBothComplete()
    {
        await SendAsync(AddWebLink("wl1"));

        var first = SendAsync(ApiCommand.Create().WebLink("wl1").Update().AddParameter("Name", "One"));
        var second = SendAsync(ApiCommand.Create().WebLink("wl1").Update().AddParameter("Name", "Two"));

        await Task.WhenAll(first, second).WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal("Two", DataService.Data.WebLinks.Single(x => x.Id == "wl1").Name);
    }

    [Fact]
    public async Task ServerStartsWhenTheLogLevelIsCritical()
    {
        await StopServerAsync();

        app = Program.Build([$"--DataPath={dataPath}", "--urls=http://127.0.0.1:0", "--Logging:LogLevel:Default=Critical"]);
        await Program.StartAsync(app);
        await app.StartAsync();

        Assert.False((await SendAsync(AddWebLink("wl1"))).HasError);
    }

    [Fact]
    public async Task StopWhileThePipelineIsSavingLeavesAWholeDatabase()
    {
        Data.IsIngestComplete = true;
        for (var i = 0; i < 20000; i++)
        {
            Data.WebLinks.Add(new WebLink { Id = "large" + i, Name = "Link " + i, Address = "127.0.0.1:8080" }); // a save takes a while
        }
        app.Services.GetRequiredService<CommandPipelineService>().EnqueueCommand(AddWebLink("wl1"), this);

        await app.StopAsync();
        await Program.StopAsync(app);

        Assert.False(File.Exists(Path.Combine(dataPath, "db.dat.temp")));
        await StartServerAsync();
        Assert.Contains(Data.WebLinks, x => x.Id == "wl1");
        Assert.Equal(20001, Data.WebLinks.Count);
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
    public async Task TokenSignedWithAnotherLoginKeyIsSentBackToTheLogin()
    {
        using var client = CreateClient(out var cookies);
        cookies.Add(client.BaseAddress!, new Cookie("Infinity.Dashboard.jwtToken", Jwt.GenerateJwtToken("the login key of another Infinity server", "https://auth.example", "https://portal.auth.example", TimeSpan.FromMinutes(5), "admin")));

        var negotiate = await client.PostAsync("apiservice/negotiate?negotiateVersion=1", null);

        Assert.Equal(HttpStatusCode.Unauthorized, negotiate.StatusCode);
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
}
