using System.Net;
using Bunit;
using Infinity.Client;
using AddDeviceDialog = Infinity.Client.Components.Devices.AddDeviceDialog;
using DeviceList = Infinity.Client.Components.Devices.Devices;
using DialogViewer = Infinity.Client.Components.Dialogs.DialogViewer;
using GpiPortList = Infinity.Client.Components.GpiPorts.GpiPorts;
using GpoPortList = Infinity.Client.Components.GpoPorts.GpoPorts;
using Infinity.Client.Js;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Infinity.Tests.SystemTab;

public class SystemTabClientTests
{
    // Answers the add-device dialog's name check as the server's ValidationController would.
    private sealed class NameExistsHandler(string usedName) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var name = Uri.UnescapeDataString(request.RequestUri!.Query.Split("name=")[1]);
            var used = string.Equals(name, usedName, StringComparison.OrdinalIgnoreCase);
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(used ? "true" : "false") });
        }
    }

    private static BunitContext CreateContext(Data data, string usedName = "")
    {
        var context = new BunitContext();
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.JSInterop.Setup<BoundingClientRect>("getBoundingRect", _ => true).SetResult(new BoundingClientRect { Width = 800, Height = 600 });
        context.Services.AddSingleton(new HttpClient(new NameExistsHandler(usedName)) { BaseAddress = new Uri("http://localhost/") });
        context.Services.AddClientServices();
        context.Services.GetRequiredService<DataService>().Data = data;
        return context;
    }

    [Fact]
    public void DeviceFiltersHideAKindAndSearchNarrowsTheList()
    {
        var data = new Data();
        data.Intercoms.Add(new Intercom { Id = "i1", Name = "Studio Panel", Type = 1, IsOnline = true });
        data.VirtualPorts.Add(new VirtualPort { Id = "v1", Name = "Talk Port" });
        data.WebLinks.Add(new WebLink { Id = "w1", Name = "Studio Site" });
        using var context = CreateContext(data);
        var devices = context.Render<DeviceList>();
        string[] Shown() => devices.FindAll("[data-id='i1'], [data-id='v1'], [data-id='w1']").Select(x => x.GetAttribute("data-id")).Distinct().Order().ToArray();
        devices.WaitForAssertion(() => Assert.Equal(["i1", "v1", "w1"], Shown()));

        devices.FindAll("p.absolute").Single(x => x.TextContent == "VP").ParentElement!.Click();
        devices.WaitForAssertion(() => Assert.Equal(["i1", "w1"], Shown()));

        devices.Find("input[placeholder]").Input("panel");
        devices.WaitForAssertion(() => Assert.Equal(["i1"], Shown()));
    }

    [Fact]
    public void AddDeviceDialogRefusesAnEmptyOrUsedNameAndSendsAFreeOne()
    {
        var data = new Data();
        data.Intercoms.Add(new Intercom { Id = "i1", Name = "Studio Panel" });
        using var context = CreateContext(data, "Studio Panel");
        var state = context.Services.GetRequiredService<StateService>();
        var dialog = context.Render<AddDeviceDialog>();
        void ClickAdd() => dialog.FindAll("[data-type=button]").Single(x => x.TextContent.Contains("ADD ONE")).Click();

        dialog.WaitForAssertion(() => Assert.Contains("A value is required", dialog.Markup));
        ClickAdd();
        Assert.Null(state.CurrentAddItemId);

        dialog.Find("input.form-input").Input("Studio Panel");
        dialog.WaitForAssertion(() => Assert.Contains("Device name used", dialog.Markup));
        ClickAdd();
        Assert.Null(state.CurrentAddItemId);

        dialog.Find("input.form-input").Input("Studio Two");
        dialog.WaitForAssertion(() => Assert.DoesNotContain("Device name used", dialog.Markup));
        ClickAdd();
        Assert.NotNull(state.CurrentAddItemId);
    }

    [Fact]
    public void GpiPortListAssignOpensTheSceneDialogForTheSelectedPin()
    {
        var data = new Data();
        data.Intercoms.Add(new Intercom { Id = "i1", Name = "Studio Panel", IpAddress = "127.0.0.1" });
        data.GpiPorts.Add(new GpiPort { Id = "gp1", Node = "i1", Index = 1, IsIntercom = true });
        data.UserGroups.Add(new UserGroup { Id = "admins", IsAdmin = true });
        using var context = CreateContext(data);
        context.Services.GetRequiredService<StateService>().SelectedGpiPin = context.Services.GetRequiredService<DataService>().GpiPins[0];
        var dialogs = context.Render<DialogViewer>();
        var ports = context.Render<GpiPortList>();

        ports.Find("[data-id=gpiPortsAssign]").Click();
        dialogs.Render();

        Assert.Contains("Assign to Scene", dialogs.Markup);
    }

    [Fact]
    public async Task RemovingAGpiAndAGpoPortDropsTheirPinsFromTheOpenLists()
    {
        var data = new Data();
        data.Nodes.Add(new Node { Id = "n1", Name = "Node 1" });
        data.GpiPorts.Add(new GpiPort { Id = "gi1", Node = "n1", Index = 1 });
        data.GpiPorts.Add(new GpiPort { Id = "gi2", Node = "n1", Index = 2 });
        data.GpoPorts.Add(new GpoPort { Id = "go1", Node = "n1", Index = 1 });
        data.GpoPorts.Add(new GpoPort { Id = "go2", Node = "n1", Index = 2 });
        using var context = CreateContext(data);
        var pipeline = context.Services.GetRequiredService<CommandPipelineService>();
        var gpis = context.Render<GpiPortList>();
        var gpos = context.Render<GpoPortList>();
        gpis.WaitForAssertion(() => Assert.Contains("PORT: 1 PIN: 1", gpis.Markup));
        gpos.WaitForAssertion(() => Assert.Contains("PORT: 1 PIN: 1", gpos.Markup));

        await gpis.InvokeAsync(() => pipeline.ProcessCommand(ApiCommand.Create().GpiPort("gi1").Remove()));
        await gpos.InvokeAsync(() => pipeline.ProcessCommand(ApiCommand.Create().GpoPort("go1").Remove()));

        gpis.WaitForAssertion(() => Assert.DoesNotContain("PORT: 1 ", gpis.Markup));
        gpos.WaitForAssertion(() => Assert.DoesNotContain("PORT: 1 ", gpos.Markup));
        Assert.Contains("PORT: 2 PIN: 5", gpis.Markup);
        Assert.Contains("PORT: 2 PIN: 5", gpos.Markup);
    }

    [Fact]
    public async Task DroppingAGpiOrGpoPinOnTheBackgroundWithNoIntercomSelectedDoesNotThrow()
    {
        var data = new Data();
        data.Nodes.Add(new Node { Id = "n1", Name = "Node 1" });
        data.GpiPorts.Add(new GpiPort { Id = "gi1", Node = "n1", Index = 1 });
        data.GpoPorts.Add(new GpoPort { Id = "go1", Node = "n1", Index = 1 });
        using var context = CreateContext(data);
        context.Services.GetRequiredService<StateService>().CurrentApplicationTab = ApplicationTabs.System;
        var pins = context.Services.GetRequiredService<DataService>();
        var dragDrop = context.Services.GetRequiredService<DragDropService>();

        dragDrop.DraggedItem = pins.GpiPins[0];
        Assert.Null(await Record.ExceptionAsync(() => dragDrop.Dropped()));
        dragDrop.DraggedItem = pins.GpoPins[0];
        Assert.Null(await Record.ExceptionAsync(() => dragDrop.Dropped()));
    }
}
