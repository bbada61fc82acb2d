/*
 * Plays audio streamed from the "audioservice" SignalR hub in the browser. The constructor starts
 * connecting in the background. PlayAudio asks the hub to start a channel and records it so
 * StopAudio stops the same channel. Each "AUDIO" message is base64-encoded and handed to the
 * JavaScript function audioInterop.playAudioChunk, and Stop stops listening and disposes the
 * connection.
 */
using Infinity.Shared;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;

namespace Infinity.Client.Services
{
    public class AudioService
    {
        private readonly NavigationManager navigationManager;
        private readonly IJSInProcessRuntime js;
        private readonly Task hubConnectionTask;
        /// <summary>
        /// The last channel passed to PlayAudio; StopAudio sends this value, which is 0 before any
        /// playback.
        /// </summary>
        private int channelNumber;
        #region Public Properties...        

        public event Action ConnectionStateChange;
        public void StateChanged() => ConnectionStateChange?.Invoke();
        public HubConnection HubConnection { get; set; }
        public Task HubConnectionTask => hubConnectionTask;

        #endregion Public Properties...
        #region Construction...    
        public AudioService(NavigationManager navigationManager, IJSInProcessRuntime js)
        {
            this.navigationManager = navigationManager;
            this.js = js;
            // StartNew with an async lambda returns a nested task; Unwrap makes HubConnectionTask
            // finish only when setup, including StartAsync, has finished.
            hubConnectionTask = Task.Factory.StartNew(async () => await SetupHubConnection()).Unwrap();
        }
        #endregion Construction...

        #region Methods....
        private async Task SetupHubConnection()
        {
            HubConnection = new HubConnectionBuilder().WithUrl(navigationManager.BaseUri + "audioservice").WithAutomaticReconnect().Build();
            HubConnection.Closed += (exception) =>
            {
                StateChanged();
                return Task.CompletedTask;
            };
            // A reconnect only raises the state event; listening is not requested again here.
            HubConnection.Reconnected += (exception) =>
            {
                StateChanged();
                return Task.CompletedTask;
            };
            HubConnection.Reconnecting += (exception) =>
            {
                StateChanged();
                return Task.CompletedTask;
            };
            // The channel number in each message is ignored, so every chunk received is played.
            HubConnection.On<int, byte[]>("AUDIO", (channelNumber, data) =>
            {
                return AudioRecieved(data);
            });
            // A single attempt with no retry loop; a failure faults HubConnectionTask.
            await HubConnection.StartAsync();
        }
        public async Task PlayAudio(int channelNumber)
        {
            if (HubConnection is not null)
            {
                this.channelNumber = channelNumber;
                await HubConnection.SendAsync("StartListening", channelNumber);
            }
        }
        public async Task Stop()
        {
            await StopAudio();
            hubConnectionTask.Dispose();
            if (HubConnection is not null)
            {
                await HubConnection.DisposeAsync();
            }
        }
        public async Task StopAudio()
        {
            if (HubConnection is not null)
            {
                await HubConnection.SendAsync("StopListening", channelNumber);
            }
        }
        private async Task AudioRecieved(byte[] data)
        {
            // The chunk is passed to JavaScript as a base64 string.
            var result = Convert.ToBase64String(data);
            await js.InvokeVoidAsync("audioInterop.playAudioChunk", result);
        }
        #endregion
    }
}
