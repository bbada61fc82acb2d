/*
 * Handles a parsed LWRP "VER" reply and records what it says on the shared line processor. It
 * stores whether the device is an intercom, its model, whether it reports any sources,
 * destinations, GPIs or GPOs, and its web API port. It then sends follow-up queries over the
 * connection: "SET" only for intercoms, then "IP" every time.
 */
using Infinity.Shared.Helpers;

namespace Infinity.Server.Services.Lwrp.LwrpLineProcessors
{
    public class LwrpVerLineProcessor
    {
        #region constructor

        public LwrpVerLineProcessor(LwrpLineProcessor lwrpLineProcessor, LwrpConnection lwrpConnection)
        {
            _lineProcessor = lwrpLineProcessor;
            _lwrpConnection = lwrpConnection;
            
        }

        #endregion constructor

        #region the "ver" command

        public async Task HandleVerCommandAsync(Dictionary<string, string> command)
        {
            ArgumentNullException.ThrowIfNull(command, nameof(command));

            string product = DictionaryHelpers.Get(command, PRODUCT_PARAMETER);
            string model = DictionaryHelpers.Get(command, MODEL_PARAMETER);

            // PRODUCT must equal INTERCOM_MARKER exactly, and a missing or empty PRODUCT counts as
            // not an intercom. The SRC handler reads this flag through the line processor when it
            // builds sources.
            bool isInterocm = !string.IsNullOrEmpty(product) && (product == INTERCOM_MARKER);

            // determine if we are an intercom
            _lineProcessor.IsIntercom = isInterocm;
            _lineProcessor.DeviceModel = model;

            // Each count changes its flag only when it parses. For example, NSRC=4 sets HasSRC to
            // true and NSRC=0 sets it to false. A value that does not parse leaves the previous
            // flag as it was.
            if(int.TryParse(DictionaryHelpers.Get(command, "NSRC"), out int num))
            {
                _lineProcessor.HasSRC = num > 0;
            }

            if (int.TryParse(DictionaryHelpers.Get(command, "NDST"), out num))
            {
                _lineProcessor.HasDST = num > 0;
            }

            if (int.TryParse(DictionaryHelpers.Get(command, "NGPI"), out num))
            {
                _lineProcessor.HasGPI = num > 0;
            }

            if (int.TryParse(DictionaryHelpers.Get(command, "NGPO"), out num))
            {
                _lineProcessor.HasGPO = num > 0;
            }

            if (int.TryParse(DictionaryHelpers.Get(command, "APID"), out num))
            {
                // The port is stored as reported, with no range check.
                _lineProcessor.WebApiPortNumber = num;
            }

            // Each send is awaited, so SET goes out before IP. Both go out only after every field
            // above has been recorded.
            if (isInterocm)
            {
                // an intercom answers the "SET" command with its device ID
                await _lwrpConnection.SendString("SET", false);
            }

            // if the device has a management interface, it will have the "IP" command to send it's IP for that interface
            await _lwrpConnection.SendString("IP", false);

             
        }

        #endregion the "ver" command

        #region private variables

        private const string INTERCOM_MARKER = "Telos Intercom";
        private const string PRODUCT_PARAMETER = "PRODUCT";
        private const string MODEL_PARAMETER = "model";

        private LwrpLineProcessor _lineProcessor;
        private LwrpConnection _lwrpConnection;
        #endregion private variables
    }
}
