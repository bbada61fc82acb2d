/*
 * Maintains the client's SignalR connection to the "apiservice" hub, sends commands and snapshot
 * ("hash") requests through it, and rebuilds local data from chunked, compressed snapshots. The
 * constructor starts connection setup on a background task. Once connected, "COMMANDRECEIVED"
 * messages go to the command pipeline, and "#" chunks collect in a shared byte buffer until the
 * last one arrives, when they are decompressed into the data service. Each outgoing command
 * carries a TRANSACTION id that OutstandingTransactions tracks until a command with that id comes
 * back or sending fails. SendHash clears the buffer before each request, so a new request restarts
 * assembly.
 */
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;

using System.Collections.Concurrent;
using System.Net;

using Intercom = Infinity.Shared.Dtos.Intercom;

namespace Infinity.Client.Services
{
	public class ApiService
    {
        private readonly NavigationManager navigationManager;
        private readonly CommandPipelineService commandPipelineService;
        private readonly DataService dataService;
        private readonly StateService stateService;
        private readonly LoggingService log;
        /// <summary>
        /// Holds the background connection setup started by the constructor. Callers can await
        /// HubConnectionTask before using HubConnection, which stays null until setup assigns it.
        /// </summary>
        private readonly Task hubConnectionTask;
        #region Public Properties...
        /// <summary>
        /// Raised when connection setup ends and after every "#" chunk is handled, not only the
        /// last one.
        /// </summary>
        public event Action HashLoaded;
        public event Action ConnectionStateChange;
        public void StateChanged() => ConnectionStateChange?.Invoke();
        /// <summary>
        /// Set true by the Reconnected handler after it re-requests the snapshot; nothing in this
        /// class sets it back to false.
        /// </summary>
        public bool IsReconnected { get; set; }
        public HubConnection HubConnection { get; set; }
        public Task HubConnectionTask => hubConnectionTask;
        private User currentUser;
        public User CurrentUser
        {
            get => currentUser;
            set
            {
                // Every assignment notifies the state service, even when the same user is assigned
                // again.
                currentUser = value;
                stateService.StateChanged();
            }
        }
        /// <summary>
        /// Maps a transaction id to its UTC send time for commands the hub has not yet answered.
        /// SendCommandAsync adds entries; they are removed when a command with the same TRANSACTION
        /// parameter comes back or when sending throws.
        /// </summary>
        public ConcurrentDictionary<string, DateTime> OutstandingTransactions { get; set; } = [];

        #endregion Public Properties...
        #region Construction...    
        public ApiService(NavigationManager navigationManager, CommandPipelineService commandPipelineService, DataService dataService, StateService stateService, LoggingService log)
        {
            this.navigationManager = navigationManager;
            this.commandPipelineService = commandPipelineService;
            this.dataService = dataService;
            this.stateService = stateService;
            this.log = log;
            // Runs setup on the thread pool so construction does not wait for the hub; exceptions
            // from setup end up in hubConnectionTask.
            hubConnectionTask = Task.Run(() => SetupHubConnection());
        }
        #endregion Construction...
        #region Methods...
        /// <summary>
        /// True only when the user has a non-empty Id that appears in the Users of at least one
        /// admin group.
        /// </summary>
        public bool IsAdmin() => CurrentUser != null && !string.IsNullOrEmpty(CurrentUser.Id) && dataService.Data.UserGroups.Any(group => group.Users.Contains(CurrentUser.Id) && group.IsAdmin);

        public bool IsSuper() => CurrentUser != null && !string.IsNullOrEmpty(CurrentUser.Id) && dataService.Data.UserGroups.Any(group => group.Users.Contains(CurrentUser.Id) && group.IsSuper);

        /// <summary>
        /// Collects "#" chunk bytes between a SendHash call, which clears it, and the final chunk
        /// of that transfer.
        /// </summary>
        private readonly List<byte> dataBuffer = [];

