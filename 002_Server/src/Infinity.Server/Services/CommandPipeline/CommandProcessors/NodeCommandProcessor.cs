/*
 * Handles node commands from the pipeline by dispatching on the command operator to add, update,
 * remove or query a node in the data service's node collection. After the operator runs, it
 * refreshes the node's IP exclusion flag and copies it into the command. Updates that change LWRP
 * credentials, and successful removals, send further commands back through the command pipeline.
 * These cover the node's LWRP entry, its matching manual advert, and the sources, destinations and
 * GPI/GPO ports that reference the node. The target node is looked up before the operator runs, so
 * on Remove the flag is still computed on the node object that was just removed.
 */
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Dtos.Attributes;
using Infinity.Shared.Helpers;
using Infinity.Shared.Tools;
using Infinity.Server.Services.LivewireAdvertisement;

namespace Infinity.Server.Services.CommandPipeline.CommandProcessors
{
    public class NodeCommandProcessor : ICommandProcessor
    {
        private DataService dataService;
        private InfinityApi.InfinityApiService apiService;
        private CommandPipelineService commandPipelineService;
        private Security.SecurityService securityService;
        private ILivewireAdvertisementService livewireAdvertisementService;

        public NodeCommandProcessor(DataService dataService, InfinityApi.InfinityApiService apiService, CommandPipelineService commandPipelineService, Security.SecurityService securityService, ILivewireAdvertisementService livewireAdvertisementService)
        {
            CommandString = CommandStrings.Node;

            this.dataService = dataService;
            this.apiService = apiService;
            this.commandPipelineService = commandPipelineService;
            this.securityService = securityService;
            this.livewireAdvertisementService = livewireAdvertisementService;
        }

        [Ignore]
        public CommandStrings CommandString { get; }

        public async Task ProcessCommandAsync(ICommand command)
        {
            // The node is fetched before the switch, so Add only gets a flag when its ID already
            // named a node. SCENEID is used only by the Remove and Query branches.
            var targetId = command.Id;
            var targetNode = this.dataService.Data.Nodes.GetNode(targetId);
            var sceneId = command.GetParameter<string>("SCENEID");

            // Operators other than these four fall through with no action, but the IP exclusion
            // refresh below still runs.
            switch (command.CommandOperator)
            {
                case CommandOperators.Add:
                    await this.PerformAddAsync(command);
                    break;
                case CommandOperators.Update:
                    await this.PerformUpdate(targetId, command);
                    break;
                case CommandOperators.Remove:
                    await this.PerformRemove(this.dataService, this.commandPipelineService, this.securityService, command, targetId, sceneId);
                    break;
                case CommandOperators.Query:
                    await CommandProcessorHelpers.PerformQueryAsync(this.dataService.Data.Nodes, targetId, sceneId, apiService, command.Origin);
                    break;
            }

            if (targetNode != null)
            {
                System.Net.IPAddress addr;
                // Only a parseable address updates the flag. An empty or malformed IpAddress keeps
                // the node's previous IsIpExcluded value, and that unchanged value is still
                // written into the command below.
                bool isValid = System.Net.IPAddress.TryParse(targetNode.IpAddress, out addr);
                if (isValid)
                {
                    // The flag becomes true when the address is non-empty and CheckIPExclusions
                    // returns false. For example, a parseable address for which the check returns
                    // false sets IsIpExcluded to true, and one for which it returns true sets it
                    // to false.
                    targetNode.IsIpExcluded = !string.IsNullOrEmpty(targetNode.IpAddress) && !livewireAdvertisementService.CheckIPExclusions(System.Net.IPAddress.Parse(targetNode.IpAddress));
                }
                command.Parameters["IsIpExcluded"] = targetNode.IsIpExcluded;
            }
        }

        private async Task PerformAddAsync(ICommand command)
        {
            // The generated ID is written onto the command before either add path runs, so the
            // node built from the command and any error reply carry the same ID.
            if (String.IsNullOrEmpty(command.Id))
            {
                command.Id = Data.GenerateId();
            }

            bool isManual = command.GetParameter<bool>("IsManual");

            if (isManual)
            {
                await AddManualNodeAsync(command);
            }
            else
            {
                await AddRealNodeAsync(command);
            }
        }

