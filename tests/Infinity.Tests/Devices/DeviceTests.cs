extern alias stubs;

using System.Net;
using System.Text.Json.Nodes;
using Infinity.Server.Services.Lwrp;
using Infinity.Shared;
using Infinity.Shared.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using stubs::Infinity.Stubs;

namespace Infinity.Tests.Devices;

/// <summary>
/// Each test starts the server as Program does (no advert listener, ingest still open) and the device stand-in's own
/// classes on free loopback ports, then lets the server find, read and write the stand-in.
/// </summary>
public class DeviceTests() : ServerTestBase(["--Networking:Livewire:0=none",
    "--Panels:DefaultPassword=secret", "--Panels:IngestPeriod=600000", "--Networking:LwrpSendDelay=0"])
{
    private readonly CancellationTokenSource stop = new();

    public override async Task DisposeAsync()
    {
        stop.Cancel();
        app.Services.GetRequiredService<LwrpService>().RemoveAllClients();
        await base.DisposeAsync();
    }

    /// <summary>Starts a stand-in panel (or node) and returns its state and LWRP port.</summary>
    private (DeviceState State, int LwrpPort) StartDevice(bool isPanel, string id, params string[] options)
    {
        int lwrpPort = FreePort(), httpPort = FreePort();
        var state = new DeviceState(isPanel, Options.Parse([.. options, "--id", id, "--http", httpPort.ToString(), "--password", isPanel ? "secret" : ""]));
        _ = new LwrpServer(state).RunAsync(IPAddress.Loopback, lwrpPort, stop.Token);
        if (isPanel)
        {
            _ = PanelApi.RunAsync(state, "user", stop.Token);
        }

        return (state, lwrpPort);
    }

    /// <summary>What a Livewire advert of the device makes the server do.</summary>
    private Task<ICommand> AdvertAsync(int lwrpPort) => SendAsync(ApiCommand.Create().Lwrp("127.0.0.1", lwrpPort).Add());

    // The server's lists change on its own threads while the test reads them: a read that meets a change is tried again.
    private static async Task Until(Func<bool> condition, int seconds = 20)
    {
        bool Met()
        {
            try { return condition(); }
            catch (InvalidOperationException) { return false; }
        }

        for (var waited = 0; !Met(); waited += 100)
        {
            Assert.True(waited < seconds * 1000, "timed out");
            await Task.Delay(100);
        }
    }

    private static int Uploads(DeviceState state)
    {
        lock (state.Log)
        {
            return state.Log.Count(x => x.Contains("HTTP stored /api/d"));
        }
    }

    private static string GroupName(DeviceState state, string id)
    {
        lock (state.Lock)
        {
            return state.Api["groups"]?[id]?["name"]?.GetValue<string>();
        }
    }

    [Fact]
    public async Task ManualAdvertAddsThePanelOnlineWithItsSources()
    {
        var (_, lwrpPort) = StartDevice(true, "vip-t1", "--src", "2", "--dst", "1");

        await SendAsync(ApiCommand.Create().ManualAdvert("ma1").Add().AddParameters("IpAddress", "127.0.0.1", "LwrpPort", lwrpPort));

        await Until(() => DataService.Data.Sources.Count(x => x.Node == "vip-t1" && x.Index > 0) == 2);
        var intercom = DataService.Data.Intercoms.GetIntercom("vip-t1");
        Assert.True(intercom.IsOnline);
        Assert.Equal(lwrpPort, intercom.LwrpPort);
        Assert.True(intercom.IsFirmwareValid);
        Assert.Contains(DataService.Data.Sources, x => x.Node == "vip-t1" && x.Index == 2 && x.MulticastAddress == "239.192.3.234");
    }

    [Fact]
    public async Task IngestTakesThePanelsGroupsPartylinesIfbsVirtualPortsKeysAndGpioOnce()
    {
        var (_, lwrpPort) = StartDevice(true, "vip-t2", "--keys", "4");

        await AdvertAsync(lwrpPort);

        await Until(() => DataService.Data.GpoFunctions.Any(x => x.IntercomId == "vip-t2"));
        Assert.Equal(4, DataService.Data.Keys.Count(x => x.IntercomId == "vip-t2"));
        Assert.Equal(1, DataService.Data.GpiFunctions.Single().Port);
        Assert.Equal("Group 1", DataService.Data.Groups.Single().Name);
        Assert.Equal("Party 1", DataService.Data.PartyLines.Single().Name);
        Assert.Equal("IFB 1", DataService.Data.Ifbs.Single().Name);
        Assert.Equal("VP 1", DataService.Data.VirtualPorts.Single().Name);
    }

    [Fact]
    public async Task GroupRenameUploadsThePanelApiOnceAndAnUnchangedNameNothing()
    {
        var (state, lwrpPort) = StartDevice(true, "vip-t3", "--keys", "1");
        await AdvertAsync(lwrpPort);
        await Until(() => DataService.Data.Keys.Any(x => x.IntercomId == "vip-t3"));
        DataService.Data.IsIngestComplete = true; // as the ingest timer does
        await SendAsync(ApiCommand.Create().System("DataService").Update().AddParameter("IsIngestComplete", true));
        await Until(() => Uploads(state) > 0);
        int uploads = Uploads(state);

        await SendAsync(ApiCommand.Create().Group("1").Update().AddParameter("Name", "Stage"));
        await Until(() => GroupName(state, "1") == "Stage");
        await SendAsync(ApiCommand.Create().Group("1").Update().AddParameter("Name", "Stage"));
        await Task.Delay(1000);

        Assert.Equal(uploads + 1, Uploads(state));
    }

    [Fact]
    public async Task DestinationEditIsWrittenBackToTheNode()
    {
        var (state, lwrpPort) = StartDevice(false, "node-t4", "--dst", "2");
        await AdvertAsync(lwrpPort);
        await Until(() => DataService.Data.Destinations.Count(x => x.Node == "node-t4") == 2);
        var destination = DataService.Data.Destinations.Single(x => x.Node == "node-t4" && x.Index == 2);

        await SendAsync(ApiCommand.Create().Destination(destination.Id).Update().AddParameters("Name", "Studio Out", "MulticastAddress", "239.192.0.7"));

        await Until(() => state.Destinations[1].Name == "Studio Out");
        Assert.Equal("239.192.0.7", state.Destinations[1].Address);
    }

    [Fact]
    public async Task NodeGoesOfflineWhenItsConnectionDrops()
    {
        var (_, lwrpPort) = StartDevice(false, "node-t5");
        await AdvertAsync(lwrpPort);
        await Until(() => DataService.Data.Nodes.GetNode("node-t5")?.IsOnline == true);

        stop.Cancel();

        await Until(() => !DataService.Data.Nodes.GetNode("node-t5").IsOnline);
    }
}
