/*
 * Draws one device's keys as a grid taken from the device layout service, and each key cell shows
 * the key plus its listen and talk GPI functions. Each positive layout number is shifted by
 * KeyOffset to the intercom-wide key index. That index, together with the KeyDevice id and its
 * scene, selects the key and GPI functions from dataService.Data. Assigned functions show as pins
 * that put themselves into stateService.SelectedGpiKey when clicked. Unassigned slots become
 * GpiKey drop targets that send an add command when a pin is dropped on them. Layout values of -1
 * or below -100 become empty spacers.
 */
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using static System.Collections.Specialized.BitVector32;

namespace Infinity.Client.Components.Devices.DeviceGpiKeys
{
    public partial class GpiKeysPanel : ComponentBase
    {
        [Inject]
        private StateService stateService { get; set; }
        [Inject]
        private DataService dataService { get; set; }
        [Inject]
        private DeviceLayoutService deviceLayoutService { get; set; }

        [Parameter]
        public int TabIndex { get; set; }
        [Parameter]
        public IDevice? Device { get; set; }
        [Parameter]
        public int KeyOffset { get; set; }
        [Parameter]
        public IDevice? KeyDevice { get; set; }


        /// <summary>
        /// width, height and keyLayout are set at the start of a render whenever Device has keys,
        /// and the grid loops read them.
        /// </summary>
        int width = 0;
        int height = 0;
        int[,] keyLayout { get; set; }
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Device != null)
            {
                if (Device is IHasKeys panel)
                {
                    // The layout is a [row, column] array of layout numbers: dimension 0 gives the
                    // rows and dimension 1 the columns.
                    keyLayout = deviceLayoutService.GetDeviceLayout(panel);
                    if (keyLayout != null)
                    {
                        height = keyLayout.GetLength(0);
                        width = keyLayout.GetLength(1);
                    }
                }
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "p-1");

            // Without a device, a key owner or a layout, only the empty padding div is drawn.
            if (Device != null && KeyDevice != null && keyLayout != null)
            {
                string? scene = null;
                // Key and GPI function lookups are filtered by the key owner's scene when it is a
                // scene member, and by a null scene otherwise.
                if (KeyDevice is ISceneMember sceneMember)
                {
                    scene = sceneMember.SceneId;
                }

                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "flex flex-col gap-1");