        /// <summary>
        /// Builds the node from the command and adds it only when it has an ID, passes ErrorCheck
        /// and its ID is not already taken. Errors and duplicates are answered to the origin, a
        /// successful add sends no reply, and an empty ID is dropped silently.
        /// </summary>
        private async Task AddManualNodeAsync(ICommand command)
        {
            Node data = new Node(command);

            if (!string.IsNullOrEmpty(data.Id))
            {
                // A true result from ErrorCheck means the command is invalid, so it is marked as
                // an error and sent back unchanged to its origin.
                if (data.ErrorCheck(command))
                {
                    command.HasError = true;
                    await this.apiService.ReplyAsync(command, command.Origin);
                }
                else
                {
                    // Duplicate IDs are rejected with an error reply rather than overwriting the
                    // existing node.
                    if (this.dataService.Data.Nodes.IdExists(data.Id))
                    {
                        command.AddError($"ID {data.Id} has already been used");
                        await this.apiService.ReplyAsync(command, command.Origin);
                    }
                    else
                    {
                        this.dataService.Data.Nodes.Add(data);
                    }
                }
            }
        }

        private async Task AddRealNodeAsync(ICommand command)
        {
            // Unlike the manual path, the ID is copied from the command explicitly after
            // construction. The null-conditional check below therefore only ever sees a
            // constructed node.
            Node data = new Node(command) { Id = command.Id };

            if (!string.IsNullOrEmpty(data?.Id))
            {
                if (data.ErrorCheck(command))
                {
                    command.HasError = true;
                    await this.apiService.ReplyAsync(command, command.Origin);
                }
                else
                {
                    if (this.dataService.Data.Nodes.IdExists(data.Id))
                    {
                        command.AddError($"ID {data.Id} has already been used");
                        await this.apiService.ReplyAsync(command, command.Origin);
                    }
                    else
                    {
                        this.dataService.Data.Nodes.Add(data);
                    }
                }
            }
        }

