/*
 * Carries out intercom commands from the pipeline. The command's operator selects an add, update,
 * remove, query, adopt or release path. After that, the device's API model is cached and the
 * intercom's IP exclusion flag is recomputed. Every path reads and changes the shared
 * dataService.Data collections. Most side effects (keys, nodes, renderers, LWRP entries, group
 * membership, scene items) are not edited directly; they are issued as further commands through
 * CommandPipelineService, which are either awaited, queued, or blocked on. The static
 * ApiCache.DeviceApis holds one cached model per device id, and its Changed flag is set when a
 * panel needs republishing.
 */
using Infinity.Server.Services.Docker;
using Infinity.Server.Services.IntercomApi;
using Infinity.Server.Services.LivewireAdvertisement;
using Infinity.Server.Services.Renderers;
using Infinity.Server.Services.Security;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Dtos.Attributes;
using Infinity.Shared.Helpers;
using Infinity.Shared.Tools;
using Microsoft.Extensions.Configuration;
using SharpCompress;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Infinity.Server.Services.CommandPipeline.CommandProcessors
{
    public class IntercomCommandProcessor : ICommandProcessor
    {
        private readonly DataService dataService;
        private readonly InfinityApi.InfinityApiService apiService;
        private readonly CommandPipelineService commandPipelineService;
        private readonly RendererService rendererService;
        private readonly SecurityService securityService;
        private readonly ILivewireAdvertisementService livewireAdvertisementService;
        private readonly DockerService dockerService;
        /// <summary>
        /// Only read for the "Panels:FilterCus" flag when an intercom's API model is built for the
        /// cache.
        /// </summary>
        private readonly Microsoft.Extensions.Configuration.IConfiguration configuration;

        [Ignore]
        public CommandStrings CommandString => CommandStrings.Intercom;

        public IntercomCommandProcessor(DataService dataService,
            InfinityApi.InfinityApiService apiService, 
            CommandPipelineService commandPipelineService,
            RendererService rendererService,
            SecurityService securityService,
            ILivewireAdvertisementService livewireAdvertisementService,
            DockerService dockerService,
            Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            this.dataService = dataService;
            this.apiService = apiService;
            this.commandPipelineService = commandPipelineService;
            this.rendererService = rendererService;
            this.securityService = securityService;
            this.livewireAdvertisementService = livewireAdvertisementService;
            this.dockerService = dockerService;
            this.configuration = configuration;
        }

        /// <summary>
        /// Single entry point for every intercom operator; the post-switch steps run whichever
        /// branch was taken, including an unrecognised operator.
        /// </summary>
        public async Task ProcessCommandAsync(ICommand command)
        {
            var id = command.Id;
            // The scene id narrows the lookup, so the same intercom id can resolve to a base
            // intercom or to its copy inside a scene.
            var sceneId = command.GetParameter<string>("SCENEID");
            // Resolved once, before the switch runs. For Add it reflects the data before the
            // insert and is usually null. For Remove it still references the deleted object, so
            // the exclusion step below works on the removed instance.
            var targetIntercom = dataService.Data.Intercoms.GetIntercom(id, sceneId);
            switch (command.CommandOperator)
            {
                case CommandOperators.Add:
                    await PerformAddAsync(command);
                    break;
                case CommandOperators.Update:
                    await PerformUpdate(command, id, targetIntercom);
                    break;
                case CommandOperators.Remove:
                    await PerformRemove(dataService, commandPipelineService, securityService, command, id, sceneId);
                    break;
                case CommandOperators.Query:
                    await CommandProcessorHelpers.PerformQueryAsync(dataService.Data.Intercoms, id, sceneId, this.apiService, command.Origin);
                    break;
                case CommandOperators.Adopt:
                    // Expansion panel adoption takes precedence over intercom adoption when both
                    // parameters are present; with neither, Adopt does nothing.
                    if (command.Parameters.ContainsKey("ExpansionPanel".ToUpper()))
                    {
                        await PerformAdoptExpansionAsync(command, targetIntercom);
                    }
                    else if (command.Parameters.ContainsKey("INTERCOM"))
                    {
                        PerformAdoptIntercom(command, targetIntercom);
                    }
                    break;
                case CommandOperators.Release:
                    PerformReleaseExpansion(command, targetIntercom);
                    break;
                default:
                    break;
            }

            // Caching needs an id. An Add without an id gets one generated onto command.Id, but
            // this local still holds the original empty value, so nothing is cached on that run.
            if (!string.IsNullOrEmpty(id))
            {
                CacheApi(dataService, id, sceneId);
            }

            if (targetIntercom != null)
            {
                // True only when an address is set and the advertisement service does not accept
                // it. An empty address gives false. IPAddress.Parse throws FormatException for a
                // malformed stored address, which aborts the rest of this method.
                targetIntercom.IsIpExcluded = !string.IsNullOrEmpty(targetIntercom.IpAddress) && !livewireAdvertisementService.CheckIPExclusions(System.Net.IPAddress.Parse(targetIntercom.IpAddress));
                // Echoes the computed flag into the command so it travels onward with the
                // command's parameters.
                command.Parameters[nameof(targetIntercom.IsIpExcluded)] = targetIntercom.IsIpExcluded;
            }
        }

        /// <summary>
        /// Assigns an id before branching, so both the manual and the real add path work with a
        /// non-empty command.Id.
        /// </summary>
        private async Task PerformAddAsync(ICommand command)
        {
            if (string.IsNullOrEmpty(command.Id))
            {
                command.Id = Data.GenerateId();
            }

            // Manual intercoms are built purely from command parameters. Real ones come from a
            // device description attached as command.Meta.
            var isManual = command.GetParameter<bool>("IsManual");
            if (isManual)
            {
                await AddManualIntercomAsync(command);
            }
            else
            {
                await AddRealIntercomAsync(command);
            }
        }

        /// <summary>
        /// Validates the new intercom, rejects duplicate ids within the same scene, and optionally
        /// provisions it on Docker before storing it. Failures are replied to the command's origin
        /// instead of being thrown.
        /// </summary>
        private async Task AddManualIntercomAsync(ICommand command)
        {
            var newIntercom = new Intercom(command)
            {
                Id = command.Id
            };

            if (string.IsNullOrEmpty(newIntercom.Id))
            {
                return;
            }

            // A true result from ErrorCheck means the parameters were invalid; the command is
            // flagged and answered without touching the data.
            if (newIntercom.ErrorCheck(command))
            {
                command.HasError = true;
                await apiService.ReplyAsync(command, command.Origin);
            }
            else if (dataService.Data.Intercoms.IdExists(newIntercom.Id, newIntercom.SceneId))
            {
                command.AddError($"ID {newIntercom.Id} has already been used");
                await apiService.ReplyAsync(command, command.Origin);
            }
            else
            {
                // Provisioning runs before the intercom is stored.
                if (newIntercom.ProvisionOnDocker)
                {
                    await dockerService.AddIntercom(newIntercom, command);
                }

                // Checked again after provisioning, so an error recorded on the command during it
                // keeps the intercom out of the data.
                if (!command.HasError)
                {
                    dataService.Data.Intercoms.Add(newIntercom);
                    // Type 7 intercoms receive an OnAir key at index 1 alongside the add.
                    if (newIntercom.Type == 7)
                    {
                        EnsureOnAirKey(commandPipelineService, newIntercom);
                    }
                    await EnsureIntercomIsAccessible(command);
                }
            }
        }

        /// <summary>
        /// Queues rather than executes the key add, so the key is created after the current command
        /// finishes instead of re-entering the pipeline now.
        /// </summary>
        private void EnsureOnAirKey(CommandPipelineService commandPipelineService, Intercom newIntercom)
        {
            commandPipelineService.EnqueueCommand(ApiCommand.Create().Key().Add(new Key
            {
                IntercomId = newIntercom.Id,
                Index = 1,
                Type = KeyTypes.OnAir
            }), this);
        }

        /// <summary>
        /// Makes the new intercom visible to the calling user by adopting it into each of their
        /// user groups that does not already grant it. Admin and super groups are skipped, since
        /// they are not given individual intercom entries here.
        /// </summary>
        private async Task EnsureIntercomIsAccessible(ICommand command)
        {
            var userId = apiService.User?.Id;
            // No authenticated API user (for example, an internally generated command) means no
            // group changes.
            if (string.IsNullOrEmpty(userId))
            {
                return;
            }

            var userGroups = securityService.GetCurrentUserGroups(userId);
            if (userGroups == null || string.IsNullOrEmpty(command.Id))
            {
                return;
            }

            foreach (var userGroup in userGroups)
            {
                if (!userGroup.IsAdmin && !userGroup.IsSuper && !userGroup.Intercoms.Contains(command.Id))
                {
                    await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().UserGroup(userGroup.Id).Adopt("Intercom", command.Id), this);
                }
            }
        }

        /// <summary>
        /// A real intercom needs an address and a device description of type ApiD in command.Meta.
        /// A missing address is recorded as an error. A missing or differently typed Meta returns
        /// silently with no error.
        /// </summary>
        private async Task AddRealIntercomAsync(ICommand command)
        {
            var ipAddress = command.GetParameter<string>("IpAddress");
            if (string.IsNullOrEmpty(ipAddress))
            {
                command.AddError("Missing IpAddress");
                return;
            }

            if (command.Meta is ApiD intercomApi)
            {
                var type = intercomApi.Main.Type;
                // Accepts device types 0–2 and 4–7. Any other type, such as 3 or 8, is ignored
                // without an error, so the command completes with nothing added.
                if (type is (>= 0 and <= 2) or (>= 4 and <= 7))
                {
                    await CreateRealIntercomAsync(intercomApi, ipAddress, command);
                }
            }
        }

        /// <summary>
        /// Deletes a node through the pipeline so its own removal logic runs. Unknown or empty ids
        /// are ignored.
        /// </summary>
        private async Task RemoveExistingNode(string nodeId)
        {
            if (string.IsNullOrEmpty(nodeId))
            {
                return;
            }

            var node = dataService.Data.Nodes.GetNode(nodeId);
            if (node != null)
            {
                await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Node(nodeId).Remove(), this);
            }
        }

        /// <summary>
        /// Builds the data intercom from the probed device API, filling gaps from command
        /// parameters. It then either refreshes a matching intercom or adds a new one, replacing
        /// any manually entered node at the same address.
        /// </summary>
        private async Task CreateRealIntercomAsync(ApiD intercomApi, string ipAddress, ICommand command)
        {
            var id = command.Id;
            if (string.IsNullOrEmpty(id))
            {
                return;
            }

            // This duplicate check uses a null scene, so it only concerns base intercoms; a scene
            // copy with the same id does not block creation.
            if (dataService.Data.Intercoms.IdExists(id, null))
            {
                command.AddError($"Intercom id {id} has already been used a new intercom can't be created.");
                await apiService.ReplyAsync(command, command.Origin);
                return;
            }

            var lwrpPort = command.GetParameter<int>("LwrpPort");
            var webPort = command.GetParameter<int?>("WebPort");
            var newIntercom = intercomApi.ToDataIntercom(null, ipAddress, true, webPort, lwrpPort);
            newIntercom.Id = id;
            // A device reporting type 0 falls back to the "Type" parameter. For example, device
            // type 0 with parameter Type=5 stores 5, while device type 4 keeps 4 whatever the
            // parameter says.
            newIntercom.Type = newIntercom.Type == 0 ? command.GetParameter<int>("Type") : newIntercom.Type;
            // Likewise, an empty device name is replaced by the "Name" parameter.
            newIntercom.Name = string.IsNullOrEmpty(newIntercom.Name) ? command.GetParameter<string>("Name") : newIntercom.Name;

            if (string.IsNullOrEmpty(newIntercom.Id))
            {
                return;
            }

            var existingIntercom = dataService.Data.Intercoms.GetIntercom(newIntercom.Id, null);
            if (existingIntercom != null)
            {
                UpdateRealIntercom(intercomApi, ipAddress, command, newIntercom, existingIntercom);
            }
            else
            {
                // A node entered by hand with the same address is removed, and the new intercom is
                // flagged as manually advertised in its place.
                var manualNode = dataService.Data.Nodes.FirstOrDefault(x => x.IpAddress == newIntercom.IpAddress && x.IsManual);
                if (manualNode != null && !string.IsNullOrEmpty(manualNode.Id))
                {
                    newIntercom.ManualAdvertisement = true;
                    await RemoveExistingNode(manualNode.Id);
                }
                AddRealIntercom(intercomApi, ipAddress, command, newIntercom);
            }
        }

        /// <summary>
        /// Completes a new intercom from the command and device data, stores it, and for type 7
        /// queues an OnAir key when the device itself reports one.
        /// </summary>
        private void AddRealIntercom(ApiD intercomApi, string ipAddress, ICommand command, Intercom newIntercom)
        {
            command.Id = newIntercom.Id;
            newIntercom.IsOnline = true;
            newIntercom.IpAddress = ipAddress;
            // Render budget is the type's base budget minus renderers already present on the
            // device. For example, a base of 8 with 3 reported renderers leaves 5.
            newIntercom.RenderBudget = rendererService.GetBaseRenderBudget(newIntercom.Type) - intercomApi.Renderers.Count;
            newIntercom.IsLink = command.GetParameter<bool>("IsLink");
            newIntercom.ExpansionsAllowed = command.GetParameter<bool>("ExpansionsAllowed");
            // Copies the intercom's values back into the command, so downstream consumers of this
            // command see the stored state.
            newIntercom.To(command);
            dataService.Data.Intercoms.Add(newIntercom);

            if (newIntercom.Type == 7)
            {
                // The null-conditional makes the result nullable: HasValue is false only when the
                // device has no Keys map. When no key is OnAir, the default pair has a null Key,
                // and int.TryParse fails on it, so no key is queued.
                var onAirKey = intercomApi.Main.Keys?.FirstOrDefault(x => x.Value.Type?.ToLower() == "onair");
                if (onAirKey.HasValue && int.TryParse(onAirKey.Value.Key, out _))
                {
                    commandPipelineService.EnqueueCommand(ApiCommand.Create().Key().Add(new Key
                    {
                        IntercomId = newIntercom.Id,
                        Index = 1,
                        Type = KeyTypes.OnAir
                    }), this);
                }
            }
        }

        /// <summary>
        /// Refreshes an existing intercom from the device probe in the same way as a new one.
        /// Unlike the add path, it queues the OnAir key for type 7 without checking whether the
        /// device reports one.
        /// </summary>
        private void UpdateRealIntercom(ApiD intercomApi, string ipAddress, ICommand command, Intercom newIntercom, Intercom targetIntercom)
        {
            if (targetIntercom == null)
            {
                return;
            }

            targetIntercom.IsOnline = true;
            targetIntercom.IpAddress = ipAddress;
            targetIntercom.RenderBudget = rendererService.GetBaseRenderBudget(targetIntercom.Type) - intercomApi.Renderers.Count;
            targetIntercom.IsLink = command.GetParameter<bool>("IsLink");
            targetIntercom.ExpansionsAllowed = command.GetParameter<bool>("ExpansionsAllowed");
            targetIntercom.To(command);
            // The command's id is aligned with the resolved intercom so later steps in
            // ProcessCommandAsync (caching, exclusion) use it.
            command.Id = newIntercom.Id;

            if (newIntercom.Type == 7)
            {
                commandPipelineService.EnqueueCommand(ApiCommand.Create().Key().Add(new Key
                {
                    IntercomId = newIntercom.Id,
                    Index = 1,
                    Type = KeyTypes.OnAir
                }), this);
            }
        }

        /// <summary>
        /// Creates a cached API model for the device only when none exists yet. An existing entry
        /// is left as is, including its Changed state.
        /// </summary>
        private void CacheApi(DataService dataService, string id, string sceneId)
        {
            if (ApiCache.DeviceApis.ContainsKey(id))
            {
                return;
            }

            var intercom = dataService.Data.Intercoms.GetIntercom(id, sceneId);
            if (intercom != null)
            {
                // GetValue<bool> yields false when the setting is absent, so filtering is off
                // unless configured.
                var api = ApiD.FromIntercom(intercom, dataService, configuration.GetValue<bool>("Panels:FilterCus"));
                // Marked changed so the freshly built model is treated as pending publication.
                api.Changed = true;
                ApiCache.DeviceApis[id] = api;
            }
        }

        /// <summary>
        /// Deletes the intercom, then cleans up what depended on it: its manual advertisement,
        /// scene items, group memberships, renderers, LWRP entry and Docker container. Each cleanup
        /// only runs if the shared removal helper reports success.
        /// </summary>
        private async Task PerformRemove(DataService dataService, CommandPipelineService commandPipelineService, SecurityService securityService, ICommand command, string id, string sceneId)
        {
            var targetIntercom = dataService.Data.Intercoms.GetIntercom(id, sceneId);
            if (targetIntercom == null)
            {
                return;
            }

            // Address and port are captured before removal, because they are needed to find the
            // matching advert and LWRP entry afterwards.
            var ipAddress = targetIntercom.IpAddress;
            int? lwrpPort = targetIntercom.LwrpPort;

            var removed = await CommandProcessorHelpers.PerformRemove(dataService.Data.Intercoms, id, sceneId, command, commandPipelineService, dataService, securityService);

            // Snapshotted with ToList before searching. A match needs both the same address and
            // the same LWRP port.
            var manualAdvertId = dataService.Data.ManualAdverts.ToList()
                .FirstOrDefault(x => x.IpAddress == ipAddress && x.LwrpPort == lwrpPort)?.Id;
            if (removed && manualAdvertId != null)
            {
                await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().ManualAdvert(manualAdvertId).Remove(), this);
            }

            if (removed)
            {
                RemoveAscociatedItems(command, id);
                // The LWRP entry and Docker container belong to the base intercom, so removing a
                // scene copy leaves them in place.
                if (string.IsNullOrEmpty(sceneId))
                {
                    await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Lwrp(ipAddress, lwrpPort).Remove(), this);
                }
            }

            if (removed && string.IsNullOrEmpty(sceneId))
            {
                await dockerService.RemoveIntercom(targetIntercom, command);
            }
        }

        /// <summary>
        /// Removes or releases everything that refers to the intercom within the command's scene.
        /// Each collection is copied with ToList before filtering, so the removals issued here do
        /// not change a collection while it is being enumerated. Every pipeline call is blocked on
        /// in turn, so they run one at a time in the order written.
        /// </summary>
        private void RemoveAscociatedItems(ICommand command, string intercomId)
        {
            if (string.IsNullOrEmpty(intercomId))
            {
                return;
            }

            var sceneId = command.GetParameter<string>("SceneId");

            dataService.Data.Sources.ToList()
                .Where(x => x.Node == intercomId && x.SceneId == sceneId).ToList()
                .ForEach(x => NukeSceneItem(command, x).GetAwaiter().GetResult());

            dataService.Data.Destinations.ToList()
                .Where(x => x.Node == intercomId && x.SceneId == sceneId).ToList()
                .ForEach(x => NukeSceneItem(command, x).GetAwaiter().GetResult());

            dataService.Data.GpiPorts.ToList()
                .Where(x => x.Node == intercomId && x.SceneId == sceneId).ToList()
                .ForEach(x => NukeSceneItem(command, x).GetAwaiter().GetResult());

            dataService.Data.GpoPorts.ToList()
                .Where(x => x.Node == intercomId && x.SceneId == sceneId).ToList()
                .ForEach(x => NukeSceneItem(command, x).GetAwaiter().GetResult());

            // Keys are matched both as keys on this intercom and, below, as keys elsewhere that
            // are assigned to it.
            dataService.Data.Keys.ToList()
                .Where(x => x.IntercomId == intercomId && x.SceneId == sceneId).ToList()
                .ForEach(x => NukeSceneItem(command, x).GetAwaiter().GetResult());

            dataService.Data.Keys.ToList()
                .Where(x => x.AssignmentId == intercomId && x.SceneId == sceneId).ToList()
                .ForEach(x => NukeSceneItem(command, x).GetAwaiter().GetResult());

            dataService.Data.GpiFixedFunctions.ToList()
                .Where(x => x.IntercomId == intercomId && x.SceneId == sceneId).ToList()
                .ForEach(x => NukeSceneItem(command, x).GetAwaiter().GetResult());

            dataService.Data.GpiFixedFunctions.ToList()
                .Where(x => x.IntercomId == intercomId && x.SceneId == sceneId).ToList()
                .ForEach(x => NukeSceneItem(command, x).GetAwaiter().GetResult());

            dataService.Data.GpiFunctions.ToList()
                .Where(x => x.IntercomId == intercomId && x.SceneId == sceneId).ToList()
                .ForEach(x => NukeSceneItem(command, x).GetAwaiter().GetResult());

            dataService.Data.GpoFunctions.ToList()
                .Where(x => x.IntercomId == intercomId && x.SceneId == sceneId).ToList()
                .ForEach(x => NukeSceneItem(command, x).GetAwaiter().GetResult());

            // Group and party line membership is released rather than the group being deleted.
            // These lists are not scene-filtered, but the scene id is passed with the release.
            dataService.Data.Groups
                .Where(x => x.Intercoms != null && x.Intercoms.Contains(intercomId)).ToList()
                .ForEach(x => commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Group(x.Id).Release("Intercom", intercomId, sceneId), this).GetAwaiter().GetResult());

            dataService.Data.PartyLines
                .Where(x => x.Intercoms != null && x.Intercoms.Contains(intercomId)).ToList()
                .ForEach(x => commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().PartyLine(x.Id).Release("Intercom", intercomId, sceneId), this).GetAwaiter().GetResult());

            // IFB intercom lists are grouped by key. A release is issued for every group
            // containing the id, so an IFB listing it under several keys receives several
            // releases.
            dataService.Data.Ifbs
                .Where(x => x.Intercoms != null).ToList()
                .ForEach(x =>
                {
                    foreach (var intercoms in x.Intercoms.Values)
                    {
                        if (intercoms.Contains(intercomId))
                        {
                            commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Ifb(x.Id).Release("Intercom", intercomId, sceneId), this).GetAwaiter().GetResult();
                        }
                    }
                });

            // Renderers are matched on device id alone, without a scene condition.
            dataService.Data.Renderers.ToList()
                .Where(x => x.DeviceId == intercomId).ToList()
                .ForEach(x => commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Renderer(x.Id).Remove(), this).GetAwaiter().GetResult());
        }

        /// <summary>
        /// Removes one scene member through the pipeline using its own command string and scene.
        /// The original command's origin is passed instead of this processor.
        /// </summary>
        private async Task NukeSceneItem<T>(ICommand command, T x) where T : ICommandStringMappable, ISceneMember
        {
            await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().CommandString(x.CommandString).ID(x.Id).Remove(x.SceneId), command.Origin);
        }

        /// <summary>
        /// Copies the keys of a dropped intercom onto the target intercom in the target's scene.
        /// Each copy gets a fresh id. Without MERGE, all of the target's keys are replaced; with
        /// MERGE, only target keys sharing an index with a dropped key are replaced.
        /// </summary>
        private void PerformAdoptIntercom(ICommand command, Intercom targetIntercom)
        {
            if (targetIntercom == null)
            {
                return;
            }

            var droppedIntercomId = command.GetParameter<string>("Intercom");
            if (string.IsNullOrEmpty(droppedIntercomId))
            {
                return;
            }

            // The dropped intercom is looked up in the target's scene, so adoption only works
            // between intercoms of the same scene.
            var droppedIntercom = dataService.Data.Intercoms.GetIntercom(droppedIntercomId, targetIntercom.SceneId);
            if (droppedIntercom == null)
            {
                return;
            }

            var merge = command.GetParameter<bool>("MERGE");
            if (!merge)
            {
                // Materialised with ToArray, because the removals change Data.Keys while these
                // keys are processed.
                var existingKeys = dataService.Data.Keys.Where(x => x.IntercomId == targetIntercom.Id && x.SceneId == targetIntercom.SceneId).ToArray();
                existingKeys.ForEach(x =>
                {
                    commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Key(x.Id).Remove(), this).GetAwaiter().GetResult();
                });

                var droppedKeys = dataService.Data.Keys.Where(x => x.IntercomId == droppedIntercom.Id && x.SceneId == droppedIntercom.SceneId).ToArray();
                droppedKeys.ForEach(x =>
                {
                    // Copied via JSON so the dropped intercom's key object is left untouched when
                    // the copy is re-pointed at the target.
                    var copy = DeepCopyByJsonSerializer.DeepCopyByJson(x);
                    if (copy != null)
                    {
                        copy.IntercomId = targetIntercom.Id;
                        copy.SceneId = targetIntercom.SceneId;
                        copy.Id = Data.GenerateId();
                        var addCommand = ApiCommand.Create().Key(copy.Id).Add(copy);
                        commandPipelineService.ExecuteCommandAsync(addCommand, this).GetAwaiter().GetResult();
                    }
                });
            }
            else
            {
                var existingKeys = dataService.Data.Keys.Where(x => x.IntercomId == targetIntercom.Id && x.SceneId == targetIntercom.SceneId).ToArray();
                var newKeys = dataService.Data.Keys.Where(x => x.IntercomId == droppedIntercom.Id && x.SceneId == droppedIntercom.SceneId).ToArray();
                // For example, target indices 1,2,3 with dropped indices 2,4: only the target key
                // at 2 is removed. The result is 1 and 3 kept, plus copies at 2 and 4.
                var clashingKeys = existingKeys.Where(x => newKeys.Any(y => y.Index == x.Index));

                clashingKeys.ForEach(x =>
                {
                    commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Key(x.Id).Remove(), this).GetAwaiter().GetResult();
                });

                newKeys.ForEach(x =>
                {
                    var copy = DeepCopyByJsonSerializer.DeepCopyByJson(x);
                    if (copy != null)
                    {
                        copy.IntercomId = targetIntercom.Id;
                        copy.SceneId = targetIntercom.SceneId;
                        copy.Id = Data.GenerateId();
                        var addCommand = ApiCommand.Create().Key(copy.Id).Add(copy);
                        commandPipelineService.ExecuteCommandAsync(addCommand, this).GetAwaiter().GetResult();
                    }
                });
            }
        }

        /// <summary>
        /// Detaches an expansion panel from this intercom. An unknown panel or a null panel list
        /// leaves it unchanged.
        /// </summary>
        private void PerformReleaseExpansion(ICommand command, Intercom targetIntercom)
        {
            if (targetIntercom == null)
            {
                return;
            }

            var expansionId = command.GetParameter<string>("ExpansionPanel");
            if (!string.IsNullOrEmpty(expansionId) && targetIntercom.ExpansionPanels != null && targetIntercom.ExpansionPanels.Contains(expansionId))
            {
                targetIntercom.ExpansionPanels.Remove(expansionId);
            }
        }

        /// <summary>
        /// Gives an expansion panel to the target intercom. Every other intercom holding it is
        /// first sent a release, so after adoption this intercom is the only holder among those
        /// checked.
        /// </summary>
        private async Task PerformAdoptExpansionAsync(ICommand command, Intercom targetIntercom)
        {
            if (targetIntercom == null)
            {
                return;
            }

            var expansionId = command.GetParameter<string>("ExpansionPanel");
            // Nothing happens if the target has no panel list or already holds the panel.
            if (string.IsNullOrEmpty(expansionId) || targetIntercom.ExpansionPanels == null || targetIntercom.ExpansionPanels.Contains(expansionId))
            {
                return;
            }

            foreach (var intercom in dataService.Data.Intercoms)
            {
                if (intercom.Id != targetIntercom.Id && intercom.ExpansionPanels != null && intercom.ExpansionPanels.Contains(expansionId))
                {
                    await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Intercom(intercom.Id).Release("ExpansionPanel", expansionId), this);
                }
            }

            targetIntercom.ExpansionPanels.Add(expansionId);
        }

        /// <summary>
        /// Applies a generic property update, then reacts to what changed by comparing against a
        /// copy taken beforehand. It handles online/error transitions, credential changes, Docker
        /// placement, a renamed intercom, and DoNotRender.
        /// </summary>
        private async Task PerformUpdate(ICommand command, string id, Intercom targetIntercom)
        {
            if (targetIntercom == null)
            {
                return;
            }

            // The deep copy is the "before" snapshot; the helpers below compare it to the updated
            // live object.
            var originalIntercom = DeepCopyByJsonSerializer.DeepCopyByJson(targetIntercom);
            if (originalIntercom == null || string.IsNullOrEmpty(targetIntercom.Id))
            {
                return;
            }

            // Panel ownership is never set by a plain update; it changes only through the adopt
            // and release operators.
            if (command.ContainsParameter("ExpansionPanels", true))
            {
                command.Parameters.Remove("ExpansionPanels");
            }

            CommandProcessorHelpers.PerformUpdate(dataService.Data.Intercoms, id, command);
            HandlePanelCommingOnline(targetIntercom, originalIntercom);
            await HandleCredentialsChanged(commandPipelineService, targetIntercom, originalIntercom.WebUsername, originalIntercom.WebPassword);
            await HandleDockerChanged(command, targetIntercom, originalIntercom);
            await FixPanelNodeItems(targetIntercom, originalIntercom.Name);

            if (targetIntercom.DoNotRender)
            {
                var renderers = dataService.Data.Renderers.Where(x => x.DeviceId == id).ToArray();
                if (renderers != null && renderers.Length != 0)
                {
                    foreach (var renderer in renderers)
                    {
                        await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Renderer(renderer.Id).Remove(), this);
                    }
                }
            }
        }

        private async Task HandleDockerChanged(ICommand command, Intercom targetIntercom, Intercom originalIntercom)
        {
            if (targetIntercom == null || !DockerDetailsChanged(targetIntercom, originalIntercom))
            {
                return;
            }

            if (string.IsNullOrEmpty(command.GetParameter<string>("DockerServer")))
            {
                // When the command names no Docker server, the one matching the previous instance
                // is used. It may match by id or by host.
                var dockerServer = dataService.Data.DockerServers.FirstOrDefault(x => x.Id == originalIntercom.DockerInstance || x.Host == originalIntercom.DockerInstance);
                if (dockerServer != null)
                {
                    command.Parameters.AddOrUpdate("DockerServer".ToUpper(), dockerServer.Id);
                }
            }

            if (string.IsNullOrEmpty(command.GetParameter<string>("DockerCoreIndex")))
            {
                // The previous core index is carried forward when the command does not supply one,
                // so provisioning sees a complete placement.
                command.Parameters.AddOrUpdate("DockerCoreIndex".ToUpper(), originalIntercom.DockerCoreIndex);
            }

            // The old container is removed only for commands whose origin is "InfinityApiService";
            // updates from any other origin only add the new one.
            if (!string.IsNullOrEmpty(originalIntercom.DockerInstance) && command.Origin == "InfinityApiService")
            {
                await dockerService.RemoveIntercom(originalIntercom, command);
            }

            if (!string.IsNullOrEmpty(targetIntercom.DockerInstance))
            {
                await dockerService.AddIntercom(targetIntercom, command);
            }
        }

        /// <summary>
        /// Any difference in instance, image or core index counts as a Docker change.
        /// </summary>
        private static bool DockerDetailsChanged(Intercom targetIntercom, Intercom originalIntercom)
        {
            return originalIntercom.DockerInstance != targetIntercom.DockerInstance
                || targetIntercom.DockerImageId != originalIntercom.DockerImageId
                || targetIntercom.DockerCoreIndex != originalIntercom.DockerCoreIndex;
        }

        private async Task HandleCredentialsChanged(CommandPipelineService commandPipelineService, Intercom targetIntercom, string originalWebUserName, string originalWebPassword)
        {
            if (targetIntercom == null)
            {
                return;
            }

            // Either credential differing triggers the reset. It clears the unauthorised flag,
            // returns a Docker-provisioned manual panel to non-manual without an error flag, and
            // removes the LWRP entry for the intercom's address and port.
            if (originalWebPassword != targetIntercom.WebPassword || originalWebUserName != targetIntercom.WebUsername)
            {
                await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Intercom(targetIntercom.Id).Update().AddParameter("IsUnAuthorized", false), this);

                if (targetIntercom.ProvisionOnDocker && targetIntercom.IsManual)
                {
                    await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Intercom(targetIntercom.Id).Update().AddParameter("IsManual", false).AddParameter("IsErrorState", false), this);
                }

                await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Lwrp(targetIntercom.IpAddress, targetIntercom.LwrpPort).Remove(), this);
            }
        }

        /// <summary>
        /// Flags the cached API model as changed when the panel has just come online or just left
        /// the error state. Without a cached entry, nothing happens.
        /// </summary>
        private static void HandlePanelCommingOnline(Intercom targetIntercom, Intercom originalIntercom)
        {
            if (targetIntercom == null || originalIntercom == null || string.IsNullOrEmpty(targetIntercom.Id))
            {
                return;
            }

            if (IsNowOnline(targetIntercom, originalIntercom) || NoLongerInError(targetIntercom, originalIntercom))
            {
                if (ApiCache.DeviceApis.TryGetValue(targetIntercom.Id, out var api))
                {
                    api.Changed = true;
                }
            }
        }

        private static bool IsNowOnline(Intercom targetIntercom, Intercom originalIntercom)
        {
            return targetIntercom.IsOnline && !originalIntercom.IsOnline;
        }

        private static bool NoLongerInError(Intercom targetIntercom, Intercom originalIntercom)
        {
            return !targetIntercom.IsErrorState && originalIntercom.IsErrorState;
        }

        /// <summary>
        /// After a rename, items that stored the old name as their node reference are pointed at
        /// the new name; an unchanged name skips all four passes.
        /// </summary>
        private async Task FixPanelNodeItems(Intercom targetIntercom, string originalName)
        {
            if (targetIntercom == null)
            {
                return;
            }

            if (targetIntercom.Name != originalName)
            {
                await FixSources(targetIntercom, originalName);
                await FixDestinations(targetIntercom, originalName);
                await FixGpiFunctions(targetIntercom, originalName);
                await FixGpoFunctions(targetIntercom, originalName);
            }
        }

        private async Task FixGpoFunctions(Intercom targetIntercom, string originalName)
        {
            foreach (var gpoFunction in dataService.Data.GpoFunctions)
            {
                if (gpoFunction.Node == originalName)
                {
                    await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().GpoFunction(gpoFunction.Id).Update().AddParameter("Node", targetIntercom.Name), this);
                }
            }
        }

        private async Task FixGpiFunctions(Intercom targetIntercom, string originalName)
        {
            foreach (var gpiFunction in dataService.Data.GpiFunctions)
            {
                if (gpiFunction.IntercomId == originalName)
                {
                    await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().GpiFunction(gpiFunction.Id).Update().AddParameter("IntercomId", targetIntercom.Name), this);
                }
            }
        }

        private async Task FixDestinations(Intercom targetIntercom, string originalName)
        {
            foreach (var destination in dataService.Data.Destinations)
            {
                if (destination.Node == originalName)
                {
                    await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Destination(destination.Id).Update().AddParameter("Node", targetIntercom.Name), this);
                }
            }
        }

        private async Task FixSources(Intercom targetIntercom, string originalName)
        {
            foreach (var source in dataService.Data.Sources)
            {
                if (source.Node == originalName)
                {
                    await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Source(source.Id).Update().AddParameter("Node", targetIntercom.Name), this);
                }
            }
        }
    }
}