                for (int y = 0; y < height; y++)
                {
                    builder.OpenElement(4, "div");
                    builder.AddAttribute(5, "class", "flex flex-row gap-1 mb-2");

                    for (int x = 0; x < width; x++)
                    {
                        int keyIndex = keyLayout[y, x];
                        // Example: layout value 3 in a panel with KeyOffset 44 gives mappedIndex
                        // 47, so this cell shows key 47 of the KeyDevice.
                        int mappedIndex = keyIndex + KeyOffset;

                        // Only positive layout values are key cells.
                        if (keyIndex > 0 && keyIndex != -10)
                        {
                            // GPI functions are looked up by the index as a string, keys by the
                            // int. When several functions match, the first talk-assigned and the
                            // first listen-assigned ones are used, so a function flagged for both
                            // fills both slots.
                            var keys = dataService.Data.GpiFunctions.GetGpiFunctionByIntercomIndex(KeyDevice.Id, mappedIndex.ToString(), scene);

                            GpiFunction? talkKey = keys?.FirstOrDefault(x => x.IsAssignedToTalk.HasValue && x.IsAssignedToTalk.Value == true);
                            GpiFunction? listenKey = keys?.FirstOrDefault(x => x.IsAssignedtoListen.HasValue && x.IsAssignedtoListen.Value == true);

                            var key = dataService.Data.Keys.GetKeyByIntercomAndIndex(KeyDevice.Id, mappedIndex, scene);

                            builder.OpenElement(6, "div");
                            builder.AddAttribute(7, "class", "flex flex-col");

                            // An existing key is shown faded and read-only. Clicking it selects
                            // the listen function, which is null when none exists and so clears
                            // the selection.
                            if (key != null)
                            {
                                builder.OpenElement(8, "div");
                                builder.AddAttribute(9, "class", "opacity-50");
                                builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => { OnClick(listenKey); }));
                                builder.OpenComponent<DtoVisualizer>(11);
                                builder.AddComponentParameter(12, "Data", key);
                                builder.AddComponentParameter(13, "IsSelected", false);
                                builder.AddComponentParameter(14, "IsReadOnly", true);
                                builder.CloseComponent();
                                builder.CloseElement();
                            }
                            else
                            {
                                // With no stored key, a Key holding only index, owner and scene is
                                // built for display. It is not saved and has no click handler.
                                Key newKey = new Key()
                                {
                                    Index = mappedIndex,
                                    IntercomId = KeyDevice.Id,
                                    SceneId = scene

                                };

                                builder.OpenComponent<DtoVisualizer>(15);
                                builder.AddComponentParameter(16, "Data", newKey);
                                builder.AddComponentParameter(17, "IsReadOnly", true);
                                builder.CloseComponent();
                            }

                            if (listenKey != null)
                            {

                                // The function is copied into a GpiPin so it is drawn as a pin,
                                // and the pin shares the function's Id.
                                GpiPin newPin = new GpiPin()
                                {
                                    Id = listenKey.Id,
                                    IsIntercom = listenKey.IsIntercom,
                                    Pin = listenKey.Pin,
                                    Port = listenKey.Port,
                                    NodeId = listenKey.Node,
                                    IsAssignedtoListen = listenKey.IsAssignedtoListen,
                                    IsAssignedToTalk = listenKey.IsAssignedToTalk
                                };

                                builder.OpenElement(18, "div");
                                builder.AddAttribute(19, "class", "scale-80");
                                builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => { OnClick(listenKey); }));
                                builder.OpenComponent<DtoVisualizer>(21);
                                builder.AddComponentParameter(22, "Data", newPin);
                                // Selection is compared by reference, so the pin is highlighted
                                // only while SelectedGpiKey is the same object found by this
                                // lookup.
                                builder.AddComponentParameter(23, "IsSelected", stateService.SelectedGpiKey == listenKey);
                                builder.CloseComponent();
                                builder.CloseElement();
                            }
                            else
                            {
                                builder.OpenElement(24, "div");
                                builder.AddAttribute(25, "class", "relative z-0 min-w-dashboard-icon-width min-h-dashboard-icon-height max-w-dashboard-icon-width max-h-dashboard-icon-height scale-80");
                                // An empty listen slot becomes a GpiKey drop target with the
                                // mapped index and owner id. It gets no Data or IsTalkKey, so it
                                // shows the placeholder labelled L.
                                builder.OpenComponent<GpiKey>(26);
                                builder.AddComponentParameter(27, "Index", mappedIndex.ToString());
                                builder.AddComponentParameter(28, "IsListenKey", (bool?)true);
                                builder.AddComponentParameter(29, "IntercomId", KeyDevice.Id);
                                builder.CloseComponent();
                                builder.CloseElement();
                            }

                            if (talkKey != null)
                            {

                                GpiPin newPin = new GpiPin()
                                {
                                    Id = talkKey.Id,
                                    IsIntercom = talkKey.IsIntercom,
                                    Pin = talkKey.Pin,
                                    Port = talkKey.Port,
                                    NodeId = talkKey.Node,
                                    IsAssignedtoListen = talkKey.IsAssignedtoListen,
                                    IsAssignedToTalk = talkKey.IsAssignedToTalk
                                };

                                builder.OpenElement(30, "div");
                                builder.AddAttribute(31, "class", "scale-80");
                                builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => { OnClick(talkKey); }));
                                builder.OpenComponent<DtoVisualizer>(33);
                                builder.AddComponentParameter(34, "Data", newPin);
                                builder.AddComponentParameter(35, "IsSelected", stateService.SelectedGpiKey == talkKey);
                                builder.CloseComponent();
                                builder.CloseElement();
                            }
                            else
                            {
                                builder.OpenElement(36, "div");
                                builder.AddAttribute(37, "class", "scale-80 relative z-0 min-w-dashboard-icon-width min-h-dashboard-icon-height max-w-dashboard-icon-width max-h-dashboard-icon-height ");
                                // The talk slot gets the same drop target, flagged IsTalkKey, so
                                // its label reads T and a dropped pin is stored as a talk
                                // assignment.
                                builder.OpenComponent<GpiKey>(38);
                                builder.AddComponentParameter(39, "Index", mappedIndex.ToString());
                                builder.AddComponentParameter(40, "IsTalkKey", (bool?)true);
                                builder.AddComponentParameter(41, "IntercomId", KeyDevice.Id);
                                builder.CloseComponent();
                                builder.CloseElement();
                            }

                            builder.CloseElement();
                        }
                        else if (keyIndex < -100)
                        {
                            // Values below -100 and exactly -1 both keep the grid aligned with an
                            // icon-sized blank. Zero, -10 and the other negatives draw nothing.
                            builder.AddMarkupContent(42, "<div class=\"min-w-dashboard-icon-width min-h-dashboard-icon-height\"></div>");
                        }
                        else if (keyIndex == -1)
                        {
                            builder.AddMarkupContent(43, "<div class=\"min-w-dashboard-icon-width min-h-dashboard-icon-height\"></div>");
                        }
                    }

                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// GpiKeys reads this selection to show its Delete button and to pick the function to
        /// delete.
        /// </summary>
        public void OnClick(GpiFunction key)
        {
            stateService.SelectedGpiKey = key;
        }
    }
}
