/*
 * Builds the server's API model of one intercom's configuration and converts device-reported
 * models back into stored device records. FromIntercom takes an intercom and the DataService store
 * and builds each section: main settings, party lines, groups, IFBs, peers, virtual ports,
 * renderers, VOX sources and GPIO functions. It can then drop communication units this intercom
 * neither belongs to nor references, and finally rebuilds every section in key order. Going the
 * other way, assigning the JSON "mem" dictionary decodes it into Memory, and ToDevice and its
 * wrappers merge this model with an existing stored record. Stored-only fields are carried over
 * from that record.
 */
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Serialization;
using Infinity.CodeGen;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Serilog;

namespace Infinity.Server.Services.IntercomApi
{
    /// <summary>
    /// API model of an intercom's full configuration; the properties marked JsonIgnore and Memory
    /// exist only on the server side, while the serialized sections come from ApiDSub.
    /// </summary>
    [GenerateEqualityMethod]
    public class ApiD : ApiDSub
    {
        /// <summary>
        /// Excluded from JSON, so deserializing a device response never sets it and it keeps
        /// whatever the server assigns.
        /// </summary>
        [JsonIgnore]
        public bool UnAuthorized { get; set; }

        /// <summary>
        /// Excluded from JSON like UnAuthorized; compared in Equals and hashed in GetHashCode.
        /// </summary>
        [JsonIgnore]
        public ApiFirmware? ApiFirmware { get; set; }

        /// <summary>
        /// Copied onto the record built by ToDevice, so that record's firmware validity comes from
        /// this model and not from the stored one.
        /// </summary>
        [JsonIgnore]
        public bool IsFirmwareValid { get; set; }

        /// <summary>
        /// Contains Settings Options for Beltpacks, Inc. Xlr PBX and V4 if applicable
        /// </summary>
        [JsonPropertyName("mem")]
        public Dictionary<string, object> Mem
        {
            // Returns the raw dictionary exactly as last assigned, not a view rebuilt from Memory.
            get => mem;
            // Every assignment, including the one made by JSON deserialization, goes through
            // DecodeMemField, which replaces Memory, so the raw and decoded forms stay in step.
            set => DecodeMemField(value);
        }

        /// <summary>
        /// Starts empty, so Mem is non-null until a null is assigned; DecodeMemField stores
        /// whatever it is given, null included.
        /// </summary>
        private Dictionary<string, object> mem = new();
        /// <summary>
        /// Decoded view of mem; DecodeMemField replaces it with a new instance on each assignment
        /// of Mem, so values never carry over from an earlier mem.
        /// </summary>
        [JsonIgnore]
        public ApiMemory Memory { get; set; } = new ApiMemory();

        /// <summary>
        /// Filtering must run before SortKeys, because SortKeys only reorders the dictionaries it
        /// is handed, and the filtered sets are the ones that get sorted.
        /// </summary>
        public static ApiD FromIntercom(IDevice intercom, DataService dataService, bool filterCus)
        {
            // Both the intercom and its Id are required: the Id drives membership checks for party
            // lines, groups, IFBs, renderers and GPIO, and a null Id throws ArgumentNullException
            // here.
            ArgumentNullException.ThrowIfNull(intercom);
            ArgumentNullException.ThrowIfNull(intercom.Id);

            var sw = new Stopwatch();
            sw.Start();
            var apiD = new ApiD
            {
                Main = ApiMainD.FromDevice(intercom, dataService),
                Party = GetPartyLines(intercom.Id, dataService),
                Groups = GetGroups(intercom.Id, dataService),
                Ifbs = GetIfbs(intercom.Id, dataService),
                Peers = GetPeers(dataService),
                VirtualPorts = GetVirtualPorts(dataService),
                Renderers = GetRenderers(intercom.Id, dataService),
                Sources = GetSources(dataService),
                Gpio = GetGpios(intercom.Id, dataService),
            };

            if (filterCus)
            {
                // Removes units unrelated to this intercom, which only makes sense after all
                // sections above exist, because the filter cross-checks Main keys and renderer
                // unit lists.
                FilterCusByUsage(apiD);
            }

            // Applied whether or not filtering ran.
            SortKeys(apiD);

            sw.Stop();

            return apiD;
        }

