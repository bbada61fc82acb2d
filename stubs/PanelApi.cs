// Plain stand-in for an intercom or expansion panel, a host that can't be had here: the panel's HTTP API.
// GET /api/s serves the panel's API JSON from memory and PUT /api/d stores what the server uploads; the JSON names are
// the ones the server's API models (ApiD, ApiMainD, ApiKey, ApiPartyLine, ApiIfb, ApiPeer, ApiVirtualPort, ApiGroup,
// ApiRenderer, ApiSource, ApiGpioFunctionList, ApiFirmware) give in their JsonPropertyName attributes.
using System.Formats.Tar;
using System.IO.Compression;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Infinity.Stubs;

public static class PanelApi
{
	private const string Ok = "{\"ret\":\"OK\"}";

	public static async Task RunAsync(DeviceState state, string user, CancellationToken stop)
	{
		var builder = WebApplication.CreateSlimBuilder();
		builder.WebHost.UseUrls($"http://{state.Address}:{state.HttpPort}");
		builder.Logging.SetMinimumLevel(LogLevel.Warning);
		var app = builder.Build();

		app.Use(async (context, next) =>
		{
			if (context.Request.Headers.Authorization.ToString() != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{user}:{state.Password}")))
			{
				context.Response.StatusCode = StatusCodes.Status401Unauthorized;
				context.Response.Headers.WWWAuthenticate = "Basic realm=\"panel\"";
			}
			else
			{
				await next(context);
			}

			state.Write($"HTTP {context.Request.Method} {context.Request.Path} -> {context.Response.StatusCode}");
		});

		app.MapGet("/api/s", () => Json(state, () => state.Api.ToJsonString()));
		app.MapPut("/api/d", async (HttpRequest request) =>
		{
			if (await JsonNode.ParseAsync(request.Body) is not JsonObject sent)
			{
				return Results.Text("{\"ret\":\"ERROR\"}", "application/json", statusCode: 400);
			}

			lock (state.Lock)
			{
				state.StoreApi(sent);
			}

			state.Write($"HTTP stored /api/d: {string.Join(", ", sent.Select(x => x.Key))}");
			return Results.Text(Ok, "application/json");
		});
		app.MapGet("/api/firmware", () => Json(state, () => state.Firmware.ToJsonString()));
		app.MapPost("/api/firmware", async (HttpRequest request) =>
		{
			var form = await request.ReadFormAsync();
			var file = form.Files.GetFile("FIRMWARE") ?? form.Files.FirstOrDefault();
			if (file == null)
			{
				return Results.Text("{\"ret\":\"ERROR\"}", "application/json", statusCode: 400);
			}

			lock (state.Lock)
			{
				string other = state.Firmware["Current bank"]!.GetValue<string>() == "0" ? "1" : "0";
				string name = form["FIRMWARE"].FirstOrDefault() ?? file.FileName;
				state.Firmware["bank" + other] = Path.GetFileName(name);
				state.Firmware["Target bank"] = other;
				state.Write($"HTTP firmware {name} ({file.Length} bytes) stored in bank {other}");
			}

			return Results.Text(Ok, "application/json");
		});
		app.MapPut("/api/firmware", async (HttpRequest request) =>
		{
			var sent = await JsonNode.ParseAsync(request.Body) as JsonObject;
			lock (state.Lock)
			{
				if (sent?["current_bank"]?.GetValue<string>() is "0" or "1")
				{
					state.Firmware["Current bank"] = sent["current_bank"]!.GetValue<string>();
					state.Firmware["Target bank"] = sent["current_bank"]!.GetValue<string>();
				}

				if (sent?["reboot"] is JsonValue reboot)
				{
					state.Firmware["reboot"] = reboot.GetValue<int>();
				}
			}

			return Results.Text(Ok, "application/json");
		});
		app.MapGet("/logs.tgz", () => Results.File(LogArchive(state), "application/gzip", "logs.tgz"));
		app.MapGet("/api/dev", () => Json(state, () => new JsonObject
		{
			["id"] = state.Id,
			["label"] = state.Label,
			["model"] = state.Model,
			["product"] = state.Product,
			["firmware"] = state.Firmware["bank" + state.Firmware["Current bank"]]!.DeepClone(),
			["http_port"] = state.HttpPort,
		}.ToJsonString()));
		app.MapGet("/api/imd", () => Json(state, () => new JsonObject
		{
			["src"] = new JsonArray([.. state.Sources.Select(p => (JsonNode)new JsonObject { ["name"] = p.Name, ["rtpa"] = p.Address, ["rtpe"] = p.Enabled })]),
			["dst"] = new JsonArray([.. state.Destinations.Select(p => (JsonNode)new JsonObject { ["name"] = p.Name, ["addr"] = p.Address })]),
			["gpi"] = new JsonArray([.. state.Gpi.Select(p => (JsonNode)p)]),
			["gpo"] = new JsonArray([.. state.Gpo.Select(p => (JsonNode)p)]),
		}.ToJsonString()));

		await app.StartAsync(stop);
		state.Write($"HTTP listening on {state.Address}:{state.HttpPort}");
		await Task.Delay(Timeout.Infinite, stop).ContinueWith(_ => { });
		await app.StopAsync();
	}

	private static IResult Json(DeviceState state, Func<string> make)
	{
		lock (state.Lock)
		{
			return Results.Text(make(), "application/json");
		}
	}

	/// <summary>The panel's logs as a tar.gz: the stand-in's own log and the API it holds.</summary>
	private static byte[] LogArchive(DeviceState state)
	{
		using var output = new MemoryStream();
		using (var gzip = new GZipStream(output, CompressionLevel.Fastest, leaveOpen: true))
		using (var tar = new TarWriter(gzip, TarEntryFormat.Ustar))
		{
			string log;
			lock (state.Log)
			{
				log = string.Join("\n", state.Log) + "\n";
			}

			AddFile(tar, "log/messages", log);
			lock (state.Lock)
			{
				AddFile(tar, "log/api.json", state.Api.ToJsonString());
			}
		}

		return output.ToArray();
	}

	private static void AddFile(TarWriter tar, string name, string text)
	{
		var entry = new UstarTarEntry(TarEntryType.RegularFile, name) { DataStream = new MemoryStream(Encoding.UTF8.GetBytes(text)), ModificationTime = DateTimeOffset.UtcNow };
		tar.WriteEntry(entry);
	}

	/// <summary>A panel's API as it comes up: its keys on the groups, partylines, IFBs, virtual ports and sources it holds.</summary>
	public static JsonObject InitialApi(DeviceState state, int keyCount, int channel)
	{
		JsonObject Role() => new() { ["t"] = 0, ["l"] = 0 };
		JsonObject Coloured(string name, string bg) => new() { ["bgcolor"] = bg, ["fgcolor"] = "white", ["name"] = name };

		string[] types = ["group", "party", "ifb", "vp", "lwp"];
		var keys = new JsonObject();
		for (int n = 1; n <= keyCount; n++)
		{
			string type = types[(n - 1) % types.Length];
			int number = (n - 1) / types.Length + 1;
			string id = type == "lwp" ? (channel + number - 1).ToString() : number.ToString();
			keys[n.ToString()] = new JsonObject
			{
				["bgcolor"] = "blue", ["fgcolor"] = "white", ["type"] = type, ["id"] = id, ["label"] = $"{type.ToUpperInvariant()} {id}",
				["t"] = 0, ["l"] = 0, ["latchListenDisabled"] = 0, ["latchTalkDisabled"] = 0, ["voxAuto"] = 0, ["activateIso"] = 1,
			};
		}

		int count = (keyCount + types.Length - 1) / types.Length;
		JsonObject Numbered(Func<int, JsonObject> make) => new(Enumerable.Range(1, Math.Max(count, 1)).Select(n => KeyValuePair.Create(n.ToString(), (JsonNode?)make(n))));

		var main = new JsonObject
		{
			["hasReplyKey"] = 0,
			["type"] = PanelType(state.Model),
			["dashboard"] = new JsonObject { ["DahsboardVersion"] = "", ["SiteID"] = "" },
			["id"] = state.Id,
			["label"] = state.Label,
			["keys"] = keys,
			["panels"] = new JsonArray(),
		};
		if (state.Sources.Count > 0)
		{
			main["audio"] = new JsonObject { ["program_src"] = new JsonObject { ["lwp"] = channel.ToString(), ["label"] = state.Sources[0].Name } };
		}

		// A GPI function: the trigger is the pin (address/port/pin), out the key press; a GPO function the other way round.
		var gpio = new JsonObject();
		if (state.Gpi.Count > 0)
		{
			gpio[$"{state.Address}/1/1"] = new JsonObject { ["function"] = new JsonArray(new JsonObject { ["out"] = "/mem/keypress/1t", ["mode"] = "normal", ["out-inactive-val"] = 0, ["out-active-val"] = 1 }) };
		}

		if (state.Gpo.Count > 0)
		{
			gpio["/mem/keypress/1t"] = new JsonObject { ["function"] = new JsonArray(new JsonObject { ["out"] = $"{state.Address}/1/1", ["mode"] = "normal", ["out-inactive-val"] = 0, ["out-active-val"] = 1 }) };
		}

		return new JsonObject
		{
			["main"] = main,
			["party"] = Numbered(n => { var p = Coloured($"Party {n}", "green"); p["listen_lwp"] = new JsonObject(); p["our_role"] = Role(); p["vp_list"] = new JsonArray(); return p; }),
			["ifb"] = Numbered(n => { var i = Coloured($"IFB {n}", "orange"); i["program_src_lwp"] = channel.ToString(); i["reverse_src_lwp"] = ""; return i; }),
			["peer"] = new JsonObject { [state.Id] = new JsonObject { ["name"] = state.Label, ["bgcolor"] = "grey", ["fgcolor"] = "white", ["default_role"] = Role() } },
			["vp"] = Numbered(n => { var v = Coloured($"VP {n}", "purple"); v["listen_lwp"] = new JsonObject(); return v; }),
			["groups"] = Numbered(n => { var g = Coloured($"Group {n}", "blue"); g["member"] = 0; g["default_role"] = Role(); g["listen_lwp"] = new JsonObject(); g["vp_list"] = new JsonArray(); return g; }),
			["renderer"] = new JsonObject(),
			["lwp"] = new JsonObject(state.Sources.Select(s => KeyValuePair.Create(s.Address, (JsonNode?)new JsonObject
			{
				["voxOn"] = 0, ["voxThreshold"] = -30, ["voxDelay"] = 1.0, ["voxIndication"] = 0, ["voxGating"] = 0,
			}))),
			["gpio"] = gpio,
			["mem"] = new JsonObject
			{
				["keyCount"] = keyCount,
				["keyLayout"] = new JsonArray([.. Enumerable.Range(1, keyCount).Chunk(4).Select(row => (JsonNode)new JsonArray([.. row.Select(k => (JsonNode)k)]))]),
				["gpi_list"] = new JsonArray([.. Enumerable.Range(1, state.Gpi.Count).Select(n => (JsonNode)new JsonArray(n, $"Key {n} talk", $"/key/{n}/talk"))]),
				["gpo_list"] = new JsonArray([.. Enumerable.Range(1, state.Gpo.Count).Select(n => (JsonNode)new JsonArray(n, $"Key {n} active", $"/key/{n}/active"))]),
			},
		};
	}

	/// <summary>Intercom.Type by model, as the server sorts models: MXP- expansion, BP- beltpack, VIP virtual, VCP commentary, DP-/DS- desktop, LINK link.</summary>
	private static int PanelType(string model) => model.ToUpperInvariant() switch
	{
		var m when m.StartsWith("MXP-") => 3,
		var m when m.StartsWith("BP-") => 2,
		var m when m.StartsWith("VIP") => 6,
		var m when m.StartsWith("VCP") => 7,
		var m when m.StartsWith("DP-") || m.StartsWith("DS-") => 4,
		var m when m.StartsWith("LINK") => 5,
		_ => 1,
	};
}
