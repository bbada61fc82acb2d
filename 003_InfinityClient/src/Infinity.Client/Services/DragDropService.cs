/*
 * Tracks one drag gesture in the client UI and, when it ends, turns it into API commands.
 * Components fill the Dragged* properties, and Dropped or DroppedCommand then reads them. With a
 * DragDropCommand set, the dragged items go to that command. Otherwise a drop on a Key reassigns
 * keys, and a drop on the background in the System tab releases or removes the item. Type checks
 * and permission checks show message boxes instead of sending commands. A small LoggingService at
 * the end writes text to the browser console through JS interop.
 */
using Microsoft.JSInterop;
using Infinity.Client.Components;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Infinity.Shared;

namespace Infinity.Client.Services
{
    public class DragDropService
    {
        /// <summary>
        /// Set when Dropped gets a drop zone, and cleared by the next Dropped call that has none.
        /// For example, Dropped(key) sets it, then Dropped(null) sees it, skips the background
        /// handling and resets it, so one gesture is not handled twice.
        /// </summary>
        private bool wasDroppedOnItem = false;

        /// <summary>
        /// Key assignment and program-source commands go through hubService, while background
        /// release and GPI/GPO removal go through apiService, though both have the same type.
        /// </summary>
        private readonly ApiService hubService;
        private readonly DataService dataService;
        private readonly ApiService apiService;
        private readonly StateService stateService;
        private readonly DialogService dialogService;
        private readonly UserService userService;

        public DragDropService(ApiService hubService, DataService dataService, ApiService apiService, StateService stateService, DialogService dialogService, UserService userService)
        {
            this.hubService = hubService;
            this.dataService = dataService;
            this.apiService = apiService;
            this.stateService = stateService;
            this.dialogService = dialogService;
            this.userService = userService;
        }

        /// <summary>
        /// Compared with "ProgramSource" during a background drop, so the drop clears the
        /// intercom's program source instead of removing the dragged key.
        /// </summary>
        public string? DraggedMetaTags { get; set; }
        public IDataObject? DraggedItem { get; set; }
        public List <IDataObject>? DraggedItems { get; set; }
        public IDataObject? DraggedItemParent { get; set; }
        /// <summary>
        /// When its selection contains DraggedItem, the whole selection is dragged instead of the
        /// single item.
        /// </summary>
        public VirtualList? DraggedVirtualList { get; set; }

        public DragDropCommand? DragDropCommand { get; set; }

        public bool IsDragging { get; set; }
        /// <summary>
        /// When true, the next Dropped call does no work and only resets it, so a component that
        /// calls Handled takes over exactly one drop.
        /// </summary>
        public bool IsHandled { get; set; }

        public DtoVisualizer? DraggedDtoVisualizer { get; set; }

        /// <summary>
        /// Clears only DraggedItem; both drop methods do nothing without it, while the other drag
        /// properties keep their values.
        /// </summary>
        public void Cancel()
        {
            this.DraggedItem = null;
        }

        public void Handled()
        {
            this.IsHandled = true;
        }

        /// <summary>
        /// Passes the dragged items to the command being dropped onto. It leaves IsDragging and the
        /// dragged properties unchanged.
        /// </summary>
        public async Task DroppedCommand(DragDropCommand dragDropCommand)
        {
            if (dragDropCommand != null && this.DraggedItem != null)
            {
                List<IDataObject> items = new List<IDataObject>();
                // With three selected items dragged by one of them, the list holds all three;
                // dragging an item outside the selection gives a list of one.
                if (DraggedVirtualList != null && DraggedVirtualList.SelectedItems != null && DraggedVirtualList.SelectedItems.Contains(DraggedItem))
                {
                    items.AddRange(DraggedVirtualList.SelectedItems);
                }
                else
                {
                    items.Add(this.DraggedItem);
                }
                await dragDropCommand.PerformDropInWork(items);
            }       
        }

