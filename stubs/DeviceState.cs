// Plain stand-in for a Livewire device (intercom panel, expansion panel or node), a host that can't be had here:
// the device's state in memory, which its LWRP server and panel HTTP API read and write.
using System.Text.Json.Nodes;

namespace Infinity.Stubs;

public class Port
{
	public string Name { get; set; } = "";
	public string Address { get; set; } = "";
	public bool Enabled { get; set; } = true;
	public int PacketSize { get; set; } = 240;
}

public class DeviceState
{
	public object Lock { get; } = new();
	public bool IsPanel { get; }
	public string Id { get; set; }
	public string Label { get; set; }
	public string Model { get; }
	public string Product { get; }
	public string? Password { get; }
	public int HttpPort { get; }
	public string Address { get; }
	public List<Port> Sources { get; } = [];
	public List<Port> Destinations { get; } = [];
	public List<string> Gpi { get; } = [];
	public List<string> Gpo { get; } = [];
	public JsonObject Api { get; private set; } = new();
	public JsonObject Firmware { get; }
	public List<string> Log { get; } = [];

	public DeviceState(bool isPanel, Options options)
	{
		IsPanel = isPanel;
		Model = options.Get("model", isPanel ? "VIP" : "xNode");
		Product = options.Get("product", isPanel ? "Telos Intercom" : "Axia xNode");
		Id = options.Get("id", isPanel ? "stub-panel" : "stub-node");
		Label = options.Get("label", Id);
		Password = options.Get("password");
		HttpPort = isPanel ? options.Get("http", 80) : 0;
		Address = options.Get("address", "127.0.0.1");

		int channel = options.Get("channel", 1001);
		for (int n = 1; n <= options.Get("src", 8); n++)
		{
			Sources.Add(new Port { Name = $"{Label} {n}", Address = ToLivewireAddress(channel + n - 1) });
		}

		for (int n = 1; n <= options.Get("dst", 8); n++)
		{
			Destinations.Add(new Port { Name = $"{Label} DST {n}" });
		}

		Gpi.AddRange(Enumerable.Repeat("HHHHH", options.Get("gpi", 1)));
		Gpo.AddRange(Enumerable.Repeat("HHHHH", options.Get("gpo", 1)));

		string firmware = options.Get("firmware", "8.7.2");
		Firmware = new JsonObject { ["bank0"] = firmware, ["bank1"] = firmware, ["Current bank"] = "0", ["Target bank"] = "0", ["reboot"] = 0 };

		if (isPanel)
		{
			Api = PanelApi.InitialApi(this, options.Get("keys", 8), channel);
		}
	}

	public static string ToLivewireAddress(int channel) => $"239.192.{channel / 256}.{channel % 256}";

	public static int? ToLivewireChannel(string address)
	{
		var parts = address.Split('.');
		return parts.Length == 4 && parts[0] == "239" && parts[1] == "192" && int.TryParse(parts[2], out int hi) && int.TryParse(parts[3], out int lo)
			? hi * 256 + lo
			: null;
	}

	/// <summary>Replaces the API sections a PUT /api/d carries, keeping the rest (mem), and takes the panel's id and label from main.</summary>
	public void StoreApi(JsonObject sent)
	{
		foreach (var (key, value) in sent.ToArray())
		{
			Api[key] = value?.DeepClone();
		}

		Id = Api["main"]?["id"]?.GetValue<string>() is { Length: > 0 } id ? id : Id;
		Label = Api["main"]?["label"]?.GetValue<string>() ?? Label;
	}

	/// <summary>Takes the id and label LWRP's SET gives; a panel's API carries them in main.</summary>
	public void Rename(string id, string label)
	{
		Id = id;
		Label = label;
		if (Api["main"] is JsonObject main)
		{
			main["id"] = id;
			main["label"] = label;
		}
	}

	public void Write(string line)
	{
		string entry = $"{DateTime.UtcNow:O} {line}";
		Console.WriteLine(entry);
		lock (Log)
		{
			Log.Add(entry);
		}
	}
}
