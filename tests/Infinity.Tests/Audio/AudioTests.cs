using System.Net;
using System.Net.Sockets;
using Infinity.Server;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.SignalR.Client;
using Xunit;

namespace Infinity.Tests.Audio;

/// <summary>
/// Listening to a source: the running server's audio hub and /audio/stream against RTP the test sends to the channel's
/// group on the loopback interface (which needs `ip link set lo multicast on`).
/// </summary>
public class AudioTests() : ServerTestBase(["--Networking:Livewire:0=127.0.0.1"])
{
	private const int PayloadSize = 1440; // 240 stereo L24 samples, 1 ms at 48 kHz
	private string cookie;

	public override async Task InitializeAsync()
	{
		await base.InitializeAsync();
		cookie = "Infinity.Dashboard.jwtToken=" + Jwt.GenerateJwtToken(app.Configuration["Secrets:Login"], "https://auth.example", "https://portal.auth.example", TimeSpan.FromMinutes(5), "admin");
	}

	/// <summary>Sends RTP packets (12-byte header, then a payload of bytes counting from 0) to the channel's group on loopback; returns what the payloads held.</summary>
	private static byte[] SendRtp(int channel, int packets)
	{
		using var sender = new UdpClient();
		sender.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
		var payloads = new List<byte>();
		for (int i = 0; i < packets; i++)
		{
			byte[] packet = new byte[12 + PayloadSize];
			packet[0] = 0x80;
			packet[1] = 97;
			for (int b = 12; b < packet.Length; b++)
			{
				packet[b] = (byte)(payloads.Count + b - 12);
			}

			payloads.AddRange(packet[12..]);
			sender.Send(packet, packet.Length, new IPEndPoint(channel.ToLivewireAddress(), 5004));
			Thread.Sleep(1);
		}

		return [.. payloads];
	}

	private async Task<(HubConnection Hub, List<byte[]> Chunks)> Listen(int channel)
	{
		var hub = new HubConnectionBuilder().WithUrl(Address + "/audioservice", o => o.Headers["Cookie"] = cookie).Build();
		var chunks = new List<byte[]>();
		hub.On<int, byte[]>("AUDIO", (_, data) => { lock (chunks) chunks.Add(data); });
		await hub.StartAsync();
		await hub.InvokeAsync("StartListening", channel);
		return (hub, chunks);
	}

	[Fact]
	public async Task TheHubDeliversTheChannelsPayloadUntilStopListening()
	{
		var (hub, chunks) = await Listen(32101);

		byte[] sent = SendRtp(32101, 150);
		SpinWait.SpinUntil(() => { lock (chunks) return chunks.Count > 0; }, 5000);
		byte[] chunk = Assert.Single(chunks);
		Assert.Equal(sent[..chunk.Length], chunk);
		Assert.True(chunk.Length > 200000);

		await hub.InvokeAsync("StopListening", 32101);
		SendRtp(32101, 150);
		await Task.Delay(500);
		Assert.Single(chunks);
		await hub.DisposeAsync();
	}

	[Fact]
	public async Task AudioStreamSendsTheChannelsPayload()
	{
		using var http = new HttpClient { BaseAddress = new Uri(Address), DefaultRequestHeaders = { { "Cookie", cookie } } };
		using var timeout = new CancellationTokenSource(10000);
		var response = http.GetAsync("/audio/stream?channel=32102", HttpCompletionOption.ResponseHeadersRead, timeout.Token);
		await Task.Delay(1000);

		byte[] sent = SendRtp(32102, 150);
		using var body = await (await response).Content.ReadAsStreamAsync();
		byte[] received = new byte[200000];
		await body.ReadExactlyAsync(received, timeout.Token);
		Assert.Equal(sent[..received.Length], received);
	}

	[Fact]
	public async Task AChannelNobodySendsDeliversNothing()
	{
		var (hub, chunks) = await Listen(32103);

		SendRtp(32104, 150);
		await Task.Delay(1000);
		await hub.InvokeAsync("StopListening", 32103);
		Assert.Empty(chunks);
		await hub.DisposeAsync();
	}
}
