/*
 * Handles LWRP commands from the pipeline. Add and Remove register or drop client connections in
 * LwrpService. Update refreshes device state in the background from the device's HTTP API. Query
 * sends one query reply per live connection. Adopt sends a SRC or DST naming message to a device.
 * The refresh paths compare fresh panel data against ApiCache.DeviceApis and the collections in
 * DataService.Data, then push the changes back through CommandPipelineService. Most of those
 * follow-up commands are enqueued rather than applied directly. Removing a single client also
 * marks the matching intercom, node or expansion panel offline.
 */
using Infinity.Server.Services.InfinityApi;
using Infinity.Server.Services.IntercomApi;
using Infinity.Server.Services.Lwrp;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Dtos.Attributes;
using Infinity.Shared.Enums;
using Infinity.Shared.Helpers;
using System.Net;

namespace Infinity.Server.Services.CommandPipeline.CommandProcessors
{
    public class LwrpCommandProcessor : ICommandProcessor
    {
        private readonly LwrpService _lwrpService;
        private readonly DataService _dataService;
        private readonly CommandPipelineService _commandPipelineService;
        private readonly InfinityApiService _infinityApiService;
        private readonly PanelSecurityService _panelSecurityService;
        private readonly PanelNetworkingService _panelNetworkingService;
        /// <summary>
        /// A Remove command whose Id is exactly "*" drops every connecting and connected client
        /// instead of the one at Id and Port.
        /// </summary>
        private const string ALL_CLIENTS_TOKEN = "*";

        public LwrpCommandProcessor(LwrpService lwrpService,
            DataService dataService,
            CommandPipelineService commandPipelineService,
            InfinityApiService apiService,
            PanelSecurityService panelSecurityService,
            PanelNetworkingService panelNetworkingService)
        {
            _lwrpService = lwrpService;
            _dataService = dataService;
            _commandPipelineService = commandPipelineService;
            _infinityApiService = apiService;
            _panelSecurityService = panelSecurityService;
            _panelNetworkingService = panelNetworkingService;
        }

        [Ignore]
        public CommandStrings CommandString { get => CommandStrings.Lwrp; }

