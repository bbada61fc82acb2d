/*
 * Backs a dialog for picking a scene. It keeps the chosen item in SelectedScene and, when the user
 * confirms, applies it through ApiService if it is a Scene DTO. While the dialog is alive it
 * re-renders on each DataService StateChange, and it unsubscribes in Dispose.
 */
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Infinity.Client.Components.Dialogs;

namespace Infinity.Client.Components.Scenes
{
    public partial class SelectSceneDialog : ComponentBase, IDisposable
    {
        [Inject] IStringLocalizer<Resource> localizer { get; set; } = null!;
        [Inject] private DialogService dialogService { get; set; } = null!;
        [Inject] private ApiService apiService { get; set; } = null!;
        [Inject] private StateService stateService { get; set; } = null!;
        [Inject] private DataService dataService { get; set; } = null!;
        [Parameter]
        public Data Database { get; set; } = new();

        [Parameter]
        public IDataObject? SelectedScene { get; set; } = null;

        [Parameter]
        public IDataObject? SelectedActiveScene { get; set; } = null;

        protected override void OnInitialized()
        {
            // The handler must be removed in Dispose; otherwise the service would keep calling
            // StateHasChanged on a disposed component.
            dataService.StateChange += StateHasChanged;
            // Requests one extra render about 100 ms after initialisation, outside the normal
            // render cycle.
            Task.Factory.StartNew(async () =>
            {
                await Task.Delay(100);
                StateHasChanged();
            });
        }

        void IDisposable.Dispose()
        {
            dataService.StateChange -= StateHasChanged;
        }

        private void SelectedSceneChanged(IDataObject dataObject)
        {
            SelectedScene = dataObject;
        }

        private async Task SelectSceneClick()
        {
            // A non-Scene selection, including null, does nothing. The dialog is not closed here.
            if (SelectedScene is Shared.Dtos.Scene scene)
            {
                await apiService.SetScene(scene);
            }
        }
    }
}
