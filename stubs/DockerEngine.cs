// Plain stand-in for a Docker Engine (a server that runs containers on another machine), a host that can't be had here:
// the subset of the Engine's REST API that the server's DockerService calls through Docker.DotNet, over HTTP. It keeps
// its containers, execs and images in memory and runs nothing: starting a container only marks it running and writes
// the /config/settings.json the real image writes from its ID and LABEL, and an exec only answers the file test the
// server makes. Paths may carry the API-version prefix (/v1.xx/...).
using System.Formats.Tar;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Infinity.Stubs;

public static partial class DockerEngine
{
	private const string ApiVersion = "1.43";
	private const string NoTime = "0001-01-01T00:00:00Z";

	private class Container
	{
		public string Id = NewId();
		public string Name = "";
		public string ImageId = "";
		public JsonObject Config = new();
		public JsonObject HostConfig = new();
		public DateTime Created = DateTime.UtcNow;
		public string Status = "created";
		public int ExitCode;
		public string StartedAt = NoTime;
		public string FinishedAt = NoTime;
		public Dictionary<string, byte[]> Files = [];
	}

	private record Image(string Id, List<string> RepoTags, DateTime Created, long Size);

	private class Exec
	{
		public string Id = NewId();
		public string ContainerId = "";
		public List<string> Cmd = [];
		public bool Running;
		public int? ExitCode;
		public string Output = "";
	}

	private static readonly object Lock = new();
	private static readonly List<Container> Containers = [];
	private static readonly Dictionary<string, Exec> Execs = [];
	private static readonly List<Image> Images = [];

