/*
 * Renders one GPO key slot that also acts as a drop target for GPO pins. When Data is null it
 * shows a dashed placeholder with a "+" and, depending on Index, a T, L or PGM label; otherwise it
 * shows Data through DtoVisualizer. Dropping a GpoPin that DragDropService holds builds a new
 * GpoFunction from the pin and this component's parameters and sends it as an add command through
 * ApiService. The component never sets Data itself, so what it shows comes from the parent.
 */
namespace Infinity.Client.Components.Devices.DeviceGpoKeys
{
    using System.Diagnostics.CodeAnalysis;
    using System.Threading.Tasks;
    using Infinity.Client.Services;
    using Infinity.Shared;
    using Infinity.Shared.Dtos;
    using Infinity.Shared.Helpers;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.JSInterop;

    public class GpoKey : ComponentBase
    {
        [Inject]
        private ApiService apiService { get; set; } = default!;

        [Inject]
        private DragDropService dragDropService { get; set; } = default!;

        [Inject]
        private IJSRuntime js { get; set; } = default!;

        [Parameter]
        public bool IsSelected { get; set; } = default!;

        [Parameter]
        public string Index { get; set; }

        [Parameter]
        public IDataObject Data { get; set; }

        [Parameter]
        public string IntercomId { get; set; } = default!;

        [Parameter]
        public string Scene { get; set; } = default!;

        [Parameter]
        public bool? IsListenKey { get; set; } = default!;

        [Parameter]
        public bool? IsTalkKey { get; set; } = default!;

        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "dropzone", "can-drop");
            // Because this is an EventCallback bound to this component, the component re-renders
            // after OnDrop completes.
            __builder.AddAttribute(2, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, OnDrop));
            if (Data == null)
            {
                __builder.OpenElement(3, "div");
                __builder.AddAttribute(4, "class", "absolute inset-0 flex justify-center items-center z-1 border-0 border-l border-r border-b border-dashed border-dashboard-item bg-dashboard-background ");
                __builder.OpenElement(5, "div");
                // The interpolations insert constant numbers, producing the literal classes
                // w-[90px] and h-[50px].
                __builder.AddAttribute(6, "class", $"absolute inset-0 grid items-center content-center w-[{90}px] h-[{50}px] z-10");
                __builder.AddMarkupContent(7, "<span class=\"text-white whitespace-nowrap text-center\">+</span>");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(8, "div");
                __builder.AddAttribute(9, "class", "absolute inset-0 flex justify-center items-center z-5 bg-dashboard-background border-dashboard-item");
                __builder.OpenElement(10, "div");
                __builder.AddAttribute(11, "class", $"absolute inset-0 grid content-center w-[{90}px] h-[{50}px] z-10");
                __builder.OpenComponent<DtoVisualizer>(12);
                __builder.AddComponentParameter(13, "Data", Data);
                __builder.AddComponentParameter(14, "IsSelected", IsSelected);
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.CloseElement();
            }

            // The label overlay is drawn only for empty slots, on top of the placeholder above.
            if (Data == null)
            {
                __builder.OpenElement(15, "div");
                __builder.AddAttribute(16, "class", "absolute text-dashboard-item inset-0 z-10 text-xs p-1 text-white");
                // An Index that is not an integer, is zero, or is negative other than -10 gets no
                // label. For example, "3" with IsTalkKey null shows L, "3" with IsTalkKey true
                // shows T, and "-10" shows PGM.
                if (int.TryParse(Index, out var keyIndex))
                {
                    if (keyIndex > 0)
                    {
                        // A null IsTalkKey counts as false, so every positive index that is not a
                        // talk key is labelled L.
                        if (IsTalkKey.HasValue && IsTalkKey.Value)
                        {
                            __builder.AddMarkupContent(17, "<span>T</span>");
                        }
                        else
                        {
                            __builder.AddMarkupContent(18, "<span>L</span>");
                        }
                    }
                    else if (keyIndex == -10)
                    {
                        __builder.AddMarkupContent(19, "<span>PGM</span>");
                    }
                }

                __builder.CloseElement();
            }

            __builder.CloseElement();
        }

        public async Task OnDrop(DragEventArgs e)
        {
            // Handled is reported before the type check, so a dropped item that is not a GpoPin is
            // still marked handled but adds nothing.
            dragDropService.Handled();

            if (dragDropService.DraggedItem is GpoPin gpoPin)
            {
                // Index is copied into both Index and Trigger. The nullable listen/talk flags pass
                // through unchanged, and the Id is newly generated by Data.GenerateId.
                var gpoFunction = new GpoFunction()
                {
                    Id = Infinity.Shared.Dtos.Data.GenerateId(),
                    Index = Index,
                    IntercomId = IntercomId,
                    IsAssignedtoListen = IsListenKey,
                    IsAssignedToTalk = IsTalkKey,
                    IsManual = false,
                    Pin = gpoPin.Pin,
                    Port = gpoPin.Port,
                    Node = gpoPin.NodeId,
                    Trigger = Index,
                    SceneId = Scene,
                };

                // The command is keyed by the new function's Id and carries the whole object; no
                // local state is changed here.
                await apiService.SendCommandAsync(ApiCommand.Create().GpoFunction(gpoFunction.Id).Add(gpoFunction));
            }
        }

        /// <summary>
        /// Passes the default value of the parameter type to Dropped, so no item is handed over.
        /// </summary>
        public async Task OnDropCancel()
        {
            await dragDropService.Dropped(default);
        }
    }
}
