using System.Net;
using Bunit;
using Infinity.Client;
using AddDeviceDialog = Infinity.Client.Components.Devices.AddDeviceDialog;
using DeviceList = Infinity.Client.Components.Devices.Devices;
using Infinity.Client.Js;
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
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
}