        /// <summary>
        /// Builds one command per item. Each command has the same command string, id and operator,
        /// plus one parameter named after the item's runtime type whose value is the item's Id. An
        /// item of class Foo adds parameter Foo = its Id, and a null or empty list gives an empty
        /// result.
        /// </summary>
        public static List<ApiCommand> BuildBatchCommands(CommandStrings commandString, string id, CommandOperators commandOperator, List<IDataObject> items)
        {
            List<ApiCommand> serverCommands = [];
            if (items != null && items.Count > 0)
            {
                foreach (var item in items)
                {
                    serverCommands.Add(ApiCommand.Create().CommandString(commandString).ID(id).Operator(commandOperator).AddParameter(item.GetType().Name, item.Id));
                }
            }
            return serverCommands;
        }

        public async Task SetScene(Scene selectedScene)
        {
            // Skips null scenes, scenes without an Id, and a scene that is already selected by the
            // != comparison.
            if (selectedScene != null && !string.IsNullOrEmpty(selectedScene.Id) && stateService.SelectedScene != selectedScene)
            {
                // Moves progress off 100 before the request. While PercentLoaded is below 100,
                // HandleCommandRecieved discards every incoming command except LowDataAudio.
                stateService.PercentLoaded = 1;
                // Only requests this scene's snapshot, which arrives later through SetData, so the
                // selection below is set before the scene's data is in place.
                await SendHash(selectedScene.Id, false);
                stateService.SelectedScene = selectedScene;
                stateService.VisualSelectedScene = selectedScene;
                dataService.ProcessGlobalStateChange();
            }
        }
        #region Interop...
        private async Task SetupHubConnection()
        {
            // The hub URL is the app's base URI plus "apiservice", and reconnection uses SignalR's
            // default retry delays.
            HubConnection = new HubConnectionBuilder().WithUrl(navigationManager.BaseUri + "apiservice").ConfigureLogging(logging =>
            {
                logging.SetMinimumLevel(LogLevel.Debug);
            }).WithAutomaticReconnect().Build();
            HubConnection.Closed += (exception) =>
            {
                StateChanged();
                return Task.CompletedTask;
            };
            // After a reconnect, requests the full snapshot (no scene, not base-only) to reload
            // data missed while offline, then flags the reconnection.
            HubConnection.Reconnected += async (exception) =>
            {
                await SendHash();
                IsReconnected = true;
                StateChanged();
            };
            HubConnection.Reconnecting += (exception) =>
            {
                StateChanged();
                return Task.CompletedTask;
            };
            // Handlers are registered before StartAsync, so messages that arrive right after
            // connecting are handled.
            HubConnection.On<ApiCommand>("COMMANDRECEIVED", async (command) =>
            {
                await HandleCommandRecieved(command);
            });
            // Each "#" message carries one chunk of the compressed snapshot, its index, the total
            // chunk count and the scene id it belongs to.
            HubConnection.On<byte[], int, int, string>("#", (data, current, max, sceneId) =>
            {
                return SetData(data, current, max, sceneId);
            });
            // Retries StartAsync every 300 ms until connected. An authorization HubException stops
            // retrying, and an HTTP 401 forces a full-page load of the login page and returns
            // without raising the events below.
            while (HubConnection.State != HubConnectionState.Connected)
            {
                try
                {
                    await HubConnection.StartAsync();
                }
                catch (HubException ex)
                {
                    if (ex.Message.Contains("Not Authorized", StringComparison.OrdinalIgnoreCase))
                    {
                        Console.WriteLine("Failed to connect to the hub due to authorization issues.");
                        // Leaves the loop unconnected, yet HashLoaded and the state events below
                        // still fire.
                        break;
                    }
                }
                catch (HttpRequestException ex)
                {
                    if (ex.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        Console.WriteLine("Unauthorized redirecting to login");
                        navigationManager.NavigateTo("login", true);
                        return;
                    }
                    Console.WriteLine($"Error while connecting: {ex.Message}");
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Error while connecting: {ex.Message}");
                }
                await Task.Delay(300);
            }
            HashLoaded?.Invoke();
            dataService.ProcessGlobalStateChange();
            StateChanged();
        }
        private async Task HandleCommandRecieved(ApiCommand command)
        {
            // Clears the matching outstanding entry even when the command is then discarded by the
            // loading check.
            var transaction = command.GetParameter<string>("TRANSACTION");
            if (!string.IsNullOrEmpty(transaction))
            {
                OutstandingTransactions.TryRemove(transaction, out _);
                StateChanged();
            }

            // While a snapshot is loading, commands other than LowDataAudio are dropped, not
            // queued.
            if (command.CommandString != CommandStrings.LowDataAudio && stateService.PercentLoaded < 100)
            {
                return;
            }

            // CompleteAction is read as milliseconds for the logged total.
            var time = TimeSpan.FromMilliseconds(command.CommandPerformanceMetrics.CompleteAction);
            log.Write($"command {command}\r\n\r\ntotal: {time} to complete\r\nCommandExecution {command.CommandPerformanceMetrics.CommandExecution}\r\nDatabaseUpdate {command.CommandPerformanceMetrics.DatabaseUpdate}\r\nFilterByUserGroups {command.CommandPerformanceMetrics.FilterByUserGroups}\r\nPanelApiGeneration {command.CommandPerformanceMetrics.PanelApiGeneration}\r\nPanelApiChangeCheck {command.CommandPerformanceMetrics.PanelApiChangeCheck}\r\nPanelApiUploads {command.CommandPerformanceMetrics.PanelApiUploads}\r\nCommandQueueLength {command.CommandPerformanceMetrics.QueueLength}");
            await commandPipelineService.ProcessCommand(command);

        }
        public async Task UploadFirmwareChunk(string fileName, long offset, byte[] chunk)
        {
            if (HubConnection is not null)
            {
                await HubConnection.SendAsync("UploadFirmwareChunk", fileName, offset, chunk);
            }
        }
        public async Task SendHash(string sceneId = null, bool baseOnly = false)
        {
            // Clearing first discards any partly received transfer, so chunks from an earlier
            // request are not mixed with the new one.
            dataBuffer.Clear();
            if (HubConnection is not null)
            {
                await HubConnection.SendAsync("PerformHash", sceneId, baseOnly);
            }
        }
        public async Task<List<string>> GetSceneMembershipAsync(CommandStrings commandString, string id)
        {
            try
            {
                // Any hub error is printed and turned into null, so callers must handle null as
                // well as an empty list.
                return await HubConnection.InvokeAsync<List<string>>("GetSceneMembership", commandString, id);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex.Message}");
                return null;
            }
        }
        public async Task<SceneList> GetActiveScenes()
        {
            // Errors from the hub call are not caught here and reach the caller.
            return await HubConnection.InvokeAsync<SceneList>("GetActiveScenes");
        }
        private async Task SetData(byte[] data, int current, int max, string sceneId)
        {
            dataBuffer.AddRange(data);
            // Progress is the share of chunks received, rounded. For example, chunk 3 of 8 gives
            // 37.5, which rounds to 38, and the last chunk gives 100, which lets
            // HandleCommandRecieved process commands again.
            stateService.PercentLoaded = (int)Math.Round((float)current / (float)max * 100);
            if (current == max)
            {

                if (HubConnection is not null)
                {
                    // Tells the hub the client is ready once all chunks are in, before
                    // decompression starts.
                    await HubConnection.SendAsync("SetReadyState", true);
                }
                try
                {

                    // Decompresses the whole buffer into one Data object; any failure here is
                    // logged and the current data is left unchanged.
                    var incomingString = Compression.Decompress<Data>(dataBuffer.ToArray());

                    // With no scene selected, the snapshot replaces all data. Otherwise, only the
                    // scene-scoped lists are swapped and the rest of the current data is kept.
                    if (stateService.SelectedScene is null)
                    {
                        dataService.Data = incomingString;
                    }
                    else
                    {
                        if (incomingString is not null)
                        {
                            dataService.IsBatchUpdate = stateService.IsBatchUpdate = true;
                            // Removes the items of every known scene, not just the requested one,
                            // before the new scene's items are appended.
                            RemoveAllSceneData(dataService.Data);
                            InsertNewSceneData(dataService.Data, incomingString);
                            dataService.CreateGpioPins();
                            stateService.CurrentlyLoadedScene = dataService.Data.Scenes.GetScene(sceneId);
                            dataService.IsBatchUpdate = stateService.IsBatchUpdate = false;
                            // Clears the group, IFB and party line selections, which may refer to
                            // items of the scene data just removed.
                            stateService.SelectedGroup = stateService.SelectedIfb = stateService.SelectedPartyLine = null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Write(ex.Message);
                }
            }
            // Runs for every chunk, so subscribers see progress as well as completion.
            HashLoaded?.Invoke();
            dataService.ProcessGlobalStateChange();
        }
        /// <summary>
        /// Appends each scene-scoped list from the snapshot to the base data; PartyLines and
        /// VirtualPorts are skipped when the base list is null.
        /// </summary>
        private static void InsertNewSceneData(Data baseData, Data newSceneData)
        {
            baseData.Intercoms.AddRange(newSceneData.Intercoms);
            baseData.Sources.AddRange(newSceneData.Sources);
            baseData.Destinations.AddRange(newSceneData.Destinations);
            baseData.Groups.AddRange(newSceneData.Groups);
            baseData.Ifbs.AddRange(newSceneData.Ifbs);
            baseData.Keys.AddRange(newSceneData.Keys);
            baseData.PartyLines?.AddRange(newSceneData.PartyLines);
            baseData.VirtualPorts?.AddRange(newSceneData.VirtualPorts);
            baseData.GpoPorts.AddRange(newSceneData.GpoPorts);
            baseData.GpoFunctions.AddRange(newSceneData.GpoFunctions);
            baseData.GpoFixedFunctions.AddRange(newSceneData.GpoFixedFunctions);
            baseData.GpiPorts.AddRange(newSceneData.GpiPorts);
            baseData.GpiFunctions.AddRange(newSceneData.GpiFunctions);
            baseData.GpiFixedFunctions.AddRange(newSceneData.GpiFixedFunctions);
        }
        public static void RemoveAllSceneData(Data data)
        {
            // Scene ids are copied and de-duplicated before removal starts. Empty or null ids are
            // skipped, so items whose SceneId is empty or null are not removed here.
            foreach (var s in data.Scenes.Select(x => x.Id).Distinct().ToList())
            {
                if (!string.IsNullOrEmpty(s))
                {
                    RemoveSceneData(data, s);
                }
            }
        }

        /// <summary>
        /// Removes every item whose SceneId equals the given id from each scene-scoped list; the
        /// Scenes list itself is left as is.
        /// </summary>
        public static void RemoveSceneData(Data data, string sceneId)
        {
            data.Intercoms.RemoveAll(x => x.SceneId == sceneId);
            data.Sources.RemoveAll(x => x.SceneId == sceneId);
            data.Destinations.RemoveAll(x => x.SceneId == sceneId);
            data.GpoPorts.RemoveAll(x => x.SceneId == sceneId);
            data.GpoFunctions.RemoveAll(x => x.SceneId == sceneId);
            data.GpoFixedFunctions.RemoveAll(x => x.SceneId == sceneId);
            data.GpiPorts.RemoveAll(x => x.SceneId == sceneId);
            data.GpiFixedFunctions.RemoveAll(x => x.SceneId == sceneId);
            data.GpiFunctions.RemoveAll(x => x.SceneId == sceneId);
            data.Groups.RemoveAll(x => x.SceneId == sceneId);
            data.Ifbs.RemoveAll(x => x.SceneId == sceneId);
            data.Keys.RemoveAll(x => x.SceneId == sceneId);
            data.PartyLines?.RemoveAll(x => x.SceneId == sceneId);
            data.VirtualPorts?.RemoveAll(x => x.SceneId == sceneId);
        }
        public async Task SendCommandAsync(IEnumerable<ICommand> commands)
        {
            if (HubConnection is not null)
            {
                try
                {
                    if (commands != null && commands.Any())
                    {
                        // Each command in the batch gets the selected scene id (null if none
                        // selected). It keeps an existing TRANSACTION or gets a newly generated
                        // one.
                        var currentSceneId = stateService.SelectedScene?.Id;
                        foreach (var command in commands)
                        {
                            var transaction = command.GetParameter<string>("TRANSACTION") ?? Data.GenerateId();
                            command.Parameters["TRANSACTION"] = transaction;
                            // LowDataAudio commands are not tracked as outstanding.
                            if (command is ApiCommand apiCommand && apiCommand.CommandString != CommandStrings.LowDataAudio)
                                OutstandingTransactions.Add(transaction, DateTime.UtcNow);
                            command.Parameters.AddOrUpdate("SCENEID", currentSceneId);
                        }
                        StateChanged();
                        // Sends the whole batch in one PerformCommands call, with 0 as the second
                        // argument.
                        await HubConnection.SendAsync("PerformCommands", commands, 0);
                    }
                }
                catch (Exception ex)
                {
                    log.Write($"Error while sending commands: {ex.Message}");
                    // On failure, every transaction in the batch is removed from tracking; a
                    // command without one is looked up under an empty key.
                    foreach (var command in commands)
                        OutstandingTransactions.TryRemove(command.GetParameter<string>("TRANSACTION") ?? string.Empty, out _);
                    StateChanged();
                }
            }
        }
        /// <summary>
        /// Single-command form. Unlike the batch form, it raises the state event after the send
        /// rather than before it.
        /// </summary>
        public async Task SendCommandAsync(ICommand command)
        {
            if (HubConnection is not null)
            {
                try
                {
                    if (command is not null)
                    {
                        var currentSceneId = stateService.SelectedScene?.Id;
                        command.Parameters.AddOrUpdate("SCENEID", currentSceneId);
                        var transaction = command.GetParameter<string>("TRANSACTION") ?? Data.GenerateId();
                        command.Parameters["TRANSACTION"] = transaction;
                        if (command is ApiCommand apiCommand && apiCommand.CommandString != CommandStrings.LowDataAudio)
                            OutstandingTransactions.Add(transaction, DateTime.UtcNow);
                        await HubConnection.SendAsync("PerformCommand", command, 0);
                        StateChanged();

                        // After an Add while a zone filter is active, sends one Adopt command per
                        // Zone in the filter, naming the original command string and Id. Each goes
                        // through this method again and gets its own transaction.
                        if (stateService.FilterSelectedZone is not null && command.CommandOperator == CommandOperators.Add)
                            foreach (var item in stateService.FilterSelectedZone.OfType<Zone>())
                                await SendCommandAsync(ApiCommand.Create().Zone(item.Id).Adopt(command.CommandString.ToString(), command.Id));
                    }
                }
                catch (Exception ex)
                {
                    log.Write($"Error while sending command: {ex.Message}");
                    // Drops the tracking entry for this command's transaction so it does not stay
                    // outstanding.
                    OutstandingTransactions.TryRemove(command?.GetParameter<string>("TRANSACTION") ?? string.Empty, out _);
                    StateChanged();
                }
            }
        }
        #endregion Interop...
        #endregion Methods...
    }

}
