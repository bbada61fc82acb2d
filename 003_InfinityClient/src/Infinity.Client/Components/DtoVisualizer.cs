/*
 * Renders one data object as a draggable dashboard tile and starts drag operations from it.
 * OnParametersSet runs before each render and, only when a different object instance arrives,
 * works out the colours, command string and name that BuildRenderTree then writes onto the wrapper
 * div. Rendering takes one of two paths: a Key is looked up through the data service to find the
 * item it is assigned to, and is drawn with the device Key component; any other object is drawn by
 * the component registered for its exact runtime type. Dragging copies this tile's data, list and
 * selection into the shared drag-drop service.
 */
using Infinity.Client.Components.Devices.DeviceKeys;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Client.Services;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using Microsoft.AspNetCore.Components.Web;

namespace Infinity.Client.Components
{
    public class DtoVisualizer : ComponentBase
    {

        [Parameter]
        public IDataObject? Data { get; set; }

        [Parameter]
        public IDataObject? Parent { get; set; }

        [Parameter]
        public VirtualList? VirtualList { get; set; }

        [Parameter]
        public bool IsSelected { get; set; }

        [Parameter]
        public string? LabelOverride { get; set; }

        [Parameter]
        public string? BackgroundColour { get; set; }

        [Parameter]
        public string? ForegroundColour { get; set; }

        [Parameter]
        public string? MetaTags { get; set; }

        [Parameter]
        public bool HideAccents { get; set; } = false;

        /// <summary>
        /// Set from the properties of the first non-null object seen; BuildParameters reads it to
        /// decide whether HideAccents is added.
        /// </summary>
        private bool hasHideAccentsProperty = false;

        [Inject]
        private DataService dataService { get; set; }

        [Inject]
        private DragDropService dragDropService { get; set; }

        [CascadingParameter]
        public DragDropCommand? DragDropCommand { get; set; }

        [Parameter]
        public bool IsReadOnly { get; set; }

        [Parameter]
        public string Style { get; set; }

        /// <summary>
        /// Written to the data-type attribute; it stays null until an ICommandStringMappable object
        /// arrives, and keeps its last value when a later object does not implement that interface.
        /// </summary>
        private string? commandString;

        private string name;

        /// <summary>
        /// Bound in place of both drag handlers when read-only, so the events still have a callback
        /// but no drag state reaches the service.
        /// </summary>
        private void NoOpDrag(DragEventArgs e)
        {

        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "draggable", IsReadOnly ? "false" : "true");
            __builder.AddAttribute(2, "style", Style);
            __builder.AddAttribute(3, "dropzone", "can-drop");
            __builder.AddAttribute(4, "class", "relative z-0 w-dashboard-icon-width h-dashboard-icon-height " + (IsReadOnly ? "not-draggable" : ""));
            __builder.AddAttribute(5, "data-type", commandString);
            __builder.AddAttribute(6, "data-id", this.Data?.Id);
            __builder.AddAttribute(7, "data-name", name);
            // The inline script cancels the browser's default dragover handling, without which the
            // element will not accept a drop.
            __builder.AddAttribute(8, "ondragover", "event.preventDefault();");
            // The handler is chosen at render time, so a change to IsReadOnly takes effect on the
            // next render.
            __builder.AddAttribute(9, "ondragstart", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.DragEventArgs>((object)this, IsReadOnly ? new Action<DragEventArgs>(NoOpDrag) : new Action<DragEventArgs>(this.OnDragStart)));
            __builder.AddAttribute(10, "ondragend", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.DragEventArgs>((object)this, IsReadOnly ? new Action<DragEventArgs>(NoOpDrag) : new Action<DragEventArgs>(this.OnDragEnd)));

            // Runs before the type checks below, so the registry lookup and the rendered component
            // both see the renamed copy rather than the object passed in.
            if (!string.IsNullOrEmpty(this.LabelOverride) && this.Data != null)
            {
                this.HandleLabelOverride();
            }

