/*
 * Keeps the set of outgoing LWRP TCP connections, keyed by (IP string, port). AddLwrpClient starts
 * HandleClient in the background, which reserves the endpoint in connectingClients, connects a
 * keep-alive socket, registers an LwrpConnection in tcpClients and then stays in its
 * PipeClientAsync until the link ends. At that point an Lwrp Remove command carrying a REASON
 * parameter is enqueued on the command pipeline. connectingClients is guarded by
 * connectingClientsLock, and tcpClients is a concurrent dictionary. Keys use IPAddress.ToString(),
 * so string callers must pass the same textual form.
 */
using Infinity.Server.Services.CommandPipeline;
using Infinity.Server.Services.Docker;
using Infinity.Server.Services.Lwrp.LwrpLineProcessors;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Infinity.Server.Services.Lwrp
{
    public class LwrpService
    {
        // A thread-safe dictionary to store TCP clients with their IP addresses
        public readonly ConcurrentDictionary<(string, int), LwrpConnection> tcpClients;
        /// <summary>
        /// Endpoints whose connect attempt is still in progress. While an endpoint is listed here,
        /// a second attempt for it is refused.
        /// </summary>
        private readonly List<(string, int)> connectingClients;
        private readonly object connectingClientsLock;

        private CommandPipelineService commandPipelineService;
        private readonly ILogger<LwrpService> log;
        private readonly DataService dataService;
        private readonly PanelNetworkingService panelNetworkingService;
        private readonly PanelSecurityService panelSecurityService;
        private readonly IConfiguration configuration;
        private readonly LwrpSecurityService lwrpSecurityService;
        private readonly DockerService dockerService;

        public LwrpService(CommandPipelineService commandPipelineService, ILogger<LwrpService> logger, DataService dataService, PanelNetworkingService panelNetworkingService, PanelSecurityService panelSecurityService, IConfiguration configuration, LwrpSecurityService lwrpSecurityService, DockerService dockerService)
        {
            this.commandPipelineService = commandPipelineService;
            this.log = logger;
            this.dataService = dataService;
            this.panelNetworkingService = panelNetworkingService;
            this.panelSecurityService = panelSecurityService;
            this.configuration = configuration;
            this.lwrpSecurityService = lwrpSecurityService;
            this.dockerService = dockerService;
            // When a key is missing these default to 3000, 3000 and 5000 ms.
            this.ReceiveTimeout = configuration.GetValue<int>("Networking:LwrpReceiveTimeout", 3000);
            this.SendTimeout = configuration.GetValue<int>("Networking:LwrpSendTimeout", 3000);
            this.ConnectTimeout = configuration.GetValue<int>("Networking:LwrpConnectionTimeout", 5000);
            // These values are applied to every socket in CreateLwrpSocket.
            this.TcpKeepAliveTime = 120;
            this.TcpKeepAliveInterval = 10;
            this.TcpKeepAliveRetryCount = 8;
            this.tcpClients = new ConcurrentDictionary<(string, int), LwrpConnection>();
            this.connectingClients = new List<(string, int)>();
            this.connectingClientsLock = new object();
        }

        public int ReceiveTimeout { get; set; }
        public int SendTimeout { get; set; }
        public int ConnectTimeout { get; set; }
        public int TcpKeepAliveTime { get; set; }
        public int TcpKeepAliveInterval { get; set; }
        public int TcpKeepAliveRetryCount { get; set; }

        /// <summary>
        /// Returns a new list, so callers can enumerate it while connections come and go.
        /// </summary>
        public List<(IPAddress, int)> GetAllConnections()
        {
            List<(IPAddress, int)> connections = new List<(IPAddress, int)>();

            connections.AddRange(tcpClients.Select(x => (x.Value.IPAddress, x.Value.Port)));

            return connections;
        }

        public void AddLwrpClient(string ipAddress, int port)
        {
            // IPAddress.Parse throws FormatException for a string that is not an address.
            AddLwrpClient(IPAddress.Parse(ipAddress), port);
        }

        public void AddLwrpClient(IPAddress ipAddress, int port)
        {
            // This check runs outside the lock, and HandleClient repeats it inside the lock. So
            // two racing calls for the same endpoint still produce at most one connect. The task
            // is started without being awaited.
            if (!tcpClients.ContainsKey((ipAddress.ToString(), port)) && !IsConnecting(ipAddress.ToString(), port))
            {
                Task.Run(async () =>
                {
                    await HandleClient(ipAddress, port);
                });
            }
        }

        public bool IsConnecting(string ipAddress, int port)
        {
            lock (connectingClientsLock)
            {
                return connectingClients.Contains((ipAddress, port));
            }
        }

        public bool IsKnownHost(string ipAddress, int port)
        {
            return tcpClients.ContainsKey((ipAddress, port)) || IsConnecting(ipAddress, port);
        }

        public LwrpConnection? GetConnection(string ipAddress, int port)
        {
            if (tcpClients.TryGetValue((ipAddress, port), out LwrpConnection connection))
            {
                return connection;
            }

            return null;
        }

        #region TCP Client Handling

        private async Task HandleClient(IPAddress ipAddress, int port)
        {
            string ipAddressString = ipAddress.ToString();
            bool isNewClient;

            lock (connectingClientsLock)
            {
                // The check and the reservation happen under one lock, so only one caller can
                // reserve a given endpoint.
                isNewClient = !tcpClients.ContainsKey((ipAddressString, port)) && !connectingClients.Contains((ipAddressString, port));
                if (isNewClient)
                {
                    connectingClients.Add((ipAddressString, port));
                }
            }

            if (isNewClient)
            {
                // One token covers all three attempts, so ConnectTimeout limits them together.
                // Once the token has expired, later ConnectAsync calls fail at once.
                using (var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(ConnectTimeout)))
                {
                    var socket = CreateLwrpSocket();
                    var retries = 0;

                    // Up to three attempts, each one's exception is swallowed, and a success
                    // breaks out early.
                    while (retries < 3)
                    {
                        try
                        {
                            retries++;
                            await socket.ConnectAsync(ipAddress, port, cts.Token);
                            break;
                        }
                        catch (OperationCanceledException ex)
                        {
                            // It's okay to cancel
                        }
                        catch (Exception ex)
                        {
                            // It's okay to fail 3 times
                        }
                    }

                    if (socket.Connected)
                    {
                        // This call does not return until the connection's pipe tasks have ended.
                        await SetupSocketPipe(ipAddress, port, ipAddressString, socket);
                    }
                    else
                    {
                        if (!socket.Connected)
                        {

                            RemoveConnectingClient(ipAddressString, port);

                            log.LogInformation("LWRP failed to connect to {ip}:{port}", ipAddress, port);

                        }

                    }
                }
            }
            else
            {
                log.LogInformation("Ignored LWRP+ because client is still connecting: {ip}:{port}", ipAddressString, port);
            }
            RemoveConnectingClient(ipAddressString, port);
        }

        private async Task SetupSocketPipe(IPAddress ipAddress, int port, string ipAddressString, Socket socket)
        {
            socket.ReceiveTimeout = 1000;

            log.LogInformation("LWRP Connected to {ip}", ipAddress);

            var connection = SetupLwrpConnection(ipAddress, port, ipAddressString, socket);

            // This reason is used when PipeClientAsync returns normally. If it throws, its
            // exception message is used instead.
            var reason = "Connection dropped at source";

            try
            {
                await connection.PipeClientAsync();
            }
            catch (Exception e)
            {
                reason = e.Message;
            }

            // The Remove command is queued here, and SetupSocketPipe does not itself take the
            // entry out of tcpClients.
            SendRemoveLWPcommand(ipAddressString, port, reason);
        }

        private LwrpConnection SetupLwrpConnection(IPAddress ipAddress, int port, string ipAddressString, Socket socket)
        {
            var connection = new LwrpConnection(socket,
                ipAddress,
                port,
                commandPipelineService,
                dataService,
                configuration,
                panelSecurityService,
                lwrpSecurityService,
                panelNetworkingService,
                log,
                dockerService);

            // The entry is registered before the reservation is dropped, so IsKnownHost stays true
            // throughout the handover.
            tcpClients.Add((ipAddressString, port), connection);

            RemoveConnectingClient(ipAddressString, port);

            return connection;
        }

        private void SendRemoveLWPcommand(string ipAddressString, int? port, string reason)
        {
            commandPipelineService
            .EnqueueCommand(
                ApiCommand.Create()
                .Lwrp(ipAddressString, port)
                .Remove()
                .AddParameter("REASON", reason), this);
        }


        /// <summary>
        /// Creates an IPv4 TCP socket with keep-alive enabled and the configured send and receive
        /// timeouts.
        /// </summary>
        private Socket CreateLwrpSocket()
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
            socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveTime, this.TcpKeepAliveTime);
            socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.BlockSource, this.TcpKeepAliveInterval);
            socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.DontRoute, this.TcpKeepAliveRetryCount);
            socket.SendTimeout = this.SendTimeout;
            socket.ReceiveTimeout = this.ReceiveTimeout;

            return socket;
        }

        /// <summary>
        /// A string that is not an address is ignored without an error.
        /// </summary>
        public void RemoveLwrpClient(string ipAddress, int port)
        {
            if (IPAddress.TryParse(ipAddress, out IPAddress ip))
            {
                RemoveLwrpClient(IPAddress.Parse(ipAddress), port);
            }
        }

        public void RemoveLwrpClient(IPAddress ipAddress, int port)
        {
            RemoveLwrpClient((ipAddress.ToString(), port));
        }

        public void RemoveLwrpClient((string, int) endpoint)
        {
            // If the endpoint is not in tcpClients, nothing happens, and its connectingClients
            // entry is left untouched.
            if (tcpClients.TryRemove(endpoint, out LwrpConnection connectionInfo))
            {
                connectionInfo.Close();
                lock (connectingClientsLock)
                {
                    connectingClients.Remove(endpoint);
                }
            }
        }

        private void RemoveConnectingClient(string ipAddress, int port)
        {
            lock (connectingClientsLock)
            {
                connectingClients.Remove((ipAddress, port));
            }
        }

        public void RemoveAllConnectingClients()
        {
            lock (connectingClientsLock)
            {
                connectingClients.Clear();
            }
        }

        /// <summary>
        /// Clears the reservations first, then removes entries one at a time until the dictionary
        /// is empty, closing each socket.
        /// </summary>
        public void RemoveAllClients()
        {
            RemoveAllConnectingClients();
            while (!tcpClients.IsEmpty)
            {
                RemoveLwrpClient(tcpClients.First().Key);
            }
        }

        public void Send(string? ipAddress, int port, string message)
        {
            // Nothing is sent for a null or empty address, for port 0, or for an endpoint that is
            // not connected.
            if (!string.IsNullOrEmpty(ipAddress) && port != 0)
            {
                if (tcpClients.TryGetValue((ipAddress ?? "", port), out var value))
                {
                    var client = value;
                    // SendString is started without being awaited, so Send returns before the
                    // bytes are written and the LwrpSendDelay pause has passed.
                    client?.SendString(message);
                }
            }
        }

        #endregion TCP Client Handling
    }
}
