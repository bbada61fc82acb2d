using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Docker.DotNet;
using Docker.DotNet.Models;
using Infinity.Server.Services.CommandPipeline;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SharpCompress.Readers.Tar;

namespace Infinity.Server.Services.Docker;

public partial class DockerService
{
    private readonly DataService dataService;
    private readonly PanelSecurityService panelSecurityService;
    private readonly ILogger<DockerServer> log;
    private readonly CommandPipelineService commandPipelineService;
    private DockerConfiguration dockerConfiguration;
    private readonly ConcurrentDictionary<string, DockerClient> dockerClients = new();
    private readonly ConcurrentDictionary<string, CancellationTokenSource> retryCancellations = new();
    private readonly ConcurrentDictionary<string, int> retryCounts = new();
    private readonly ConcurrentDictionary<string, (string hostKey, string containerId)> intercomContainerId = new();

    public DockerService(
        DataService dataService,
        IOptionsMonitor<DockerConfiguration> dockerConfigMonitor,
        PanelSecurityService panelSecurityService,
        ILogger<DockerServer> log,
        CommandPipelineService commandPipelineService)
    {
        this.dataService = dataService;
        this.panelSecurityService = panelSecurityService;
        this.log = log;
        this.commandPipelineService = commandPipelineService;
        this.dockerConfigMonitor = dockerConfigMonitor;
        dockerConfiguration = dockerConfigMonitor.CurrentValue;
        OverrideDatabaseWithConfiguration();
        Task.Run(InitializeDockerClients);
    }
    private readonly IOptionsMonitor<DockerConfiguration> dockerConfigMonitor;

    public void ReloadConfig()
    {
        dockerConfiguration = dockerConfigMonitor.CurrentValue;
        log.LogInformation("DockerConfiguration reloaded from configMonitor.");
    }

    public void RestartAsync()
    {
        ReloadConfig();
        
        log.LogInformation("Restarting DockerService...");
        foreach (var cts in retryCancellations.Values)
        {
            if (!cts.IsCancellationRequested) cts.Cancel();
            cts.Dispose();
        }
        foreach (var client in dockerClients.Values)
        {
            client.Dispose();
        }

        dockerClients.Clear();
        retryCancellations.Clear();
        retryCounts.Clear();
        intercomContainerId.Clear();
        OverrideDatabaseWithConfiguration();
        InitializeDockerClients();
        log.LogInformation("DockerService restarted successfully.");
    }

    /// <summary>
    /// Asynchronously retrieves CPU information for all Docker containers running on the specified host.
    /// </summary>
    /// <remarks>This method queries the Docker host for all containers, including stopped ones, and retrieves
    /// information about the CPU sets assigned to each container. Errors encountered while fetching individual
    /// container information are included in the returned object for that container.</remarks>
    /// <param name="hostId">The identifier of the Docker host from which to retrieve container CPU information.</param>
    /// <returns>A dictionary mapping container IDs to a DockerIntercomCoreList object containing CPU details for each container.
    /// Returns null if the host ID is null or empty, if the Docker host is not found, or if the Docker client is unavailable.</returns>
    public async Task<Dictionary<string, DockerIntercomCoreList>?> GetContainerCpuInfo([FromQuery] string hostId)
    {
        if (string.IsNullOrEmpty(hostId)) return null;
        var dockerServer = dataService.Data.DockerServers.GetDockerServer(hostId);
        if (dockerServer == null) return null;
        var hostKey = dockerServer.Host;
        if (string.IsNullOrEmpty(hostKey) || !dockerClients.TryGetValue(hostKey, out var client)) return null;
        
        var result = new Dictionary<string, DockerIntercomCoreList>();
        
        var containers = await client.Containers.ListContainersAsync(new ContainersListParameters { All = true });
        foreach (var container in containers)
        {
            var inspect = await client.Containers.InspectContainerAsync(container.ID);
            var cores = ParseCpusetCpus(inspect.HostConfig?.CpusetCpus);
            
            var cachedIntercom = intercomContainerId.FirstOrDefault(x => x.Value.containerId == container.ID).Key;
            string? intercomId = null;
            string? intercomName = null;
            string? errorMessage = null;
            try
            {
                // Determine ID
                if (string.IsNullOrEmpty(cachedIntercom))
                {
                    // Criteria to retrieve the ID
                    if (container.State == "running" &&
                        !container.Names.Contains("dashboard", StringComparer.OrdinalIgnoreCase) &&
                        container.Mounts.Any(x => x.Destination.StartsWith("/config", StringComparison.OrdinalIgnoreCase)))
                    {
                        var (found, ids, error) = await TryGetIdFromConfig(container.ID, client);
                        if (!found)
                        {
                            errorMessage = error ?? $"Failed to retrieve /config/settings.json from container {container.ID}";
                        }
                        else
                        {
                            intercomId = ids?.Item1;
                            intercomName = ids?.Item2;
                            errorMessage = null;
                        }
                    }
                    else
                    {
                        errorMessage =
                            $"Invalid container state State:{container.State} Names:{string.Join(",", container.Names ?? [""])} Mounts:{string.Join(",", container.Mounts?.Select(mount => mount.Name) ?? ["None"])}";
                    }
                }
                else
                {
                    var intercom = dataService.Data.Intercoms.ToList()
                        .FirstOrDefault(x => x.Id == cachedIntercom && string.IsNullOrEmpty(x.SceneId));
                    intercomId = intercom?.Id;
                    intercomName = intercom?.Name;
                    errorMessage = "cached";
                }
            }
            catch (Exception e)
            {
                intercomId = "error";
                intercomName = "error";
                errorMessage = $"unexpected error {e.Message}";
            }

            var info = new DockerIntercomCoreList
            {   
                IntercomId = intercomId,
                IntercomName = intercomName,
                Cores = cores,
                ContainerName = container.Names.FirstOrDefault(),
                Error = errorMessage
            };

            result.Add(container.ID, info);
            intercomId = null;
            intercomName = null;
        }

        return result;
    }