	public static async Task RunAsync(Options options, CancellationToken stop)
	{
		foreach (string tag in options.Get("images", "quay.io/alnoro/intercom:latest").Split(',', StringSplitOptions.RemoveEmptyEntries))
		{
			string reference = tag.Contains(':', StringComparison.Ordinal) && tag.LastIndexOf(':') > tag.LastIndexOf('/') ? tag : tag + ":latest";
			Images.Add(new Image("sha256:" + Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(reference))), [reference], DateTime.UtcNow, 100_000_000));
		}

		var builder = WebApplication.CreateSlimBuilder();
		builder.WebHost.UseUrls($"http://127.0.0.1:{options.Get("port", 2375)}");
		builder.Logging.SetMinimumLevel(LogLevel.Warning);
		var app = builder.Build();

		app.Use(async (context, next) =>
		{
			var path = context.Request.Path.Value ?? "";
			var version = VersionPrefixRegex().Match(path);
			if (version.Success)
			{
				context.Request.Path = path[version.Length..];
			}

			await next(context);
			Console.WriteLine($"{DateTime.UtcNow:O} {context.Request.Method} {path}{context.Request.QueryString} -> {context.Response.StatusCode}");
		});

		app.MapGet("/_ping", () => Results.Text("OK"));
		app.MapGet("/version", () => Json(new JsonObject
		{
			["Version"] = "24.0.0-stand-in", ["ApiVersion"] = ApiVersion, ["MinAPIVersion"] = "1.12", ["GitCommit"] = "", ["GoVersion"] = "",
			["Os"] = "linux", ["Arch"] = "amd64", ["KernelVersion"] = Environment.OSVersion.Version.ToString(), ["BuildTime"] = "",
		}));
		app.MapGet("/info", () =>
		{
			lock (Lock)
			{
				return Json(new JsonObject
				{
					["ID"] = Environment.MachineName, ["Name"] = Environment.MachineName,
					["Containers"] = Containers.Count, ["ContainersRunning"] = Containers.Count(c => c.Status == "running"), ["ContainersPaused"] = 0,
					["ContainersStopped"] = Containers.Count(c => c.Status != "running"), ["Images"] = Images.Count,
					["Driver"] = "overlay2", ["NCPU"] = Environment.ProcessorCount, ["MemTotal"] = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes,
					["ServerVersion"] = "24.0.0-stand-in", ["OperatingSystem"] = "Infinity Docker Engine stand-in", ["OSType"] = "linux",
					["Architecture"] = "x86_64", ["KernelVersion"] = Environment.OSVersion.Version.ToString(),
				});
			}
		});
		app.MapGet("/containers/json", (HttpRequest request) =>
		{
			bool all = request.Query["all"] is var a && (a == "1" || a.ToString().Equals("true", StringComparison.OrdinalIgnoreCase));
			lock (Lock)
			{
				return Json(new JsonArray([.. Containers.Where(c => all || c.Status == "running").Select(c => (JsonNode)new JsonObject
				{
					["Id"] = c.Id, ["Names"] = new JsonArray(c.Name), ["Image"] = c.Config["Image"]?.DeepClone(), ["ImageID"] = c.ImageId, ["Command"] = "",
					["Created"] = new DateTimeOffset(c.Created).ToUnixTimeSeconds(), ["State"] = c.Status, ["Status"] = StatusText(c),
					["Ports"] = new JsonArray(), ["Labels"] = c.Config["Labels"]?.DeepClone() ?? new JsonObject(),
					["HostConfig"] = new JsonObject { ["NetworkMode"] = c.HostConfig["NetworkMode"]?.DeepClone() ?? "default" }, ["Mounts"] = Mounts(c),
				})]));
			}
		});
		app.MapPost("/containers/create", async (HttpRequest request) =>
		{
			var body = await JsonNode.ParseAsync(request.Body) as JsonObject ?? [];
			string name = "/" + (request.Query["name"].FirstOrDefault() ?? Guid.NewGuid().ToString("N")[..12]).TrimStart('/');
			string imageName = body["Image"]?.GetValue<string>() ?? "";
			lock (Lock)
			{
				if (Containers.Any(c => c.Name == name))
				{
					return Error(409, $"Conflict. The container name \"{name}\" is already in use.");
				}

				if (FindImage(imageName) is not { } image)
				{
					return Error(404, $"No such image: {imageName}");
				}

				var hostConfig = body["HostConfig"] as JsonObject ?? [];
				body.Remove("HostConfig");
				var container = new Container { Name = name, ImageId = image.Id, Config = body, HostConfig = hostConfig };
				Containers.Add(container);
				return Json(new JsonObject { ["Id"] = container.Id, ["Warnings"] = new JsonArray() }, 201);
			}
		});
		app.MapGet("/containers/{id}/json", (string id) => WithContainer(id, c => Json(new JsonObject
		{
			["Id"] = c.Id, ["Created"] = c.Created.ToString("O"), ["Path"] = "", ["Args"] = new JsonArray(),
			["State"] = new JsonObject
			{
				["Status"] = c.Status, ["Running"] = c.Status == "running", ["Paused"] = false, ["Restarting"] = false, ["OOMKilled"] = false,
				["Dead"] = false, ["Pid"] = c.Status == "running" ? 1 : 0, ["ExitCode"] = c.ExitCode, ["Error"] = "", ["StartedAt"] = c.StartedAt, ["FinishedAt"] = c.FinishedAt,
			},
			["Image"] = c.ImageId, ["Name"] = c.Name, ["RestartCount"] = 0, ["Driver"] = "overlay2", ["Platform"] = "linux",
			["HostConfig"] = c.HostConfig.DeepClone(), ["Config"] = c.Config.DeepClone(), ["Mounts"] = Mounts(c), ["NetworkSettings"] = new JsonObject(),
		})));
		app.MapPost("/containers/{id}/start", (string id) => WithContainer(id, c =>
		{
			if (c.Status == "running")
			{
				return Results.StatusCode(304);
			}

			c.Status = "running";
			c.StartedAt = DateTime.UtcNow.ToString("O");
			WriteSettings(c);
			return Results.NoContent();
		}));
		app.MapPost("/containers/{id}/stop", (string id) => WithContainer(id, c =>
		{
			if (c.Status != "running")
			{
				return Results.StatusCode(304);
			}

			c.Status = "exited";
			c.ExitCode = 0;
			c.FinishedAt = DateTime.UtcNow.ToString("O");
			return Results.NoContent();
		}));
		app.MapDelete("/containers/{id}", (string id, HttpRequest request) => WithContainer(id, c =>
		{
			if (c.Status == "running" && request.Query["force"] is var f && f != "1" && !f.ToString().Equals("true", StringComparison.OrdinalIgnoreCase))
			{
				return Error(409, $"You cannot remove a running container {c.Id}. Stop the container before attempting removal or force remove");
			}

			Containers.Remove(c);
			return Results.NoContent();
		}));
		app.MapGet("/containers/{id}/archive", (string id, HttpRequest request, HttpResponse response) => WithContainer(id, c =>
		{
			string path = request.Query["path"].FirstOrDefault() ?? "";
			if (!c.Files.TryGetValue(path, out var content))
			{
				return Error(404, $"Could not find the file {path} in container {id}");
			}

			string name = Path.GetFileName(path);
			var stat = new JsonObject { ["name"] = name, ["size"] = content.Length, ["mode"] = 420, ["mtime"] = DateTime.UtcNow.ToString("O"), ["linkTarget"] = "" };
			response.Headers["X-Docker-Container-Path-Stat"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(stat.ToJsonString()));
			using var tar = new MemoryStream();
			using (var writer = new TarWriter(tar, TarEntryFormat.Ustar, leaveOpen: true))
			{
				writer.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, name) { DataStream = new MemoryStream(content) });
			}

			return Results.Bytes(tar.ToArray(), "application/x-tar");
		}));
		app.MapPost("/containers/{id}/exec", async (string id, HttpRequest request) =>
		{
			var body = await JsonNode.ParseAsync(request.Body) as JsonObject ?? [];
			return WithContainer(id, c =>
			{
				if (c.Status != "running")
				{
					return Error(409, $"Container {c.Id} is not running");
				}

				var exec = new Exec { ContainerId = c.Id, Cmd = [.. (body["Cmd"] as JsonArray ?? []).Select(x => x?.GetValue<string>() ?? "")] };
				Execs[exec.Id] = exec;
				return Json(new JsonObject { ["Id"] = exec.Id }, 201);
			});
		});
		app.MapPost("/exec/{id}/start", async (string id, HttpResponse response) =>
		{
			Exec? exec;
			lock (Lock)
			{
				if (!Execs.TryGetValue(id, out exec))
				{
					return Error(404, $"No such exec instance: {id}");
				}

				var container = Containers.FirstOrDefault(c => c.Id == exec.ContainerId);
				(exec.ExitCode, exec.Output) = container == null ? (126, "") : Run(container, exec.Cmd);
				exec.Running = false;
			}

			// The attached start's output is a raw stream that ends when the connection closes, as the Engine's hijacked one does.
			response.Headers.TransferEncoding = "identity";
			response.ContentType = "application/vnd.docker.raw-stream";
			await response.Body.WriteAsync(Frame(exec.Output));
			return Results.Empty;
		});
		app.MapGet("/exec/{id}/json", (string id) =>
		{
			lock (Lock)
			{
				return Execs.TryGetValue(id, out var exec)
					? Json(new JsonObject
					{
						["ID"] = exec.Id, ["ContainerID"] = exec.ContainerId, ["Running"] = exec.Running, ["ExitCode"] = exec.ExitCode, ["Pid"] = 0,
						["ProcessConfig"] = new JsonObject { ["entrypoint"] = exec.Cmd.FirstOrDefault() ?? "", ["arguments"] = new JsonArray([.. exec.Cmd.Skip(1).Select(x => (JsonNode)x)]) },
					})
					: Error(404, $"No such exec instance: {id}");
			}
		});
		app.MapGet("/images/json", () =>
		{
			lock (Lock)
			{
				return Json(new JsonArray([.. Images.Select(i => (JsonNode)new JsonObject
				{
					["Id"] = i.Id, ["ParentId"] = "", ["RepoTags"] = new JsonArray([.. i.RepoTags.Select(t => (JsonNode)t)]), ["RepoDigests"] = new JsonArray(),
					["Created"] = new DateTimeOffset(i.Created).ToUnixTimeSeconds(), ["Size"] = i.Size, ["SharedSize"] = -1, ["Labels"] = new JsonObject(),
					["Containers"] = Containers.Count(c => c.ImageId == i.Id),
				})]));
			}
		});
		app.MapGet("/images/{**rest}", (string rest) =>
		{
			if (!rest.EndsWith("/json", StringComparison.Ordinal))
			{
				return Error(404, "page not found");
			}

			string name = Uri.UnescapeDataString(rest[..^"/json".Length]);
			lock (Lock)
			{
				return FindImage(name) is { } i
					? Json(new JsonObject
					{
						["Id"] = i.Id, ["RepoTags"] = new JsonArray([.. i.RepoTags.Select(t => (JsonNode)t)]), ["RepoDigests"] = new JsonArray(), ["Parent"] = "",
						["Created"] = i.Created.ToString("O"), ["Size"] = i.Size, ["Architecture"] = "amd64", ["Os"] = "linux", ["Config"] = new JsonObject(),
					})
					: Error(404, $"No such image: {name}");
			}
		});

		await app.StartAsync(stop);
		Console.WriteLine($"Docker Engine stand-in listening on http://127.0.0.1:{options.Get("port", 2375)} with images {string.Join(", ", Images.SelectMany(i => i.RepoTags))}");
		await Task.Delay(Timeout.Infinite, stop).ContinueWith(_ => { });
		await app.StopAsync();
	}

	private static IResult WithContainer(string id, Func<Container, IResult> action)
	{
		lock (Lock)
		{
			var container = Containers.FirstOrDefault(c => c.Id == id || c.Name == "/" + id.TrimStart('/'))
				?? (id.Length >= 4 ? Containers.SingleOrDefault(c => c.Id.StartsWith(id, StringComparison.Ordinal)) : null);
			return container == null ? Error(404, $"No such container: {id}") : action(container);
		}
	}

	private static Image? FindImage(string name)
	{
		string tagged = name.LastIndexOf(':') > name.LastIndexOf('/') ? name : name + ":latest";
		return Images.FirstOrDefault(i => i.RepoTags.Contains(tagged) || i.Id == name || (name.Length >= 4 && i.Id.StartsWith("sha256:" + name.Replace("sha256:", ""), StringComparison.Ordinal)));
	}

	/// <summary>The intercom image writes /config/settings.json from its ID and LABEL when it starts with /config mounted.</summary>
	private static void WriteSettings(Container c)
	{
		var env = (c.Config["Env"] as JsonArray ?? []).Select(x => x?.GetValue<string>() ?? "").Select(x => x.Split('=', 2)).Where(x => x.Length == 2).ToDictionary(x => x[0], x => x[1]);
		if (env.TryGetValue("ID", out var id) && Mounts(c).Any(m => m?["Destination"]?.GetValue<string>() == "/config"))
		{
			var settings = new JsonObject { ["main"] = new JsonObject { ["id"] = id, ["label"] = env.GetValueOrDefault("LABEL", id) } };
			c.Files["/config/settings.json"] = Encoding.UTF8.GetBytes(settings.ToJsonString());
		}
	}

	/// <summary>Runs what a container with no processes can: the shell file test `[ -f "$1" ] && echo exists` the server sends.</summary>
	private static (int ExitCode, string Output) Run(Container c, List<string> cmd)
	{
		if (cmd.Count >= 5 && cmd[0] == "sh" && cmd[1] == "-c" && cmd[2].StartsWith("[ -f \"$1\" ]", StringComparison.Ordinal))
		{
			return c.Files.ContainsKey(cmd[4]) ? (0, "exists\n") : (1, "");
		}

		return (127, $"{cmd.FirstOrDefault()}: not found in the Docker Engine stand-in\n");
	}

	/// <summary>Output in Docker's multiplexed stream form: a stdout frame header (type 1, big-endian size), then the bytes.</summary>
	private static byte[] Frame(string output)
	{
		byte[] data = Encoding.UTF8.GetBytes(output);
		return data.Length == 0 ? [] : [1, 0, 0, 0, (byte)(data.Length >> 24), (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)data.Length, .. data];
	}

	private static JsonArray Mounts(Container c) => new([.. (c.HostConfig["Binds"] as JsonArray ?? []).Select(b => b?.GetValue<string>().Split(':') ?? []).Where(p => p.Length >= 2).Select(p => (JsonNode)new JsonObject
	{
		["Type"] = "bind", ["Source"] = p[0], ["Destination"] = p[1], ["Mode"] = p.Length > 2 ? p[2] : "",
		["RW"] = !(p.Length > 2 && p[2].Split(',').Contains("ro")), ["Propagation"] = "rprivate",
	})]);

	private static string StatusText(Container c) => c.Status switch
	{
		"running" => $"Up {(int)(DateTime.UtcNow - DateTime.Parse(c.StartedAt).ToUniversalTime()).TotalSeconds} seconds",
		"exited" => $"Exited ({c.ExitCode}) {(int)(DateTime.UtcNow - DateTime.Parse(c.FinishedAt).ToUniversalTime()).TotalSeconds} seconds ago",
		_ => "Created",
	};

	private static IResult Json(JsonNode node, int status = 200) => Results.Text(node.ToJsonString(), "application/json", statusCode: status);

	private static IResult Error(int status, string message) => Json(new JsonObject { ["message"] = message }, status);

	private static string NewId() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32));

	[GeneratedRegex("^/v[0-9.]+(?=/)")]
	private static partial Regex VersionPrefixRegex();
}