            if (this.Data is Infinity.Shared.Dtos.Key key)
            {
                IDataObject? sourceInstance = null;
                // Get source instance
                if (!string.IsNullOrEmpty(key.AssignmentId))
                {
                    // Each type is looked up by assignment id within the key's scene; any other
                    // key type, HelperFgColour included, leaves sourceInstance null.
                    switch (key.Type)
                    {
                        case KeyTypes.Intercom:
                            sourceInstance = this.dataService.Data.Intercoms.GetIntercom(key.AssignmentId, key.SceneId);
                            break;
                        case KeyTypes.Group:
                            sourceInstance = this.dataService.Data.Groups.GetGroup(key.AssignmentId, key.SceneId);
                            break;
                        case KeyTypes.Ifb:
                            sourceInstance = this.dataService.Data.Ifbs.GetIfb(key.AssignmentId, key.SceneId);
                            break;
                        case KeyTypes.PartyLine:
                            sourceInstance = this.dataService.Data.PartyLines.GetPartyLine(key.AssignmentId, key.SceneId);
                            break;
                        case KeyTypes.Source:
                            sourceInstance = this.dataService.Data.Sources.GetSource(key.AssignmentId, key.SceneId);
                            break;
                        case KeyTypes.VirtualPort:
                            sourceInstance = this.dataService.Data.VirtualPorts.GetVirtualPort(key.AssignmentId, key.SceneId);
                            break;
                    }
                }

                string sourceName = "";
                if (sourceInstance != null)
                {
                    sourceName = sourceInstance.Name;
                }

                // A resolved instance gives a live key whose label falls back to the instance's
                // name, e.g. a key with a null Label assigned to an item named Desk shows Desk.
                if (sourceInstance != null)
                {
                    string backgroundColour = key.BackgroundColour;
                    string foregroundColour = key.ForegroundColour;
                    __builder.OpenComponent<Devices.DeviceKeys.Key>(11);
                    __builder.AddComponentParameter(12, "IsReadOnly", (object)this.IsReadOnly);
                    __builder.AddComponentParameter(13, "Data", (object)sourceInstance);
                    __builder.AddComponentParameter(14, "IsSelected", (object)this.IsSelected);
                    __builder.AddComponentParameter(15, "Index", (object)key.Index);
                    __builder.AddComponentParameter(16, "AssignmentId", (object)key.AssignmentId);
                    __builder.AddComponentParameter(17, "IntercomId", (object)key.IntercomId);
                    __builder.AddComponentParameter(18, "Scene", (object)key.SceneId);
                    __builder.AddComponentParameter(19, "ActiveIso", (object)key.ActiveIso);
                    __builder.AddComponentParameter(20, "BackgroundColour", (object)backgroundColour);
                    __builder.AddComponentParameter(21, "ForegroundColour", (object)foregroundColour);
                    __builder.AddComponentParameter(22, "L", (object)key.L);
                    __builder.AddComponentParameter(23, "T", (object)key.T);
                    __builder.AddComponentParameter(24, "Label", (object)(key.Label ?? sourceName));
                    __builder.AddComponentParameter(25, "LatchListenDisabled", (object)key.LatchListenDisabled);
                    __builder.AddComponentParameter(26, "LatchTalkDisabled", (object)key.LatchTalkDisabled);
                    __builder.AddComponentParameter(27, "VoxAuto", (object)key.VoxAuto);
                    __builder.CloseComponent();
                }
                else if (key.Type == KeyTypes.HelperFgColour) // if source is HelperFgColour, it has no instance
                {
                    // This check comes before the assignment test, so a colour helper key that
                    // also has an assignment id still lands here.
                    __builder.OpenComponent<Devices.DeviceKeys.Key>(28);
                    __builder.AddComponentParameter(29, "IsReadOnly", (object)this.IsReadOnly);
                    __builder.AddComponentParameter(30, "IsInvalid", (object)true);
                    __builder.AddComponentParameter(31, "IsSelected", (object)false);
                    __builder.AddComponentParameter(32, "Index", (object)key.Index);
                    __builder.AddComponentParameter(33, "IntercomId", (object)key.IntercomId);
                    __builder.AddComponentParameter(34, "Scene", (object)key.SceneId);
                    __builder.AddComponentParameter(35, "IsOnAir", (object)true);
                    __builder.CloseComponent();
                }
                else if (key.AssignmentId != null && sourceInstance == null)
                {
                    // Reached when the key has an assignment id but no instance was found,
                    // including an empty id that skipped the lookup; the key is drawn as invalid
                    // and the id is passed on.
                    __builder.OpenComponent<Devices.DeviceKeys.Key>(36);
                    __builder.AddComponentParameter(37, "IsReadOnly", (object)this.IsReadOnly);
                    __builder.AddComponentParameter(38, "IsInvalid", (object)true);
                    __builder.AddComponentParameter(39, "IsSelected", (object)false);
                    __builder.AddComponentParameter(40, "Index", (object)key.Index);
                    __builder.AddComponentParameter(41, "IntercomId", (object)key.IntercomId);
                    __builder.AddComponentParameter(42, "Scene", (object)key.SceneId);
                    __builder.AddComponentParameter(43, "AssignmentId", (object)key.AssignmentId);
                    __builder.CloseComponent();
                }
                else
                {
                    // Only a key with a null assignment id that is not a colour helper gets here,
                    // and it is drawn as an unassigned, valid key.
                    __builder.OpenComponent<Devices.DeviceKeys.Key>(44);
                    __builder.AddComponentParameter(45, "IsReadOnly", (object)this.IsReadOnly);
                    __builder.AddComponentParameter(46, "IsInvalid", (object)false);
                    __builder.AddComponentParameter(47, "IsSelected", (object)false);
                    __builder.AddComponentParameter(48, "Index", (object)key.Index);
                    __builder.AddComponentParameter(49, "IntercomId", (object)key.IntercomId);
                    __builder.AddComponentParameter(50, "Scene", (object)key.SceneId);
                    __builder.AddComponentParameter(51, "AssignmentId", (object)key.AssignmentId);
                    __builder.CloseComponent();
                }
            } else {
                // The registry is keyed by exact runtime type, so a subclass of a registered type
                // falls through to EmptyItem.
                if(Data != null && DtoRendererRegistry.DtoRenderers.TryGetValue(Data.GetType(), out var komponent))
                {
                    // Only names the renderer declares are added, because DynamicComponent fails
                    // when it is given a parameter the target component does not have.
                    var parameters = new Dictionary<string, object>();

                    // Always pass core parameters
                    if (komponent.SupportedParameters.Contains("Data"))
                        parameters["Data"] = Data;
                    if (komponent.SupportedParameters.Contains("IsSelected"))
                        parameters["IsSelected"] = IsSelected;

                    // Add colour if supported
                    if (Data is IColoured coloured)
                    {
                        // An explicit colour parameter wins over the object's own colour;
                        // OnParametersSet has normally filled these in already.
                        if (komponent.SupportedParameters.Contains("BackgroundColour"))
                            parameters["BackgroundColour"] = BackgroundColour ?? coloured.BackgroundColour;
                        if (komponent.SupportedParameters.Contains("ForegroundColour"))
                            parameters["ForegroundColour"] = ForegroundColour ?? coloured.ForegroundColour;
                    }

                    // Add Hide accents if supported
                    if (komponent.SupportedParameters.Contains("HideAccents"))
                        parameters["HideAccents"] = HideAccents;
        
                    __builder.OpenComponent<DynamicComponent>(52);
                    __builder.AddComponentParameter(53, "Type", (object)komponent.ComponentType);
                    __builder.AddComponentParameter(54, "Parameters", (object)parameters);
                    // Keying by id makes Blazor replace the rendered component rather than reuse
                    // it when a different object takes this slot.
                    __builder.SetKey(Data.Id);
                    __builder.CloseComponent();
                }
                else
                {
                    // No known renderer type 
                    __builder.OpenComponent<EmptyItem>(55);
                    __builder.CloseComponent();
                }
            }
            __builder.CloseElement();
        }

