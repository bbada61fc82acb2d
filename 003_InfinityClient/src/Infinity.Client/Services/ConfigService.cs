/*
 * Opens a SignalR connection to the "configservice" hub under the app's base URI and passes the
 * hub's config calls through to the rest of the client. The constructor starts setup on a
 * background task without awaiting it, so HubConnection can still be null just after construction.
 * While it is null, the three getters return null and SetConfig does nothing. Closing,
 * reconnecting, reconnecting successfully and the result of the first start are all reported
 * through ConnectionStateChange, while Connected is raised only after the first start succeeds.
 */
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;

namespace Infinity.Client.Services {
    public class ConfigService {
        public event Action? Connected;

        public event Action? ConnectionStateChange;

        public void StateChanged()
        {
            ConnectionStateChange?.Invoke();
        }

        /// <summary>
        /// Set to true by the Reconnected handler; nothing in this class sets it back to false.
        /// </summary>
        public bool IsReconnected { get; set; }

        public HubConnection? HubConnection { get; set; }

        public User? CurrentUser { get; set; }
        readonly NavigationManager navigationManager;

        public ConfigService(NavigationManager navigationManager)
        {
            this.navigationManager = navigationManager;
            Task.Factory.StartNew(async () => { await SetupHubConnection(); });

        }

        public async Task<string?> GetConfig()
        {
            if (HubConnection != null)
            {
                return await HubConnection.InvokeAsync<string>("GetConfig");
            }
            return null;
        }

        public async Task<string?> GetEffectiveConfig()
        {
            if (HubConnection != null)
            {
                return await HubConnection.InvokeAsync<string>("GetEffectiveConfig");
            }
            return null;
        }

        public async Task<NetworkInterface[]?> GetNetworkInterfaces()
        {
            if (HubConnection != null)
            {
                return await HubConnection.InvokeAsync<NetworkInterface[]>("GetNetworkInterfaces");
            }
            return null;
        }

        public async Task SetConfig(string config)
        {
            if (HubConnection != null)
            {
                await HubConnection.InvokeAsync("SetConfig", config);
            }
        }


        private async Task SetupHubConnection()
        {
            // With automatic reconnect, a dropped connection raises Reconnecting and then
            // Reconnected while retries run, and raises Closed once retries stop or the connection
            // is stopped.
            HubConnection = new HubConnectionBuilder().WithUrl(navigationManager.BaseUri + "configservice").ConfigureLogging(logging => logging.SetMinimumLevel(LogLevel.Debug)).WithAutomaticReconnect().Build();

            HubConnection.Closed += exception =>
            {
                StateChanged();
                return Task.CompletedTask;
            };

            HubConnection.Reconnected += exception =>
            {
                IsReconnected = true;
                StateChanged();
                return Task.CompletedTask;
            };

            HubConnection.Reconnecting += exception =>
            {
                StateChanged();
                return Task.CompletedTask;
            };

            // If the first start throws, listeners still hear of the state change but Connected is
            // never raised. No retry is made here, because automatic reconnect only applies to a
            // connection that was once established.
            try
            {
                await HubConnection.StartAsync();
            }
            catch (Exception)
            {
                StateChanged();
                return;
            }
            StateChanged();

            if (Connected != null) Connected();
        }
    }
}
