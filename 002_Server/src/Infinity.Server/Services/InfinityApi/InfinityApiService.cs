using System.Diagnostics;
using System.Text.Json;
using Infinity.Server.Services.CommandPipeline;
using Infinity.Server.Services.Environment;
using Infinity.Server.Services.Security;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.SignalR;
using NetworkInterface = Infinity.Shared.NetworkInterface;

namespace Infinity.Server.Services.InfinityApi
{
    /// <summary>
    /// Contains logic for Infinity API calls
    /// </summary>
    /// <remarks>
    /// An Infinity API call usually contains a command to be performed by Infinity firmware. 
    /// This command is processed through a pipeline that performs business and security logic with injectable checkpoints.
    /// </remarks>
    public class InfinityApiService : Hub
    {
        /// <summary>
        /// COMMANDRECEIVED string is used for the client to correlate command received on the javascript client with the serialized .cs object
        /// </summary>
        public const string COMMANDRECEIVED_STRING = "COMMANDRECEIVED";

        /// <summary>
        /// Command line string (# symbol) is used with the SignalR client to subscribe to Infinity client status
        /// </summary>
        /// <remarks> 
        /// <see href="InfinityPages.Basepage.cshtml.Build_Socket_Event_Handlers">Example</see>
        /// </remarks>
        public const string HASHCOMMAND = "#";

        /// <summary>
        /// Constant string that represents if the SignalR user is ready
        /// </summary>
        private const string IS_READY_STRING = "IsReady";

        /// <summary>
        /// Constant string that represents if a downloading operation is happenning
        /// </summary>
        private const string IS_DOWNLOADING_STRING = "Downloading";

        /// <summary>
        /// Command pipeline used for command processing and serialization of Infinity specific commands.
        /// </summary>
        private readonly CommandPipelineService pipeline;


        /// <summary>
        /// Data service handles persistence of Infinity business logic in a database context
        /// </summary>
        private readonly DataService dataService;

        /// <summary>
        /// Environment service handles Infinity application and system environment configuration
        /// </summary>
        private readonly EnvironmentService environmentService;

        /// <summary>
        /// Security service handles authentication and authorization, also includes data by user security engine
        /// </summary>
        private readonly SecurityService securityService;


