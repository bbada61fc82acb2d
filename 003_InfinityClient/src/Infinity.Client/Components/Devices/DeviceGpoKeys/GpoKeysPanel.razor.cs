/*
 * Draws one device's GPO key grid. The layout from DeviceLayoutService is a row-by-column matrix
 * of key numbers, and each positive cell, shifted by KeyOffset, becomes an index on KeyDevice, the
 * device that owns the keys. For each index the panel looks up KeyDevice's key button and GPO
 * functions in KeyDevice's scene, while Device only supplies the layout. It then shows the button
 * dimmed, the listen assignment and the talk assignment, with a GpoKey in place of either
 * assignment that is missing. A click on an assignment stores it in StateService.SelectedGpoKey,
 * which drives the highlight here and the context buttons in GpoKeys.
 */
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using System;
using System.Linq;

namespace Infinity.Client.Components.Devices.DeviceGpoKeys
{
    public class GpoKeysPanel : ComponentBase
    {
        [Parameter]
        public int TabIndex { get; set; }

        /// <summary>
        /// Column count of the last layout read, used as the inner loop bound.
        /// </summary>
        private int width;

        /// <summary>
        /// Row count of the last layout read, used as the outer loop bound.
        /// </summary>
        private int height;

        [Parameter]
        public IDevice? Device { get; set; }

        [Parameter]
        public int KeyOffset { get; set; }

        [Parameter]
        public IDevice KeyDevice { get; set; }

        /// <summary>
        /// Key numbers indexed by [row, col]; a positive value is a key number local to this
        /// device.
        /// </summary>
        private int[,]? keyLayout { get; set; }

        [Inject]
        private StateService stateService { get; set; }

        [Inject]
        private DataService dataService { get; set; }

        [Inject]
        private DeviceLayoutService deviceLayoutService { get; set; }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (Device != null && Device is IHasKeys layoutDevice)
            {
                // Fetched again on every render; a null layout fails the check further down and
                // leaves only an empty padded div.
                keyLayout = deviceLayoutService.GetDeviceLayout(layoutDevice);
                if (keyLayout != null)
                {
                    // Dimension 0 is rows and dimension 1 is columns, matching the [row, col]
                    // reads below.
                    height = keyLayout.GetLength(0);
                    width = keyLayout.GetLength(1);
                }
            }

            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "p-1");

            if (Device != null && KeyDevice != null && keyLayout != null && Device is IHasKeys hasKeyData1)
            {
                // Stays null when KeyDevice is not a scene member, and the key and function
                // lookups below then use a null scene.
                string sceneId = null;

                if (KeyDevice is ISceneMember sceneMember)
                {
                    sceneId = sceneMember.SceneId;
                }

                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "class", "flex flex-col gap-1");