    /// <summary>
    /// Parses a string containing CPU indexes from a CPUSet configuration and returns a list of assigned CPU cores.
    /// </summary>
    /// <param name="cpusetCpus">A string representing the CPUSet configuration, which may include individual CPU indexes or ranges separated by
    /// commas (and optionally spaces), such as "0,2-4,7". If null or empty, the method returns an empty list.</param>
    /// <returns>A list of integers representing all CPU indexes specified in the input string. Returns an empty list if cpusetCpus
    /// is null or empty.</returns>
    private static List<int> ParseCpusetCpus(string? cpusetCpus)
    {
        if (string.IsNullOrEmpty(cpusetCpus)) return new List<int>();
        var result = new List<int>();
        var parts = cpusetCpus.Split(',');
        foreach (var p in parts)
        {
            
            if (p.Contains('-'))
            {
                var rangeParts = p.Split('-').Select(int.Parse).ToArray();
                result.AddRange(Enumerable.Range(rangeParts[0], rangeParts[1] - rangeParts[0] + 1));
            }
            else
            {
                result.Add(int.Parse(p));
            }
        }
        return result;
    }

    private void OverrideDatabaseWithConfiguration()
    {
        dataService.Data.DockerServers.Clear();

        if (dockerConfiguration.Hosts == null) return;

        foreach (var hostConfig in dockerConfiguration.Hosts)
        {
            dataService.Data.DockerServers.Add(new DockerServer
            {
                Id = Guid.NewGuid().ToString(),
                Host = hostConfig.Host,
                Name = hostConfig.Name,
                BaseHttpPort = hostConfig.BaseHttpPort,
                BaseLwrpPort = hostConfig.BaseLwrpPort,
                BaseRtccPort = hostConfig.BaseRtccPort
            });
        }
    }

    private void InitializeDockerClients()
    {
        var hosts = dataService.Data.DockerServers.ToList();
        if (hosts == null) return; // No hosts configured
        foreach (var dockerServer in hosts)
        {
            var host = dockerServer.Host;
            if (!string.IsNullOrEmpty(host))
                InitializeClient(host);
        }
    }

    /// <summary>
    /// Creates a Docker client for the specified host and stores it for later use.
    /// </summary>
    /// <remarks>If the client cannot be created, the method schedules a retry after a delay.</remarks>
    /// <param name="host">The URI of the Docker daemon to connect to, also used as the key of the stored client.</param>
    private void InitializeClient(string host)
    {
        try
        {
            var dockerSettings = dockerConfiguration?.Hosts?.FirstOrDefault(x => x.Host == host);
            var config = new DockerClientConfiguration(
                endpoint: new Uri(host));

            var client = config.CreateClient();
            dockerClients[host] = client;
            log.LogInformation("Connected to Docker at {host}", host);
        }
        catch
        {
            log.LogInformation("Failed to connect to Docker at {host}, scheduling retry...", host);
            ScheduleRetry(host);
        }
    }

