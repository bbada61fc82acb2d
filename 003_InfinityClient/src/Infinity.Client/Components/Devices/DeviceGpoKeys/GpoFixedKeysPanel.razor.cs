/*
 * Renders a row of fixed GPO keys for the given device in the currently selected scene. It filters
 * the shared data's fixed functions to those that belong to the device, are not key-indexed and
 * match the selected scene. For each one it looks up a GPO function whose Trigger equals the fixed
 * function's Function value. A match is shown as a clickable visualizer of a GpoPin built from
 * that function, and clicking it stores the function as SelectedItem. A miss renders a GpoKey drop
 * target flagged as a listen key. Nothing inside the outer div renders when the device is null or
 * no fixed functions match.
 */
namespace Infinity.Client.Components.Devices.DeviceGpoKeys
{
    using System;
    using System.Linq;
    using Infinity.Client.Services;
    using Infinity.Shared;
    using Infinity.Shared.Dtos;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;

    public class GpoFixedKeysPanel : ComponentBase
    {
        [Inject]
        private StateService stateService { get; set; } = default!;

        [Inject]
        private DataService dataService { get; set; } = default!;

        [Inject]
        private DeviceLayoutService deviceLayoutService { get; set; } = default!;

        [Parameter]
        public IDevice Device { get; set; }

        /// <summary>
        /// Compared by reference with each looked-up GpoFunction to decide which visualizer is
        /// drawn as selected.
        /// </summary>
        [Parameter]
        public GpoFunction SelectedItem { get; set; }

        [Parameter]
        public Data Database { get; set; }

        /// <summary>
        /// Assigns the parameter directly and notifies no parent, so a later parent render that
        /// passes SelectedItem can replace this value.
        /// </summary>
        public void OnClick(GpoFunction key)
        {
            SelectedItem = key;
        }

        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Starting empty makes the Any() check below false when Device is null, so no key row
            // is opened.
            var availableFixedFunctions = Enumerable.Empty<GpoFixedFunction>(); // Default to an empty collection

            if (Device != null)
            {
                // The query is deferred, so it is evaluated once by Any() and again by the
                // foreach. A null SelectedScene matches only fixed functions whose SceneId is
                // null.
                availableFixedFunctions = dataService.Data.GpoFixedFunctions
                    .Where(x => x.IntercomId == Device.Id
                        && !x.IsKeyIndexed
                        && x.SceneId == stateService.SelectedScene?.Id);
            }

            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", @"p-1");
            if ((Device != null
                        && availableFixedFunctions is not null
                        && availableFixedFunctions.Any()))
            {
                string sceneId = null;

                if ((Device is ISceneMember sm))
                {
                    sceneId = sm.SceneId;
                }

                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "class", @"flex flex-row");
                // The matching GpoFunction is the first with the same Trigger string and intercom,
                // in the fixed function's own scene. If several match, only the first is shown.
                foreach (var gpoFixedFunction in availableFixedFunctions)
                {
                    //////////////////////
                    // KEY
                    //////////////////////
                    var targetFunction = dataService.Data.GpoFunctions
                    .FirstOrDefault(x => x.Trigger == gpoFixedFunction.Function
                        && x.IntercomId == Device.Id
                        && x.SceneId == gpoFixedFunction.SceneId);
                    if ((targetFunction != null))
                    {
                        // Copies the function's pin location and listen/talk flags into a GpoPin,
                        // and that pin is what DtoVisualizer receives. The pin's Id is the
                        // function's Id.
                        var gpoPin = new GpoPin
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
                        __builder.AddAttribute(5, "class", $"flex flex-col min-w-[150px] place-items-center");
                        __builder.OpenElement(6, "span");
                        __builder.AddContent(7, gpoFixedFunction.Name);
                        __builder.CloseElement();
                        __builder.AddMarkupContent(8, "\n                        ");
                        __builder.OpenElement(9, "div");
                        // targetFunction is declared inside the loop body, so each key's closure
                        // selects its own function.
                        __builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (e) => { OnClick(targetFunction); }));
                        __builder.OpenComponent<DtoVisualizer>(11);
                        __builder.AddComponentParameter(12, "Data", gpoPin);
                        // Reference equality, so the selection only matches the same instance held
                        // in dataService.Data.
                        __builder.AddComponentParameter(13, "IsSelected", SelectedItem == targetFunction);
                        __builder.CloseComponent();
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    else
                    {
                        //////////////////////
                        // EMPTY KEY
                        //////////////////////

                        __builder.OpenElement(14, "div");
                        __builder.AddAttribute(15, "class", "flex flex-col min-w-[150px] place-items-center");
                        __builder.OpenElement(16, "span");
                        __builder.AddContent(17, gpoFixedFunction.Name);
                        __builder.CloseElement();
                        __builder.AddMarkupContent(18, "\n                        ");
                        __builder.OpenElement(19, "div");
                        __builder.AddAttribute(20, "class", "relative z-0 min-w-dashboard-icon-width min-h-dashboard-icon-height max-w-dashboard-icon-width max-h-dashboard-icon-height");
                        // The empty slot passes the fixed function's Function string as Index. On
                        // drop, GpoKey copies Index into the new function's Trigger, which is the
                        // field the lookup above compares.
                        __builder.OpenComponent<GpoKey>(21);
                        __builder.AddComponentParameter(22, "IsListenKey", true);
                        __builder.AddComponentParameter(23, "IntercomId", Device.Id);
                        __builder.AddComponentParameter(24, "Index", gpoFixedFunction.Function);
                        __builder.CloseComponent();
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                }

                __builder.CloseElement();
            }

            __builder.CloseElement();
        }
    }
}
