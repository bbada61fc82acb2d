extern alias stubs;

using System.Net;
using System.Text.Json.Nodes;
using Infinity.Server.Controllers;
using Infinity.Server.Services;
using Infinity.Server.Services.Docker;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using stubs::Infinity.Stubs;

namespace Infinity.Tests.Docker;

/// <summary>The server's DockerService and DockerController against the Docker Engine stand-in on a free loopback port.</summary>
public class DockerTests : IClassFixture<DockerTests.Engine>
{
	public class Engine : IDisposable
	{
		private readonly CancellationTokenSource stop = new();
		public readonly HttpClient Http;
		public readonly DataService Data;
		public readonly DockerService Docker;
		public readonly DockerController Controller;
		public readonly string HostId;

		public Engine()
		{
			int port = ServerTestBase.FreePort();
			_ = DockerEngine.RunAsync(Options.Parse(["--port", port.ToString(), "--images", "quay.io/alnoro/intercom:latest,quay.io/alnoro/intercom:3.2"]), stop.Token);
			Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}") };
			SpinWait.SpinUntil(() => { try { return Http.GetAsync("/_ping").Result.IsSuccessStatusCode; } catch { return false; } }, 10000);

			var app = Infinity.Server.Program.Build(["--DataPath", Directory.CreateTempSubdirectory("infinity-docker").FullName,
				"--Networking:Docker:Hosts:0:Name", "stand-in", "--Networking:Docker:Hosts:0:Host", Http.BaseAddress.ToString()]);
			Data = app.Services.GetRequiredService<DataService>();
			Docker = app.Services.GetRequiredService<DockerService>();
			Controller = new DockerController(Docker, Data);
			HostId = Data.Data.DockerServers.Single().Id;
			SpinWait.SpinUntil(() => Docker.GetDockerInfo(HostId).Result != null, 10000);
		}

		public void Dispose() => stop.Cancel();
	}

	private readonly Engine engine;

	public DockerTests(Engine engine) => this.engine = engine;

	private async Task<JsonNode> Inspect(string name) => JsonNode.Parse(await engine.Http.GetStringAsync($"/containers/{name}/json"));

	private async Task<Intercom> Provision(string name, int? core = null)
	{
		var intercom = new Intercom { Id = Infinity.Shared.Dtos.Data.GenerateId(), Name = name, Type = IntercomType.Vip, KeyCount = 8, DockerCoreIndex = core };
		engine.Data.Data.Intercoms.Add(intercom);
		var command = ApiCommandHelpers.Intercom(ApiCommand.Create(), intercom.Id).Add().AddParameters(("DockerServer", engine.HostId));
		await engine.Docker.AddIntercom(intercom, command);
		Assert.False(command.HasError);
		(intercom.DockerInstance, intercom.DockerContainerId) = await engine.Docker.FindContainer(intercom.Id);
		return intercom;
	}

	[Fact]
	public async Task ProvisioningCreatesAndStartsAVipContainer()
	{
		var intercom = await Provision("Provisioned", core: 2);

		var container = await Inspect(intercom.DockerContainerId);
		Assert.True(container["State"]!["Running"]!.GetValue<bool>());
		Assert.Matches("^/vip[0-9]+$", container["Name"]!.GetValue<string>());
		var env = container["Config"]!["Env"]!.AsArray().Select(x => x!.GetValue<string>()).ToList();
		Assert.Contains($"ID={intercom.Id}", env);
		Assert.Contains("DEVTYPE=vip8", env);
		Assert.Equal("2", container["HostConfig"]!["CpusetCpus"]!.GetValue<string>());
		Assert.Equal("host", container["HostConfig"]!["NetworkMode"]!.GetValue<string>());
	}

	[Fact]
	public async Task ContainersPageListsStopsStartsAndDeletes()
	{
		var id = (await Provision("Listed")).DockerContainerId;

		var listed = Assert.IsType<List<DockerContainer>>(Assert.IsType<OkObjectResult>(await engine.Controller.GetContainerDtos()).Value);
		Assert.Contains(listed, c => c.Id == id && c.State == "running" && "latest".Equals(c.ImageTag));
		Assert.IsType<OkObjectResult>(await engine.Controller.StopContainer(id));
		Assert.Equal("exited", (await Inspect(id))["State"]!["Status"]!.GetValue<string>());
		Assert.IsType<OkObjectResult>(await engine.Controller.StartContainer(id));
		Assert.Equal(true, Assert.IsType<OkObjectResult>(await engine.Controller.IsContainerStarted(id)).Value);
		Assert.IsType<OkResult>(await engine.Controller.DeleteContainer(id));
		Assert.Equal(HttpStatusCode.NotFound, (await engine.Http.GetAsync($"/containers/{id}/json")).StatusCode);
	}

	[Fact]
	public async Task ContainerTabReadsCpuSetsHostAndImages()
	{
		var intercom = await Provision("Pinned", core: 3);

		var cpu = Assert.IsType<Dictionary<string, DockerIntercomCoreList>>(Assert.IsType<OkObjectResult>(await engine.Controller.GetContainerCpuInfo(engine.HostId)).Value);
		Assert.Equal([3], cpu[intercom.DockerContainerId].Cores);
		Assert.Equal("Pinned", cpu[intercom.DockerContainerId].IntercomName);
		Assert.IsType<OkObjectResult>(await engine.Controller.GetHostDetails(engine.HostId));
		var images = Assert.IsType<List<DockerImage>>(Assert.IsType<OkObjectResult>(await engine.Controller.GetImages(engine.HostId)).Value);
		Assert.Equal(["3.2", "latest"], images.SelectMany(i => i.Tags).Order());
	}

	[Fact]
	public async Task ChangingTheImageRecreatesAndRemovingTheIntercomRemovesItsContainer()
	{
		var intercom = await Provision("Recreated");
		string name = (await Inspect(intercom.DockerContainerId))["Name"]!.GetValue<string>();
		var command = ApiCommandHelpers.Intercom(ApiCommand.Create(), intercom.Id).Update().AddParameters(("DockerServer", engine.HostId));

		await engine.Docker.RemoveIntercom(intercom, command);
		intercom.DockerImageId = "quay.io/alnoro/intercom:3.2";
		await engine.Docker.AddIntercom(intercom, command);
		var recreated = await Inspect(name.TrimStart('/'));
		Assert.NotEqual(intercom.DockerContainerId, recreated["Id"]!.GetValue<string>());
		Assert.Equal("quay.io/alnoro/intercom:3.2", recreated["Config"]!["Image"]!.GetValue<string>());

		(intercom.DockerInstance, intercom.DockerContainerId) = await engine.Docker.FindContainer(intercom.Id);
		await engine.Docker.RemoveIntercom(intercom, command);
		Assert.Equal(HttpStatusCode.NotFound, (await engine.Http.GetAsync($"/containers/{name.TrimStart('/')}/json")).StatusCode);
		Assert.False(command.HasError);
	}
}
