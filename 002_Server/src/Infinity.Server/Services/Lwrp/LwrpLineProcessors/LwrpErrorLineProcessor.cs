using Infinity.Server.Services.CommandPipeline;
using Infinity.Shared;
using Infinity.Shared.Helpers;

namespace Infinity.Server.Services.Lwrp.LwrpLineProcessors
{
    /// <summary>
    /// Handles error commands from LWRP devices and updates device status accordingly.
    /// </summary>
    public class LwrpErrorLineProcessor
    {
        private readonly LwrpLineProcessor _lwrpLineProcessor;
        private readonly CommandPipelineService _commandPipelineService;
        private readonly ILogger _log;


        /// <summary>
        /// Initializes a new instance of the LwrpErrorLineProcessor class.
        /// </summary>
        /// <param name="lwrpLineProcessor"></param>
        /// <param name="commandPipelineService"></param>
        /// <param name="log"></param>
        public LwrpErrorLineProcessor(LwrpLineProcessor lwrpLineProcessor, CommandPipelineService commandPipelineService, ILogger log)
        {
            _lwrpLineProcessor = lwrpLineProcessor;
            _commandPipelineService = commandPipelineService;
            _log = log;
        }


        /// <summary>
        /// Handles error commands from LWRP devices and updates device status accordingly.
        /// </summary>
        public void HandleErrormmandAsync(Dictionary<string, string> command, string textCommand)
        {
            ArgumentNullException.ThrowIfNull(command);

            // Intercom connections skip the status update. For every other device, any error line
            // marks it as unauthorized, whatever the error text says.
            if (!_lwrpLineProcessor.IsIntercom)
            {
                // The update is queued through the command pipeline rather than applied here, with
                // this processor passed as the sender.
                _commandPipelineService.EnqueueCommand(ApiCommand.Create()
                    .Node(_lwrpLineProcessor.DeviceId)
                    .Update()
                    .AddParameter("IsUnAuthorized", true), this);
            }

            // The raw error line is logged for every connection, intercom or not.
            _log.LogError("LWRP error recieved from {ip}: {error}", _lwrpLineProcessor.IPAddress, textCommand);
        }
    }
}
