/*
 * Parses text lines from one LWRP connection and keeps the server's record of that device up to
 * date. HandleLwrpCommandAsync splits each line into space-separated parts, keeping quoted text
 * together, and turns them into a key/value dictionary. Lines whose op and first argument repeat
 * earlier text unchanged are dropped, except SET, and the rest are dispatched by op to one of the
 * child processors. DeviceIdentified branches on IsIntercom, DeviceId and DeviceModel, so those
 * should be set before it runs. It adds or updates a node, intercom or expansion panel record
 * through the command pipeline, then sends LOGIN and a subscription line for each enabled Has
 * flag.
 */
namespace Infinity.Server.Services.Lwrp.LwrpLineProcessors;

using Infinity.Server.Services.CommandPipeline;
using Infinity.Server.Services.Docker;
using Infinity.Server.Services.IntercomApi;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

public partial class LwrpLineProcessor
{
	/// <summary>
	/// These op words are compared with the first part of each incoming line, and SRC, DST, GPI and
	/// GPO are also sent unchanged as subscription lines after login.
	/// </summary>
	const string SOURCE_OP = "SRC";
	const string DESTINATION_OP = "DST";
	const string GPI_OP = "GPI";
	const string GPO_OP = "GPO";
	const string SET_OP = "SET";
	const string IP_OP = "IP";
	const string VER_OP = "VER";
	const string ERROR_OP = "ERROR";

	/// <summary>
	/// The child processors are built in the constructor and handed this instance, so they share
	/// its public state such as DeviceId.
	/// </summary>
	private readonly LwrpSrcLineProcessor lwrpSrcCommand;
    private readonly LwrpVerLineProcessor lwrpVerCommand;
    private readonly LwrpDstProcessor lwrpDstProcessor;
    private readonly LwrpGpiProcessor lwrpGpiProcessor;
    private readonly LwrpGpoProcessor lwrpGpoProcessor;
    private readonly LwrpSetLineProcessor lwrpSetLineProcessor;
    private readonly LwrpIpLineProcessor lwrpIpLineProcessor;
    private readonly CommandPipelineService commandPipelineService;
    private readonly DataService dataService;
    private readonly LwrpConnection lwrpConnection;
    private readonly LwrpErrorLineProcessor lwrpErrorLineProcessor;
    private readonly PanelNetworkingService panelNetworkingService;
    private readonly LwrpSecurityService lwrpSecurityService;
    private readonly PanelSecurityService panelSecurityService;
    private readonly ILogger log;
    private readonly DockerService dockerService;

    /// <summary>
    /// Chooses the path in DeviceIdentified: true queries the device web API and writes an intercom
    /// or expansion panel record, false writes a plain node record.
    /// </summary>
    public bool IsIntercom { get; set; }
    /// <summary>
    /// AddUpdatePanel and AddUpdateExpansionPanel can replace this with the ID the device API
    /// reports, so later commands use the reported ID.
    /// </summary>
    public string DeviceId { get; set; }
    /// <summary>
    /// When set and matching a stored record, a CHANGEDEVICEID system command is run; it is also
    /// used as the Name of unauthorized records and makes their IsFirmwareValid true.
    /// </summary>
    public string DeviceIdLabel { get; set; }
    /// <summary>
    /// Matched by prefix, ignoring case, in the IsModel helpers, which pick the security and
    /// networking device types and the panel type.
    /// </summary>
    public string DeviceModel { get; set; }

    /// <summary>
    /// Any value above zero replaces the web port returned by panelNetworkingService in
    /// DeviceIdentified.
    /// </summary>
    public int WebApiPortNumber { get; set; }

    /// <summary>
    /// Each flag that is true makes SendSetupLwrpMessages send the matching op word after LOGIN.
    /// </summary>
    public bool HasSRC {get;set;} = false;
    public bool HasDST {get;set;} = false;
    public bool HasGPI {get;set;} = false;
    public bool HasGPO {get;set;} = false;
    public IPAddress IPAddress => lwrpConnection.IPAddress;
    public int LwrpPort => lwrpConnection.Port;

    /// <summary>
    /// Cache of the last full line seen per op and first argument, e.g. key "SRC1" for "SRC 1 ...";
    /// nothing in this class removes entries, so it lasts as long as the instance.
    /// </summary>
    private readonly Dictionary<string, string> parameters = new();
    /// <summary>
    /// Only the services used directly are kept in fields; the child processors receive theirs
    /// straight from the arguments.
    /// </summary>
    public LwrpLineProcessor(CommandPipelineService commandPipelineService,
        DataService dataService,
        LwrpConnection lwrpConnection,
        PanelNetworkingService panelNetworkingService,
        LwrpSecurityService lwrpSecurityService,
        PanelSecurityService panelSecurityService,
        ILogger log,
        DockerService dockerService)
    {
        lwrpSrcCommand = new LwrpSrcLineProcessor(commandPipelineService, this, dataService);
        lwrpVerCommand = new LwrpVerLineProcessor(this, lwrpConnection);
        lwrpDstProcessor = new LwrpDstProcessor(commandPipelineService, this, dataService);
        lwrpGpiProcessor = new LwrpGpiProcessor(commandPipelineService, this, dataService);
        lwrpGpoProcessor = new LwrpGpoProcessor(commandPipelineService, this, dataService);
        lwrpSetLineProcessor = new LwrpSetLineProcessor(this, commandPipelineService);
        lwrpIpLineProcessor = new LwrpIpLineProcessor(this);
        lwrpErrorLineProcessor = new LwrpErrorLineProcessor(this, commandPipelineService, log);


        this.commandPipelineService = commandPipelineService;
        this.dataService = dataService;
        this.lwrpConnection = lwrpConnection;
        this.panelNetworkingService = panelNetworkingService;
        this.panelSecurityService = panelSecurityService;
        this.log = log;
        this.dockerService = dockerService;
        this.lwrpSecurityService = lwrpSecurityService;
    }