        /// <summary>
        /// Null commands and operators with no case here do nothing. Port is read once for every
        /// operator, though Remove and Adopt read their own parameters again. Here command.Id
        /// carries the device's IP address as a string, and an IP and port pair identifies one LWRP
        /// client.
        /// </summary>
        public async Task ProcessCommandAsync(ICommand command)
        {
            if (command != null)
            {
                int port = command.GetParameter<int>("Port");
                switch ((CommandOperators)command.CommandOperator)
                {
                    case CommandOperators.Add:
                        {
                            if (!String.IsNullOrEmpty(command.Id))
                            {
                                // An empty Id is ignored, so no client is registered without an
                                // address.
                                _lwrpService.AddLwrpClient(command.Id, port);
                            }
                            break;
                        }
                    case CommandOperators.Remove:
                        {
                            ProcessRemove(command);
                            break;
                        }
                    case CommandOperators.Update:
                        {
                            if (!String.IsNullOrEmpty(command.Id))
                            {
                                // if lwrp connecting is true then we are already waiting for a response
                                if (!_lwrpService.IsConnecting(command.Id, port))
                                {
                                    // The refresh runs as fire-and-forget through Task.Run, so
                                    // this method returns before the HTTP fetch finishes.
                                    // Exceptions thrown inside that task are not seen by the
                                    // pipeline caller.
                                    _ = Task.Run(async () => await GenerateUpdateCommandAsync(command, port));
                                }
                            }
                            break;
                        }
                    case CommandOperators.Query:
                        {
                            // Unlike Update, Query is awaited, so the command finishes only after
                            // every connection has been sent its reply.
                            await GenerateQueryCommandsAsync();
                            break;
                        }
                    case CommandOperators.Adopt:
                        {
                            PerformAdopt(command);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// An empty Id removes nothing. Only the single-client branch marks a device offline; "*"
        /// clears the LwrpService lists without touching any device's IsOnline flag.
        /// </summary>
        private void ProcessRemove(ICommand command)
        {
            if (!String.IsNullOrEmpty(command.Id))
            {
                if (command.Id == ALL_CLIENTS_TOKEN)
                {
                    RemoveAllClients();
                }
                else
                {
                    RemoveClient(command);
                }
            }
        }

        private void RemoveClient(ICommand command)
        {
            int port = command.GetParameter<int>("Port");
            _lwrpService.RemoveLwrpClient(command.Id, port);
            // The offline update is raised after the client is dropped, using the same Id and Port
            // to find the device.
            RaiseSystemLwrpDisconnect(command);
        }

        private void RemoveAllClients()
        {
            // Pending connection attempts are cleared first, and then established clients.
            _lwrpService.RemoveAllConnectingClients();
            _lwrpService.RemoveAllClients();
        }

        /// <summary>
        /// Id is the address the naming message is sent to. Destination is handled before Source,
        /// and both run when a command carries both parameters. A failure in one adds an error but
        /// does not stop the other.
        /// </summary>
        private void PerformAdopt(ICommand command)
        {
            // only handle adopt if we're not running a scene
            if (!command.ContainsScene())
            {
                string ipAddress = command.Id;
                string? destinationId = command.GetParameter<string>("Destination");
                if (!String.IsNullOrEmpty(destinationId))
                {
                    PerformAdoptDestination(command, ipAddress, destinationId);
                }
                string? sourceId = command.GetParameter<string>("Source");
                if (!String.IsNullOrEmpty(sourceId))
                {
                    PerformAdoptSource(command, ipAddress, sourceId);
                }
            }
        }

        /// <summary>
        /// The source's Node field picks the owning device: IsIntercom selects the Intercoms
        /// lookup, otherwise Nodes is used. The device must exist, be online and not be
        /// unauthorized. The message goes to ipAddress on that device's LwrpPort. Each failing
        /// stage adds its own error and returns, so at most one error comes from this method.
        /// </summary>
        private void PerformAdoptSource(ICommand command, string ipAddress, string sourceId)
        {
            if (!String.IsNullOrEmpty(ipAddress) && !String.IsNullOrEmpty(sourceId))
            {
                Source? source = _dataService.Data.Sources.GetSource(sourceId);
                if (source != null)
                {
                    bool found;
                    // The port stays 0 only when no device was found, and then found is false, so
                    // a send on port 0 never happens.
                    int lwrpPort = 0;
                    if (source.IsIntercom)
                    {
                        Intercom? intercom = _dataService.Data.Intercoms.GetIntercom(source.Node);
                        found = intercom != null && intercom.IsOnline && !intercom.IsUnAuthorized;
                        if (intercom != null)
                        {
                            lwrpPort = intercom.LwrpPort;
                        }
                    }
                    else
                    {
                        Node? node = _dataService.Data.Nodes.GetNode(source.Node);
                        found = node != null && node.IsOnline && !node.IsUnAuthorized;
                        if (node != null)
                        {
                            lwrpPort = node.LwrpPort;
                        }
                    }

                    if (found)
                    {
                        string message = $"SRC {source.Index} PSNM:\"{source.Name}\" RTPA:{source.MulticastAddress}";
                        _lwrpService.Send(ipAddress, lwrpPort, message);
                        return;
                    }
                    command.AddError("Node not ready");
                    return;
                }
                command.AddError("Source not found");
                return;
            }
            command.AddError("command doesn't contain required information.");
        }

        private void PerformAdoptDestination(ICommand command, string ipAddress, string destinationId)
        {
            if (!String.IsNullOrEmpty(ipAddress) && !String.IsNullOrEmpty(destinationId))
            {
                Destination? destination = _dataService.Data.Destinations.GetDestination(destinationId);
                if (destination != null)
                {
                    bool found;
                    int lwrpPort = 0;
                    if (destination.IsIntercom)
                    {
                        Intercom? intercom = _dataService.Data.Intercoms.GetIntercom(destination.Node);
                        found = intercom != null && intercom.IsOnline && !intercom.IsUnAuthorized;
                        if (intercom != null)
                        {
                            lwrpPort = intercom.LwrpPort;
                        }
                    }
                    else
                    {
                        Node? node = _dataService.Data.Nodes.GetNode(destination.Node);
                        found = node != null && node.IsOnline && !node.IsUnAuthorized;
                        if (node != null)
                        {
                            lwrpPort = node.LwrpPort;
                        }
                    }

                    if (found)
                    {
                        string message = $"DST {destination.Index} NAME:\"{destination.Name}\" ADDR:\"{destination.MulticastAddress}\"";
                        _lwrpService.Send(ipAddress, lwrpPort, message);
                        return;
                    }
                    command.AddError("Node not ready");
                    return;
                }
                command.AddError("Destination not found");
                return;
            }
            command.AddError("command doesn't contain required information.");
        }

        /// <summary>
        /// The intercom refresh is awaited before the node refresh, so the two never overlap for
        /// the same address. Each one looks up its own match and quietly does nothing when none is
        /// found.
        /// </summary>
        private async Task GenerateUpdateCommandAsync(ICommand command, int port)
        {
            string? id = command.Id;
            if (!string.IsNullOrEmpty(id))
            {
                await GenerateUpdateIntercomAsync(id, port);
                await GenerateUpdateNodeAsync(id, port);
            }
        }

        /// <summary>
        /// Matches the live intercom by IP string, LWRP port and an empty SceneId, which leaves out
        /// scene copies. Intercoms in an error state are skipped. An authorized API response syncs
        /// name, flags and keys; an unauthorized one enqueues IsUnAuthorized true. A null response
        /// changes nothing.
        /// </summary>
        private async Task GenerateUpdateIntercomAsync(string ipAddress, int port)
        {
            ArgumentNullException.ThrowIfNull(ipAddress, nameof(ipAddress));

            // The search runs over an array copy, so commands that change the Intercoms collection
            // meanwhile do not disturb the enumeration.
            Intercom? targetIntercom = _dataService.Data.Intercoms.ToArray().FirstOrDefault(x => x.IpAddress?.ToString() == ipAddress && x.LwrpPort == port && String.IsNullOrEmpty(x.SceneId));
            if (targetIntercom != null && !targetIntercom.IsErrorState)
            {
                ApiD? api = await GetPanelApi(ipAddress, targetIntercom);
                if (api != null && !api.UnAuthorized)
                {
                    GenerateUpdateAuthorizedIntercom(targetIntercom, api);
                }
                else if (api != null && api.UnAuthorized)
                {
                    _commandPipelineService.EnqueueCommand(ApiCommand.Create().Intercom(targetIntercom.Id).Update().AddParameter(nameof(targetIntercom.IsUnAuthorized), true).Meta(nameof(GenerateUpdateIntercomAsync)), this);
                }
            }
        }

        /// <summary>
        /// Credentials and an optional HTTP port are looked up by the intercom's Id as a Panel
        /// device. The request itself is sent to the address from the command, not to the
        /// intercom's stored address.
        /// </summary>
        private async Task<ApiD?> GetPanelApi(string ipAddress, Intercom targetIntercom)
        {
            (string user, string password) = _panelSecurityService.GetDeviceCredentials(PanelSecurityDeviceType.Panel, targetIntercom.Id);
            int? httpPort = _panelNetworkingService.GetDeviceCredentials(PanelNetworkingDeviceType.Panel, targetIntercom.Id);
            return await ApiClient.GetApiAsync(ipAddress, user, password, httpPort);
        }

        /// <summary>
        /// Acts only when ApiCache already holds an API for this intercom; with no cached entry,
        /// even a label change is not pushed. Each correction is a separate enqueued Intercom
        /// Update. This method does not store newApi in the cache.
        /// </summary>
        private void GenerateUpdateAuthorizedIntercom(Intercom targetIntercom, ApiD newApi)
        {
            if (!String.IsNullOrEmpty(targetIntercom.Id))
            {
                if (ApiCache.DeviceApis.TryGetValue(targetIntercom.Id, out ApiD? oldApi))
                {
                    if (newApi.Main.Label != targetIntercom.Name)
                    {
                        // if the name has changed then update it
                        _commandPipelineService.EnqueueCommand(ApiCommand.Create().Intercom(targetIntercom.Id).Update().AddParameter(nameof(targetIntercom.Name), newApi.Main.Label), this);
                    }

                    if (targetIntercom.IsUnAuthorized)
                    {
                        // reset IsUnAuthorized as this is all fine
                        _commandPipelineService.EnqueueCommand(ApiCommand.Create().Intercom(targetIntercom.Id).Update().AddParameter(nameof(targetIntercom.IsUnAuthorized), false), this);
                    }

                    if (!targetIntercom.IsFirmwareValid)
                    {
                        // resend the IsFirmwareValid true just in case the quicksync removed it from the intercom
                        _commandPipelineService.EnqueueCommand(ApiCommand.Create().Intercom(targetIntercom.Id).Update().AddParameter(nameof(targetIntercom.IsFirmwareValid), true), this);
                    }

                    CheckKeys(newApi, oldApi, targetIntercom);
                }
            }
        }

        // copies properties that we don't care about from the new api onto the old api so they are ignored when comparing whether we need to update it.
        private static void SetupIgnoreList(ApiD? newApi, ApiD? oldApi)
        {
            // oldApi comes from ApiCache.DeviceApis and ApiD is a class, so these assignments
            // change the cached entry itself. Copying these fields from the new API makes them
            // equal on both sides, so differences in firmware, authorization, site ID, peers or
            // audio never make the later comparison fail.
            if (newApi != null && oldApi != null)
            {
                oldApi.ApiFirmware = newApi.ApiFirmware;
                oldApi.IsFirmwareValid = newApi.IsFirmwareValid;
                oldApi.UnAuthorized = newApi.UnAuthorized;
                oldApi.Main.Dashboard.SiteID = newApi.Main.Dashboard.SiteID;
                oldApi.Peers = newApi.Peers;
                oldApi.Main.Audio = newApi.Main.Audio;
            }
        }

        /// <summary>
        /// Key dictionaries are keyed by the key's index written as a string; CompareKeys parses it
        /// back with int.Parse.
        /// </summary>
        private void CheckKeys(ApiD newApi, ApiD oldApi, Intercom intercom)
        {
            Dictionary<string, ApiKey>? oldKeys = oldApi.Main.Keys;
            Dictionary<string, ApiKey>? newKeys = newApi.Main.Keys;

            CompareKeys(oldKeys, newKeys, intercom);
        }

        /// <summary>
        /// Runs a three-way diff on the dictionary keys and enqueues one pipeline command per
        /// change. Example: old keys {"1","2"} and new keys {"2","3"} remove key 1, add key 3, and
        /// update key 2 only if AreKeysEqual reports a difference. Matching a stored Key needs the
        /// same IntercomId, an empty SceneId and the same Index. A key string that is not an
        /// integer makes int.Parse throw FormatException.
        /// </summary>
        public void CompareKeys(Dictionary<string, ApiKey> oldKeys, Dictionary<string, ApiKey> newKeys, Intercom intercom)
        {
            // finds keys in the old keys that need removal
            foreach (var key in oldKeys.Keys.Except(newKeys.Keys))
            {
                ApiKey oldKey = oldKeys[key];
                Key? targetKey = _dataService.Data.Keys.ToArray().FirstOrDefault((x) => x.IntercomId == intercom.Id && String.IsNullOrEmpty(x.SceneId) && x.Index == int.Parse(key));
                if (targetKey != null)
                {
                    _commandPipelineService.EnqueueCommand(ApiCommand.Create().Key(targetKey.Id).Remove(), this);
                }
            }

            // finds keys in the new keys that need adding
            foreach (var key in newKeys.Keys.Except(oldKeys.Keys))
            {
                ApiKey newKey = newKeys[key];
                Key? keyDto = ApiKey.ToDtoKey(newKey, int.Parse(key), intercom.Id, _dataService.Data);
                // An added key gets a freshly generated Id, because no stored Key exists for it
                // yet.
                _commandPipelineService.EnqueueCommand(ApiCommand.Create().Key(Data.GenerateId()).Add(keyDto), this);
            }

            // finds keys that are in both old and new and have changed
            foreach (var key in oldKeys.Keys.Intersect(newKeys.Keys))
            {
                if (!AreKeysEqual(oldKeys[key], newKeys[key]))
                {
                    ApiKey oldKey = oldKeys[key];
                    ApiKey newKey = newKeys[key];

                    Key? targetKey = _dataService.Data.Keys.ToArray().FirstOrDefault((x) => x.IntercomId == intercom.Id && String.IsNullOrEmpty(x.SceneId) && x.Index == int.Parse(key));
                    if (targetKey != null)
                    {
                        // The stored key's Id and Index are kept, and only the panel-side values
                        // come from newKey.
                        Key? keyDto = IngestCommandProcessor.ToDataKey(targetKey.Id, (int)targetKey.Index, newKey, intercom.Id);
                        if (keyDto != null)
                        {
                            string? cachedAssignmentId = targetKey.AssignmentId;
                            // The stored AssignmentId overwrites whatever ToDataKey produced, so a
                            // panel-driven update keeps the existing assignment.
                            keyDto.AssignmentId = cachedAssignmentId;
                            _commandPipelineService.EnqueueCommand(ApiCommand.Create().Key(targetKey.Id).Update(keyDto), this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the listed properties are compared. A change in any other ApiKey property does not
        /// count as a difference and so triggers no update.
        /// </summary>
        public static bool AreKeysEqual(ApiKey key1, ApiKey key2)
        {
            return key1.BackgroundColour == key2.BackgroundColour &&
                   key1.ForegroundColour == key2.ForegroundColour &&
                   key1.Type == key2.Type &&
                   key1.ID == key2.ID &&
                   key1.Label == key2.Label &&
                   key1.T == key2.T &&
                   key1.L == key2.L &&
                   key1.LatchListenDisabled == key2.LatchListenDisabled &&
                   key1.LatchTalkDisabled == key2.LatchTalkDisabled &&
                   key1.VoxAuto == key2.VoxAuto &&
                   key1.ActiveISO == key2.ActiveISO;
        }

        /// <summary>
        /// Matches an online expansion panel by IP and port and fetches its API with ExpansionPanel
        /// credentials. It then compares the result with the cached API through ApiDMainSimple
        /// equality, after the ignored fields are copied over and both key sets are passed through
        /// SortKeys. A difference enqueues a full panel update; equality sets SupressBroadcast on
        /// the command.
        /// </summary>
        private async Task GenerateUpdateExpansionAsync(ICommand command, string id, int port)
        {
            ExpansionPanel? targetExpansion = _dataService.Data.ExpansionPanels.ToArray().FirstOrDefault(x => x.IsOnline && x.IpAddress?.ToString() == id && x.LwrpPort == port);
            if (targetExpansion != null && !string.IsNullOrEmpty(id))
            {
                (string user, string password) = _panelSecurityService.GetDeviceCredentials(PanelSecurityDeviceType.ExpansionPanel, targetExpansion.Id);
                int? httpPort = _panelNetworkingService.GetDeviceCredentials(PanelNetworkingDeviceType.ExpansionPanel, targetExpansion.Id);
                ApiD? newApi = await ApiClient.GetApiAsync(id, user, password, httpPort);
                if (newApi != null && !newApi.UnAuthorized)
                {
                    if (!String.IsNullOrEmpty(targetExpansion.Id) && ApiCache.DeviceApis.TryGetValue(targetExpansion.Id, out ApiD? oldApi))
                    {
                        SetupIgnoreList(newApi, oldApi);
                        // Both sides go through the same SortKeys step, so the comparison sees
                        // them in matching form.
                        SortApiKeys(newApi, oldApi);
                        ApiDMainSimple newSimple = new(newApi);
                        ApiDMainSimple oldSimple = new(oldApi);

                        bool areEqual = newSimple.Equals(oldSimple);
                        if (!areEqual)
                        {
                            if (newApi != null)
                            {
                                ExpansionPanel newExpansion = newApi.ToDataExpansion(targetExpansion, id, true, 80, 93);
                                // Layout and colour come from the stored panel rather than from
                                // ToDataExpansion's result, so a refresh does not overwrite them.
                                newExpansion.IsAbove = targetExpansion.IsAbove;
                                newExpansion.Order = targetExpansion.Order;
                                newExpansion.BackgroundColour = targetExpansion.BackgroundColour;
                                newExpansion.ForegroundColour = targetExpansion.ForegroundColour;
                                if (targetExpansion != null)
                                {
                                    _commandPipelineService.EnqueueCommand(ApiCommand.Create().ExpansionPanel(targetExpansion.Id).Update(newExpansion), this);
                                }
                            }
                        }
                        else
                        {
                            // If theses are equal then no need to broadcast
                            command.SupressBroadcast = true;
                        }
                    }
                }
                else if (newApi != null && newApi.UnAuthorized)
                {
                    _commandPipelineService.EnqueueCommand(ApiCommand.Create().ExpansionPanel(targetExpansion.Id).Update().AddParameter(nameof(targetExpansion.IsUnAuthorized), true), this);
                }
            }
        }

        /// <summary>
        /// Each side is handled on its own, and a null side is skipped.
        /// </summary>
        private static void SortApiKeys(ApiD? newApi, ApiD? oldApi)
        {
            if (oldApi != null)
            {
                ApiD.SortKeys(oldApi);
            }
            if (newApi != null)
            {
                ApiD.SortKeys(newApi);
            }
        }

        /// <summary>
        /// No diff is made here: the stored node object is sent back as its own Update. That
        /// command is awaited through ExecuteCommandAsync instead of being enqueued.
        /// </summary>
        private async Task GenerateUpdateNodeAsync(string id, int port)
        {
            Node? node = _dataService.Data.Nodes.ToArray().FirstOrDefault(x => x.IsOnline && x.IpAddress?.ToString() == id && x.LwrpPort == port);
            if (node != null)
            {
                await _commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Node(node.Id).Update(node), this);
            }
        }

        public async Task GenerateQueryCommandsAsync()
        {
            // Snapshot of current connections. When the list is empty, no replies are sent.
            List<(IPAddress Ip, int Port)> connections = _lwrpService.GetAllConnections();

            // Force them to go for a Query Lwrp command that will try and sync up the internal Device Data when required.
            foreach ((IPAddress Ip, int Port) connection in connections)
            {
                // Replies go out one at a time, each awaited, addressed by the connection's IP
                // text and port.
                await _infinityApiService.ReplyAsync(ApiCommand.Create().Lwrp(connection.Ip.ToString(), connection.Port).Query(), nameof(LwrpCommandProcessor));
            }
        }

        /// <summary>
        /// Searches intercoms, then nodes, then expansion panels for an online device at command.Id
        /// and the Port parameter. The first match is marked offline and the search stops there.
        /// When nothing matches, nothing is enqueued. SceneId is not checked here.
        /// </summary>
        public void RaiseSystemLwrpDisconnect(ICommand command)
        {
            int lwrpPort = command.GetParameter<int>("Port");
            Intercom? intercom = _dataService.Data.Intercoms.FirstOrDefault(x => x.IsOnline && x.IpAddress?.ToString() == command.Id && x.LwrpPort == lwrpPort);
            if (intercom != null)
            {
                _commandPipelineService.EnqueueCommand(ApiCommand.Create().Intercom(intercom.Id).Update().AddParameter(nameof(intercom.IsOnline), false), this);
                return;
            }

            Node? node = _dataService.Data.Nodes.FirstOrDefault(x => x.IsOnline && x.IpAddress?.ToString() == command.Id && x.LwrpPort == lwrpPort);
            if (node != null)
            {
                _commandPipelineService.EnqueueCommand(ApiCommand.Create().Node(node.Id).Update().AddParameter(nameof(node.IsOnline), false), this);
                return;
            }

            ExpansionPanel? expansionPanel = _dataService.Data.ExpansionPanels.FirstOrDefault(x => x.IsOnline && x.IpAddress?.ToString() == command.Id && x.LwrpPort == lwrpPort);
            if (expansionPanel != null)
            {
                _commandPipelineService.EnqueueCommand(ApiCommand.Create().ExpansionPanel(expansionPanel.Id).Update().AddParameter(nameof(expansionPanel.IsOnline), false), this);
            }
        }
    }
}
