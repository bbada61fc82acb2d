/*
 * Backs a dialog that adds a destination. At first initialization it replaces any Data passed in
 * with a new destination record that has a freshly generated id and is enabled, manual and not
 * temporary. Clicking add stores that id as the current add item in the shared state service. It
 * then sends a create command, built from the id and carrying the record, through the API service.
 */
using Infinity.Client.Components.Dialogs;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using System;
using System.IO;
using System.Net.Http.Json;
using System.Text.Json;

namespace Infinity.Client.Components.Destinations
{
    public partial class AddDestinationDialog : ComponentBase
    {
        [Inject] private StateService stateService { get; set; } = default!;
        [Inject] private DataService dataService { get; set; } = default!;
        [Inject] private ApiService apiService { get; set; } = default!;
        [Inject] private IStringLocalizer<Resource> localizer { get; set; } = default!;

        [Parameter] 
        public Shared.Dtos.Destination? Data { get; set; }

        [Parameter]
        public IDataObject? SelectedSapSource { get; set; }

        protected override void OnInitialized()
        {
            // Whatever Data the parent supplied is overwritten here, so the dialog always starts
            // from a new record rather than editing the one passed in.
            Data = new Shared.Dtos.Destination()
            {
                Id = Infinity.Shared.Dtos.Data.GenerateId(),
                Enabled = true,
                IsManual = true,
                IsTemp = false
            };
            base.OnInitialized();
        }
        private void OnCancelClick()
        {
        }

        private async Task OnAddClickAsync()
        {
            if (Data != null)
            {
                // The id is stored before the await, so shared state already names the new item
                // while the create command is in flight.
                stateService.CurrentAddItemId = Data.Id;
                await apiService.SendCommandAsync(ApiCommandHelpers.Add(ApiCommandHelpers.Destination(ApiCommand.Create(), Data.Id), Data));
            }
        }
    }
}
