/*
 * Renders every dialog held by DialogService as its own full-screen blurred overlay. Each overlay
 * hosts a DynamicComponent built from the dialog's type and parameter dictionary. A click on the
 * backdrop closes the top dialog, but only when the mouse press also started on the backdrop. The
 * shared wasClickInitiatedHere flag carries that fact from the mousedown handlers to the click
 * handler.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Infinity.Client.Services;
using Infinity.Shared.Dtos;

namespace Infinity.Client.Components.Dialogs
{
    public class DialogViewer : ComponentBase
    {
        [Inject]
        private DialogService dialogService { get; set; }

        [Parameter]
        public Data Database { get; set; }

        /// <summary>
        /// Set by a backdrop mousedown and cleared by an inner mousedown and after every backdrop
        /// click. One flag serves all overlays in the loop.
        /// </summary>
        private bool wasClickInitiatedHere = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (dialogService.Dialogs != null && dialogService.Dialogs.Any())
            {
                // Each entry is a pair: Item1 is the component Type, and Item2 is cast to
                // IDictionary<string, object> for DynamicComponent's Parameters. Later entries are
                // emitted later in the document, so they sit above earlier ones.
                foreach (var c in dialogService.Dialogs)
                {
                    builder.OpenElement(0, "div");
                    builder.AddAttribute(1, "id", "dialogDiv");
                    builder.AddAttribute(2, "class", "absolute inset-0 z-99 content-center w-screen h-screen grid place-items-center backdrop-blur-xs");
                    builder.AddAttribute(3, "style", "visibility:" + (dialogService != null && dialogService.Dialogs != null && dialogService.Dialogs.Any() ? "visible" : "hidden"));
                    builder.AddEventPreventDefaultAttribute(4, "onclick", true);
                    builder.AddEventPreventDefaultAttribute(5, "oncontextmenu", true);
                    builder.AddAttribute(6, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, HandleDialogBackgroundOnMouseDown));
                    builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleDialogBackgroundLeftClick));

                    builder.OpenElement(8, "div");
                    // Stopping mousedown propagation at the inner wrapper keeps the backdrop
                    // handler from setting the flag when the press lands on the dialog itself.
                    builder.AddEventStopPropagationAttribute(9, "onmousedown", true);
                    builder.AddAttribute(10, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, HandleInnerDialogBackgroundOnMouseDown));

                    builder.OpenElement(11, "div");
                    builder.AddAttribute(12, "class", "align-center drop-shadow-md bg-dashboard-background text-white border-2 border-dashboard-item rounded-md");
                    builder.OpenComponent<DynamicComponent>(13);
                    builder.AddComponentParameter(14, "Type", c.Item1);
                    builder.AddComponentParameter(15, "Parameters", (IDictionary<string, object>)c.Item2);
                    builder.CloseComponent();
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
        }

        private void HandleInnerDialogBackgroundOnMouseDown()
        {
            wasClickInitiatedHere = false;
        }

        private void HandleDialogBackgroundOnMouseDown()
        {
            wasClickInitiatedHere = true;
        }

        /// <summary>
        /// Example: press inside the dialog, drag out and release on the backdrop. The browser
        /// fires click on the shared backdrop element, but the inner mousedown left the flag false,
        /// so nothing closes.
        /// </summary>
        private void HandleDialogBackgroundLeftClick()
        {
            if (wasClickInitiatedHere)
            {
                dialogService.CloseTopDialog();
            }

            wasClickInitiatedHere = false;
        }
    }
}