        /// <summary>
        /// Ends a drag. A null dropZone means the background; a non-null zone that is not a Key
        /// only sets wasDroppedOnItem.
        /// </summary>
        public async Task Dropped(IDataObject? dropZone = null)
        {
            if (!this.IsHandled)
            {
                this.IsDragging = false;
                if (dropZone != null)
                {
                    this.wasDroppedOnItem = true;
                    
                }
                if (this.DraggedItem != null)
                {
                    if (DragDropCommand != null)
                    {
                        List<IDataObject> items = new List<IDataObject>();
                        if (DraggedVirtualList != null && DraggedVirtualList.SelectedItems != null && DraggedVirtualList.SelectedItems.Contains(DraggedItem))
                        {
                            items.AddRange(DraggedVirtualList.SelectedItems);
                        }
                        else
                        {
                            items.Add(this.DraggedItem);
                        }
                        // The drag started from a command source, so the command does the work and
                        // no key or background handling runs.
                        await DragDropCommand.PerformDragOutWork(items);
                    }
                    else
                    {
                        if (DraggedItem != null && dropZone is Key targetKey)
                        {
                            await this.HandleDropOnKey(this.DraggedItem, targetKey);
                        }
                        // A Key drop zone is non-null, so at most one of these two handlers runs
                        // per call.
                        if (dropZone == null && !this.wasDroppedOnItem)
                        {
                            await this.HandleDropOnBackground(this.DraggedItem);
                        }
                    }
                }
                if (dropZone == null && this.wasDroppedOnItem == true)
                {
                    wasDroppedOnItem = false;
                }
            }
            // Reset on every path, so one Handled call never suppresses a later drop.
            this.IsHandled = false;
        }

        private async Task HandleDropOnBackground(IDataObject itemToClear)
        {
            // Background drops outside the System tab send nothing.
            if (stateService.CurrentApplicationTab == ApplicationTabs.System)
            {
                await this.SystemTabDropOnBackground(itemToClear);
            }

            
        }

        /// <summary>
        /// Needs Remove access on the parent's command string, then sends one command against the
        /// parent id that releases the named child item.
        /// </summary>
        private async Task SystemTabDropItemOnBackground(CommandStrings commandString, string cuId, string itemName, string itemId)
        {
            if (userService.CheckAccess(commandString, CommandOperators.Remove ) == true)
            {
                await apiService.SendCommandAsync(ApiCommandHelpers.ID(ApiCommandHelpers.CommandString(ApiCommand.Create(), commandString), cuId) 
                    .Release(itemName, itemId));
            } else
            {
                dialogService.ShowMessageBox("Drag drop", $"You don't have permission to edit {commandString}");
            }
        }

        private async Task SystemTabDropOnBackground(IDataObject itemToClear)
        {
            // The type name is the default; an Ifb parent that references the item as its program
            // or reverse source uses that slot name. If both match, ReverseSource wins because it
            // is checked last.
            var objectName = itemToClear.GetType().Name;

            if (this.DraggedItemParent is Ifb ifb)
            {
                if (ifb.ProgramSource == itemToClear.Id)
                {
                    objectName = "ProgramSource";
                }
                if (ifb.ReverseSource == itemToClear.Id)
                {
                    objectName = "ReverseSource";
                }
            }


            // This release runs in addition to the switch below, so one drop can send a parent
            // release and a key or pin removal.
            if (this.DraggedItemParent != null)
            {
                if (this.DraggedItemParent is ICommandStringMappable parent)
                {
                    await this.SystemTabDropItemOnBackground(parent.CommandString, this.DraggedItemParent.Id, objectName, itemToClear.Id);
                }
            }

            // Null when no device is selected or the first selected one is not an Intercom, so the
            // guarded cases below are skipped.
            var intercom = stateService.SelectedDevice?.FirstOrDefault() as Intercom;
            switch (itemToClear)
            {
                // Must stay above the plain Key case. A Key tagged "ProgramSource" with no
                // intercom selected falls through and is removed as an ordinary key.
                case Key when DraggedMetaTags == "ProgramSource" && intercom!=null :
                    await this.HandleClearProgramSource(intercom.Id);
                    break;
                case Key key:
                    await this.HandleClearKey(key);
                break;
                case GpiPin gpi when intercom != null:
                    await this.apiService.SendCommandAsync(ApiCommandHelpers.GpiFunction(ApiCommand.Create(), gpi.Id)
                        .SceneId(intercom.SceneId).Remove());
                    break;
                case GpoPin gpo when intercom != null:
                    await this.apiService.SendCommandAsync(ApiCommandHelpers.GpoFunction(ApiCommand.Create(), gpo.Id)
                        .SceneId(intercom.SceneId).Remove());
                    break;
            }
        }

