/*
 * Processes party line commands. Add, update, remove and query go mostly through the shared
 * CommandProcessorHelpers, while adopt and release edit a party line's lists of source,
 * destination, intercom and virtual port IDs. Adopting an item first ensures it belongs to every
 * non-empty zone the party line is a member of, issuing zone Adopt commands through the pipeline.
 * Releasing only drops the ID and leaves zones untouched. After an add, the inherited
 * EnsureCuIsAccessible runs for the current API user, and a remove also removes the party line's
 * keys in the same scene.
 */
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Dtos.Attributes;
using Infinity.Shared.Helpers;

namespace Infinity.Server.Services.CommandPipeline.CommandProcessors
{
    /// <summary>
    /// PartyLineCommandProcessor is responsible for processing commands related to PartyLine entities.
    /// It handles operations such as adding, updating, removing, querying, adopting, and releasing PartyLines.
    /// </summary>
    public class PartyLineCommandProcessor : CuCommandProcessorBase, ICommandProcessor
    {
        private DataService dataService;
        private InfinityApi.InfinityApiService apiService;
        private CommandPipelineService commandPipelineService;
        private Security.SecurityService securityService;

        public PartyLineCommandProcessor(DataService dataService, InfinityApi.InfinityApiService apiService, CommandPipelineService commandPipelineService, Security.SecurityService securityService)
                : base()
        {
            CommandString = CommandStrings.PartyLine;
            this.dataService = dataService;
            this.apiService = apiService;
            this.commandPipelineService = commandPipelineService;
            this.securityService = securityService;
        }

        [Ignore]
        public CommandStrings CommandString { get; }

        public async Task ProcessCommandAsync(ICommand command)
        {
            var id = command.Id;
            // This scene ID, read from SCENEID, feeds only Update's siblings Remove and Query. The
            // adopt and release handlers read their scene from the SceneId parameter themselves.
            var sceneId = command.GetParameter<string>("SCENEID");

            // Operators outside these six are ignored without a reply.
            switch (command.CommandOperator)
            {
                case CommandOperators.Add:
                    await PerformAdd(this.dataService, this.commandPipelineService, this.securityService, command);
                    break;
                case CommandOperators.Update:
                    CommandProcessorHelpers.PerformUpdate(this.dataService.Data.PartyLines, id, command);
                    break;
                case CommandOperators.Remove:
                    await this.HandleRemoveAsync(id, sceneId, command);
                    break;
                case CommandOperators.Query:
                    await CommandProcessorHelpers.PerformQueryAsync(this.dataService.Data.PartyLines, id, sceneId, apiService, command.Origin);
                    break;
                case CommandOperators.Adopt:
                    await HandleAdopt(command);
                    break;
                case CommandOperators.Release:
                    HandleRelease(command);
                    break;
            }
        }

        private async Task PerformAdd(DataService dataService, CommandPipelineService commandPipelineService, Security.SecurityService securityService, ICommand command)
        {
            await CommandProcessorHelpers.PerformAdd(dataService.Data.PartyLines, command, commandPipelineService, dataService, securityService);

            // The access step depends only on the API user having a non-empty ID. A null user or
            // empty ID skips it.
            var userId = this.apiService.User?.Id;

            if (!string.IsNullOrEmpty(userId))
            {
                await EnsureCuIsAccessible(commandPipelineService, securityService, command, userId);
            }
        }

        /// <summary>
        /// Each parameter is checked independently, so one command can adopt into several lists,
        /// always in the order source, destination, intercom, virtual port.
        /// </summary>
        private async Task HandleAdopt(ICommand command)
        {
            if (command.ContainsParameter("Source", true))
                await HandleAdoptSource(command);
            if (command.ContainsParameter("Destination", true))
                await HandleAdoptDestination(command);
            if (command.ContainsParameter("Intercom", true))
                await HandleAdoptIntercom(command);
            if (command.ContainsParameter("VirtualPort", true))
                await HandleAdoptVirtualPort(command);
        }

        /// <summary>
        /// Removal goes through the shared helper first. Afterwards, every key of type PartyLine
        /// assigned to this ID in the same scene is removed through the pipeline.
        /// </summary>
        private async Task HandleRemoveAsync(string id, string sceneId, ICommand command)
        {
            await CommandProcessorHelpers.PerformRemove(this.dataService.Data.PartyLines, id, sceneId, command, this.commandPipelineService, this.dataService, this.securityService);

            //get all keys associated with the partyline and remove them
            var keys = this.dataService.Data.Keys
                .Where(x => x.AssignmentId == id && x.SceneId == sceneId && x.Type == KeyTypes.PartyLine)
                .ToArray();

            if (keys != null && keys.Any())
            {
                foreach (var key in keys)
                {
                    await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Remove(ApiCommandHelpers.Key(ApiCommand.Create(), key.Id), sceneId), this);
                }
            }
        }

