/*
 * Handles destination commands from the command pipeline, covering add, update, remove, query and
 * add-or-update on the destination list in DataService, and hands the basic list work to
 * CommandProcessorHelpers. Around that work it keeps dependent objects consistent by sending more
 * pipeline commands with itself as origin. It releases a destination from groups, party lines,
 * virtual ports and IFBs when the destination is removed or its channel changes. It moves those
 * references from a temporary destination to a newly added one on the same channel, renames
 * renderers that use it, and sends an LWRP adopt to the hosting node or intercom. Add-or-update
 * requests are rewritten as a plain add or update and sent back through the pipeline.
 */
using Infinity.Server.Services.Environment;
using Infinity.Server.Services.InfinityApi;
using Infinity.Server.Services.Security;
using Infinity.Shared;
using Infinity.Shared.Dtos.Attributes;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using System.Linq;
using System.Threading.Tasks;

namespace Infinity.Server.Services.CommandPipeline.CommandProcessors
{
    public class DestinationCommandProcessor : ICommandProcessor
    {
        /// <summary>
        /// dataService holds the destination, CU, renderer, node and intercom collections that this
        /// class reads and changes, and commandPipelineService carries every follow-up command it
        /// issues.
        /// </summary>
        private readonly DataService dataService;
        private readonly InfinityApiService apiService;
        private readonly CommandPipelineService commandPipelineService;
        private readonly EnvironmentService environmentService;
        private readonly SecurityService securityService;

        /// <summary>
        /// Identifies the command string this processor handles, the destination command.
        /// </summary>
        [Ignore]
        public CommandStrings CommandString { get; } = CommandStrings.Destination;

        public DestinationCommandProcessor(DataService dataService, InfinityApiService apiService, 
            CommandPipelineService commandPipelineService, EnvironmentService environmentService,
            SecurityService securityService
            )
        {
            this.dataService = dataService;
            this.apiService = apiService;
            this.commandPipelineService = commandPipelineService;
            this.environmentService = environmentService;
            this.securityService = securityService;
        }

        /// <summary>
        /// Dispatches on the command operator, and any operator other than the five listed does
        /// nothing. The id and scene id read here go to the update, remove and query paths, while
        /// add and add-or-update read what they need from the command itself.
        /// </summary>
        public async Task ProcessCommandAsync(ICommand command)
        {
            var id = command.Id;
            var sceneId = command.GetParameter<string>("SCENEID");

            switch (command.CommandOperator)
            {
                case CommandOperators.Add:
                    await PerformAddAsync(command);
                    break;

                case CommandOperators.Update:
                    await PerformUpdate(command, id, sceneId);
                    break;

                case CommandOperators.Remove:
                    await HandleRemoveAsync(id, sceneId, command);
                    break;

                case CommandOperators.Query:
                    // Queries go straight to the shared helper together with the API service and
                    // the command's origin, with no destination-specific handling.
                    await CommandProcessorHelpers.PerformQueryAsync(dataService.Data.Destinations, id, sceneId, apiService, command.Origin);
                    break;
                
                case CommandOperators.AddUpdate:
                    await PerformAddUpdateAsync(command);
                    break;
            }
        }

        /// <summary>
        /// Removes the destination through the shared helper first. Then, when an id is given, it
        /// sends a Release of that destination to each group, party line, virtual port and IFB that
        /// still references it. Unlike the channel-change path, these lookups are not filtered by
        /// scene, so references in every scene are released, and the scene id is passed on in each
        /// Release.
        /// </summary>
        private async Task HandleRemoveAsync(string? id, string? sceneId, ICommand command)
        {
            await CommandProcessorHelpers.PerformRemove(dataService.Data.Destinations, id, sceneId, command, commandPipelineService, dataService, securityService);

			if (!string.IsNullOrEmpty(id))
			{
				var groups = dataService.Data.Groups.Where(x => x.Destinations != null && x.Destinations.Contains(id));
				if(groups != null)
				{
					foreach(var group in groups)
					{
						await commandPipelineService.ExecuteCommandAsync(
							ApiCommandHelpers.Release(ApiCommandHelpers.Group(ApiCommand.Create(), group.Id), "Destination", id, sceneId), this);
					}
				}

				var partyLines = dataService.Data.PartyLines.Where(x => x.Destinations != null && x.Destinations.Contains(id));
				if(partyLines != null)
				{
					foreach(var partyLine in partyLines)
					{
						await commandPipelineService.ExecuteCommandAsync(
							ApiCommandHelpers.Release(ApiCommandHelpers.PartyLine(ApiCommand.Create(), partyLine.Id), "Destination", id, sceneId), this);
					}
				}

				// Virtual ports hold a single destination, so they match on equality rather than
				// on list membership.
				var virtualPorts = dataService.Data.VirtualPorts.Where(x => x.Destination == id);
				if(virtualPorts != null)
				{
					foreach(var virtualPort in virtualPorts)
					{
						await commandPipelineService.ExecuteCommandAsync(
							ApiCommandHelpers.Release(ApiCommandHelpers.VirtualPort(ApiCommand.Create(), virtualPort.Id), "Destination", id, sceneId), this);
					}	
				}

				var ifbs = dataService.Data.Ifbs.Where(x => x.Destinations != null && x.Destinations.Contains(id));
				if(ifbs != null)
				{
					foreach(var ifb in ifbs)
					{
						await commandPipelineService.ExecuteCommandAsync(
							ApiCommandHelpers.Release(ApiCommandHelpers.Ifb(ApiCommand.Create(), ifb.Id), "Destination", id, sceneId), this);
					}	
				}
			}
		}

