/*
 * Holds a received datagram's raw bytes together with its sender endpoint and arrival time.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Infinity.Server.Services.LivewireAdvertisement.MessageProtocols
{
    public class UDPMulticastMessage
    {
        public DateTime ReceivedTime { get; set; }
        public IPEndPoint RemoteEndPoint { get; set; } = null;
        public Byte[] Payload { get; set; } = null;
    }
}