    /// <summary>
    /// Parsing and dispatch sit in separate try blocks, so a parse failure is logged and leaves
    /// parts null, which skips dispatch. No exception reaches the caller. A line with a single
    /// part, such as a bare "VER", is ignored because dispatch needs at least an op and one
    /// argument.
    /// </summary>
    public async Task HandleLwrpCommandAsync(string command)
    {
        string[] parts = null;
                
        try
        {
			parts = ExtractCommandParts(command);
        }
        catch (Exception ex)
        {
            log.LogError(ex, "LwrpLineProcessor {ip}:{port} failed to extract command parts from {command}", IPAddress, LwrpPort, command);
        }

        try
        {
            if (parts != null && parts.Length > 1)
            {
                await HandleParsedCommand(command, parts);
            }
        }
        catch (Exception ex)
		{
			log.LogError(ex, "LwrpLineProcessor {ip}:{port} failed to handle command {command}", IPAddress, LwrpPort, command);
		}
    }

    /// <summary>
    /// Filters repeats with the parameters cache, picks a dictionary builder, and dispatches by the
    /// first part.
    /// </summary>
    async Task HandleParsedCommand(string command, string[] commandParts)
    {
        if (commandParts != null)
        {
            string op = commandParts.First();
            string combinedKey = string.Format($"{op}{commandParts[1]}");

            bool hasCachedCommand = parameters.ContainsKey(combinedKey);
            // True when the key is new or the stored text differs from this line in any character.
            bool isUpdateCommand = !hasCachedCommand
                || parameters[combinedKey] != command;

            if (isUpdateCommand || op == SET_OP) // For SET we always need to update as the value could be an int and we have no label range definitions
            {
                // Lines with a colon go through the regex builder, which yields key:value pairs;
                // lines without a colon are paired positionally by CommandToDictionary.
                Dictionary<string, string> commandDictionary = ContainsColonOutsideQuotes(command)
                    ? CommandToDictionaryRegEx(commandParts)
                    : CommandToDictionary(commandParts);
                
                switch (op)
                {
                    case ERROR_OP:
						// The ERROR and SET handlers are called without await, so the line is
						// cached without waiting for them.
						lwrpErrorLineProcessor.HandleErrormmandAsync(commandDictionary, command);
						break;
                    case IP_OP:
                        await lwrpIpLineProcessor.HandleIpCommandAsync(commandDictionary);
                        break;
                    case SET_OP:
						lwrpSetLineProcessor.HandleSetmmandAsync(commandDictionary);
                        break;
                    case VER_OP:
                        await lwrpVerCommand.HandleVerCommandAsync(commandDictionary);
                        break;
                    case SOURCE_OP:
                        // The block is entered for SRC, DST, GPI and GPO only when isUpdateCommand
                        // is true, so these handlers always receive true here.
                        lwrpSrcCommand.HandleSrcCommand(commandDictionary, isUpdateCommand, DeviceId);
                        break;
                    case DESTINATION_OP:
                        lwrpDstProcessor.HandleDstCommand(commandDictionary, isUpdateCommand, DeviceId);
                        break;
                    case GPI_OP:
                        lwrpGpiProcessor.HandleGpiCommand(commandDictionary, isUpdateCommand, DeviceId);
                        break;
                    case GPO_OP:
                        lwrpGpoProcessor.HandleGpoCommand(commandDictionary, isUpdateCommand, DeviceId);
                        break;
                    // Unknown ops do nothing but still fall through to the cache update below.
                    default:
                        break;
                }

                // Caching happens only after dispatch. If a handler throws, the line is not stored
                // and an identical line later is processed again.
                parameters.AddOrUpdate(combinedKey, command);
            }
        }
    }

    [GeneratedRegex("(^|[^\"]*\"[^\"]*\")*[^\"]*:")]
    private static partial Regex ContainsColonsOutsideQuotesRegex();

    /// <summary>
    /// Its result chooses between CommandToDictionaryRegEx and CommandToDictionary for the whole
    /// line.
    /// </summary>
    private static bool ContainsColonOutsideQuotes(string input)
    {
        var regex = ContainsColonsOutsideQuotesRegex();
        return regex.IsMatch(input);
    }