        private async Task HandleClearKey(Key targetKey)
        {
            await this.hubService.SendCommandAsync(ApiCommandHelpers.Key(ApiCommand.Create(), targetKey.Id).Remove());
        }

        private async Task HandleClearProgramSource(string intercomId)
        {
            // Sends an update that sets the intercom's ProgramSource parameter to null.
            await this.hubService.SendCommandAsync(ApiCommandHelpers.Intercom(ApiCommand.Create(), intercomId).Update().AddParameter("ProgramSource", null));
        }

        /// <summary>
        /// Validates the dragged item, then either sets the intercom's program source or builds a
        /// key at the target's intercom, scene and index.
        /// </summary>
        private async Task HandleDropOnKey(IDataObject newItem, Key targetKey)
        {
            var intercomId = targetKey.IntercomId;
            var sceneId = targetKey.SceneId;
            var index = targetKey.Index;
            var assignmentId = newItem.Id;

            if (!IsValidNewItem(newItem))
            {
                return;
            }

            // A Source dropped on the program-source slot updates the intercom instead of creating
            // a key.
            if (targetKey.Index == DeviceLayoutService.PROGRAM_SOURCE && newItem is Source)
            {
                await AddSourceToKey(intercomId, sceneId, assignmentId);
            }
            else
            {
                await AddItemToKey(newItem, targetKey, intercomId, sceneId, index, assignmentId);
            }
        }

        /// <summary>
        /// When a Key is dragged onto another key, the command list removes whatever key sits at
        /// the old position, carries over its label and assignment id, and adds the new key. Both
        /// commands go in one batch. If intercomId is empty or index is null, nothing is sent,
        /// including any removal already queued. Returns the assignment id that was used.
        /// </summary>
        private async Task<string?> AddItemToKey(IDataObject newItem, Key targetKey, string intercomId, string? sceneId, int? index, string? assignmentId)
        {
            List<ApiCommand> commands = new List<ApiCommand>();
            string? label = null;

            // Create command to remove old key assignment
            if (newItem is Key oldKey)
            {
                label = oldKey.Label;
                // The lookup uses the old key's intercom, scene and index rather than its id.
                AddRemoveOldKeyCommand(oldKey, oldKey.IntercomId, oldKey.SceneId, oldKey.Index, commands);
                assignmentId = oldKey.AssignmentId;


            }


            if (!string.IsNullOrEmpty(intercomId) && index.HasValue)
            {
                
                Key newKey = CreateNewKey(newItem, targetKey, intercomId, sceneId, index, assignmentId);
                // For a non-Key item, label is null, so this replaces the target label copied in
                // CreateNewKey.
                newKey.Label = label;
                commands.Add(ApiCommandHelpers.Key(ApiCommand.Create(), newKey.Id).Add(newKey));

                await hubService.SendCommandAsync(commands);
                
            }
            return assignmentId;
        }

        private async Task AddSourceToKey(string intercomId, string? sceneId, string assignmentId)
        {
            await this.hubService.SendCommandAsync(ApiCommandHelpers.Intercom(ApiCommand.Create(), intercomId).Update()
                .AddParameters("ProgramSource", assignmentId, "SceneId", sceneId));
            
        }

