/*
 * Watches Livewire advertisement multicast traffic and turns it into commands on the command
 * pipeline, so that newly seen LWRP hosts are added and known devices are marked online.
 * StartListeners loads a fresh configuration and refreshes the IsIpExcluded flag on every
 * intercom, expansion panel and node whose address parses. It then builds a
 * MulticastListenerManager whose MessageReceived event drives
 * MulticastListenerManager_MessageReceived, and starts a five-second timer that re-announces
 * manual adverts. Each received message is counted in seenAdverts and its LWRP port is read from
 * the payload. What happens next depends on whether LwrpService already knows that host and port:
 * an unknown one gets an add-source command, a known one gets a password retry plus online
 * updates. StopListeners disposes the listener manager and enqueues removal of LWRP connections
 * using the "*" host, while RestartListeners is stop then start, and the timer is created only
 * once so it survives restarts.
 */
using Infinity.Server.Services.CommandPipeline;
using Infinity.Server.Services.Environment;
using Infinity.Server.Services.Lwrp;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.Extensions.Logging;
using Serilog;
using System.Collections.Concurrent;
using System.Net;
using System.Net.NetworkInformation;

namespace Infinity.Server.Services.LivewireAdvertisement
{
    public class LivewireAdvertisementService2 : ILivewireAdvertisementService, IDisposable
    {
        private readonly ILivewireAdvertisementServiceConfigLoader _configLoader;
        private readonly DataService _dataService;
        private readonly CommandPipelineService _commandPipelineService;
        private readonly Microsoft.Extensions.Logging.ILogger<LivewireAdvertisementService2> _log;
        private readonly LwrpService _lwrpService;
        private readonly EnvironmentService _environmentService;
        /// <summary>
        /// Replaced on each StartListeners; while it is null, CheckIPExclusions lets every address
        /// pass and the message handler ignores all adverts.
        /// </summary>
        private LivewireAdvertisementConfiguration config;
        /// <summary>
        /// Rebuilt by StartListeners only when a config with a NIC list exists;
        /// CleanUpMulticastListenerManager detaches the handlers and disposes it.
        /// </summary>
        private MulticastListenerManager multicastListenerManager;
        private Timer manualNodesTimer;
        /// <summary>
        /// Advert count and last arrival time per sender address string; entries are only ever
        /// added, and GetSeenAdverts exposes them.
        /// </summary>
        private readonly ConcurrentDictionary<string, AdvertRecord> seenAdverts;

        public LivewireAdvertisementService2(
            ILivewireAdvertisementServiceConfigLoader configLoader,
            DataService dataService,
            CommandPipelineService commandPipelineService,
            Microsoft.Extensions.Logging.ILogger<LivewireAdvertisementService2> log,
            LwrpService lwrpService,
            EnvironmentService environmentService)
        {
            _configLoader = configLoader;
            _dataService = dataService;
            _commandPipelineService = commandPipelineService;
            _log = log;
            _lwrpService = lwrpService;
            _environmentService = environmentService;
            seenAdverts = new ConcurrentDictionary<string, AdvertRecord>();
        }

        /// <summary>
        /// Returns true when no configuration has been loaded yet, so before the first
        /// StartListeners every address passes.
        /// </summary>
        public bool CheckIPExclusions(System.Net.IPAddress remoteEp)
        {
            return (config == null || config.IsAddressAllowed(remoteEp));
        }

        private void ClearConnectedLWRP()
        {
            // The host "*" is given to a Remove command; StopListeners and the interface-lost
            // handler both use it.
            _commandPipelineService.EnqueueCommand(ApiCommandHelpers.Remove(ApiCommandHelpers.Lwrp(Infinity.Shared.ApiCommand.Create(), "*")), this);
        }

        private void NotifyOfNewSource(IPAddress remoteIpAddress, int? lwrpPort, bool isManualAdvert)
        {
            // lwrpPort may be null for manual adverts; the ManualAdverts parameter is true for
            // timer-driven entries and false for multicast discoveries.
            _commandPipelineService.EnqueueCommand(ApiCommandHelpers.AddParameter(ApiCommandHelpers.Add(ApiCommandHelpers.Lwrp(Infinity.Shared.ApiCommand.Create(), remoteIpAddress.ToString(), lwrpPort)), "ManualAdverts", isManualAdvert), this);
        }


