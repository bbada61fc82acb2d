/*
 * Manages scenes, which are stored copies of live members (intercoms, sources, destinations,
 * ports, functions, groups and so on) tagged with a scene id. ProcessCommandAsync dispatches each
 * scene command by operator. Add creates an empty scene, snapshots the live state into a scene, or
 * clones one scene into another. Adopt and Release copy one live member into a scene or remove
 * that copy. Remove deletes a scene, its members and any LastSceneAction references to it. All of
 * these read and change the shared lists in _dataService.Data in place, and some steps send
 * follow-up commands back through the command pipeline.
 */
using Infinity.Server.Services.InfinityApi;
using Infinity.Server.Services.Security;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Dtos.Attributes;
using Infinity.Shared.Helpers;
using Infinity.Shared.Tools;
using System.Reflection;
using SharpCompress;

namespace Infinity.Server.Services.CommandPipeline.CommandProcessors
{
    public class SceneCommandProcessor : ICommandProcessor
    {
        /// <summary>
        /// Used both as the command parameter name read in PerformQuery and as the key under which
        /// the watch list is stored in the client's property bag.
        /// </summary>
        public const string WATCH_LIST_PARAMETER = "Watch";
        /// <summary>
        /// Name of the Add parameter that selects a snapshot of the live state; only its presence
        /// matters, not its value.
        /// </summary>
        private const string snapshotString = "SNAPSHOT";
        /// <summary>
        /// Name of the Add parameter whose value is the id of the scene to clone from.
        /// </summary>
        private const string cloneString = "CLONE";
        private DataService _dataService;
        private InfinityApiService _infinityApiService;
        private CommandPipelineService _commandPipelineService;
        private SecurityService _securityService;

