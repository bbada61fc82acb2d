using System.Net;
using System.Text.RegularExpressions;
using Infinity.Server;
using Infinity.Server.Controllers;
using Infinity.Server.Services;
using Infinity.Server.Services.CommandPipeline;
using Infinity.Server.Services.LivewireAdvertisement;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Infinity.Shared.Tools;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Infinity.Tests.SystemTab;

/// <summary>
/// One server, started as Program does, for the System tab's jobs: each test sends the commands the tab's
/// dialogs send, through the pipeline as the hub hands them on, and reads the server's Data.
/// </summary>
public class SystemTabServer : IAsyncLifetime
{
    private readonly string dataPath = Path.Combine(Path.GetTempPath(), "infinity-tests-" + Guid.NewGuid().ToString("N"));
    public WebApplication App { get; private set; }
    public Data Data => App.Services.GetRequiredService<DataService>().Data;

    public async Task InitializeAsync()
    {
        App = Program.Build([$"--DataPath={dataPath}", "--urls=http://127.0.0.1:0", "--Networking:Livewire:0=none"]);
        await Program.StartAsync(App);
        await App.StartAsync();
    }

    public async Task DisposeAsync()
    {
        App.Services.GetRequiredService<CommandPipelineService>().Stop();
        App.Services.GetRequiredService<ILivewireAdvertisementService>().StopListeners();
        await App.StopAsync();
        await App.DisposeAsync();
        Directory.Delete(dataPath, true);
    }

    public async Task<ICommand> SendAsync(ApiCommand command)
    {
        var done = await App.Services.GetRequiredService<CommandPipelineService>().EnqueueAndWaitForCompletionAsync(command, this);
        Assert.False(done.HasError);
        return done;
    }
}

public class SystemTabTests(SystemTabServer server) : IClassFixture<SystemTabServer>
{
    private static string NewId() => Data.GenerateId();

    // The command AddDeviceDialog sends for a manual intercom (its "MP 16" template, a name, IsManual).
    private async Task<string> AddManualIntercomAsync(string name)
    {
        var template = new Intercom { Id = "Intercom", Name = "MP 16", IsOnline = true, Type = 1, KeyCount = 16, HasReplyKey = true, IsFirmwareValid = true };
        var command = new ApiCommand { CommandOperator = CommandOperators.Add, CommandString = CommandStrings.Intercom };
        template.To(command);
        command.AddParameter("IsManual", true);
        command.AddParameter("Name", name);
        command.Id = NewId();
        command.Parameters["Meta"] = null;
        await server.SendAsync(command);
        return command.Id;
    }

    [Fact]
    public async Task AddedManualIntercomIsInDataAndItsNameCountsAsUsed()
    {
        var id = await AddManualIntercomAsync("Studio Add");

        var intercom = server.Data.Intercoms.GetIntercom(id);
        Assert.Equal(("Studio Add", 16, true), (intercom.Name, intercom.KeyCount, intercom.IsManual));
        var validation = new ValidationController(server.App.Services.GetRequiredService<DataService>());
        Assert.Equal(true, ((OkObjectResult)validation.IntercomNameExists("studio add").Result).Value);
        Assert.Equal(false, ((OkObjectResult)validation.IntercomNameExists("Studio Other").Result).Value);
    }

    [Fact]
    public async Task EditIntercomRenamesItAndAdoptsAnExpansionPanel()
    {
        var id = await AddManualIntercomAsync("Studio Edit");
        var expansionId = NewId();
        await server.SendAsync(ApiCommand.Create().ExpansionPanel(expansionId).Add().AddParameters("Name", "Exp Edit", "IsManual", true, "Type", 3, "KeyCount", 20));
        var edited = server.Data.Intercoms.GetIntercom(id).DeepCopyByJson();
        edited.Name = "Studio Edited";

        await server.SendAsync(ApiCommand.Create().ExpansionPanel(expansionId).Update().AddParameters("IsAbove", true, "Order", 0));
        await server.SendAsync(ApiCommand.Create().Intercom(id).Adopt("ExpansionPanel", expansionId));
        await server.SendAsync(ApiCommand.Create().Intercom(id).Update(edited));

        var intercom = server.Data.Intercoms.GetIntercom(id);
        Assert.Equal("Studio Edited", intercom.Name);
        Assert.Equal([expansionId], intercom.ExpansionPanels);
    }

