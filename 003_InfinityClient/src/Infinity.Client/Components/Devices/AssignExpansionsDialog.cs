/*
 * Wraps AssignedExpansionsDialog in an outer drop target. An expansion panel dropped here, outside
 * the two inner zones, is released from the intercom. The inner zones stop propagation of their
 * drop events, so a drop on one of them does not also reach this handler.
 */
using Infinity.Shared;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Infinity.Client.Components.Devices
{
    public class AssignExpansionsDialog : ComponentBase
    {
        [Inject]
        private DragDropService dragDropService { get; set; }
        [Inject]
        private ApiService apiService { get; set; }
        [Inject]
        private DataService dataService { get; set; }
        [Inject]
        private IStringLocalizer<Resource> localizer { get; set; }

        [Parameter]
        public Infinity.Shared.Dtos.Intercom Data { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Data == null)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex flex-row");
            builder.AddAttribute(2, "dropzone", "allow");
            // The inline preventDefault on dragover is what lets the browser accept a drop on this
            // element at all.
            builder.AddAttribute(3, "ondragover", "event.preventDefault();");
            builder.AddAttribute(4, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, RemoveExpansion));
            builder.AddMarkupContent(5, "<div></div>");
            builder.OpenElement(6, "div");
            builder.OpenComponent<AssignedExpansionsDialog>(7);
            builder.AddComponentParameter(8, "Data", Data);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Reads the item currently tracked by dragDropService. Only an ExpansionPanel with a
        /// non-empty Id is released, and only when an intercom is bound; any other dragged item is
        /// ignored.
        /// </summary>
        private async Task RemoveExpansion()
        {
            if (dragDropService.DraggedItem != null)
            {
                if (dragDropService.DraggedItem is Infinity.Shared.Dtos.ExpansionPanel ExpansionPanel)
                {
                    if (Data != null)
                    {
                        if (!string.IsNullOrEmpty(ExpansionPanel.Id))
                        {
                            await apiService.SendCommandAsync(ApiCommandHelpers.Intercom(ApiCommand.Create(), Data.Id).Release("ExpansionPanel", ExpansionPanel.Id));
                        }
                    }
                }
            }
        }
    }
}
