/*
 * Receives RTP audio for one Livewire channel from its multicast group on a given local interface
 * and passes the payload on in large chunks. Start binds, joins the group and runs ReceiveThread
 * in the background. That loop strips RTP headers, gathers payload bytes and raises AudioReceived
 * once more than 200,000 bytes are held. Stop leaves the group, clears the running flag and closes
 * the socket, which ends the loop.
 */
using Infinity.Server.Services.LivewireAdvertisement;
using Infinity.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Infinity.Server.Services.Audio;

public class LivewireAudioReceiver(int channelNumber, string nic)
{
    private string _nic = nic;
    private const int SourcePort = 5004;
    readonly UdpClient udpClient = new UdpClient();
    readonly IPAddress multicastIPAddress = channelNumber.ToLivewireAddress();
    /// <summary>
    /// Holds payload bytes across datagrams until the chunk threshold is passed; only the receive
    /// loop reads or changes it.
    /// </summary>
    readonly List<byte> bigBuffer = [];
    private bool isRunning = false;
    public int ChannelNumber { get; set; } = channelNumber;
    public event AudioRecievedEventHandler? AudioReceived;

    protected virtual void OnAudioReceived(int channelNumber, byte[] data)
    {
        AudioReceived?.Invoke(channelNumber, data);
    }

    internal void Stop()
    {
        udpClient.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, new MulticastOption(multicastIPAddress, IPAddress.Parse(_nic))); // leave on the NIC it joined on
        udpClient.Close();
        udpClient.Dispose();
        isRunning = false;
    }

    internal void Start()
    {
        // With no interface address the receiver never binds or starts, so it raises no events.
        if (!string.IsNullOrEmpty(_nic))
        {
            var localIP = IPAddress.Parse(_nic);
            // ReuseAddress lets receivers for other channels bind the same port 5004.
            udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udpClient.Client.Bind(new IPEndPoint(OperatingSystem.IsLinux() ? multicastIPAddress : localIP, SourcePort)); // Linux delivers multicast only to sockets bound to the group (or any)
            udpClient.JoinMulticastGroup(multicastIPAddress, localIP);
            isRunning = true;
            Task.Run(ReceiveThread);
        }
    }

    /// <summary>
    /// Reverses the bit order of a byte with 64-bit multiplies and a mask, so 0x01 becomes 0x80 and
    /// 0x0F becomes 0xF0.
    /// </summary>
    public static byte ReverseBitsWith4Operations(byte b)
    {
        return (byte)((((b * 0x80200802UL) & 0x0884422110UL) * 0x0101010101UL) >> 32);
    }

    async Task ReceiveThread()
    {
        try
        {
            while (isRunning)
            {
                var data = await udpClient.ReceiveAsync();
                var buffer = data.Buffer;
                var rtpHeaderData = RTPHeader.Parse(buffer);

                // A datagram under 12 bytes makes Parse throw, which leaves the loop through the
                // catch below; a packet with no payload adds nothing.
                if (rtpHeaderData != null && rtpHeaderData.Payload != null)
                {
                    var payload = rtpHeaderData.Payload;

                    bigBuffer.AddRange(payload);
                }

                var byteCount = bigBuffer.Count;

                if (byteCount > 200000)
                {
                    // The handlers get a copy of the buffer, so clearing it afterwards leaves the
                    // data handed out intact.
                    OnAudioReceived(ChannelNumber, bigBuffer.ToArray());
                    bigBuffer.Clear();
                }
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("Error receiving packets: " + e.Message);
        }
        finally
        {
            udpClient.Close();
        }
    }
}