	/// <summary>
	/// The three device types come from the model prefix: MXP- gives ExpansionPanel; MP-, DP-, DS-,
	/// VIP, VCP, BP- and LINK give Panel; anything else gives Unknown for security and Panel for
	/// networking. Credential and port lookups run outside the try, so their exceptions reach the
	/// caller. A failed record update is only logged, and login and subscription still follow.
	/// </summary>
	public async Task DeviceIdentified()
	{
        LwrpSecurityDeviceType device = IsModelExpansionPanel() ? LwrpSecurityDeviceType.ExpansionPanel :
                         (IsModelPanel() || IsModelBeltPack() || IsModelLink()) ? LwrpSecurityDeviceType.Panel :
                         LwrpSecurityDeviceType.Unknown;

        PanelSecurityDeviceType client = IsModelExpansionPanel() ? PanelSecurityDeviceType.ExpansionPanel :
                                              (IsModelPanel() || IsModelBeltPack() || IsModelLink()) ? PanelSecurityDeviceType.Panel :
                                              PanelSecurityDeviceType.Unknown;

        PanelNetworkingDeviceType webDevice = IsModelExpansionPanel() ? PanelNetworkingDeviceType.ExpansionPanel : PanelNetworkingDeviceType.Panel;

        (string user, string password) = panelSecurityService.GetDeviceCredentials(client, DeviceId);
        int? webPort = panelNetworkingService.GetDeviceCredentials(webDevice, DeviceId);

        if (WebApiPortNumber > 0)
        {
            webPort = WebApiPortNumber;
        }

        try
        {
            // With an empty DeviceId no record is written, but LOGIN and subscriptions are still
            // sent.
            if (!string.IsNullOrEmpty(DeviceId))
            {
                if (IsIntercom)
                {
                    await AddUpdateDevice(user, password, webPort, LwrpPort);
                }
                else
                {
                    AddUpdateNode();
                }
            }
        }
        catch (Exception ex)
        {
            log.LogError(ex, "LwrpLineProcessor {ip}:{port} failed add/update identified device {id}", IPAddress, LwrpPort, DeviceId);
        }

        // The LWRP password is fetched by the same device type used for the web credentials above.
        string lwrpPassword = lwrpSecurityService.GetLwrpPassword(device, DeviceId);
        await SendSetupLwrpMessages(lwrpPassword);
    }

    /// <summary>
    /// LOGIN is always sent first, bare when the password is null or empty. It is followed by SRC,
    /// DST, GPI and GPO in that order for each flag that is set.
    /// </summary>
    async Task SendSetupLwrpMessages(string password)
    {
        if (string.IsNullOrEmpty(password))
        {
            await lwrpConnection.SendString("LOGIN", false);
        }
        else
        {
            await lwrpConnection.SendString("LOGIN " + password, false);
        }

        if (HasSRC)
        {
            await lwrpConnection.SendString(SOURCE_OP, false);
        }
        if (HasDST)
        {
            await lwrpConnection.SendString(DESTINATION_OP, false);
        }
        if (HasGPI)
        {
            await lwrpConnection.SendString(GPI_OP, false);
        }
        if (HasGPO)
        {
            await lwrpConnection.SendString(GPO_OP, false);
        }
    }

    /// <summary>
    /// Takes an array snapshot of the node list, then queues an Add when no node has this Id and an
    /// Update otherwise. Both use the same parameters: the connection's IP and port, online,
    /// authorized, and DeviceId as the name.
    /// </summary>
    private void AddUpdateNode()
    {
        if (!string.IsNullOrEmpty(DeviceId)) 
        {
            Node? targetNode = dataService.Data.Nodes.ToArray()
                .FirstOrDefault(x => x.Id == DeviceId);

            string ip = lwrpConnection.IPAddress.ToString();
            int port = lwrpConnection.Port;
            
            if (targetNode == null) 
            {
                commandPipelineService.EnqueueCommand(
                    ApiCommand.Create()
                        .Node(DeviceId)
                        .Add()
                        .AddParameters(
                            ("IpAddress", ip), 
                            ("IsOnline", true),
                            ("Name", DeviceId),
                            ("IsUnAuthorized", false),
                            ("LwrpPort", port))                         
                    , this);
            }
            else 
            {
                commandPipelineService.EnqueueCommand(
                    ApiCommand.Create()
                        .Node(DeviceId)
                        .Update()
                        .AddParameters(
                            ("IpAddress", ip), 
                            ("IsOnline", true),
                            ("Name", DeviceId),
                            ("IsUnAuthorized", false),
                            ("LwrpPort", port))
                    , this);
            }
        }
    }

    /// <summary>
    /// Reads the device's web API with the stored credentials and port; when that returns null
    /// nothing is written. Otherwise the model prefix selects the expansion panel path or the panel
    /// path.
    /// </summary>
    private async Task AddUpdateDevice(string? username, string? password, int? webApiPort, int lwrpPort)
    {
        if (DeviceId != null) 
        {
            string ipAddress = lwrpConnection.IPAddress.ToString();
            ApiD? intercomApi = await ApiClient.GetApiAsync(ipAddress, username, password, webApiPort);

            if (intercomApi is not null)
            {
                if (DeviceId is null)
                {
                    DeviceId = intercomApi.Main.ID;
                }

                if (IsModelExpansionPanel())
                {
                    await AddUpdateExpansionPanel(ipAddress, intercomApi, webApiPort, lwrpPort);
                }
                else
                {
                    await AddUpdatePanel(ipAddress, intercomApi, webApiPort, lwrpPort);
                }
            }
        }
    }

