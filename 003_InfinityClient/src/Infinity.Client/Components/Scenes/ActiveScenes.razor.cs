/*
 * Shows the scenes the server reports as active and lets the user unset the selected one.
 * OnInitializedAsync subscribes to the state service's unset-completed event, builds the per-type
 * context buttons and loads the list through PopulateItems. Each time the event fires, the list is
 * reloaded, and Dispose removes the subscription. Picking a scene stores it and raises
 * SelectedItemChanged. The UNSET button sends an UNSETSCENE system command for that scene, then
 * returns the app to the System tab with no scene selected.
 */
using Infinity.Client.Components.Buttons;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Infinity.Client.Components.Scenes
{
    public partial class ActiveScenes : IDisposable
    {
        [Inject]
        private IStringLocalizer<Resource> localizer { get; set; }

        [Inject]
        private DialogService dialogService { get; set; }

        [Inject]
        private ApiService apiService { get; set; }

        [Inject]
        private StateService stateService { get; set; }

        [Inject]
        private DataService dataService { get; set; }

        [Parameter]
        public bool ShowGlobalButtons { get; set; } = true;

        /// <summary>
        /// Maps an item type to its context buttons. Only Scene has an entry.
        /// </summary>
        Dictionary<Type, List<ContextButton>> contextButtons;

        [Parameter]
        public Infinity.Shared.Dtos.Data Database { get; set; }

        [Parameter]
        public string Class { get; set; }

        [Parameter]
        public IDataObject SelectedItem { get; set; }

        /// <summary>
        /// PopulateItems fills this list in place, clearing and refilling the same instance on
        /// every reload.
        /// </summary>
        List<IDataObject> items = new();

        private string SearchCriteria { get; set; }

        [Parameter]
        public EventCallback<IDataObject> SelectedItemChanged { get; set; }

        private void UnsetSceneComplete()
        {
            // The event handler must return void, so the reload starts on a separate task and is
            // not awaited.
            Task.Run(async () =>
            {
                await PopulateItems();
            });
        }

        public void Dispose()
        {
            // This must match the += in OnInitializedAsync. Without it, the state service keeps a
            // reference to this component and reloads it after disposal.
            stateService.UnsetSceneCompleted -= UnsetSceneComplete;
        }

        protected override async Task OnInitializedAsync()
        {
            stateService.UnsetSceneCompleted += UnsetSceneComplete;

            // The UNSET action ignores its argument x and works on SelectedItem, so it needs a
            // scene to be selected first.
            contextButtons = new Dictionary<Type, List<ContextButton>>
            {
                {
                    typeof(Infinity.Shared.Dtos.Scene), new List<ContextButton>()
                    {
                        new ContextButton { Text = "UNSET", DataId = "scenesUndo", Action = async (x) => { await UnsetScene(); } },
                    }
                },
            };

            await PopulateItems();
        }

        private async Task OnSelectedSceneChanged(IDataObject item)
        {
            // The local value is set before the callback so that the parent and this component
            // agree on the selection.
            SelectedItem = item;
            await SelectedItemChanged.InvokeAsync(SelectedItem);
        }

        private async Task PopulateItems()
        {
            // Clearing first stops repeated reloads from adding the same scenes twice. If
            // GetActiveScenes throws, the list stays empty.
            items.Clear();

            var scenes = await apiService.GetActiveScenes();
            foreach (var scene in scenes)
            {
                items.Add(scene);
            }

            // A re-render is requested here because this method also runs from the event handler,
            // outside the normal lifecycle.
            StateHasChanged();
        }

        private List<Infinity.Shared.Dtos.Scene> GetScenes(List<string> ids)
        {
            return dataService.Data.Scenes.Where(x => ids.Contains(x.Id)).ToList();
        }

        private async Task UpdateScene()
        {
            if (stateService.SelectedScene != null)
            {
                await apiService.SendCommandAsync(ApiCommandHelpers.Update(ApiCommandHelpers.Scene(ApiCommand.Create()), stateService.SelectedScene));
            }
        }

        private void LiveClicked()
        {
            // The selected scene is cleared before listeners are notified, so StateChanged and
            // ProcessGlobalStateChange see the live view rather than the scene.
            stateService.SelectedScene = null;
            stateService.CurrentApplicationTab = ApplicationTabs.System;
            stateService.StateChanged();
            dataService.ProcessGlobalStateChange();
        }

        /// <summary>
        /// Unsets the selected scene and returns to the live view
        /// </summary>
        protected async Task UnsetScene()
        {
            // With no selection, nothing is sent and the view stays as it is.
            if (SelectedItem != null)
            {
                // Example: selecting a scene with Id "s1" sends a System command named UNSETSCENE
                // with parameter SCENE = "s1".
                await apiService.SendCommandAsync(ApiCommandHelpers.AddParameter(ApiCommandHelpers.System(ApiCommand.Create(), "UNSETSCENE"), "SCENE", SelectedItem.Id));

                LiveClicked();
                StateHasChanged();
            }
        }
    }
}
