/*
 * Loads one intercom's configuration map into the shared data model. It turns each part of the map
 * into add, update or adopt commands and runs them through the command pipeline.
 * ProcessCommandAsync acts only on Add commands. PerformIngestAsync takes the map from the
 * command's Meta, or fetches it with ApiClient when Meta is null, and then walks groups, IFBs,
 * party lines, virtual ports, renderers, keys, sources, GPIO and the program source, but only
 * while the data's IsIngestComplete flag is unset. Each item is looked up in _dataService.Data to
 * choose between adding it under an id and updating or adopting what exists. Channel or multicast
 * references that match no stored source become temporary sources. The key count and fixed GPI/GPO
 * functions from the Memory section are handled whenever the map and Memory are present, and the
 * elapsed time is written back onto the command.
 */
using Infinity.CodeGen;
using Infinity.Server.Services.IntercomApi;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Dtos.Attributes;
using Infinity.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Infinity.Server.Services.CommandPipeline.CommandProcessors
{
    /// <summary>
    /// Handles CommandStrings.Ingest. Its only state is the two injected services. It passes itself
    /// as the second argument of every pipeline call it makes.
    /// </summary>
    public class IngestCommandProcessor : ICommandProcessor
    {
        /// <summary>
        /// Lookups here decide whether each map item is added, updated or adopted. The Data object
        /// is read again on every lookup, so it reflects whatever earlier pipeline commands have
        /// already changed.
        /// </summary>
        private DataService _dataService;

        /// <summary>
        /// Every add, update and adopt in this class goes through this service. Each call is
        /// awaited before the next one starts, so commands reach the pipeline strictly in the order
        /// the ingest walks the map.
        /// </summary>
        private CommandPipelineService _commandPipelineService;

        public IngestCommandProcessor(DataService dataService, CommandPipelineService commandPipelineService)
        {
            _dataService = dataService;
            _commandPipelineService = commandPipelineService;
            // Set once in the constructor; the property has no setter, so the handled command
            // string cannot change after construction.
            CommandString = CommandStrings.Ingest;
        }

        [Ignore]
        public CommandStrings CommandString { get; }

        /// <summary>
        /// Only CommandOperators.Add does any work. Empty and every other operator fall through and
        /// return without touching the data.
        /// </summary>
        public async Task ProcessCommandAsync(ICommand command)
        {
            switch (command.CommandOperator)
            {
                case CommandOperators.Empty:
                    break;
                case CommandOperators.Add:
                    await PerformIngestAsync(command);
                    break;
                default:
                    break;
            }

            await Task.CompletedTask;
        }

        private async Task PerformIngestAsync(ICommand command)
        {
            // The timing covers fetching the map as well as every ingest step. It is read in
            // milliseconds once everything below has finished.
            var stopwatch = Stopwatch.StartNew();

            // The result is null when the command has no Id or when Meta holds something other
            // than an ApiD. In that case both blocks below are skipped and only the stopwatch
            // value is recorded.
            var intercomApi = await GetIntercomApiMapAsync(command);
            // Once IsIngestComplete is set, this whole structural part is skipped. The Memory
            // block further down still runs.
            if (intercomApi != null && !_dataService.Data.IsIngestComplete)
            {
                // These Count checks assume each collection on the map is non-null. They only skip
                // empty collections.
                if (intercomApi.Groups.Count != 0)
                {
                    await IngestGroupsAsync(intercomApi);
                }

                // ifb
                if (intercomApi.Ifbs.Count != 0)
                {
                    await IngestIfbsAsync(intercomApi);
                }

                // party
                if (intercomApi.Party.Count != 0)
                {
                    await IngestPartyLinesAsync(intercomApi);
                }

                // vps
                if (intercomApi.VirtualPorts.Count != 0)
                {
                    await IngestVirtualPortsAsync(intercomApi);
                }

                // renderers - Only Ingest Renderers if the intercom isn't being migrated
                if (intercomApi.Renderers.Count != 0 && !_dataService.Data.IsMigrating)
                {
                    // Renderers are left out entirely while IsMigrating is set, even for renderer
                    // ids that are not stored yet.
                    await IngestRenderersAsync(intercomApi);
                }

                // Panels
                if (intercomApi.Main.Keys.Count != 0)
                {
                    // Keys are read from Main.Keys, so this step needs Main to be present on the
                    // map.
                    await IngestKeysAsync(intercomApi);
                }

                // Sources
                if (intercomApi.Sources.Count != 0)
                {
                    await IngestSourcesAsync(intercomApi);
                }

                // Gpio
                if (intercomApi.Gpio.Count != 0)
                {
                    await IngestGpioAsync(intercomApi);
                }

                // The null-conditional on Audio means a map without an audio section skips this
                // step instead of throwing.
                if (intercomApi.Main.Audio?.ProgramSource != null)
                {
                    await IngestProgramSource(intercomApi);
                }
            }

            // This block does not depend on IsIngestComplete, so the key count and the fixed
            // functions are refreshed on every Add command that carries Memory data.
            if (intercomApi != null && intercomApi.Memory != null)
            {
                // KeyCount
                await SetKeyCount(_dataService, intercomApi);

                // gpi-fixed
                if (intercomApi.Memory.GpiList.Count != 0)
                {
                    await IngestGpiFixedFunctionsAsync(intercomApi);
                }

                // gpo-fixed
                if (intercomApi.Memory.GpoList.Count != 0)
                {
                    await IngestGpoFixedFunctionsAsync(intercomApi);
                }
            }

            stopwatch.Stop();
#pragma warning disable CS8602 // Dereference of a possibly null reference.
            command.Parameters.Add("STOPWATCH", stopwatch.ElapsedMilliseconds);
#pragma warning restore CS8602 // Dereference of a possibly null reference.
        }

        /// <summary>
        /// Sends an intercom Update carrying only KeyCount, and only when the intercom is already
        /// stored and its count differs from Memory.KeyCount. For example, a stored 24 and a map
        /// value of 32 sends one update with 32; equal values send nothing. Memory is read without
        /// a check because the caller has already tested it.
        /// </summary>
        private async Task SetKeyCount(DataService dataService, ApiD intercomApi)
        {
            if (intercomApi != null)
            {
                var id = intercomApi.Main.ID;
                // An intercom that is not stored yet gets no update, because there is nothing to
                // update.
                var intercom = dataService.Data.Intercoms.GetIntercom(id);
                if (intercom != null)
                {
                    var keyCount = intercomApi.Memory.KeyCount;
                    if (intercom.KeyCount != keyCount)
                    {
                        // Execute the command on the pipeline
                        await _commandPipelineService.ExecuteCommandAsync(
                        ApiCommand.Create()
                        .Intercom(id)
                        .Update()
                        .AddParameter("KeyCount", keyCount), this);
                    }
                }
            }
        }

        /// <summary>
        /// LivewireChannel must parse as an integer and Label must be non-empty, otherwise nothing
        /// happens. A source matching both channel and label is reused; if none exists, a temporary
        /// source with meta "intercom" is created. Either way the intercom is updated so that
        /// ProgramSource holds the source id and SceneId is null.
        /// </summary>
        private async Task IngestProgramSource(ApiD intercomApi)
        {
            // For example, "105" gives channel 105. A multicast address string fails to parse and
            // skips the step, because this path has no address-matching fallback.
            if (int.TryParse(intercomApi.Main?.Audio?.ProgramSource?.LivewireChannel, out int channel))
            {
                var label = intercomApi.Main?.Audio?.ProgramSource?.Label;

                if (!string.IsNullOrEmpty(label))
                {
                    var existingSource = _dataService.Data.Sources.MatchSource(channel, label);
                    var intercomId = intercomApi.Main.ID;
                    // A match with an empty Id counts as no match, and a temporary source is added
                    // instead.
                    if (existingSource != null && !string.IsNullOrEmpty(existingSource.Id))
                    {
                        await _commandPipelineService.ExecuteCommandAsync(
                        ApiCommand.Create()
                        .Intercom(intercomId!)
                        .Update()
                        .AddParameters("ProgramSource", existingSource.Id, "SceneId", null), this);
                    }
                    else
                    {
                        // The integer overload is chosen here. It always returns an object, so the
                        // check below in effect only guards the Id.
                        var source = await AddTempSourceAsync(channel, label, "intercom");
                        if (source != null && !string.IsNullOrEmpty(source.Id))
                        {
                            await _commandPipelineService.ExecuteCommandAsync(
                            ApiCommand.Create()
                            .Intercom(intercomId!)
                            .Update()
                            .AddParameters("ProgramSource", source.Id, "SceneId", null), this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keys of the Sources map are listen addresses and are matched by multicast address only.
        /// Any unmatched address becomes a temporary source with a null name and meta "/lwp". The
        /// VOX settings from the map are then copied onto the matched or new source object.
        /// </summary>
        private async Task IngestSourcesAsync(ApiD intercomApi)
        {
            // Source
            if (intercomApi.Sources != null && intercomApi.Sources.Count != 0)
            {
                foreach (var source in intercomApi.Sources)
                {
                    var sourceApi = source.Value;
                    var listenAddress = source.Key;
                    var mmcast = _dataService.Data.Sources.MatchSourceByMulticastAddressOnly(listenAddress);

                    // try matching ip
                    if (mmcast == null)
                    {
                        // lets try again
                        var tempSource = await AddTempSourceAsync(listenAddress, null, "/lwp");
                        // For a new source, the Add command has already been executed before the
                        // VOX fields below are set on the object.
                        mmcast = tempSource;
                    }

                    // Each VOX flag is numeric on the map side: 1 becomes true and any other value
                    // becomes false. VoxDelay is copied unchanged.
                    mmcast.VoxOn = sourceApi.VoxOn == 1;
                    mmcast.VoxIndicaton = sourceApi.VoxIndication == 1;
                    mmcast.VoxGating = sourceApi.VoxGating == 1;
                    mmcast.VoxDelay = sourceApi.VoxDelay;
                }
            }
        }

        /// <summary>
        /// A non-null Meta always wins; if it is some other type, the `as` cast yields null and no
        /// fetch happens. The map is fetched with ApiClient.GetApiAsync only when Meta is null,
        /// using the command Id and null for the other three arguments.
        /// </summary>
        private async static Task<ApiD?> GetIntercomApiMapAsync(ICommand command)
        {
            ApiD? apiMap = null;

            var intercomId = command.Id;
            // A null or empty Id returns null without fetching anything.
            if (command != null && !string.IsNullOrEmpty(intercomId))
            {
                if (command.Meta != null)
                {
                    apiMap = command.Meta as ApiD;
                }
                else
                {
                    apiMap = await ApiClient.GetApiAsync(intercomId, null, null, null);
                }
            }

            return apiMap;
        }

        /// <summary>
        /// Builds a source flagged IsTemp with a fresh id, the given channel and name, and a meta
        /// string supplied by the caller (such as "key/source") that identifies the calling
        /// context. It adds the source through the pipeline and returns the same object, so callers
        /// never receive null.
        /// </summary>
        private async Task<Source> AddTempSourceAsync(int? channel, string? name, string meta)
        {
            Source tempSource = new Source() { IsTemp = true };

            // Generate a new ID
            tempSource.Id = Data.GenerateId();
            tempSource.Name = name;
            tempSource.Channel = channel;
            tempSource.Meta = meta;

            // Execute the command on the pipeline
            await _commandPipelineService.ExecuteCommandAsync(
            ApiCommand.Create()
            .Source(tempSource.Id)
            .Add(tempSource), this);

            return tempSource;
        }

        /// <summary>
        /// Overload for multicast references. It sets MulticastAddress instead of Channel. Callers
        /// that pass a string as the first argument resolve to this overload, and those passing an
        /// int resolve to the other one.
        /// </summary>
        private async Task<Source> AddTempSourceAsync(string multicastAddress, string name, string meta)
        {
            Source tempSource = new Source() { IsTemp = true };

            // Generate a new ID
            tempSource.Id = Data.GenerateId();
            tempSource.Name = name;
            tempSource.MulticastAddress = multicastAddress;
            tempSource.Meta = meta;

            // Execute the command on the pipeline
            await _commandPipelineService.ExecuteCommandAsync(
            ApiCommand.Create()
            .Source(tempSource.Id)
            .Add(tempSource), this);

            return tempSource;
        }

        public async Task IngestGpioAsync(ApiD intercomApi)
        {
            if (intercomApi != null && intercomApi.Gpio != null)
            {
                var intercomId = intercomApi.Main.ID;
                if (!string.IsNullOrEmpty(intercomId))
                {
                    foreach (var gpio in intercomApi.Gpio)
                    {
                        var trigger = gpio.Key;
                        var value = gpio.Value;
                        if(!string.IsNullOrEmpty(trigger))
                        {
                            if (trigger[0] == '/')
                            {
                                await IngestGpoFunctionsAsync(trigger, intercomId, value);
                            }
                            else
                            {
                                await IngestGpiFunctionsAsync(trigger, intercomId, value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs each function entry in turn; a null or empty function list does nothing.
        /// </summary>
        private async Task IngestGpiFunctionsAsync(string trigger, string intercomId, ApiGpioFunctionList gpioValue)
        {
            if (gpioValue != null && gpioValue.Function != null && gpioValue.Function.Count != 0)
            {
                foreach (var v in gpioValue.Function)
                {
                    await IngestGpiFunctionAsync(trigger, intercomId, v);
                }
            }
        }

        /// <summary>
        /// Same loop for GPO entries; a null or empty list does nothing.
        /// </summary>
        private async Task IngestGpoFunctionsAsync(string trigger, string intercomId, ApiGpioFunctionList gpioValue)
        {
            if (gpioValue != null && gpioValue.Function != null && gpioValue.Function.Count != 0)
            {
                foreach (var v in gpioValue.Function)
                {
                    await IngestGpoFunctionAsync(trigger, intercomId, v);
                }
            }
        }

        /// <summary>
        /// Looks up stored GPI functions by intercom id, trigger and Out, passing null as the
        /// second filter. If any exist, each one with an id is rebuilt from the map under its own
        /// id and sent as a full Update, so duplicates end up with identical values. If none exist,
        /// one new function with a fresh id is added.
        /// </summary>
        private async Task IngestGpiFunctionAsync(string trigger, string intercomId, ApiGpioFuntion gpioValue)
        {
            var existing = _dataService.Data.GpiFunctions.GetGpiFunctionsByTriggerAndOut(intercomId, null, trigger, gpioValue.Out);
            if (existing != null && existing.Any())
            {
                foreach (var item in existing)
                {
                    if (!string.IsNullOrEmpty(item.Id))
                    {
                        // ToDataGpi always returns an object, so this check in effect only guards
                        // the Id.
                        GpiFunction gpiFunction = ToDataGpi(item.Id, intercomId, trigger, gpioValue);
                        if (gpiFunction != null && !string.IsNullOrEmpty(gpiFunction.Id))
                        {
                            // Execute the command on the pipeline
                            await _commandPipelineService.ExecuteCommandAsync(ApiCommand.Create()
                                .GpiFunction(gpiFunction.Id)
                                .Update(gpiFunction), this);
                        }
                    }
                }
            }
            else
            {
                // The new id is generated before mapping so that the entity and the command carry
                // the same value.
                var id = Data.GenerateId();
                var gpiFunction = ToDataGpi(id, intercomId, trigger, gpioValue);

                // Execute the command on the pipeline
                await _commandPipelineService.ExecuteCommandAsync(ApiCommand.Create()
                    .GpiFunction(id)
                    .Add(gpiFunction), this);
            }

        }

        /// <summary>
        /// Mirrors the GPI version against the stored GPO functions: every stored match with an id
        /// is updated in full, and if there is no match a single function is added with a fresh id.
        /// </summary>
        private async Task IngestGpoFunctionAsync(string trigger, string intercomId, ApiGpioFuntion gpioValue)
        {
            var existing = _dataService.Data.GpoFunctions.GetGpoFunctionsByTriggerAndOut(intercomId, null, trigger, gpioValue.Out);
            if (existing != null && existing.Any())
            {
                foreach (var item in existing)
                {
                    if (!string.IsNullOrEmpty(item.Id))
                    {
                        GpoFunction gpoFunction = ToDataGpo(item.Id, intercomId, trigger, gpioValue);
                        if (gpoFunction != null && !string.IsNullOrEmpty(gpoFunction.Id))
                        {
                            // Execute the command on the pipeline
                            await _commandPipelineService.ExecuteCommandAsync(ApiCommand.Create()
                                .GpoFunction(gpoFunction.Id)
                                .Update(gpoFunction), this);
                        }
                    }
                }
            }
            else
            {
                var id = Data.GenerateId();
                var gpoFunction = ToDataGpo(id, intercomId, trigger, gpioValue);

                // Execute the command on the pipeline
                await _commandPipelineService.ExecuteCommandAsync(ApiCommand.Create()
                    .GpoFunction(id)
                    .Add(gpoFunction), this);
            }

        }

        private GpoFunction ToDataGpo(string id, string intercomId, string trigger, ApiGpioFuntion virtualPortApi)
        {
            var gpoFunction = new GpoFunction()
            {
                Id = id,
                IntercomId = intercomId,
                Mode = virtualPortApi.Mode,
                Out = virtualPortApi.Out,
                OutActiveValue = virtualPortApi.OutActiveValue,
                OutInactiveValue = virtualPortApi.OutInactiveValue,
                Trigger = trigger,
                Index = ExtractKeyIndex(trigger),
                Port = ExtractPort(virtualPortApi.Out),
                Pin = ExtractPin(virtualPortApi.Out),
                Node = ExtractNode(virtualPortApi.Out),
                IsAssignedToTalk = ExtractTalk(trigger),
                IsAssignedtoListen = ExtractListen(trigger),
            };

            return gpoFunction;
        }

        private GpiFunction ToDataGpi(string id, string intercomId, string trigger, ApiGpioFuntion virtualPortApi)
        {
            var gpiFunction = new GpiFunction()
            {
                Id = id,
                IntercomId = intercomId,
                Mode = virtualPortApi.Mode,
                Out = virtualPortApi.Out,
                OutActiveValue = virtualPortApi.OutActiveValue,
                OutInactiveValue = virtualPortApi.OutInactiveValue,
                Trigger = trigger,
                Index = ExtractKeyIndex(virtualPortApi.Out),
                Port = ExtractPort(trigger),
                Pin = ExtractPin(trigger),
                Node = ExtractNode(trigger),
                IsAssignedToTalk = ExtractTalk(virtualPortApi.Out),
                IsAssignedtoListen = ExtractListen(virtualPortApi.Out),
            };

            return gpiFunction;
        }

        /// <summary>
        /// True only when the last character is 't'. So "5t" is true, while "5tl" is false because
        /// it ends with 'l'. A null value throws.
        /// </summary>
        private static bool ExtractTalk(string value)
        {
            if (value != null)
            {
                return value.EndsWith('t');
            }

            throw new Exception("no tl at the end of the line?");
        }

        /// <summary>
        /// True only when the last character is 'l'. A value ending in "tl" therefore counts as
        /// listen but not as talk. A null value throws.
        /// </summary>
        private static bool ExtractListen(string value)
        {
            if (value != null)
            {
                return value.EndsWith('l');
            }

            throw new Exception("no tl at the end of the line?");
        }

        private static int ExtractPin(string value)
        {
            if (value != null)
            {
                var splits = value.Split("/", StringSplitOptions.RemoveEmptyEntries);
                var length = splits.Length;
                var keyIndexString = splits[length - 1];
                if (int.TryParse(keyIndexString, out int intValue))
                {
                    return intValue;
                }

                throw new Exception("invalid key index?");
            }

            throw new Exception("negative keys?");
        }

        private static int ExtractPort(string value)
        {
            if (value != null)
            {
                var splits = value.Split("/", StringSplitOptions.RemoveEmptyEntries);
                var length = splits.Length;
                var keyIndexString = splits[length - 2];
                if (int.TryParse(keyIndexString, out int intValue))
                {
                    return intValue;
                }

                throw new Exception("invalid key index?");
            }

            throw new Exception("negative keys?");
        }

        private static string ExtractKeyIndex(string value)
        {
            if (value != null)
            {
                var splits = value.Split("/", StringSplitOptions.RemoveEmptyEntries);

                if (splits[0] == "main" || splits[0] == "mem")
                {
                    var length = splits.Length;
                    var keyIndexString = splits[length - 1];
                    if (char.IsNumber(keyIndexString[0]))
                    {
                        keyIndexString = keyIndexString.Replace("l", string.Empty);
                        keyIndexString = keyIndexString.Replace("t", string.Empty);
                    }

                    return keyIndexString;
                }

                return value;
            }

            throw new Exception("negative keys?");
        }

        /// <summary>
        /// Takes the first '/' segment, keeping empty entries, as an IP address. It returns the id
        /// of the first Node with that address, or else of the first Intercom, or else the raw
        /// segment. A value starting with '/' has an empty first segment, so it returns "" without
        /// a lookup. Null or empty input returns null.
        /// </summary>
        private string? ExtractNode(string key)
        {
            if (!string.IsNullOrEmpty(key))
            {
                var splits = key.Split('/');
                if (splits.Length != 0)
                {
                    var ip = splits[0];
                    if (!string.IsNullOrEmpty(ip))
                    {
                        // Nodes are searched before Intercoms. The cast to IDataObject lets ??
                        // combine the two element types into one result.
                        var existingDevice = (IDataObject)_dataService.Data.Nodes.FirstOrDefault(x => x.IpAddress == ip) ?? _dataService.Data.Intercoms.FirstOrDefault(x => x.IpAddress == ip);
                        if (existingDevice != null)
                        {
                            return existingDevice.Id;
                        }
                    }

                    return splits[0];
                }
            }

            return null;
        }

        /// <summary>
        /// Each Memory.GpiList item with a non-empty Path is looked up by intercom id and path. A
        /// stored match is updated with Name, Function and IsKeyIndexed only when at least one of
        /// them differs. If there is no match, a new fixed function with a fresh id is added.
        /// Memory is read without a check because the caller has already tested it.
        /// </summary>
        public async Task IngestGpiFixedFunctionsAsync(ApiD intercomApi)
        {
            if (intercomApi != null && intercomApi.Memory.GpiList != null && intercomApi.Memory.GpiList.Count != 0)
            {
                var intercomId = intercomApi.Main.ID;
                foreach (var item in intercomApi.Memory.GpiList)
                {
                    string name = item.Name;
                    string path = item.Path;
                    if(!string.IsNullOrEmpty(item.Path))
                    {
                        // True when the path contains the literal text "<key_index>" anywhere.
                        var isKeyIndexed = item.Path.Contains("<key_index>");

                        var existing = _dataService.Data.GpiFixedFunctions.GetGpiFixedFunction(intercomId, path);
                        if (existing != null)
                        {
                            // Comparing all three fields avoids sending an update when the stored
                            // entry already matches the map.
                            if (name != existing.Name || path != existing.Function || isKeyIndexed != existing.IsKeyIndexed)
                            {
                                // Execute the command on the pipeline
                                await _commandPipelineService.ExecuteCommandAsync(
                                    ApiCommand.Create()
                                    .GpiFixedFunction(existing.Id!)
                                    .Update()
                                    .AddParameters("Name", name, "Function", path, "IsKeyIndexed", isKeyIndexed), this);
                            }
                        }
                        else
                        {
                            var gpiFixedFunction = new GpiFixedFunction() { Id = Data.GenerateId(), Function = path, IntercomId = intercomId, Name = name, IsKeyIndexed = isKeyIndexed };
                            // Execute the command on the pipeline
                            await _commandPipelineService.ExecuteCommandAsync(
                                ApiCommand.Create()
                                .GpiFixedFunction(gpiFixedFunction.Id!)
                                .Add(gpiFixedFunction), this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as the GPI version, over Memory.GpoList and the stored GPO fixed functions: a
        /// match is updated only when Name, Function or IsKeyIndexed differs, and if there is no
        /// match a new entry is added.
        /// </summary>
        public async Task IngestGpoFixedFunctionsAsync(ApiD intercomApi)
        {
            if (intercomApi != null && intercomApi.Memory.GpoList != null && intercomApi.Memory.GpoList.Count != 0)
            {
                var intercomId = intercomApi.Main.ID;
                foreach (var item in intercomApi.Memory.GpoList)
                {
                    string name = item.Name;
                    string path = item.Path;
                    if(!string.IsNullOrEmpty(item.Path))
                    {
                        // True when the path contains the literal text "<key_index>".
                        var isKeyIndexed = item.Path.Contains("<key_index>");

                        var existing = _dataService.Data.GpoFixedFunctions.GetGpoFixedFunction(intercomId, path);
                        if (existing != null)
                        {
                            if (name != existing.Name || path != existing.Function || isKeyIndexed != existing.IsKeyIndexed)
                            {
                                // Execute the command on the pipeline
                                await _commandPipelineService.ExecuteCommandAsync(
                                    ApiCommand.Create()
                                    .GpoFixedFunction(existing.Id!)
                                    .Update()
                                    .AddParameters("Name", name, "Function", path, "IsKeyIndexed", isKeyIndexed), this);
                            }
                        }
                        else
                        {
                            var gpiFixedFunction = new GpoFixedFunction() { Id = Data.GenerateId(), Function = path, IntercomId = intercomId, Name = name, IsKeyIndexed = isKeyIndexed };
                            // Execute the command on the pipeline
                            await _commandPipelineService.ExecuteCommandAsync(
                                ApiCommand.Create()
                                .GpoFixedFunction(gpiFixedFunction.Id!)
                                .Add(gpiFixedFunction), this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Group keys are group ids. An id that is not stored gets a full ingest: the add,
        /// membership, virtual ports and sources. An id that is stored only gets its intercom
        /// membership checked. Main.ID may still be null; the `!` only silences the warning, and
        /// IngestGroupPanelAsync rejects an empty id.
        /// </summary>
        public async Task IngestGroupsAsync(ApiD intercomApi)
        {
            if (intercomApi != null && intercomApi.Main != null)
            {
                var intercomId = intercomApi.Main.ID;
                foreach (var group in intercomApi.Groups)
                {
                    var groupId = group.Key;
                    var groupApi = group.Value;

                    if (groupApi != null && !string.IsNullOrEmpty(groupId))
                    {
                        var targetGroup = _dataService.Data.Groups.GetGroup(groupId);
                        if (targetGroup == null)
                        {
                            await IngestGroupAsync(groupId, groupApi, intercomId!);
                        }
                        else
                        {
                            await IngestGroupPanelAsync(targetGroup, intercomId!, groupApi);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The group is added first so that the membership, virtual port and source Adopt commands
        /// that follow refer to a group already sent to the pipeline.
        /// </summary>
        private async Task IngestGroupAsync(string groupId, ApiGroup groupApi, string intercomId)
        {
            var newGroup = ToDataGroup(groupApi, groupId);

            // Execute the command on the pipeline
            await _commandPipelineService.ExecuteCommandAsync(
                ApiCommand.Create()
                .Group(groupId)
                .Add(newGroup), this);

            await IngestGroupPanelAsync(newGroup, intercomId, groupApi);
            await IngestGroupVirtualPortsAsync(newGroup, groupApi);
            await IngestGroupSourcesAsync(groupId, groupApi);
        }

        /// <summary>
        /// Adopts, with the group's SceneId, each virtual port id on the map group that is missing
        /// from the group's VirtualPorts list. If that list is null, nothing is adopted.
        /// </summary>
        private async Task IngestGroupVirtualPortsAsync(Group targetGroup, ApiGroup groupApi)
        {
            if (groupApi != null && targetGroup != null)
            {
                // vps
                foreach (var item in groupApi.VirtualPorts)
                {
                    if (targetGroup.VirtualPorts != null && !targetGroup.VirtualPorts.Contains(item))
                    {
                        // Execute the command on the pipeline
                        await _commandPipelineService.ExecuteCommandAsync(
                        ApiCommand.Create()
                        .Group(targetGroup.Id!)
                        .Adopt("VirtualPort", item, targetGroup.SceneId), this);
                    }
                }
            }
        }

        /// <summary>
        /// Membership is taken only from groupApi.Member == 1. The intercom is adopted with the
        /// group's SceneId unless the group already lists it.
        /// </summary>
        private async Task IngestGroupPanelAsync(Group targetGroup, string intercomId, ApiGroup groupApi)
        {
            if (groupApi != null && !string.IsNullOrEmpty(intercomId) && groupApi.Member == 1 && targetGroup != null)
            {
                // Setting an empty list on the passed group lets Contains run. This changes the
                // object the caller holds.
                targetGroup.Intercoms ??= [];
                if (!targetGroup.Intercoms.Contains(intercomId))
                {
                    // Execute the command on the pipeline
                    await _commandPipelineService.ExecuteCommandAsync(
                    ApiCommand.Create()
                    .Group(targetGroup.Id!)
                    .Adopt("Intercom", intercomId, targetGroup.SceneId), this);
                }
            }
        }

        /// <summary>
        /// Each ListenLWP key is either a channel number or an IP address, and each value is a name
        /// passed through StringHelpers.EnsureQuotes before matching. A channel is matched on both
        /// channel and name, and an address on multicast address only. An unmatched reference
        /// becomes a temporary source with meta "group/listen_lwp", and the matched or new source
        /// is then adopted into the group. Keys that are neither a number nor an address are
        /// skipped.
        /// </summary>
        private async Task IngestGroupSourcesAsync(string groupId, ApiGroup groupApi)
        {
            foreach (var item in groupApi.ListenLWP)
            {
                var sourceName = StringHelpers.EnsureQuotes(item.Value);

                if (int.TryParse(item.Key, out int listenLWP))
                {
                    var existingSource = _dataService.Data.Sources.MatchSource(listenLWP, sourceName);
                    if (existingSource != null && !string.IsNullOrEmpty(existingSource.Id))
                    {
                        await _commandPipelineService.ExecuteCommandAsync(
                        ApiCommand.Create()
                        .Group(groupId)
                        .Adopt("Source", existingSource.Id), this);
                    }
                    else
                    {
                        var source = await AddTempSourceAsync(listenLWP, sourceName, "group/listen_lwp");
                        if (source != null && !string.IsNullOrEmpty(source.Id))
                        {
                            await _commandPipelineService.ExecuteCommandAsync(
                            ApiCommand.Create()
                            .Group(groupId)
                            .Adopt("Source", source.Id), this);
                        }
                    }
                }
                else
                {
                    if (IPAddress.TryParse(item.Key, out _))
                    {
                        var existingSource = _dataService.Data.Sources.MatchSourceByMulticastAddressOnly(item.Key);
                        if (existingSource != null && !string.IsNullOrEmpty(existingSource.Id))
                        {
                            await _commandPipelineService.ExecuteCommandAsync(
                            ApiCommand.Create()
                            .Group(groupId)
                            .Adopt("Source", existingSource.Id), this);

                        }
                        else
                        {
                            var source = await AddTempSourceAsync(item.Key, sourceName, "group/listen_lwp");
                            // Execute the command on the pipeline
                            await _commandPipelineService.ExecuteCommandAsync(
                            ApiCommand.Create()
                            .Group(groupId)
                            .Adopt("Source", source.Id), this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Role values are cast straight to RoleTL, and IsManual is false for every group built
        /// here. VirtualPorts is assigned after the initializer, from the map group's list.
        /// </summary>
        private static Group ToDataGroup(ApiGroup groupApi, string groupId)
        {
            var newGroup = new Group
            {
                Id = groupId,
                Name = groupApi.Label,
                T = (RoleTL)groupApi.DefaultRole.T,
                L = (RoleTL)groupApi.DefaultRole.L,
                BackgroundColour = groupApi.BackgroundColour,
                ForegroundColour = groupApi.ForegroundColour,
                IsManual = false,
            };
            newGroup.VirtualPorts = groupApi.VirtualPorts;
            return newGroup;
        }

        /// <summary>
        /// Follows the same pattern as groups. An IFB id that is not stored is added with its
        /// membership and sources; a stored IFB only gets the intercom adoption. Main is
        /// dereferenced without a null check.
        /// </summary>
        public async Task IngestIfbsAsync(ApiD intercomApi)
        {
            var intercomId = intercomApi.Main.ID;
            foreach (var ifb in intercomApi.Ifbs)
            {
                var ifbId = ifb.Key;
                var ifbApi = ifb.Value;

                if (ifbApi != null && !string.IsNullOrEmpty(ifbId))
                {
                    var existing = _dataService.Data.Ifbs.GetIfb(ifbId);
                    if (existing == null)
                    {
                        await IngestIfbAsync(ifbId, ifbApi, intercomApi);
                    }
                    else
                    {
                        await IngestIfbPanelsAsync(ifbId, ifbApi, intercomApi);
                    }
                }
            }
        }

        /// <summary>
        /// The IFB is added before its membership and source adoptions, so those commands refer to
        /// an IFB id already sent to the pipeline.
        /// </summary>
        private async Task IngestIfbAsync(string ifbId, ApiIfb IfbApi, ApiD intercomApi)
        {
            var newIfb = ToDataIfb(IfbApi, ifbId);

            // Execute the command on the pipeline
            await _commandPipelineService.ExecuteCommandAsync(
            ApiCommand.Create()
            .Ifb(ifbId)
            .Add(newIfb), this);

            await IngestIfbPanelsAsync(ifbId, IfbApi, intercomApi);
            await IngestIfbSourcesAsync(ifbId, IfbApi);
        }

        /// <summary>
        /// The program source is handled before the reverse source. Each one resolves on its own
        /// and may create its own temporary source.
        /// </summary>
        private async Task IngestIfbSourcesAsync(string ifbId, ApiIfb ifbApi)
        {
            await IngestIfbProgramSourceAsync(ifbId, ifbApi);
            await IngestIfbReverseSourceAsync(ifbId, ifbApi);
        }

        /// <summary>
        /// ProgramSrcLwp is matched by channel alone when it parses as an integer, so the name is
        /// ignored, unlike group and party sources. When it parses as an IP address it is matched
        /// by multicast address. Anything else adopts nothing. Temporary sources created here get a
        /// null name and meta "ifb/program_src_lwp".
        /// </summary>
        private async Task IngestIfbProgramSourceAsync(string ifbId, ApiIfb ifbApi)
        {
            var channel = ifbApi.ProgramSrcLwp;
            if (int.TryParse(channel, out int listenLWP))
            {
                var existingSource = _dataService.Data.Sources.MatchSourceByChannelOnly(listenLWP);
                if (existingSource != null && !string.IsNullOrEmpty(existingSource.Id))
                {
                    // Execute the command on the pipeline
                    await _commandPipelineService.ExecuteCommandAsync(
                    ApiCommand.Create()
                    .Ifb(ifbId)
                    .Adopt("ProgramSource", existingSource.Id), this);
                }
                else
                {
                    var source = await AddTempSourceAsync(listenLWP, null, "ifb/program_src_lwp");
                    // Execute the command on the pipeline
                    await _commandPipelineService.ExecuteCommandAsync(
                    ApiCommand.Create()
                    .Ifb(ifbId)
                    .Adopt("ProgramSource", source.Id), this);
                }
            }
            else
            {
                if (IPAddress.TryParse(channel, out _))
                {
                    var existingSource = _dataService.Data.Sources.MatchSourceByMulticastAddressOnly(channel);
                    if (existingSource != null && !string.IsNullOrEmpty(existingSource.Id))
                    {
                        // Execute the command on the pipeline
                        await _commandPipelineService.ExecuteCommandAsync(
                        ApiCommand.Create()
                        .Ifb(ifbId)
                        .Adopt("ProgramSource", existingSource.Id), this);
                    }
                    else
                    {
                        var source = await AddTempSourceAsync(channel, null, "ifb/program_src_lwp");
                        // Execute the command on the pipeline
                        await _commandPipelineService.ExecuteCommandAsync(
                        ApiCommand.Create()
                        .Ifb(ifbId)
                        .Adopt("ProgramSource", source.Id), this);
                    }
                }
            }
        }

        /// <summary>
        /// Same resolution for ReverseSrcLwp, adopted as "ReverseSource". Temporary sources get an
        /// empty name and meta "ifb/reverse_src_lwp".
        /// </summary>
        private async Task IngestIfbReverseSourceAsync(string ifbId, ApiIfb ifbApi)
        {
            var channel = ifbApi.ReverseSrcLwp;
            if (int.TryParse(channel, out int listenLWP))
            {
                var existingSource = _dataService.Data.Sources.MatchSourceByChannelOnly(listenLWP);
                if (existingSource != null && !string.IsNullOrEmpty(existingSource.Id))
                {
                    // Execute the command on the pipeline
                    await _commandPipelineService.ExecuteCommandAsync(
                    ApiCommand.Create()
                    .Ifb(ifbId)
                    .Adopt("ReverseSource", existingSource.Id), this);
                }
                else
                {
                    var source = await AddTempSourceAsync(listenLWP, "", "ifb/reverse_src_lwp");
                    // Execute the command on the pipeline
                    await _commandPipelineService.ExecuteCommandAsync(
                    ApiCommand.Create()
                    .Ifb(ifbId)
                    .Adopt("ReverseSource", source.Id), this);
                }
            }
            else
            {
                if (IPAddress.TryParse(channel, out _))
                {
                    var existingSource = _dataService.Data.Sources.MatchSourceByMulticastAddressOnly(channel);
                    if (existingSource != null && !string.IsNullOrEmpty(existingSource.Id))
                    {
                        // Execute the command on the pipeline
                        await _commandPipelineService.ExecuteCommandAsync(
                        ApiCommand.Create()
                        .Ifb(ifbId)
                        .Adopt("ReverseSource", existingSource.Id), this);
                    }
                    else
                    {
                        var source = await AddTempSourceAsync(channel, "", "ifb/reverse_src_lwp");
                        // Execute the command on the pipeline
                        await _commandPipelineService.ExecuteCommandAsync(
                        ApiCommand.Create()
                        .Ifb(ifbId)
                        .Adopt("ReverseSource", source.Id), this);
                    }
                }
            }
        }

        /// <summary>
        /// Adopts the intercom with a Priority parameter whenever priority and Main.ID are present.
        /// There is no membership check, so a stored IFB gets this command on every ingest that
        /// reaches it.
        /// </summary>
        private async Task IngestIfbPanelsAsync(string id, ApiIfb Ifb, ApiD intercomApi)
        {
            var priority = Ifb.Priority;
            if (priority != null && intercomApi != null && intercomApi.Main != null && !string.IsNullOrEmpty(intercomApi.Main.ID))
            {
                await _commandPipelineService.ExecuteCommandAsync(
                ApiCommand.Create()
                .Ifb(id)
                .Adopt("Intercom", intercomApi.Main.ID)
                .AddParameter("Priority", priority), this);

            }
        }

        /// <summary>
        /// ProgramSource and ReverseSource hold the raw channel or address strings from the map.
        /// The source ids are applied afterwards through the Adopt commands in
        /// IngestIfbSourcesAsync.
        /// </summary>
        private static Ifb ToDataIfb(ApiIfb Ifb, string id)
        {
            var newIfb = new Ifb
            {
                Id = id,
                Name = Ifb.Label,
                BackgroundColour = Ifb.BackgroundColour,
                ForegroundColour = Ifb.ForegroundColour,
                IsManual = false,
                ProgramSource = Ifb.ProgramSrcLwp,
                ReverseSource = Ifb.ReverseSrcLwp,
                Proirity1Dim = Ifb.Proirity1Dim,
                Proirity2Dim = Ifb.Proirity2Dim,
                Proirity3Dim = Ifb.Proirity3Dim,
                Proirity4Dim = Ifb.Proirity4Dim,
            };

            return newIfb;
        }

        /// <summary>
        /// Key entries are indexed by a string key index; keys that do not parse as an integer are
        /// skipped. A key already stored for the same index and intercom is left untouched, so keys
        /// are only ever added here, never updated.
        /// </summary>
        private async Task IngestKeysAsync(ApiD intercomApi)
        {
            if (intercomApi != null && intercomApi.Main != null && intercomApi.Main.Keys != null && intercomApi.Main.Keys.Count != 0)
            {
                var intercomId = intercomApi.Main.ID;

                foreach (var key in intercomApi.Main.Keys)
                {
                    if (int.TryParse(key.Key, out int keyIndex))
                    {
                        var keyApi = key.Value;

                        if (keyApi != null && !_dataService.Data.Keys.KeyExists(keyIndex, intercomId))
                        {
                            await IngestKeyAsync(keyIndex, keyApi, intercomId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The AssignmentId is resolved before the Add, so a source key is stored pointing at a
        /// source id rather than at the raw channel or address from the map.
        /// </summary>
        private async Task IngestKeyAsync(int keyIndex, ApiKey keyApi, string intercomId)
        {
            if (keyApi != null)
            {
                var keyId = Data.GenerateId();
                var newKey = ToDataKey(keyId, keyIndex, keyApi, intercomId);

                if (newKey != null)
                {
                    newKey.AssignmentId = await IngestKeyAssignmentIDAsync(newKey);

                    // Execute the command on the pipeline
                    await _commandPipelineService.ExecuteCommandAsync(
                    ApiCommand.Create()
                    .Key(keyId)
                    .Add(newKey), this);
                }
            }
        }

        /// <summary>
        /// Only Source-type keys are resolved. An integer AssignmentId is matched by channel alone;
        /// an IP address is matched by multicast address. Either kind falls back to a temporary
        /// source named after the key label with meta "key/source". For example, a source key with
        /// ID "42" and no stored channel-42 source gets a new temporary source, and that source's
        /// id is returned. Every other case returns the AssignmentId unchanged.
        /// </summary>
        private async Task<string?> IngestKeyAssignmentIDAsync(Key newKey)
        {

            switch (newKey.Type)
            {
                case KeyTypes.Source:
                    {
                        if (int.TryParse(newKey.AssignmentId, out int channel))
                        {
                            var existingSource = _dataService.Data.Sources.MatchSourceByChannelOnly(channel);
                            // A channel match is accepted even when its Id is empty, whereas the
                            // multicast branch below requires a non-empty Id.
                            if (existingSource != null)
                            {
                                return existingSource.Id;
                            }

                            var tempSource = await AddTempSourceAsync(channel, newKey.Label, "key/source");
                            return tempSource.Id;
                        }
                        else
                        {
                            if (IPAddress.TryParse(newKey.AssignmentId, out IPAddress? multicastAddress))
                            {
                                var existingSource = _dataService.Data.Sources.MatchSourceByMulticastAddressOnly(newKey.AssignmentId);
                                if (existingSource != null && !string.IsNullOrEmpty(existingSource.Id))
                                {
                                    return existingSource.Id;
                                }

                                var tempSource = await AddTempSourceAsync(newKey.AssignmentId, newKey.Label, "key/source");
                                return tempSource.Id;
                            }
                        }

                        break;
                    }
                default:
                    break;
            }

            return newKey.AssignmentId;
        }

        /// <summary>
        /// Copies the map key into a Key. Numeric flags become true only for 1, the roles are cast
        /// to RoleTL, and Type comes from Key.KeyTypeFromString. AssignmentId starts as the raw map
        /// ID. The method always returns an object, despite the nullable return type.
        /// </summary>
        public static Key? ToDataKey(string keyID, int keyIndex, ApiKey keyApi, string intercomId)
        {
            return new Key
            {
                Id = keyID,
                AssignmentId = keyApi.ID,
                ActiveIso = keyApi.ActiveISO == 1,
                Index = keyIndex,
                IntercomId = intercomId,
                L = (RoleTL)keyApi.L,
                T = (RoleTL)keyApi.T,
                Label = keyApi.Label,
                LatchTalkDisabled = keyApi.LatchTalkDisabled == 1,
                LatchListenDisabled = keyApi.LatchListenDisabled == 1,
                Type = Key.KeyTypeFromString(keyApi.Type),
                VoxAuto = keyApi.VoxAuto,
                BackgroundColour = keyApi.BackgroundColour,
                ForegroundColour = keyApi.ForegroundColour,
            };
        }

        /// <summary>
        /// Same pattern as groups. A party line id that is not stored gets a full ingest; a stored
        /// one only gets its intercom membership checked.
        /// </summary>
        public async Task IngestPartyLinesAsync(ApiD intercomApi)
        {
            if (intercomApi != null && intercomApi.Main != null)
            {
                var intercomId = intercomApi.Main.ID;
                foreach (var partyLine in intercomApi.Party)
                {
                    var PartyLineId = partyLine.Key;
                    var PartyLineApi = partyLine.Value;

                    if (PartyLineApi != null && !string.IsNullOrEmpty(PartyLineId))
                    {
                        var existing = _dataService.Data.PartyLines.GetPartyLine(PartyLineId);
                        if (existing == null)
                        {
                            await IngestPartyLineAsync(PartyLineId, PartyLineApi, intercomId!);
                        }
                        else
                        {
                            await IngestPartyLinePanelAsync(existing, intercomId!, PartyLineApi);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The party line is added before its membership and source adoptions, so those commands
        /// refer to an id already sent to the pipeline.
        /// </summary>
        private async Task IngestPartyLineAsync(string PartyLineId, ApiPartyLine PartyLineApi, string intercomId)
        {
            var newPartyLine = ToDataPartyLine(PartyLineApi, PartyLineId);

            // Execute the command on the pipeline
            await _commandPipelineService.ExecuteCommandAsync(
            ApiCommand.Create()
            .PartyLine(PartyLineId)
            .Add(newPartyLine), this);

            await IngestPartyLinePanelAsync(newPartyLine, intercomId, PartyLineApi);
            await IngestPartyLineSourcesAsync(PartyLineId, PartyLineApi);
        }

        /// <summary>
        /// Membership here depends on OurRole being non-null, whereas groups use Member == 1. The
        /// intercom is adopted only if the party line does not already list it, and an empty list
        /// is set on the passed object when it has none.
        /// </summary>
        private async Task IngestPartyLinePanelAsync(PartyLine targetPartyLine, string intercomId, ApiPartyLine PartyLineApi)
        {
            if (PartyLineApi != null && !string.IsNullOrEmpty(intercomId) && PartyLineApi.OurRole != null && targetPartyLine != null)
            {
                targetPartyLine.Intercoms ??= [];
                if (!targetPartyLine.Intercoms.Contains(intercomId))
                {
                    // Execute the command on the pipeline
                    await _commandPipelineService.ExecuteCommandAsync(
                    ApiCommand.Create()
                    .PartyLine(targetPartyLine.Id!)
                    .Adopt("Intercom", intercomId), this);
                }
            }
        }

        /// <summary>
        /// Works like group sources. Channel keys are matched on channel plus the quoted name, and
        /// address keys on multicast address only. Unmatched references become temporary sources
        /// with meta "party/listen_lwp". Keys that are neither a number nor an address are skipped.
        /// </summary>
        private async Task IngestPartyLineSourcesAsync(string partyLineId, ApiPartyLine PartyLineApi)
        {
            foreach (var item in PartyLineApi.ListenLWP)
            {
                var sourceName = StringHelpers.EnsureQuotes(item.Value);

                if (int.TryParse(item.Key, out int listenLWP))
                {
                    var existingSource = _dataService.Data.Sources.MatchSource(listenLWP, sourceName);
                    if (existingSource != null && !string.IsNullOrEmpty(existingSource.Id))
                    {
                        await _commandPipelineService.ExecuteCommandAsync(
                        ApiCommand.Create()
                        .PartyLine(partyLineId!)
                        .Adopt("Source", existingSource.Id), this);
                    }
                    else
                    {
                        var source = await AddTempSourceAsync(listenLWP, sourceName, "party/listen_lwp");
                        await _commandPipelineService.ExecuteCommandAsync(
                        ApiCommand.Create()
                        .PartyLine(partyLineId!)
                        .Adopt("Source", source.Id), this);
                    }
                }
                else
                {
                    if (IPAddress.TryParse(item.Key, out _))
                    {
                        var existingSource = _dataService.Data.Sources.MatchSourceByMulticastAddressOnly(item.Key);
                        if (existingSource != null && !string.IsNullOrEmpty(existingSource.Id))
                        {
                            await _commandPipelineService.ExecuteCommandAsync(
                            ApiCommand.Create()
                            .PartyLine(partyLineId!)
                            .Adopt("Source", existingSource.Id), this);

                        }
                        else
                        {
                            var source = await AddTempSourceAsync(item.Key, sourceName, "party/listen_lwp");
                            // Execute the command on the pipeline
                            await _commandPipelineService.ExecuteCommandAsync(
                            ApiCommand.Create()
                            .PartyLine(partyLineId!)
                            .Adopt("Source", source.Id), this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// IsManual is false for every party line built here, and VirtualPorts is assigned from the
        /// map party line's list.
        /// </summary>
        private static PartyLine ToDataPartyLine(ApiPartyLine PartyLineApi, string PartyLineId)
        {
            var newPartyLine = new PartyLine
            {
                Id = PartyLineId,
                Name = PartyLineApi.Label,
                BackgroundColour = PartyLineApi.BackgroundColour,
                ForegroundColour = PartyLineApi.ForegroundColour,
                IsManual = false,
            };

            newPartyLine.VirtualPorts = PartyLineApi.VirtualPorts;
            return newPartyLine;
        }

        /// <summary>
        /// Skips renderer keys that start with ApplicationConstants.GetRendererNamePrefix(),
        /// ignoring case under the current culture. Only renderers that are not stored are added,
        /// and a non-empty Main.ID is required. Destination and CU adoptions run only when the
        /// renderer has at least one RendererCUs entry, so OutputChannels is not read for renderers
        /// without CUs.
        /// </summary>
        public async Task IngestRenderersAsync(ApiD intercomApi)
        {
            // Where is lazy, so the prefix filter runs while the foreach below enumerates.
            var exceptTally = intercomApi.Renderers.Where(x => !x.Key.StartsWith(ApplicationConstants.GetRendererNamePrefix(), StringComparison.CurrentCultureIgnoreCase));
            foreach (var item in exceptTally)
            {
                var rendererId = item.Key.ToString();
                var rendererApi = item.Value;

                var existingRenderer = _dataService.Data.Renderers.GetRenderer(rendererId);
                if (existingRenderer == null)
                {
                    var intercomId = intercomApi.Main.ID;
                    if (!string.IsNullOrEmpty(intercomId))
                    {
                        var newRenderer = ToDataRenderer(intercomId, rendererApi, rendererId);

                        // Execute the command on the pipeline
                        await _commandPipelineService.ExecuteCommandAsync(
                        ApiCommand.Create()
                        .Renderer(newRenderer.Id)
                        .Add(newRenderer), this);

                        if (rendererApi.RendererCUs != null && rendererApi.RendererCUs.Count > 0)
                        {
                            await IngestRendererDestinationsAsync(rendererApi, newRenderer);
                            await IngestRendererCuListAsync(rendererId, rendererApi);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each OutputChannels entry that parses as an integer is matched by channel. If nothing
        /// matches, a temporary destination named "temp" is added and then adopted; a match with an
        /// id is adopted directly. Non-integer entries and matches with an empty id are skipped.
        /// </summary>
        private async Task IngestRendererDestinationsAsync(ApiRenderer renderer, Renderer targetRenderer)
        {
            // Setting an empty list on the passed renderer changes the caller's object; no entries
            // are added to it in this method.
            targetRenderer.Destinations ??= [];
            foreach (var item in renderer.OutputChannels)
            {
                if (int.TryParse(item, out int channel))
                {
                    // Try match the destination by channel
                    var existingSource = _dataService.Data.Destinations.GetDestinationByChannelOnly(channel);
                    if (existingSource == null)
                    {
                        // Add a temporary destination
                        var tempDestination = new Destination { Id = Data.GenerateId(), Channel = channel, Name = "temp", IsTemp = true };

                        // Execute the command on the pipeline
                        await _commandPipelineService.ExecuteCommandAsync(
                        ApiCommand.Create()
                        .Destination(tempDestination.Id)
                        .Add(tempDestination), this);

                        await _commandPipelineService.ExecuteCommandAsync(
                        ApiCommand.Create()
                        .Renderer(targetRenderer.Id)
                        .Adopt("Destination", tempDestination.Id), this);
                    }
                    else if (!string.IsNullOrEmpty(existingSource.Id))
                    {
                        await _commandPipelineService.ExecuteCommandAsync(
                        ApiCommand.Create()
                        .Renderer(targetRenderer.Id)
                        .Adopt("Destination", existingSource.Id), this);
                    }
                }
            }
        }

        /// <summary>
        /// DeviceId is the intercom id with every double-quote character removed, so "\"abc\""
        /// becomes abc. SapEnabled is true only when SAPEnable is 1, and CuList is built by
        /// GetCuList.
        /// </summary>
        public Renderer ToDataRenderer(string intercomId, ApiRenderer renderer, string id)
        {
            var newRenderer = new Renderer()
            {
                Id = id,
                DeviceId = intercomId?.Replace(@"""", string.Empty),
                SapEnabled = renderer.SAPEnable == 1,
                CuList = GetCuList(renderer),
            };

            return newRenderer;
        }

        /// <summary>
        /// Maps CU type keys case-insensitively: "party", "vp", "group" and "ifb" go to their
        /// RendererCUTypes members, and any other key uses the enum's default value. For example,
        /// {"VP": ["1","2"]} becomes VirtualPort → ["1","2"]. Each map entry's ids are appended to
        /// the list stored under its key.
        /// </summary>
        private static Dictionary<RendererCUTypes, List<string>> GetCuList(ApiRenderer renderer)
        {
            var newCulist = new Dictionary<RendererCUTypes, List<string>>();
            foreach (var item in renderer.RendererCUs)
            {
                RendererCUTypes key = default;
                switch (item.Key.ToLower())
                {
                    case "party":
                        key = RendererCUTypes.PartyLine;
                        break;
                    case "vp":
                        key = RendererCUTypes.VirtualPort;
                        break;
                    case "group":
                        key = RendererCUTypes.Group;
                        break;
                    case "ifb":
                        key = RendererCUTypes.Ifb;
                        break;
                    default:
                        break;
                }

                newCulist.AddOrUpdate(key, []);
                foreach (var i in item.Value)
                {
                    newCulist[key].Add(i);
                }
            }

            return newCulist;
        }

        /// <summary>
        /// Adopts each CU id into the renderer according to its lowercased type. Unknown keys are
        /// ignored here, even though GetCuList keeps them under the default key.
        /// </summary>
        private async Task IngestRendererCuListAsync(string id, ApiRenderer renderer)
        {
            foreach (var item in renderer.RendererCUs)
            {
                var key = item.Key.ToLower();
                var values = item.Value;
                switch (key)
                {
                    case "group":
                        await IngestRendererGroupsAsync(id, values);
                        break;
                    case "vp":
                        await IngestRendererVirtualPortsAsync(id, values);
                        break;
                    case "ifb":
                        await IngestRendererIFbsAsync(id, values);
                        break;
                    case "party":
                        await IngestRendererPartyLinesAsync(id, values);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Sends one Adopt per group id, in list order. The ids are not checked against stored
        /// groups first.
        /// </summary>
        private async Task IngestRendererGroupsAsync(string id, List<string> groups)
        {
            foreach (var group in groups)
            {
                await _commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Renderer(id).Adopt("Group", group), this);
            }
        }

        /// <summary>
        /// Sends one Adopt per virtual port id, with no existence check.
        /// </summary>
        private async Task IngestRendererVirtualPortsAsync(string id, List<string> virtualPorts)
        {
            foreach (var virtualPort in virtualPorts)
            {
                await _commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Renderer(id).Adopt("VirtualPort", virtualPort), this);
            }
        }

        /// <summary>
        /// Sends one Adopt per IFB id, with no existence check.
        /// </summary>
        private async Task IngestRendererIFbsAsync(string id, List<string> ifbs)
        {
            foreach (var ifb in ifbs)
            {
                await _commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Renderer(id).Adopt("Ifb", ifb), this);
            }
        }

        /// <summary>
        /// Sends one Adopt per party line id, with no existence check.
        /// </summary>
        private async Task IngestRendererPartyLinesAsync(string id, List<string> partyLines)
        {
            foreach (var partyLine in partyLines)
            {
                await _commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Renderer(id).Adopt("PartyLine", partyLine), this);
            }
        }

        /// <summary>
        /// Virtual ports are only ever added here. Ids already stored, empty ids and null map
        /// entries are skipped.
        /// </summary>
        public async Task IngestVirtualPortsAsync(ApiD intercomApi)
        {
            if (intercomApi != null && intercomApi.Main != null)
            {
                foreach (var vp in intercomApi.VirtualPorts)
                {
                    var virtualPortId = vp.Key;
                    var virtualPortApi = vp.Value;

                    if (virtualPortApi != null && !string.IsNullOrEmpty(virtualPortId) && !_dataService.Data.VirtualPorts.IdExists(virtualPortId))
                    {
                        await IngestVirtualPortAsync(virtualPortId, virtualPortApi);
                    }
                }
            }
        }

        /// <summary>
        /// The port is added before its sources are adopted, so the Adopt commands refer to an id
        /// already sent to the pipeline.
        /// </summary>
        private async Task IngestVirtualPortAsync(string virtualPortId, ApiVirtualPort virtualPortApi)
        {
            var newPartyLine = ToDataVirtualPort(virtualPortApi, virtualPortId);

            // Execute the command on the pipeline
            await _commandPipelineService.ExecuteCommandAsync(
            ApiCommand.Create()
            .VirtualPort(virtualPortId)
            .Add(newPartyLine), this);

            await IngestVirtualPortSourcesAsync(virtualPortId, virtualPortApi);
        }

        /// <summary>
        /// Channel keys are matched on channel plus the quoted name; unmatched ones become
        /// temporary sources with that name and meta "vp/listen_lwp". Address keys are matched on
        /// multicast address only; unmatched ones become temporary sources with an empty name. The
        /// channel branch passes the source as a "Source" parameter after a bare Adopt(), and the
        /// address branch passes it directly to Adopt. Keys that are neither form are skipped.
        /// </summary>
        private async Task IngestVirtualPortSourcesAsync(string virtualPortId, ApiVirtualPort virtualPortApi)
        {
            foreach (var item in virtualPortApi.ListenLWP)
            {
                if (int.TryParse(item.Key, out int listenLWP))
                {
                    var sourceName = StringHelpers.EnsureQuotes(item.Value);
                    var existingSource = _dataService.Data.Sources.MatchSource(listenLWP, sourceName);
                    if (existingSource != null && !string.IsNullOrEmpty(existingSource.Id))
                    {
                        await _commandPipelineService.ExecuteCommandAsync(
                        ApiCommand.Create()
                        .VirtualPort(virtualPortId)
                        .Adopt()
                        .AddParameter("Source", existingSource.Id), this);
                    }
                    else
                    {
                        var source = await AddTempSourceAsync(listenLWP, sourceName, "vp/listen_lwp");
                        await _commandPipelineService.ExecuteCommandAsync(
                        ApiCommand.Create()
                        .VirtualPort(virtualPortId)
                        .Adopt()
                        .AddParameter("Source", source.Id), this);
                    }
                }
                else
                {
                    if (IPAddress.TryParse(item.Key, out _))
                    {
                        var existingSource = _dataService.Data.Sources.MatchSourceByMulticastAddressOnly(item.Key);
                        if (existingSource != null && !string.IsNullOrEmpty(existingSource.Id))
                        {
                            await _commandPipelineService.ExecuteCommandAsync(
                            ApiCommand.Create()
                            .VirtualPort(virtualPortId)
                            .Adopt("Source", existingSource.Id), this);

                        }
                        else
                        {
                            var source = await AddTempSourceAsync(item.Key, "", "vp/listen_lwp");
                            // Execute the command on the pipeline
                            await _commandPipelineService.ExecuteCommandAsync(
                            ApiCommand.Create()
                            .VirtualPort(virtualPortId)
                            .Adopt("Source", source.Id), this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the label and colours; IsManual is false for every virtual port built here.
        /// </summary>
        private static VirtualPort ToDataVirtualPort(ApiVirtualPort virtualPortApi, string virtualPortId)
        {
            return new VirtualPort
            {
                Id = virtualPortId,
                Name = virtualPortApi.Label,
                BackgroundColour = virtualPortApi.BackgroundColour,
                ForegroundColour = virtualPortApi.ForegroundColour,
                IsManual = false,
            };
        }
    }
}
