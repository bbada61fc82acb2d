/*
 * Drives the scene controls in the application bar. Each click handler reads the scene choice held
 * in the shared state service, acts through the API, dialog or data service, and then raises a
 * state change so subscribers re-render. Set and Snapshot both end by reusing LiveClicked to leave
 * scene mode. The component re-renders on shared state changes by subscribing in OnInitialized and
 * unsubscribing in Dispose.
 */
using Microsoft.AspNetCore.Components;

using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Client.Components.Scenes;

using Infinity.Shared;
using Infinity.Shared.Dtos;

using Infinity.Client.Components.Buttons;
using Infinity.Shared.Helpers;

namespace Infinity.Client.Components.ApplicationBar
{
    public partial class SceneSelection : ComponentBase, IDisposable
    {
        [Parameter]
        public Data Database { get; set; }

        /// <summary>
        /// Enters scene mode only when a scene is highlighted and none is active yet; in every
        /// other case it opens the browse dialog. Either way the tab goes back to System and the
        /// party line, group and IFB selections are cleared, so no selection from the previous mode
        /// carries over.
        /// </summary>
        private async Task SceneSelectClicked()
        {
            if (stateService.VisualSelectedScene is Shared.Dtos.Scene scene && stateService.SelectedScene == null)
            {
                // A scene has been selected so we can go into scene mode
                await apiService.SetScene(scene);
            }
            else
            {
                SceneBrowseClicked();
            }

            stateService.CurrentApplicationTab = ApplicationTabs.System;
            stateService.SelectedPartyLine = null;
            stateService.SelectedGroup = null;
            stateService.SelectedIfb = null;

            stateService.StateChanged();
        }

        private void LiveClicked()
        {
            // A null SelectedScene is what marks the live system. The global data state change is
            // processed after the UI notification.
            stateService.SelectedScene = null;
            stateService.CurrentApplicationTab = ApplicationTabs.System;

            stateService.StateChanged();
            dataService.ProcessGlobalStateChange();
        }

        private void SetClicked()
        {
            Action yesAction = async () =>
            {
                // The SCENE parameter is the highlighted scene's id, or null when nothing is
                // highlighted. The component returns to live only after this command has been
                // awaited.
                await apiService.SendCommandAsync(ApiCommandHelpers.System(ApiCommand.Create(), "SETSCENE").AddParameter("SCENE", stateService.VisualSelectedScene?.Id));

                LiveClicked();
            };

            var noAction = () => { };

            dialogService.ShowAreYouSure("Scene set will overwrite the live system. Are you sure you want to continue?", yesAction, noAction);
        }

        private void SnapshotClicked()
        {
            dialogService.ShowDialog(typeof(SnapshotDialog));
            LiveClicked();
        }

        void IDisposable.Dispose()
        {
            // Removing the handler stops the shared service from calling StateHasChanged on this
            // component once it is gone.
            stateService.StateChange -= StateHasChanged;
        }

        protected override void OnInitialized()
        {
            stateService.StateChange += StateHasChanged;
        }

        private void SceneBrowseClicked()
        {
            dialogService.ShowDialog(typeof(SelectSceneDialog));
        }

        [Inject] private UserService userService { get; set; }
        [Inject] private ApiService apiService { get; set; }
        [Inject] private DialogService dialogService { get; set; }
        [Inject] private Microsoft.Extensions.Localization.IStringLocalizer<Resource> localizer { get; set; }
        [Inject] private StateService stateService { get; set; }
        [Inject] private DataService dataService { get; set; }
    }
}
