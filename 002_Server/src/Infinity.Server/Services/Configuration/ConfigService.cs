/*
 * A SignalR hub that lets clients read and rewrite the user JSON config file and then pushes the
 * new settings into the running services. GetConfig returns the file text as it is.
 * GetEffectiveConfig flattens both the file and the loaded IConfiguration into colon-separated
 * keys and reports the values the file doesn't override. SetConfig merges incoming JSON into the
 * file, strips cleared UI fields, and reloads IConfiguration. It then resets device flags and
 * copies chosen settings into the shared data, saves, and restarts listeners, LWRP clients and
 * Docker; the reload must come before those reads.
 */
using Microsoft.AspNetCore.SignalR;
using Infinity.Server.Services.Environment;
using Infinity.Server.Services.LivewireAdvertisement;
using Infinity.Server.Services.Lwrp;
using Infinity.Server.Services.Docker;
using Newtonsoft.Json;
using Microsoft.Extensions.Configuration;
using Infinity.Server.Services.IntercomApi;
using Infinity.Server.Services.CommandPipeline;
using Newtonsoft.Json.Linq;
using Microsoft.Extensions.Configuration.Json;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using NetworkInterface = Infinity.Shared.NetworkInterface;
using Infinity.Server.Middleware;

namespace Infinity.Server.Services.Configuration;

public class ConfigService : Hub
{
    private EnvironmentService environmentService;
    private ILivewireAdvertisementService livewireAdvertisementService;
    private LwrpService lwrpService;
    private IConfiguration config;
    private DataService dataService;
    private IServiceProvider provider;
    private DockerService dockerService;

    public ConfigService(EnvironmentService environmentService, ILivewireAdvertisementService livewireAdvertisementService, LwrpService lwrpService, IConfiguration config, DataService dataService, IServiceProvider provider, DockerService dockerService, CommandPipelineService commandPipelineService)
    {
        this.environmentService = environmentService;
        this.livewireAdvertisementService = livewireAdvertisementService;
        this.lwrpService = lwrpService;
        this.config = config;
        this.dataService = dataService;
        this.provider = provider;
        this.dockerService = dockerService;
    }

    /// <summary>
    /// Returns the raw file text, or null when the path is blank or the file doesn't exist.
    /// </summary>
    public string GetConfig()
    {
        string configFilePath = environmentService.ConfigFilePath;

        if (!string.IsNullOrWhiteSpace(configFilePath) && File.Exists(configFilePath))
        {
            return File.ReadAllText(configFilePath);
        }

        return null!;
    }

    /// <summary>
    /// Example: a file holding {"Networking":{"PingTimeout":"5"}} flattens to
    /// "Networking:PingTimeout" = "5". That key is dropped from the effective map, so the result
    /// lists only values supplied by other configuration sources. A user key whose value is empty
    /// is not dropped.
    /// </summary>
    public string GetEffectiveConfig()
    {
        // Flatten the user config
        var userConfigMap = new Dictionary<string, string>();
        string configFilePath = environmentService.ConfigFilePath;
        // File.Exists is false for a null or empty path, so a missing path just yields an empty
        // user map; invalid JSON in the file makes JObject.Parse throw.
        if (File.Exists(configFilePath))
        {
            var userJson = File.ReadAllText(configFilePath);
            var userConfigObj = JObject.Parse(userJson);
            FlattenConfig(userConfigObj, userConfigMap);
        }

        // Flatten the effective config
        var effectiveConfigMap = new Dictionary<string, string>();
        FlattenConfig(config, effectiveConfigMap);

        // Subtract user config keys from effective config (only remove if value is not null or empty)
        foreach (var key in userConfigMap)
        {
            if (!string.IsNullOrEmpty(key.Value) && effectiveConfigMap.ContainsKey(key.Key))
                effectiveConfigMap.Remove(key.Key);
        }

        // Convert filtered config to JObject and return as string
        var filteredConfigObj = JObject.FromObject(effectiveConfigMap);
        // The dictionary serializes as one flat object whose property names keep their colons,
        // e.g. "Logging:LogLevel:Default", not as nested objects.
        return filteredConfigObj.ToString(Formatting.Indented);
    }

    /// <summary>
    /// Walks the configuration tree depth-first. Sections with children recurse with the path
    /// extended by ":key". Leaves are written with a null value stored as an empty string.
    /// </summary>
    private void FlattenConfig(IConfiguration configuration, Dictionary<string, string> output, string parentPath = "")
    {
        foreach (var section in configuration.GetChildren())
        {
            string currentPath = string.IsNullOrEmpty(parentPath) ? section.Key : $"{parentPath}:{section.Key}";
            if (section.GetChildren().Any())
                FlattenConfig(section, output, currentPath);
            else
                output[currentPath] = section.Value ?? string.Empty;
        }
    }

