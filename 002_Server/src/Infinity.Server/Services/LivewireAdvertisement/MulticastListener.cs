using Serilog;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Threading;

namespace Infinity.Server.Services.LivewireAdvertisement;

/// <summary>
/// Multicast specific UDP listener, that listens to multicast messages on a single network interface.
/// </summary>
    public class MulticastListener : IDisposable
{
    private readonly UdpClient udpClient;
    private readonly IPAddress multicastAddress;
    private readonly NetworkInterface networkInterface;
    private readonly IPEndPoint localEndPoint;
    private Thread listenerThread;
    private bool listening;

    /// <summary>
    /// Event that is triggered when a message is received.
    /// </summary>
    public event EventHandler<MessageReceivedEventArgs> MessageReceived;

    /// <summary>
    /// Gets the network interface to which this multicast listener is bound.
    /// </summary>
    public NetworkInterface NetworkInterface
    { 
        get
        {
            return this.networkInterface;
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MulticastListener"/> class.
    /// </summary>
    /// <param name="networkInterface">Network interface to listen on.</param>
    /// <param name="multicastAddressStr">Multicast address to join.</param>
    /// <param name="port">Port to listen to on the interface.</param>
    public MulticastListener(NetworkInterface networkInterface, string multicastAddressStr, int port)
    {
        try
        {
            this.multicastAddress = IPAddress.Parse(multicastAddressStr);
            var localAddress = networkInterface.GetIPProperties().UnicastAddresses
                .FirstOrDefault(ua => ua.Address.AddressFamily == AddressFamily.InterNetwork)
                ?.Address ?? throw new ArgumentException("The specified network interface does not have an IPv4 address.", nameof(networkInterface));

            this.localEndPoint = new IPEndPoint(localAddress, port);

            this.udpClient = new UdpClient
            {
                ExclusiveAddressUse = false
            };
            this.networkInterface = networkInterface;
        }
        catch(Exception ex)
        {
            Log.Error(ex, $"Error while setting up multicast listener on {networkInterface} multicast endpoint {multicastAddress}:{port}");
        }
    }

    /// <summary>
    /// Start listening for multicast messages.
    /// </summary>
    public void Start()
    {
        if (!listening && udpClient != null && localEndPoint != null && multicastAddress != null)
        {
            // Allow reuse of the address which is required for multicast.
            this.udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

            // Bind the client to the local endpoint.
            this.udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, this.localEndPoint.Port));

            // Join the multicast group.
            this.udpClient.JoinMulticastGroup(this.multicastAddress, this.localEndPoint.Address);

            // Start the thread for receiving messages.
            this.listening = true;
            this.listenerThread = new Thread(this.ListenForMessages)
            {
                IsBackground = true
            };
            this.listenerThread.Start();
        }
    }

    /// <summary>
    /// Stop listening for multicast messages.
    /// </summary>
    public void Stop()
    {
        if (listening)
        {
            this.listening = false;
            try
            {
                // Check if the UdpClient instance and the socket are not null before dropping.
                if (this.udpClient != null && this.multicastAddress != null)
                {
                    if (this.udpClient.Client != null)
                    {
                        this.udpClient.DropMulticastGroup(this.multicastAddress);
                    }
                    // Close the client's operations and resources.
                    this.udpClient.Close();
                }
            }
            catch (SocketException sx)
            {
                Log.Warning(sx, "SocketException when stopping multicast listener. This may happen if the network interface changed or the socket was already closed.");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unexpected error while stopping the multicast listener.");
            }
            finally
            {
                // Closing ends the blocking receive, also when dropping the group failed.
                this.udpClient?.Close();
            }
            this.listenerThread?.Join(); // Wait for the listener thread to finish.
        }
    }

    private void ListenForMessages()
    {
        while (this.listening)
        {
            try
            {
                if (this.udpClient == null)
                {
                    break;
                }

                var remoteEndPoint = new IPEndPoint(IPAddress.Any, 4001);

                // Attempt to receive a message.
                var data = this.udpClient.Receive(ref remoteEndPoint);

                // Signal to the main thread that a message was received.
                this.OnMessageReceived(new MessageReceivedEventArgs(remoteEndPoint, data));
            }
            catch (ObjectDisposedException)
            {
                break;
            }
            catch (Exception ex)
            {
                if (this.listening)
                {
                    Log.Warning(ex, "Error while receiving a multicast message; continuing to listen.");
                }
            }
        }
    }

    /// <summary>
    /// Raises the MessageReceived event.
    /// </summary>
    /// <param name="e">Event arguments.</param>
    protected virtual void OnMessageReceived(MessageReceivedEventArgs e)
    {
        EventHandler<MessageReceivedEventArgs> handler = this.MessageReceived;
        handler?.Invoke(this, e); // Use the null-conditional operator to simplify the null check and invocation.
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        this.Stop(); // Stop the listener if it is currently running.
        this.udpClient?.Dispose(); // Clean up the UdpClient instance.
        GC.SuppressFinalize(this); // Suppress finalization to prevent further late calls to the finalizer.
    }
}

// Define a class to hold the information.
public class MulticastListenerManagerMessageReceivedEventArgs : EventArgs
{
    public MulticastListenerManagerMessageReceivedEventArgs(MulticastListener multicastListener, byte[] data, IPEndPoint remoteEndPoint)
    {
        MulticastListener = multicastListener;
        Data = data;
        RemoteEndPoint = remoteEndPoint;
    }

    public MulticastListener MulticastListener { get; }

    public byte[] Data { get; }
    public IPEndPoint RemoteEndPoint { get; }
}