        /// <summary>
        /// Performs the update operation for a specific node.
        /// </summary>
        /// <param name="id">The unique ID of the node to update.</param>
        /// <param name="command">The command containing the updated parameters for the node.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        private async Task PerformUpdate(string id, ICommand command)
        {
            // Retrieve the current node from the data store.
            var currentNode = this.dataService.Data.Nodes.GetNode(id);

            // Clone the target node to compare changes later.
            var cloneNode = DeepCopyByJsonSerializer.DeepCopyByJson(currentNode);

            // Perform the update using the provided command.
            CommandProcessorHelpers.PerformUpdate(this.dataService.Data.Nodes, id, command);

            // Check if LWRP-related credentials have changed.
            if (cloneNode != null && currentNode != null)
            {
                // The clone holds the values from before the update. A change to either the LWRP
                // username or password, for example a username changing from one value to another,
                // triggers both follow-up commands.
                if (cloneNode.LwrpPassword != currentNode.LwrpPassword ||
                    cloneNode.LwrpUsername != currentNode.LwrpUsername)
                {
                    // Create an UnAuthorize API object.
                    var api = ApiCommandHelpers.Node(ApiCommand.Create(), currentNode.Id);
                    // The Update re-enters the pipeline as a Node command for the same ID, with
                    // IsUnAuthorized set to false. The LWRP removal is sent only after it, keyed
                    // by the node's current IP address and LWRP port.
                    await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.AddParameter(ApiCommandHelpers.Update(api), "IsUnAuthorized", false), this);

                    // Create a "remove" command for the LWRP node.
                    var removeLwrpCommand = ApiCommandHelpers.Lwrp(ApiCommand.Create(), currentNode.IpAddress, currentNode.LwrpPort);
                    await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Remove(removeLwrpCommand), this);
                }
            }
        }

        /// <summary>
        /// Performs the removal operation for a specific node and its associated data.
        /// </summary>
        /// <param name="dataService">The data service containing node and related entity data.</param>
        /// <param name="commandPipelineService">The command pipeline service to execute follow-up commands.</param>
        /// <param name="securityService">The security service to manage access control for the node.</param>
        /// <param name="command">The incoming command containing the removal operation.</param>
        /// <param name="id">The unique identifier of the node to be removed.</param>
        /// <param name="sceneId">The unique identifier of the scene associated with the node.</param>
        private async Task PerformRemove(DataService dataService, CommandPipelineService commandPipelineService, Security.SecurityService securityService, ICommand command, string id, string sceneId)
        {
            var node = dataService.Data.Nodes.GetNode(id);

            if (node != null)
            {
                // IP address and LWRP port are captured before removal because they key both the
                // manual advert lookup and the LWRP removal that runs after the node is gone.
                var nodeIpAddress = node.IpAddress;
                var nodeLwrpPort = node.LwrpPort;

                // The advert collection is copied before searching, and only the first advert
                // matching both IP address and LWRP port is taken. At most one manual advert is
                // therefore removed per node.
                var manualAdvertId = dataService.Data.ManualAdverts
                    .ToList()
                    .FirstOrDefault(x => x.IpAddress == nodeIpAddress && x.LwrpPort == nodeLwrpPort)?.Id;

                // The advert removal is sent before the node removal is attempted, so it happens
                // even if the node removal below reports failure.
                if (manualAdvertId != null)
                {
                    var manualAdvertRemove = ApiCommandHelpers.ManualAdvert(ApiCommand.Create(), manualAdvertId);
                    await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Remove(manualAdvertRemove), this);
                }
                var nodeRemoved = await CommandProcessorHelpers.PerformRemove(
                    dataService.Data.Nodes,
                    id,
                    sceneId,
                    command,
                    commandPipelineService,
                    dataService,
                    securityService);

                // Associated items and the LWRP entry are cleaned up only when the helper reports
                // the node was actually removed.
                if (nodeRemoved)
                {
                    RemoveAscociatedItems(command, id);
                    var removeLwrpCommand = ApiCommandHelpers.Lwrp(ApiCommand.Create(), nodeIpAddress, nodeLwrpPort);
                    await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Remove(removeLwrpCommand), this);
                }
            }
        }

        /// <summary>
        /// Each of the four collections is copied before filtering, so the removal commands sent
        /// for its items do not disturb the enumeration. Every matching item is removed one at a
        /// time by blocking on each task. An empty node ID removes nothing.
        /// </summary>
        private void RemoveAscociatedItems(ICommand command, string nodeId)
        {
            if (!string.IsNullOrEmpty(nodeId))
            {
                dataService.Data.Sources.ToList().Where(x => x.Node == nodeId).ToList().ForEach(x =>
                {
                    NukeSceneItem(command, x).GetAwaiter().GetResult();
                });

                dataService.Data.Destinations.ToList().Where(x => x.Node == nodeId).ToList().ForEach(x =>
                {
                    NukeSceneItem(command, x).GetAwaiter().GetResult();
                });

                dataService.Data.GpiPorts.ToList().Where(x => x.Node == nodeId).ToList().ForEach(x =>
                {
                    NukeSceneItem(command, x).GetAwaiter().GetResult();
                });

                dataService.Data.GpoPorts.ToList().Where(x => x.Node == nodeId).ToList().ForEach(x =>
                {
                    NukeSceneItem(command, x).GetAwaiter().GetResult();
                });
            }
        }

        /// <summary>
        /// Builds a scene-scoped Remove from the item's own command string, ID and scene ID. Unlike
        /// the other follow-ups in this processor, it is sent with the triggering command's origin
        /// rather than with this processor.
        /// </summary>
        private async Task NukeSceneItem<T>(ICommand command, T x) where T : ICommandStringMappable, ISceneMember
        {
            Infinity.Shared.ApiCommand api = Infinity.Shared.ApiCommand.Create();
            api = ApiCommandHelpers.CommandString(api, x.CommandString);
            api = ApiCommandHelpers.ID(api, x.Id);
            await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Remove(api, x.SceneId), command.Origin);
        }
    }
}
