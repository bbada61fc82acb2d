/*
 * Routes SapSource commands by operator to the shared add, update, remove and query helpers over
 * the SapSources collection, passing along the injected services. Any other operator is ignored.
 */
using Infinity.Server.Services.InfinityApi;
using Infinity.Server.Services.Security;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Dtos.Attributes;

namespace Infinity.Server.Services.CommandPipeline.CommandProcessors;

public class SapSourceCommandProcessor : ICommandProcessor
{
    DataService _dataService;
    InfinityApiService _infinityApiService;
    CommandPipelineService _commandPipelineService;
    SecurityService _securityService;
    public SapSourceCommandProcessor(DataService dataService, InfinityApiService apiService, CommandPipelineService commandPipelineService, SecurityService securityService)
    {
        _dataService = dataService;
        _infinityApiService = apiService;
        _commandPipelineService = commandPipelineService;
        _securityService = securityService;
    }

    [Ignore]
    public CommandStrings CommandString { get; } = CommandStrings.SapSource;

    public async Task ProcessCommandAsync(ICommand command)
    {
        // Id may be null. SCENEID is read once and passed only to remove and query. Unlike the
        // renderer processor, a remove with id "*" gets no special handling here and goes straight
        // to PerformRemove.
        string? id = command.Id;
        string? sceneId = command.GetParameter<string>("SCENEID");

        switch (command.CommandOperator)
        {
            case CommandOperators.Add:
                await CommandProcessorHelpers.PerformAdd(_dataService.Data.SapSources, command, _commandPipelineService, _dataService, _securityService);
                break;

            case CommandOperators.Update:
                CommandProcessorHelpers.PerformUpdate(_dataService.Data.SapSources, id, command);
                break;

            case CommandOperators.Remove:
                await CommandProcessorHelpers.PerformRemove(_dataService.Data.SapSources, id, sceneId, command, _commandPipelineService, _dataService, _securityService);
                break;

            case CommandOperators.Query:
                await CommandProcessorHelpers.PerformQueryAsync(_dataService.Data.SapSources, id, sceneId, _infinityApiService, command.Origin);
                break;
        }
    }

}
