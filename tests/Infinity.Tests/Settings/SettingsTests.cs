using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json;
using Bunit;
using Infinity.Client;
using Infinity.Client.Components;
using Infinity.Server.Services.Configuration;
using Infinity.Server.Services.InfinityApi;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Infinity.Tests.Settings;

/// <summary>
/// The Settings tab, bug report, terminal and JSON API jobs, each against a server started as Program does.
/// </summary>
public class SettingsTests : ServerTestBase
{
    [Fact]
    public async Task SavedConfigurationIsWrittenReloadedAndKeptAfterRestart()
    {
        var configService = ActivatorUtilities.CreateInstance<ConfigService>(app.Services);

        await configService.SetConfig("{\"Panels\":{\"DefaultUsername\":\"paneladmin\",\"RendererChannelRange\":{\"Start\":5000,\"End\":5100}}}");

        Assert.Contains("paneladmin", File.ReadAllText(Path.Combine(dataPath, "appsettings.user.json")));
        Assert.Equal("paneladmin", app.Configuration["Panels:DefaultUsername"]);
        Assert.Equal(5000, DataService.Data.MinRendererChannelNumber);
        await StopServerAsync();
        await StartServerAsync();
        Assert.Equal("paneladmin", app.Configuration["Panels:DefaultUsername"]);
    }

    [Fact]
    public void ConfigurationRefusesAnInvalidIpRangeWithItsMessage()
    {
        using var context = new BunitContext();
        var field = context.Render<InputField>(parameters => parameters
            .Add(x => x.ValidationRules, [ValidationTemplates.VALID_IP_RANGE]));

        field.Find("input").Input("10.0.0.1-abc");

        field.WaitForAssertion(() => Assert.Contains(ValidationTemplates.VALID_IP_RANGE.Message, field.Markup));
    }

    [Fact]
    public async Task FirmwareUploadedInChunksIsListedWithItsVersion()
    {
        var package = new MemoryStream();
        using (var zip = new ZipArchive(package, ZipArchiveMode.Create, true))
        using (var writer = new StreamWriter(zip.CreateEntry("info.txt").Open()))
        {
            writer.Write("4.2.1\nbuild 7\n");
        }
        var bytes = package.ToArray();
        var api = app.Services.GetRequiredService<InfinityApiService>();

        await api.UploadFirmwareChunk("vip.zip", 0, bytes[..100]);
        await api.UploadFirmwareChunk("vip.zip", 100, bytes[100..]);
        await SendAsync(ApiCommand.Create().Firmware("vip.zip").AddUpdate());

        Assert.Equal("4.2.1", DataService.Data.Firmwares.Single(x => x.FileName == "vip.zip").Version);
    }

    [Fact]
    public async Task UploadedDatabaseReplacesTheServersData()
    {
        using var client = await LoginAsync();
        var data = new Data();
        data.Groups.Add(new Infinity.Shared.Dtos.Group { Id = "g-uploaded", Name = "Uploaded" });

        var response = await client.PostAsync("database", new StringContent(JsonSerializer.Serialize(data), Encoding.UTF8, "application/json"));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("Uploaded", DataService.Data.Groups.Single().Name);
    }

    [Fact]
    public async Task LogIsShownNewestLineFirst()
    {
        File.WriteAllLines(Path.Combine(dataPath, "log20260101.log"), ["first", "second", "third"]);
        using var client = await LoginAsync();

        var log = await client.GetStringAsync("api/log/GetLog/log20260101.log");

        Assert.Equal(["third", "second", "first"], log.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
    }

    [Fact]
    public async Task ManualAdvertIsAddedAndRemoved()
    {
        await SendAsync(ApiCommand.Create().ManualAdvert("ma1").Add(new ManualAdvert { Id = "ma1", IpAddress = "127.0.0.1", LwrpPort = 9 }));
        Assert.Equal(9, DataService.Data.ManualAdverts.Single(x => x.Id == "ma1").LwrpPort);

        await SendAsync(ApiCommand.Create().ManualAdvert("ma1").Remove());
        Assert.DoesNotContain(DataService.Data.ManualAdverts, x => x.Id == "ma1");
    }

    [Fact]
    public async Task BugReportZipHoldsWhatTheFormAskedFor()
    {
        using var client = await LoginAsync();
        await client.PostAsync("BugReport", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["Name"] = "Tess Tester",
            ["Description"] = "Keys stop working",
            ["IncludeDatabase"] = "true",
            ["__RequestVerificationToken"] = await FormTokenAsync(client, "BugReport"),
        }));
        using var zip = new ZipArchive(await client.GetStreamAsync("bugreportdownload"));

        Assert.Equal(["BugReport.txt", "db.dat"], zip.Entries.Select(x => x.Name).Order());
        Assert.Contains("Tess Tester", new StreamReader(zip.GetEntry("BugReport.txt")!.Open()).ReadToEnd());
    }

    [Fact]
    public async Task TerminalLineRunsAsACommand()
    {
        var command = (ApiCommand)new ApiCommand().Parse("GROUP + NAME:TermGroup");

        await SendAsync(command);

        Assert.Contains(DataService.Data.Groups, x => x.Name == "TermGroup");
    }

    [Fact]
    public async Task JsonApiRunsAPostedCommandAndServesTheData()
    {
        using var client = await LoginAsync();

        var reply = await client.PostAsync("api", new StringContent("{\"commandString\":\"GROUP\",\"commandOperator\":\"ADD\",\"parameters\":{\"name\":\"Api Group\"}}", Encoding.UTF8, "application/json"));

        Assert.Equal(HttpStatusCode.OK, reply.StatusCode);
        Assert.Contains("Api Group", await client.GetStringAsync("api/db"));
        Assert.Contains("127.0.0.1", await client.GetStringAsync("nic"));
    }
}
