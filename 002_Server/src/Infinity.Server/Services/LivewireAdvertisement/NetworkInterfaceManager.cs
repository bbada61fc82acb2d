/*
 * Polls the machine's network interfaces and reports changes among those that match a configured
 * list of names, IDs or address strings. StartMonitoring checks once right away and then every ten
 * seconds on a timer. Each check compares the matching set with the previous one, raises
 * InterfaceAvailable for new IDs and InterfaceLost for vanished ones, and then replaces the stored
 * set. While the environment service has no DashboardIP, the first IPv4 address of a matching
 * interface is written into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;

using Infinity.Server.Services.Environment;

namespace Infinity.Server.Services.LivewireAdvertisement
{
    public class NetworkInterfaceManager : IDisposable
    {
        private List<string> compatibleInterfaces;
        private EnvironmentService environmentService;

        /// <summary>
        /// Snapshot from the previous check, keyed by interface Id.
        /// </summary>
        private readonly Dictionary<string, NetworkInterface> _availableInterfaces;
        private Timer _timer;

        public NetworkInterfaceManager(List<string> identifiers, EnvironmentService environmentService)
        {
            compatibleInterfaces = identifiers;
            this.environmentService = environmentService;
            _availableInterfaces = new Dictionary<string, NetworkInterface>();
        }


        public event EventHandler<NetworkInterfaceEventArgs>? InterfaceAvailable;
        public event EventHandler<NetworkInterfaceEventArgs>? InterfaceLost;

        private static string GetInterfaceKey(NetworkInterface networkInterface)
        {
            // Use the interface ID as a unique key
            return networkInterface.Id;
        }

        public void StartMonitoring()
        {
            CheckInterfaces();
            // A due time of zero makes the timer fire at once too, so the interfaces are checked
            // twice at startup.
            _timer = new Timer(_ => { CheckInterfaces(); }, null, TimeSpan.Zero, TimeSpan.FromSeconds(10));
        }

        private void CheckInterfaces()
        {
            var matchingInterfaces = FindMatchingInterfaces();
            var currentInterfaces = new Dictionary<string, NetworkInterface>();

            foreach (var networkInterface in matchingInterfaces)
            {
                var key = GetInterfaceKey(networkInterface);
                currentInterfaces[key] = networkInterface;
                // Only the first matching interface that has an IPv4 address sets DashboardIP;
                // once it is set, later interfaces and checks leave it alone.
                if (string.IsNullOrEmpty(environmentService.DashboardIP))
                {
                    // save the ip address into by the environment service
                    var ipProperties = networkInterface.GetIPProperties();
                    // InterNetwork selects IPv4, so an interface with only IPv6 addresses yields
                    // null and sets nothing.
                    var ipv4Address = ipProperties.UnicastAddresses.FirstOrDefault(ip => ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)?.Address.ToString();
                    if (!string.IsNullOrEmpty(ipv4Address))
                    {
                        environmentService.DashboardIP = ipv4Address;
                    }
                }

                // New interfaces raise InterfaceAvailable inside the loop, before the stored
                // snapshot is updated.
                if (!_availableInterfaces.ContainsKey(key))
                {
                    // Interface is newly added
                    InterfaceAvailable?.Invoke(this, new NetworkInterfaceEventArgs(networkInterface));
                }
            }

            // Check for losses
            var lostInterfaces = _availableInterfaces.Keys.Except(currentInterfaces.Keys).ToList();
            // Lost means present in the previous snapshot but absent now: previous {A, B} and
            // current {B, C} makes A lost, after C was raised as available above.
            foreach (var iface in lostInterfaces)
            {
                InterfaceLost?.Invoke(this, new NetworkInterfaceEventArgs(_availableInterfaces[iface]));
            }

            // Update the available interfaces
            _availableInterfaces.Clear();
            // Rebuilt from this check, so an interface that goes down is reported lost on the next
            // check and available again when it comes back.
            foreach (var iface in currentInterfaces)
            {
                _availableInterfaces[iface.Key] = iface.Value;
            }
        }

        private List<NetworkInterface> FindMatchingInterfaces()
        {
            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            // An interface must support IPv4 and be Up, then match by name or Id ignoring case, or
            // by any of its address strings compared exactly with the default comparer.
            return networkInterfaces.Where(iface =>
                iface.Supports(NetworkInterfaceComponent.IPv4) &&
                iface.OperationalStatus == OperationalStatus.Up &&
                (
                  compatibleInterfaces.Contains(iface.Name, StringComparer.OrdinalIgnoreCase) ||
                  compatibleInterfaces.Contains(iface.Id, StringComparer.OrdinalIgnoreCase) ||
                  iface.GetIPProperties().UnicastAddresses.Any(ipInfo =>
                      compatibleInterfaces.Contains(ipInfo.Address.ToString())
                  )
                )
            ).ToList();
        }

        public void Dispose()
        {            
            // Stops further polling, but a check already running may still raise events.
            _timer?.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
