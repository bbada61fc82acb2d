/*
 * Wraps the manual source settings form in an update/cancel dialog titled "Update input" and sends
 * the edited source to the server when the update button is pressed. Data is a reference type
 * handed to EditManualSourceSettingsDialog, which writes the user's edits into that same instance,
 * so by the time OnAddClickAsync runs, Data already holds the changes.
 */
using Infinity.Client.Components.Dialogs;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;
using ResourceFiles = Infinity.Client.ResourceFiles;

namespace Infinity.Client.Components.Sources
{
    public class EditSourceDialog : ComponentBase
    {
        [Inject] private DataService dataService { get; set; }

        [Inject] private ApiService apiService { get; set; }
        
        [Inject] private IStringLocalizer<ResourceFiles.Resource> localizer { get; set; }

        [Parameter] public Infinity.Shared.Dtos.Source Data { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<UpdateCancelDialog>(0);
            builder.AddComponentParameter(1, "Title", "Update input");
            builder.AddComponentParameter(2, "OnCancelClick", EventCallback.Factory.Create<Task>(this, OnCancelClick));
            builder.AddComponentParameter(3, "OnAddClick", EventCallback.Factory.Create<Task>(this, OnAddClickAsync));
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.OpenElement(5, "div");
                childBuilder.AddAttribute(6, "class", "min-w-[600px]");
                childBuilder.OpenComponent<EditManualSourceSettingsDialog>(7);
                childBuilder.AddComponentParameter(8, "Data", Data);
                childBuilder.CloseComponent();
                childBuilder.CloseElement();
            }));
            builder.CloseComponent();
        }

        private void OnCancelClick()
        {
        }

        private async Task OnAddClickAsync()
        {
            // Without Data nothing is sent; otherwise the command addresses the source by its Id
            // and carries the whole edited DTO as the update.
            if (Data != null)
            {
                await apiService.SendCommandAsync(ApiCommand.Create()
                    .Source(Data.Id)
                    .Update(Data));
            }
        }
    }
}
