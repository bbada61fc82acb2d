/*
 * Routes GpiFixedFunction commands to the shared CommandProcessorHelpers over
 * dataService.Data.GpiFixedFunctions, and any other operator is ignored. Remove and Query are
 * limited to the scene named by the SCENEID parameter, while Add and Update do not use it.
 */
#pragma warning disable
using System; 
using System.Threading.Tasks;
using Infinity.CodeGen;
using Infinity.Shared;
using Infinity.Shared.Helpers;
using Infinity.Shared.Dtos;
using Newtonsoft.Json;

using DataService = Infinity.Server.Services.DataService;
#pragma warning restore

namespace Infinity.Server.Services.CommandPipeline.CommandProcessors
{
    public class GpiFixedFunctionCommandProcessor : ICommandProcessor
    {
        private DataService dataService;
        private Server.Services.InfinityApi.InfinityApiService apiService;
        private CommandPipelineService commandPipelineService;
        private Server.Services.Security.SecurityService securityService;

        public GpiFixedFunctionCommandProcessor(DataService dataService, Server.Services.InfinityApi.InfinityApiService apiService, CommandPipelineService commandPipelineService, Server.Services.Security.SecurityService securityService)
        {
            this.dataService = dataService;
            this.apiService = apiService;
            this.commandPipelineService = commandPipelineService;
            this.securityService = securityService;
            CommandString = CommandStrings.GpiFixedFunction;
        }

        [Infinity.Shared.Dtos.Attributes.Ignore]
        public CommandStrings CommandString { get; }

        public async Task ProcessCommandAsync(ICommand command)
        {
            var id = command.Id;
            // SCENEID is read once for every operator, though only Remove and Query pass it on.
            var sceneId = command.GetParameter<string>("SCENEID");

            switch (command.CommandOperator)
            {
                case CommandOperators.Add:
                    await CommandProcessorHelpers.PerformAdd(dataService.Data.GpiFixedFunctions, command, commandPipelineService, dataService, securityService);
                    break;
                case CommandOperators.Update:
                    // The update helper is called synchronously, so nothing is awaited for this
                    // operator.
                    CommandProcessorHelpers.PerformUpdate(dataService.Data.GpiFixedFunctions, id, command);
                    break;
                case CommandOperators.Remove:
                    // Removal is scoped by sceneId, which is null when the command carries no
                    // SCENEID parameter.
                    await CommandProcessorHelpers.PerformRemove(dataService.Data.GpiFixedFunctions, id, sceneId, command, commandPipelineService, dataService, securityService);
                    break;
                case CommandOperators.Query:
                    await CommandProcessorHelpers.PerformQueryAsync<GpiFixedFunction>(dataService.Data.GpiFixedFunctions, id, sceneId, apiService, command.Origin);
                    break;
            }
        }
    }
}
