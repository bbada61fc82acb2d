/*
 * Processes GPI function commands by switching on the operator. Update, remove and query go to the
 * shared CommandProcessorHelpers against the GpiFunctions collection, and add goes through
 * PerformAdd. PerformAdd resolves a device IP address from the Node parameter before it creates
 * anything. When an Index is supplied, it then wires the new function so that the device input
 * path is the trigger and a memory keypress path is the output.
 */
using Infinity.Server.Services.InfinityApi;
using Infinity.Server.Services.Security;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Dtos.Attributes;
using Infinity.Shared.Helpers;
using Serilog;

namespace Infinity.Server.Services.CommandPipeline.CommandProcessors;

public class GpiFunctionCommandProcessor : ICommandProcessor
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
    public GpiFunctionCommandProcessor(DataService dataService, InfinityApiService apiService, CommandPipelineService commandPipelineService, SecurityService securityService)
    {
        _dataService = dataService;
        _apiService = apiService;
        _commandPipelineService = commandPipelineService;
        _securityService = securityService;
        CommandString = CommandStrings.GpiFunction;
    }
    #endregion

    #region Methods
    /// <summary>
    /// Id and scene id are read once for every operator, with the scene taken from SCENEID.
    /// Operators not matched below, such as AddUpdate, fall through and the command is ignored.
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
                // Update runs synchronously and is not awaited, unlike the other branches.
                CommandProcessorHelpers.PerformUpdate<GpiFunction>(_dataService.Data.GpiFunctions, id, command);
                break;
            case CommandOperators.Remove:
                await CommandProcessorHelpers.PerformRemove<GpiFunction>(_dataService.Data.GpiFunctions, id, sceneId, command, _commandPipelineService, _dataService, _securityService);
                break;
            case CommandOperators.Query:
                await CommandProcessorHelpers.PerformQueryAsync<GpiFunction>(_dataService.Data.GpiFunctions, id, sceneId, _apiService, command.Origin);
                break;
        }
    }

    /// <summary>
    /// Nothing is created when Node is missing, or when neither an intercom nor a node with that id
    /// yields a non-empty IP address.
    /// </summary>
    public async Task PerformAdd(ICommand command)
    {
        string? nodeId = command.GetParameter<string>("Node");
        if (nodeId != null)
        {
            string sceneId = command.GetParameter<string>("SceneId");
            Intercom? targetIntercom = _dataService.Data.Intercoms.GetIntercom(nodeId, sceneId);
            Node? targetNode = _dataService.Data.Nodes.GetNode(nodeId);
            // The intercom's address wins; the node's address is only used when no intercom with
            // this id is found in the scene.
            string deviceIpAddress = targetIntercom != null ? targetIntercom.IpAddress : targetNode?.IpAddress;

            if (!string.IsNullOrEmpty(deviceIpAddress))
            {
                GpiFunction gpiFunction = await CommandProcessorHelpers.PerformAdd<GpiFunction>(_dataService.Data.GpiFunctions, command, _commandPipelineService, _dataService, _securityService);

                if (gpiFunction != null)
                {
                    // Null flags count as false: talk only gives "t", listen only gives "l", both
                    // give "tl", and neither gives an empty string.
                    string channel = (gpiFunction.IsAssignedToTalk ?? false ? "t" : string.Empty) + (gpiFunction.IsAssignedtoListen ?? false ? "l" : string.Empty);
                    string? index = command.GetParameter<string>("Index");
                    bool isNumericIndex = int.TryParse(index, out _);

                    // Without an Index, the function keeps the values the helper gave it.
                    if (index != null)
                    {
                        gpiFunction.IsIntercom = targetIntercom != null;
                        gpiFunction.Trigger = $"{deviceIpAddress}/{gpiFunction.Port}/{gpiFunction.Pin}";
                        // Example: Index "3" with channel "tl" gives /mem/keypress/3tl. An index
                        // such as "a" fails int.TryParse, and Out is left as the add produced it.
                        gpiFunction.Out = isNumericIndex ? $"/mem/keypress/{index}{channel}" : gpiFunction.Out;
                        gpiFunction.Mode = "normal";
                        gpiFunction.OutActiveValue = 1;
                        gpiFunction.OutInactiveValue = 0;
                        gpiFunction.To(command);
                        gpiFunction.SceneId = sceneId;
                    }
                }
            }
        }
    }    
    #endregion
}
