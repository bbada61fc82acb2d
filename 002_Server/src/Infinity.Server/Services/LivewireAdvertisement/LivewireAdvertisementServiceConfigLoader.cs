/*
 * Builds a LivewireAdvertisementConfiguration from application settings. The allowed and excluded
 * IP ranges are read and logged first, then the list of Livewire network interface names.
 * LoadConfig creates a new object on every call, so each StartListeners of the advert service sees
 * the current settings.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Infinity.Server.Services.LivewireAdvertisement
{
    public class LivewireAdvertisementServiceConfigLoader : ILivewireAdvertisementServiceConfigLoader
    {
        private readonly IConfiguration configuration;
        private readonly Microsoft.Extensions.Logging.ILogger<LivewireAdvertisementServiceConfigLoader> _log;

        public LivewireAdvertisementServiceConfigLoader(IConfiguration configuration, Microsoft.Extensions.Logging.ILogger<LivewireAdvertisementServiceConfigLoader> log)
        {
            this.configuration = configuration;
            _log = log;
        }
        public LivewireAdvertisementConfiguration LoadConfig()
        {
            LivewireAdvertisementConfiguration config = new LivewireAdvertisementConfiguration();
            LoadAddressRanges(config);
            LoadNics(config);
            return config;
        }

        private void LoadNics(LivewireAdvertisementConfiguration config)
        {
            // Get<string[]> yields null when the Networking:Livewire section is absent.
            string[] livewthNics = configuration.GetSection("Networking:Livewire").Get<string[]>();
            // A missing or empty list is only logged as an error; SetInterfaces still receives it
            // and LoadConfig still returns the config.
            if(livewthNics == null || livewthNics.Length == 0)
            {
                _log.LogError("No network interfaces selected for livewire advertisements");
            }
            config.SetInterfaces(livewthNics);
        }

        private void LoadAddressRanges(LivewireAdvertisementConfiguration config)
        {
            // Missing range settings become empty strings, so SetRanges never receives null.
            string inclusions = configuration.GetValue<string>("Networking:AllowedIpRange") ?? string.Empty;
            string exclusions = configuration.GetValue<string>("Networking:ExcludedIpRange") ?? string.Empty;
            config.SetRanges(inclusions, exclusions);
            config.LogRanges(_log);
        }
    }
}