    [Fact]
    public async Task RemovedDeviceLeavesData()
    {
        var id = await AddManualIntercomAsync("Studio Remove");

        await server.SendAsync(ApiCommandHelpers.Remove(ApiCommandHelpers.ID(ApiCommandHelpers.CommandString(ApiCommand.Create(), CommandStrings.Intercom), id)));

        Assert.Null(server.Data.Intercoms.GetIntercom(id));
    }

    [Fact]
    public async Task KeyDroppedWithAGroupIsEditedAndCleared()
    {
        var intercomId = await AddManualIntercomAsync("Studio Keys");
        var groupId = NewId();
        await server.SendAsync(ApiCommand.Create().Group(groupId).Add(new Infinity.Shared.Dtos.Group { Id = groupId, Name = "Camera Crew", IsManual = true }));
        var key = new Key { Id = NewId(), AssignmentId = groupId, IntercomId = intercomId, Index = 1, Type = Key.DtoToKeyType(server.Data.Groups.GetGroup(groupId)) };

        await server.SendAsync(ApiCommandHelpers.Key(ApiCommand.Create(), key.Id).Add(key));
        Assert.Equal(KeyTypes.Group, server.Data.Keys.GetKeyByIntercomAndIndex(intercomId, 1, null).Type);

        var edited = server.Data.Keys.GetKeyByIntercomAndIndex(intercomId, 1, null).DeepCopyByJson();
        (edited.T, edited.L, edited.Label, edited.BackgroundColour) = (RoleTL.Latch, RoleTL.Latch, "Cams", "#ea164a");
        await server.SendAsync(ApiCommand.Create().Key(key.Id).Update(edited));
        var updated = server.Data.Keys.GetKeyByIntercomAndIndex(intercomId, 1, null);
        Assert.Equal((RoleTL.Latch, RoleTL.Latch, "Cams", "#ea164a"), (updated.T, updated.L, updated.Label, updated.BackgroundColour));

        await server.SendAsync(ApiCommand.Create().Key(key.Id).Remove());
        Assert.Null(server.Data.Keys.GetKeyByIntercomAndIndex(intercomId, 1, null));
    }

    [Fact]
    public async Task GpiAndGpoPinsAssignedToAKeyAndRemoved()
    {
        var intercomId = await AddManualIntercomAsync("Studio Gpio");
        var nodeId = NewId();
        await server.SendAsync(ApiCommand.Create().Node(nodeId).Add().AddParameters("Name", "Gpio Node", "IsManual", true, "IpAddress", "127.0.0.1"));
        // What GpiKey / GpoKey send when a pin of the node's port is dropped on the key's talk slot
        var gpi = new GpiFunction { Id = NewId(), Index = "3", IntercomId = intercomId, IsAssignedToTalk = true, Pin = 1, Port = 1, Node = nodeId, Out = "3" };
        var gpo = new GpoFunction { Id = NewId(), Index = "3", IntercomId = intercomId, IsAssignedToTalk = true, Pin = 2, Port = 1, Node = nodeId };

        await server.SendAsync(ApiCommandHelpers.Add(ApiCommandHelpers.GpiFunction(ApiCommand.Create(), gpi.Id), gpi));
        await server.SendAsync(ApiCommandHelpers.Add(ApiCommandHelpers.GpoFunction(ApiCommand.Create(), gpo.Id), gpo));
        Assert.Equal("127.0.0.1/1/1", server.Data.GpiFunctions.Single(x => x.Id == gpi.Id).Trigger);
        Assert.Equal("127.0.0.1/1/2", server.Data.GpoFunctions.Single(x => x.Id == gpo.Id).Out);

        await server.SendAsync(ApiCommandHelpers.Remove(ApiCommandHelpers.GpiFunction(ApiCommand.Create(), gpi.Id)));
        await server.SendAsync(ApiCommandHelpers.Remove(ApiCommandHelpers.GpoFunction(ApiCommand.Create(), gpo.Id)));
        Assert.DoesNotContain(server.Data.GpiFunctions, x => x.Id == gpi.Id);
        Assert.DoesNotContain(server.Data.GpoFunctions, x => x.Id == gpo.Id);
    }