        /// <summary>
        /// Keeps a group, IFB or party line when this intercom is a member, or when one of the Main
        /// keys or a renderer's unit list names it. For example, a group with Member 0 that only
        /// appears in a renderer's "group" list survives. Virtual ports are filtered last and are
        /// checked against the already filtered Groups and Party. A port referenced only by a group
        /// that was just removed is therefore removed too. Reordering these four steps would change
        /// the result.
        /// </summary>
        private static void FilterCusByUsage(ApiD apiD)
        {
            // Member is 1 only when GetGroups found this intercom in the group's Intercoms list.
            apiD.Groups = apiD.Groups.Where(x => x.Value.Member != 0 || 
                                                 apiD.Main.Keys.Any(y => y.Value.Type == "group" && y.Value.ID == x.Key) ||
                                                apiD.Renderers.Any(z => z.Value.RendererCUs.ContainsKey("group") && z.Value.RendererCUs["group"].Contains(x.Key)))
                .ToDictionary();

            // Priority is set by AddIntercoms only when this intercom appears in one of the IFB's
            // priority lists, so HasValue marks membership.
            apiD.Ifbs = apiD.Ifbs.Where(x => x.Value.Priority.HasValue ||
                                             apiD.Main.Keys.Any(y=>y.Value.Type == "ifb" && y.Value.ID == x.Key) ||
                                             apiD.Renderers.Any(z=>z.Value.RendererCUs.ContainsKey("ifb") && z.Value.RendererCUs["ifb"].Contains(x.Key)))
                .ToDictionary();

            // OurRole is assigned in GetPartyLines only for party lines whose Intercoms contain
            // this intercom.
            apiD.Party = apiD.Party.Where(x => x.Value.OurRole != null ||
                                               apiD.Main.Keys.Any(y=>y.Value.Type == "party"  && y.Value.ID == x.Key) ||
                                               apiD.Renderers.Any(z=>z.Value.RendererCUs.ContainsKey("party") && z.Value.RendererCUs["party"].Contains(x.Key)))
                .ToDictionary();

            // Virtual ports have no membership flag of their own, so they are kept only when
            // something that is itself kept refers to them.
            apiD.VirtualPorts = apiD.VirtualPorts.Where(x => 
                                                             apiD.Main.Keys.Any(y=>y.Value.Type == "vp" && y.Value.ID == x.Key) ||
                                                             apiD.Groups.Any(group => group.Value.VirtualPorts.Contains(x.Key)) ||
                                                             apiD.Party.Any(party => party.Value.VirtualPorts.Contains(x.Key)) ||
                                                             apiD.Renderers.Any(z=>z.Value.RendererCUs.ContainsKey("vp") && z.Value.RendererCUs["vp"].Contains(x.Key)))
                .ToDictionary();
        }

