// Plain stand-in for a Livewire device, a host that can't be had here: its LWRP server (Livewire Routing Protocol,
// text lines over TCP). It answers VER, SET, IP, LOGIN, SRC, DST, GPI and GPO from the device's state, stores what is
// written to it and reports each change to every connected client, as a device does.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace Infinity.Stubs;

public partial class LwrpServer(DeviceState state)
{
	private readonly List<StreamWriter> clients = [];

	public async Task RunAsync(IPAddress address, int port, CancellationToken stop)
	{
		var listener = new TcpListener(address, port);
		listener.Start();
		state.Write($"LWRP listening on {address}:{port}");
		stop.Register(listener.Stop);

		while (!stop.IsCancellationRequested)
		{
			TcpClient client;
			try
			{
				client = await listener.AcceptTcpClientAsync(stop);
			}
			catch (Exception) when (stop.IsCancellationRequested)
			{
				break;
			}

			_ = Task.Run(() => ServeAsync(client, stop));
		}
	}

	private async Task ServeAsync(TcpClient client, CancellationToken stop)
	{
		var remote = client.Client.RemoteEndPoint;
		using var stream = client.GetStream();
		using var reader = new StreamReader(stream, Encoding.UTF8);
		var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
		bool loggedIn = string.IsNullOrEmpty(state.Password);
		lock (clients)
		{
			clients.Add(writer);
		}

		state.Write($"LWRP {remote} connected");
		try
		{
			while (await reader.ReadLineAsync(stop) is { } line)
			{
				line = line.Trim();
				if (line.Length == 0)
				{
					continue;
				}

				state.Write($"LWRP {remote} -> {(line.StartsWith("LOGIN ", StringComparison.OrdinalIgnoreCase) ? "LOGIN ****" : line)}");
				foreach (var (answer, toAll) in Handle(line, ref loggedIn))
				{
					if (toAll)
					{
						Broadcast(answer);
					}
					else
					{
						await SendAsync(writer, answer);
					}
				}
			}
		}
		catch (Exception e) when (e is IOException or OperationCanceledException or ObjectDisposedException)
		{
		}
		finally
		{
			lock (clients)
			{
				clients.Remove(writer);
			}

			state.Write($"LWRP {remote} disconnected");
			client.Dispose();
		}
	}

	private async Task SendAsync(StreamWriter writer, string line)
	{
		state.Write($"LWRP <- {line}");
		await writer.WriteLineAsync(line);
	}

	private void Broadcast(string line)
	{
		StreamWriter[] all;
		lock (clients)
		{
			all = [.. clients];
		}

		foreach (var writer in all)
		{
			_ = SendAsync(writer, line).ContinueWith(_ => { }, TaskContinuationOptions.OnlyOnFaulted);
		}
	}