        /// <summary>
        /// Mirrors HandleAdopt in the same order but runs synchronously, because releasing only
        /// edits lists and issues no commands.
        /// </summary>
        private void HandleRelease(ICommand command)
        {
            if (command.ContainsParameter("Source", true))
                HandleReleaseSource(command);
            if (command.ContainsParameter("Destination", true))
                HandleReleaseDestination(command);
            if (command.ContainsParameter("Intercom", true))
                HandleReleaseIntercom(command);
            if (command.ContainsParameter("VirtualPort", true))
                HandleReleaseVirtualPort(command);
        }

        /// <summary>
        /// Needs a non-empty party line ID and virtual port ID. Nothing changes and no reply is
        /// sent when the party line is not found in that scene, its list is null, or the port is
        /// not listed.
        /// </summary>
        private void HandleReleaseVirtualPort(ICommand command)
        {
            var partyLineId = command.Id;
            var virtualPortId = command.GetParameter<string>("VirtualPort");
            var sceneId = command.GetParameter<string>("SceneId");

            if (!string.IsNullOrEmpty(partyLineId) && !string.IsNullOrEmpty(virtualPortId))
            {
                var targetPartyLine = this.dataService.Data.PartyLines.GetPartyLine(partyLineId, sceneId);
                if (targetPartyLine != null && targetPartyLine.VirtualPorts != null && targetPartyLine.VirtualPorts.Contains(virtualPortId))
                {
                    targetPartyLine.VirtualPorts.Remove(virtualPortId);
                }
            }
        }

        private void HandleReleaseIntercom(ICommand command)
        {
            var partyLineId = command.Id;
            var intercomId = command.GetParameter<string>("Intercom");
            var sceneId = command.GetParameter<string>("SceneId");

            if (!string.IsNullOrEmpty(partyLineId) && !string.IsNullOrEmpty(intercomId))
            {
                var targetPartyLine = this.dataService.Data.PartyLines.GetPartyLine(partyLineId, sceneId);
                if (targetPartyLine != null && targetPartyLine.Intercoms != null && targetPartyLine.Intercoms.Contains(intercomId))
                {
                    targetPartyLine.Intercoms.Remove(intercomId);
                }
            }
        }

        /// <summary>
        /// Same rule as the other releases: the source ID is dropped only when the party line
        /// exists in the scene and already lists it.
        /// </summary>
        private void HandleReleaseSource(ICommand command)
        {
            var partyLineId = command.Id;
            var sourceID = command.GetParameter<string>("Source");
            var sceneId = command.GetParameter<string>("SceneId");

            if (!string.IsNullOrEmpty(partyLineId) && !string.IsNullOrEmpty(sourceID))
            {
                var targetPartyLine = this.dataService.Data.PartyLines.GetPartyLine(partyLineId, sceneId);
                if (targetPartyLine != null && targetPartyLine.Sources != null && targetPartyLine.Sources.Contains(sourceID))
                {
                    targetPartyLine.Sources.Remove(sourceID);
                }
            }
        }

        /// <summary>
        /// Removes the destination ID from the party line's list only; the destination itself and
        /// its zone memberships are left as they are.
        /// </summary>
        private void HandleReleaseDestination(ICommand command)
        {
            var partyLineId = command.Id;
            var destinationId = command.GetParameter<string>("Destination");
            var sceneId = command.GetParameter<string>("SceneId");

            if (!string.IsNullOrEmpty(partyLineId) && !string.IsNullOrEmpty(destinationId))
            {
                var targetPartyLine = this.dataService.Data.PartyLines.GetPartyLine(partyLineId, sceneId);
                if (targetPartyLine != null && targetPartyLine.Destinations != null && targetPartyLine.Destinations.Contains(destinationId))
                {
                    targetPartyLine.Destinations.Remove(destinationId);
                }
            }
        }

