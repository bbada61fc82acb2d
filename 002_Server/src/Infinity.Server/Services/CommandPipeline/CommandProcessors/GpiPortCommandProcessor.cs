/*
 * Processes GPI port commands. Add, update, remove and query are passed to CommandProcessorHelpers
 * over the GpiPorts collection, and AddUpdate is turned into either an add or an update.
 * PerformAddUpdateAsync looks for a port with the same Node and Index. It rewrites a clone of the
 * command into an Update carrying that port's id, or into an Add with a freshly generated id. It
 * then sends the clone back through the command pipeline, so the normal Add or Update handling
 * does the actual work.
 */
using Infinity.Server.Services.InfinityApi;
using Infinity.Server.Services.Security;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Dtos.Attributes;
using Infinity.Shared.Helpers;
using Serilog;

namespace Infinity.Server.Services.CommandPipeline.CommandProcessors;

public class GpiPortCommandProcessor : ICommandProcessor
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
    public GpiPortCommandProcessor(DataService dataService, InfinityApiService apiService, CommandPipelineService commandPipelineService, SecurityService securityService)
    {
        _dataService = dataService;
        _apiService = apiService;
        _commandPipelineService = commandPipelineService;
        _securityService = securityService;
        CommandString = CommandStrings.GpiPort;
    }
    #endregion

    #region Methods
    /// <summary>
    /// Id and scene id are read once up front, with the scene taken from SCENEID. Operators not
    /// listed here, such as Adopt or Release, fall through and are ignored.
    /// </summary>
    public async Task ProcessCommandAsync(ICommand command)
    {
        string? id = command.Id;
        string? sceneId = command.GetParameter<string>("SCENEID");

        switch (command.CommandOperator)
        {
            case CommandOperators.Add:
                await CommandProcessorHelpers.PerformAdd<GpiPort>(_dataService.Data.GpiPorts, command, _commandPipelineService, _dataService, _securityService);
                break;
            case CommandOperators.Update:
                CommandProcessorHelpers.PerformUpdate<GpiPort>(_dataService.Data.GpiPorts, id, command);
                break;
            case CommandOperators.Remove:
                await CommandProcessorHelpers.PerformRemove<GpiPort>(_dataService.Data.GpiPorts, id, sceneId, command, _commandPipelineService, _dataService, _securityService);
                break;
            case CommandOperators.Query:
                await CommandProcessorHelpers.PerformQueryAsync<GpiPort>(_dataService.Data.GpiPorts, id, sceneId, _apiService, command.Origin);
                break;
            case CommandOperators.AddUpdate:
                await PerformAddUpdateAsync(command);
                break;
        }
    }

    private async Task PerformAddUpdateAsync(ICommand command)
    {
        var node = command.GetParameter<string>("Node");
        var index = command.GetParameter<int>("Index");
        var cloneCommand = command.Clone<ApiCommand>();

        // The first port whose Node and Index both match is taken, so Node plus Index acts as the
        // key for the upsert. Example: a node with ports at index 1 and 2 gets an Update for index
        // 2 and an Add for index 3.
        var existingPort = _dataService.Data.GpiPorts.Find(x => x.Node == node && x.Index == index);
        if (existingPort != null)
        {
            cloneCommand.Id = existingPort.Id;
            cloneCommand.CommandOperator = CommandOperators.Update;
        }
        else
        {
            cloneCommand.Id = Data.GenerateId();
            cloneCommand.CommandOperator = CommandOperators.Add;
        }

        // The rewritten clone is dispatched with its own origin, so the resulting add or update
        // runs as a separate pipeline command rather than inside this method.
        await _commandPipelineService.ExecuteCommandAsync(cloneCommand, cloneCommand.Origin);
    }
    #endregion
}