	/// <summary>The answers to one line: each to this client only, or (for a change) to every client.</summary>
	private List<(string Line, bool ToAll)> Handle(string line, ref bool loggedIn)
	{
		var tokens = Tokenise(line);
		string op = tokens[0].ToUpperInvariant();
		var values = tokens.Skip(1)
			.Select(t => ValueRegex().Match(t))
			.Where(m => m.Success)
			.ToDictionary(m => m.Groups["key"].Value.ToUpperInvariant(), m => m.Groups["quoted"].Success ? m.Groups["quoted"].Value : m.Groups["plain"].Value);
		int? index = tokens.Length > 1 && int.TryParse(tokens[1], out int i) ? i : null;
		var answers = new List<(string, bool)>();

		lock (state.Lock)
		{
			switch (op)
			{
				case "VER":
					string api = state.IsPanel ? $" APID:{state.HttpPort}" : "";
					answers.Add(($"VER LWRP:1.0 PRODUCT:\"{state.Product}\" model:\"{state.Model}\" NSRC:{state.Sources.Count} NDST:{state.Destinations.Count} NGPI:{state.Gpi.Count} NGPO:{state.Gpo.Count}{api}", false));
					break;
				case "SET":
					if (values.Count > 0 && !loggedIn)
					{
						answers.Add(("ERROR 1001 \"not logged in\"", false));
						break;
					}

					state.Rename(values.GetValueOrDefault("ID", state.Id), values.GetValueOrDefault("LABEL", state.Label));
					answers.Add(($"SET ID:{state.Id} LABEL:\"{state.Label}\"", values.Count > 0));
					break;
				case "IP":
					answers.Add(($"IP address:{state.Address} netmask:255.0.0.0 gateway:0.0.0.0 hostname:{state.Id}", false));
					break;
				case "LOGIN":
					string given = tokens.Length > 1 ? tokens[1] : "";
					loggedIn = string.IsNullOrEmpty(state.Password) || given == state.Password;
					if (!loggedIn)
					{
						answers.Add(("ERROR 1002 \"invalid password\"", false));
					}

					break;
				case "SRC":
				case "DST":
					var ports = op == "SRC" ? state.Sources : state.Destinations;
					if (index == null)
					{
						answers.AddRange(ports.Select((p, n) => (PortLine(op, n + 1, p), false)));
					}
					else if (index < 1 || index > ports.Count)
					{
						answers.Add(($"ERROR 1003 \"no {op} {index}\"", false));
					}
					else if (values.Count == 0)
					{
						answers.Add((PortLine(op, index.Value, ports[index.Value - 1]), false));
					}
					else if (!loggedIn)
					{
						answers.Add(("ERROR 1001 \"not logged in\"", false));
					}
					else
					{
						var port = ports[index.Value - 1];
						port.Name = values.GetValueOrDefault(op == "SRC" ? "PSNM" : "NAME", port.Name);
						port.Address = values.GetValueOrDefault(op == "SRC" ? "RTPA" : "ADDR", port.Address);
						port.Enabled = values.TryGetValue("RTPE", out var enabled) ? enabled == "1" : port.Enabled;
						port.PacketSize = values.TryGetValue("RTPP", out var size) && int.TryParse(size, out int packet) ? packet : port.PacketSize;
						answers.Add((PortLine(op, index.Value, port), true));
					}

					break;
				case "GPI":
				case "GPO":
					var pins = op == "GPI" ? state.Gpi : state.Gpo;
					if (index == null)
					{
						answers.AddRange(pins.Select((p, n) => (PinLine(op, n + 1, p), false)));
					}
					else if (index < 1 || index > pins.Count)
					{
						answers.Add(($"ERROR 1003 \"no {op} {index}\"", false));
					}
					else if (tokens.Length < 3)
					{
						answers.Add((PinLine(op, index.Value, pins[index.Value - 1]), false));
					}
					else if (!loggedIn)
					{
						answers.Add(("ERROR 1001 \"not logged in\"", false));
					}
					else if (!PinsRegex().IsMatch(tokens[2]))
					{
						answers.Add(($"ERROR 1004 \"bad pins {tokens[2]}\"", false));
					}
					else
					{
						pins[index.Value - 1] = tokens[2].ToUpperInvariant();
						answers.Add((PinLine(op, index.Value, pins[index.Value - 1]), true));
					}

					break;
				default:
					answers.Add(($"ERROR 1000 \"bad command {op}\"", false));
					break;
			}
		}

		return answers;
	}

	private static string PortLine(string op, int index, Port port) => op == "SRC"
		? $"SRC {index} PSNM:\"{port.Name}\" RTPE:{(port.Enabled ? 1 : 0)} RTPA:\"{port.Address}\" RTPP:{port.PacketSize}"
		: $"DST {index} NAME:\"{port.Name}\" ADDR:\"{port.Address}\" RTPE:{(port.Enabled ? 1 : 0)} RTPP:{port.PacketSize}";

	// The server reads the pin string as the line's third token only when the line holds a key:value token too.
	private static string PinLine(string op, int index, string pins) => $"{op} {index} {pins} NAME:\"{op} {index}\"";

	/// <summary>Splits a line on spaces outside double quotes.</summary>
	private static string[] Tokenise(string line)
	{
		var tokens = new List<string>();
		var token = new StringBuilder();
		bool quoted = false;

		foreach (char c in line)
		{
			if (c == ' ' && !quoted)
			{
				if (token.Length > 0)
				{
					tokens.Add(token.ToString());
				}

				token.Clear();
				continue;
			}

			quoted ^= c == '"';
			token.Append(c);
		}

		tokens.Add(token.ToString());
		return [.. tokens];
	}

	[GeneratedRegex("^(?<key>\\w+):(\"(?<quoted>[^\"]*)\"|(?<plain>\\S*))$")]
	private static partial Regex ValueRegex();

	[GeneratedRegex("^[HLhl]{5}$")]
	private static partial Regex PinsRegex();
}