        /// <summary>
        /// Builds a fixed parameter set from this component's own values, adding HideAccents only
        /// when the first object seen had such a property. Unlike the render path, it does not
        /// check which parameters the target accepts.
        /// </summary>
        private Dictionary<string, object> BuildParameters(Type componentType)
        {
            var parameters = new Dictionary<string, object>
            {
                { "Data", this.Data },
                { "IsSelected", this.IsSelected },
                { "BackgroundColour", this.BackgroundColour },
                { "ForegroundColour", this.ForegroundColour },
            };

            if (this.hasHideAccentsProperty)
            {
                parameters.Add("HideAccents", this.HideAccents);
            }

            return parameters;
        }


        /// <summary>
        /// Compared by reference in OnParametersSet, so a property changed on the same instance is
        /// not picked up.
        /// </summary>
        private IDataObject? previousData;

        /// <summary>
        /// Holds the last colour taken from the object rather than from a parameter, or null when
        /// the parameter was explicit. This lets a later object replace a colour the component
        /// copied itself.
        /// </summary>
        private string? copiedBackgroundColour;

        private string? copiedForegroundColour;

        private bool hasInitialised = false;

        protected override void OnParametersSet()
        {


            // On the same instance, all derived state is skipped, so the colours, name and command
            // string from the earlier pass remain.
            if(this.Data == this.previousData)
            {
                return;
            }

            previousData = this.Data;

             

            // Runs only on the first object, so later objects of other types keep this result.
            if(!hasInitialised && this.Data != null)
            {
                var propertyInfo= this.Data.GetPropertyInfo();

                // Check if the type has a HideAccents property
                hasHideAccentsProperty = propertyInfo.Any(x => x.Name == "HideAccents");
            }
           
            // Colour logic. Always use the backgournd and foreground colours set by parameter from the older members
            if (this.Data is IColoured coloured)
            {
                // A colour counts as inherited when it is empty or equals what was copied last
                // time. E.g. the first object is red and the parameter is empty, so background
                // becomes red and the copy red. The next object is green and the property still
                // holds red, which equals the copy, so it becomes green. A parent passing blue
                // keeps blue and clears the copy.
                bool copyBackground = String.IsNullOrEmpty(BackgroundColour) || BackgroundColour == this.copiedBackgroundColour;
                bool copyForeground = String.IsNullOrEmpty(ForegroundColour) || ForegroundColour == this.copiedForegroundColour;
                this.BackgroundColour = copyBackground ? coloured.BackgroundColour : BackgroundColour;
                this.ForegroundColour = copyForeground ? coloured.ForegroundColour : ForegroundColour;
                this.copiedBackgroundColour = copyBackground ? this.BackgroundColour : null;
                this.copiedForegroundColour = copyForeground ? this.ForegroundColour : null;
            }

            if (this.Data is ICommandStringMappable mappable)
            {
                this.commandString = mappable.CommandString.ToString();
            }


            if (this.Data != null)
            {
                // Set here in case the object has changed but is not recreated
                this.name = this.Data.Name;
            }

            this.hasInitialised = true;

            base.OnParametersSet();
        }