    /// <summary>
    /// Searches all Docker clients and returns the key of the client that has a container that matches
    /// the supplied intercomId
    /// </summary>
    public async Task<(string? hostKey, string? containerId)> FindContainer(string intercomId)
    {
        if (intercomContainerId.TryGetValue(intercomId, out var cached))
            return cached;

        var tasks = new List<Task<(string? hostKey, string? containerId)>>();
        foreach (var client in dockerClients)
        {
            tasks.Add(SearchContainers(client.Key, client.Value, intercomId));
        }

        var results = await Task.WhenAll(tasks);
        foreach (var result in results)
        {
            if (result.containerId != null)
                return result; // Return the first matching container ID
        }
        return (null, null);
    }

    /// <summary>
    /// Searches for Docker containers that have a specific content in /config/settings.json
    /// </summary>
    private async Task<(string? clientKey, string? containerId)> SearchContainers(string clientKey, DockerClient client, string intercomId)
    {
        try
        {
            var containers = await client.Containers.ListContainersAsync(new ContainersListParameters { All = true });
            foreach (var container in containers)
            {
                if (container.State == "running" &&
                    !container.Names.Contains("dashboard", StringComparer.OrdinalIgnoreCase))
                {
                    if (container.Mounts.Any(x => x.Destination.StartsWith("/config", StringComparison.OrdinalIgnoreCase)))
                    {
                        var exists = await FileExistsInContainer(container.ID, client, "/config/settings.json");
                        if (exists)
                        {
                            // Check if this container has the intercom id
                            var idName = await GetIdFromConfig(container.ID, client);
                            if (idName != null && idName.Value.id == intercomId)
                            {
                                intercomContainerId.TryAdd(intercomId, (clientKey, container.ID)); // Cache the result
                                return (clientKey, container.ID); // Return the clientKey and container ID
                            }
                        }
                    }
                }
            }
            return (null, null); // No matching container found
        }
        catch (Exception ex)
        {
            log.LogError("Error searching containers on {host}: {message}", clientKey, ex.Message);
            return (null, null);
        }
    }

    private static async Task<bool> FileExistsInContainer(string containerId, DockerClient client,
        string filePath)
    {
        var execCommand = new ContainerExecCreateParameters
        {
            AttachStdout = true,
            AttachStderr = true,
            Cmd = new List<string>
            {
                "sh", "-c", "[ -f \"$1\" ] && echo exists", "sh", filePath
            }
        };

        var execCreate = await client.Exec.ExecCreateContainerAsync(containerId, execCommand);
        var execId = execCreate.ID;
        if (string.IsNullOrEmpty(execId))
            return false; // Exec creation failed

        using var execStream = await client.Exec.StartAndAttachContainerExecAsync(execId, false);
        await execStream.ReadOutputToEndAsync(CancellationToken.None);

        var inspect = await client.Exec.InspectContainerExecAsync(execId);
        return !inspect.Running && inspect.ExitCode == 0;
    }


    public async Task<SystemInfoResponse?> GetDockerInfo(string id)
    {
        if (string.IsNullOrEmpty(id)) return null;
        var dockerServer = dataService.Data.DockerServers.GetDockerServer(id);
        if (dockerServer == null) return null;
        var hostKey = dockerServer.Host;
        if (string.IsNullOrEmpty(hostKey) || !dockerClients.TryGetValue(hostKey, out var client)) return null;
        
        try
        {
            var systemInfo = await client.System.GetSystemInfoAsync();
            return systemInfo;
        }
        catch
        {
            return null; // Handle any errors gracefully
        }
    }