        /// <summary>
        /// An ID already in the list is skipped, which keeps the list free of duplicates, and the
        /// virtual port must exist in the same scene. Zone membership is ensured before the ID is
        /// added, so zone Adopt commands are sent before the list changes.
        /// </summary>
        private async Task HandleAdoptVirtualPort(ICommand command)
        {
            var partyLineId = command.Id;
            var sceneId = command.GetParameter<string>("SceneId");
            var virtualPortId = command.GetParameter<string>("VirtualPort");

            if (!string.IsNullOrEmpty(partyLineId) && !string.IsNullOrEmpty(virtualPortId))
            {
                var targetPartyLine = this.dataService.Data.PartyLines.GetPartyLine(partyLineId, sceneId);
                if (targetPartyLine != null && targetPartyLine.VirtualPorts != null && !targetPartyLine.VirtualPorts.Contains(virtualPortId))
                {
                    var virtualPort = this.dataService.Data.VirtualPorts.GetVirtualPort(virtualPortId, sceneId);
                    if (virtualPort != null)
                    {
                        await EnsureZoneMembership(targetPartyLine, virtualPort);
                        targetPartyLine.VirtualPorts.Add(virtualPortId);
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as the virtual port case, resolving the intercom in the same scene before
        /// any zone or list change.
        /// </summary>
        private async Task HandleAdoptIntercom(ICommand command)
        {
            var partyLineId = command.Id;
            var sceneId = command.GetParameter<string>("SceneId");
            var intercomId = command.GetParameter<string>("Intercom");

            if (!string.IsNullOrEmpty(partyLineId) && !string.IsNullOrEmpty(intercomId))
            {
                var targetPartyLine = this.dataService.Data.PartyLines.GetPartyLine(partyLineId, sceneId);
                if (targetPartyLine != null && targetPartyLine.Intercoms != null && !targetPartyLine.Intercoms.Contains(intercomId))
                {
                    var intercom = this.dataService.Data.Intercoms.GetIntercom(intercomId, sceneId);
                    if (intercom != null)
                    {
                        await EnsureZoneMembership(targetPartyLine, intercom);
                        targetPartyLine.Intercoms.Add(intercomId);
                    }
                }
            }
        }

        /// <summary>
        /// If the destination cannot be found in the scene, the party line is left unchanged and no
        /// zone commands are sent.
        /// </summary>
        private async Task HandleAdoptDestination(ICommand command)
        {
            var partyLineId = command.Id;
            var destinationId = command.GetParameter<string>("Destination");
            var sceneId = command.GetParameter<string>("SceneId");

            if (!string.IsNullOrEmpty(partyLineId) && !string.IsNullOrEmpty(destinationId))
            {
                var targetPartyLine = this.dataService.Data.PartyLines.GetPartyLine(partyLineId, sceneId);
                if (targetPartyLine != null && targetPartyLine.Destinations != null && !targetPartyLine.Destinations.Contains(destinationId))
                {
                    var destination = this.dataService.Data.Destinations.GetDestination(destinationId, sceneId);
                    if (destination != null)
                    {
                        await EnsureZoneMembership(targetPartyLine, destination);
                        targetPartyLine.Destinations.Add(destinationId);
                    }
                }
            }
        }

        /// <summary>
        /// Example: a party line in zones Z1 and Z2 adopting a source that Z1 already lists sends
        /// one Adopt to Z2 and then adds the source ID.
        /// </summary>
        private async Task HandleAdoptSource(ICommand command)
        {
            var partyLineId = command.Id;
            var sourceID = command.GetParameter<string>("Source");
            var sceneId = command.GetParameter<string>("SceneId");

            if (!string.IsNullOrEmpty(partyLineId) && !string.IsNullOrEmpty(sourceID))
            {
                var targetPartyLine = this.dataService.Data.PartyLines.GetPartyLine(partyLineId, sceneId);
                if (targetPartyLine != null && targetPartyLine.Sources != null && !targetPartyLine.Sources.Contains(sourceID))
                {
                    var source = this.dataService.Data.Sources.GetSource(sourceID, sceneId);
                    if (source != null)
                    {
                        await EnsureZoneMembership(targetPartyLine, source);
                        targetPartyLine.Sources.Add(sourceID);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up every zone containing the party line and skips zones whose member list is null
        /// or empty. For each remaining zone that does not yet list the item under its command
        /// string and ID, it sends a zone Adopt.
        /// </summary>
        private async Task EnsureZoneMembership<T>(IDataObject cu, T obj) where T : IDataObject, ICommandStringMappable
        {
            if (obj != null && cu != null && !string.IsNullOrEmpty(obj.Id))
            {
                var zoneMembership = this.dataService.Data.Zones.GetZoneMembership(cu);

                if (zoneMembership != null && zoneMembership.Any())
                {
                    foreach (var zone in zoneMembership)
                    {
                        if (zone != null && zone.Members != null && zone.Members.Count > 0)
                        {
                            var isInZone = zone.CheckZoneMembership(obj.CommandString, obj.Id);

                            if (!isInZone)
                            {
                                // The parameter name is the name of T, which is inferred from the
                                // static type of the argument at each call site rather than from
                                // the item's command string.
                                await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Adopt(ApiCommandHelpers.Zone(ApiCommand.Create(), zone.Id), typeof(T).Name, obj.Id), this);
                            }
                        }
                    }
                }
            }
        }
    }
}