        /// <summary>
        /// Calls the service's Cancel at the end of every drag from this tile, whether or not a
        /// drop happened.
        /// </summary>
        public void OnDragEnd(DragEventArgs e)
        {
            dragDropService.Cancel();
        }


        /// <summary>
        /// Stores everything a drop target needs in the shared service, since the browser transfer
        /// carries only a marker item.
        /// </summary>
        public void OnDragStart(DragEventArgs e)
        {
            Console.WriteLine("drag start");

            // Replaces the transfer items with a single string entry of type IDataObject; the
            // object itself travels through the service, not the browser.
            e.DataTransfer.Items = [new DataTransferItem() { Kind = "String", Type = "IDataObject" }];
            this.dragDropService.DraggedItem = this.Data;
            this.dragDropService.DraggedItemParent = this.Parent;
            this.dragDropService.DragDropCommand = this.DragDropCommand;
            this.dragDropService.DraggedVirtualList = this.VirtualList;
            this.dragDropService.IsDragging = true;
            this.dragDropService.DraggedMetaTags = this.MetaTags;
            // With a virtual list, the drag carries its whole selection, and an empty selection
            // gives an empty list. Only a missing list or selection falls back to this item alone.
            this.dragDropService.DraggedItems = this.VirtualList?.SelectedItems?.ToList() ?? [this.Data];
            this.dragDropService.DraggedDtoVisualizer = this;
        }

        private Dictionary<(Type, string, string), IDataObject> labelOverrideCache = new();

        /// <summary>
        /// Replaces Data with a renamed copy for the six listed types; any other type keeps its
        /// original object and name. Because T is the matched type, an instance of a subclass is
        /// copied as that base type.
        /// </summary>
        private void HandleLabelOverride()
        {
            if (this.Data is Source sourceData)
            {
                this.Data = DtoVisualizer.CreateWithLabelOverride(sourceData, this.LabelOverride);
            }
            else if (this.Data is Intercom intercomData)
            {
                this.Data = DtoVisualizer.CreateWithLabelOverride(intercomData, this.LabelOverride);
            }
            else if (this.Data is VirtualPort virtualPortData)
            {
                this.Data = DtoVisualizer.CreateWithLabelOverride(virtualPortData, this.LabelOverride);
            }
            else if (this.Data is Group groupData)
            {
                this.Data = DtoVisualizer.CreateWithLabelOverride(groupData, this.LabelOverride);
            }
            else if (this.Data is Ifb ifbData)
            {
                this.Data = DtoVisualizer.CreateWithLabelOverride(ifbData, this.LabelOverride);
            }
            else if(this.Data is PartyLine partyLineData)
            {
                this.Data = DtoVisualizer.CreateWithLabelOverride(partyLineData, this.LabelOverride);
            }
        }

        /// <summary>
        /// Makes a shallow copy: each public writable property other than Name is read from the
        /// original and set on a new instance, so reference values are shared and read-only
        /// properties keep their constructor defaults. E.g. a Source named Mic 1 with the override
        /// Host yields an otherwise equal Source named Host.
        /// </summary>
        public static T CreateWithLabelOverride<T>(T original, string labelOverride)
            where T : class, INamed, new()
        {
            // Get all writable properties of T
            var properties = typeof(T).GetProperties()
                .Where(p => p.CanWrite && p.Name != "Name")
                .ToArray();

            // Create instance of T
            var instance = new T();

            // Copy property values to the new instance
            foreach (var prop in properties)
            {
                var value = prop.GetValue(original);
                prop.SetValue(instance, value);
            }

            // Override the Name property
            instance.Name = labelOverride;

            return instance;
        }
    }
}
