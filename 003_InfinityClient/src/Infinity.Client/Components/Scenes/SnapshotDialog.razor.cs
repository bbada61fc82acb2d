/*
 * Backs a snapshot dialog that either snapshots an existing scene or creates a new one under a
 * typed name. Picking a scene clears the typed name, and choosing "new" clears the selected scene,
 * so SelectSceneClick acts on only one of them. Like the selection dialog, it re-renders on
 * DataService StateChange until it is disposed.
 */
using Infinity.Client.Components.Dialogs;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Infinity.Client.Components.Scenes
{
    public partial class SnapshotDialog : ComponentBase, IDisposable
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
        public string SceneName { get; set; } = null!;

        protected override void OnInitialized()
        {
            dataService.StateChange += StateHasChanged;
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

        private void NewSceneSelected()
        {
            // With SelectedScene null, SelectSceneClick takes the new-name branch.
            SelectedScene = null;
        }

        private void SelectedSceneChanged(IDataObject dataObject)
        {
            SelectedScene = dataObject;
            // Clearing the name stops a previously typed name from lingering once an existing
            // scene is picked. The explicit StateHasChanged refreshes the dialog straight away.
            SceneName = null!;
            StateHasChanged();
        }

        private async Task SelectSceneClick()
        {
            // An existing scene keeps its own Id and Name in the snapshot command.
            // RemoveAllSceneData is called on the shared data before that command is sent.
            if (SelectedScene is Shared.Dtos.Scene scene)
            {
                ApiService.RemoveAllSceneData(dataService.Data);

                await apiService.SendCommandAsync(ApiCommandHelpers.Scene(ApiCommand.Create(), scene.Id).Add().AddParameters("SNAPSHOT", true, "Name", scene.Name));
            }
            else
            {
                // An empty or null name sends nothing and shows no message.
                if (!string.IsNullOrEmpty(SceneName))
                {
                    // Names are compared lower-cased and trimmed, so " Main " collides with an
                    // existing "main". In that case the already-exists dialog is shown instead of
                    // sending the command.
                    if (dataService.Data.Scenes.FirstOrDefault(x => x?.Name?.ToLower().Trim() == SceneName.ToLower().Trim()) is not null)
                    {
                        dialogService.ShowDialog(typeof(OkOnlyDialog), new() { ["Message"] = $"A scene with the name {SceneName} already exists." });
                    }
                    else
                    {
                        // A new scene gets a freshly generated Id, and the typed name is sent as
                        // is, without trimming.
                        var id = Data.GenerateId();

                        await apiService.SendCommandAsync(ApiCommandHelpers.Scene(ApiCommand.Create(), id).Add().AddParameters("SNAPSHOT", true, "Name", SceneName));
                    }
                }
            }
        }
    }
}
