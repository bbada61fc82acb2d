namespace Infinity.Server.Services.Lwrp.LwrpLineProcessors
{
    /// <summary>
    /// Handles processing of IP lines from LWRP device communication.
    /// </summary>
    public class LwrpIpLineProcessor
    {
        private readonly LwrpLineProcessor _lwrpLineProcessor;
        private const string ID_PARAMETER = "hostname";

        /// <summary>
        /// Initializes a new instance of the LwrpIpLineProcessor class.
        /// </summary>
        /// <param name="lwrpLineProcessor"></param>
        public LwrpIpLineProcessor(LwrpLineProcessor lwrpLineProcessor)
        {
            _lwrpLineProcessor = lwrpLineProcessor;
        }

        /// <summary>
        /// Handles processing of IP lines from LWRP device communication.
        /// </summary>
        public async Task HandleIpCommandAsync(Dictionary<string, string> command)
        {
            ArgumentNullException.ThrowIfNull(command);

            var hasHostname = command.TryGetValue(ID_PARAMETER, out var hostname);

            // The hostname is adopted only while no DeviceId is set, so a later hostname never
            // replaces an existing id.
            if (hasHostname && string.IsNullOrEmpty(_lwrpLineProcessor.DeviceId))
            {
                var id = hostname;
                _lwrpLineProcessor.DeviceId = id;
            }

            // This runs on every IP line once an id exists, not just the first time. With no
            // hostname and no prior id, nothing happens.
            if (!string.IsNullOrEmpty(_lwrpLineProcessor.DeviceId))
            {
                await _lwrpLineProcessor.DeviceIdentified();
            }
        }
    }
}