        /// <summary>
        /// Returns a view of seen adverts.
        /// </summary>
        public object GetSeenAdverts()
        {
            // ToDictionary snapshots the concurrent map so enumeration is not disturbed by adds
            // from listener threads, though Count and LastSeen are read from the live records.
            return seenAdverts.ToDictionary()
                               .Select(kv => new
                               {
                                   Address = kv.Key,
                                   kv.Value.Count,
                                   kv.Value.LastSeen
                               })
                               .ToList();
        }

        public void RestartListeners()
        {
            StopListeners();
            StartListeners();
        }

        public void StartListeners()
        {
            // A new configuration object is built on each call, so a restart picks up the current
            // settings.
            config = _configLoader.LoadConfig();

            // Must follow LoadConfig because the flags are computed from the new config's ranges;
            // called earlier it would use the previous config.
            SetIDeviceExclusions(_dataService);
            SetupMulticastListenerManager();

            // Start monitoring manual nodes
            if (manualNodesTimer == null)
            {
                // First tick after 5 s, then every 5 s; the null check keeps restarts from
                // creating more timers.
                manualNodesTimer = new Timer(ProcessManualNodes, null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5));
            }
        }

        public void StopListeners()
        {
            // Handlers are detached and the manager disposed before the remove command is
            // enqueued, so no new advert is handled after it.
            CleanUpMulticastListenerManager();
            ClearConnectedLWRP();
        }

        private void MulticastListenerManager_InterfaceLost(object sender, NetworkInterface e)
        {
            _log.LogInformation("Network interface lost {interface}", e.Name);
            // Losing any single interface removes all LWRP connections, not only those reached
            // through that interface.
            ClearConnectedLWRP();
        }

        private void MulticastListenerManager_InterfaceAvailable(object sender, NetworkInterface e)
        {
            _log.LogInformation("Network interface available {interface}", e.Name);
        }

        private void MulticastListenerManager_MessageReceived(object sender, MulticastListenerManagerMessageReceivedEventArgs e)
        {
            var remoteAddress = e.RemoteEndPoint.Address;
            // ExtractLwrpPort returns null for an empty or unparsable payload, a missing TERM/LWRP
            // entry or a non-numeric value; every one of these falls back to port 93.
            var lwrpPort = ExtractLwrpPort(e.Data) ?? 93; // Default to 93 if not found.

            // Counted before the allowed-range check, so excluded senders still show up in
            // GetSeenAdverts.
            UpdateSeenAdverts(remoteAddress);

            if (!_lwrpService.IsKnownHost(remoteAddress.ToString(), lwrpPort) && config != null && config.IsAddressAllowed(remoteAddress))
            {
                _log.LogDebug("New device source found at {ip}:{lwrpPort}", remoteAddress, lwrpPort);
                NotifyOfNewSource(remoteAddress, lwrpPort, false);
            }
            else if (_lwrpService.IsKnownHost(remoteAddress.ToString(), lwrpPort) && config != null && config.IsAddressAllowed(remoteAddress))
            {
                // Known host in range: first re-send the add for an online but unauthorized
                // device, then mark at most one offline device online, trying intercom, node,
                // expansion panel in that order. Known hosts outside the allowed ranges match
                // neither branch and are ignored.
                RetryPasswords(remoteAddress, lwrpPort);
                if (BringPanelOnline(_dataService, _commandPipelineService, remoteAddress, lwrpPort))
                { return; };
                if (BringNodeOnline(_dataService, _commandPipelineService, remoteAddress, lwrpPort))
                { return; };
                if (BringExpansionOnline(_dataService, _commandPipelineService, remoteAddress, lwrpPort))
                { return; }
            }
        }

