/*
 * Turns one parsed DST line from a device into a command on the command pipeline. HandleDstCommand
 * reads the destination index via KeyAt and takes the NAME, RTPE, ADDR and RTPP values. It
 * requires the reporting hostname to match an authorised node, an intercom with no SceneId, or an
 * expansion panel, and it drops empty names and names with the renderer prefix.
 * AddUpdateDestination then looks up the stored destination for that hostname and index with no
 * SceneId and enqueues either an AddUpdate or an Add, without touching the data directly.
 */
using Infinity.Server.Services.CommandPipeline;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Infinity.Server.Services.Lwrp.LwrpLineProcessors
{
    public class LwrpDstProcessor
    {

        private CommandPipelineService commandPipelineService;
        private LwrpLineProcessor lwrpLineProcessor;
        private DataService dataService;

        // Dst parameters
        private const int INDEX_PARAMETER = 1;
        private const string NAME_PARAMETER = "NAME";
        private const string ENABLED_PARAMETER = "RTPE";
        private const string MULTICAST_ADDRESS_PARAMETER = "ADDR";
        private const string BIT_RATE_PARAMETER = "RTPP";
        public LwrpDstProcessor(CommandPipelineService commandPipelineService, LwrpLineProcessor lwrpLineProcessor, DataService dataService)
        {
            this.commandPipelineService = commandPipelineService;
            this.lwrpLineProcessor = lwrpLineProcessor;
            this.dataService = dataService;
        }

        /// <summary>
        /// Does nothing when valueChanged is false. Any exception is caught and only its message is
        /// written to the static Serilog logger.
        /// </summary>
        public void HandleDstCommand(Dictionary<string, string> command, bool valueChanged, string hostname)
        {
            ArgumentNullException.ThrowIfNull(command);

            if (valueChanged)
            {
                try
                {
                    string indexParameter = command.KeyAt(INDEX_PARAMETER);
                    // If the index does not parse, ok stays false and nothing is stored. An RTPP
                    // value that does not parse leaves bitRate at 0.
                    bool ok = int.TryParse(indexParameter, out int destinationIndex);
                    string name = command.Get(NAME_PARAMETER);
                    // Only the exact value "1" counts as enabled. A missing or different value
                    // gives false.
                    bool enabled = command.Get(ENABLED_PARAMETER) == "1";
                    string multicastAddress = command.Get(MULTICAST_ADDRESS_PARAMETER);
                    string bitRateString = command.Get(BIT_RATE_PARAMETER);
                    int.TryParse(bitRateString, out int bitRate);
                    // ToArray takes a snapshot of each collection before searching, and hostname
                    // is matched against the Id of all three kinds of device.
                    Node node = dataService.Data.Nodes.ToArray().FirstOrDefault(x => x.Id == hostname);
                    Intercom intercom = dataService.Data.Intercoms.ToArray().FirstOrDefault(x => x.Id == hostname && string.IsNullOrEmpty(x.SceneId));
                    ExpansionPanel expansionPanel = dataService.Data.ExpansionPanels.ToArray().FirstOrDefault(x => x.Id == hostname);


                    // At least one of the three lookups must have found a record that is not
                    // marked IsUnAuthorized.
                    if ((node != null && !node.IsUnAuthorized) || (intercom != null && !intercom.IsUnAuthorized) || (expansionPanel != null && !expansionPanel.IsUnAuthorized))
                    {

                        // Skips empty names and names that begin with the renderer prefix,
                        // ignoring case.
                        if (!(string.IsNullOrEmpty(name) || name.StartsWith(ApplicationConstants.GetRendererNamePrefix(), StringComparison.CurrentCultureIgnoreCase)))
                        {
                            if (ok)
                            {
                                AddUpdateDestination(destinationIndex, name, enabled, multicastAddress, bitRate, hostname);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error("DST lwrp command threw exception " + e.Message);
                }
            }
        }

        /// <summary>
        /// Builds a fresh Destination from the reported values. IsIntercom is copied from the line
        /// processor that parsed the line.
        /// </summary>
        public void AddUpdateDestination(
            int destinationIndex,
            string name,
            bool enabled,
            string multicastAddress,
            int bitRate,
            string hostname)
        {
            Destination destination = new Destination()
            {
                BitRate = bitRate,
                Enabled = enabled,
                MulticastAddress = multicastAddress,
                Name = name,
                Index = destinationIndex,
                Node = hostname,
                IsIntercom = lwrpLineProcessor.IsIntercom
            };

            var storedDestination = this.dataService.Data.Destinations.ToArray().FirstOrDefault(x => x.Node == hostname && x.Index == destinationIndex && string.IsNullOrEmpty(x.SceneId));

            if (storedDestination != null)
            {
                // SapEnabled is not part of a DST line, so it is carried over from the stored
                // record.
                destination.SapEnabled = storedDestination.SapEnabled;
                // An update is queued only when Enabled, Channel or Name differ. A change that is
                // only in ADDR or RTPP queues nothing.
                if (storedDestination.Enabled != destination.Enabled || storedDestination.Channel != destination.Channel || storedDestination.Name != destination.Name)
                {
                    commandPipelineService.EnqueueCommand(
                       ApiCommand
                       .Create()
                       .Destination(storedDestination.Id)
                       .AddUpdate(destination),
                        this);
                }
            }
            else
            {
                // A destination not seen before gets a new id from Data.GenerateId and is queued
                // as an Add.
                string id = Data.GenerateId();

                commandPipelineService.EnqueueCommand(
                   ApiCommand
                   .Create()
                   .Destination(id)
                   .Add(destination),
                    this);
            }
        }
    }
}
