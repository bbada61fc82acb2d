/*
 * Holds the client's shared selection and view state in one object, so components sharing one
 * instance see the same selections, tab choices, search text and device-type filters. Many setters
 * store the value and then raise a change event synchronously through Action delegates; some do so
 * only when the new value differs by reference or string equality. StateChanged and the selection
 * notifiers stay silent while IsBatchUpdate is true, but the search, tab, restart, top-right
 * search, unset-scene and key-page events do not. Choosing a different scene clears dependent
 * selections without raising their events, and the key tab and top-right tab keep each other in
 * step.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components.Forms;

namespace Infinity.Client.Services
{
    public class StateService
    {
        /// <summary>
        /// Element handle held so that any holder of this service can reach the same view-port
        /// element; its setter raises no event.
        /// </summary>
        private ElementReference viewPort;
        private ApplicationTabs currentApplicationTab;
        /// <summary>
        /// Single-item selections; null means nothing is selected, which is how SetSceneState
        /// clears them.
        /// </summary>
        private IDataObject selectedSource;
        private IDataObject selectedDestination;
        private IDataObject selectedGpiPort;
        private IDataObject selectedGpiPin;
        private IDataObject selectedGpoPort;
        private IDataObject selectedGpoPin;
        private IDataObject selectedGroup;
        private IDataObject selectedIfb;
        private IDataObject selectedPartyLine;
        private IDataObject selectedVirtualPort;
        private IDataObject selectedVirtualPortSource;
        private IDataObject selectedVirtualPortDestination;
        /// <summary>
        /// The setter stores the caller's list reference, so later edits to that list show through
        /// SelectedZone without raising any event.
        /// </summary>
        private List<IDataObject> selectedZone;
        private IDataObject selectedScene;
        private IDataObject visualSelectedScene;
        private List<IDataObject> filterZone;
        private IDataObject selectedKey;
        private IDataObject selectedGpiKey;
        private IDataObject selectedGpoKey;
        private IDataObject selectedFirmware;
        private IDataObject selectedUser;
        private IDataObject selectedUserGroup;
        /// <summary>
        /// Unlike the other show flags below, which start true, this one keeps the bool default of
        /// false.
        /// </summary>
        private bool showExpansionPanels;
        /// <summary>
        /// Public field backing PercentLoaded; writing either the field or the property raises no
        /// event, so listeners are not told of progress through this member.
        /// </summary>
        public int percentLoaded;
        private bool contextNodeObjects;
        private string cuSearchCriteria;
        private string selectedKeyTab;
        private string selectedTopRightTab;
        private string sourceSearchCriteria;
        private List<IDataObject> selectedGroupDevice;
        private List<IDataObject> selectedIfbDevice;
        private List<IDataObject> selectedPartylineDevice;
        private List<IDataObject> userEditorSelectedAssignedMember;
        /// <summary>
        /// Device multi-selection; SelectedScene, VisualSelectedScene and SetSceneState clear it
        /// through the field, which skips the SelectedDevice setter and its reset of the key page.
        /// </summary>
        private List<IDataObject> selectedDevice;

        public string CurrentAddItemId
        {
            get; set;
        }

        public bool DisableVirtualList
        {
            get; set;
        }

        public bool IsLoggingIn
        {
            get; set;
        }

        /// <summary>
        /// Gate for batch edits: while true, StateChanged and the group, IFB, party-line,
        /// device-list, device, key and user-editor notifiers raise nothing.
        /// </summary>
        public bool IsBatchUpdate { 
            get; set;
        }
    
        /// <summary>
        /// Plain flag; ServiceRestart raises ServiceRestarting without setting it.
        /// </summary>
        public bool IsServerRestarting
        {
            get; set;
        }

        public string ApplicationVersion {
            get;set;
        }

        public int PercentLoaded
        {
            get
            {
                return percentLoaded;
            }
            set
            {
                percentLoaded = value;
            }
        }

        /// <summary>
        /// Plain flag; the SelectedScene setter neither reads nor sets it.
        /// </summary>
        public bool IsSettingScene
        {
            get;set;
        }

        private bool isSetFirmwareSelected = true;
        
        /// <summary>
        /// Device-type filters start true; each of their setters raises StateChanged on every
        /// assignment, whether or not the value changed.
        /// </summary>
        private bool showDeviceIntercoms = true;
        private bool showDeviceBeltpacks = true;
        private bool showDeviceVirtualPorts = true;
        private bool showDeviceXNodes = true;
        private bool showVirtualPanels = true;
        private bool showMisc = true;
        /// <summary>
        /// Key pages count from 1, and SelectedDevice resets the page to 1 whenever its list
        /// reference changes.
        /// </summary>
        private int selectedKeyPage = 1;
        /// <summary>
        /// Created empty here, so callers can add to it without a null check; as a public field it
        /// raises no change event.
        /// </summary>
        public List<string> DeviceSceneMembership = new List<string>();

        public StateService()
        {
            // Reads the informational version attribute of the assembly that holds this class; if
            // the attribute is absent, the null-conditional chain leaves ApplicationVersion null
            // instead of throwing.
            ApplicationVersion = System.Reflection.Assembly.GetExecutingAssembly()?.GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        }

        public ElementReference ViewPort
        {
            get
            {
                return viewPort;
            }
            set
            {
                viewPort = value;
            }
        }

        /// <summary>
        /// Raises StateChanged on every set, including when the current tab is assigned again.
        /// </summary>
        public ApplicationTabs CurrentApplicationTab
        {
            get
            {
                return currentApplicationTab;
            }
            set
            {
                currentApplicationTab = value;
                StateChanged();
            }
        }

        /// <summary>
        /// This property, and the destination, user, GPI/GPO port and pin and firmware properties
        /// after it, only store the value; no event tells listeners of the change.
        /// </summary>
        public IDataObject SelectedSource
        {
            get
            {
                return selectedSource;
            }
            set
            {
                selectedSource = value;
            }
        }

        public IDataObject SelectedDestination
        {
            get
            {
                return selectedDestination;
            }
            set
            {
                selectedDestination = value;
            }
        }

        public IDataObject SelectedUser
        {
            get
            {
                return selectedUser;
            }
            set
            {
                selectedUser = value;
            }
        }

        public IDataObject SelectedGpiPort
        {
            get
            {
                return selectedGpiPort;
            }
            set
            {
                selectedGpiPort = value;
            }
        }

        public IDataObject SelectedGpiPin
        {
            get
            {
                return selectedGpiPin;
            }
            set
            {
                selectedGpiPin = value;
            }
        }

        public IDataObject SelectedGpoPort
        {
            get
            {
                return selectedGpoPort;
            }
            set
            {
                selectedGpoPort = value;
            }
        }

        public IDataObject SelectedGpoPin
        {
            get
            {
                return selectedGpoPin;
            }
            set
            {
                selectedGpoPin = value;
            }
        }

        public IDataObject SelectedFirmware
        {
            get
            {
                return selectedFirmware;
            }
            set
            {
                selectedFirmware = value;
            }
        }

        public bool IsSetFirmwareSelected
        {
            get
            {
                return isSetFirmwareSelected;
            }
            set
            {
                isSetFirmwareSelected = value;
            }
        }

        /// <summary>
        /// IDataObject is an interface, so the comparison is by reference; assigning the same
        /// object again skips both the store and SelectedGroupChange, and IsBatchUpdate can still
        /// mute the event.
        /// </summary>
        public IDataObject SelectedGroup
        {
            get
            {
                return selectedGroup;
            }
            set
            {
                if (SelectedGroup != value)
                {
                    selectedGroup = value;
                    SelectedGroupChange();
                }
            }
        }

        public IDataObject SelectedIfb
        {
            get
            {
                return selectedIfb;
            }
            set
            {
                if (selectedIfb != value)
                {
                    selectedIfb = value;
                    SelectedIfbChange();
                }
            }
        }

        public IDataObject SelectedPartyLine
        {
            get
            {
                return selectedPartyLine;
            }
            set
            {
                if (selectedPartyLine != value)
                {
                    selectedPartyLine = value;
                    SelectedPartylineChange();
                }
            }
        }

        /// <summary>
        /// There is no equality check, and the setter raises SelectedDeviceChange rather than an
        /// event of its own, so SelectedDeviceChanged listeners hear about every assignment here as
        /// well.
        /// </summary>
        public IDataObject SelectedVirtualPort
        {
            get
            {
                return selectedVirtualPort;
            }
            set
            {
                selectedVirtualPort = value;
                SelectedDeviceChange();
            }
        }

        public IDataObject SelectedVirtualPortSource
        {
            get
            {

                return selectedVirtualPortSource;
            }
            set
            {
                selectedVirtualPortSource = value;
            }
        }

        public IDataObject SelectedVirtualPortDestination
        {
            get
            {
                return selectedVirtualPortDestination;
            }
            set
            {
                selectedVirtualPortDestination = value;
            }
        }

        public string SelectedIfbDeviceMeta
        {
            get; set;
        }

        public List<IDataObject> SelectedZone
        {
            get
            {
                return selectedZone;
            }
            set
            {
                selectedZone = value;
                StateChanged();
            }
        }

        public IDataObject SelectedUserGroup
        {
            get
            {
                return selectedUserGroup;
            }
            set
            {
                selectedUserGroup = value;
                StateChanged();
            }
        }

        /// <summary>
        /// Separate from SelectedZone: setting this list raises no event, and scene changes do not
        /// clear it.
        /// </summary>
        public List<IDataObject> FilterSelectedZone
        {
            get
            {
                return filterZone;
            }
            set
            {
                filterZone = value;
            }
        }

        /// <summary>
        /// Only a scene that differs by reference runs SetSceneState, but the device list is
        /// cleared and StateChanged raised on every assignment. Example: with group G selected,
        /// switching from scene A to scene B nulls G yet fires only StateChange, not
        /// SelectedGroupChanged; assigning A again keeps G.
        /// </summary>
        public IDataObject SelectedScene
        {
            get
            {
                return selectedScene;
            }
            set
            {
                if (selectedScene != value)
                {
                    SetSceneState();
                }
                selectedScene = value;
                selectedDevice = null;
                StateChanged();
            }
        }

        /// <summary>
        /// Plain property, independent of SelectedScene; nothing in this class keeps the two in
        /// step.
        /// </summary>
        public IDataObject CurrentlyLoadedScene
        {
            get;set;
        }

        /// <summary>
        /// Clears only the device list before StateChanged; unlike SelectedScene, it leaves every
        /// other selection in place.
        /// </summary>
        public IDataObject VisualSelectedScene
        {
            get
            {
                return visualSelectedScene;
            }
            set
            {
                visualSelectedScene = value;
                selectedDevice = null;
                StateChanged();
            }

        }

        /// <summary>
        /// Writes the fields directly, so none of the setters' events fire and SelectedKeyPage
        /// stays as it was. GPI/GPO pins, keys, firmware, user, user group, virtual-port source and
        /// destination, the filter zone and the user-editor members are left untouched.
        /// </summary>
        private void SetSceneState()
        {
            selectedDevice = null;
            selectedSource = null;
            selectedDestination = null;
            selectedGpiPort = null;
            selectedGpoPort = null;
            selectedGroup = null;
            selectedIfb = null;
            selectedPartyLine = null;
            selectedVirtualPort = null;
            selectedGroupDevice = null;
            selectedIfbDevice = null;
            selectedPartylineDevice = null;
            selectedZone = null;
        }

        /// <summary>
        /// Uses the same reference-equality guard as SelectedGroup; the GPI and GPO key properties
        /// below follow the same pattern.
        /// </summary>
        public IDataObject SelectedKey
        {
            get
            {
                return selectedKey;
            }
            set
            {
                if (SelectedKey != value)
                {
                    selectedKey = value;
                    SelectedKeyChange();
                }
            }
        }

        public IDataObject SelectedGpiKey
        {
            get
            {
                return selectedGpiKey;
            }
            set
            {
                if (SelectedGpiKey != value)
                {
                    selectedGpiKey = value;
                    SelectedGpiKeyChange();
                }
            }
        }

        public IDataObject SelectedGpoKey
        {
            get
            {
                return selectedGpoKey;
            }
            set
            {
                if (SelectedGpoKey != value)
                {
                    selectedGpoKey = value;
                    SelectedGpoKeyChange();
                }
            }
        }

        /// <summary>
        /// No equality check. SelectedKeyPageChanged fires even during a batch update, while the
        /// StateChanged call that follows is muted then.
        /// </summary>
        public int SelectedKeyPage
        {
            get
            {
                return selectedKeyPage;
            }
            set
            {
                selectedKeyPage = value;
                SelectedKeyPageChanged?.Invoke();
                StateChanged();
            }
        }

        public event Action SelectedKeyPageChanged;

        public bool ContextNodeObjects
        {
            get
            {
                return contextNodeObjects;
            }
            set
            {
                contextNodeObjects = value;
                StateChanged();
            }
        }

        public event Action CuSearchCriteriaChanged;

        /// <summary>
        /// Public, so the event can be raised without changing the text; it ignores IsBatchUpdate.
        /// </summary>
        public void CuSearchCriteriaChange()
        {
            CuSearchCriteriaChanged?.Invoke();
        }

        /// <summary>
        /// String inequality compares text, so assigning an equal string raises nothing, while
        /// going from null to empty counts as a change.
        /// </summary>
        public string CuSearchCriteria
        {
            get
            {
                return cuSearchCriteria;
            }
            set
            {
                if (cuSearchCriteria != value)
                {
                    cuSearchCriteria = value;
                    CuSearchCriteriaChange();
                }
            }
        }

        public bool IsPlayingAudio
        {
            get;set;
        }

        public event Action SelectedKeyTabChanged;

        public void SelectedKeyTabChange()
        {
            SelectedKeyTabChanged?.Invoke();
        }

        /// <summary>
        /// Setting GPI or GPO mirrors the value into SelectedTopRightTab, whose setter mirrors it
        /// back; that second write finds an equal value and stops. Example: changing the key tab
        /// from Keys to GPI fires SelectedKeyTabChanged and then SelectedTopRightTabChanged, once
        /// each.
        /// </summary>
        public string SelectedKeyTab
        {
            get
            {
                return selectedKeyTab;    
            }
            set
            {
                if (selectedKeyTab != value)
                {
                    selectedKeyTab = value;
                    SelectedKeyTabChange();
                    if (value == "GPI" || value == "GPO")
                    {
                        SelectedTopRightTab = value;
                    }
                }
            }
        }

        public event Action SelectedTopRightTabChanged;

        public void SelectedTopRightTabChange()
        {
            SelectedTopRightTabChanged?.Invoke();
        }

        /// <summary>
        /// Mirrors GPI and GPO into SelectedKeyTab and maps Inputs to the key tab Keys; any other
        /// value leaves the key tab alone. Setting Inputs causes no loop, because the key-tab
        /// setter only mirrors GPI and GPO back.
        /// </summary>
        public string SelectedTopRightTab
        {
            get
            {
                return selectedTopRightTab;
            }
            set
            {
                if (selectedTopRightTab != value)
                {
                    selectedTopRightTab = value;
                    SelectedTopRightTabChange();
                    if (value == "GPI" || value == "GPO")
                    {
                        SelectedKeyTab = value;
                    }
                    else if (value == "Inputs")
                    {
                        SelectedKeyTab = "Keys";
                    }
                }
            }
        }

        public event Action SourceSearchCriteriaChanged;

        public void SourceSearchCriteriaChange()
        {
            SourceSearchCriteriaChanged?.Invoke();
        }

        /// <summary>
        /// Raises its own event and then StateChanged; during a batch update only the first of the
        /// two reaches listeners.
        /// </summary>
        public string SourceSearchCriteria
        {
            get
            {
                return sourceSearchCriteria;
            }
            set
            {
                if (sourceSearchCriteria != value)
                {
                    sourceSearchCriteria = value;
                    SourceSearchCriteriaChange();
                    StateChanged();
                }
            }
        }

        public bool ShowDeviceIntercoms
        {
            get
            {
                return showDeviceIntercoms;
            }
            set
            {
                showDeviceIntercoms = value;
                StateChanged();
            }
        }

        public bool ShowDeviceBeltpacks
        {
            get
            {
                return showDeviceBeltpacks;
            }
            set
            {
                showDeviceBeltpacks = value;
                StateChanged();
            }
        }

        public bool ShowDeviceVirtualPorts
        {
            get
            {
                return showDeviceVirtualPorts;
            }
            set
            {
                showDeviceVirtualPorts = value;
                StateChanged();
            }
        }

        public bool ShowDeviceXNodes
        {
            get
            {
                return showDeviceXNodes;
            }
            set
            {
                showDeviceXNodes = value;
                StateChanged();
            }
        }

        public bool ShowVirtualPanels
        {
            get
            {
                return showVirtualPanels;
            }
            set
            {
                showVirtualPanels = value;
                StateChanged();
            }
        }

        /// <summary>
        /// Follows the same pattern as the other show flags, though its starting value is false.
        /// </summary>
        public bool ShowExpansionPanels
        {
            get
            {
                return showExpansionPanels;
            }
            set
            {
                showExpansionPanels = value;
                StateChanged();
            }
        }

        public bool ShowMisc
        {
            get
            {
                return showMisc;
            }
            set
            {
                showMisc = value;
                StateChanged();
            }
        }

        public event Action ServiceRestarting;

        /// <summary>
        /// Raises ServiceRestarting whatever the value of IsBatchUpdate, and sets no flag itself.
        /// </summary>
        public void ServiceRestart()
        {
            ServiceRestarting?.Invoke();
        }

        public event Action SelectedGroupChanged;

        /// <summary>
        /// Public, so a caller can announce the current group again without reassigning it; the
        /// event is muted while IsBatchUpdate is true.
        /// </summary>
        public void SelectedGroupChange()
        {
            if (!IsBatchUpdate)
            {
                SelectedGroupChanged?.Invoke();
            }
        }

        /// <summary>
        /// No equality check: every assignment, even of the same list, raises
        /// SelectedGroupDeviceChanged; the IFB and party-line device lists below behave alike.
        /// </summary>
        public List<IDataObject> SelectedGroupDevice
        {
            get
            {
                return selectedGroupDevice;
            }
            set
            {
                selectedGroupDevice = value;
                SelectedGroupDeviceChange();
            }
        }

        public event Action SelectedGroupDeviceChanged;

        public void SelectedGroupDeviceChange()
        {
            if (!IsBatchUpdate)
            {
                SelectedGroupDeviceChanged?.Invoke();
            }
        }

        public List<IDataObject> SelectedIfbDevice
        {
            get
            {
                return selectedIfbDevice;
            }
            set
            {
                selectedIfbDevice = value;
                SelectedIfbDeviceChange();
            }
        }

        public event Action SelectedIfbDeviceChanged;

        public void SelectedIfbDeviceChange()
        {
            if (!IsBatchUpdate)
            {
                SelectedIfbDeviceChanged?.Invoke();
            }
        }

        public List<IDataObject> SelectedPartylineDevice
        {
            get
            {
                return selectedPartylineDevice;
            }
            set
            {
                selectedPartylineDevice = value;
                SelectedPartylineDeviceChange();
            }
        }

        public event Action SelectedPartylineDeviceChanged;

        public void SelectedPartylineDeviceChange()
        {
            if (!IsBatchUpdate)
            {
                SelectedPartylineDeviceChanged?.Invoke();
            }
        }

        /// <summary>
        /// Guarded by reference equality, so editing the current list in place and assigning it
        /// again raises nothing; UserEditorSelectedAssignedMemberChange raises the event without
        /// any assignment.
        /// </summary>
        public List<IDataObject> UserEditorSelectedAssignedMember
        {
            get
            {
                return userEditorSelectedAssignedMember;
            }
            set
            {
                if (userEditorSelectedAssignedMember != value)
                {
                    userEditorSelectedAssignedMember = value;
                    UserEditorSelectedAssignedMemberChange();
                }
            }
        }

        public event Action UserEditorSelectedAssignedMemberChanged;

        public void UserEditorSelectedAssignedMemberChange()
        {
            if (!IsBatchUpdate)
            {
                UserEditorSelectedAssignedMemberChanged?.Invoke();
            }
        }

        /// <summary>
        /// A new list reference resets SelectedKeyPage to 1 through its property, so
        /// SelectedKeyPageChanged and StateChange fire before SelectedDeviceChanged.
        /// </summary>
        public List<IDataObject> SelectedDevice
        {
            get
            {
                return selectedDevice;
            }
            set
            {
                if (selectedDevice != value)
                {
                    selectedDevice = value;
                    SelectedKeyPage = 1;
                    SelectedDeviceChange();
                }
            }
        }

        public event Action SelectedDeviceChanged;

        /// <summary>
        /// Shared by SelectedDevice and SelectedVirtualPort, so listeners cannot tell from the
        /// event alone which of the two changed.
        /// </summary>
        public void SelectedDeviceChange()
        {
            if (!IsBatchUpdate)
            {
                SelectedDeviceChanged?.Invoke();
            }
        }

        public event Action SelectedIfbChanged;

        public void SelectedIfbChange()
        {
            if (!IsBatchUpdate)
            {
                SelectedIfbChanged?.Invoke();
            }
        }

        public event Action SelectedPartylineChanged;

        public void SelectedPartylineChange()
        {
            if (!IsBatchUpdate)
            {
                SelectedPartylineChanged?.Invoke();
            }
        }

        public event Action SelectedGpiKeyChanged;

        public void SelectedGpiKeyChange()
        {
            if (!IsBatchUpdate)
            {
                SelectedGpiKeyChanged?.Invoke();
            }
        }

        public event Action SelectedGpoKeyChanged;

        public void SelectedGpoKeyChange()
        {
            if (!IsBatchUpdate)
            {
                SelectedGpoKeyChanged?.Invoke();
            }
        }

        public event Action SelectedKeyChanged;

        public void SelectedKeyChange()
        {
            if (!IsBatchUpdate)
            {
                SelectedKeyChanged?.Invoke();
            }
        }

        public event Action TopRightSearchChanged;

        /// <summary>
        /// No property in this class raises it; it fires only when called and ignores
        /// IsBatchUpdate.
        /// </summary>
        public void TopRightSearchChange()
        {
            TopRightSearchChanged?.Invoke();
        }

        public event Action StateChange;

        /// <summary>
        /// Central notifier used by many setters. A call made while IsBatchUpdate is true is
        /// dropped rather than queued, so turning the flag off replays nothing, and listeners see
        /// batch edits only at the next notification.
        /// </summary>
        public void StateChanged()
        {
            if (!IsBatchUpdate)
            {
                StateChange?.Invoke();
            }
        }

        public event Action UnsetSceneCompleted;

        /// <summary>
        /// Raises UnsetSceneCompleted with no IsBatchUpdate check; nothing in this class calls it.
        /// </summary>
        public void UnsetSceneComplete()
        {
            UnsetSceneCompleted?.Invoke();
        }
    }
}
