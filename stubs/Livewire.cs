// Plain stand-in for a Livewire device, a host that can't be had here: what it multicasts on the Livewire network,
// sent out of the interface whose address the device has (on this machine the loopback, after `ip link set lo multicast on`).
// Its advertisement is the minimal one the server reads (an RUDP header, then a CMSG "ADVT" holding a nested "TERM"
// with the LWRP port); its audio is a test tone for one source, RTP with 24-bit big-endian PCM, 48 kHz stereo.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Infinity.Stubs;

public static class Livewire
{
	private const int SamplesPerPacket = 240; // 5 ms at 48 kHz, a Livewire standard stream

	public static async Task AdvertiseAsync(DeviceState state, int lwrpPort, CancellationToken stop)
	{
		using var socket = Multicast(state.Address);
		var group = new IPEndPoint(IPAddress.Parse("239.192.255.3"), 4001);
		uint transaction = 0;

		state.Write($"advertising LWRP port {lwrpPort} to {group} from {state.Address}");
		while (!stop.IsCancellationRequested)
		{
			byte[] header = new byte[16];
			BinaryPrimitives.WriteUInt32BigEndian(header.AsSpan(4), ++transaction);
			byte[] term = Cmsg("TERM", Entry("LWRP", 8, BigEndian16((ushort)lwrpPort)));
			byte[] advert = Cmsg("ADVT", Entry("TERM", 6, [.. BigEndian16((ushort)term.Length), .. term]));

			await socket.SendToAsync((byte[])[.. header, .. advert], group, stop).AsTask().ContinueWith(_ => { });
			await Task.Delay(TimeSpan.FromSeconds(2), stop).ContinueWith(_ => { });
		}
	}

	public static async Task SendToneAsync(DeviceState state, int sourceIndex, CancellationToken stop)
	{
		using var socket = Multicast(state.Address);
		byte[] packet = new byte[12 + SamplesPerPacket * 2 * 3];
		packet[0] = 0x80; // RTP version 2
		packet[1] = 97;   // dynamic payload type
		BinaryPrimitives.WriteUInt32BigEndian(packet.AsSpan(8), (uint)Random.Shared.Next());
		long sample = 0;
		ushort sequence = 0;
		var clock = System.Diagnostics.Stopwatch.StartNew();
		string? sending = null;

		while (!stop.IsCancellationRequested)
		{
			string address;
			lock (state.Lock)
			{
				address = sourceIndex >= 1 && sourceIndex <= state.Sources.Count ? state.Sources[sourceIndex - 1].Address : "";
			}

			if (address != sending)
			{
				state.Write($"tone: source {sourceIndex} sends to {(address == "" ? "nowhere" : address + ":5004")}");
				sending = address;
			}

			// Send the packets due by now, 200 a second.
			long due = clock.ElapsedMilliseconds * 48 / SamplesPerPacket;
			for (; sample / SamplesPerPacket < due; sample += SamplesPerPacket)
			{
				BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), sequence++);
				BinaryPrimitives.WriteUInt32BigEndian(packet.AsSpan(4), (uint)sample);
				for (int i = 0; i < SamplesPerPacket; i++)
				{
					// 1 kHz at -18 dBFS on both channels
					int value = (int)(Math.Sin(2 * Math.PI * 1000 * (sample + i) / 48000.0) * 0.125 * 0x7FFFFF);
					for (int channel = 0; channel < 2; channel++)
					{
						int at = 12 + (i * 2 + channel) * 3;
						packet[at] = (byte)(value >> 16);
						packet[at + 1] = (byte)(value >> 8);
						packet[at + 2] = (byte)value;
					}
				}

				if (IPAddress.TryParse(address, out var group))
				{
					await socket.SendToAsync(packet, new IPEndPoint(group, 5004), stop).AsTask().ContinueWith(_ => { });
				}
			}

			await Task.Delay(5, stop).ContinueWith(_ => { });
		}
	}

	private static Socket Multicast(string address)
	{
		var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Parse(address).GetAddressBytes());
		socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 1);
		socket.MulticastLoopback = true;
		return socket;
	}

	/// <summary>A CMSG: 4-character id, big-endian entry count, entries.</summary>
	private static byte[] Cmsg(string id, params byte[][] entries) => [.. Encoding.ASCII.GetBytes(id), .. BigEndian16((ushort)entries.Length), .. entries.SelectMany(e => e)];

	/// <summary>A CMSG entry: 4-character key, type byte, value.</summary>
	private static byte[] Entry(string key, byte type, byte[] value) => [.. Encoding.ASCII.GetBytes(key), type, .. value];

	private static byte[] BigEndian16(ushort value) => [(byte)(value >> 8), (byte)value];
}