        /// <summary>
        /// An update that changes name, channel, SAP flag or last scene action takes the full
        /// change path. Otherwise the stored record is updated only when a scene id is present, so
        /// an unchanged update without a scene id has no effect.
        /// </summary>
        private async Task PerformUpdate(ICommand command, string? id, string? sceneId)
        {
			if(HasDestinationChanged(command))
				await HandleChangedDestination(command, id, sceneId);
			else if (!string.IsNullOrEmpty(sceneId))
                CommandProcessorHelpers.PerformUpdate(dataService.Data.Destinations, id, command);
        }

        #region Helper Methods
        /// <summary>
        /// Channel-driven releases run before the stored record is updated, because the check
        /// compares the stored destination with the incoming command and the CU lookups use the
        /// current references. Renderer names and the LWRP adopt come after the update, so they see
        /// the new values. The adopt is skipped when the command's origin is "LwrpDstProcessor", so
        /// a change arriving from that source is not sent back out as another adopt.
        /// </summary>
        private async Task HandleChangedDestination(ICommand command, string? id, string? sceneId)
        {
            if (DoesDestinationNeedRemovingFromCus(command))
				await RemoveDestinationFromCUs(id, sceneId);

			CommandProcessorHelpers.PerformUpdate(dataService.Data.Destinations, id, command);
			UpdateRendererLabels(id);
			if(command.Origin != "LwrpDstProcessor")
				await UpdateLWRPAsync(command);
		}

		/// <summary>
		/// Releases the destination only from CUs in its own scene, in the order IFBs, groups,
		/// party lines, then virtual ports, and sends each Release without a scene id.
		/// </summary>
		private async Task RemoveDestinationFromCUs(string? id, string? sceneId)
		{
			await RemoveDestinationFromIFBs(id, sceneId);
			await RemoveDestinationFromGroups(id, sceneId);
			await RemoveDestinationFromPartyLines(id, sceneId);
			await RemoveDestinationFromVirtualPorts(id, sceneId);
		}

		private async Task RemoveDestinationFromVirtualPorts(string? id, string? sceneId)
		{
			// The matches are copied into a list before any command is issued, because each
			// Release goes through the pipeline while the collection is being read.
			var virtualPorts = dataService.Data.VirtualPorts.Where(x => x.SceneId == sceneId && x.Destination != null && x.Destination == id).ToList();
			if (virtualPorts != null && virtualPorts.Count > 0)
			{
				foreach (var virtualPort in virtualPorts)
					await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Release(ApiCommandHelpers.VirtualPort(ApiCommand.Create(), virtualPort.Id), "Destination", id), this);
			}

		}

