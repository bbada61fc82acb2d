/*
 * Handles a parsed LWRP "SET" reply. It stores the reply's ID and LABEL values as the device id
 * and label on the shared line processor. It then puts an LWRP update command on the command
 * pipeline, built from the line processor's IP address and LWRP port. No command is queued while
 * the line processor has no IP address.
 */
using Infinity.Server.Services.CommandPipeline;
using Infinity.Shared;
using Infinity.Shared.Helpers;

namespace Infinity.Server.Services.Lwrp.LwrpLineProcessors
{
    public class LwrpSetLineProcessor
    {
        #region constructor

        public LwrpSetLineProcessor(LwrpLineProcessor lwrpLineProcessor, CommandPipelineService commandPipelineService) 
        {
            _lineProcessor = lwrpLineProcessor;
            _commandPipelineService = commandPipelineService;
        }

        #endregion constructor

        #region the "set" command

        /// <summary>
        /// The dictionary holds the parameters of one parsed SET line, and a null dictionary throws
        /// before any state changes.
        /// </summary>
        public void HandleSetmmandAsync(Dictionary<string, string> command)
        {
            ArgumentNullException.ThrowIfNull(command, nameof(command));

            string id = DictionaryHelpers.Get(command, ID_PARAMETER);
            string name = DictionaryHelpers.Get(command, NAME_PARAMETER);

            // These are written onto the line processor that this handler shares with the other
            // line-processor classes.
            _lineProcessor.DeviceId = id;
            _lineProcessor.DeviceIdLabel = name;

            RaiseUpdateCommand();
        }

        /// <summary>
        /// Raise the "update LWRP" command up to the aggregate layer
        /// </summary>
        private void RaiseUpdateCommand()
        {
            string ip = _lineProcessor.IPAddress?.ToString();
            int port = _lineProcessor.LwrpPort;

            if (!string.IsNullOrEmpty(ip))
            {
                // The command is built from a new ApiCommand, narrowed to this LWRP ip and port
                // and marked as an update, and this processor is passed as the sender.
                _commandPipelineService.EnqueueCommand(ApiCommandHelpers.Update(ApiCommandHelpers.Lwrp(ApiCommand.Create(), ip, port)), this);
            }
        }

        #endregion the "set" command

        #region accessors and private variables

        private const string ID_PARAMETER = "ID";
        private const string NAME_PARAMETER = "LABEL";

        private LwrpLineProcessor _lineProcessor;
        private CommandPipelineService _commandPipelineService;

        #endregion accessors and private variables
    }
}
