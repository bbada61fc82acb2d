/*
 * Processes GPO fixed function commands by switching on the operator and passing add, update,
 * remove and query straight to CommandProcessorHelpers over the GpoFixedFunctions collection, with
 * no extra logic of its own.
 */
using Infinity.Server.Services.InfinityApi;
using Infinity.Server.Services.Security;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Dtos.Attributes;

namespace Infinity.Server.Services.CommandPipeline.CommandProcessors;

public class GpoFixedFunctionCommandProcessor : ICommandProcessor
{
    #region Properties
    /// <summary>
    /// Set to GpoFixedFunction in the constructor and read-only after that.
    /// </summary>
    [Ignore]
    public CommandStrings CommandString { get; }
    #endregion

    #region Fields
    /// <summary>
    /// Holds the in-memory data whose GpoFixedFunctions collection every branch reads or changes.
    /// </summary>
    private DataService _dataService;
    private InfinityApiService _apiService;
    private CommandPipelineService _commandPipelineService;
    private SecurityService _securityService;
    #endregion

    #region CTOR
    public GpoFixedFunctionCommandProcessor(DataService dataService, InfinityApiService apiService, CommandPipelineService commandPipelineService, SecurityService securityService)
    {
        _dataService = dataService;
        _apiService = apiService;
        _commandPipelineService = commandPipelineService;
        _securityService = securityService;
        CommandString = CommandStrings.GpoFixedFunction;
    }
    #endregion

    #region Methods
    /// <summary>
    /// Id and scene id are read once up front, with the scene taken from SCENEID. Any other
    /// operator, AddUpdate included, matches no case and is ignored.
    /// </summary>
    public async Task ProcessCommandAsync(ICommand command)
    {
        string? id = command.Id;
        string? sceneId = command.GetParameter<string>("SCENEID");

        switch (command.CommandOperator)
        {
            case CommandOperators.Add:
                await CommandProcessorHelpers.PerformAdd<GpoFixedFunction>(_dataService.Data.GpoFixedFunctions, command, _commandPipelineService, _dataService, _securityService);
                break;
            case CommandOperators.Update:
                // Update runs synchronously, while the other branches await the helper.
                CommandProcessorHelpers.PerformUpdate<GpoFixedFunction>(_dataService.Data.GpoFixedFunctions, id, command);
                break;
            case CommandOperators.Remove:
                await CommandProcessorHelpers.PerformRemove<GpoFixedFunction>(_dataService.Data.GpoFixedFunctions, id, sceneId, command, _commandPipelineService, _dataService, _securityService);
                break;
            case CommandOperators.Query:
                await CommandProcessorHelpers.PerformQueryAsync<GpoFixedFunction>(_dataService.Data.GpoFixedFunctions, id, sceneId, _apiService, command.Origin);
                break;
        }
    }
    #endregion
}
