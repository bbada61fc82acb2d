/*
 * Turns a device's GPO report into a stored GPO port record. HandleGpoCommand reads the port
 * number and up to five pin letters from the positions of the command's keys, then checks that the
 * reporting host is a known, authorized node, live intercom or expansion panel. If it is, it
 * passes the pins to AddUpdateGpoPort. That method compares them with the live, scene-less port
 * for the same host and index, then enqueues an add-or-update, an add or nothing on the command
 * pipeline, so the data store is never written here directly.
 */
using Infinity.Server.Services.CommandPipeline;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;

namespace Infinity.Server.Services.Lwrp.LwrpLineProcessors
{
    /// <summary>
    /// Handles GPO commands from LWRP devices and updates GPO pin states accordingly.
    /// </summary>
    public class LwrpGpoProcessor
    {
        /// <summary>
        /// Receives the add and update commands, and each one is enqueued with this processor as
        /// its source.
        /// </summary>
        private readonly CommandPipelineService _commandPipelineService;
        /// <summary>
        /// Shared per-connection processor; only its IsIntercom flag is read here, and it tags each
        /// port record.
        /// </summary>
        private readonly LwrpLineProcessor _lwrpLineProcessor;
        /// <summary>
        /// Only read here: it supplies the nodes, intercoms, expansion panels and GPO ports used
        /// for lookups.
        /// </summary>
        private readonly DataService _dataService;

        /// <summary>
        /// Initializes a new instance of the LwrpGpoProcessor class.
        /// </summary>
        /// <param name="commandPipelineService"></param>
        /// <param name="lwrpLineProcessor"></param>
        /// <param name="dataService"></param>
        public LwrpGpoProcessor(CommandPipelineService commandPipelineService, LwrpLineProcessor lwrpLineProcessor, DataService dataService)
        {
            _commandPipelineService = commandPipelineService;
            _lwrpLineProcessor = lwrpLineProcessor;
            _dataService = dataService;
        }


        /// <summary>
        /// Handles GPO commands from LWRP devices and updates GPO pin states accordingly.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="valueChanged"></param>
        /// <param name="hostname"></param>
        public void HandleGpoCommand(Dictionary<string, string> command, bool valueChanged, string hostname)
        {
            ArgumentNullException.ThrowIfNull(command);

            // Nothing happens unless the caller reports a changed value.
            if (valueChanged && command.Keys != null)
            {
                // The port and pins come from key positions, not from the values: key 1 holds the
                // port number and key 2 the pin letters.
                var keys = command.Keys.ToArray();
                if (keys.Length < 2)
                    return;
                var index = keys[1];
                // A non-numeric index fails TryParse and leaves port at 0, so the record is
                // written for port 0.
                int.TryParse(index, out var port);
                // A missing third key gives an empty string, so all five pins become Unknown.
                var gpixValues = keys.Length > 2 ? keys[2] ?? "" : "";
                // Example: "HLh" yields High and Low, then Unknown for pin 3 because lowercase is
                // not matched, and Unknown for pins 4 and 5.
                var pin1 = GetGpoPinState(PinAt(gpixValues, 0));
                var pin2 = GetGpoPinState(PinAt(gpixValues, 1));
                var pin3 = GetGpoPinState(PinAt(gpixValues, 2));
                var pin4 = GetGpoPinState(PinAt(gpixValues, 3));
                var pin5 = GetGpoPinState(PinAt(gpixValues, 4));

                // Each lookup searches an array copy of its collection, and intercoms that belong
                // to a scene are skipped.
                var node = _dataService.Data.Nodes.ToArray().FirstOrDefault(x => x.Id == hostname);
                var intercom = _dataService.Data.Intercoms.ToArray().FirstOrDefault(x => x.Id == hostname && string.IsNullOrEmpty(x.SceneId));
                var ep = _dataService.Data.ExpansionPanels.ToArray().FirstOrDefault(x => x.Id == hostname);

                // The port is stored if any one of the three matches is authorized; a host that
                // matches none is ignored.
                if ((node != null && !node.IsUnAuthorized) ||
                    (intercom != null && !intercom.IsUnAuthorized) ||
                    (ep != null && !ep.IsUnAuthorized))
                    AddUpdateGpoPort(port, hostname, pin1, pin2, pin3, pin4, pin5);
            }
        }

        /// <summary>
        /// Converts a pin character to its GPO pin state.
        /// </summary>
        /// <param name="pin"></param>
        /// <returns></returns>
        private static char PinAt(string values, int position)
        {
            // '\0' stands for a missing letter and maps to Unknown.
            return position < values.Length ? values[position] : '\0';
        }

        private static GpoPinStates GetGpoPinState(char pin)
        {
            // Only uppercase 'H' and 'L' are recognized here; every other character, lowercase
            // included, gives Unknown.
            return pin switch
            {
                'H' => GpoPinStates.High,
                'L' => GpoPinStates.Low,
                _ => GpoPinStates.Unknown,
            };
        }

        /// <summary>
        /// Adds or updates a GPO port configuration.
        /// </summary>
        public void AddUpdateGpoPort(int index, string hostname, GpoPinStates pin1, GpoPinStates pin2, GpoPinStates pin3, GpoPinStates pin4, GpoPinStates pin5)
        {
            // Only the live port can match here, because copies saved in a scene carry a SceneId
            // and are skipped.
            var currentGpo = _dataService.Data.GpoPorts.ToArray().FirstOrDefault(x => x.Node == hostname && x.Index == index && string.IsNullOrEmpty(x.SceneId));
            if (currentGpo != null)
            {
                // When all five pins are unchanged, no command is enqueued.
                if (currentGpo.Pin1 == pin1 &&
                    currentGpo.Pin2 == pin2 &&
                    currentGpo.Pin3 == pin3 &&
                    currentGpo.Pin4 == pin4 &&
                    currentGpo.Pin5 == pin5)
                    return;

                // The existing record's Id is sent with an add-or-update command carrying the full
                // pin set.
                var port = new GpoPort { Index = index, Node = hostname, Pin1 = pin1, Pin2 = pin2, Pin3 = pin3, Pin4 = pin4, Pin5 = pin5, IsIntercom = _lwrpLineProcessor.IsIntercom };
                _commandPipelineService.EnqueueCommand(ApiCommand.Create().GpoPort(currentGpo.Id).AddUpdate(port), this);

            }
            else
            {
                // No live record exists yet for this host and index, so a new one is added.
                var port = new GpoPort { Index = index, Node = hostname, Pin1 = pin1, Pin2 = pin2, Pin3 = pin3, Pin4 = pin4, Pin5 = pin5, IsIntercom = _lwrpLineProcessor.IsIntercom };
                _commandPipelineService.EnqueueCommand(ApiCommand.Create().GpoPort().Add(port), this);
            }
        }
    }
}
