/*
 * Dialog for editing one destination: it places EditManualDestinationSettingsDialog inside an
 * update/cancel frame and, on update, sends the edited Data to the server as an update command.
 * Before sending, it asks for confirmation only when the channel lies outside the server's
 * renderer channel range and at least one renderer lists this destination.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Infinity.Client.Components.Dialogs;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Helpers;
using Microsoft.Extensions.Localization;
using Infinity.Client.ResourceFiles;

namespace Infinity.Client.Components.Destinations
{
    public class EditDestinationDialog : ComponentBase
    {
        #region Services/DI
        [Inject]
        DialogService dialogService { get; set; } = default!;
        [Inject]
        DataService dataService { get; set; } = default!;
        [Inject]
        ApiService apiService { get; set; } = default!;
        [Inject]
        IStringLocalizer<Resource> localizer { get; set; } = default!;
        #endregion
        /// <summary>
        /// Handed to the inner settings dialog and then sent whole in the update command, so edits
        /// made there reach the server through this object.
        /// </summary>
        [Parameter]
        public Shared.Dtos.Destination Data { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<UpdateCancelDialog>(0);
            builder.AddComponentParameter(1, "Title", "Edit output");
            // With auto-close off, UpdateDestination closes the dialog itself after the command is
            // sent.
            builder.AddComponentParameter(2, "AutoCloseOnUpdate", false);
            builder.AddComponentParameter(3, "OnAddClick", EventCallback.Factory.Create<Task>(this, OnUpdateClickAsync));
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(5, "div");
                content.AddAttribute(6, "class", "min-w-[600px]");
                content.OpenComponent<EditManualDestinationSettingsDialog>(7);
                content.AddComponentParameter(8, "Data", Data);
                content.CloseComponent();
                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        private async Task OnUpdateClickAsync()
        {
            if (Data != null)
            {
                // Counts renderers that list this destination. With a range of 1-64, channel 70
                // and two such renderers the user must confirm; with none the update is sent
                // straight away.
                int rendererConflicts = dataService.Data.Renderers.Count(x => x.Destinations != null && x.Destinations.Contains(Data.Id));
                if (Data.Channel < dataService.Data.MinRendererChannelNumber || Data.Channel > dataService.Data.MaxRendererChannelNumber)
                {
                    if (rendererConflicts > 0)
                    {
                        dialogService.ShowAreYouSure($"The channel number given {Data.Channel} is outside of the range given in server config {dataService.Data.MinRendererChannelNumber}-{dataService.Data.MaxRendererChannelNumber}", async () => { await UpdateDestination(); });
                        return;
                    }
                }

                await UpdateDestination();
            }
        }

        /// <summary>
        /// Sends the whole Data object as the update, then closes the top dialog.
        /// </summary>
        private async Task UpdateDestination()
        {
            await apiService.SendCommandAsync(ApiCommand.Create().Destination(Data.Id).Update(Data));
            dialogService.CloseTopDialog();
        }
    }
}
