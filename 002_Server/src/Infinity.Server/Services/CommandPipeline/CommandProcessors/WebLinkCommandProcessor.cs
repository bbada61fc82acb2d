using System.Threading.Tasks;

using Infinity.Server.Services.InfinityApi;
using Infinity.Server.Services.Security;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Dtos.Attributes;
using Infinity.Shared.Helpers;

namespace Infinity.Server.Services.CommandPipeline.CommandProcessors
{
    /// <summary>
    /// Represents a processor for handling commands related to web links.
    /// </summary>
    /// <remarks>
    /// Implements <see cref="ICommandProcessor"/>.
    /// </remarks>
    public class WebLinkCommandProcessor : ICommandProcessor
    {
        private DataService dataService;
        private InfinityApiService apiService;
        private CommandPipelineService commandPipelineService;
        private SecurityService securityService;

        public WebLinkCommandProcessor(DataService dataService, InfinityApiService apiService, CommandPipelineService commandPipelineService, SecurityService securityService)
        {
            this.dataService = dataService;
            this.apiService = apiService;
            this.commandPipelineService = commandPipelineService;
            this.securityService = securityService;
            // Set once at construction; the getter-only property cannot change afterwards.
            CommandString = CommandStrings.WebLink;
        }

        /// <summary>
        /// Commands string for this processor to handle, i.e. "VirtualPort", "Assignments", "User"
        /// </summary>
        [Ignore]
        public CommandStrings CommandString { get; }

        /// <summary>
        /// Processes a specified command, performing operations such as adding, updating, removing,
        /// querying, or activating web link based on the command's operator type.
        /// </summary>
        /// <param name="command">The command to be processed. This command contains the operation details,
        /// such as the command operator type and parameters, which determine the specific action to be taken.</param>
        public async Task ProcessCommandAsync(ICommand command)
        {
            // Update, Remove, Query and Activate use this id; Add passes the whole command
            // instead.
            var id = command.Id;

            // Operators with no case here, including any added later, fall through without error,
            // so such commands are silently ignored.
            switch (command.CommandOperator)
            {
                case CommandOperators.Add:
                    await CommandProcessorHelpers.PerformAdd(dataService.Data.WebLinks, command, commandPipelineService, dataService, securityService);
                    break;

                case CommandOperators.Update:
                    CommandProcessorHelpers.PerformUpdate(dataService.Data.WebLinks, id, command);
                    break;

                case CommandOperators.Remove:
                    // No scene id is passed for web links, the same as in Query below.
                    await CommandProcessorHelpers.PerformRemove(dataService.Data.WebLinks, id, null, command, commandPipelineService, dataService, securityService);
                    break;

                case CommandOperators.Query:
                    // Query results are directed to the command's origin.
                    await CommandProcessorHelpers.PerformQueryAsync(dataService.Data.WebLinks, id, sceneId: null, apiService, command.Origin);
                    break;

                // Activate takes the same synchronous update path as Update, keyed by the command
                // id, with no separate activation step.
                case CommandOperators.Activate:
                    CommandProcessorHelpers.PerformUpdate(dataService.Data.WebLinks, id, command);
                    break;
            }
        }
    }
}
