/*
 * Keeps the client's copy of the shared Data model, derives per-pin views of its GPI and GPO
 * ports, and turns incoming commands into narrower change events for pages. Assigning Data
 * rebuilds GpiPins and GpoPins and then raises StateChange. ProcessStateChange maps each command's
 * CommandString to one category event, and GPI or GPO port commands fan out to all of them. While
 * IsBatchUpdate is true, both command paths raise nothing. IsSceneMember and ClearScenes work on
 * scene-tagged entries, which are those with a non-empty SceneId.
 */
using System;
using System.ComponentModel.Design;
using Infinity.Shared;
using Infinity.Shared.Dtos;

namespace Infinity.Client.Services {
    /// <summary>
    /// One input pin of a GPI port, holding copies of the port's fields plus the pin number. The
    /// constructor that takes a port ties the pin to it; the parameterless one leaves ParentPort
    /// unassigned.
    /// </summary>
    public class GpiPin : DataObjectBase {

        public string? GpiPortId { get; set; }
        public int? Port { get; set; }
        public int? Pin { get; set; }

        public bool IsIntercom { get; set; }

        public string? NodeId { get; set; }
        public string? SceneId { get; set; }

        /// <summary>
        /// AddGpiPins does not set these, so they stay null until other code assigns them.
        /// </summary>
        public bool? IsAssignedToTalk { get; set; }

        public bool? IsAssignedtoListen { get; set; }

        public GpiPort ParentPort { get; set; }

        public GpiPin(GpiPort gpiPort) {
            ParentPort = gpiPort;
        }

        public GpiPin() {
        }
    }


    /// <summary>
    /// Output-side counterpart of GpiPin, built the same way from a GpoPort.
    /// </summary>
    public class GpoPin : DataObjectBase {

        public string? GpoPortId { get; set; }
        public int? Port { get; set; }
        public int? Pin { get; set; }

        public bool IsIntercom { get; set; }

        public string? NodeId { get; set; }
        public string? SceneId { get; set; }

        public bool? IsAssignedToTalk { get; set; }

        public bool? IsAssignedtoListen { get; set; }

        public GpoPort ParentPort { get; set; }

        public GpoPin(GpoPort gpoPort) {
            ParentPort = gpoPort;
        }

        public GpoPin() {
        }
    }

    public class DataService {

        /// <summary>
        /// Derived from Data.GpiPorts by CreateGpioPins, with five entries per port.
        /// </summary>
        public List<GpiPin> GpiPins { get; set; } = new List<GpiPin>();
        public List<GpoPin> GpoPins { get; set; } = new List<GpoPin>();

        /// <summary>
        /// While true, ProcessStateChange and ProcessGlobalStateChange raise nothing. The Data
        /// setter and StateChanged are not affected.
        /// </summary>
        public bool IsBatchUpdate { get; set; }

        /// <summary>
        /// Backing field for Data. IsSceneMember reads it directly, which is the same object the
        /// property returns.
        /// </summary>
        Data data = new Data();

        public event Action? StateChange;

        public Data Data {
            get { return data; }
            // Pins are rebuilt before StateChange fires, so StateChange handlers already see
            // GpiPins and GpoPins that match the new Data.
            set {
                data = value;
                CreateGpioPins();
                StateChanged();
            }
        }

        /// <summary>
        /// Does nothing for a null command or during a batch update. Commands not listed raise no
        /// event; for example, a Key command raises only KeysChanged.
        /// </summary>
        public void ProcessStateChange(ApiCommand? command) {

            if (command != null && !IsBatchUpdate) {
                switch (command.CommandString) {
                    case CommandStrings.GpiPort:
                    case CommandStrings.GpoPort:
                    ProcessGlobalStateChange();
                    break;

                    // Intercom, expansion panel, node and virtual port changes all count as device
                    // changes.
                    case CommandStrings.Intercom:
                    case CommandStrings.ExpansionPanel:
                    case CommandStrings.Node:
                    case CommandStrings.VirtualPort:
                    DevicesChanged?.Invoke();
                    break;

                    case CommandStrings.Key:
                    KeysChanged?.Invoke();
                    break;

                    case CommandStrings.Group:
                    GroupsChanged?.Invoke();
                    break;

                    case CommandStrings.PartyLine:
                    PartylinesChanged?.Invoke();
                    break;

                    case CommandStrings.Ifb:
                    IfbsChanged?.Invoke();
                    break;

                    // A GPO function change is reported as a GPO port change. GpiPortsChanged is
                    // raised only through ProcessGlobalStateChange.
                    case CommandStrings.GpoFunction:
                    GpoPortsChanged?.Invoke();
                    break;

                    case CommandStrings.Source:
                    SourcesChanged?.Invoke();
                    break;

                    case CommandStrings.Destination:
                    DestinationsChanged?.Invoke();
                    break;
                }
            }
        }