    public async Task RemoveIntercom(Intercom intercom, ICommand command)
    {
        try
        {
            if (dataService.Data.DockerServers.Count == 0) return;
            if (intercomContainerId.ContainsKey(intercom.Id))
                intercomContainerId.TryRemove(intercom.Id, out _);
            if (!string.IsNullOrEmpty(intercom.DockerInstance) &&
                !string.IsNullOrEmpty(intercom.DockerContainerId) &&
                dockerClients.TryGetValue(intercom.DockerInstance, out var client))
            {
                var containerId = intercom.DockerContainerId;
                var container =
                    (await client.Containers.ListContainersAsync(new ContainersListParameters { All = true }))
                    .FirstOrDefault(c => c.ID == containerId);
                if (container != null)
                {
                    await client.Containers.StopContainerAsync(containerId, new ContainerStopParameters());
                    await client.Containers.RemoveContainerAsync(containerId, new ContainerRemoveParameters());
                    log.LogInformation(
                        "Container for {intercomName} with ID {containerId} has been stopped and removed.",
                        intercom.Name, containerId);
                }
                else
                {
                    log.LogWarning("No container found for {intercomName} with ID {containerId}.", intercom.Name,
                        containerId);
                }
            }
            else
            {
                log.LogError("Docker instance {instance} not found", intercom.DockerInstance);
            }
        }
        catch (Exception ex)
        {
            log.LogError("Error removing Docker container for {intercomName}: {message}", intercom.Name, ex.Message);
            command.AddError(ex.Message);
        }
    }

    public async Task AddIntercom(Intercom intercom, ICommand command)
    {
        string? errorMessage = null;
        var dockerServerId = command.GetParameter<string>("DockerServer");
        if (string.IsNullOrEmpty(dockerServerId)) return;
        var dockerServer = dataService.Data.DockerServers.GetDockerServer(dockerServerId);
        if (dockerServer == null || string.IsNullOrEmpty(dockerServer.Host)) return;
        var dockerClient = dockerClients.GetValueOrDefault(dockerServer.Host);
        if (dockerClient == null)
        {
            errorMessage = "No Docker clients available.";
        }
        else
        {
            try
            {
                var vipNumber = await FindNextAvailableVipNumber();
                var createParameters = CreateParameters(intercom, dockerServer, vipNumber);
                if (createParameters == null)
                {
                    errorMessage =
                        $"Container for {intercom.Name} couldn't be created because create parameters is null";
                }
                else
                {
                    var container = await dockerClient.Containers.CreateContainerAsync(createParameters);
                    await dockerClient.Containers.StartContainerAsync(container.ID, new ContainerStartParameters());
                    log.LogInformation("Container for {intercomName} started successfully.", intercom.Name);
                }
            }
            catch (Exception ex)
            {
                errorMessage = $"Error setting up Docker container for {intercom.Name}: {ex.Message}";
                command.AddError(errorMessage);
            }
        }

        if (!string.IsNullOrEmpty(errorMessage))
        {
            log.LogError("{message}", errorMessage);
            await commandPipelineService.ExecuteCommandAsync(
                ApiCommandHelpers.Intercom(ApiCommand.Create(), intercom.Id)
                    .Update().AddParameters("IsErrorState", true, "LastError", errorMessage), this);
        }
    }
    ///<summary>
    /// Appends an environment variable definition to the specified list if the value is not null or empty.
    /// </summary>
    /// <param name="list">The list of environment variable strings to append to.</param>
    /// <param name="name">The name of the environment variable.</param>
    /// <param name="val">The value of the environment variable. If null or empty, no variable is added.</param>
    private void AddEnvIfNotEmpty(IList<string> list, string name, string? val)
    {
        if (!string.IsNullOrEmpty(val))
        {
            list.Add($"{name}={val}");
        }
    }