        /// <summary>
        /// Chooses one of three Add paths: a non-empty CLONE parameter clones that scene into the
        /// command's id, otherwise a non-empty SNAPSHOT parameter copies the live state, otherwise
        /// a plain new scene is added through the shared helper. An empty command id skips all
        /// three paths.
        /// </summary>
        private async Task PerformAdd(ICommand command)
        {
            string id = command.Id;
            if (!string.IsNullOrEmpty(id))
            {
                // CLONE is checked before SNAPSHOT, so a command carrying both is treated as a
                // clone.
                string? cloneParam = command.GetParameter<string>(cloneString);
                if (!string.IsNullOrEmpty(cloneParam))
                {
                    //we are cloning
                    await PerformSnapshot(id, command, cloneParam);
                }
                else
                {
                    //we are either snapshotting or creating a new scene
                    string? snapShotParam = command.GetParameter<string>(snapshotString);
                    if (string.IsNullOrEmpty(snapShotParam))
                    {
                        //we are creating a new scene
                        await CommandProcessorHelpers.PerformAdd<Scene>(_dataService.Data.Scenes, command, _commandPipelineService, _dataService, _securityService);
                    }
                    else
                    {
                        //we are snapshotting
                        await PerformSnapshot(id, command, null);
                    }
                }
            }
            // This step runs after any of the add paths, whether or not they succeeded. It makes
            // every group of the calling user that lacks the scene adopt it, by dispatching a
            // separate adopt command.
            string? caller = _infinityApiService.User?.Id;
            if (!string.IsNullOrEmpty(caller))
            {
                List<UserGroup>? userGroups = _securityService.GetCurrentUserGroups(caller);
                // The non-empty id check also covers the case where the add paths above were
                // skipped, so no adopt command is built without a scene id.
                if (userGroups != null && !string.IsNullOrEmpty(command.Id))
                {
                    foreach (UserGroup ug in userGroups)
                    {
                        if (!ug.Groups.Contains(command.Id!))
                        {
                            // Only a group that is both admin and super is skipped; a group with
                            // just one of the two flags still gets the adopt command.
                            if (!ug.IsAdmin || !ug.IsSuper)
                            {
                                // Builds a user-group command addressed to ug.Id that adopts the
                                // scene id under this command's command string, and then runs it
                                // through the pipeline.
                                var adoptCommand = ApiCommandHelpers.Adopt(ApiCommandHelpers.UserGroup(ApiCommand.Create(), ug.Id), command.CommandString.ToString(), command.Id);
                                await _commandPipelineService.ExecuteCommandAsync(adoptCommand, this);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Fills the scene with copies of every scene-member list. With a null fromSceneId the
        /// copies come from members whose SceneId is null (the live state); otherwise they come
        /// from the named source scene. The scene is created first if needed, and a CHANGED notice
        /// is broadcast at the end.
        /// </summary>
        private async Task PerformSnapshot(string sceneId, ICommand command, string? fromSceneId)
        {
            // The target scene's items are cleared first, so snapshotting into an existing scene
            // replaces its contents instead of adding a second copy of each member.
            RemoveSceneItems(sceneId);
            // If the scene can't be found or created, nothing is copied, but the CHANGED broadcast
            // below still goes out.
            var scene = await FindOrCreateScene(sceneId, command);
            if (scene != null)
            {
                // Walks every property of the data root by reflection, so the member lists don't
                // have to be named one by one; CloneParameter filters out the properties that
                // aren't scene-member lists.
                PropertyInfo[] parameters = _dataService.Data.GetType().GetProperties();
                if (parameters != null && parameters.Length != 0)
                {
                    foreach (PropertyInfo parameter in parameters)
                    {
                        CloneParameter(sceneId, parameter, fromSceneId);
                    }
                }
            }
            ApiCommand fireAndForget = ApiCommandHelpers.AddParameter(ApiCommandHelpers.Scene(ApiCommand.Create(), sceneId), "CHANGED", true);
            await _infinityApiService.BroadcastAsync(fireAndForget);
        }
        /// <summary>
        /// Copies the matching members of one data-root property, if that property is a collection
        /// of ISceneMember items. Each known member type is cast to its concrete List&lt;T&gt; so
        /// that the generic CloneSceneObjects can be called with a typed list.
        /// </summary>
        private void CloneParameter(string sceneId, PropertyInfo parameter, string? fromSceneId)
        {
            //check if this parameter is an Ienumerable list
            Type? type = parameter?.PropertyType?.BaseType;
            if (type != null && type.GenericTypeArguments != null && type.GenericTypeArguments.Length > 0)
            {
                Type genericType = type.GenericTypeArguments[0];
                // The interface is looked up by its simple name, so any interface called
                // ISceneMember, in any namespace, would match.
                bool isSceneMemeber = genericType.GetInterface("ISceneMember") != null;
                if (isSceneMemeber)
                {
                    if (parameter != null)
                    {
                        // An ISceneMember type not listed in this chain is ignored, and so is a
                        // property whose value isn't a List of that exact type.
                        if (genericType == typeof(Intercom))
                        {
                            if (parameter.GetValue(_dataService.Data) is List<Intercom> list)
                            {
                                CloneSceneObjects(list, sceneId, fromSceneId);
                            }
                        }
                        else if (genericType == typeof(Source))
                        {
                            if (parameter.GetValue(_dataService.Data) is List<Source> list)
                            {
                                CloneSceneObjects(list, sceneId, fromSceneId);
                            }
                        }
                        else if (genericType == typeof(Destination))
                        {
                            if (parameter.GetValue(_dataService.Data) is List<Destination> list)
                            {
                                CloneSceneObjects(list, sceneId, fromSceneId);
                            }
                        }
                        else if (genericType == typeof(Group))
                        {
                            if (parameter.GetValue(_dataService.Data) is List<Group> list)
                            {
                                CloneSceneObjects(list, sceneId, fromSceneId);
                            }
                        }
                        else if (genericType == typeof(Ifb))
                        {
                            if (parameter.GetValue(_dataService.Data) is List<Ifb> list)
                            {
                                CloneSceneObjects(list, sceneId, fromSceneId);
                            }
                        }
                        else if (genericType == typeof(VirtualPort))
                        {
                            if (parameter.GetValue(_dataService.Data) is List<VirtualPort> list)
                            {
                                CloneSceneObjects(list, sceneId, fromSceneId);
                            }
                        }
                        else if (genericType == typeof(PartyLine))
                        {
                            if (parameter.GetValue(_dataService.Data) is List<PartyLine> list)
                            {
                                CloneSceneObjects(list, sceneId, fromSceneId);
                            }
                        }
                        else if (genericType == typeof(Key))
                        {
                            if (parameter.GetValue(_dataService.Data) is List<Key> list)
                            {
                                CloneSceneObjects(list, sceneId, fromSceneId);
                            }
                        }
                        else if (genericType == typeof(GpiFunction))
                        {
                            if (parameter.GetValue(_dataService.Data) is List<GpiFunction> list)
                            {
                                CloneSceneObjects(list, sceneId, fromSceneId);
                            }
                        }
                        else if (genericType == typeof(GpiFixedFunction))
                        {
                            if (parameter.GetValue(_dataService.Data) is List<GpiFixedFunction> list)
                            {
                                CloneSceneObjects(list, sceneId, fromSceneId);
                            }
                        }
                        else if (genericType == typeof(GpoFunction))
                        {
                            if (parameter.GetValue(_dataService.Data) is List<GpoFunction> list)
                            {
                                CloneSceneObjects(list, sceneId, fromSceneId);
                            }
                        }
                        else if (genericType == typeof(GpoFixedFunction))
                        {
                            if (parameter.GetValue(_dataService.Data) is List<GpoFixedFunction> list)
                            {
                                CloneSceneObjects(list, sceneId, fromSceneId);
                            }
                        }
                        else if (genericType == typeof(GpiPort))
                        {
                            if (parameter.GetValue(_dataService.Data) is List<GpiPort> list)
                            {
                                CloneSceneObjects(list, sceneId, fromSceneId);
                            }
                        }
                        else if (genericType == typeof(GpoPort))
                        {
                            if (parameter.GetValue(_dataService.Data) is List<GpoPort> list)
                            {
                                CloneSceneObjects(list, sceneId, fromSceneId);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Appends a deep copy of every item whose SceneId equals fromSceneId, with its SceneId set
        /// to sceneId. Ids are kept, so a member is told apart from its copies by the (Id, SceneId)
        /// pair. For example, a live Source with Id "s1" and SceneId null, snapshotted into scene
        /// "A", adds a Source with Id "s1" and SceneId "A".
        /// </summary>
        private static void CloneSceneObjects<T>(List<T> targetList, string sceneId, string? fromSceneId) where T : ISceneMember
        {
            if (targetList != null && targetList.Count > 0)
            {
                if (!string.IsNullOrEmpty(sceneId))
                {
                    // The matches are taken with ToList before anything is added, because adding
                    // to targetList while it is still being enumerated would throw.
                    List<T> fromTargetList = targetList.Where(x => x.SceneId == fromSceneId).ToList();
                    List<T> cloneTargetList = new();
                    foreach (var t in fromTargetList)
                    {
                        // The copy is made through a JSON round trip, so the scene copy shares no
                        // object references with the original. A copy that comes back null is
                        // dropped.
                        var t1 = Infinity.Shared.Tools.DeepCopyByJsonSerializer.DeepCopyByJson(t);
                        if (t1 != null)
                        {
                            t1.SceneId = sceneId;
                            cloneTargetList.Add(t1);
                        }
                    }
                    if (cloneTargetList.Count > 0)
                    {
                        // All copies are added in one batch after the loop, which also keeps the
                        // new items out of the filter above.
                        targetList.AddRange(cloneTargetList);
                    }
                }
            }
        }
        /// <summary>
        /// Each member kind is checked on its own, so one command can adopt members of several
        /// kinds into the same scene at once. The scene id is the command's id.
        /// </summary>
        public void HandleAdopt(ICommand command)
        {
            if (command.ContainsParameter(nameof(Intercom), true))
            {
                HandleAdoptMember(command, CommandStrings.Intercom, _dataService.Data.Intercoms);
            }
            if (command.ContainsParameter(nameof(Source), true))
            {
                HandleAdoptMember(command, CommandStrings.Source, _dataService.Data.Sources);
            }
            if (command.ContainsParameter(nameof(Destination), true))
            {
                HandleAdoptMember(command, CommandStrings.Destination, _dataService.Data.Destinations);
            }
            if (command.ContainsParameter(nameof(GpiPort), true))
            {
                HandleAdoptMember(command, CommandStrings.GpiPort, _dataService.Data.GpiPorts);
            }
            if (command.ContainsParameter(nameof(GpiFixedFunction), true))
            {
                HandleAdoptMember(command, CommandStrings.GpiFixedFunction, _dataService.Data.GpiFixedFunctions);
            }
            if (command.ContainsParameter(nameof(GpiFunction), true))
            {
                HandleAdoptMember(command, CommandStrings.GpiFunction, _dataService.Data.GpiFunctions);
            }
            if (command.ContainsParameter(nameof(GpoPort), true))
            {
                HandleAdoptMember(command, CommandStrings.GpoPort, _dataService.Data.GpoPorts);
            }
            if (command.ContainsParameter(nameof(GpoFixedFunction), true))
            {
                HandleAdoptMember(command, CommandStrings.GpoFixedFunction, _dataService.Data.GpoFixedFunctions);
            }
            if (command.ContainsParameter(nameof(GpiFunction), true)) //intentionally GpiFunction because no Gpo directly on a group
            {
                HandleAdoptMember(command, CommandStrings.GpoFunction, _dataService.Data.GpoFunctions);
            }
            if (command.ContainsParameter(nameof(Group), true))
            {
                HandleAdoptMember(command, CommandStrings.Group, _dataService.Data.Groups);
            }
            if (command.ContainsParameter(nameof(Ifb), true))
            {
                HandleAdoptMember(command, CommandStrings.Ifb, _dataService.Data.Ifbs);
            }
            if (command.ContainsParameter(nameof(PartyLine), true))
            {
                HandleAdoptMember(command, CommandStrings.PartyLine, _dataService.Data.PartyLines);
            }
            if (command.ContainsParameter(nameof(VirtualPort), true))
            {
                HandleAdoptMember(command, CommandStrings.VirtualPort, _dataService.Data.VirtualPorts);
            }
        }
        /// <summary>
        /// Copies the live member of type T named by the command into the scene. It does nothing
        /// when the scene id or member id is empty, and records an error on the command if the live
        /// member or the scene is missing, or if the scene already holds that member.
        /// </summary>
        private void HandleAdoptMember<T>(ICommand command, CommandStrings commandString, IList<T> list) where T : DataObjectBase, ISceneMember
        {
            string sceneId = command.Id;
            if (!string.IsNullOrEmpty(sceneId))
            {
                // The member id is read from the parameter named after T, e.g. "GpoFunction" when
                // T is GpoFunction. When that parameter is missing, memberId is empty and the call
                // returns without an error.
                string memberId = command.GetParameter<string>(typeof(T).Name);
                if (!string.IsNullOrEmpty(memberId))
                {
                    // Only live members, those with a null or empty SceneId, count as the source
                    // of the copy.
                    T? member = FindMember(list, memberId);
                    if (member != null)
                    {
                        var scene = FindScene(sceneId);
                        if (scene != null)
                        {
                            // Checks the (SceneId, Id) pair, so a member can sit in many scenes
                            // but only once in each.
                            var existing = list.FirstOrDefault(x => x.SceneId == sceneId && x.Id == memberId);
                            if (existing == null)
                            {
                                // A JSON deep copy is used, as in CloneSceneObjects, so the scene
                                // copy can be changed without touching the live member.
                                var newMember = Infinity.Shared.Tools.DeepCopyByJsonSerializer.DeepCopyByJson(member);
                                if (newMember != null)
                                {
                                    newMember.SceneId = sceneId;
                                    list.Add(newMember);
                                }
                            }
                            else
                            {
                                // Failures are recorded on the command with AddError instead of
                                // being thrown, so the other member kinds in the same command are
                                // still processed.
                                command.AddError($"can't add {commandString} to scene {sceneId} because it already exists in the scene.");
                            }
                        }
                        else
                        {
                            command.AddError($"can't add {commandString} to scene {sceneId} because the scene {sceneId} doesn't exist.");
                        }
                    }
                    else
                    {
                        command.AddError($"can't add {commandString} to scene {sceneId} because the {commandString} {memberId} doesn't exist in the live state.");
                    }
                }
            }
        }
        /// <summary>
        /// All four services are required. The constructor marks this processor as the handler for
        /// Scene commands through CommandString.
        /// </summary>
        public SceneCommandProcessor(DataService dataService, InfinityApiService apiService, CommandPipelineService commandPipelineService, SecurityService securityService)
        {
            _dataService = dataService;
            _infinityApiService = apiService;
            _commandPipelineService = commandPipelineService;
            _securityService = securityService;
            CommandString = CommandStrings.Scene;
        }
        [Ignore]
        public CommandStrings CommandString { get; }
        /// <summary>
        /// Operators not listed in the switch are ignored without error. Update is the only path
        /// that runs synchronously.
        /// </summary>
        public async Task ProcessCommandAsync(ICommand command)
        {
            string id = command.Id;
            switch (command.CommandOperator)
            {
                case CommandOperators.Add:
                    await PerformAdd(command);
                    break;
                case CommandOperators.Update:
                    CommandProcessorHelpers.PerformUpdate<Scene>(_dataService.Data.Scenes, id, command);
                    break;
                case CommandOperators.Remove:
                    await PerformRemove(id, command);
                    break;
                case CommandOperators.Query:
                    await PerformQuery(id, command);
                    break;
                case CommandOperators.Adopt:
                    HandleAdopt(command);
                    break;
                case CommandOperators.Release:
                    HandleRelease(command);
                    break;
            }
        }
        /// <summary>
        /// The new scene is added through the pipeline rather than directly, so the scene is looked
        /// up again afterwards. The result can still be null if that add didn't take effect.
        /// </summary>
        private async Task<Scene?> FindOrCreateScene(string sceneId, ICommand command)
        {
            Scene? existing = FindScene(sceneId);
            if (existing == null)
            {
                await AddNewScene(sceneId, command);
                existing = FindScene(sceneId);
            }
            return existing;
        }
        /// <summary>
        /// The scene is marked as manual and takes its name from the command's Name parameter, or
        /// "new scene" when that is absent. It is dispatched through the pipeline with this
        /// processor as the second argument.
        /// </summary>
        private async Task AddNewScene(string sceneId, ICommand command)
        {
            string name = command.GetParameter<string>("Name") ?? "new scene";
            Scene scene = new Scene()
            {
                Id = sceneId,
                Name = name,
                IsManual = true
            };
            ApiCommand fireAndForget = ApiCommandHelpers.SupressBroadcast(ApiCommandHelpers.Add(ApiCommandHelpers.Scene(ApiCommand.Create(), sceneId), scene));
            await _commandPipelineService.ExecuteCommandAsync(fireAndForget, this);
        }
        /// <summary>
        /// Returns the first member with the given id whose SceneId is null or empty, which is its
        /// live instance and never a scene copy.
        /// </summary>
        private static T? FindMember<T>(IList<T> list, string memberId) where T : ISceneMember
        {
            var member = list.FirstOrDefault(x => x.Id == memberId && String.IsNullOrEmpty(x.SceneId));
            return member;
        }
        private Scene? FindScene(string sceneId)
        {
            return _dataService.Data.Scenes.GetScene(sceneId);
        }
        /// <summary>
        /// Saves the command's Watch array in the caller's client property bag, replacing any
        /// earlier list, and then runs the shared scene query. When the caller has no property bag,
        /// neither the watch list nor the query runs.
        /// </summary>
        private async Task PerformQuery(string id, ICommand command)
        {
            Dictionary<string, object>? clientPropertyBag = this._infinityApiService.GetClientPropertyBag();
            if (clientPropertyBag != null)
            {
                string[] watchList = command.GetParameter<string[]>($"{WATCH_LIST_PARAMETER}");
                // The key is checked first because Dictionary.Add throws on a duplicate key, which
                // a repeated query from the same client would cause.
                if (clientPropertyBag.ContainsKey(WATCH_LIST_PARAMETER))
                {
                    clientPropertyBag[WATCH_LIST_PARAMETER] = watchList;
                }
                else
                {
                    clientPropertyBag.Add(WATCH_LIST_PARAMETER, watchList);
                }
                await CommandProcessorHelpers.PerformQueryAsync<Scene>(_dataService.Data.Scenes, id, null, _infinityApiService, command.Origin);
            }
        }
        /// <summary>
        /// Mirrors HandleAdopt: every member kind present in the command is released from the scene
        /// named by the command id, each on its own.
        /// </summary>
        public void HandleRelease(ICommand command)
        {
            if (command.ContainsParameter(nameof(Intercom), true))
            {
                HandleReleaseMember(command, CommandStrings.Intercom, _dataService.Data.Intercoms);
            }
            if (command.ContainsParameter(nameof(Source), true))
            {
                HandleReleaseMember(command, CommandStrings.Source, _dataService.Data.Sources);
            }
            if (command.ContainsParameter(nameof(Destination), true))
            {
                HandleReleaseMember(command, CommandStrings.Destination, _dataService.Data.Destinations);
            }
            if (command.ContainsParameter(nameof(GpiPort), true))
            {
                HandleReleaseMember(command, CommandStrings.GpiPort, _dataService.Data.GpiPorts);
            }
            if (command.ContainsParameter(nameof(GpiFixedFunction), true))
            {
                HandleReleaseMember(command, CommandStrings.GpiFixedFunction, _dataService.Data.GpiFixedFunctions);
            }
            if (command.ContainsParameter(nameof(GpiFunction), true))
            {
                HandleReleaseMember(command, CommandStrings.GpiFunction, _dataService.Data.GpiFunctions);
            }
            if (command.ContainsParameter(nameof(GpoPort), true))
            {
                HandleReleaseMember(command, CommandStrings.GpoPort, _dataService.Data.GpoPorts);
            }
            if (command.ContainsParameter(nameof(GpoFixedFunction), true))
            {
                HandleReleaseMember(command, CommandStrings.GpoFixedFunction, _dataService.Data.GpoFixedFunctions);
            }
            if (command.ContainsParameter(nameof(GpiFunction), true)) //intentially gpifunction becuause gpo have to be on a group
            {
                HandleReleaseMember(command, CommandStrings.GpoFunction, _dataService.Data.GpoFunctions);
            }
            if (command.ContainsParameter(nameof(Group), true))
            {
                HandleReleaseMember(command, CommandStrings.Group, _dataService.Data.Groups);
            }
            if (command.ContainsParameter(nameof(Ifb), true))
            {
                HandleReleaseMember(command, CommandStrings.Ifb, _dataService.Data.Ifbs);
            }
            if (command.ContainsParameter(nameof(PartyLine), true))
            {
                HandleReleaseMember(command, CommandStrings.PartyLine, _dataService.Data.PartyLines);
            }
            if (command.ContainsParameter(nameof(VirtualPort), true))
            {
                HandleReleaseMember(command, CommandStrings.VirtualPort, _dataService.Data.VirtualPorts);
            }
        }
        /// <summary>
        /// Removes the scene copy of one member. The live member must still exist; if it doesn't,
        /// an error is recorded even when a scene copy remains. An empty scene id or member id
        /// makes it return without an error.
        /// </summary>
        private void HandleReleaseMember<T>(ICommand command, CommandStrings commandString, IList<T> list) where T : DataObjectBase, ISceneMember
        {
            string sceneId = command.Id;
            if (!string.IsNullOrEmpty(sceneId))
            {
                string memberId = command.GetParameter<string>(typeof(T).Name);
                if (!string.IsNullOrEmpty(memberId))
                {
                    T? member = FindMember(list, memberId);
                    if (member != null)
                    {
                        var scene = FindScene(sceneId);
                        if (scene != null)
                        {
                            // Removes only the copy in this scene; copies of the same member in
                            // other scenes and the live member stay in place.
                            var existing = list.FirstOrDefault(x => x.SceneId == sceneId && x.Id == memberId);
                            if (existing != null)
                            {
                                list.Remove(existing);
                            }
                            else
                            {
                                command.AddError($"can't remove {commandString} from scene {sceneId} because it doesn't exists in the scene.");
                            }
                        }
                        else
                        {
                            command.AddError($"can't remove {commandString} from scene {sceneId} because the scene {sceneId} doesn't exist.");
                        }
                    }
                    else
                    {
                        command.AddError($"can't remove {commandString} from scene {sceneId} because the {commandString} {memberId} doesn't exist in the live state.");
                    }
                }
            }
        }
        /// <summary>
        /// Deletes the scene and its members, then clears LastSceneAction on every member that
        /// points at this id. The clearing runs even when no scene with that id was found.
        /// </summary>
        private async Task PerformRemove(string id, ICommand command)
        {
            if (!string.IsNullOrEmpty(id))
            {
                await PerformSceneDelete(id, command);
                await RemoveLastSceneActionAsync(id);
            }
        }
        /// <summary>
        /// Clears LastSceneAction on every member in the fourteen lists that still names the
        /// removed scene. Each list is handled in its own Task.Run and all of them are awaited
        /// together, so if any task throws, the exception surfaces from WhenAll.
        /// </summary>
        private async Task RemoveLastSceneActionAsync(string sceneId)
        {
            // Each task touches exactly one list, so no two tasks ever change the same collection.
            Task task1 = Task.Run(() =>
            {
                _dataService.Data.Intercoms.Where(x => x.LastSceneAction == sceneId).ForEach(x =>
                {
                    x.LastSceneAction = null;
                });
            });
            Task task2 = Task.Run(() =>
            {
                _dataService.Data.Destinations.Where(x => x.LastSceneAction == sceneId).ForEach(x =>
                {
                    x.LastSceneAction = null;
                });
            });
            Task task3 = Task.Run(() =>
            {
                _dataService.Data.GpiPorts.Where(x => x.LastSceneAction == sceneId).ForEach(x =>
                {
                    x.LastSceneAction = null;
                });
            });
            Task task4 = Task.Run(() =>
            {
                _dataService.Data.GpiFunctions.Where(x => x.LastSceneAction == sceneId).ForEach(x =>
                {
                    x.LastSceneAction = null;
                });
            });
            Task task5 = Task.Run(() =>
            {
                _dataService.Data.GpiFixedFunctions.Where(x => x.LastSceneAction == sceneId).ForEach(x =>
                {
                    x.LastSceneAction = null;
                });
            });
            Task task6 = Task.Run(() =>
            {
                _dataService.Data.GpoPorts.Where(x => x.LastSceneAction == sceneId).ForEach(x =>
                {
                    x.LastSceneAction = null;
                });
            });
            Task task7 = Task.Run(() =>
            {
                _dataService.Data.GpoFunctions.Where(x => x.LastSceneAction == sceneId).ForEach(x =>
                {
                    x.LastSceneAction = null;
                });
            });
            Task task8 = Task.Run(() =>
            {
                _dataService.Data.GpoFixedFunctions.Where(x => x.LastSceneAction == sceneId).ForEach(x =>
                {
                    x.LastSceneAction = null;
                });
            });
            Task task9 = Task.Run(() =>
            {
                _dataService.Data.Groups.Where(x => x.LastSceneAction == sceneId).ForEach(x =>
                {
                    x.LastSceneAction = null;
                });
            });
            Task task10 = Task.Run(() =>
            {
                _dataService.Data.Ifbs.Where(x => x.LastSceneAction == sceneId).ForEach(x =>
                {
                    x.LastSceneAction = null;
                });
            });
            Task task11 = Task.Run(() =>
            {
                _dataService.Data.Keys.Where(x => x.LastSceneAction == sceneId).ForEach(x =>
                {
                    x.LastSceneAction = null;
                });
            });
            Task task12 = Task.Run(() =>
            {
                _dataService.Data.PartyLines.Where(x => x.LastSceneAction == sceneId).ForEach(x =>
                {
                    x.LastSceneAction = null;
                });
            });
            Task task13 = Task.Run(() =>
            {
                _dataService.Data.Sources.Where(x => x.LastSceneAction == sceneId).ForEach(x =>
                {
                    x.LastSceneAction = null;
                });
            });
            Task task14 = Task.Run(() =>
            {
                _dataService.Data.VirtualPorts.Where(x => x.LastSceneAction == sceneId).ForEach(x =>
                {
                    x.LastSceneAction = null;
                });
            });
            await Task.WhenAll(task1, task2, task3, task4, task5, task6, task7, task8, task9, task10, task11, task12, task13, task14);
        }
        /// <summary>
        /// Scene members are removed before the scene itself, and only when the scene exists. The
        /// scene removal then goes through the shared helper with the pipeline, data and security
        /// services.
        /// </summary>
        private async Task PerformSceneDelete(string sceneId, ICommand command)
        {
            Scene? toRemoveScene = FindScene(sceneId);
            if (toRemoveScene != null)
            {
                // Removing the items first means the scene's copies are already gone by the time
                // the helper removes the scene.
                RemoveSceneItems(sceneId);
                await CommandProcessorHelpers.PerformRemove<Scene>(_dataService.Data.Scenes, sceneId, null, command, _commandPipelineService, _dataService, _securityService);
            }
        }
        /// <summary>
        /// Deletes every scene copy, in all fourteen member lists, whose SceneId equals sceneId.
        /// Live members and other scenes are untouched. PerformSnapshot calls it to empty a scene
        /// before refilling it, and PerformSceneDelete calls it before removing the scene.
        /// </summary>
        public void RemoveSceneItems(string sceneId)
        {
            _dataService.Data.Intercoms.RemoveAll(x => x.SceneId == sceneId);
            _dataService.Data.Destinations.RemoveAll(x => x.SceneId == sceneId);
            _dataService.Data.GpiPorts.RemoveAll(x => x.SceneId == sceneId);
            _dataService.Data.GpiFunctions.RemoveAll(x => x.SceneId == sceneId);
            _dataService.Data.GpiFixedFunctions.RemoveAll(x => x.SceneId == sceneId);
            _dataService.Data.GpoPorts.RemoveAll(x => x.SceneId == sceneId);
            _dataService.Data.GpoFunctions.RemoveAll(x => x.SceneId == sceneId);
            _dataService.Data.GpoFixedFunctions.RemoveAll(x => x.SceneId == sceneId);
            _dataService.Data.Groups.RemoveAll(x => x.SceneId == sceneId);
            _dataService.Data.Ifbs.RemoveAll(x => x.SceneId == sceneId);
            _dataService.Data.Keys.RemoveAll(x => x.SceneId == sceneId);
            _dataService.Data.PartyLines.RemoveAll(x => x.SceneId == sceneId);
            _dataService.Data.Sources.RemoveAll(x => x.SceneId == sceneId);
            _dataService.Data.VirtualPorts.RemoveAll(x => x.SceneId == sceneId);
        }
    }
}
