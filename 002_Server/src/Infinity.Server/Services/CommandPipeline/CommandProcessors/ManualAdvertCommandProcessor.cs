/*
 * Maps each ManualAdvert operator onto the shared CommandProcessorHelpers routines, all working on
 * DataService.Data.ManualAdverts with the command's Id. Add and Remove also receive the pipeline,
 * data and security services, while Update gets only the collection, Id and command. Operators
 * without a case do nothing.
 */
using Infinity.Server.Services.InfinityApi;
using Infinity.Server.Services.Security;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Dtos.Attributes;

namespace Infinity.Server.Services.CommandPipeline.CommandProcessors
{
    public class ManualAdvertCommandProcessor : ICommandProcessor
    {
        private readonly DataService _dataService;
        private readonly InfinityApiService _infinityApiService;
        private readonly CommandPipelineService _commandPipelineService;
        private readonly SecurityService _securityService;

        public ManualAdvertCommandProcessor(DataService dataService, InfinityApiService apiService, CommandPipelineService commandPipelineService, SecurityService securityService)
        {
            _dataService = dataService;
            _infinityApiService = apiService;
            _commandPipelineService = commandPipelineService;
            _securityService = securityService;
        }

        [Ignore]
        public CommandStrings CommandString { get; } = CommandStrings.ManualAdvert;

        public async Task ProcessCommandAsync(ICommand command)
        {
            string? id = command.Id;
            switch ((CommandOperators)command.CommandOperator)
            {
                case CommandOperators.Add:
                    {
                        await CommandProcessorHelpers.PerformAdd(_dataService.Data.ManualAdverts, command, _commandPipelineService, _dataService, _securityService);
                        break;
                    }
                case CommandOperators.Update:
                    {
                        CommandProcessorHelpers.PerformUpdate(_dataService.Data.ManualAdverts, id, command);
                        break;
                    }
                case CommandOperators.Remove:
                    {
                        await CommandProcessorHelpers.PerformRemove(_dataService.Data.ManualAdverts, id, null, command, _commandPipelineService, _dataService, _securityService);
                        break;
                    }
                case CommandOperators.Query:
                    {
                        // The query result is sent back to the command's Origin.
                        await CommandProcessorHelpers.PerformQueryAsync(_dataService.Data.ManualAdverts, id, null, _infinityApiService, command.Origin);
                        break;
                    }
                case CommandOperators.Test:
                    {
                        // Test takes the same PerformUpdate path as Update, so both act
                        // identically on the stored advert.
                        CommandProcessorHelpers.PerformUpdate(_dataService.Data.ManualAdverts, id, command);
                        break;
                    }
            };
        }
    }
}