    /// <summary>
    /// Creates the Docker container parameters for provisioning a Brabevex intercom instance on the specified Docker host.
    /// </summary>
    /// <remarks>The returned parameters include port mappings, the panel password, bind mounts, the CPU set and
    /// the SYS_NICE capability.</remarks>
    /// <param name="intercom">The intercom device for which the container is being created. Used to determine the device type,
    /// image and CPU set.</param>
    /// <param name="dockerHostConfiguration">The target Docker server, whose base ports override the configured defaults.</param>
    /// <param name="portOffset">The VIP number, used to offset the ports and to name the container.</param>
    /// <returns>A CreateContainerParameters object containing all necessary configuration for the Docker container, including
    /// image, environment variables, port mappings, and host configuration.</returns>
    private CreateContainerParameters CreateParameters(Intercom intercom, DockerServer dockerHostConfiguration,
        int portOffset)
    {
        ArgumentNullException.ThrowIfNull(intercom.Id);

        // Find the docker server matching the supplied host configuration
        var dockerServer = dataService.Data.DockerServers.FirstOrDefault(x =>
            x.Id == dockerHostConfiguration?.Id);

        if (dockerServer == null)
            throw new Exception("dockerHost");
        
        var httpPort = (dockerHostConfiguration?.BaseHttpPort ?? dockerConfiguration.BaseHttpPort ?? 18000) +
                       portOffset;
        var lwrpPort = (dockerHostConfiguration?.BaseLwrpPort ?? dockerConfiguration.BaseLwrpPort ?? 19000) +
                       portOffset;
        var rtccPort =
            (dockerHostConfiguration?.BaseRtccPort ?? dockerConfiguration.BaseRtccPort ?? 25000) + (portOffset * 8);

        var vipName = $"vip{portOffset}";
        
        var (pUser, pPass) = panelSecurityService.GetDeviceCredentials(PanelSecurityDeviceType.Panel);
        var httpPassword = pPass;
        var dockerImage = intercom.DockerImageId ?? "quay.io/alnoro/intercom";
        var dockerCoreIndex = intercom.DockerCoreIndex?.ToString();

        var environmentVariables = new List<string>
        {
            $"HTTPPORT={httpPort}",
            $"LWRPPORT={lwrpPort}",
            $"WEBRTC_RTP_PORT={rtccPort}",
            $"ID={intercom.Id}",
            $"LABEL={intercom.Name}",
            $"DEVTYPE={CalculateDEVTYPE(intercom)}"
        };
        var param = new CreateContainerParameters
        {
            Image = dockerImage,
            Name = vipName,
            Env = environmentVariables,
            HostConfig = new HostConfig
            {
                NetworkMode = "host",
                Binds = ["/opt/brabevex/" + $"{vipName}" + ":/config:z", // A folder is mounted as the container calculates its own intercom ID and Label
                    "/etc/brabevex/:/etc/brabevex:ro", // Mount the /etc/brabevex directory for TLS certificates, etc...
                ],

                CapAdd = ["SYS_NICE"],
                RestartPolicy = new RestartPolicy
                {
                    Name = RestartPolicyKind.UnlessStopped,
                },
                CpusetCpus = dockerCoreIndex, 
            },
            Labels = new Dictionary<string, string>
            {
                { "com.alnoro.deviceid", intercom.Id }
            }
        };
        
        AddEnvIfNotEmpty(param.Env, "HTTPPASSWORD", httpPassword);
        
        AddEnvIfNotEmpty(param.Env, "ADIP", dockerConfiguration.DashboardIp);
        return param;
    }

    private string CalculatePrefix(Intercom intercom)
    {
        return intercom.Type switch
        {
            IntercomType.Vip => dockerConfiguration.VipContainerPrefix,
            IntercomType.Vcp => dockerConfiguration.VcpContainerPrefix,
            _ => throw new ArgumentException(null, nameof(intercom))
        };
    }

    private string CalculateDEVTYPE(Intercom intercom)
    {
        var prefix = CalculatePrefix(intercom);
        return $"{prefix}{intercom.KeyCount}";
    }

    [GeneratedRegex(@"^/?vip(\d+)$", RegexOptions.IgnoreCase, "en-GB")]
    private static partial Regex vipRegex();