        /// <summary>
        /// Checks IsBatchUpdate itself, so a direct call during a batch raises nothing. Once
        /// IsBatchUpdate is false, it raises all nine category events in turn.
        /// </summary>
        public void ProcessGlobalStateChange() {
            if (!IsBatchUpdate) {
                DevicesChanged?.Invoke();
                KeysChanged?.Invoke();
                GroupsChanged?.Invoke();
                PartylinesChanged?.Invoke();
                IfbsChanged?.Invoke();
                SourcesChanged?.Invoke();
                DestinationsChanged?.Invoke();
                GpiPortsChanged?.Invoke();
                GpoPortsChanged?.Invoke();
            }
        }

        public event Action? DevicesChanged;

        public event Action? KeysChanged;

        public event Action? GroupsChanged;

        public event Action? PartylinesChanged;

        public event Action? IfbsChanged;

        public event Action? SourcesChanged;

        public event Action? DestinationsChanged;

        public event Action? GpiPortsChanged;

        public event Action? GpoPortsChanged;

        public void StateChanged() {
            StateChange?.Invoke();
        }

        /// <summary>
        /// Removes from each list below every entry with a non-empty SceneId, keeping entries whose
        /// SceneId is null or empty. It raises no event and leaves GpiPins and GpoPins as they
        /// were; those are rebuilt only by CreateGpioPins or by assigning Data.
        /// </summary>
        public void ClearScenes() {

            Data.Intercoms.RemoveAll(x => !String.IsNullOrEmpty(x.SceneId));
            Data.Destinations.RemoveAll(x => !String.IsNullOrEmpty(x.SceneId));
            Data.GpiPorts.RemoveAll(x => !String.IsNullOrEmpty(x.SceneId));
            Data.GpoFunctions.RemoveAll(x => !String.IsNullOrEmpty(x.SceneId));
            Data.GpoPorts.RemoveAll(x => !String.IsNullOrEmpty(x.SceneId));
            Data.Groups.RemoveAll(x => !String.IsNullOrEmpty(x.SceneId));
            Data.Ifbs.RemoveAll(x => !String.IsNullOrEmpty(x.SceneId));
            Data.Keys.RemoveAll(x => !String.IsNullOrEmpty(x.SceneId));
            Data.PartyLines.RemoveAll(x => !String.IsNullOrEmpty(x.SceneId));
            Data.Sources.RemoveAll(x => !String.IsNullOrEmpty(x.SceneId));
            Data.VirtualPorts.RemoveAll(x => !String.IsNullOrEmpty(x.SceneId));
        }

        /// <summary>
        /// Clears both pin lists first so a rebuild keeps no pins from the old Data; each port then
        /// adds five pins.
        /// </summary>
        public void CreateGpioPins() {
            GpiPins.Clear();
            GpoPins.Clear();
            Data.GpiPorts.ForEach(x => AddGpiPins(x));
            Data.GpoPorts.ForEach(x => AddGpoPins(x));
        }

        /// <summary>
        /// Appends five pins, numbered 0 to 4, each copying the port's id, index, intercom and
        /// manual flags, node and scene. For example, a Data with 3 GPI ports yields 15 GpiPins,
        /// three for each pin number. Pins are appended, not replaced, so calling this again for
        /// the same port adds five more.
        /// </summary>
        public void AddGpiPins(GpiPort gpiPort) {
            GpiPins.Add(new GpiPin(gpiPort) { GpiPortId = gpiPort.Id, Port = gpiPort.Index, IsIntercom = gpiPort.IsIntercom, IsManual = gpiPort.IsManual, NodeId = gpiPort.Node, Pin = 0, SceneId = gpiPort.SceneId });
            GpiPins.Add(new GpiPin(gpiPort) { GpiPortId = gpiPort.Id, Port = gpiPort.Index, IsIntercom = gpiPort.IsIntercom, IsManual = gpiPort.IsManual, NodeId = gpiPort.Node, Pin = 1, SceneId = gpiPort.SceneId });
            GpiPins.Add(new GpiPin(gpiPort) { GpiPortId = gpiPort.Id, Port = gpiPort.Index, IsIntercom = gpiPort.IsIntercom, IsManual = gpiPort.IsManual, NodeId = gpiPort.Node, Pin = 2, SceneId = gpiPort.SceneId });
            GpiPins.Add(new GpiPin(gpiPort) { GpiPortId = gpiPort.Id, Port = gpiPort.Index, IsIntercom = gpiPort.IsIntercom, IsManual = gpiPort.IsManual, NodeId = gpiPort.Node, Pin = 3, SceneId = gpiPort.SceneId });
            GpiPins.Add(new GpiPin(gpiPort) { GpiPortId = gpiPort.Id, Port = gpiPort.Index, IsIntercom = gpiPort.IsIntercom, IsManual = gpiPort.IsManual, NodeId = gpiPort.Node, Pin = 4, SceneId = gpiPort.SceneId });
        }