		private async Task RemoveDestinationFromPartyLines(string? id, string? sceneId)
		{
			var partyLines = dataService.Data.PartyLines.Where(x => x.SceneId == sceneId && x.Destinations != null && x.Destinations.Contains(id)).ToList();
			if (partyLines != null && partyLines.Count > 0)
			{
				foreach (var partyLine in partyLines)
					await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Release(ApiCommandHelpers.PartyLine(ApiCommand.Create(), partyLine.Id), "Destination", id), this);
			}
		}

		private async Task RemoveDestinationFromGroups(string? id, string? sceneId)
		{
			var groups = dataService.Data.Groups.Where(x => x.SceneId == sceneId && x.Destinations != null && x.Destinations.Contains(id)).ToList();
			if (groups != null && groups.Count > 0)
			{
				foreach (var group in groups)
					await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Release(ApiCommandHelpers.Group(ApiCommand.Create(), group.Id), "Destination", id), this);
			}
		}

		private async Task RemoveDestinationFromIFBs(string? id, string? sceneId)
		{
			var ifbs = dataService.Data.Ifbs.Where(x => x.SceneId == sceneId && x.Destinations != null && x.Destinations.Contains(id)).ToList();
			if (ifbs != null && ifbs.Count > 0)
			{
				foreach (var ifb in ifbs)
					await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Release(ApiCommandHelpers.Ifb(ApiCommand.Create(), ifb.Id), "Destination", id), this);
			}
		}

		/// <summary>
		/// Renames every renderer whose destination list contains this id to the renderer name
		/// derived from the destination's current name. Renderers stay as they are when the
		/// destination isn't found or its name is empty, and this lookup ignores scene.
		/// </summary>
		private void UpdateRendererLabels(string? id)
        {
			Destination destination = null;

            var renderers = dataService.Data.Renderers.Where(x => x.Destinations.Contains(id));
            if (renderers != null)
            {
				destination = dataService.Data.Destinations.GetDestination(id);
			    if(destination != null)
			    {
				    foreach (var renderer in renderers)
				    {
					    if (!string.IsNullOrEmpty(destination.Name))
						    renderer.Name = ApplicationConstants.GetRendererName(destination.Name);
				    }
			    }
            }
        }

		/// <summary>
		/// Check to see if the destination changed in some way that would require an update
		/// for sources and CUs downstream
		/// </summary>
		/// <param name="command"></param>
		/// <returns></returns>
		private bool HasDestinationChanged(ICommand command)
		{
			// Stays false when the command is null, has no id, or names no stored destination in
			// that scene, so those updates fall to the plain-update branch of PerformUpdate.
			var hasChanged = false;

			if(command != null)
			{
				var id = command.Id;
				var sceneId = command.GetParameter<string>("SceneId");

				if(!string.IsNullOrEmpty(id))
				{
					var destination = dataService.Data.Destinations.GetDestination(id, sceneId);
					if(destination != null)
					{
						var name = command.GetParameter<string>("Name");
						int? channel = command.GetParameter<int>("Channel");
						var lastSceneAction = command.GetParameter<string>("LastSceneAction");
						var sapEnabled = command.GetParameter<bool>("SapEnabled");

						// A Channel of 0 counts as no channel. With a stored Channel of null and
						// an incoming 0, channel becomes null and the two compare equal, while an
						// incoming 5 against a stored null counts as a change.
						if(channel == 0) channel = null;

						hasChanged = destination.Name != name ||
							destination.SapEnabled != sapEnabled ||
							destination.Channel != channel ||
							destination.LastSceneAction != lastSceneAction;
					}
				}
			}

			return hasChanged;
		}

		/// <summary>
		/// Determine if the command requires a removal of the destination from downstream CUs and? sources
		/// </summary>
		/// <param name="command"></param>
		/// <returns></returns>
		private bool DoesDestinationNeedRemovingFromCus(ICommand command)
		{
			// Only a channel change needs removal from CUs, and only for commands whose origin is
			// neither "RendererService" nor "InfinityApiService". With those two origins the
			// destination keeps its CU memberships even when its channel moves.
			var result = false;

			if(command != null && command.Origin != "RendererService" && command.Origin != "InfinityApiService")
			{
				var id = command.Id;
				var sceneId = command.GetParameter<string>("SceneId");

				if(!string.IsNullOrEmpty(id))
				{
					var destination = dataService.Data.Destinations.GetDestination(id, sceneId);
					if(destination != null)
					{
						int? channel = command.GetParameter<int>("Channel");
						// Uses the same 0-to-null mapping as HasDestinationChanged, so both checks
						// agree on what counts as a channel change.
						if(channel == 0) channel = null;

						result = destination.Channel != channel;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Perform an add after checking if a destination already exists with the incoming node and index, meaning
		/// it would be an update
		/// </summary>
		/// <param name="command"></param>
		private async Task PerformAddUpdateAsync(ICommand command)
		{
			// Node and Index together identify a destination here. A stored destination with the
			// same pair turns the command into an Update of that destination's id, and otherwise
			// it becomes an Add with a newly generated id.
			var node = command.GetParameter<string>("Node");
			int? index = command.GetParameter<int>("Index");

			// Cloning leaves the incoming command untouched, and the clone, with its new id and
			// operator, is what goes back into the pipeline under the original origin.
			var updatedCommand = command.Clone<ApiCommand>();

            var existing = dataService.Data.Destinations.FirstOrDefault(x => x.Node == node && x.Index == index);
            if (existing != null)
            {
                updatedCommand.Id = existing.Id;
                updatedCommand.CommandOperator = CommandOperators.Update;
            }
            else
            {
                updatedCommand.Id = Data.GenerateId();
                updatedCommand.CommandOperator = CommandOperators.Add;
            }

			await commandPipelineService.ExecuteCommandAsync(updatedCommand, updatedCommand.Origin);
		}

		/// <summary>
		/// Perform a destination add. This checks to see if this is a Manual destination; if so, 
		/// and the parameter SOURCEADDRESS is empty, it sets the value to the IP of Dashboard
		/// </summary>
		/// <param name="command"></param>
		private async Task PerformAddAsync(ICommand command)
		{
            // For a manual destination with no source address, the dashboard's IP is put into
            // SOURCEADDRESS before the add runs.
            if (command.GetParameter<bool>("IsManual"))
			{
				var sa = command.GetParameter<string>("SourceAddress".ToUpper());
				if(string.IsNullOrEmpty(sa))
					command.Parameters.AddOrUpdate("SourceAddress".ToUpper(), environmentService.DashboardIP);
			}

			var destination = await CommandProcessorHelpers.PerformAdd(dataService.Data.Destinations, command, commandPipelineService, dataService, securityService);
			if(destination != null)
			{
				// After a successful add, the SDP is encoded on the stored destination and copied
				// into the command's parameters under SDP, so the command itself carries the
				// encoded value.
				destination.EncodeSDP();
				command.Parameters.AddOrUpdate("SDP".ToUpper(), destination.SDP);
			}

            // Only a non-temporary destination starts the temp-match scan, so adding a temp
            // destination never looks for others to replace.
            var isTemp = command.GetParameter<bool>("IsTemp");
            if (!isTemp)
                await ScanForMatchingTempDestinationsAsync(command);
		}

		/// <summary>
		/// Investigate if a new, official destination arriving at node matches an existing temp destination based on channel and sceneid.
		/// If there is a match then all downstreams are updated to use the new ID then the
		/// temp destination is removed.
		/// </summary>
		/// <param name="command"></param>
		/// <returns></returns>
		private async Task<string> ScanForMatchingTempDestinationsAsync(ICommand command)
		{
			// The new destination's id comes from the command's Id, and both this id and the
			// matched temp id must be non-empty before any reference is moved.
			var newDestinationID = command.Id;
			var channel = command.GetParameter<int>("Channel");
			var sceneId = command.GetParameter<string>("SceneId");

			// A channel of 0 means no channel, so no temp destination can match and null is
			// returned.
			if(channel != 0)
			{
				var match = dataService.Data.Destinations.MatchTempDestinationByChannelOnly(channel, sceneId);
				if(match != null)
				{
					// Every CU type is moved from the temp id to the new id before the temp
					// destination is removed, so those CUs already refer to the new id when the
					// remove and its own cleanup run.
					var tempID = match.Id;
					if (!string.IsNullOrEmpty(tempID) && !string.IsNullOrEmpty(newDestinationID))
					{
						// do a manual update of all the CU's with the new ID
						await UpdateGroupsUsingTempDestinationAsync(tempID, newDestinationID);
						await UpdateIfbsUsingTempDestinationAsync(tempID, newDestinationID);
						await UpdatePartyLinesUsingTempDestinationAsync(tempID, newDestinationID);
						await UpdateVirtualPortsUsingTempDestinationAsync(tempID, newDestinationID);

						// remove the temporary destination
						await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Remove(ApiCommandHelpers.Destination(ApiCommand.Create(), tempID)), this);

						// Returns the replaced temp id, and PerformAddAsync ignores the value.
						return tempID;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Update the list of group destinations that refer to the temp destination and replaces them with the new ID
		/// </summary>
		/// <param name="tempID"></param>
		/// <param name="realID"></param>
		private async Task UpdateGroupsUsingTempDestinationAsync(string tempID, string realID)
		{ 
			// Checks every group in every scene. Each match gets a Release of the temp id followed
			// by an Adopt of the real id, in that order, as two separate pipeline commands.
			foreach (var group in dataService.Data.Groups)
			{
				if (group.Destinations != null && group.Destinations.Count > 0 && group.Destinations.Contains(tempID))
				{
					await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.AddParameter(ApiCommandHelpers.Release(ApiCommandHelpers.Group(ApiCommand.Create(), group.Id)), "Destination", tempID), this);
					await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.AddParameter(ApiCommandHelpers.Adopt(ApiCommandHelpers.Group(ApiCommand.Create(), group.Id)), "Destination", realID), this);
				}
			}
		}

		/// <summary>
		/// Update the list of Ifb destinations that refer to the temp destination and replaces them with the new ID
		/// </summary>
		/// <param name="tempID"></param>
		/// <param name="realID"></param>
		private async Task UpdateIfbsUsingTempDestinationAsync(string tempID, string realID)
		{
			// Applies the same release-then-adopt swap to IFBs.
			foreach (var ifb in dataService.Data.Ifbs)
			{
				if (ifb.Destinations != null && ifb.Destinations.Count > 0 && ifb.Destinations.Contains(tempID))
				{
					await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.AddParameter(ApiCommandHelpers.Release(ApiCommandHelpers.Ifb(ApiCommand.Create(), ifb.Id)), "Destination", tempID), this);
					await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.AddParameter(ApiCommandHelpers.Adopt(ApiCommandHelpers.Ifb(ApiCommand.Create(), ifb.Id)), "Destination", realID), this);
				}
			}
		}

		/// <summary>
		/// Update the list of VirtualPorts that refer to the temp destination and replaces them with the new ID
		/// </summary>
		/// <param name="tempID"></param>
		/// <param name="realID"></param>
		private async Task UpdateVirtualPortsUsingTempDestinationAsync(string tempID, string realID)
		{
			// A virtual port holds one destination, so the swap applies when that destination
			// equals the temp id.
			foreach (var vport in dataService.Data.VirtualPorts)
			{
				if (vport.Destination != null && vport.Destination == tempID)
				{
					await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.AddParameter(ApiCommandHelpers.Release(ApiCommandHelpers.VirtualPort(ApiCommand.Create(), vport.Id)), "Destination", tempID), this);
					await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.AddParameter(ApiCommandHelpers.Adopt(ApiCommandHelpers.VirtualPort(ApiCommand.Create(), vport.Id)), "Destination", realID), this);
				}
			}
		}

		/// <summary>
		/// Update the list of Partylines that refer to the temp destination and replaces them with the new ID
		/// </summary>
		/// <param name="tempID"></param>
		/// <param name="realID"></param>
		private async Task UpdatePartyLinesUsingTempDestinationAsync(string tempID, string realID)
		{
			// Applies the same release-then-adopt swap to party lines.
			foreach (var party in dataService.Data.PartyLines)
			{
				if (party.Destinations != null && party.Destinations.Count > 0 && party.Destinations.Contains(tempID))
				{
					await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.AddParameter(ApiCommandHelpers.Release(ApiCommandHelpers.PartyLine(ApiCommand.Create(), party.Id)), "Destination", tempID), this);
					await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.AddParameter(ApiCommandHelpers.Adopt(ApiCommandHelpers.PartyLine(ApiCommand.Create(), party.Id)), "Destination", realID), this);
				}
			}
		}

		/// <summary>
		/// Send an LWRP adopt for the destination to the node or intercom that hosts it
		/// </summary>
		/// <param name="command"></param>
		private async Task UpdateLWRPAsync(ICommand command)
		{
            // Runs only when the command carries no scene and has an id. A null command gives null
            // rather than false here, so it is skipped as well.
            if (command?.ContainsScene() == false && !string.IsNullOrEmpty(command.Id))
            {
                var id = command.Id;
                if (!string.IsNullOrEmpty(id))
                {
                    var destination = dataService.Data.Destinations.GetDestination(id);
                    if (destination != null)
                    {
                        var node = destination.Node;
                        if (!string.IsNullOrEmpty(node))
                        {
                            string ipaddress = null;
                            int? port = default;
                            // The LWRP address and port come from the intercom list when the
                            // destination is flagged as an intercom and from the node list
                            // otherwise, and both lists are searched with the destination's Node
                            // value.
                            if (destination.IsIntercom)
                            {
                                var nd = dataService.Data.Intercoms.GetIntercom(node);
                                if (nd != null)
                                {
                                    ipaddress = nd.IpAddress;
                                    port = nd.LwrpPort;
                                }
                            }
                            else
                            {
                                var nd = dataService.Data.Nodes.GetNode(node);
                                if (nd != null)
                                {
                                    ipaddress = nd.IpAddress;
                                    port = nd.LwrpPort;
                                }
                            }

                            // No adopt is sent when no IP was found, whether the host is missing
                            // or has no address. The port may be null and is passed on unchanged.
                            if (!string.IsNullOrEmpty(ipaddress))
                            {
                                await commandPipelineService.ExecuteCommandAsync(
                                    ApiCommandHelpers.Adopt(ApiCommandHelpers.Lwrp(ApiCommand.Create(), ipaddress, port),
                                    "Destination", id), this);
                            }
                        }
                    }
                }
            }
        }
		#endregion

    }
}
