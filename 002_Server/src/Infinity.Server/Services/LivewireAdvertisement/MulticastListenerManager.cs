/*
 * Runs one MulticastListener for each compatible network interface and funnels their datagrams
 * through a single background thread. NetworkInterfaceManager reports interfaces appearing and
 * disappearing. A multicast-capable interface that appears gets a listener joined to the
 * configured group and port, and on loss that listener is unsubscribed and disposed. Listener
 * callbacks only enqueue into a BlockingCollection, and the dedicated thread raises
 * MessageReceived in arrival order, so subscribers run one at a time away from the listeners' own
 * threads. StartMonitoring begins discovery; Dispose tears down the listeners, stops discovery,
 * lets the queue finish and joins the thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

using Infinity.Server.Services.Environment;
using Microsoft.Extensions.Logging;

namespace Infinity.Server.Services.LivewireAdvertisement
{
    public class MulticastListenerManager : IDisposable
    {
        private readonly string multicastAddress;
        private readonly int multicastPort;
        private readonly ILogger log;

        /// <summary>
        /// Keyed by NetworkInterface.Id, the same key the loss handler uses to find and remove a
        /// listener.
        /// </summary>
        private readonly ConcurrentDictionary<string, MulticastListener> listeners = new();
        private readonly NetworkInterfaceManager networkInterfaceManager;

        /// <summary>
        /// Unbounded by default, so Add never blocks and items pile up while a subscriber is slow.
        /// </summary>
        private readonly BlockingCollection<(MulticastListener listener, byte[] message, IPEndPoint remoteEP)> messageQueue = new();
        private readonly Thread messageProcessingThread;

        public event EventHandler<MulticastListenerManagerMessageReceivedEventArgs>? MessageReceived;
        public event EventHandler<NetworkInterface>? InterfaceAvailable;
        public event EventHandler<NetworkInterface>? InterfaceLost;

        public MulticastListenerManager(List<string> identifiers, string multicastAddress, int multicastPort, ILogger log, EnvironmentService environmentService)
        {
            this.multicastAddress = multicastAddress;
            this.multicastPort = multicastPort;
            this.log = log;

            networkInterfaceManager = new NetworkInterfaceManager(identifiers, environmentService);
            networkInterfaceManager.InterfaceAvailable += NetworkInterfaceManager_InterfaceAvailable;
            networkInterfaceManager.InterfaceLost += NetworkInterfaceManager_InterfaceLost;

            // A background thread does not keep the process alive if Dispose is never called.
            messageProcessingThread = new Thread(ProcessMessageQueue)
            {
                IsBackground = true
            };

            messageProcessingThread.Start();
        }

        private void ProcessMessageQueue()
        {
            // Blocks while the queue is empty, and ends only after CompleteAdding has been called
            // and the remaining items have been consumed.
            foreach (var item in messageQueue.GetConsumingEnumerable())
            {
                var listener = item.listener;
                var message = item.message;
                var remoteEP = item.remoteEP;

                // Fire the event
                try
                {
                    // Subscriber exceptions are logged and swallowed so that one failing handler
                    // does not end this loop and stop all later delivery.
                    MessageReceived?.Invoke(this, new MulticastListenerManagerMessageReceivedEventArgs(listener, message, remoteEP));
                }
                catch (Exception ex)
                {
                    log.LogError($"Error: {nameof(ProcessMessageQueue)} {{error}}.", ex.Message);
                }
            }
        }

        private void NetworkInterfaceManager_InterfaceAvailable(object? sender, NetworkInterfaceEventArgs e)
        {
            // Interfaces without multicast support get no listener and raise no InterfaceAvailable
            // here.
            if (e.NetworkInterface.SupportsMulticast)
            {
                try
                {
                    var listener = new MulticastListener(e.NetworkInterface, multicastAddress, multicastPort);
                    listener.MessageReceived += Listener_MessageReceived;
                    listeners.TryAdd(e.NetworkInterface.Id, listener);
                    listener.Start();
                    InterfaceAvailable?.Invoke(this, e.NetworkInterface);
                }
                catch (Exception ex)
                {                    
                    // Errors from creating or starting the listener are logged and not rethrown,
                    // so the interface manager's check carries on.
                    log.LogError($"Error: {nameof(NetworkInterfaceManager_InterfaceAvailable)} {{error}}.", ex.Message);
                }                
            }   
        }

        private void NetworkInterfaceManager_InterfaceLost(object? sender, NetworkInterfaceEventArgs e)
        {
            // An interface with no registered listener skips disposal, but InterfaceLost is still
            // raised below.
            if (listeners.TryRemove(e.NetworkInterface.Id, out var listener))
            {
                listener.MessageReceived -= Listener_MessageReceived;
                listener?.Dispose();
            }
            InterfaceLost?.Invoke(this, e.NetworkInterface);
        }

        /// <summary>
        /// Only enqueues, so the listener is not held up while subscribers handle the message.
        /// </summary>
        private void Listener_MessageReceived(object? sender, MessageReceivedEventArgs e)
        {
            // Cast sender to MulticastListener to get the listener instance
            if (sender is MulticastListener listener)
            {
                // Offload processing to a separate thread
                messageQueue.Add((listener, e.Message, e.RemoteEndPoint));
            }            
        }

        /// <summary>
        /// Nothing is received until this runs, because listeners are only created from
        /// interface-available events.
        /// </summary>
        public void StartMonitoring()
        {
            networkInterfaceManager.StartMonitoring();
        }

        /// <summary>
        /// Must not be called from a MessageReceived handler, since the processing thread would
        /// then join itself and wait forever.
        /// </summary>
        public void Dispose()
        {
            foreach (var listener in listeners.Values)
            {
                listener.MessageReceived -= Listener_MessageReceived;
                listener.Dispose();
            }

            // After the listeners, the manager is detached and disposed so that its timer creates
            // no new listeners.
            networkInterfaceManager.InterfaceAvailable -= NetworkInterfaceManager_InterfaceAvailable;
            networkInterfaceManager.InterfaceLost -= NetworkInterfaceManager_InterfaceLost;

            networkInterfaceManager.Dispose();


            // Signal that no more items will be added
            messageQueue.CompleteAdding();
            // Wait for the processing thread to finish
            messageProcessingThread.Join();

            GC.SuppressFinalize(this);
        }
    }
}
