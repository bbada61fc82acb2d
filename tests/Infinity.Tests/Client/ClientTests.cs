using Bunit;
using Infinity.Client;
using Infinity.Client.Pages;
using Infinity.Client.Js;
using Infinity.Client.Services;
using Infinity.Client.Components;
using Infinity.Client.Components.ApplicationBar;
using Infinity.Shared;
using Infinity.Shared.Helpers;
using System.Text.Json;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Infinity.Tests.Client;

public class ClientTests
{
    [Fact]
    public void DashboardListsTheDevicesInputsAndGroupsOfTheData()
    {
        using var context = new BunitContext();
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.JSInterop.Setup<BoundingClientRect>("getBoundingRect", _ => true).SetResult(new BoundingClientRect { Width = 800, Height = 600 });
        context.Services.AddSingleton(new HttpClient { BaseAddress = new Uri("http://localhost/") });
        context.Services.AddClientServices();
        var data = new Data();
        data.Intercoms.Add(new Intercom { Id = "i1", Name = "Studio Panel", IsOnline = true });
        data.Sources.Add(new Source { Id = "s1", Name = "Presenter Mic" });
        data.Groups.Add(new Group { Id = "g1", Name = "Camera Crew" });
        context.Services.GetRequiredService<DataService>().Data = data;

        var dashboard = context.Render<Dashboard>();

        dashboard.WaitForAssertion(() =>
        {
            Assert.Contains("Studio Panel", dashboard.Find("[data-id='i1']").TextContent);
            Assert.Contains("Presenter Mic", dashboard.Find("[data-id='s1']").TextContent);
            Assert.Contains("Camera Crew", dashboard.Find("[data-id='g1']").TextContent);
        });
    }

    [Fact]
    public async Task ServersLoginAnswerSetsTheUserAndOnlyAnAdminSeesUsersZonesAndSettings()
    {
        using var context = new BunitContext();
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.Services.AddSingleton(new HttpClient { BaseAddress = new Uri("http://localhost/") });
        context.Services.AddClientServices();
        var data = new Data();
        data.UserGroups.Add(new UserGroup { Id = "admins", Name = "Admin", IsAdmin = true, Users = ["u1"] });
        context.Services.GetRequiredService<DataService>().Data = data;
        var tabs = context.Render<Tabs>();
        Assert.Equal(["System", "Logout"], tabs.FindAll("span").Select(x => x.TextContent.Trim()));
        var answer = ApiCommand.Create().Security().Login().AddParameter("USERNAME", "\"admin\"").AddParameter("CONNECTIONID", "\"c1\"").AddParameter("USERID", "u1");
        var received = JsonSerializer.Deserialize<ApiCommand>(JsonSerializer.Serialize(answer));

        // The data refresh the login asks for finds no hub connection here.
        await Assert.ThrowsAsync<InvalidOperationException>(() => tabs.InvokeAsync(() => context.Services.GetRequiredService<CommandPipelineService>().ProcessCommand(received)));

        Assert.Equal("admin", context.Services.GetRequiredService<ApiService>().CurrentUser.Username);
        tabs.WaitForAssertion(() => Assert.Equal(["System", "Users", "Zones", "Settings", "Logout"], tabs.FindAll("span").Select(x => x.TextContent.Trim())));
    }

    [Fact]
    public void ShiftClickingTheSelectedItemAgainKeepsOnlyThatItemSelected()
    {
        using var context = new BunitContext();
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.JSInterop.Setup<BoundingClientRect>("getBoundingRect", _ => true).SetResult(new BoundingClientRect { Width = 800, Height = 600 });
        context.Services.AddSingleton(new HttpClient { BaseAddress = new Uri("http://localhost/") });
        context.Services.AddClientServices();
        IDataObject[] items = [new Source { Id = "s1", Name = "Mic 1" }, new Source { Id = "s2", Name = "Mic 2" }, new Source { Id = "s3", Name = "Mic 3" }];
        var list = context.Render<VirtualList>(p => p.Add(x => x.Items, items).Add(x => x.MultiSelect, true));

        list.FindAll("div[style^='position: absolute']")[0].Click();
        list.FindAll("div[style^='position: absolute']")[0].Click(new MouseEventArgs { ShiftKey = true });

        Assert.Equal(["s1"], list.Instance.SelectedItems.Select(x => x.Id));
    }

    [Fact]
    public void SearchingTheExpansionsListsOnlyThoseWhoseNameHoldsTheText()
    {
        using var context = new BunitContext();
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.Services.AddSingleton(new HttpClient { BaseAddress = new Uri("http://localhost/") });
        context.Services.AddClientServices();
        var list = context.Render<Infinity.Client.Components.Devices.Expansions>(p => p.Add(x => x.Data, [new ExpansionPanel { Id = "e1", Name = "Studio A" }, new ExpansionPanel { Id = "e2", Name = "Newsroom" }]));

        list.Find("input").Input("news");

        Assert.Equal(["e2"], list.FindComponents<DtoVisualizer>().Select(x => x.Instance.Data!.Id));
    }
}
