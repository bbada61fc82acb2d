/*
 * Holds a snapshot of a local network adapter: its name, description, first IPv4 address, id,
 * whether it is up and whether it supports multicast. GetAllInterfaces builds these from the
 * platform's adapter list, and GetByIPAddress searches that list by address text. Refresh later
 * updates only the up/down flag. IsSelected is not set by the constructor and starts false, so
 * callers set it.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Infinity.Shared
{
    public class NetworkInterface
    {
        private string name, description, ipAddress, id;
        private bool isAvailable, isSelected, isMulticastReady;

        public NetworkInterface(string name,
                                string description,
                                string ipAddress,
                                string id,
                                bool isAvailable,
                                bool isMulticastReady)
        {
            this.name = name;
            this.description = description;
            this.ipAddress = ipAddress;
            this.id = id;
            this.isAvailable = isAvailable;
            this.isMulticastReady = isMulticastReady;
        }

        public bool IsMulticastReady
        {
            get => this.isMulticastReady;
            set => this.isMulticastReady = value;
        }

        public bool IsSelected
        {
            get => this.isSelected;
            set => this.isSelected = value;
        }
        public string ID
        {
            get => this.id;
            internal set => this.id = value;
        }

        public string Name
        {
            get => this.name;
            internal set => this.name = value;
        }
        public string Description
        {
            get => this.description;
            internal set => this.description = value;
        }
        public string IPAddress
        {
            get => this.ipAddress;
            internal set => this.ipAddress = value;
        }
        public bool IsAvailable
        {
            get => this.isAvailable;
            internal set => this.isAvailable = value;
        }

        public static NetworkInterface? GetByIPAddress(IPAddress iPAddress)
        {
            var interfaces = NetworkInterface.GetAllInterfaces();
            if(interfaces == null)
            {
                return null;
            }
            // The match compares address strings. Only IPv4 addresses are stored, so an IPv6
            // address never matches, and the result is null when there is no match or enumeration
            // fails.
            return interfaces.FirstOrDefault(x => x.IPAddress.ToString() == iPAddress.ToString());
        }

        public static NetworkInterface[]? GetAllInterfaces()
        {
            try
            {
                var localInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

                if (localInterfaces != null)
                {

                    var interfaceList = new List<NetworkInterface>();
                    foreach (var localInterface in localInterfaces)
                    {
                        // Only adapters with at least one IPv4 unicast address are included, and
                        // the first such address is used.
                        var ipPropertiesCollection = localInterface.GetIPProperties().UnicastAddresses.Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork);

                        if (ipPropertiesCollection != null && ipPropertiesCollection.Any())
                        {
                            interfaceList.Add(new Shared.NetworkInterface(
                                localInterface.Name,
                                localInterface.Description,
                                ipPropertiesCollection
                                    .First()
                                    .Address
                                    .ToString(),
                                localInterface.Id,
                                localInterface.OperationalStatus == OperationalStatus.Up,
                                localInterface.SupportsMulticast));
                        }


                    }
                    return interfaceList.ToArray();
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Refresh()
        {
            // No exception handling here, so an enumeration failure reaches the caller.
            var localInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

            foreach (var localInterface in localInterfaces)
            {
                // If no adapter has this id any more, IsAvailable keeps its previous value; the
                // name and address are never updated.
                if (this.id == localInterface.Id)
                {
                    this.IsAvailable = localInterface.OperationalStatus == OperationalStatus.Up;
                }
            }
        }

        public override string ToString()
        {
            return string.Format("[{0}] {1}", this.ipAddress, this.name);
        }
    }
}