        /// <summary>
        /// Rejects destinations, expansion panels, nodes, link intercoms and web links with a
        /// message. Every other type, including non-link intercoms, passes.
        /// </summary>
        private bool IsValidNewItem(IDataObject newItem)
        {
            switch (newItem)
            {
                case Destination:
                    dialogService.ShowMessageBox("Key assignment", "You can't assign an output to a key");
                    return false;
                case ExpansionPanel:
                    dialogService.ShowMessageBox("Key assignment", "You can't assign an expansion panel to a key");
                    return false;
                case Node:
                    dialogService.ShowMessageBox("Key assignment", "You can't assign a node panel to a key");
                    return false;
                case Intercom { IsLink: true }:
                    dialogService.ShowMessageBox("Key assignment", "You can't assign a link panel to a key");
                    return false;
                case WebLink:
                    dialogService.ShowMessageBox("Key assignment", "You can't assign a web link to a key");
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Skips keys with an empty Id. Otherwise it looks up the stored key at that intercom,
        /// index and scene, and queues its removal as a transaction command. No match queues
        /// nothing.
        /// </summary>
        private void AddRemoveOldKeyCommand(Key targetKey, string intercomId, string? scene, int? index, List<ApiCommand> commands)
        {
            if (!string.IsNullOrEmpty(targetKey.Id))
            {
                var existingTargetKey = dataService.Data.Keys.GetKeyByIntercomAndIndex(intercomId, index, scene);
                if (existingTargetKey != null)
                {
                    commands.Add(ApiCommandHelpers.Key(ApiCommand.Create(), existingTargetKey.Id).Remove().IsTransactionCommand());
                }
            }
        }

        /// <summary>
        /// Builds a key with a fresh id at the target position. It copies the target's display and
        /// latch settings and takes its type from the dragged item.
        /// </summary>
        private static Key CreateNewKey(IDataObject newItem, Key targetKey, string intercomId, string? scene, int? index, string? assignmentId)
        {
            Key newKey = new Key
            {
                AssignmentId = assignmentId,
                Id = Data.GenerateId(),
                IntercomId = intercomId,
                Index = index,
                SceneId = scene,
                Label = targetKey.Label,
                LatchListenDisabled = targetKey.LatchListenDisabled,
                VoxAuto = targetKey.VoxAuto,
                LatchTalkDisabled = targetKey.LatchTalkDisabled,

                ActiveIso = targetKey.ActiveIso,
                Type = Key.DtoToKeyType(newItem),
                BackgroundColour = targetKey.BackgroundColour,
                ForegroundColour = targetKey.ForegroundColour
            };

            // A key keeps the target's L and T when the type is unchanged or both types share a
            // group. For example, Talk to Listen keeps them, while Talk to Force falls to the
            // switch.
            var G1 = new[] { KeyTypes.Talk, KeyTypes.Listen };
            var G2 = new[] { KeyTypes.Force, KeyTypes.Tally };
            if (newKey.Type == targetKey.Type 
                || new[] { G1, G2 }.Any(list => list.Contains(targetKey.Type) && list.Contains(newKey.Type)))
            {
                newKey.L = targetKey.L;
                newKey.T = targetKey.T;
            }
            else
            {
                // Force gets L=Talk and T=Listen, clears both latch-disabled flags and sets
                // VoxAuto to 0. Types not listed keep L and T as the initializer left them.
                switch (newKey.Type)
                {
                    case KeyTypes.Force:
                        newKey.L = RoleTL.Talk;
                        newKey.T = RoleTL.Listen;
                        newKey.LatchListenDisabled = false;
                        newKey.LatchTalkDisabled = false;
                        newKey.VoxAuto = 0;
                        break;
                    case KeyTypes.TalkListen:
                        newKey.L = RoleTL.Talk;
                        newKey.T = RoleTL.Disabled;
                        break;
                    case KeyTypes.Listen:
                        newKey.L = RoleTL.Talk;
                        newKey.T = RoleTL.Listen;
                        break;
                }
            }

            return newKey;
        }
    }

    /// <summary>
    /// Writes each message to the browser console. Because Write is async void, callers cannot
    /// await it or see its exceptions.
    /// </summary>
    public class LoggingService
    {
        IJSInProcessRuntime jsRuntime;
        public LoggingService(IJSInProcessRuntime js)
        {
            jsRuntime = js;
        }
        public async void Write(string message)
        {
            await jsRuntime.InvokeVoidAsync("console.log", message);
        }
    }


}
