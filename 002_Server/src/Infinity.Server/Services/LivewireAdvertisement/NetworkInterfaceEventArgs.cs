/*
 * Event payload carrying the NetworkInterface that a NetworkInterfaceManager found newly available
 * or lost.
 */
using System;
using System.Net.NetworkInformation;

namespace Infinity.Server.Services.LivewireAdvertisement
{
    public class NetworkInterfaceEventArgs : EventArgs
    {
        public NetworkInterfaceEventArgs(NetworkInterface networkInterface)
        {
            NetworkInterface = networkInterface;
        }

        public NetworkInterface NetworkInterface { get; }
    }
}