    /// <summary>
    /// Produces keys in the same colon format as the IConfiguration overload so the two maps can be
    /// compared. Arrays get index segments, e.g. "AllowedHosts:0", and an empty object adds no
    /// entries.
    /// </summary>
    private void FlattenConfig(JToken token, Dictionary<string, string> output, string parentPath = "")
    {
        if (token is JObject obj)
        {
            foreach (var prop in obj.Properties())
            {
                string path = string.IsNullOrEmpty(parentPath) ? prop.Name : parentPath + ":" + prop.Name;
                FlattenConfig(prop.Value, output, path);
            }
        }
        else if (token is JValue val)
        {
            output[parentPath] = val.ToString();
        }
        else if (token is JArray arr)
        {
            // For arrays, store each element under an indexed child key
            for (int i = 0; i < arr.Count; i++)
                FlattenConfig(arr[i], output, parentPath + ":" + i);
        }
    }

    /// <summary>
    /// Merge ignores incoming nulls and would write empty strings into the file. This pass deletes
    /// a listed field from the merged object when the incoming JSON explicitly sends it as null or
    /// as an empty string. Example: existing PingTimeout 5 with incoming null stays 5 after Merge,
    /// and is then removed here. Fields outside the set keep any empty string they were sent.
    /// </summary>
    private void RemoveNullOrEmptyFields(JObject mergedConfig, JObject incomingConfig, HashSet<string> uiConfigFields)
    {
        foreach (var uiField in uiConfigFields)
        {
            var incomingToken = incomingConfig.SelectToken(uiField);
            var mergedToken = mergedConfig.SelectToken(uiField);

            // If the field was in the UI config and now is empty, remove it from the merged config
            if (incomingToken != null && mergedToken != null)
            {
                if (incomingToken.Type == JTokenType.Null ||
                    (incomingToken.Type == JTokenType.String && string.IsNullOrEmpty(incomingToken.ToString())))
                {
                    // For an object member the token's parent is its JProperty, so removing the
                    // parent drops the whole key rather than leaving a null value.
                    mergedToken.Parent?.Remove();
                }
            }
        }
    }

    /// <summary>
    /// Paths are dotted SelectToken paths, not colon keys, and a new set is built on each access.
    /// </summary>
    private HashSet<string> uiConfigFields => new()
    {
            "Panels.DefaultUsername",
            "Panels.DefaultPassword",
            "Panels.RendererChannelRange.Start",
            "Panels.RendererChannelRange.End",
            "Networking.DefaultUsername",
            "Networking.DefaultPassword",
            "Networking.WebApiTimeout",
            "Networking.LwrpConnectionTimeout",
            "Networking.LwrpReceiveTimeout",
            "Networking.LwrpSendTimeout",
            "Networking.LwrpSendDelay",
            "Networking.PingFrequency",
            "Networking.PingTimeout",
            "UserInterface.ShowSourcesWithoutChannelNumbers",
            "UserInterface.ShowDestinationsWithoutChannelNumbers",
            "UserInterface.ShowExcludedDevices",
            "Logging.LogFormatting.LogFormat",
            "Logging.LogFiles.Path",
            "Logging.LogLevel.Microsoft_AspNetCore",
            "Database.Path",
            "Database.TransactionLogPath",
            "Database.TransactionLogMaxLength",
            "AllowedHosts",
            "AdminAccount.Username",
            "AdminAccount.Password",
            "ConnectionStrings.Infinity",
            "Panels.IngestPeriod",
            "Panels.EnableRendererAdverts",
            "Panels.UseBackupRenderers",
            "Networking.AllowedIpRange",
            "Networking.ExcludedIpRange",
            "Networking.IngestLivewireAdverts"
        };

