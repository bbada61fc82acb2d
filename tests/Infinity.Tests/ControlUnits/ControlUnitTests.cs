using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Xunit;

namespace Infinity.Tests.ControlUnits;

/// <summary>
/// Groups, IFBs, partylines, renderers, virtual ports and web links, each through the server's pipeline and its processor.
/// </summary>
public class ControlUnitTests : ServerTestBase
{
    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        Data.IsIngestComplete = true;
        Data.Intercoms.Add(new Intercom { Id = "vip-1", Name = "VIP 1", Type = (int)PanelTypes.VirtualPanel, IsOnline = true, RenderBudget = 10 });
        Data.Sources.Add(new Source { Id = "s1", Name = "Mic", Node = "vip-1" });
        Data.Destinations.Add(new Destination { Id = "d1", Name = "Speaker", Node = "node-1" });
        Data.VirtualPorts.Add(new VirtualPort { Id = "vp1", Name = "Port" });
    }

    private new async Task SendAsync(ApiCommand command)
    {
        var done = await base.SendAsync(command);
        Assert.False(done.HasError);
    }

    [Fact]
    public async Task GroupAdoptsAndReleasesItsMembers()
    {
        await SendAsync(ApiCommand.Create().Group("g1").Add(new Group { Id = "g1", Name = "Crew" }));
        foreach (var (type, id) in new[] { ("Source", "s1"), ("Destination", "d1"), ("Intercom", "vip-1"), ("VirtualPort", "vp1") })
            await SendAsync(ApiCommand.Create().Group("g1").Adopt(type, id));
        await SendAsync(ApiCommand.Create().Group("g1").Release("Source", "s1"));

        var group = Data.Groups.GetGroup("g1");
        Assert.Equal("|d1|vip-1|vp1", $"{string.Join(",", group.Sources)}|{string.Join(",", group.Destinations)}|{string.Join(",", group.Intercoms)}|{string.Join(",", group.VirtualPorts)}");
    }

    [Fact]
    public async Task RendererIsGeneratedForAGroupsDestinationAndFollowsItsDevice()
    {
        await SendAsync(ApiCommand.Create().Group("g1").Add(new Group { Id = "g1", Name = "Crew" }));
        await SendAsync(ApiCommand.Create().Group("g1").Adopt("Destination", "d1"));

        var renderer = Data.Renderers.Single(x => x.Destinations.Contains("d1"));
        Assert.Equal(("vip-1", "g1"), (renderer.DeviceId, renderer.CuList[RendererCUTypes.Group].Single()));

        await SendAsync(ApiCommand.Create().Renderer(renderer.Id).Update().AddParameter("DeviceId", "vip-2"));
        Assert.Equal("vip-2", Data.Renderers.GetRenderer(renderer.Id).DeviceId);
    }

    [Fact]
    public async Task IfbTakesProgramAndReverseSourcesDevicesByPriorityAndDestinations()
    {
        await SendAsync(ApiCommand.Create().Ifb("f1").Add(new Ifb { Id = "f1", Name = "IFB" }));
        await SendAsync(ApiCommand.Create().Ifb("f1").Adopt("ProgramSource", "s1"));
        await SendAsync(ApiCommand.Create().Ifb("f1").Adopt("ReverseSource", "s1"));
        await SendAsync(ApiCommand.Create().Ifb("f1").Adopt("Intercom", "vip-1").AddParameter("PRIORITY", 2));
        await SendAsync(ApiCommand.Create().Ifb("f1").Adopt("Destination", "d1"));
        await SendAsync(ApiCommand.Create().Ifb("f1").Update().AddParameter("Proirity2Dim", -96));

        var ifb = Data.Ifbs.GetIfb("f1");
        Assert.Equal(("s1", "s1", "vip-1", "d1", -96), (ifb.ProgramSource, ifb.ReverseSource, ifb.Intercoms[2].Single(), ifb.Destinations.Single(), ifb.Proirity2Dim));
    }

    [Fact]
    public async Task PartyLineIsAddedRenamedAndRemoved()
    {
        await SendAsync(ApiCommand.Create().PartyLine("p1").Add(new PartyLine { Id = "p1", Name = "PL" }));
        await SendAsync(ApiCommand.Create().PartyLine("p1").Adopt("Intercom", "vip-1"));
        await SendAsync(ApiCommand.Create().PartyLine("p1").Update().AddParameter("Name", "PL 2"));
        Assert.Equal(("PL 2", "vip-1"), (Data.PartyLines.GetPartyLine("p1").Name, Data.PartyLines.GetPartyLine("p1").Intercoms.Single()));

        await SendAsync(ApiCommand.Create().PartyLine("p1").Remove());
        Assert.Empty(Data.PartyLines);
    }

    [Fact]
    public async Task VirtualPortTakesASourceAndDestinationAndIsRenamed()
    {
        await SendAsync(ApiCommand.Create().VirtualPort("vp1").Adopt("Source", "s1"));
        await SendAsync(ApiCommand.Create().VirtualPort("vp1").Adopt("Destination", "d1"));
        await SendAsync(ApiCommand.Create().VirtualPort("vp1").Update().AddParameter("Name", "Port 2"));

        var port = Data.VirtualPorts.GetVirtualPort("vp1");
        Assert.Equal(("s1", "d1", "Port 2"), (port.Source, port.Destination, port.Name));
    }

    [Fact]
    public async Task RemovingADestinationReleasesItFromEveryControlUnit()
    {
        await SendAsync(ApiCommand.Create().Group("g1").Add(new Group { Id = "g1", Name = "Crew" }));
        await SendAsync(ApiCommand.Create().PartyLine("p1").Add(new PartyLine { Id = "p1", Name = "PL" }));
        await SendAsync(ApiCommand.Create().Ifb("f1").Add(new Ifb { Id = "f1", Name = "IFB" }));
        await SendAsync(ApiCommand.Create().Group("g1").Adopt("Destination", "d1"));
        await SendAsync(ApiCommand.Create().PartyLine("p1").Adopt("Destination", "d1"));
        await SendAsync(ApiCommand.Create().Ifb("f1").Adopt("Destination", "d1"));
        await SendAsync(ApiCommand.Create().VirtualPort("vp1").Adopt("Destination", "d1"));

        await SendAsync(ApiCommand.Create().Destination("d1").Remove());

        Assert.Empty(Data.Groups.GetGroup("g1").Destinations.Concat(Data.PartyLines.GetPartyLine("p1").Destinations).Concat(Data.Ifbs.GetIfb("f1").Destinations));
        Assert.Null(Data.VirtualPorts.GetVirtualPort("vp1").Destination);
    }

    [Fact]
    public async Task WebLinkIsEditedAndRemoved()
    {
        await SendAsync(ApiCommand.Create().WebLink("w1").Add().AddParameter("Address", "http://127.0.0.1:5460/"));
        await SendAsync(ApiCommand.Create().WebLink("w1").Update().AddParameter("UseProxy", true).AddParameter("ShowPreviewInKeys", true));
        Assert.True(Data.WebLinks.Single().UseProxy && Data.WebLinks.Single().ShowPreviewInKeys);

        await SendAsync(ApiCommand.Create().WebLink("w1").Remove());
        Assert.Empty(Data.WebLinks);
    }

    [Fact]
    public async Task SceneIfbIntercomMovedToAnotherPriorityLeavesTheFirst()
    {
        await SendAsync(ApiCommand.Create().Ifb("f1").Add(new Ifb { Id = "f1", Name = "IFB" }, "sc1"));
        await SendAsync(ApiCommand.Create().Ifb("f1").Adopt("Intercom", "vip-1", "sc1").AddParameter("PRIORITY", 1));
        await SendAsync(ApiCommand.Create().Ifb("f1").Adopt("Intercom", "vip-1", "sc1").AddParameter("PRIORITY", 2));

        var ifb = Data.Ifbs.GetIfb("f1", "sc1");
        Assert.Equal(["vip-1"], ifb.Intercoms.SelectMany(x => x.Value));
        Assert.Equal(["vip-1"], ifb.Intercoms[2]);
    }

    [Fact]
    public async Task RemovingAVirtualPortReleasesItFromItsPartyLine()
    {
        await SendAsync(ApiCommand.Create().PartyLine("p1").Add(new PartyLine { Id = "p1", Name = "PL" }));
        await SendAsync(ApiCommand.Create().PartyLine("p1").Adopt("VirtualPort", "vp1"));
        Assert.Equal(["vp1"], Data.PartyLines.GetPartyLine("p1").VirtualPorts);

        await SendAsync(ApiCommand.Create().VirtualPort("vp1").Remove());

        Assert.Empty(Data.PartyLines.GetPartyLine("p1").VirtualPorts);
    }
}
