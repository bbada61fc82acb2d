/*
 * Turns parsed LWRP "SRC" lines into add or update commands for sources. HandleSrcCommand acts
 * only when the line's value has changed and the hostname belongs to an authorized node, intercom
 * or expansion panel. The name must also be non-empty and must not start with the renderer prefix,
 * and the index must parse. AddUpdateSource finds the existing source for that host and index that
 * has no scene id. It builds a replacement that keeps the existing vox, Meta and SDP values. It
 * then queues an AddUpdate with a reason string, an Add under a new id, or nothing when the
 * compared fields match. Exceptions in the handler are logged and not rethrown.
 */
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Serilog;
using System.Net;
using Infinity.Server.Services.CommandPipeline;

namespace Infinity.Server.Services.Lwrp.LwrpLineProcessors
{
    public class LwrpSrcLineProcessor
    {
        #region construction

        public LwrpSrcLineProcessor(CommandPipelineService commandPipelineService, LwrpLineProcessor lwrpLineProcessor, DataService dataService)
        {
            _commandPipelineService = commandPipelineService;
            _lineProcessor = lwrpLineProcessor;
            _dataService = dataService;
        }

        #endregion construction
        #region SRC command

        /// <summary>
        /// When valueChanged is false the line is ignored entirely, so repeated identical SRC lines
        /// cause no commands.
        /// </summary>
        public void HandleSrcCommand(Dictionary<string, string> command, bool valueChanged, string hostname)
        {
            ArgumentNullException.ThrowIfNull(command, nameof(command));

            if (valueChanged)
            {
                try
                {
                    // The index is taken from the key at position INDEX_PARAMETER (1), not from a
                    // named value. If it does not parse, success is false and no source is added
                    // or updated.
                    string sRCIndex = DictionaryHelpers.KeyAt(command, INDEX_PARAMETER);
                    bool success = int.TryParse(sRCIndex, out int index);

                    string psnm = DictionaryHelpers.Get(command, NAME_PARAMETER);
                    // Enabled is true only when RTPE is exactly "1", and any other value gives
                    // false.
                    bool enabled = (DictionaryHelpers.Get(command, ENABLED_PARAMETER) == "1");
                    string multicastAddress = DictionaryHelpers.Get(command, MULTICAST_ADDRESS_PARAMETER);
                    string sBitRate = DictionaryHelpers.Get(command, BIT_RATE_PARAMETER);
                    // A bit rate that fails to parse leaves bitRate at 0, and that 0 is still
                    // passed on.
                    int.TryParse(sBitRate, out int bitRate);

                    Node node = _dataService.Data.Nodes.GetNode(hostname);
                    Intercom intercom = _dataService.Data.Intercoms.GetIntercom(hostname, null);
                    ExpansionPanel expansionPanel = _dataService.Data.ExpansionPanels.GetExpansionPanel(hostname);

                    // It is enough for any one of the three device kinds under this hostname to
                    // exist and not be unauthorized.
                    if ((node != null && !node.IsUnAuthorized) || (intercom != null && !intercom.IsUnAuthorized) || (expansionPanel != null && !expansionPanel.IsUnAuthorized))
                    {
                        if (!string.IsNullOrEmpty(psnm))
                        {
                            // Names that start with the renderer prefix are skipped, and the match
                            // ignores case.
                            if (!psnm.StartsWith(ApplicationConstants.GetRendererNamePrefix(), StringComparison.CurrentCultureIgnoreCase))
                            {
                                if (success)
                                {
                                    AddUpdateSource(index, psnm, enabled, multicastAddress, bitRate, hostname);
                                }
                            }
                        }
                        
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"SRC lwrp command threw exception {ex.Message}");
                }
            }
        }


        public void AddUpdateSource(int sourceIndex, string name, bool enabled, string multicastAddress, int bitRate, string hostname)
        {
            // The match needs the same host, the same index and an empty SceneId, so sources that
            // carry a scene id are never chosen here. ToArray searches a snapshot of the
            // collection.
            Source existing = _dataService.Data.Sources.ToArray().FirstOrDefault(x => x.Node == hostname && x.Index == sourceIndex && string.IsNullOrEmpty(x.SceneId));

            // Channel is null when the multicast address is not a valid IP. For a brand-new
            // source, VoxDelay, VoxThreshold, Meta and SDP are null and the three vox booleans are
            // false.
            Source source = new()
            {
                BitRate = bitRate,
                Enabled = enabled,
                MulticastAddress = multicastAddress,
                Channel = IPAddress.TryParse(multicastAddress, out var ip) ? ip.ToLivewireChannel() : null,
                Name = name,
                Index = sourceIndex,
                Node = hostname,
                IsIntercom = _lineProcessor.IsIntercom,
                VoxDelay = existing?.VoxDelay,
                VoxGating = existing != null ? existing.VoxGating : false,
                VoxIndicaton = existing != null ? existing.VoxIndicaton : false,
                VoxOn = existing != null ? existing.VoxOn : false,
                VoxThreshold = existing?.VoxThreshold,
                Meta = existing?.Meta,
                SDP = existing?.SDP
            };

            if (existing != null)
            {
                // Only BitRate, Enabled, Channel and Name are compared. A difference only in
                // MulticastAddress or IsIntercom returns here without queuing anything.
                if (existing.BitRate == source.BitRate && existing.Enabled == source.Enabled && (existing.Channel == source.Channel && existing.Name == source.Name))
                {
                    return;
                }

                // Each changed field adds one entry, and the entries are joined with ";". For
                // example, bit rate 64 to 128 and enabled true to false give "BitRate
                // 64->128;Enabled True->False".
                List<string> reasons = [];

                if (existing.BitRate != source.BitRate)
                {
                    reasons.Add($"BitRate {existing.BitRate}->{source.BitRate}");
                }

                if (existing.Enabled != source.Enabled)
                {
                    reasons.Add($"Enabled {existing.Enabled}->{source.Enabled}");
                }

                if (existing.Name != source.Name)
                {
                    reasons.Add($"Name '{existing.Name}'->'{source.Name}'");
                }

                if (existing.Channel != source.Channel)
                {
                    reasons.Add($"Channel '{existing.Channel}'->'{source.Channel}'");
                }

                string strReasons = string.Join(";", reasons);

                // The update is addressed to the existing source's Id and carries the joined
                // changes as its "Reason" parameter.
                _commandPipelineService.EnqueueCommand(ApiCommandHelpers.AddParameter(ApiCommandHelpers.AddUpdate(ApiCommandHelpers.Source(ApiCommand.Create(), existing.Id), source), "Reason", strReasons), this);

            }
            else
            {
                // A new source gets a freshly generated id because there is no existing record to
                // reuse.
                string newId = Data.GenerateId();

                _commandPipelineService.EnqueueCommand(ApiCommandHelpers.Add(ApiCommandHelpers.Source(ApiCommand.Create(), newId), source), this);
            }




        }

        #endregion SRC command

        #region private variables

        /// <summary>
        /// This is a key position used with KeyAt, not a parameter name.
        /// </summary>
        private const int INDEX_PARAMETER = 1;
        private const string NAME_PARAMETER = "PSNM";
        private const string ENABLED_PARAMETER = "RTPE";
        private const string MULTICAST_ADDRESS_PARAMETER = "RTPA";
        private const string BIT_RATE_PARAMETER = "RTPP";

        private DataService _dataService;
        private CommandPipelineService _commandPipelineService;
        private LwrpLineProcessor _lineProcessor;

        #endregion private variables
    }
}