        /// <summary>
        /// Rebuilds each section as a new Dictionary filled in ascending key order, so a later
        /// enumeration, such as JSON serialization, lists entries in that order. The default string
        /// comparer is used, so "10" sorts before "2".
        /// </summary>
        public static void SortKeys(ApiD apiD)
        {
            apiD.Main.Keys = apiD.Main.Keys
                .ToArray() // need to materialise before the sorting
                .OrderBy(kvp => kvp.Key)
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            apiD.Sources = apiD.Sources
                .ToArray() // need to materialise before the sorting
                .OrderBy(kvp => kvp.Key)
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            apiD.Groups = apiD.Groups
                .ToArray() // need to materialise before the sorting
                .OrderBy(kvp => kvp.Key)
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            apiD.Party = apiD.Party
                .ToArray() // need to materialise before the sorting
                .OrderBy(kvp => kvp.Key)
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            apiD.Ifbs = apiD.Ifbs
                .ToArray() // need to materialise before the sorting
                .OrderBy(kvp => kvp.Key)
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            apiD.Peers = apiD.Peers
                .ToArray() // need to materialise before the sorting
                .OrderBy(kvp => kvp.Key)
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            apiD.Sources = apiD.Sources
                .ToArray() // need to materialise before the sorting
                .OrderBy(kvp => kvp.Key)
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            apiD.VirtualPorts = apiD.VirtualPorts
                .ToArray() // need to materialise before the sorting
                .OrderBy(kvp => kvp.Key)
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            apiD.Renderers = apiD.Renderers
                .ToArray() // need to materialise before the sorting
                .OrderBy(kvp => kvp.Key)
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        /// <summary>
        /// Builds the intercom record through ToDevice and then copies fields the device API does
        /// not report from the stored record. Examples are render flags, scene state, colours and
        /// Docker placement. When originalData is null, booleans become false and the other copied
        /// fields become null.
        /// </summary>
        public Intercom ToDataIntercom(Intercom originalData, string? iPAddress = null, bool isOnline = false, int? apiWebPort = 80, int lwrpPort = 93)
        {
            var intercom = ToDevice(originalData, iPAddress, isOnline, apiWebPort, lwrpPort);
            intercom.DoNotRender = originalData?.DoNotRender ?? false;
            intercom.IsLowPriorityRenderer = originalData?.IsLowPriorityRenderer ?? false;
            intercom.ExpansionsAllowed = originalData?.ExpansionsAllowed ?? false;
            intercom.Firmware = originalData?.Firmware;
            intercom.IsLink = originalData?.IsLink ?? false;
            intercom.IsUnAuthorized = originalData?.IsUnAuthorized ?? false;
            intercom.LastSceneAction = originalData?.LastSceneAction;
            intercom.SceneId = originalData?.SceneId;
            intercom.ProgramSource = originalData?.ProgramSource;
            intercom.UseProxy = originalData?.UseProxy ?? false;
            intercom.ForegroundColour = originalData?.ForegroundColour;
            intercom.BackgroundColour = originalData?.BackgroundColour;
            intercom.DockerCoreIndex = originalData?.DockerCoreIndex;
            intercom.DockerContainerId = originalData?.DockerContainerId;
            intercom.DockerImageId = originalData?.DockerImageId;
            intercom.DockerInstance = originalData?.DockerInstance;
            return intercom;
        }

        /// <summary>
        /// Same pattern as ToDataIntercom for an expansion panel; Order defaults to 0 and the flags
        /// to false when there is no stored record.
        /// </summary>
        public ExpansionPanel ToDataExpansion(ExpansionPanel originalData, string? iPAddress = null, bool isOnline = false, int webApiPort = 80, int lwrpPort = 93)
        {
            var expansionPanel = ToDevice(originalData, iPAddress, isOnline, webApiPort, lwrpPort);
            expansionPanel.Order = originalData?.Order ?? 0;
            expansionPanel.IsAbove = originalData?.IsAbove ?? false;
            expansionPanel.DoNotRender = originalData?.DoNotRender ?? false;
            expansionPanel.Firmware = originalData?.Firmware;
            expansionPanel.IsUnAuthorized = originalData?.IsUnAuthorized ?? false;

            return expansionPanel;
        }

        /// <summary>
        /// Fallback key count used by ToDevice when neither the device memory nor the stored record
        /// supplies one; any type not listed gets 0.
        /// </summary>
        private static int GetDefaultKeyCountForDeviceType(int Type)
        {
            return Type switch
            {
                1 => 16, // Beltpack
                4 => 16, // Xlr Pbx
                2 => 2, // Party Line Station
                7 => 6, // Station
                _ => 0
            };
        }

        /// <summary>
        /// Builds a fresh record of type T from this model's Main section and connection details.
        /// It then copies stored state such as error and auth state, credentials and render budget
        /// from originalData, which may be null. Port 80 is stored as null: apiWebPort 80 gives
        /// WebPort null, and 8080 gives 8080.
        /// </summary>
        public T ToDevice<T>(T originalData, string? ipAddress, bool isOnline = false, int? apiWebPort = 80, int lwrpPort = 93) where T : IDevice, IHasFirmware, IHasWebApi, IRenderer, ILwrpSource, new()
        {
            var newData = new T
            {
                Id = Main.ID,
                IpAddress = ipAddress,
                WebPort = apiWebPort == 80 ? null : apiWebPort,
                LwrpPort = lwrpPort,
                IsManual = false,
                IsOnline = isOnline,
            };

            // Stays 0 when either the stored or the new record lacks IHasKeys, and in that case no
            // key fields are written.
            var keyCount = 0;

            if (originalData is IHasKeys oir && newData is IHasKeys nir)
            {
                // Precedence for the key count is: a positive count decoded from mem, then the
                // stored record's count, then the type default. For example, Memory.KeyCount 24
                // wins over a stored 16, while Memory.KeyCount 0 falls through.
                if (Memory != null && Memory.KeyCount > 0)
                {
                    keyCount = Memory.KeyCount;
                }
                else
                {
                    keyCount = oir?.KeyCount ?? GetDefaultKeyCountForDeviceType(Main.Type);
                }
                nir.KeyCount = keyCount;
                // The API reports the reply key as an integer flag; only the value 1 counts as
                // true.
                nir.HasReplyKey = Main.HasReplyKey == 1;
            }

            newData.Name = Main.Label;
            newData.IsFirmwareValid = IsFirmwareValid;


            // Only intercom records carry expansion panel IDs; null panels and panels with an
            // empty ID are skipped.
            if (newData is Intercom ideviceData)
            {
                ideviceData.ExpansionPanels = Main.ExpansionPanels.Where(x => x != null && !string.IsNullOrEmpty(x.ID)).Select(x => x.ID!).ToList()!;
            }

            newData.Type = Main.Type;
            // The comparison with true turns a null originalData into false instead of null.
            newData.IsErrorState = originalData?.IsErrorState == true;
            newData.IsUnAuthorized = originalData?.IsUnAuthorized == true;

            newData.LastError = originalData?.LastError;
            newData.RenderBudget = originalData?.RenderBudget ?? 0;
            newData.WebPassword = originalData?.WebPassword;
            newData.WebUsername = originalData?.WebUsername;

            return newData;
        }

        /// <summary>
        /// Stores the raw dictionary first, so the Set methods below, which read the field mem, see
        /// the new value. Memory is replaced before they run because they write into it. Null or
        /// empty input leaves Memory as a fresh, empty ApiMemory.
        /// </summary>
        private void DecodeMemField(Dictionary<string, object>? value)
        {
            mem = value!;
            if (value != null && value.Count > 0)
            {
                Memory = new ApiMemory();
                // Each Set method looks for its own key and does nothing when that key is absent,
                // so a partial mem decodes only the parts it contains.
                SetKeyCount();
                SetKeyLayout();
                SetGpiFunctionList();
                SetGpoFunctionList();
            }
            else
            {
                Memory = new ApiMemory();
            }
        }

        /// <summary>
        /// GPI and GPO functions share one dictionary keyed by trigger. When a GPI and a GPO use
        /// the same trigger, both land in one list, with the GPI entries added first.
        /// </summary>
        private static Dictionary<string, ApiGpioFunctionList> GetGpios(string intercomId, DataService dataService)
        {
            var result = new Dictionary<string, ApiGpioFunctionList>();
            GetGpis(intercomId, dataService, result);
            GetGpos(intercomId, dataService, result);
            return result;
        }

        private static void GetGpis(string intercomId, DataService dataService, Dictionary<string, ApiGpioFunctionList> list)
        {
            // Functions with an empty trigger are skipped, since the trigger is the dictionary
            // key.
            var fo = dataService.Data.GpiFunctions.GetGpiFunctionsByIntercomId(intercomId);
            if (fo != null && fo.Any())
            {
                foreach (var function in fo)
                {
                    if (!string.IsNullOrEmpty(function.Trigger))
                    {
                        // The first function for a trigger creates the list entry; later ones
                        // append to that same list through value, which refers to the object just
                        // added.
                        if (!list.TryGetValue(function.Trigger, out var value))
                        {
                            value = new ApiGpioFunctionList();
                            list.Add(function.Trigger, value);
                            list[function.Trigger].Function = [];
                        }
                        // Null mode or output become empty strings and null active or inactive
                        // values become 0.
                        value.Function.Add(new ApiGpioFuntion { Mode = function.Mode ?? string.Empty, Out = function.Out ?? string.Empty, OutActiveValue = function.OutActiveValue ?? 0, OutInactiveValue = function.OutInactiveValue ?? 0 });
                    }
                }
            }
        }

        private static void GetGpos(string intercomId, DataService dataService, Dictionary<string, ApiGpioFunctionList> list)
        {
            // Same merge as GetGpis, but over GPO functions, appending into the dictionary GetGpis
            // has already filled.
            var fo = dataService.Data.GpoFunctions.GetGpoFunctionsByIntercomId(intercomId);
            if (fo != null && fo.Any())
            {
                foreach (var function in fo)
                {
                    if (!string.IsNullOrEmpty(function.Trigger))
                    {
                        if (!list.TryGetValue(function.Trigger, out var value))
                        {
                            value = new ApiGpioFunctionList();
                            list.Add(function.Trigger, value);
                            list[function.Trigger].Function = [];
                        }
                        value.Function.Add(new ApiGpioFuntion { Mode = function.Mode ?? string.Empty, Out = function.Out ?? string.Empty, OutActiveValue = function.OutActiveValue ?? 0, OutInactiveValue = function.OutInactiveValue ?? 0 });
                    }
                }
            }
        }


        /// <summary>
        /// Builds VOX settings for live sources only: sources tied to a scene or marked temporary
        /// are skipped, as are sources with VOX off or without an ID or multicast address.
        /// </summary>
        private static Dictionary<string, ApiSource> GetSources(DataService dataService)
        {
            var sources = new Dictionary<string, ApiSource>();
            var sourceIds = dataService.Data.Sources.Where(x => string.IsNullOrEmpty(x.SceneId) && !x.IsTemp).ToArray();
            foreach (var source in sourceIds)
            {
                if (source.VoxOn)
                {
                    if (!string.IsNullOrEmpty(source.Id) && !string.IsNullOrEmpty(source.MulticastAddress))
                    {
                        // Entries are keyed by multicast address, so two sources sharing an
                        // address keep the later one, and the clash is logged.
                        if (sources.TryGetValue(source.MulticastAddress, out var old))
                        {
                            Log.Error("While generating API lwp list the same channel number ({channel}) has been used on two sources using the second entry.", source.Channel);
                        }

                        sources.AddOrUpdate(source.MulticastAddress!, new ApiSource
                        {
                            VoxDelay = source.VoxDelay ?? 1f,
                            VoxGating = source.VoxGating != false ? 1 : 0,
                            VoxIndication = source.VoxIndicaton != false ? 1 : 0,
                            VoxOn = 1,
                            VoxThreshold = (int)(source.VoxThreshold ?? 0f)
                        });
                    }
                }
            }

            return sources;
        }

        /// <summary>
        /// Returns only the renderers attached to this device, keyed by renderer ID; an empty
        /// intercomId or no renderers gives an empty dictionary.
        /// </summary>
        private static Dictionary<string, ApiRenderer> GetRenderers(string intercomId, DataService dataService)
        {
            var result = new Dictionary<string, ApiRenderer>();
            if (!string.IsNullOrEmpty(intercomId))
            {
                var renderers = dataService.Data.Renderers.GetRenderersByDeviceId(intercomId);
                if (renderers != null && renderers!.Count != 0)
                {
                    foreach (var renderer in renderers)
                    {
                        if (!string.IsNullOrEmpty(renderer.Id))
                        {
                            // The later renderer with a repeated ID replaces the earlier one.
                            if (result.ContainsKey(renderer.Id))
                            {
                                Log.Error("While building API renderers the same renderer ID ({id}) has been used twice, accepting the second entry.", renderer.Id);
                            }
                            result.AddOrUpdate(renderer.Id, new ApiRenderer
                            {
                                SAPEnable = renderer.SapEnabled != false ? 1 : 0,
                                OutputChannels = GetOutputChannels(renderer, dataService),
                                RendererCUs = GetCuList(renderer),
                                Name = renderer.Name,
                                EnableRendererAdvertisement = (dataService.Data.EnableRendererAdverts != false ? 1 : 0),
                            });
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Turns the renderer's destination IDs into channel strings. Empty IDs, unknown
        /// destinations and destinations without a channel are skipped, so the result can be
        /// shorter than Destinations, and it is empty rather than null when nothing matches.
        /// </summary>
        private static List<string>? GetOutputChannels(Renderer renderer, DataService dataService)
        {
            var result = new List<string>();

            foreach (var destinationId in renderer.Destinations)
            {
                if (!string.IsNullOrEmpty(destinationId))
                {
                    var destination = dataService.Data.Destinations.GetDestination(destinationId);
                    if (destination != null)
                    {
                        if (destination.Channel != null)
                        {
                            var channelString = destination.Channel.ToString();
                            if (!string.IsNullOrEmpty(channelString))
                            {
                                result.Add(channelString);

                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Regroups the renderer's unit lists under the string keys "group", "party", "vp" and
        /// "ifb", which FilterCusByUsage looks up. Entries of type All add nothing. Several entries
        /// of one type are concatenated; for example, two Group entries ["a"] and ["b"] give
        /// "group": ["a","b"].
        /// </summary>
        private static Dictionary<string, List<string>> GetCuList(Renderer renderer)
        {
            var cuGroups = new Dictionary<string, List<string>>();
            if (renderer.CuList.Count != 0)
            {
                foreach (var (key, value) in renderer.CuList)
                {
                    switch (key)
                    {
                        case RendererCUTypes.All:
                            break;

                        case RendererCUTypes.Group:
                            if (!cuGroups.ContainsKey("group"))
                            {
                                cuGroups.Add("group", new List<string>());
                            }
                            cuGroups["group"].AddRange(value);
                            break;

                        case RendererCUTypes.PartyLine:
                            if (!cuGroups.ContainsKey("party"))
                            {
                                cuGroups.Add("party", new List<string>());
                            }
                            cuGroups["party"].AddRange(value);
                            break;

                        case RendererCUTypes.VirtualPort:
                            if (!cuGroups.ContainsKey("vp"))
                            {
                                cuGroups.Add("vp", new List<string>());
                            }
                            cuGroups["vp"].AddRange(value);
                            break;

                        case RendererCUTypes.Ifb:
                            if (!cuGroups.ContainsKey("ifb"))
                            {
                                cuGroups.Add("ifb", new List<string>());
                            }
                            cuGroups["ifb"].AddRange(value);
                            break;
                    }
                }
            }
            return cuGroups;
        }

        /// <summary>
        /// Lists every named intercom with an ID that is neither tied to a scene nor manually
        /// added, with a default role where T and L are both 1. The intercom being built is not
        /// excluded.
        /// </summary>
        private static Dictionary<string, ApiPeer> GetPeers(DataService dataService)
        {
            var peerList = new Dictionary<string, ApiPeer>();
            foreach (var intercom in dataService.Data.Intercoms)
            {
                if (!string.IsNullOrEmpty(intercom.Name) && !string.IsNullOrEmpty(intercom.Id) && string.IsNullOrEmpty(intercom.SceneId) && !intercom.IsManual)
                {
                    var apiPeer = new ApiPeer
                    {
                        Name = intercom.Name,
                        DefaultRole = new ApiRole { T = 1, L = 1 },
                        BackgroundColour = intercom.BackgroundColour,
                        ForegroundColour = intercom.ForegroundColour,
                    };
                    if (peerList.ContainsKey(intercom.Id))
                    {
                        Log.Error("while generating the API peer list the same peer id ({id}) was used twice, accepting the second entry.", intercom.Id);
                    }
                    peerList.AddOrUpdate(intercom.Id, apiPeer);
                }
            }
            return peerList;
        }

        /// <summary>
        /// Builds every IFB that is not tied to a scene. Null colours and names become empty
        /// strings, and source addresses start empty until the Add methods fill them. IFBs with a
        /// null Id are built but never added to the result.
        /// </summary>
        private static Dictionary<string, ApiIfb> GetIfbs(string intercomID, DataService dataService)
        {
            var result = new Dictionary<string, ApiIfb>();
            foreach (var ifb in dataService.Data.Ifbs)
            {
                if (ifb != null && string.IsNullOrEmpty(ifb.SceneId))
                {
                    var apiIfb = new ApiIfb
                    {
                        BackgroundColour = ifb.BackgroundColour ?? string.Empty,
                        ForegroundColour = ifb.ForegroundColour ?? string.Empty,
                        Label = ifb.Name ?? string.Empty,
                        Proirity1Dim = ifb.Proirity1Dim ?? 0,
                        Proirity2Dim = ifb.Proirity2Dim ?? 0,
                        Proirity3Dim = ifb.Proirity3Dim ?? 0,
                        Proirity4Dim = ifb.Proirity4Dim ?? 0,
                        ReverseSrcLwp = string.Empty,
                        ProgramSrcLwp = string.Empty,
                    };
                    // Order does not matter among these three calls; each sets a different field.
                    AddIntercoms(intercomID, ifb, apiIfb);
                    AddProgramSource(dataService, ifb, apiIfb);
                    AddReverseSource(dataService, ifb, apiIfb);

                    if (ifb.Id != null)
                    {
                        if (result.ContainsKey(ifb.Id))
                        {
                            Log.Error("while generating api ifb list the same ifb id ({id}) was used twice, accepting the second entry.", ifb.Id);
                        }
                        result.AddOrUpdate(ifb.Id, apiIfb);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Leaves ReverseSrcLwp empty when the IFB names no reverse source, when the source is not
        /// found, or when the source has no multicast address.
        /// </summary>
        private static void AddReverseSource(DataService dataService, Ifb ifb, ApiIfb apiIfb)
        {
            if (!string.IsNullOrEmpty(ifb.ReverseSource))
            {
                var source = dataService.Data.Sources.GetSource(ifb.ReverseSource);
                if (source != null)
                {
                    var m = source.MulticastAddress;
                    if (!string.IsNullOrEmpty(m))
                    {
                        apiIfb.ReverseSrcLwp = m;
                    }
                }
            }
        }

        /// <summary>
        /// Same lookup as AddReverseSource, filling ProgramSrcLwp from the program source's
        /// multicast address.
        /// </summary>
        private static void AddProgramSource(DataService dataService, Ifb ifb, ApiIfb apiIfb)
        {
            if (!string.IsNullOrEmpty(ifb.ProgramSource))
            {
                var source = dataService.Data.Sources.GetSource(ifb.ProgramSource);
                if (source != null)
                {
                    var m = source.MulticastAddress;
                    if (!string.IsNullOrEmpty(m))
                    {
                        apiIfb.ProgramSrcLwp = m;
                    }
                }
            }
        }

        /// <summary>
        /// Sets Priority to the key of the first priority list, in enumeration order, that contains
        /// this intercom. For example, {1: ["x"], 2: ["y"]} with intercomID "y" gives Priority 2.
        /// With no match, Priority stays unset, which FilterCusByUsage treats as non-membership.
        /// </summary>
        private static void AddIntercoms(string intercomID, Ifb ifb, ApiIfb apiIfb)
        {
            foreach (var (key, value) in ifb.Intercoms)
            {
                if (value.Contains(intercomID))
                {
                    apiIfb.Priority = key;
                    break;
                }
            }
        }

        /// <summary>
        /// Builds every party line with an ID that is not tied to a scene. ListenLWP maps each
        /// source's multicast address to its name, and VirtualPorts is a copy that is never null.
        /// </summary>
        private static Dictionary<string, ApiPartyLine> GetPartyLines(string intercomId, DataService dataService)
        {
            var result = new Dictionary<string, ApiPartyLine>();

            foreach (var partyLine in dataService.Data.PartyLines)
            {
                if (partyLine != null && !string.IsNullOrEmpty(partyLine.Id) && string.IsNullOrEmpty(partyLine.SceneId))
                {
                    var pp = new ApiPartyLine()
                    {
                        BackgroundColour = partyLine.BackgroundColour ?? string.Empty,
                        ForegroundColour = partyLine.ForegroundColour ?? string.Empty,
                        Label = partyLine.Name ?? string.Empty,
                        ListenLWP = partyLine.Sources == null ? new Dictionary<string, string>() : GetCuSources(partyLine.Sources, dataService),
                        VirtualPorts =  partyLine.VirtualPorts?.ToList() ?? []
                    };

                    // ppp and pp refer to the same object, so the role set below is part of the
                    // stored entry.
                    var ppp = pp;
                    var isPartOfCollection = partyLine.Intercoms != null && partyLine.Intercoms.Contains(intercomId);
                    if (isPartOfCollection)
                    {
                        // Null talk or listen values become 0, and fractional values are truncated
                        // by the cast.
                        ppp.OurRole = new ApiRole { T = (int)(partyLine.T ?? 0), L = (int)(partyLine.L ?? 0) };
                    }

                    if (result.ContainsKey(partyLine.Id))
                    {
                        Log.Error("while generating partline api the same party line id ({id}) has been used twice, accepting second instance.", partyLine.Id);
                    }

                    result.AddOrUpdate(partyLine.Id, ppp);
                }
            }
            return result;
        }

        /// <summary>
        /// Builds every virtual port that is not tied to a scene; its single source is wrapped in a
        /// list so it can share GetCuSources. Ports with an empty Id are dropped.
        /// </summary>
        private static Dictionary<string, ApiVirtualPort> GetVirtualPorts(DataService dataService)
        {
            var result = new Dictionary<string, ApiVirtualPort>();

            foreach (var vp in dataService.Data.VirtualPorts)
            {
                if (vp != null && string.IsNullOrEmpty(vp.SceneId))
                {
                    var apiVp = new ApiVirtualPort
                    {
                        BackgroundColour = vp.BackgroundColour ?? string.Empty,
                        ForegroundColour = vp.ForegroundColour ?? string.Empty,
                        Label = vp.Name ?? string.Empty,
                        ListenLWP = vp.Source == null ? new Dictionary<string, string>() : GetCuSources([vp.Source!], dataService),
                    };

                    if (!string.IsNullOrEmpty(vp.Id))
                    {
                        if (result.ContainsKey(vp.Id))
                        {
                            Log.Error("while generating api virtual ports the same virtual port id ({id}) has been used twice, accepting second instance.", vp.Id);
                        }
                        result.AddOrUpdate(vp.Id, apiVp);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds every group that is not tied to a scene, with Member 1 when this intercom is in
        /// the group's Intercoms list and 0 otherwise, including when that list is null.
        /// </summary>
        private static Dictionary<string, ApiGroup> GetGroups(string intercomId, DataService dataService)
        {
            var r = new Dictionary<string, ApiGroup>();

            foreach (var group in dataService.Data.Groups)
            {
                if (group != null && string.IsNullOrEmpty(group.SceneId))
                {
                    var apiGroup = new ApiGroup
                    {
                        BackgroundColour = group.BackgroundColour ?? string.Empty,
                        ForegroundColour = group.ForegroundColour ?? string.Empty,
                        Label = group.Name ?? string.Empty,
                        DefaultRole = new ApiRole { T = (int)(group.T ?? 0), L = (int)(group.L ?? 0) },
                        Member = group.Intercoms == null ? 0 : (group.Intercoms.Contains(intercomId) ? 1 : 0),
                        ListenLWP = group.Sources == null ? new Dictionary<string, string>() : GetCuSources(group.Sources, dataService),
                        VirtualPorts = group.VirtualPorts?.ToList() ?? []
                    };

                    if (!string.IsNullOrEmpty(group.Id))
                    {
                        if (r.ContainsKey(group.Id))
                        {
                            Log.Error("while creating api groups the same group id ({groupid}) has been used twice, accepting second instance.", group.Id);
                        }
                        r.AddOrUpdate(group.Id, apiGroup);
                    }
                }
            }

            return r;
        }

        /// <summary>
        /// Maps each source's multicast address to its name. Unknown sources and sources without an
        /// address are skipped, and a repeated address keeps the later source's name.
        /// </summary>
        private static Dictionary<string, string> GetCuSources(List<string>? sourceList, DataService dataService)
        {
            var dict = new Dictionary<string, string>();
            if (sourceList != null && sourceList.Count != 0)
            {
                foreach (var sourceId in sourceList)
                {
                    var source = dataService.Data.Sources.GetSource(sourceId);
                    if (source != null && source.MulticastAddress != null)
                    {
                        var channel = source.MulticastAddress;
                        if (!string.IsNullOrEmpty(channel))
                        {
                            if (dict.ContainsKey(channel))
                            {
                                Log.Error("while generating api source list the same channel number has been used twice, accepting the second instance.");
                            }
                            dict.AddOrUpdate(channel, source.Name ?? string.Empty);
                        }
                    }
                }
            }
            return dict;
        }

        /// <summary>
        /// The value must be a JsonElement, as System.Text.Json produces for object-typed
        /// dictionary values. Other types throw InvalidCastException, and a non-integer JSON value
        /// makes GetInt32 throw.
        /// </summary>
        private void SetKeyCount()
        {
            if (mem != null && mem.TryGetValue("keyCount", out var value) && value != null)
            {
                Memory.KeyCount = ((JsonElement)value).GetInt32();
            }
        }

        /// <summary>
        /// Expects keyLayout as a JSON array of integer arrays; any other shape throws from the
        /// conversion below.
        /// </summary>
        private void SetKeyLayout()
        {
            if (mem != null && mem.TryGetValue("keyLayout", out var value))
            {
                var jsonElement = (JsonElement)value;
                Memory.KeyLayout = ConvertJsonElementToIntArray(jsonElement);

            }
        }

        /// <summary>
        /// Copies a JSON array of arrays into a jagged int array, keeping inner lengths as given.
        /// For example, [[1,2],[3]] becomes two rows, {1,2} and {3}. A non-array at either level
        /// throws ArgumentException, and a non-integer number makes GetInt32 throw.
        /// </summary>
        private static int[][] ConvertJsonElementToIntArray(JsonElement jsonElement)
        {
            if (jsonElement.ValueKind != JsonValueKind.Array)
            {
                throw new ArgumentException("The JsonElement must be of ValueKind Array.");
            }

            var outerArrayLength = jsonElement.GetArrayLength();
            var result = new int[outerArrayLength][];

            var index = 0;
            foreach (var innerElement in jsonElement.EnumerateArray())
            {
                if (innerElement.ValueKind != JsonValueKind.Array)
                {
                    throw new ArgumentException("The inner elements must also be of ValueKind Array.");
                }

                var innerArrayLength = innerElement.GetArrayLength();
                result[index] = new int[innerArrayLength];

                var innerIndex = 0;
                foreach (var number in innerElement.EnumerateArray())
                {
                    result[index][innerIndex] = number.GetInt32();
                    innerIndex++;
                }
                index++;
            }

            return result;
        }

        /// <summary>
        /// Each gpi_list element is a positional JSON array read as [id, name, path]. For example,
        /// [3,"a","b"] gives ID 3, Name "a" and Path "b". Items are appended to the fresh list in
        /// the new Memory.
        /// </summary>
        private void SetGpiFunctionList()
        {
            if (mem != null && mem.TryGetValue("gpi_list", out var value))
            {
                foreach (var element in ((JsonElement)value).EnumerateArray())
                {
                    var item = new ApiGpiFunction
                    {
                        ID = element[0].GetInt32(),
                        Name = element[1].GetString(),
                        Path = element[2].GetString()!,
                    };

                    Memory.GpiList.Add(item);
                }
            }
        }

        /// <summary>
        /// Same positional decoding as SetGpiFunctionList, appending to GpoList.
        /// </summary>
        private void SetGpoFunctionList()
        {
            if (mem != null && mem.TryGetValue("gpo_list", out var value))
            {
                foreach (var element in ((JsonElement)value).EnumerateArray())
                {
                    var item = new ApiGpoFunction
                    {
                        ID = element[0].GetInt32(),
                        Name = element[1].GetString(),
                        Path = element[2].GetString()!,
                    };

                    Memory!.GpoList.Add(item);
                }
            }
        }


        /// <summary>
        /// Accumulates every comparison instead of returning early, so all members are checked. Mem
        /// entries are compared by key, with each value compared through its own Equals; two null
        /// dictionaries count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ApiD other)
            {
                var isEqual = true;

                isEqual &= base.Equals(obj);
                isEqual &= UnAuthorized == other.UnAuthorized;
                isEqual &= ApiFirmware?.Equals(other.ApiFirmware) ?? other.ApiFirmware == null;
                isEqual &= IsFirmwareValid == other.IsFirmwareValid;
                isEqual &= Memory?.Equals(other.Memory) ?? other.Memory == null;

                if (Mem != null && other.Mem != null)
                {
                    isEqual &= Mem.Count == other.Mem.Count && Mem.All(kv => other.Mem.ContainsKey(kv.Key) && other.Mem[kv.Key].Equals(kv.Value));
                }
                else
                {
                    isEqual &= Mem == other.Mem; // Both should be null
                }

                return isEqual;
            }
            return false;
        }

        /// <summary>
        /// Hashes the server-side flags, firmware, Memory and only the number of mem entries, not
        /// their contents, so Mem dictionaries with the same count feed in the same value. The
        /// multiply-add steps wrap around in the unchecked block instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked // Overflow is fine in this context
            {
                var hash = 17;

                hash = (hash * 23) + UnAuthorized.GetHashCode();
                hash = (hash * 23) + (ApiFirmware != null ? ApiFirmware.GetHashCode() : 0);
                hash = (hash * 23) + IsFirmwareValid.GetHashCode();
                hash = (hash * 23) + (Memory != null ? Memory.GetHashCode() : 0);
                hash = (hash * 23) + (Mem != null ? Mem.Count : 0);

                return hash;
            }
        }


    }
}