    /// <summary>
    /// Merges the incoming JSON into the file, then reloads and applies it. A blank config path
    /// returns at once with nothing written or applied, and invalid incoming JSON throws before the
    /// file is touched.
    /// </summary>
    public async Task SetConfig(string json)
    {
        string configFilePath = environmentService.ConfigFilePath;
        if (string.IsNullOrEmpty(configFilePath))
        {
            return;
        }

        // Load existing user config
        string existingJson = File.Exists(configFilePath) ? File.ReadAllText(configFilePath) : "{}";
        // A missing file is treated as an empty object, so the first save creates it from the
        // incoming JSON alone.
        var existingConfig = JObject.Parse(existingJson);

        // Parse incoming JSON as JObject
        var incomingConfig = JObject.Parse(json);

        // Merge incoming config into existing config, incoming values take priority
        existingConfig.Merge(incomingConfig, new JsonMergeSettings
        {
            MergeArrayHandling = MergeArrayHandling.Replace,
            MergeNullValueHandling = MergeNullValueHandling.Ignore
        });

        // Remove empty fields from merged config (only for UIConfig fields)
        RemoveNullOrEmptyFields(existingConfig, incomingConfig, uiConfigFields);

        // Save merged config
        File.WriteAllText(configFilePath, existingConfig.ToString(Formatting.Indented));

        // Reload and apply config
        ((IConfigurationRoot)config).Reload();
        // IsConfigRequired is checked before it is cleared below, so the ingest timer is restarted
        // only for the save that completes the first configuration.
        if (dataService.Data.IsConfigRequired)
        {
            dataService.Data.IsIngestComplete = false;
            dataService.StartIngestTimer(provider);
        }

        // we have to reset the online flags that were set during the ingest as they may have changed based on the new Intercoms
        dataService.Data.Intercoms.ForEach(x => { x.IsOnline = false; });
        dataService.Data.IsConfigRequired = false;
        dataService.Data.Intercoms.ForEach(x => { x.IsErrorState = false; });
        dataService.Data.ExpansionPanels.ForEach(x => { x.IsErrorState = false; });
        dataService.Data.Nodes.ForEach(x => { x.IsOnline = false; });
        dataService.Data.Nodes.ForEach(x => { x.IsErrorState = false; });

        // save the new channel ranges
        string start = config["Panels:RendererChannelRange:Start"];
        // When a value is missing or doesn't parse, the previous value in the data is left as it
        // was; the same holds for each TryParse below.
        if (int.TryParse(start, out int startChannel))
            dataService.Data.MinRendererChannelNumber = startChannel;

        string end = config["Panels:RendererChannelRange:End"];
        if (int.TryParse(end, out int endChannel))
            dataService.Data.MaxRendererChannelNumber = endChannel;

        // save the renderer adverts settings
        var advertsString = config["Panels:EnableRendererAdverts"];
        if (bool.TryParse(advertsString, out bool advertsBool))
            dataService.Data.EnableRendererAdverts = advertsBool;

        // save the backup renderers settings
        var backupRenderersString = config["Panels:UseBackupRenderers"];
        if (bool.TryParse(backupRenderersString, out bool backupRenderersBool))
            dataService.Data.UseBackupRenderers = backupRenderersBool;

        // sync the excluded devices setting
        var showExcludedDevices = config["UserInterface:ShowExcludedDevices"];
        if (bool.TryParse(showExcludedDevices, out bool excludedDevicesBool))
            dataService.Data.ShowExcludedDevices = excludedDevicesBool;

        // The indexer returns null for a missing key, so a config without an admin section passes
        // null on to both properties and to EnsureAdminUserAndGroup.
        environmentService.DefaultAdminUser = config["AdminAccount:Username"]!;
        environmentService.DefaultAdminPassword = config["AdminAccount:Password"]!;
        dataService.Data.EnsureAdminUserAndGroup(environmentService.DefaultAdminUser, environmentService.DefaultAdminPassword);

        // The data is saved after the flags and settings above are changed, and before the
        // services below are restarted.
        await dataService.SaveAsync();

        // apply the webapi timeout setting
        string webApiTimeout = config["Networking:WebApiTimeout"];
        // The client cache is cleared and the timeout replaced only when the value parses as an
        // integer; otherwise both are left unchanged.
        if (int.TryParse(webApiTimeout, out int webApiTimeoutInt))
        {
            HttpClientFactory.ClearClients();
            ApiClient.INTERCOM_API_TIMEOUT = webApiTimeoutInt;
        }

        // Any save that gets this far turns JWT validation on.
        JwtValidationMiddleware.IsEnabled = true;

        livewireAdvertisementService.RestartListeners();
        lwrpService.RemoveAllClients();
        // The Docker restart task is not awaited, so SetConfig returns without waiting for it.
        dockerService.RestartAsync();
    }
    
    /// <summary>
    /// Returns the host's interfaces through the shared NetworkInterface type so clients can choose
    /// among them.
    /// </summary>
    public NetworkInterface[] GetNetworkInterfaces()
    {
        return NetworkInterface.GetAllInterfaces();
    }
}