        private void RetryPasswords(IPAddress remoteAddress, int lwrpPort)
        {
            // Devices are matched by exact string equality of IpAddress with the sender address
            // and by LwrpPort; ToArray searches a copy of the collection.
            var intercom = _dataService.Data.Intercoms.ToArray().FirstOrDefault(x => x.IpAddress == remoteAddress.ToString() && x.LwrpPort == lwrpPort);

            if (intercom != null)
            {
                if (intercom.IsOnline && intercom.IsUnAuthorized)
                {
                    NotifyOfNewSource(remoteAddress, lwrpPort, false);
                }
            }

            // Expansion panels are searched only when no intercom matched, and nodes only when no
            // panel matched, so at most one add command is sent per advert.
            if (intercom == null)
            {
                var expansion =
                    _dataService.Data.ExpansionPanels.ToArray()
                        .FirstOrDefault(x => x.IpAddress == remoteAddress.ToString() && x.LwrpPort == lwrpPort);

                if (expansion != null)
                {
                    if (expansion.IsOnline && expansion.IsUnAuthorized)
                    {
                        NotifyOfNewSource(remoteAddress, lwrpPort, false);
                    }
                }

                if (expansion == null)
                {
                    var node = _dataService.Data.Nodes.ToArray().FirstOrDefault(x => x.IpAddress == remoteAddress.ToString() && x.LwrpPort == lwrpPort);
                    if (node != null)
                    {
                        if (node.IsOnline && node.IsUnAuthorized)
                        {
                            NotifyOfNewSource(remoteAddress, lwrpPort, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when an IsOnline=true update was queued for an offline panel; an
        /// unknown or already online panel returns false.
        /// </summary>
        private bool BringExpansionOnline(DataService dataService, CommandPipelineService commandPipelineService, IPAddress remoteAddress, int lwrpPort)
        {
            ExpansionPanel expansion = dataService.Data.ExpansionPanels.ToArray().FirstOrDefault(x => x.IpAddress == remoteAddress.ToString() && x.LwrpPort == lwrpPort);
            if (expansion != null && !expansion.IsOnline)
            {
                commandPipelineService.EnqueueCommand(ApiCommandHelpers.AddParameter(ApiCommandHelpers.Update(ApiCommandHelpers.ExpansionPanel(Infinity.Shared.ApiCommand.Create(), expansion.Id)), "IsOnline", true), this);
                return true;
            }
            return false;
        }

        private bool BringNodeOnline(DataService dataService, CommandPipelineService commandPipelineService, IPAddress remoteAddress, int lwrpPort)
        {
            Infinity.Shared.Dtos.Node node = dataService.Data.Nodes.ToArray().FirstOrDefault(x => x.IpAddress == remoteAddress.ToString() && x.LwrpPort == lwrpPort);
            if (node != null)
            {
                if (!node.IsOnline)
                {
                    commandPipelineService.EnqueueCommand(ApiCommandHelpers.AddParameter(ApiCommandHelpers.Update(ApiCommandHelpers.Node(Infinity.Shared.ApiCommand.Create(), node.Id)), "IsOnline", true), this);
                    return true;
                }
            }
            return false;
        }

        private bool BringPanelOnline(DataService dataService, CommandPipelineService commandPipelineService, IPAddress remoteAddress, int lwrpPort)
        {
            // The caller's first candidate; an unknown or already online intercom returns false so
            // nodes are tried next for the same host and port.
            Infinity.Shared.Dtos.Intercom intercom = dataService.Data.Intercoms.ToArray().FirstOrDefault(x => x.IpAddress == remoteAddress.ToString() && x.LwrpPort == lwrpPort);
            if (intercom != null)
            {
                if (!intercom.IsOnline)
                {
                    commandPipelineService.EnqueueCommand(ApiCommandHelpers.AddParameter(ApiCommandHelpers.Update(ApiCommandHelpers.Intercom(Infinity.Shared.ApiCommand.Create(), intercom.Id)), "IsOnline", true), this);
                    return true;
                }
            }
            return false;
        }

        private void UpdateSeenAdverts(IPAddress remoteAddress)
        {
            if (!seenAdverts.ContainsKey(remoteAddress.ToString()))
            {
                // If another thread added the key in between, TryAdd returns false and the indexer
                // below reads that thread's record.
                seenAdverts.TryAdd(remoteAddress.ToString(), new AdvertRecord { Count = 0, LastSeen = DateTime.Now });
            }

            AdvertRecord record = seenAdverts[remoteAddress.ToString()];

            record.Count = record.Count + 1;
            record.LastSeen = DateTime.Now;
        }

        private static int? ExtractLwrpPort(byte[] data)
        {
            if (data == null || data.Length == 0)
                return null;

            // Two layers are parsed: the RUDP multicast envelope, then its payload as a CMSG
            // message; a null at either layer gives null.
            var message = MessageProtocols.RUDPMulticastMessage.Deserialize(data);
            if (message?.Payload == null)
                return null;

            var cmsg = MessageProtocols.CMSGMessage.Deserialize(message.Payload);
            if (cmsg == null)
                return null;

            // The port is the LWRP value inside a nested TERM CMSG message; Convert.ToInt32
            // accepts numeric or numeric-string values, and a failed conversion is swallowed so
            // the caller's default applies.
            if (cmsg.Values.TryGetValue("TERM", out var termObj) && termObj is MessageProtocols.CMSGMessage term && term.Values.TryGetValue("LWRP", out var lwrpPort))
            {
                try
                {
                    return Convert.ToInt32(lwrpPort);
                }
                catch { }
            }

            return null;
        }

        private void ProcessManualNodes(object state)
        {
            // ToList copies the manual adverts so the timer thread iterates a fixed list.
            List<ManualAdvert> manualAdverts = _dataService.Data.ManualAdverts.ToList();
            foreach (var node in manualAdverts)
            {
                // Entries with an empty or unparsable address are skipped without logging.
                if (!string.IsNullOrEmpty(node.IpAddress) && IPAddress.TryParse(node.IpAddress, out var ip))
                {
                    if (ip == null)
                    {
                        _log.LogDebug("Add livewire node {id} is null", node.Id);
                    }
                    else
                    {
                        _log.LogDebug("Add livewire node at {ip}", ip.ToString());
                        // Sent on every tick whether or not the host is already known, with
                        // ManualAdverts true and the entry's own LwrpPort.
                        NotifyOfNewSource(ip, node.LwrpPort, true);
                    }
                }
            }
        }

        /// <summary>
        /// Each helper applies the same rule when a config exists: an item whose IpAddress parses
        /// gets IsIpExcluded true if the address is outside the allowed ranges, false otherwise.
        /// Items with unparsable addresses keep their previous flag, and without a config nothing
        /// changes.
        /// </summary>
        private void SetIDeviceExclusions(Infinity.Server.Services.DataService dataService)
        {
            IntercomExclusions(dataService);
            ExpansionExclusions(dataService);
            NodeExclusions(dataService);
        }

        private void NodeExclusions(Server.Services.DataService dataService)
        {
            if (config != null)
            {
                var allNodes = dataService.Data.Nodes;
                for (int i = 0; i < allNodes.Count; i++)
                {
                    if (IPAddress.TryParse(allNodes[i].IpAddress, out var address))
                    {
                        allNodes[i].IsIpExcluded = !string.IsNullOrEmpty(allNodes[i].IpAddress) && !config.IsAddressAllowed(address);
                    }
                }
            }
        }

        private void ExpansionExclusions(DataService dataService)
        {
            if (config != null)
            {
                var allExpansion = dataService.Data.ExpansionPanels;
                for (int i = 0; i < allExpansion.Count; i++)
                {
                    if (IPAddress.TryParse(allExpansion[i].IpAddress, out var address))
                    {
                        allExpansion[i].IsIpExcluded = !string.IsNullOrEmpty(allExpansion[i].IpAddress) && !config.IsAddressAllowed(address);
                    }
                }
            }
        }

        private void IntercomExclusions(DataService dataService)
        {
            if (config != null)
            {
                var allIntercoms = dataService.Data.Intercoms;
                for (int i = 0; i < allIntercoms.Count; i++)
                {
                    if (IPAddress.TryParse(allIntercoms[i].IpAddress, out var address))
                    {
                        allIntercoms[i].IsIpExcluded = !string.IsNullOrEmpty(allIntercoms[i].IpAddress) && !config.IsAddressAllowed(address);
                    }
                }
            }
        }

        private void SetupMulticastListenerManager()
        {
            // Without a config or NIC list no listener is created and no adverts are processed,
            // though StartListeners still starts the manual-advert timer.
            if(config != null && config.LivewireNICs!=null)
            {
                
                // Handlers are attached before StartMonitoring so messages arriving right after
                // monitoring begins reach them.
                multicastListenerManager = new MulticastListenerManager(config.LivewireNICs, LivewireAdvertisementConfiguration.LIVEWIRE_ADVERT_ADDRESS, LivewireAdvertisementConfiguration.ADVERT_PORT, _log, _environmentService);
                multicastListenerManager.MessageReceived += MulticastListenerManager_MessageReceived;
                multicastListenerManager.InterfaceAvailable += MulticastListenerManager_InterfaceAvailable;
                multicastListenerManager.InterfaceLost += MulticastListenerManager_InterfaceLost;
                multicastListenerManager.StartMonitoring();
            }
        }

        private void CleanUpMulticastListenerManager()
        {
            if (multicastListenerManager != null)
            {
                // Detaching before Dispose keeps late events from the disposed manager out of this
                // service.
                multicastListenerManager.InterfaceAvailable -= MulticastListenerManager_InterfaceAvailable;
                multicastListenerManager.InterfaceLost -= MulticastListenerManager_InterfaceLost;
                multicastListenerManager.MessageReceived -= MulticastListenerManager_MessageReceived;
                multicastListenerManager.Dispose();
            }
        }

        public void Dispose()
        {
            // Stopping also enqueues the LWRP remove command, so disposal drops those connections
            // as well.
            StopListeners();
            GC.SuppressFinalize(this);
        }
    }
}
