/*
 * Draws one GPI slot of a key as a drop target and turns a dropped GPI pin into a new GPI
 * function. With no Data, the slot shows a dashed "+" placeholder and a small label. With Data, it
 * passes Data and IsSelected to DtoVisualizer. Every drop is first reported as handled to the
 * drag-drop service. Only when the dragged item is a GpiPin does it build a GpiFunction from this
 * component's parameters and the pin, then send it as an add command through the API service.
 */
using System.Reflection.Metadata;
using Infinity.Client.Components.Buttons;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Infinity.Client.Components.Devices.DeviceGpiKeys
{
    public partial class GpiKey : ComponentBase
    {
        [Inject]
        private DataService dataService { get; set; }
        [Inject]
        private ApiService apiService { get; set; }
        [Inject]
        private DragDropService dragDropService { get; set; }
        [Inject]
        private IJSRuntime js { get; set; }

        [Parameter]
        public bool IsSelected { get; set; }
        [Parameter]
        public string Index { get; set; }
        [Parameter]
        public IDataObject? Data { get; set; }
        [Parameter]
        public string IntercomId { get; set; }
        [Parameter]
        public string? Scene { get; set; }
        [Parameter]
        public bool? IsListenKey { get; set; }
        [Parameter]
        public bool? IsTalkKey { get; set; }

        /// <summary>
        /// Builds the markup by hand. The empty and filled branches use separate sequence numbers
        /// so Blazor's diff can tell them apart when Data switches between null and set.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "dropzone", "can-drop");
            // Every drop on the outer div goes to OnDrop, whether the slot is empty or filled.
            builder.AddAttribute(2, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, OnDrop));

            if (Data == null)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "absolute inset-0 flex justify-center items-center z-1 border-0 border-l border-r border-b border-dashed border-dashboard-item bg-dashboard-background ");
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "absolute inset-0 grid items-center content-center w-[90px] h-[50px] z-10");
                builder.AddMarkupContent(7, "<span class=\"whitespace-nowrap text-white text-center\">+</span>");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "absolute inset-0 flex justify-center items-center z-5 bg-dashboard-background border-dashboard-item");
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "absolute inset-0 grid content-center w-[90px] h-[50px] z-10");
                builder.OpenComponent<DtoVisualizer>(12);
                builder.AddComponentParameter(13, "Data", Data);
                builder.AddComponentParameter(14, "IsSelected", IsSelected);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }

            // The label overlay is drawn only for an empty slot. GpiKeysPanel creates this
            // component without Data, so the overlay always appears there.
            if (Data == null)
            {
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "absolute text-dashboard-item inset-0 z-10 text-xs p-1 text-white");
                // Index is a string, so a non-numeric value, zero, or a negative other than -10
                // leaves the label div empty. Example: Index "5" with IsTalkKey true shows T.
                // Index "5" with IsTalkKey null or false shows L, because IsListenKey is not
                // checked. Index "-10" shows PGM.
                if (int.TryParse(Index, out int keyIndex))
                {
                    if (keyIndex > 0)
                    {
                        if (IsTalkKey.HasValue && IsTalkKey.Value)
                        {
                            builder.AddMarkupContent(17, "<span>T</span>");
                        }
                        else
                        {
                            builder.AddMarkupContent(18, "<span>L</span>");
                        }
                    }
                    else if (keyIndex == -10)
                    {
                        builder.AddMarkupContent(19, "<span>PGM</span>");
                    }
                }
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        public async Task OnDrop(DragEventArgs e)
        {
            // This runs before the type check, so a drop of any item counts as handled even when
            // nothing is added.
            dragDropService.Handled();

            if (dragDropService.DraggedItem is GpiPin gpiPin)
            {
                // Index fills both Index and Out. The listen and talk flags are copied as given,
                // so a slot created as a listen key leaves IsAssignedToTalk null. IsManual is
                // always false for functions made by dropping.
                GpiFunction key = new GpiFunction()
                {
                    Id = Infinity.Shared.Dtos.Data.GenerateId(),
                    Index = Index,
                    IntercomId = IntercomId,
                    IsAssignedtoListen = IsListenKey,
                    IsAssignedToTalk = IsTalkKey,
                    IsManual = false,
                    Pin = gpiPin.Pin,
                    Port = gpiPin.Port,
                    Node = gpiPin.NodeId,
                    Out = Index,
                    SceneId = Scene,
                };

                // The command is built in three steps: a fresh command, targeted at GpiFunction
                // with the new id, then wrapped as an add that carries the function. Nothing is
                // added to dataService here.
                await apiService.SendCommandAsync(ApiCommandHelpers.Add(ApiCommandHelpers.GpiFunction(ApiCommand.Create(), key.Id), key));
            }



        }
        public async Task OnDropCancel()
        {
            await dragDropService.Dropped(null);
        }
    }
}