    [Fact]
    public async Task ManualInputIsAddedRenamedAndRemoved()
    {
        // AddManualSourceSettingsDialog fills the multicast address in from the channel
        var source = new Source { Id = NewId(), Name = "Presenter Mic", Channel = 2001, MulticastAddress = "239.192.7.209", Enabled = true, IsManual = true, VoxThreshold = -48, VoxDelay = 1 };

        await server.SendAsync(ApiCommandHelpers.Add(ApiCommandHelpers.Source(ApiCommand.Create(), source.Id), source));
        Assert.Equal((2001, "239.192.7.209"), (server.Data.Sources.GetSource(source.Id).Channel, server.Data.Sources.GetSource(source.Id).MulticastAddress));

        await server.SendAsync(ApiCommand.Create().Source(source.Id).Update().AddParameter("Name", "Guest Mic"));
        Assert.Equal("Guest Mic", server.Data.Sources.GetSource(source.Id).Name);

        await server.SendAsync(ApiCommand.Create().Source(source.Id).Remove());
        Assert.Null(server.Data.Sources.GetSource(source.Id));
    }

    [Fact]
    public async Task ManualOutputWithItsSdpIsAddedAndRemoved()
    {
        // AddManualDestinationSettingsDialog decodes the pasted SDP into the address and channel
        var destination = new Destination { Id = NewId(), Name = "Studio Out", Enabled = true, MulticastAddress = "239.192.8.1", Channel = 2049, SDP = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Studio Out\r\nc=IN IP4 239.192.8.1/32\r\nt=0 0\r\nm=audio 5004 RTP/AVP 96\r\na=rtpmap:96 L24/48000/2\r\n" };

        await server.SendAsync(ApiCommandHelpers.Add(ApiCommandHelpers.Destination(ApiCommand.Create(), destination.Id), destination));
        var added = server.Data.Destinations.Single(x => x.Id == destination.Id);
        Assert.Equal(("239.192.8.1", 2049), (added.MulticastAddress, added.Channel));
        Assert.Contains("c=IN IP4 239.192.8.1", added.SDP);

        await server.SendAsync(ApiCommand.Create().Destination(destination.Id).Remove());
        Assert.DoesNotContain(server.Data.Destinations, x => x.Id == destination.Id);
    }

    [Fact]
    public async Task AnAddFromOneBrowserReachesAnotherAsCommandReceived()
    {
        await using var first = await ConnectAsync();
        await using var second = await ConnectAsync();
        var received = new TaskCompletionSource<ApiCommand>();
        second.On<ApiCommand>("COMMANDRECEIVED", c => { if (c.CommandString == CommandStrings.VirtualPort) received.TrySetResult(c); });
        var id = NewId();

        await first.SendAsync("PerformCommand", ApiCommand.Create().VirtualPort(id).Add().AddParameters("Name", "Shared VP", "IsManual", true), 0);

        var command = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal((id, CommandOperators.Add), (command.Id, command.CommandOperator));
        Assert.Equal("Shared VP", server.Data.VirtualPorts.Single(x => x.Id == id).Name);
    }

    // A browser: the login page's cookie, then the hub, its LOGIN as the Dashboard page does, and ready as after the data.
    private async Task<HubConnection> ConnectAsync()
    {
        var address = server.App.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        var cookies = new CookieContainer();
        using var client = new HttpClient(new HttpClientHandler { CookieContainer = cookies, AllowAutoRedirect = false }) { BaseAddress = new Uri(address + "/") };
        var page = await client.GetStringAsync("login");
        var token = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        await client.PostAsync("login", new FormUrlEncodedContent(new Dictionary<string, string> { ["Input.Username"] = "admin", ["Input.Password"] = "admin", ["__RequestVerificationToken"] = token }));
        var hub = new HubConnectionBuilder().WithUrl(new Uri(client.BaseAddress, "apiservice"), o => o.Cookies = cookies).Build();
        var login = new TaskCompletionSource();
        hub.On<ApiCommand>("COMMANDRECEIVED", c => { if (c.CommandString == CommandStrings.Security) login.TrySetResult(); });
        await hub.StartAsync();
        var jwt = cookies.GetCookies(client.BaseAddress)["Infinity.Dashboard.jwtToken"]!.Value;
        await hub.SendAsync("PerformCommand", ApiCommand.Create().Security().Login().AddParameter("jwt", jwt), 0);
        await login.Task.WaitAsync(TimeSpan.FromSeconds(10));
        await hub.SendAsync("SetReadyState", true);
        return hub;
    }
}
