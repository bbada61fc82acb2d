/*
 * Processes GPO function commands by switching on the operator. Update, remove and query go to
 * CommandProcessorHelpers over the GpoFunctions collection, and add goes through PerformAdd.
 * PerformAdd resolves a device IP address from the Node parameter before it creates anything. When
 * an Index is supplied, it wires the new function the opposite way round from the GPI case: a
 * memory keypress path is the trigger and the device output path is the Out value.
 */
using Infinity.Server.Services.InfinityApi;
using Infinity.Server.Services.Security;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Dtos.Attributes;
using Serilog;

namespace Infinity.Server.Services.CommandPipeline.CommandProcessors;

public class GpoFunctionCommandProcessor : ICommandProcessor
{
    #region Properties
    [Ignore]
    public CommandStrings CommandString { get; }
    #endregion

    #region Fields
    private DataService _dataService;
    private InfinityApiService _apiService;
    private CommandPipelineService _commandPipelineService;
    private SecurityService _securityService;
    #endregion

    #region CTOR
    public GpoFunctionCommandProcessor(DataService dataService, InfinityApiService apiService, CommandPipelineService commandPipelineService, SecurityService securityService)
    {
        _dataService = dataService;
        _apiService = apiService;
        _commandPipelineService = commandPipelineService;
        _securityService = securityService;
        CommandString = CommandStrings.GpoFunction;
    }
    #endregion

    #region Methods
    /// <summary>
    /// Id and scene id are read once for every operator, with the scene taken from SCENEID.
    /// Unmatched operators such as AddUpdate are ignored.
    /// </summary>
    public async Task ProcessCommandAsync(ICommand command)
    {
        string? id = command.Id;
        string? sceneId = command.GetParameter<string>("SCENEID");

        switch (command.CommandOperator)
        {
            case CommandOperators.Add:
                await PerformAdd(command);
                break;
            case CommandOperators.Update:
                // Update runs synchronously and is not awaited.
                CommandProcessorHelpers.PerformUpdate<GpoFunction>(_dataService.Data.GpoFunctions, id, command);
                break;
            case CommandOperators.Remove:
                await CommandProcessorHelpers.PerformRemove<GpoFunction>(_dataService.Data.GpoFunctions, id, sceneId, command, _commandPipelineService, _dataService, _securityService);
                break;
            case CommandOperators.Query:
                await CommandProcessorHelpers.PerformQueryAsync<GpoFunction>(_dataService.Data.GpoFunctions, id, sceneId, _apiService, command.Origin);
                break;
        }
    }

    /// <summary>
    /// No function is created when Node is missing, or when no intercom or node with that id has a
    /// non-empty IP address.
    /// </summary>
    public async Task PerformAdd(ICommand command)
    {
        string? nodeId = command.GetParameter<string>("Node");
        if (nodeId != null)
        {
            string sceneId = command.GetParameter<string>("SceneId");
            Intercom? targetIntercom = _dataService.Data.Intercoms.GetIntercom(nodeId, sceneId);
            Node? targetNode = _dataService.Data.Nodes.GetNode(nodeId);
            // The intercom's address is preferred; the node's address is only used when no
            // intercom with this id is found in the scene.
            string deviceIpAddress = targetIntercom != null ? targetIntercom.IpAddress : targetNode?.IpAddress;

            if (!string.IsNullOrEmpty(deviceIpAddress))
            {
                GpoFunction gpoFunction = await CommandProcessorHelpers.PerformAdd<GpoFunction>(_dataService.Data.GpoFunctions, command, _commandPipelineService, _dataService, _securityService);

                if (gpoFunction != null)
                {
                    // Null flags count as false: talk only gives "t", listen only gives "l", both
                    // give "tl", and neither gives an empty string.
                    string channel = (gpoFunction.IsAssignedToTalk ?? false ? "t" : string.Empty) + (gpoFunction.IsAssignedtoListen ?? false ? "l" : string.Empty);
                    string? index = command.GetParameter<string>("Index");
                    bool isNumericIndex = int.TryParse(index, out _);

                    // Without an Index, the function keeps the values the helper gave it.
                    if (index != null)
                    {
                        gpoFunction.IsIntercom = targetIntercom != null;
                        gpoFunction.Out = $"{deviceIpAddress}/{gpoFunction.Port}/{gpoFunction.Pin}";
                        // Example: Index "5" with both flags gives /mem/keypress/5tl. An index
                        // such as "a" fails int.TryParse, and Trigger is left unchanged.
                        gpoFunction.Trigger = isNumericIndex ? $"/mem/keypress/{index}{channel}" : gpoFunction.Trigger;
                        gpoFunction.Mode = "normal";
                        gpoFunction.OutActiveValue = 1;
                        gpoFunction.OutInactiveValue = 0;
                        gpoFunction.To(command);
                        gpoFunction.SceneId = sceneId;
                    }
                }
            }
        }
    }
    #endregion
}
