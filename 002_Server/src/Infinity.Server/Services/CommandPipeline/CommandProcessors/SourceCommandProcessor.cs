using Infinity.Server.Services.InfinityApi;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using System.Linq;
using System.Threading.Tasks;

namespace Infinity.Server.Services.CommandPipeline.CommandProcessors
{
    /// <summary>
    /// Processes commands related to source management.
    /// </summary>
    public class SourceCommandProcessor : ICommandProcessor
    {
        private DataService _dataService;
        private InfinityApiService _apiService;
        private CommandPipelineService _commandPipelineService;
        private Security.SecurityService _securityService;

        public SourceCommandProcessor(DataService dataService, InfinityApiService apiService, CommandPipelineService commandPipelineService, Security.SecurityService securityService)
        {
            _dataService = dataService;
            _apiService = apiService;
            _commandPipelineService = commandPipelineService;
            _securityService = securityService;

            // Fixed to CommandStrings.Source for every instance.
            CommandString = CommandStrings.Source;
        }

        /// <inheritdoc/>
        [Shared.Dtos.Attributes.Ignore]
        public CommandStrings CommandString { get; }

        /// <inheritdoc/>
        public async Task ProcessCommandAsync(ICommand command)
        {
            // id and sceneId are read once and shared by all branches. Remove and Query pass the
            // scene id on as read.
            string id = command.Id;
            string sceneId = command.GetParameter<string>("SCENEID");

            switch (command.CommandOperator)
            {
                case CommandOperators.Add:
                    {
                        await PerformAddAsync(command);
                        break;
                    }
                case CommandOperators.Update:
                    {
                        // When nothing differs from the stored source, a scene-scoped command is
                        // still applied, but LWRP is only contacted for a real change.
                        if (HasSourceChanged(command))
                        {
                            CommandProcessorHelpers.PerformUpdate(_dataService.Data.Sources, id, command);

                            // A change that arrived from the LWRP source-line processor is stored
                            // but not sent back to LWRP, so a value read from a device is not
                            // pushed straight back to it.
                            if (command.Origin != "LwrpSrcLineProcessor") // Ignore if server processor
                            {
                                await UpdateLWRPAsync(command);   // Call UpdateLWRP if the source has changed
                            }
                        }
                        else if (!string.IsNullOrEmpty(sceneId))
                        {
                            CommandProcessorHelpers.PerformUpdate(_dataService.Data.Sources, id, command);
                        }

                        break;
                    }
                case CommandOperators.Remove:
                    {
                        await HandleRemoveAsync(id, sceneId, command);
                        break;
                    }
                case CommandOperators.Query:
                    {
                        await CommandProcessorHelpers.PerformQueryAsync(_dataService.Data.Sources, id, sceneId, _apiService, command.Origin);

                        break;
                    }
                case CommandOperators.AddUpdate:
                    {
                        await PerformAddUpdateAsync(command);
                        break;
                    }
            }
        }

        /// <summary>
        /// Handles the remove operation for a source.
        /// </summary>
        /// <param name="id">The ID of the source to remove.</param>
        /// <param name="sceneId">The scene ID associated with the source.</param>
        /// <param name="command">The command to process.</param>
        private async Task HandleRemoveAsync(string? id, string? sceneId, ICommand command)
        {
            // The source itself is removed first. Related records are then cleaned up using the
            // same id and scene id.
            await CommandProcessorHelpers.PerformRemove<Source>(_dataService.Data.Sources, id, sceneId, command, _commandPipelineService, _dataService, _securityService);

            // Remove any relational keys
            Key[] keys = _dataService.Data.Keys.Where(x => x.AssignmentId == id && x.SceneId == sceneId && x.Type == KeyTypes.Source)
                                                .ToArray();

            // Only keys of type Source that match both the id and the scene id are removed, so
            // keys in other scenes stay.
            if (keys != null && keys.Length > 0)
            {
                foreach (Key key in keys)
                {
                    await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Remove(ApiCommandHelpers.Key(ApiCommand.Create(), key.Id), sceneId!), this);
                }
            }

