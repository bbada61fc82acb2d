/*
 * Handles Docker server commands from the command pipeline by passing each operator straight to
 * the shared CommandProcessorHelpers, working on the DockerServers collection in DataService and
 * sending no follow-up commands of its own.
 */
using Infinity.Shared;
using Infinity.Shared.Dtos;
using System.Threading.Tasks;

namespace Infinity.Server.Services.CommandPipeline.CommandProcessors
{
    public class DockerCommandProcessor : ICommandProcessor
    {
        private DataService dataService;
        private CommandPipelineService commandPipelineService;
        private Services.Security.SecurityService securityService;
        private InfinityApi.InfinityApiService apiService;

        public DockerCommandProcessor(DataService dataService, 
            CommandPipelineService commandPipelineService, 
            Security.SecurityService securityService,
            InfinityApi.InfinityApiService apiService)
        {
            this.dataService = dataService;
            this.commandPipelineService = commandPipelineService;
            this.securityService = securityService;
            this.apiService = apiService;
        }

        public CommandStrings CommandString
        {
            get { return CommandStrings.Docker; }
        }

        /// <summary>
        /// The id and the SCENEID parameter are read once and used by update, remove and query, and
        /// any operator not listed is ignored.
        /// </summary>
        public async Task ProcessCommandAsync(ICommand command)
        {
            var id = command.Id;
            var sceneId = command.GetParameter<string>("SCENEID");

            switch (command.CommandOperator)
            {
                case CommandOperators.Add:
                    await CommandProcessorHelpers.PerformAdd<DockerServer>(dataService.Data.DockerServers, command, commandPipelineService, dataService, securityService);
                    break;

                case CommandOperators.Update:
                    // Update runs synchronously and is not awaited, unlike the other branches.
                    CommandProcessorHelpers.PerformUpdate<DockerServer>(dataService.Data.DockerServers, id, command);
                    break;

                case CommandOperators.Remove:
                    await CommandProcessorHelpers.PerformRemove<DockerServer>(dataService.Data.DockerServers, id, sceneId, command, commandPipelineService, dataService, securityService);
                    break;

                case CommandOperators.Query:
                    await CommandProcessorHelpers.PerformQueryAsync<DockerServer>(dataService.Data.DockerServers, id, sceneId, apiService, command.Origin);
                    break;

                case CommandOperators.AddUpdate:
                    // AddUpdate is handled exactly like Add. Nothing looks for an existing server,
                    // so this path never becomes an update.
                    await CommandProcessorHelpers.PerformAdd<DockerServer>(dataService.Data.DockerServers, command, commandPipelineService, dataService, securityService);
                    break;
            }
        }
    }
}