        /// <summary>
        /// Gets or sets the user making a command request to Infinity
        /// </summary>
        /// <remarks>
        /// Clients are mapped to users in the hub connection context items.
        /// </remarks>
        public User User
        {
            get { return Context?.Items["User"] as User; }
            set 
            { 
                if (Context != null)
                {
                    Context.Items["User"] = value;
                }

                if (Context != null && value != null)
                {
                    this.clientUserLink[Context.ConnectionId] = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the property bag for clients
        /// </summary>
        public Dictionary<string, Dictionary<string, object>> PropertyBag { get; set; } = new Dictionary<string, Dictionary<string, object>>();
          
        /// <summary>
        /// Gets or sets the dictionary of temporary files kept in memory for performance purposes
        /// </summary>
        public Dictionary<string, MemoryStream> tempFiles = new Dictionary<string, MemoryStream>();

        /// <summary>
        /// Gets or sets the dictionary mapping clients to ids
        /// </summary>
        /// <remarks>
        /// This is used instead of the Signal R "Caller" property to broadcast messages to others
        /// </remarks>
        public Dictionary<string, ISingleClientProxy> clients = new Dictionary<string, ISingleClientProxy>();

        /// <summary>
        /// Gets or sets the dictionary mapping clients to users
        /// </summary>
        public Dictionary<string, User> clientUserLink { get; set; } = new Dictionary<string, User>();

        /// <summary>
        /// Initializes a new instance of the <see cref="InfinityApiService"/> class.
        /// </summary>
        /// <param name="pipeline"></param>
        /// <param name="dataService"></param>
        /// <param name="environmentService"></param>
        /// <param name="securityService"></param>
        public InfinityApiService(
            CommandPipelineService pipeline,
            DataService dataService,
            EnvironmentService environmentService,
            SecurityService securityService)
        {
            this.pipeline = pipeline;
            this.dataService = dataService;
            this.environmentService = environmentService;
            this.securityService = securityService;
            User = securityService.UnathenticatedUser;
        }

        /// <summary>
        /// Tests the Api by echoing the given text
        /// </summary>
        /// <param name="test"></param>
        /// <returns></returns>
        public string Test(string test)
        {
            return test;
        }

        /// <summary>
        /// Returns all Scenes.
        /// </summary>
        /// <returns></returns>
        public SceneList GetActiveScenes()
        {
            return this.dataService.Data.GetActiveScenes();
        }

        /// <summary>
        /// Gets a list of network interfaces.
        /// </summary>
        /// <returns>List of network interfaces</returns>
        public NetworkInterface[] GetAvailableNetworkInterfaces()
        {
            return NetworkInterface.GetAllInterfaces();
        }

        /// <summary>
        /// Uploads firmware chunk for chunked uploads to Infinity servers.
        /// </summary>
        /// <remarks>
        /// Chunked uploads solves the issue of dealing with limited contents sizes on MVC and HTTPContext of ASP.Net
        /// </remarks>
        /// <param name="fileName">The filename</param>
        /// <param name="offset">The position within the filename in bytes where the chunk being transmitted begins (ex. 51200)</param>
        /// <param name="chunk">The chunk contents in raw bytes</param>
        /// <returns></returns>
        public Task UploadFirmwareChunk(string fileName, long offset, byte[] chunk)
        {
            var tempPath = environmentService.FilesPath;
            var tempFileName = Path.Combine(tempPath, Path.GetFileName(fileName));

            // verify file exists
            if (!System.IO.File.Exists(tempFileName))
            {
                var tempFile = System.IO.File.Create(tempFileName);
                tempFile.Close();
            }

            // write the chunk at its offset and flush to drive
            var stream = System.IO.File.OpenWrite(tempFileName);
            stream.Seek(offset, SeekOrigin.Begin);
            stream.Write(chunk, 0, chunk.Length);
            stream.Flush();
            stream.Close();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Overidden method of SignalR hub to deal with disconnects more gracefully
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        public override Task OnDisconnectedAsync(Exception? exception)
        {
            string clientId = this.GetClientId();

            if (!string.IsNullOrEmpty(clientId) && !string.IsNullOrEmpty(clientId) && this.PropertyBag.ContainsKey(clientId))
            {
                this.PropertyBag.Remove(clientId);
            }

            return base.OnDisconnectedAsync(exception);
        }

        /// <summary>
        /// Overiden method of SignalR hub to deal with connections
        /// </summary>
        /// <returns></returns>
        public override Task OnConnectedAsync()
        { 
            string clientId = this.GetClientId();

            if (!string.IsNullOrEmpty(clientId))
            {
                this.clients.Add(clientId, this.Clients.Caller);
                this.User = null;

                if (!string.IsNullOrEmpty(clientId) && !this.PropertyBag.ContainsKey(clientId))
                {
                    this.PropertyBag[clientId] = new Dictionary<string, object> { [IS_READY_STRING] = false };
                }
            }

            return base.OnConnectedAsync();
        }

        /// <summary>
        /// Performs a list of commands.
        /// </summary>
        /// <remarks>
        /// This is the recommended method to immediately craft a command within C# and execute it.
        /// </remarks>
        /// <param name="commands">A list of <see cref="ApiCommand"/></param>
        /// <param name="selectedIndex">SelectedIndex multi-purpose parameter</param>
        public void PerformCommands(IEnumerable<ApiCommand> commands, int selectedIndex)
        {
            foreach (var c in commands)
            {
                PrepareAndEnqueueCommand(c, selectedIndex);
            }
        }


        /// <summary>
        /// Prepares an Infinity API command and queues it for execution
        /// </summary>
        /// <param name="command"></param>
        /// <param name="selectedIndex"></param>
        private void PrepareAndEnqueueCommand(ApiCommand command, int selectedIndex)
        {
            command.CurrentUser = this.User;
            command.Meta = selectedIndex;
            this.pipeline.EnqueueCommand(command, this);
        }

        /// <summary>
        /// Perform a single command
        /// </summary>
        /// <param name="command"></param>
        /// <param name="selectedIndex"></param>
        public void PerformCommand(ApiCommand command, int selectedIndex)
        {
            this.PerformCommands(new[] { command }, selectedIndex);
        }

        /// <summary>
        /// Sets the ready state of the SignalR client
        /// </summary>
        /// <param name="isReady"></param>
        public void SetReadyState(bool isReady)
        {
            string clientId = this.GetClientId();

            if (!string.IsNullOrEmpty(clientId))
            {
                this.PropertyBag[clientId][IS_READY_STRING] = isReady;
            }
        }

        /// <summary>
        /// Performs a hash operatio to send the Infinity client the current scene
        /// </summary>
        /// <param name="sceneId">Scene to be requested</param>
        /// <param name="baseOnly">boolean of whether to perform a base only hash</param>
        /// <returns>A task that completes when the compressed data has been sent in chunks</returns>
        public async Task PerformHash(string sceneId, bool baseOnly = false)
        {
            var stopwatch = Stopwatch.StartNew();

            if (this.Clients != null)
            {
                string clientId = this.GetClientId();
                try
                {
                    var serialized = JsonSerializer.Serialize(this.dataService.Data);

                    var data = JsonSerializer.Deserialize<Data>(serialized);

                    if (data != null)
                    {
                        if (baseOnly)
                        {
                            data.ClearAll();
                        }

                        data.MinimumFirmwareVersion = ApplicationConstants.GetMinumumFirmwareVersion();

                        var currentUser = this.User ?? this.securityService.UnathenticatedUser;
                        if (currentUser != null)
                        {
                            var cleanUtil = new InfinityApiSecurityHelper(this.securityService);
                            cleanUtil.CleanDataByUserAndScene(data, sceneId, currentUser);
                        }

                        var compressed = Compression.Compress(data);

                        if (compressed != null)
                        {
                            List<byte[]> chunks = Extensions.SplitByteArray(compressed, 50 * 1024);

                            int chunk = 1;
                            int chunks2 = chunks.Count;


                            this.PropertyBag[clientId][IS_DOWNLOADING_STRING] = true;
                            foreach (byte[] c in chunks)
                            {
                                await this.Clients.Caller.SendAsync(HASHCOMMAND, c, chunk, chunks2, sceneId);
                                chunk++;
                            }
                            this.PropertyBag[clientId][IS_DOWNLOADING_STRING] = false;
                        }


                    }
                }
                catch
                {
                }
                finally
                {
                    this.PropertyBag[clientId][IS_DOWNLOADING_STRING] = false;
                }
            }

            stopwatch.Stop();
            var elapsed = stopwatch.Elapsed;
        }

        public List<string> GetSceneMembership(CommandStrings commandString, string id)
        {
            return this.dataService.Data.TypeProperties
                .Where(prop => typeof(ICommandStringMappable).IsAssignableFrom(prop.PropertyType))
                .Select(prop => prop.GetValue(this.dataService.Data) as IEnumerable<DataObjectBase>)
                .Where(list => list is ICommandStringMappable mappable
                    && mappable.CommandString == commandString)
                .SelectMany(list => list?
                    .OfType<ISceneMember>()
                    .Where(member => member.Id == id)
                    .Select(member => member.SceneId)
                    .Where(sceneId => !string.IsNullOrEmpty(sceneId)!)
                    .Distinct() ?? Enumerable.Empty<string>())
                .ToList();
        }

        /// <summary>
        /// Programatic push of a command from the server or from an external source to currently subscribed clients
        /// </summary>
        /// <param name="command">The command to broadcast</param>
        /// <returns></returns>
        public async Task BroadcastAsync(ICommand command)
        {
            if (command != null)
            {
                RemovePasswordParameter(command);

                var tasks = this.clients.Select(client => SendToClientAsync(command, client.Key, client.Value));
                await Task.WhenAll(tasks);
            }
        }

        private async Task SendToClientAsync(ICommand command, string key, IClientProxy client)
        {
            try
            {
                if (clientUserLink.ContainsKey(key))
                {
                    var user = clientUserLink[key];
                    command.CurrentUser = user;
                    if (command != null && this.securityService.IsAuthorized(command))
                    {
                        if (PropertyBag.TryGetValue(key, out var properties))
                        {
                            if (properties[IS_READY_STRING] is bool isReady && IsClientReady(command, isReady))
                            {
                                await client.SendAsync(
                                    COMMANDRECEIVED_STRING,
                                    command as ApiCommand);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        private static bool IsClientReady(ICommand command, bool isReady)
        {
            return isReady ||
                   command.CommandString == CommandStrings.Security ||
                   command.CommandString == CommandStrings.Security;
        }

        /// <summary>
        /// Replies to a command on the websocket.
        /// </summary>
        /// <param name="command">The command to reply</param>
        /// <param name="origin">The method to create the command</param>
        /// <returns></returns>
        public async Task ReplyAsync(ICommand command, string? origin)
        {
            string clientId = this.GetClientId();

            if (!string.IsNullOrEmpty(clientId) && this.PropertyBag.TryGetValue(clientId, out var values))
            {
                var isReady = (bool)values[IS_READY_STRING];

                if (command != null && this.Clients != null)
                {
                    if (isReady ||
                        command.CommandString == CommandStrings.Security ||
                        command.CommandString == CommandStrings.Security)
                    {
                        command.Origin = origin;
                        command.CurrentUser ??= this.User;

                        RemovePasswordParameter(command);
                        // an error (an "Unauthorized" refusal too) goes back to its own sender
                        if (command.HasError || this.securityService.IsAuthorized(command))
                        {
                            await this.Clients.Caller
                                .SendAsync(COMMANDRECEIVED_STRING, command as ApiCommand);
                        }
                    }
                }
            }
        }

        private static void RemovePasswordParameter(ICommand command)
        {
            if (command != null && command.Parameters != null)
            {
                command.Parameters.Remove("Password");
            }
        }

        /// <summary>
        /// Gets the relevant clients bag of properties
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, object>? GetClientPropertyBag()
        {
            string clientId = GetClientId();

            if (!string.IsNullOrEmpty(clientId) && this.PropertyBag.TryGetValue(clientId, out var bag))
            {
                return bag;
            }

            return default;
        }

        /// <summary>
        /// Gets the Infinity client id, or null when there is no connection context.
        /// </summary>
        /// <returns></returns>
        public string? GetClientId()
        {
            return this.Context?.ConnectionId;
        }
    }
}