            // Groups, party lines, virtual ports and IFBs are matched by id alone, without the
            // scene, and only when the id is non-empty.
            if (!string.IsNullOrEmpty(id))
            {
                // Remove any relational groups
                var groups = _dataService.Data.Groups.Where(x => x.Sources != null && x.Sources.Contains(id));
                if (groups != null)
                {
                    foreach (var group in groups)
                    {
                        await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Release(ApiCommandHelpers.Group(ApiCommand.Create(), group.Id), "Source", id, sceneId), this);
                    }
                }

                // Remove any relational party lines
                var parties = _dataService.Data.PartyLines.Where(x => x.Sources != null && x.Sources.Contains(id));
                if (parties != null)
                {
                    foreach (var party in parties)
                    {
                        await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Release(ApiCommandHelpers.PartyLine(ApiCommand.Create(), party.Id), "Source", id, sceneId), this);
                    }
                }

                // Remove any relational virtual ports
                var ports = _dataService.Data.VirtualPorts.Where(x => x.Source == id);
                if (ports != null)
                {
                    foreach (var port in ports)
                    {
                        await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Release(ApiCommandHelpers.VirtualPort(ApiCommand.Create(), port.Id), "Source", id, sceneId), this);
                    }
                }

                // Remove any relational IFBs.
                var ifbs = _dataService.Data.Ifbs.Where(x => x.ProgramSource == id);
                if (ifbs != null)
                {
                    foreach (var ifb in ifbs)
                    {
                        await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Release(ApiCommandHelpers.Ifb(ApiCommand.Create(), ifb.Id), "ProgramSource", id, sceneId), this);
                    }
                }
                // IFBs that use the source as ReverseSource are released in a second pass, so an
                // IFB that uses it in both fields gets two releases.
                ifbs = _dataService.Data.Ifbs.Where(x => x.ReverseSource == id);
                if (ifbs != null)
                {
                    foreach (var ifb in ifbs)
                    {
                        await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Release(ApiCommandHelpers.Ifb(ApiCommand.Create(), ifb.Id), "ReverseSource", id, sceneId), this);
                    }
                }
            }
        }

        /// <summary>
        /// Checks if the source has changed based on command parameters.
        /// </summary>
        /// <param name="command">The command containing the source data.</param>
        /// <returns>True if the source has changed, otherwise false.</returns>
        private bool HasSourceChanged(ICommand command)
        {
            bool changed = false;

            if (command != null)
            {
                string? sourceId = command.Id;
                string? sceneId = command.GetParameter<string?>("SceneId");

                if (!string.IsNullOrEmpty(sourceId))
                {
                    var item = _dataService.Data.Sources.GetSource(sourceId, sceneId);
                    if (item != null)
                    {
                        string? name = command.GetParameter<string?>("Name");
                        int? channel = command.GetParameter<int>("Channel");
                        bool? voxOn = command.GetParameter<bool>("VoxOn");
                        string? lastSceneAction = command.GetParameter<string?>("LastSceneAction");
                        bool? voxIndicator = command.GetParameter<bool>("VoxIndicaton");
                        bool? voxGating = command.GetParameter<bool>("VoxGating");
                        string? multicastAddress = command.GetParameter<string?>("MulticastAddress");
                        int? voxThreshold = command.GetParameter<int>("VoxThreshold");
                        float? voxDelay = command.GetParameter<float>("VoxDelay");

                        // Reset 0 to Null
                        channel = (channel == 0) ? null : channel;

                        // Any single differing field counts as a change. Fields not listed here,
                        // such as Node and Index, never cause an LWRP push on their own.
                        if ((item.Name != name)
                            || (item.Channel != channel)
                            || (item.VoxOn != voxOn)
                            || (item.LastSceneAction != lastSceneAction)
                            || (item.VoxIndicaton != voxIndicator)
                            || (item.VoxGating != voxGating)
                            || (item.MulticastAddress != multicastAddress)
                            || (item.VoxThreshold != voxThreshold)
                            || (item.VoxDelay != voxDelay)
                            )
                        {
                            changed = true;
                        }
                    }
                }
            }

            return changed;
        }



        /// <summary>
        /// Performs an add-update operation for a source.
        /// </summary>
        /// <param name="command">The command to process.</param>
        private async Task PerformAddUpdateAsync(ICommand command)
        {
            string? node = command.GetParameter<string?>("Node");
            int? index = command.GetParameter<int>("Index");
            ApiCommand addUpdate = command.Clone<ApiCommand>();

            // A source is identified by its Node and Index pair. A match becomes an Update on the
            // stored id; otherwise an Add is issued with a newly generated id.
            Source? existingSource = _dataService.Data.Sources.FirstOrDefault(x => x.Node == node && x.Index == index);
            if (existingSource != null)
            {
                addUpdate.Id = existingSource.Id;
                addUpdate.CommandOperator = CommandOperators.Update;
            }
            else
            {
                addUpdate.Id = Shared.Dtos.Data.GenerateId();
                addUpdate.CommandOperator = CommandOperators.Add;
            }

            // This goes back through the pipeline with the original origin, so the Add or Update
            // branch runs with its usual checks, including the LWRP origin test.
            await _commandPipelineService.ExecuteCommandAsync(addUpdate, addUpdate.Origin);

            UpdateSourceKeys(command);
        }

        /// <summary>
        /// Performs an add operation for a source.
        /// </summary>
        /// <param name="command">The command to process.</param>
        private async Task PerformAddAsync(ICommand command)
        {
            // IsTemp marks a placeholder source. A later real add with the same channel or
            // multicast address takes over its vox settings and relationships.
            bool isTemp = command.GetParameter<bool>("IsTemp");

            if (isTemp)
            {
                await CreateTempSource(_dataService, _commandPipelineService, _securityService, command);
            }
            else
            {
                await CommandProcessorHelpers.PerformAdd(_dataService.Data.Sources, command, _commandPipelineService, _dataService, _securityService);
                // This runs after PerformAdd so that GetSource can find the new source. Only the
                // vox fields are copied; the temp source is left for
                // ScanForMatchingTempSourcesAsync to remove.
                MoveTempSourceVoxInformation(command);
                // This comes after the add so that the new source exists when relationships are
                // moved onto it. The returned temp id is not used here.
                await ScanForMatchingTempSourcesAsync(command);             // Search for temp sources that match the ChannelID or MulticastID
            }
        }

        private static async Task CreateTempSource(DataService dataService, CommandPipelineService commandPipelineService, Security.SecurityService securityService, ICommand command)
        {
            // If we are migrating then we don't need to create the temp source as this was copied from the server
            if (dataService.Data.IsMigrating != true)
            {
                int channel = command.GetParameter<int>("Channel");
                string name = command.GetParameter<string>("Name");

                // Check to see if there is already a temp source with the same name and channel.  There has been some cases where the temp sources are being created multiple times.
                var tempSource = dataService.Data.Sources.FirstOrDefault(x => x.Name == name && x.IsTemp == true && x.Channel == channel);

                if (tempSource == null)
                {
                    await CommandProcessorHelpers.PerformAdd(dataService.Data.Sources, command, commandPipelineService, dataService, securityService);
                }

            }
        }



        /// <summary>
        /// Moves vox information from a temporary source to the target source.
        /// </summary>
        /// <param name="command">The command containing the target source data.</param>
        private void MoveTempSourceVoxInformation(ICommand command)
        {
            string? targetSourceID = command.Id;
            int channel = command.GetParameter<int>("Channel");

            if (channel != 0 && !string.IsNullOrEmpty(targetSourceID))
            {

                // When several temp sources share a channel, which one is chosen depends on
                // MatchTempSourceByChannelOnly.
                Source? tempSource = _dataService.Data.Sources.MatchTempSourceByChannelOnly(channel); // Sources without a name are 'temp sources'

                if (tempSource != null)
                {
                    string? tempSourceId = tempSource.Id;

                    if (!string.IsNullOrEmpty(tempSourceId))
                    {
                        Source? targetSource = _dataService.Data.Sources.GetSource(targetSourceID);

                        if (targetSource != null)
                        {
                            targetSource.VoxDelay = tempSource.VoxDelay;
                            targetSource.VoxGating = tempSource.VoxGating;
                            targetSource.VoxIndicaton = tempSource.VoxIndicaton;
                            targetSource.VoxOn = tempSource.VoxOn;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Searches for temporary sources that match the specified channel or multicast address and updates relationships if a match is found.
        /// </summary>
        /// <remarks>This method checks for groups, IFBs, party lines, virtual ports, keys and intercoms that are tied to a temporary source
        /// that has the same multicast address or channel number. If a match is found, it updates the relationships from the temporary source to the matching real source and adds any information not found in the temporary source
        /// to the matching real source, then removes the temporary source from the system.</remarks>
        /// <param name="command">The command containing the new source information, including its ID, channel number, and multicast address.</param>
        /// <returns>The ID of the temporary source that was replaced by the new source, or <see langword="null"/> if no matching temporary source was found.</returns>
        private async Task<string?> ScanForMatchingTempSourcesAsync(ICommand command)
        {
            string? newSourceID = command.Id;
            int channel = command.GetParameter<int>("Channel");
            string multicastAddress = command.GetParameter<string>("MulticastAddress");


            // A channel or a multicast address is required; with neither, no temp source is looked
            // up and null is returned.
            if (channel != 0 || !string.IsNullOrEmpty(multicastAddress))
            {
                // Try to match the temp source by channel first
                Source? matchingSource = _dataService.Data.Sources.MatchTempSourceByChannelOnly(channel);

                // If the channel was 0 or if the match was not found, try to match by multicast address only
                // because the ChannelID might not be set yet
                matchingSource ??= _dataService.Data.Sources.MatchTempSourceByMulticastAddressOnly(multicastAddress);

                if (matchingSource != null)
                {
                    string? tempID = matchingSource.Id;

                    // Both ids must be non-empty. Otherwise nothing is moved and null is returned,
                    // even though a temp source matched.
                    if (!string.IsNullOrEmpty(tempID) && !string.IsNullOrEmpty(newSourceID))
                    {
                        // Update any Groups that are tied to the temp source
                        await UpdateGroupsUsingTempSourceAsync(tempID, newSourceID);

                        // Update any IFBs that are tied to the temp source
                        await UpdateIfbsUsingTempSourceAsync(tempID, newSourceID);

                        // Update any PartyLines that are tied to the temp source
                        await UpdatePartyLinesUsingTempSourceAsync(tempID, newSourceID);

                        // Update any VirtualPorts that are tied to the temp source
                        await UpdateVirtualPortsUsingTempSourceAsync(tempID, newSourceID);

                        // Update any Keys that are tied to the temp source
                        await UpdateKeysUsingTempSourceAsync(tempID, newSourceID);

                        // Update any Intercoms that have the temp source selected as the program source
                        await UpdateProgramSourceUsingTempSourceAsync(tempID, newSourceID);

                        // Add any information not found in the temp source to the matching source
                        UpdateVOXUsingTempSourceAsync(newSourceID, matchingSource);

                        // Remove the Temp Source
                        await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Remove(ApiCommandHelpers.Source(ApiCommand.Create(), tempID)), this);

                        return tempID;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Copies the four vox fields from the temp source onto the real one. Nothing happens if
        /// the real id is empty or unknown.
        /// </summary>
        private void UpdateVOXUsingTempSourceAsync(string realID, Source tempSource)
        {
            if (!string.IsNullOrEmpty(realID))
            {
                Source? realSource = _dataService.Data.Sources.GetSource(realID);

                if (realSource != null)
                {
                    realSource.VoxOn = tempSource.VoxOn;
                    realSource.VoxDelay = tempSource.VoxDelay;
                    realSource.VoxGating = tempSource.VoxGating;
                    realSource.VoxIndicaton = tempSource.VoxIndicaton;
                }
            }
        }


        private async Task UpdateProgramSourceUsingTempSourceAsync(string tempID, string realID)
        {
            // Intercoms are re-pointed with an Update of ProgramSource, not with the Release/Adopt
            // pair used for groups, IFBs, party lines and ports.
            foreach (Intercom intercom in _dataService.Data.Intercoms)
            {
                if (!string.IsNullOrEmpty(intercom.ProgramSource) && intercom.ProgramSource == tempID)
                {
                    // If the real source cannot be found, the intercom keeps pointing at the temp
                    // id.
                    Source? source = _dataService.Data.Sources.GetSource(realID);

                    if (source != null)
                    {
                        await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.AddParameter(ApiCommandHelpers.Update(ApiCommandHelpers.Intercom(ApiCommand.Create(), intercom.Id)), "ProgramSource", realID), this);
                    }
                }
            }
        }

        private async Task UpdateKeysUsingTempSourceAsync(string tempID, string realID)
        {
            // This loops over a copy because the Remove and Add key commands issued inside the
            // loop may change Keys.
            foreach (Key key in _dataService.Data.Keys.ToArray())
            {
                if (key.Type == KeyTypes.Source && key.AssignmentId == tempID)
                {
                    Source? source = _dataService.Data.Sources.GetSource(realID);

                    if (source != null)
                    {
                        // The key is removed, re-pointed and then re-added under the same Id. The
                        // Add carries the key object itself, so it holds the new AssignmentId.
                        await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Remove(ApiCommandHelpers.Key(ApiCommand.Create(), key.Id)), this);
                        key.AssignmentId = realID;
                        await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Add(ApiCommandHelpers.Key(ApiCommand.Create(), key.Id), key), this);
                    }
                }
            }
        }

        private async Task UpdateGroupsUsingTempSourceAsync(string tempID, string realID)
        {
            foreach (Group group in _dataService.Data.Groups)
            {
                if (group.Sources != null && group.Sources.Count > 0 && group.Sources.Contains(tempID))
                {

                    // The temp source is released from the group before the real source is
                    // adopted, so the group never lists both.
                    await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.AddParameter(ApiCommandHelpers.Release(ApiCommandHelpers.Group(ApiCommand.Create(), group.Id)), "Source", tempID), this);
                    await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.AddParameter(ApiCommandHelpers.Adopt(ApiCommandHelpers.Group(ApiCommand.Create(), group.Id)), "Source", realID), this);

                }
            }
        }

        private async Task UpdateIfbsUsingTempSourceAsync(string tempID, string realID)
        {
            foreach (Ifb ifb in _dataService.Data.Ifbs)
            {
                // ProgramSource and ReverseSource are checked separately, so an IFB that uses the
                // temp source for both gets both moved.
                if (ifb.ProgramSource != null && ifb.ProgramSource == tempID)
                {
                    await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.AddParameter(ApiCommandHelpers.Release(ApiCommandHelpers.Ifb(ApiCommand.Create(), ifb.Id)), "ProgramSource", tempID), this);
                    await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.AddParameter(ApiCommandHelpers.Adopt(ApiCommandHelpers.Ifb(ApiCommand.Create(), ifb.Id)), "ProgramSource", realID), this);
                }

                if (ifb.ReverseSource != null && ifb.ReverseSource == tempID)
                {
                    await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.AddParameter(ApiCommandHelpers.Release(ApiCommandHelpers.Ifb(ApiCommand.Create(), ifb.Id)), "ReverseSource", tempID), this);
                    await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.AddParameter(ApiCommandHelpers.Adopt(ApiCommandHelpers.Ifb(ApiCommand.Create(), ifb.Id)), "ReverseSource", realID), this);
                }
            }
        }

        private async Task UpdateVirtualPortsUsingTempSourceAsync(string tempID, string realID)
        {
            foreach (VirtualPort virtualPort in _dataService.Data.VirtualPorts)
            {
                if (virtualPort.Source != null && virtualPort.Source == tempID)
                {
                    await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.AddParameter(ApiCommandHelpers.Release(ApiCommandHelpers.VirtualPort(ApiCommand.Create(), virtualPort.Id)), "Source", tempID), this);
                    await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.AddParameter(ApiCommandHelpers.Adopt(ApiCommandHelpers.VirtualPort(ApiCommand.Create(), virtualPort.Id)), "Source", realID), this);

                }
            }
        }

        private async Task UpdatePartyLinesUsingTempSourceAsync(string tempID, string realID)
        {
            foreach (PartyLine party in _dataService.Data.PartyLines)
            {
                if (party.Sources != null && party.Sources.Count > 0 && party.Sources.Contains(tempID))
                {

                    await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.AddParameter(ApiCommandHelpers.Release(ApiCommandHelpers.PartyLine(ApiCommand.Create(), party.Id)), "Source", tempID), this);
                    await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.AddParameter(ApiCommandHelpers.Adopt(ApiCommandHelpers.PartyLine(ApiCommand.Create(), party.Id)), "Source", realID), this);

                }
            }
        }


        /// <summary>
        /// Updates source keys based on the command.
        /// </summary>
        /// <param name="command">The command containing key updates.</param>
        private void UpdateSourceKeys(ICommand command)
        {
            // Every Source key assigned to the command's Id takes the command's Name as its label,
            // null included.
            foreach (Key key in _dataService.Data.Keys)
            {
                if (key.Type == KeyTypes.Source && key.AssignmentId == command.Id)
                {
                    key.Label = command.GetParameter<string>("Name");
                }
            }
        }


        /// <summary>
        /// Updates LWRP configuration based on the command.
        /// </summary>
        /// <param name="command">The command containing LWRP updates.</param>
        private async Task UpdateLWRPAsync(ICommand? command)
        {
            // Scene-scoped commands never reach LWRP; only the live source configuration is
            // pushed.
            if (command != null && !command.ContainsScene() && !string.IsNullOrEmpty(command.Id))
            {
                string id = command.Id;
                if (!string.IsNullOrEmpty(id))
                {
                    Source? source = _dataService.Data.Sources.GetSource(id);
                    if (source != null)
                    {
                        string? node = source.Node;

                        if (!string.IsNullOrEmpty(node))
                        {
                            string? nodeIp = null;
                            int? nodePort = null;

                            // An intercom source finds its address through the intercom whose id
                            // equals the source's Node; any other source uses the node. Without an
                            // IP address nothing is sent.
                            if (source.IsIntercom)  // If we are an intercom, then update the LWRP for this intercom
                            {
                                var intercom = _dataService.Data.Intercoms.GetIntercom(node);
                                if (intercom != null && !string.IsNullOrEmpty(intercom.IpAddress))
                                {
                                    nodeIp = intercom.IpAddress;
                                    nodePort = intercom.LwrpPort;
                                }
                            }
                            else
                            {
                                var n = _dataService.Data.Nodes.GetNode(node);
                                if (n != null && !string.IsNullOrEmpty(n.IpAddress))
                                {
                                    nodeIp = n.IpAddress;
                                    nodePort = n.LwrpPort;
                                }
                            }

                            if (!string.IsNullOrEmpty(nodeIp))
                            {
                                // nodePort may still be null when the intercom or node has no LWRP
                                // port.
                                await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Adopt(ApiCommandHelpers.Lwrp(ApiCommand.Create(), nodeIp, nodePort), "Source", id), this);
                            }
                        }
                    }
                }
            }
        }
    }
}
