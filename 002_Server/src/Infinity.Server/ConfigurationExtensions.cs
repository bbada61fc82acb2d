/*
 * Resolves the network interfaces named in the configuration section read below, where each string
 * entry is either an IP address or an interface name, by matching it against the host's interface
 * list. Matches are kept in configuration order, entries that match nothing are dropped silently,
 * and a missing or empty section throws instead of returning an empty list.
 */
using Infinity.Shared;

namespace Infinity.Server
{
    public static class ConfigurationExtensions
    {
        public static List<NetworkInterface> GetLivewireNetworkInterfaces(this IConfiguration configuration)
        {
            List<NetworkInterface> interfaces = new List<NetworkInterface>();

            var allinterfaces = NetworkInterface.GetAllInterfaces();
            var livewireSection = configuration.GetSection("Networking:Livewire");
            string[]? addresses = livewireSection.Get<string[]>();

            // Get returns null when the section is absent, so both an absent section and an empty
            // array end here with a plain Exception.
            if (addresses == null || addresses.Length == 0)
            {
                throw new Exception("There are no livewire addresses in the config.");
            }

            // get config interface(s)
            if (addresses != null && addresses.Length > 0)
            {
                foreach (var address in addresses)
                {
                    // Try to parse the address as an IP address
                    if (System.Net.IPAddress.TryParse(address, out var ipAddress))
                    {
                        // Takes only the first interface with that address; the ID check then
                        // stops an IP entry and a name entry that resolve to the same interface
                        // from adding it twice.
                        var configInterface = allinterfaces?.FirstOrDefault(x => x.IPAddress.Equals(ipAddress));
                        if (configInterface != null && interfaces.FirstOrDefault(x => x.ID == configInterface.ID) == null)
                            interfaces.Add(configInterface);
                    }
                    else // Treat it as an interface name
                    {
                        // Name matching ignores case under the current culture, so "ETH0" and
                        // "eth0" select the same interface.
                        var configInterface = allinterfaces?.FirstOrDefault(x => x.Name.Equals(address, StringComparison.CurrentCultureIgnoreCase));
                        if (configInterface != null && interfaces.FirstOrDefault(x => x.ID == configInterface.ID) == null)
                            interfaces.Add(configInterface);
                    }
                }
            }

            // Can still be empty when no configured entry matched an interface.
            return interfaces;
        }
    }
}