                for (int row = 0; row < height; row++)
                {
                    __builder.OpenElement(4, "div");
                    __builder.AddAttribute(5, "class", "flex flex-row gap-1 mb-2");

                    for (int col = 0; col < width; col++)
                    {
                        var key = keyLayout[row, col];
                        // Turns the local key number into the index on KeyDevice. For example,
                        // cell 3 with KeyOffset 11 gives index 14.
                        var index = key + KeyOffset;

                        // Only positive cells become key cells; each has a key button and a listen
                        // slot and a talk slot stacked in a column.
                        if (key > 0 && key != -10)
                        {
                            // GPO functions are matched by KeyDevice id, the index as a string,
                            // and scene.
                            var keys = dataService.Data.GpoFunctions.GetGpoFunctionByIntercomIndex(KeyDevice.Id, index.ToString(), sceneId);

                            // Takes the first function flagged for talk and the first flagged for
                            // listen, so one function with both flags fills both slots.
                            var talkKey = keys?.FirstOrDefault(x => x.IsAssignedToTalk != null && x.IsAssignedToTalk == true);
                            var listenKey = keys?.FirstOrDefault(x => x.IsAssignedtoListen != null && x.IsAssignedtoListen == true);

                            // This is the key button the GPO functions are attached to; it is
                            // shown dimmed and read-only.
                            var keyButton = dataService.Data.Keys.GetKeyByIntercomAndIndex(KeyDevice.Id, index, sceneId);

                            __builder.OpenElement(6, "div");
                            __builder.AddAttribute(7, "class", "flex flex-col");

                            if (keyButton != null)
                            {
                                __builder.OpenElement(8, "div");
                                __builder.AddAttribute(9, "class", "opacity-50");
                                // Clicking the dimmed key selects the listen assignment; when
                                // there is none, listenKey is null and the selection is cleared.
                                __builder.AddAttribute(10, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, e => { OnClick(listenKey); }));
                                __builder.OpenComponent<DtoVisualizer>(11);
                                __builder.AddComponentParameter(12, "Data", keyButton);
                                __builder.AddComponentParameter(13, "IsSelected", false);
                                __builder.AddComponentParameter(14, "IsReadOnly", true);
                                __builder.CloseComponent();
                                __builder.CloseElement();
                            }
                            else
                            {
                                // With no stored key, a Key holding only index, intercom and scene
                                // is built so the cell still shows its position.
                                var emptyKey = new Key
                                {
                                    Index = index,
                                    IntercomId = KeyDevice.Id,
                                    SceneId = sceneId
                                };

                                __builder.OpenComponent<DtoVisualizer>(15);
                                __builder.AddComponentParameter(16, "Data", emptyKey);
                                __builder.AddComponentParameter(17, "IsReadOnly", true);
                                __builder.CloseComponent();
                            }
                            if (listenKey != null)
                            {
                                // Copies the function's pin fields into a GpoPin so the visualizer
                                // draws a pin.
                                var gpoPin = new GpoPin
                                {
                                    Id = listenKey.Id,
                                    Pin = listenKey.Pin,
                                    Port = listenKey.Port,
                                    NodeId = listenKey.Node,
                                    IsAssignedtoListen = listenKey.IsAssignedtoListen,
                                    IsAssignedToTalk = listenKey.IsAssignedToTalk,
                                };
                                __builder.OpenElement(18, "div");
                                __builder.AddAttribute(19, "class", "scale-80");
                                __builder.AddAttribute(20, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, e => { OnClick(listenKey); }));

                                __builder.OpenComponent<DtoVisualizer>(21);
                                __builder.AddComponentParameter(22, "Data", gpoPin);
                                // Highlighted when this function is the one selected in
                                // StateService, compared with ==.
                                __builder.AddComponentParameter(23, "IsSelected", stateService.SelectedGpoKey == listenKey);

                                __builder.CloseComponent();
                                __builder.CloseElement();
                            }
                            else
                            {

                                __builder.OpenElement(24, "div");
                                __builder.AddAttribute(25, "class", "relative z-0 min-w-dashboard-icon-width min-h-dashboard-icon-height max-w-dashboard-icon-width max-h-dashboard-icon-height scale-80");

                                // No listen assignment: a GpoKey in listen mode is shown for this
                                // index on KeyDevice.
                                __builder.OpenComponent<GpoKey>(26);
                                __builder.AddComponentParameter(27, "Index", index.ToString());
                                __builder.AddComponentParameter(28, "IsListenKey", (bool?)true);
                                __builder.AddComponentParameter(29, "IntercomId", KeyDevice.Id);
                                __builder.CloseComponent();

                                __builder.CloseElement();
                            }
                            if (talkKey != null)
                            {
                                var gpoPin = new GpoPin
                                {
                                    Id = talkKey.Id,
                                    Pin = talkKey.Pin,
                                    Port = talkKey.Port,
                                    NodeId = talkKey.Node,
                                    IsAssignedtoListen = talkKey.IsAssignedtoListen,
                                    IsAssignedToTalk = talkKey.IsAssignedToTalk,
                                };
                                __builder.OpenElement(30, "div");
                                __builder.AddAttribute(31, "class", "scale-80");
                                __builder.AddAttribute(32, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, e => { OnClick(talkKey); }));

                                __builder.OpenComponent<DtoVisualizer>(33);
                                __builder.AddComponentParameter(34, "Data", gpoPin);
                                __builder.AddComponentParameter(35, "IsSelected", stateService.SelectedGpoKey == talkKey);

                                __builder.CloseComponent();
                                __builder.CloseElement();
                            }
                            else
                            {
                                __builder.OpenElement(36, "div");
                                __builder.AddAttribute(37, "class", "scale-80 relative z-0 min-w-dashboard-icon-width min-h-dashboard-icon-height max-w-dashboard-icon-width max-h-dashboard-icon-height");

                                // No talk assignment: a GpoKey in talk mode is shown for the same
                                // index.
                                __builder.OpenComponent<GpoKey>(38);
                                __builder.AddComponentParameter(39, "Index", index.ToString());
                                __builder.AddComponentParameter(40, "IsTalkKey", (bool?)true);
                                __builder.AddComponentParameter(41, "IntercomId", KeyDevice.Id);
                                __builder.CloseComponent();

                                __builder.CloseElement();
                            }
                            __builder.CloseElement();
                        }
                        else if (key < -100)
                        {
                            __builder.AddMarkupContent(42, "<div class=\"min-w-dashboard-icon-width min-h-dashboard-icon-height\"></div>");
                        }
                        else if (key == -1)
                        {
                            // A cell of -1 also draws an icon-sized spacer.
                            __builder.AddMarkupContent(43, "<div class=\"min-w-dashboard-icon-width min-h-dashboard-icon-height\"></div>");
                        }
                    }

                    __builder.CloseElement();
                }

                __builder.CloseElement();
            }

            __builder.CloseElement();
        }

        public void OnClick(GpoFunction key)
        {
            // Stores the selection in the shared StateService, so every panel highlights the same
            // key and GpoKeys shows its context buttons.
            stateService.SelectedGpoKey = key;
        }

    }
}