        /// <summary>
        /// Same five-pin expansion as AddGpiPins, for a GPO port.
        /// </summary>
        public void AddGpoPins(GpoPort gpoPort) {
            GpoPins.Add(new GpoPin(gpoPort) { GpoPortId = gpoPort.Id, Port = gpoPort.Index, IsIntercom = gpoPort.IsIntercom, IsManual = gpoPort.IsManual, NodeId = gpoPort.Node, Pin = 0, SceneId = gpoPort.SceneId });
            GpoPins.Add(new GpoPin(gpoPort) { GpoPortId = gpoPort.Id, Port = gpoPort.Index, IsIntercom = gpoPort.IsIntercom, IsManual = gpoPort.IsManual, NodeId = gpoPort.Node, Pin = 1, SceneId = gpoPort.SceneId });
            GpoPins.Add(new GpoPin(gpoPort) { GpoPortId = gpoPort.Id, Port = gpoPort.Index, IsIntercom = gpoPort.IsIntercom, IsManual = gpoPort.IsManual, NodeId = gpoPort.Node, Pin = 2, SceneId = gpoPort.SceneId });
            GpoPins.Add(new GpoPin(gpoPort) { GpoPortId = gpoPort.Id, Port = gpoPort.Index, IsIntercom = gpoPort.IsIntercom, IsManual = gpoPort.IsManual, NodeId = gpoPort.Node, Pin = 3, SceneId = gpoPort.SceneId });
            GpoPins.Add(new GpoPin(gpoPort) { GpoPortId = gpoPort.Id, Port = gpoPort.Index, IsIntercom = gpoPort.IsIntercom, IsManual = gpoPort.IsManual, NodeId = gpoPort.Node, Pin = 4, SceneId = gpoPort.SceneId });
        }

        /// <summary>
        /// If dataobject has a sceneid and is in the sceneid return true
        /// </summary>
        public bool IsSceneMember(ISceneMember item, string sceneId) {
            var isSceneMember = false;
            string? dataObjectId = item?.Id;
            // An empty sceneId, a null item or an item without an Id gives false straight away.
            // Otherwise the item's runtime type picks the matching Data list, and the item is a
            // member when that list's lookup by both Id and sceneId finds an entry. Types not
            // listed also give false.
            if (!string.IsNullOrEmpty(sceneId) && item != null && !string.IsNullOrEmpty(dataObjectId)) {

                switch (item) {
                    case Intercom:
                    isSceneMember = data.Intercoms.GetIntercom(dataObjectId, sceneId) != null;
                    break;
                    case Group: isSceneMember = data.Groups.GetGroup(dataObjectId, sceneId) != null;
                    break;
                    case Destination: isSceneMember = data.Destinations.GetDestination(dataObjectId, sceneId) != null;
                    break;
                    case GpiPort: isSceneMember = data.GpiPorts.GetGpiPort(dataObjectId, sceneId) != null;
                    break;
                    case GpoFunction: isSceneMember = data.GpoFunctions.GetGpoFunction(dataObjectId, sceneId) != null;
                    break;
                    case GpoPort: isSceneMember = data.GpoPorts.GetGpoPort(dataObjectId, sceneId) != null;
                    break;
                    case Ifb:
                    isSceneMember = data.Ifbs.GetIfb(dataObjectId, sceneId) != null;
                    break;
                    case Key:
                    isSceneMember = data.Keys.GetKey(dataObjectId, sceneId) != null;
                    break;
                    case PartyLine: isSceneMember = data.PartyLines.GetPartyLine(dataObjectId, sceneId) != null;
                    break;
                    case Source: isSceneMember = data.Sources.GetSource(dataObjectId, sceneId) != null;
                    break;
                    case VirtualPort: isSceneMember = data.VirtualPorts.GetVirtualPort(dataObjectId, sceneId) != null;
                    break;
                    default: isSceneMember = false;
                    break;
                }
            }
            return isSceneMember;
        }

        /// <summary>
        /// When are a member of a scene and the scene is removed we need to notify all the pages
        /// </summary>
        public event Action? SceneAdoptionRelease;

        /// <summary>
        /// Raises SceneAdoptionRelease for each subscriber; the event carries no data, so handlers
        /// get no detail of what changed.
        /// </summary>
        public void SceneAdoptReleased() {
            SceneAdoptionRelease?.Invoke();
        }

        public bool IsHashing { get; set; }

    }

}