    private async Task AddUpdatePanel(string ipAddress,
		ApiD? intercomApi, 
        int? webApiPort, 
        int lwrpPort)
    {
		// Looks up a stored intercom under the old label, considering only records whose SceneId
		// is empty.
		Intercom? targetIntercom = dataService.Data.Intercoms.ToList()
			.FirstOrDefault(x => x.Id == DeviceIdLabel && string.IsNullOrEmpty(x.SceneId));

		// A record stored under the label, with the label differing from DeviceId, means the ID
		// changed. The rename command is awaited, unlike the queued commands later, so it finishes
		// before the lookups below run.
		if (targetIntercom != null && !string.IsNullOrEmpty(DeviceIdLabel) && targetIntercom.Id != DeviceId)
		{
			// device id has been changed so delete, add
			await commandPipelineService.ExecuteCommandAsync(
				ApiCommand.Create()
				.System("CHANGEDEVICEID").Add()
				.AddParameters(("OLDID", DeviceIdLabel), ("NEWID", DeviceId))
				, this);
		}

		// Prefers the ID reported by the API. An empty or missing API ID keeps the current
		// DeviceId, e.g. API ID "" leaves DeviceId as it was.
		DeviceId = string.IsNullOrEmpty(intercomApi?.Main.ID) ? DeviceId : intercomApi?.Main.ID;
        if (!string.IsNullOrEmpty(DeviceId))
        {
            targetIntercom = dataService.Data.Intercoms.ToList().FirstOrDefault(x => x.Id == DeviceId && string.IsNullOrEmpty(x.SceneId));
            
            // This writes WebPort straight onto the stored object, with no pipeline command.
            if (targetIntercom != null && string.IsNullOrEmpty(DeviceIdLabel)) 
            {
                targetIntercom.WebPort = webApiPort;
            }

			// The stored Type is synced from the API only for authorized devices whose type
			// differs, and the update is awaited. The TouchX/KeyPad check below therefore sees the
			// new type.
			if (targetIntercom != null && intercomApi != null && intercomApi != null && targetIntercom.Type != intercomApi.Main.Type 
                && !intercomApi.UnAuthorized)
			{
				targetIntercom.Type = intercomApi.Main.Type;

				await commandPipelineService.ExecuteCommandAsync(
					ApiCommand.Create()
					.Intercom(targetIntercom.Id).Update(targetIntercom)
					, this);
			}

			string currentFirmwareString = GetFirmwareVersion(intercomApi);

            bool isLink = IsModelLink();
            // Example: a LINK model gives false, and an API type of MicroPlus gives false. A null
            // API with any other model gives true, because the nullable comparison with an int is
            // then unequal.
            bool isAllowedExpansions = CanModelHaveExpansions(intercomApi, isLink);
            // Both flags default to false when no stored record exists.
            bool manualAdvertisements = targetIntercom != null && targetIntercom.ManualAdvertisement;
            bool useProxy = targetIntercom != null && targetIntercom.UseProxy;

            if (intercomApi is not null)
            {
                if (!intercomApi.UnAuthorized)
                {
                    // Colours and Docker settings come from the stored record, so they are null
                    // when there is none.
                    HandleAuthorizedPanel(ipAddress, intercomApi, targetIntercom, currentFirmwareString, isLink, isAllowedExpansions, manualAdvertisements, webApiPort, lwrpPort, 
                        targetIntercom?.BackgroundColour, targetIntercom?.ForegroundColour, targetIntercom?.DockerContainerId, 
                        targetIntercom?.DockerCoreIndex, targetIntercom?.DockerImageId, targetIntercom?.DockerInstance, 
                        targetIntercom?.ProvisionOnDocker);
                }
                else
                {
                    HandleUnauthorizedPanel(ipAddress, intercomApi, targetIntercom, currentFirmwareString, isLink, isAllowedExpansions, webApiPort, lwrpPort);
                }

                if (targetIntercom != null)
                {
                    // For TouchX and KeyPad intercoms, a container found by DeviceId with both a
                    // non-empty instance name and a container ID is recorded on the intercom, and
                    // ProvisionOnDocker is set to true.
                    if (targetIntercom.Type == (int)IntercomType.TouchX || targetIntercom.Type == (int)IntercomType.KeyPad)
                    {
                        (string instanceName, string containerId) = await dockerService.FindContainer(DeviceId);

                        if (!string.IsNullOrEmpty(instanceName) && !string.IsNullOrEmpty(containerId))
                        {
                            commandPipelineService.EnqueueCommand(
                                ApiCommand.Create().Intercom(targetIntercom.Id).Update()
                                    .AddParameters(("DockerContainerId", containerId), ("ProvisionOnDocker", true), ("DockerInstance", instanceName))                                
                                , this);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Example: isLink false with an API type other than MicroPlus returns true.
    /// </summary>
    private static bool CanModelHaveExpansions(ApiD? intercomApi, bool isLink)
    {
        return !isLink && intercomApi?.Main.Type != (int)IntercomType.MicroPlus;
    }

    /// <summary>
    /// Creates or updates the intercom, then queues an Ingest keyed by IP address whenever the API
    /// reports valid firmware, whether or not a record already existed.
    /// </summary>
    private void HandleAuthorizedPanel(string ipAddress, 
        ApiD? intercomApi, 
        Intercom? targetIntercom, 
        string currentFirmwareString, 
        bool isLink, 
        bool isAllowedExpansions, 
        bool manualAdvertisements, 
        int? webApiPort, 
        int lwrpPort, 
        string? backgroundColour, 
        string? foregroundColour, 
        string? containerId, 
        int? dockerCoreIndex, 
        string? dockerImageId, 
        string? dockerInstance,
        bool? provisionOnDocker)
    {
        
        if (targetIntercom == null)
        {
            CreateNewAuthorizedPanel(ipAddress, intercomApi, currentFirmwareString, isLink, isAllowedExpansions, manualAdvertisements, webApiPort, lwrpPort,
                backgroundColour, foregroundColour, containerId, dockerCoreIndex, dockerImageId, dockerInstance, provisionOnDocker);
        }
        else
        {
            UpdateAuthorizedPanel(ipAddress, intercomApi, targetIntercom, webApiPort, lwrpPort);
        }

        if (intercomApi != null && intercomApi.IsFirmwareValid) {
			commandPipelineService.EnqueueCommand(
				ApiCommand.Create().Ingest(ipAddress)
					.Add()
					.AddParameters(("IpAddress", ipAddress), ("IsOnline", true), ("WebPort", webApiPort))
					.Meta(intercomApi)
				, this);
		}
    }

    private void UpdateAuthorizedPanel(string ipAddress, ApiD? intercomApi, Intercom? existingIntercom, int? webApiPort, int lwrpPort)
    {
        // Records in an error state are left untouched, and nothing is queued when the API is
        // null.
        if (existingIntercom != null && !existingIntercom.IsErrorState) {
            Intercom? updateIntercom = intercomApi?.ToDataIntercom(existingIntercom, ipAddress, true, webApiPort, lwrpPort);
            
            if (updateIntercom is not null)
            {
                // Values built from the API are first overwritten by the stored record's
                // non-IDevice properties. The assignments after this line run after that copy, so
                // the port, firmware and reply-key values here win.
                CopyNonIDeviceProperties(updateIntercom, existingIntercom);

                updateIntercom.WebPort = webApiPort;
                updateIntercom.LwrpPort = lwrpPort;
                updateIntercom.IsFirmwareUpdating = false;
                updateIntercom.IsFirmwareValid = intercomApi?.IsFirmwareValid ?? true;
                updateIntercom.Firmware =  GetFirmwareVersion(intercomApi);
                // True only when the API reports exactly 1.
                updateIntercom.HasReplyKey = intercomApi?.Main.HasReplyKey == 1;

				commandPipelineService.EnqueueCommand(ApiCommand.Create().Intercom(DeviceId).Update(updateIntercom), this);
            }
        }
    }

    /// <summary>
    /// The ports passed to ToDataIntercom are replaced after the copy by the actual web and LWRP
    /// ports.
    /// </summary>
    private void CreateNewAuthorizedPanel(
        string ipAddress, 
        ApiD? intercomApi, 
        string currentFirmwareString, 
        bool isLink, 
        bool isAllowedExpansions, 
        bool manualAdvertisements,
        int? webApoPort, 
        int lwrpPort,
        string backgroundColour,
        string foregroundColour,
        string containerId,
        int? dockerCoreIndex,
        string dockerImageId,
        string dockerInstance,
        bool? provisionOnDocker)
    {
        if (intercomApi != null) 
        {
            Intercom? addIntercom = intercomApi.ToDataIntercom(null, ipAddress, true, 80, 93);
            
            if (addIntercom  is not null)
            {
                // The copy takes every non-IDevice property from this template, so any such
                // property the template leaves unset is reset to its default on addIntercom.
                CopyNonIDeviceProperties(addIntercom, new Intercom()
                {
                    Firmware = currentFirmwareString,
                    IsLink = isLink,
                    ExpansionsAllowed = isAllowedExpansions, 
                    ManualAdvertisement = manualAdvertisements,
                    WebPort = webApoPort,
                    LwrpPort = lwrpPort,	
                    BackgroundColour = backgroundColour,
                    ForegroundColour = foregroundColour,
                    DockerContainerId = containerId,
					IsFirmwareValid = intercomApi.IsFirmwareValid,
                    DockerImageId = dockerImageId,
                    DockerInstance = dockerInstance,
                    ProvisionOnDocker = provisionOnDocker ?? false,
                    DockerCoreIndex = dockerCoreIndex,
                    HasReplyKey = intercomApi.Main.HasReplyKey == 1
                });
				addIntercom.WebPort = webApoPort;
				addIntercom.LwrpPort = lwrpPort;
				addIntercom.Firmware = GetFirmwareVersion(intercomApi);

				commandPipelineService.EnqueueCommand(ApiCommand.Create().Intercom(DeviceId).Add(addIntercom).Meta(intercomApi), this);
            }
        }
    }

    /// <summary>
    /// Copies by reflection every readable and writable public property of Intercom whose name
    /// IDevice does not declare. Reference-type values are assigned, not cloned, so both objects
    /// share them. typeof(IDevice).GetProperty only sees members declared on IDevice itself, not on
    /// interfaces it extends. Either argument being null makes this a no-op.
    /// </summary>
    private static void CopyNonIDeviceProperties(Intercom? updateIntercom, Intercom? existingIntercom)
    {
        if (updateIntercom is null || existingIntercom is null) return;

        // If IsFirmwareUpdating is one of the copied properties, the loop below replaces this
        // value with the source record's.
        updateIntercom.IsFirmwareUpdating = false;

        IEnumerable<System.Reflection.PropertyInfo> nonIDeviceProperties = typeof(Intercom).GetProperties()
            .Where(prop => typeof(IDevice).GetProperty(prop.Name) == null);

        foreach (var prop in nonIDeviceProperties)
        {
            if (prop.CanRead && prop.CanWrite)
            {
                var value = prop.GetValue(existingIntercom);
                prop.SetValue(updateIntercom, value);
            }
        }
    }

    /// <summary>
    /// Called only when intercomApi is non-null, which the two helpers rely on when they read
    /// IsFirmwareValid.
    /// </summary>
    private void HandleUnauthorizedPanel(string ipAddress, 
        ApiD? intercomApi, 
        Intercom? targetIntercom, 
        string currentFirmwareString,
        bool isLink,
        bool isAllowedExpansions, 
        int? webApiPort,
        int lwrpPort)
    {
        if (targetIntercom == null)
        {
            AddNewUnauthorizedPanel(ipAddress, intercomApi, currentFirmwareString, isLink, isAllowedExpansions, webApiPort, lwrpPort);
        }
        else
        {
            UpdateUnauthorizedPanel(ipAddress, intercomApi, targetIntercom, currentFirmwareString, isLink, isAllowedExpansions, webApiPort, lwrpPort);
        }
    }

    private void UpdateUnauthorizedPanel(string ipAddress, 
        ApiD? intercomApi, Intercom targetIntercom, 
        string currentFirmwareString, 
        bool isLink, 
        bool isAllowedExpansions, 
        int? webApiPort, 
        int lwrpPort)
    {
        // Web credentials are kept from the stored record, and IsFirmwareValid is true when the
        // API says so or when a label is set.
        Intercom update = new Intercom
        {
            Id = DeviceId,
            Name = !string.IsNullOrEmpty(DeviceIdLabel) ? DeviceIdLabel : DeviceId,
            IpAddress = ipAddress,
            IsUnAuthorized = true,
            IsManual = false,
            Type = GetPanelType(),
            IsOnline = true,
            IsLink = isLink,
            WebPassword = targetIntercom?.WebPassword,
            WebUsername = targetIntercom?.WebUsername,
            WebPort = webApiPort,
            LwrpPort = lwrpPort,
            IsFirmwareUpdating = false,
            ExpansionsAllowed = isAllowedExpansions,
            Firmware = currentFirmwareString,
            IsFirmwareValid = intercomApi.IsFirmwareValid || !string.IsNullOrEmpty(DeviceIdLabel)
        };

        // Runs after the initializer, so the stored record's values replace any non-IDevice
        // properties set above.
        CopyNonIDeviceProperties(update, targetIntercom);

        commandPipelineService.EnqueueCommand(ApiCommand.Create().Intercom(DeviceId).Update(update), this);
    }

    private void AddNewUnauthorizedPanel(string ipAddress, ApiD? intercomApi, string currentFirmwareString, bool isLink, bool isAllowedExpansions, int? webApiPort, int lwrpPort)
    {
        // Unlike the update path, IsFirmwareValid depends only on whether a label is set, and the
        // API object travels with the Add as Meta.
        Intercom addIntercom = new Intercom()
        {
            Id = DeviceId,
            Name = !string.IsNullOrEmpty(DeviceIdLabel) ? DeviceIdLabel : DeviceId,
            IpAddress = ipAddress,
            IsUnAuthorized = true,
            IsManual = false,
            Type = GetPanelType(),
            IsOnline = true,
            WebPort = webApiPort,
            LwrpPort = lwrpPort,
            IsLink = isLink,
            IsFirmwareUpdating = false,
            ExpansionsAllowed = isAllowedExpansions, 
            Firmware = currentFirmwareString,
            IsFirmwareValid = !string.IsNullOrEmpty(DeviceIdLabel)
        };

        commandPipelineService.EnqueueCommand(ApiCommand.Create().Intercom(DeviceId)
			.Add(addIntercom)
			.Meta(intercomApi), this);

    }

    /// <summary>
    /// Example: "MXP-8" gives Expansion, "MP-12" gives BP5, and "BP-2" gives MicroPlus. Any model
    /// other than MXP- and BP-, including an empty one, gives BP5.
    /// </summary>
    private int GetPanelType()
    {
        if (IsModelExpansionPanel())
        {
            return (int)IntercomType.Expansion;
        }
        else if (!IsModelBeltPack())
        {
            return (int)IntercomType.BP5;
        }
        return (int)IntercomType.MicroPlus;
    }

    private bool IsModelLink()
    {
        // Null or empty models give false. The comparison uses the current culture, ignoring case,
        // so "link" also matches.
        return (!string.IsNullOrEmpty(DeviceModel) && DeviceModel.StartsWith("LINK", StringComparison.CurrentCultureIgnoreCase));
    }

    private bool IsModelExpansionPanel()
    {
        // Example: "mxp-32" matches, because case is ignored.
        return (!string.IsNullOrEmpty(DeviceModel) && DeviceModel.StartsWith("MXP-", StringComparison.CurrentCultureIgnoreCase));
    }

    private bool IsModelBeltPack()
    {
        return (!string.IsNullOrEmpty(DeviceModel) && DeviceModel.StartsWith("BP-", StringComparison.CurrentCultureIgnoreCase));
    }

    /// <summary>
    /// Example: "vcp1" matches, because VIP and VCP are tested without a trailing hyphen.
    /// </summary>
    private bool IsModelPanel()
    {
        return (!string.IsNullOrEmpty(DeviceModel) && 
            (DeviceModel.StartsWith("MP-", StringComparison.CurrentCultureIgnoreCase) || 
                DeviceModel.StartsWith("DP-", StringComparison.CurrentCultureIgnoreCase) ||
                DeviceModel.StartsWith("DS-", StringComparison.CurrentCultureIgnoreCase) ||
                DeviceModel.StartsWith("VIP", StringComparison.CurrentCultureIgnoreCase) ||
                DeviceModel.StartsWith("VCP", StringComparison.CurrentCultureIgnoreCase)));
    }

    /// <summary>
    /// A CurrentBank of "0" reads Bank0; any other value, including null, reads Bank1. Only the
    /// text before the first space is returned, e.g. "2.4.1 rc" gives "2.4.1". A null API or bank
    /// value returns null.
    /// </summary>
    private static string? GetFirmwareVersion(ApiD? intercomApi)
    {
        string? firmware;

		if (intercomApi?.ApiFirmware?.CurrentBank == "0")
		{
			firmware = intercomApi?.ApiFirmware?.Bank0;
		}
		else
		{
			firmware = intercomApi?.ApiFirmware?.Bank1;
		}

        if (!string.IsNullOrEmpty(firmware))
        {
            string[] firmwareParts = firmware.Split(' ');

            // Split always returns at least one element, so the first part is taken whenever the
            // string is non-empty.
            if (firmwareParts.Length > 0)
            {
                firmware = firmwareParts[0];
            }
        }

        return firmware;
	}

    /// <summary>
    /// Follows the same sequence as AddUpdatePanel for expansion panels. Its rename check does not
    /// compare the label with DeviceId, so CHANGEDEVICEID runs whenever a record exists under a
    /// non-empty label.
    /// </summary>
    private async Task AddUpdateExpansionPanel(string ipAddress, ApiD? expansionApi, int? webApiPort, int lwrpPort)
	{
        ExpansionPanel? targetExpansion = dataService.Data.ExpansionPanels.ToArray()
                 .FirstOrDefault(x => x.Id == DeviceIdLabel);

		if (targetExpansion != null && !string.IsNullOrEmpty(DeviceIdLabel))
		{
			// device id has been changed so delete, add
			await commandPipelineService.ExecuteCommandAsync(
				ApiCommand.Create()
				.System("CHANGEDEVICEID").Add()
				.AddParameters(("OLDID", DeviceIdLabel), ("NEWID", DeviceId))
				, this);
		}

		DeviceId = string.IsNullOrEmpty(expansionApi?.Main.ID) ? DeviceId : expansionApi?.Main.ID;

        if (!string.IsNullOrEmpty(DeviceId))
        {
            targetExpansion = dataService.Data.ExpansionPanels.ToArray()
                     .FirstOrDefault(x => x.Id == DeviceId);

            // Written straight onto the stored object without a pipeline command, and only when no
            // label is set.
            if (targetExpansion != null && string.IsNullOrEmpty(DeviceIdLabel))
            {
            	targetExpansion.IsFirmwareValid = false;
			}

			if (expansionApi != null) 
            {
                string currentFirmwareString = GetFirmwareVersion(expansionApi);
            
                if (!expansionApi.UnAuthorized)
                {
                    AddUpdateAuthorizedExpansion(ipAddress, expansionApi, targetExpansion, currentFirmwareString, webApiPort, lwrpPort);
                }
                else
                {
                    AddUpdateUnauthorizedExpansion(ipAddress, expansionApi, targetExpansion, currentFirmwareString, webApiPort, lwrpPort);
                }
            }
        }
    }

    /// <summary>
    /// Builds a fresh unauthorized record that keeps only the stored web credentials. It is queued
    /// as an Add with the API as Meta when none is stored, and as an Update otherwise.
    /// </summary>
    private void AddUpdateUnauthorizedExpansion(string ipAddress, 
        ApiD? expansionApi, 
        ExpansionPanel? targetExpansion, 
        string currentFirmwareString, 
        int? webApiPort,
        int lwrpPort)
    {
        ExpansionPanel updateExpansion = new ExpansionPanel
        {
            Id = DeviceId,
            Name = !string.IsNullOrEmpty(DeviceIdLabel) ? DeviceIdLabel : DeviceId,
            IpAddress = ipAddress,
            IsUnAuthorized = true,
            IsManual = false,
            Type = 1,
            IsOnline = true,
            WebPort = webApiPort,
            LwrpPort = lwrpPort,
            WebPassword = targetExpansion?.WebPassword,
            WebUsername = targetExpansion?.WebUsername,
            Firmware = currentFirmwareString,
            IsFirmwareValid = expansionApi.IsFirmwareValid || !string.IsNullOrEmpty(DeviceIdLabel)
        };

        if (targetExpansion == null)
        {
            commandPipelineService.EnqueueCommand(ApiCommand.Create().ExpansionPanel(DeviceId)
                .Add(updateExpansion)
				.Meta(expansionApi), this);
        }
        else
        {            
            commandPipelineService.EnqueueCommand(ApiCommand.Create().ExpansionPanel(DeviceId).Update(updateExpansion), this);
        }
    }

    /// <summary>
    /// Builds from the API and the stored record, then forces the firmware, authorization and port
    /// fields. Ingest is queued only while the data's IsIngestComplete is false and firmware is
    /// valid, and unlike the panel path it carries no WebPort.
    /// </summary>
    private void AddUpdateAuthorizedExpansion(string ipAddress, ApiD? expansionApi, ExpansionPanel? targetExpansion, string currentFirmwareString, int? webApiPort, int lwrpPort)
    {
        // The ports passed here are replaced a few lines below by the actual web and LWRP ports.
        ExpansionPanel? expansion = expansionApi?.ToDataExpansion(targetExpansion, ipAddress, true, 80, 93);
        
        if (expansion is not null) 
        {
            expansion.IsFirmwareUpdating = false;
            expansion.Firmware = currentFirmwareString;
            expansion.IsUnAuthorized = false;
            expansion.WebPort  = webApiPort;
            expansion.LwrpPort  = lwrpPort;

            if (targetExpansion == null)
            {
                commandPipelineService.EnqueueCommand(ApiCommand.Create().ExpansionPanel(DeviceId).Add(expansion).Meta(expansionApi), this);
            }
            else
            {
                commandPipelineService.EnqueueCommand(ApiCommand.Create().ExpansionPanel(DeviceId).Update(expansion), this);
            }

			if (!dataService.Data.IsIngestComplete && expansionApi != null && expansionApi.IsFirmwareValid) {
				commandPipelineService.EnqueueCommand(
                    ApiCommand.Create().Ingest(ipAddress)
						.Add()
						.AddParameters(("IpAddress", ipAddress), ("IsOnline", true))
						.Meta(expansionApi)
					, this);
			}
        }
    }

    /// <summary>
    /// The first part becomes a key with a null value, then the remaining parts are paired in
    /// order. Example: ["VER","A","B","C"] gives {VER:null, A:"B"}, and the unpaired trailing "C"
    /// is dropped. Keys ignore case, and TryAdd keeps the first of any duplicates.
    /// </summary>
    private static Dictionary<string, string?> CommandToDictionary(string[] commandParts)
    {
        ArgumentNullException.ThrowIfNull(commandParts, nameof(commandParts));

        var dictionary = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);

        if (commandParts.Length > 0)
        {
            // Add the first item as a key with a null value
            dictionary.TryAdd(commandParts[0], null);

            // Add the remaining key-value pairs
            for (int i = 1; i < commandParts.Length; i += 2)
            {
                if (i + 1 < commandParts.Length)
                {
                    var key = commandParts[i];
                    var value = commandParts[i + 1];

                    dictionary.TryAdd(key, value);
                }
            }
        }

        return dictionary;
    }

    /// <summary>
    /// Each non-empty part is matched against LwrpRegex. Example: the part PSNM:"Mic 1" gives key
    /// PSNM and value Mic 1, with the quotes dropped and escapes undone by Regex.Unescape. Keys
    /// ignore case, and duplicates matched by the regex keep their first value.
    /// </summary>
    static Dictionary<string, string?> CommandToDictionaryRegEx(string[] command)
    {
        ArgumentNullException.ThrowIfNull(command, nameof(command));

        var dictionary = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
        Regex regex = LwrpRegex();

        foreach (string part in command)
        {
			if (string.IsNullOrEmpty(part))
			{
				continue;
			}

			MatchCollection matches = regex.Matches(part);

			// A part with no key:value match, such as the op word or an index, becomes a key with
			// a null value. Add throws if the same word already appeared, and
			// HandleLwrpCommandAsync logs that.
			if (matches.Count == 0)
			{
				dictionary.Add(part, null);
				continue;
			}

			foreach (Match match in matches)
            {
                if (match.Success)
                {
                    var key = match.Groups["key"].Value;
                    string? value = match.Groups["value"].Success ? match.Groups["value"].Value : null;

                    if (value is not null) 
                    {
                        value = Regex.Unescape(value);
                    }
                    
                    dictionary.TryAdd(key, value);
                }
            }
        }

        return dictionary;
    }

    /// <summary>
    /// Splits on spaces outside double quotes and keeps the quote characters inside the parts.
    /// Example: SRC 1 PSNM:"Mic 1" gives ["SRC","1","PSNM:\"Mic 1\""]. Every double quote toggles
    /// the quoted state, even one after a backslash. Consecutive spaces produce empty parts, and a
    /// null command throws, which the caller logs.
    /// </summary>
    private static string[] ExtractCommandParts(string command)
    {
        List<string> parts = new List<string>();

        if (command.Contains(':'))
        {
            string part = string.Empty;
            int quoteCount = 0;

            foreach (char c in command)
            {
                if (c == ' ' && quoteCount == 0)
                {
                    parts.Add(part.Trim());
                    part = string.Empty;
                }
                else if (c == '\"' && quoteCount == 0)
                {
                    quoteCount++;
                    part += c;
                }
                else if (c == '\"' && quoteCount == 1)
                {
                    quoteCount--;
                    part += c;
                }
                else
                {
                    part += c;
                }
            }

            parts.Add(part.Trim());
        }
        else
        {
            string part = string.Empty;
            int quoteCount = 0;

            foreach (char c in command)
            {
                if (c == ' ' && quoteCount == 0)
                {
                    parts.Add(part.Trim());
                    part = string.Empty;
                }
                else if (c == '\"' && quoteCount == 0)
                {
                    quoteCount++;
                    part += c;
                }
                else if (c == '\"' && quoteCount == 1)
                {
                    quoteCount--;
                    part += c;
                }
                else
                {
                    part += c;
                }
            }

            parts.Add(part.Trim());
        }

        return parts.ToArray();
    }

    /// <summary>
    /// Captures a word key, a colon, then either a quoted value up to the closing quote, with
    /// backslash escapes allowed, or an unquoted value up to the next space. The quote groups keep
    /// the quotes out of the value group.
    /// </summary>
    [GeneratedRegex("(?<key>\\w+):(?<quote>\\\")?(?<value>(?(quote)(?:\\\\.|[^\\\\\"])*|[^ ]+))(?<quote-quote>\\\")?")]
    private static partial Regex LwrpRegex();

}