    /// <summary>
    /// Finds the next available VIP number.
    /// </summary>
    /// <returns>Task representing the asynchronous operation. The task result contains the next available VIP number.</returns>
    public async Task<int> FindNextAvailableVipNumber()
    {
        // Regex to extract numeric suffix from container names like /vipX
        var vipRegex = DockerService.vipRegex(); 

        var existingNumbers = new SortedSet<int>();
        
        foreach (var client in dockerClients)
        {
            try
            {
                var containers =
                    await client.Value.Containers.ListContainersAsync(new ContainersListParameters { All = true });

                foreach (var container in containers)
                {
                    var match = vipRegex.Match(container.Names.FirstOrDefault() ?? string.Empty);
                    if (match.Success)
                    {
                        existingNumbers.Add(int.Parse(match.Groups[1].Value));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        // Find the first gap or return the next number
        int vipNumber = 1;
        foreach (int num in existingNumbers.OrderBy(x => x))
        {
            if (num != vipNumber)
                break;
            vipNumber++;
        }

        return vipNumber;
    }

    public async Task<List<ContainerListResponse>> GetContainers()
    {
        var results = new List<ContainerListResponse>();
        foreach (var client in dockerClients)
        {
            var c = await client.Value.Containers.ListContainersAsync(new ContainersListParameters { All = true });
            foreach (var container in c)
            {
                results.Add(container);
            }
        }

        return results;
    }

    public async Task<List<DockerContainer>> GetContainerDtos()
    {
        var results = new List<DockerContainer>();
        foreach (var client in dockerClients)
        {
            try
            {
                await client.Value.System.GetVersionAsync();
                var containers =
                    await client.Value.Containers.ListContainersAsync(new ContainersListParameters { All = true });

                foreach (var container in containers)
                {
                    string? imageRepo = "<none>";
                    string? imageTag = "<none>";
                    long imageSize = 0;
                    DateTime imageCreated = default;

                    try
                    {
                        var imageInspect = await client.Value.Images.InspectImageAsync(container.ImageID);
                        imageRepo = imageInspect?.RepoTags?.FirstOrDefault()?.Split(':')[0] ?? "<none>";
                        imageTag = imageInspect?.RepoTags?.FirstOrDefault()?.Split(':').Last() ?? "<none>";
                        imageSize = imageInspect?.Size ?? 0;
                        imageCreated = imageInspect?.Created ?? default;
                    }
                    catch (Exception ex)
                    {
                        log.LogError("Error inspecting image for container {containerId}: {message}", container.ID, ex.Message);
                    }

                    var server = dataService.Data.DockerServers.FirstOrDefault(x => x.Host == client.Key);

                    var dockerContainer = new DockerContainer
                    {
                        Id = container.ID,
                        Name = container.Names.FirstOrDefault()?.TrimStart('/') ?? "Unnamed",
                        State = container.State,
                        Status = container.Status,
                        Host = client.Key,
                        HostName = server?.Name,
                        ImageRepository = imageRepo,
                        ImageTag = imageTag,
                        ImageSize = imageSize,
                        ImageCreatedAt = imageCreated
                    };

                    results.Add(dockerContainer);
                }
            }
            catch (Exception ex)
            {
                log.LogError("Error retrieving containers: {message}", ex.Message);
            }
        }

        return results;
    }

    /// <summary>
    /// Asynchronously attempts to retrieve an ID and name from JSON data contained in the "/config/settings.json" file
    /// within a Docker container using its name.
    /// </summary>
    public async Task<(bool found, (string? id, string? name)? ids, string? error)> TryGetIdFromConfig(string containerName,
        DockerClient client)
    {
        const string fullPath = "/config/settings.json";
        try
        {
            var archParams = new GetArchiveFromContainerParameters
            {
                Path = fullPath
            };

            var response =
                await client.Containers.GetArchiveFromContainerAsync(containerName, archParams, false);

            if (response?.Stream == null)
            {
                var e = "Failed to retrieve file from container.";
                log.LogError(e);
                return (false, null, e);
            }

            var fileContent = await ReadFileFromTarStream(response.Stream, "settings.json");
            if (string.IsNullOrEmpty(fileContent))
            {
                var e = "File is empty or not found in archive.";
                log.LogError(e);
                return (false, null, e);
            }
            
            var idName = ExtractIdNameFromJson(fileContent);

            if (idName != null)
            {
                return (true, (idName.Value.id, idName.Value.name), null);
            }
            var e2 = "ID and name could not be extracted from JSON.";

            log.LogError(e2);
            return (false, null, e2);
        }
        catch (Exception ex)
        {
            var e = $"Unexpected error: {ex.Message}";
            log.LogError("Error: {message}", ex.Message);
            return (false, null, e);
        }
    }
    
    public async Task<(string? id, string? name, string? error)?> GetIdFromConfig(string containerName,
        DockerClient client)
    {
        const string fullPath = "/config/settings.json";
        try
        {
            var archParams = new GetArchiveFromContainerParameters
            {
                Path = fullPath
            };

            var response =
                await client.Containers.GetArchiveFromContainerAsync(containerName, archParams, false);

            if (response?.Stream == null)
            {
                log.LogError("Failed to retrieve file from container.");
                return null;
            }

            var fileContent = await ReadFileFromTarStream(response.Stream, "settings.json");
            if (string.IsNullOrEmpty(fileContent))
            {
                log.LogError("File is empty or not found in archive.");
                return null;
            }

            var idName = ExtractIdNameFromJson(fileContent);

            if (idName != null)
            {
                return (idName.Value.id, idName.Value.name, null);
            }

            return ("error", "error", "id name has no value");
        }
        catch (Exception ex)
        {
            log.LogError("Error: {message}", ex.Message);
            return null;
        }
    }

    private static async Task<string> ReadFileFromTarStream(System.IO.Stream tarStream, string filename)
    {
        if (tarStream.CanSeek) tarStream.Seek(0, System.IO.SeekOrigin.Begin);
        var buffered = new MemoryStream(); // SharpCompress can't rewind the engine's unseekable stream
        await tarStream.CopyToAsync(buffered);
        buffered.Position = 0;

        using (var reader = TarReader.OpenReader(buffered))
        {
            while (reader.MoveToNextEntry())
            {
                if (reader.Entry is { IsDirectory: false } && reader.Entry.Key != null &&
                    reader.Entry.Key.EndsWith(filename, StringComparison.OrdinalIgnoreCase))
                {
                    using (var entryStream = reader.OpenEntryStream())
                    {
                        var streamReader = new StreamReader(entryStream);
                        var content = await streamReader.ReadToEndAsync();
                        return content;
                    }
                }
            }
        }

        return string.Empty;
    }

    private (string? id, string? name, string? error)? ExtractIdNameFromJson(string json)
    {
        try
        {
            using var jsonDoc = JsonDocument.Parse(json);
            string? id = null;
            string? name = null;
            if (jsonDoc.RootElement.TryGetProperty("main", out var mainElement))
            {
                if (mainElement.TryGetProperty("id", out var idElement))
                {
                    id = idElement.GetString();
                }

                if (mainElement.TryGetProperty("label", out var labelElement))
                {
                    name = labelElement.GetString();
                }
            }

            return (id, name, null);
        }
        catch (Exception ex)
        {
            log.LogError("JSON Parsing Error: {message}", ex.Message);
            return ("error", "error", ex.Message);
        }
    }

    private void ScheduleRetry(string host)
    {
        var retryDelay = CalculateNextDelay(host);
        log.LogInformation("Retrying connection to {host} in {delay} milliseconds...", host, retryDelay);

        Task.Delay(retryDelay).ContinueWith(task =>
        {
            InitializeClient(host);
        });
    }

    private int CalculateNextDelay(string host)
    {
        retryCancellations.GetOrAdd(host, _ => new CancellationTokenSource());
        var retryCount = retryCounts.AddOrUpdate(host, 0, (_, count) => Math.Min(count + 1, 4));
        var nextDelay = (int)(Math.Pow(2, retryCount) * 5000);

        return Math.Min(nextDelay, 60000); // Cap at 1 minute
    }

    /// <summary>
    /// Asynchronously retrieves a collection of all common Docker images across all configured Docker servers.
    /// </summary>
    /// <remarks>This method queries all Docker servers registered in the data service configuration and
    /// aggregates available images. For each image, it groups together images that share the same repository and tag.
    /// </remarks>
    /// <returns>A list of DockerImage objects representing Docker images that are available on all configured Docker servers.
    /// The list will be empty if no images are shared across servers or if no servers are configured.</returns>
    public async Task<List<DockerImage>> GetAllCommonImages()
    {
        var dockerServers = dataService.Data.DockerServers;
        var results = dockerServers.Select(server => GetAvailableImages(server.Id)).ToList();
        var all = await Task.WhenAll(results);
        var flattened = all.SelectMany(images => images).ToList();

        var commonImages = flattened
            .GroupBy(img => new { img.Repository, Tags = string.Join(",", img.Tags.OrderBy(tag => tag)) })
            .Where(g => g.Count() == dockerServers.Count)
            .Select(g => g.First())
            .ToList();

        return commonImages;
    }

    /// <summary>
    /// Retrieves a list of available Docker images from the specified Docker server.
    /// </summary>
    /// <remarks>If the specified Docker server is not configured or its host is not available, an empty list is
    /// returned. Image information is retrieved asynchronously and may reflect changes in the Docker server's image
    /// repository.</remarks>
    /// <param name="id">The identifier of the Docker server for which to retrieve available images. Cannot be null or empty.</param>
    /// <returns>A list of DockerImage objects representing the available images on the specified server. The list will be empty
    /// if the server is not configured or has no images.</returns>
    /// <exception cref="Exception">Thrown if an error occurs while retrieving images from the specified Docker server.</exception>
    public async Task<List<DockerImage>> GetAvailableImages(string id)
    {
        var dockerServer = dataService.Data.DockerServers.GetDockerServer(id);
        if (dockerServer == null || string.IsNullOrEmpty(dockerServer.Host)) return new List<DockerImage>();
        var host = dockerServer.Host;

        if (!dockerClients.TryGetValue(host, out var client))
        {
            log.LogWarning("No Docker client available for {host}", host);
            return new List<DockerImage>(); // Return empty list if the client is unavailable
        }

        // Get Available images
        try
        {
            var images = await client.Images.ListImagesAsync(new ImagesListParameters { All = true });

            return images.Select(img =>
            {
                var repositoryTag = img.RepoTags?.FirstOrDefault()?.Split(':')[0] ?? "<none>";
                var tags = img.RepoTags?.Select(tag => tag.Split(':').Last()).ToList() ?? ["<none>"];
                return new DockerImage
                {
                    Repository = repositoryTag,
                    Tags = tags,
                    ImageID = img.ID,
                    CreatedAt = img.Created,
                    Size = img.Size
                };
            }).ToList();
        }
        catch (Exception ex)
        {
            log.LogError("Failed to retrieve Docker images from {host}: {message}", host, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Checks if a container is running.
    /// </summary>
    /// <param name="containerId">The ID of the container to check.</param>
    /// <returns>True if the container is running, false otherwise.</returns>
    public async Task<bool> IsContainerRunning(string containerId)
    {
        if (string.IsNullOrEmpty(containerId)) return false;

        foreach (var client in dockerClients.Values)
        {
            try
            {
                var containers = await client.Containers.InspectContainerAsync(containerId);
                if (containers.State.Running)
                {
                    return true;
                }
            }
            catch (DockerContainerNotFoundException)
            {
                // User might have moved this container on another host
            }
            catch (Exception ex)
            {
                log.LogError("Error checking if container {containerId} is running: {message}", containerId, ex.Message);
            }
        }

        return false;
    }
    
    public async Task<bool> StartContainer(string containerId)
    {
        if (string.IsNullOrEmpty(containerId)) return false;
        
        foreach (var client in dockerClients.Values)
        {
            try
            {
                var result = await client.Containers.StartContainerAsync(containerId,
                    new ContainerStartParameters());
                if (result)
                {
                    log.LogInformation("Container {containerId} started successfully.", containerId);
                    return true;
                }
            }
            catch (DockerContainerNotFoundException)
            {
                // User might have moved this container on another host
            }
            catch (Exception ex)
            {
                log.LogError("Error starting container {containerId}: {message}", containerId, ex.Message);
            }
        }
        return false;
    }

    public async Task<bool> StopContainer(string containerId)
    {
        if (string.IsNullOrEmpty(containerId)) return false;
        
        foreach (var client in dockerClients.Values)
        {
            try
            {
                await client.Containers.StopContainerAsync(containerId, new ContainerStopParameters());
                log.LogInformation("Container {containerId} stopped successfully.", containerId);
                return true; // Successfully stopped the container
            }
            catch (DockerContainerNotFoundException)
            {
                // User might have moved this container on another host
            }
            catch (Exception ex)
            {
                log.LogError("Error stopping container {containerId}: {message}", containerId, ex.Message);
            }
        }

        return false; // Failed to stop the container on all clients
    }

    public async Task<bool> DeleteContainer(string containerId)
    {
        if (string.IsNullOrEmpty(containerId)) return false;
        
        foreach (var client in dockerClients.Values)
        {
            try
            {
                await client.Containers.StopContainerAsync(containerId, new ContainerStopParameters());
                await client.Containers.RemoveContainerAsync(containerId, new ContainerRemoveParameters { Force = true });
                log.LogInformation("Container {containerId} deleted successfully.", containerId);
                return true; // Successfully deleted the container
            }
            catch (DockerContainerNotFoundException)
            {
                // User might have moved this container on another host
            }
            catch (Exception ex)
            {
                log.LogError("Error deleting container {containerId}: {message}", containerId, ex.Message);
            }
        }

        return false; // Failed to delete the container on all clients
    }

    public async Task SendCommandToDockerInstance(string host, Func<DockerClient, Task> command)
    {
        if (!dockerClients.TryGetValue(host, out var client))
        {
            log.LogError("Docker instance not found: {host}", host);
            ScheduleRetry(host);
            return;
        }

        try
        {
            await command(client);
        }
        catch (Exception ex)
        {
            log.LogError("Error sending command to {host}: {message}", host, ex.Message);
            ScheduleRetry(host);
        }
    }
}
