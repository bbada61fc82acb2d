/*
 * Renders the fixed GPI keys of the current device and scene in one row, drawing on the shared
 * DataService data and the scene selected in StateService, both read again on every render. Each
 * fixed entry is matched to a GPI function through its Function value. A matched entry shows a
 * clickable pin visualizer that can be marked as selected. An unmatched entry shows a GpiKey in
 * listen mode instead.
 */
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Infinity.Client.Components.Devices.DeviceGpiKeys
{
    public class GpiFixedKeysPanel : ComponentBase
    {
        [Parameter]
        public IDevice? Device { get; set; }

        [Parameter]
        public GpiFunction? SelectedItem { get; set; }

        [Parameter]
        public Data? Database { get; set; }

        [Inject]
        private StateService stateService { get; set; }

        [Inject]
        private DataService dataService { get; set; }

        [Inject]
        private DeviceLayoutService deviceLayoutService { get; set; }


        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Stays null when there is no Device, and the check before the row is drawn covers
            // that case.
            IEnumerable<GpiFixedFunction> fixedKeys = null;

            if (Device != null)
            {
                // Keeps entries for this device that are not key-indexed and that belong to the
                // selected scene. With no scene selected, the ?. gives null, so only entries whose
                // SceneId is null match. The query is lazy, so Any and the foreach below each
                // enumerate it.
                fixedKeys = dataService.Data.GpiFixedFunctions.Where(x => x.IntercomId == Device.Id && x.IsKeyIndexed == false && x.SceneId == stateService.SelectedScene?.Id);
            }

            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "p-1");

            if (Device != null && fixedKeys != null && fixedKeys.Any())
            {
                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "class", "flex flex-row");

                foreach (var pin in fixedKeys)
                {
                    // A fixed entry matches the GPI function whose Out equals the entry's
                    // Function, on the same device and in the entry's own scene. FirstOrDefault
                    // means the first match in data order wins when there are several.
                    var targetFunction = dataService.Data.GpiFunctions.FirstOrDefault(x => x.Out == pin.Function && x.IntercomId == Device.Id && x.SceneId == pin.SceneId);

                    if (targetFunction != null)
                    {
                        // Copies the function's pin fields into a GpiPin so the visualizer draws
                        // it as a pin rather than as a function.
                        var pin1 = new GpiPin
                        {
                            Id = targetFunction.Id,
                            IsIntercom = targetFunction.IsIntercom,
                            Pin = targetFunction.Pin,
                            Port = targetFunction.Port,
                            NodeId = targetFunction.Node,
                            IsAssignedtoListen = targetFunction.IsAssignedtoListen,
                            IsAssignedToTalk = targetFunction.IsAssignedToTalk,
                        };

                        __builder.OpenElement(4, "div");
                        __builder.AddAttribute(5, "class", "flex flex-col min-w-[150px] place-items-center");
                        __builder.OpenElement(6, "span");
                        __builder.AddContent(7, pin.Name);
                        __builder.CloseElement();
                    __builder.AddMarkupContent(8, "\n                        ");
                        __builder.OpenElement(9, "div");
                        // The click handler captures this iteration's targetFunction, so each cell
                        // selects its own function.
                        __builder.AddAttribute(10, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, e => { OnClick(targetFunction); }));

                        __builder.OpenComponent<DtoVisualizer>(11);
                        __builder.AddComponentParameter(12, "Data", pin1);
                        // Compares with == against SelectedItem, which OnClick sets, to decide
                        // which visualizer is highlighted.
                        __builder.AddComponentParameter(13, "IsSelected", SelectedItem == targetFunction);

                        __builder.CloseComponent();
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    else
                    {

                        __builder.OpenElement(14, "div");
                        __builder.AddAttribute(15, "class", "flex flex-col min-w-[150px] place-items-center");
                        __builder.OpenElement(16, "span");
                        __builder.AddContent(17, pin.Name);
                        __builder.CloseElement();
                    __builder.AddMarkupContent(18, "\n                        ");
                        __builder.OpenElement(19, "div");
                        __builder.AddAttribute(20, "class", "relative z-0 min-w-dashboard-icon-width min-h-dashboard-icon-height max-w-dashboard-icon-width max-h-dashboard-icon-height");

                        // No function matches, so a GpiKey is shown with the listen flag set, this
                        // device's id, and the fixed entry's Function as its Index.
                        __builder.OpenComponent<GpiKey>(21);
                        __builder.AddComponentParameter(22, "IsListenKey", (bool?)true);
                        __builder.AddComponentParameter(23, "IntercomId", Device.Id);
                        __builder.AddComponentParameter(24, "Index", pin.Function);
                        __builder.CloseComponent();

                        __builder.CloseElement();

                        __builder.CloseElement();
                    }
                }

                __builder.CloseElement();
            }

            __builder.CloseElement();
        }

        public void OnClick(GpiFunction key)
        {
            // Only the component's own SelectedItem changes here; nothing is sent to StateService
            // or the parent.
            SelectedItem = key;
        }
    }
}
