using System.Net;

namespace Infinity.Server.Services.LivewireAdvertisement
{
    /// <summary>
    /// Listens for Livewire advertisements and connects to the devices that send them.
    /// </summary>
    public interface ILivewireAdvertisementService
    {
        void StartListeners();

        void StopListeners();

        void RestartListeners();

        bool CheckIPExclusions(IPAddress remoteEp);
    }

    public interface ILivewireAdvertisementServiceConfigLoader
    {
        LivewireAdvertisementConfiguration LoadConfig();
    }
}
