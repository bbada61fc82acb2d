/*
 * SignalR hub that streams Livewire channel audio to connected clients. StartListening builds
 * receivers for a channel the first time it is requested, one for each configured interface that
 * resolves to an address. It then records the calling connection as a listener. Audio chunks from
 * those receivers are sent to each recorded connection as "AUDIO" messages. StopListening removes
 * the caller, and when a channel has no listeners left it detaches and stops the channel's
 * receivers, so a later StartListening builds them again.
 */
using Microsoft.AspNetCore.SignalR;
using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;
using Infinity.Server.Services.LivewireAdvertisement;
using System.Net.NetworkInformation;

namespace Infinity.Server.Services.Audio;

public class LivewireAudioService : Hub
{
    /// <summary>
    /// Channel number to its receivers, one per resolved interface; an entry is added for the first
    /// listener and removed with the last.
    /// </summary>
    Dictionary<int, List<LivewireAudioReceiver>> Receivers { get; set; } = [];
    /// <summary>
    /// Channel number to listening connection ids; a connection that starts twice is listed twice,
    /// and each StopListening removes one entry.
    /// </summary>
    Dictionary<int, List<string>> ClientChannelRegister { get; set; } = [];

    public Task StartListening(int channelNumber, ILivewireAdvertisementServiceConfigLoader configLoader,
        ILogger<LivewireAudioService> log)
    {
        var config = configLoader.LoadConfig();
        var nics = config.LivewireNICs;
        // Receivers are built only for the first listener, and later callers share them. If no
        // interface resolves, an empty list is still stored and no audio arrives for that channel.
        if (!Receivers.ContainsKey(channelNumber))
        {
            Receivers[channelNumber] = [];
            
            // Resolve named NICs to IP addresses
            if (nics != null)
            {
                foreach (var nic in nics)
                {
                    var ipAddress = ResolveIPAddress(nic, log);
                    if (ipAddress != null)
                    {
                        var r = new LivewireAudioReceiver(channelNumber, ipAddress.ToString());
                        r.AudioReceived += LivewireAudioReceiver_AudioReceived;
                        r.Start();
                        Receivers[channelNumber].Add(r);
                    }
                    else
                    {
                        // ResolveIPAddress has already logged its own warning, so a name that
                        // fails to resolve is reported twice.
                        log.LogWarning("Unable to resolve NIC '{nic}' to a valid IP address.", nic);
                    }
                }
            }
        }

        if (!ClientChannelRegister.TryGetValue(channelNumber, out List<string>? value))
        {
            value = [];
            ClientChannelRegister[channelNumber] = value;
        }

        value.Add(Context.ConnectionId);
        return Task.CompletedTask;
    }

    void LivewireAudioReceiver_AudioReceived(int channelNumber, byte[] data)
    {
        if (ClientChannelRegister.TryGetValue(channelNumber, out List<string>? value))
        {
            foreach (var clientId in value)
            {
                // SendAsync is not awaited, so the receive loop that raised the event carries on
                // without waiting for delivery.
                Clients.Client(clientId).SendAsync("AUDIO", channelNumber, data);
            }
        }
    }
    
    public void StopListening(int channelNumber)
    {
        if (ClientChannelRegister.TryGetValue(channelNumber, out List<string>? registerValue))
        {
            registerValue.Remove(Context.ConnectionId);
            // The list is dropped once empty, so the check below can take a missing key to mean no
            // listeners remain.
            if (ClientChannelRegister[channelNumber].Count == 0)
            {
                ClientChannelRegister.Remove(channelNumber);
            }
        }

        // Receivers are torn down only after the last connection for the channel has gone;
        // detaching the handler first stops further chunks reaching this hub.
        if (!ClientChannelRegister.ContainsKey(channelNumber) && Receivers.TryGetValue(channelNumber, out var value))
        {
            foreach (var receiver in value)
            {
                receiver.AudioReceived -= LivewireAudioReceiver_AudioReceived;
                receiver.Stop();
            }

            Receivers.Remove(channelNumber);
        }
    }

    /// <summary>
    /// Accepts either a literal IP address, which is returned as parsed, or an interface name
    /// matched case-insensitively, which returns its first IPv4 unicast address. For example,
    /// "eth0" yields that interface's first IPv4 address. No matching name, or a match with only
    /// IPv6 addresses, gives null after a warning.
    /// </summary>
    internal static IPAddress? ResolveIPAddress(string nicIdentifier, ILogger log)
    {
        // If the nicValue is an IP address, return it
        if (IPAddress.TryParse(nicIdentifier, out var ip)) return ip;

        // Resolve the NIC name or alias to its IP address
        foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
        {
            if (nic.Name.Equals(nicIdentifier, StringComparison.OrdinalIgnoreCase))
            {
                var ipProperties = nic.GetIPProperties();
                foreach (var address in ipProperties.UnicastAddresses)
                {
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return address.Address; // Return the first IPv4 address
                    }
                }
            }
        }

        log.LogWarning("No IP address found for NIC '{nicIdentifier}'.",nicIdentifier);
        return null;
    }
}
