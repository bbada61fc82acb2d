/*
 * Backs a scene list that holds the selected item, reports changes to the parent through
 * SelectedItemChanged, and builds the buttons shown for it. OnInitialized creates an optional
 * global Add button and a per-type table of Edit, Select, Delete and Clone buttons, whose enabled
 * state comes from UserService permission checks. Selecting applies the scene through ApiService
 * and closes the top dialog. Deleting asks for confirmation, clears matching references in
 * StateService, sends a remove command, then calls DataService.ProcessGlobalStateChange.
 */
using Infinity.Client.Components.Buttons;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Infinity.Client.ResourceFiles;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Infinity.Client.Services;

namespace Infinity.Client.Components.Scenes
{
    public partial class Scenes
    {
        /// <summary>
        /// Stays null when ShowGlobalButtons is false, because OnInitialized fills it only in that
        /// case.
        /// </summary>
        private List<ContextButton>? globalButtons;
        /// <summary>
        /// Keyed by the selected item's type; marked null! because OnInitialized always assigns it,
        /// and OnInitialized runs before the first render.
        /// </summary>
        private Dictionary<Type, List<ContextButton>> contextButtons = null!;

        [Parameter]
        public Data Database { get; set; } = null!;
        [Parameter]
        public string Class { get; set; } = null!;
        [Parameter]
        public IDataObject? SelectedItem { get; set; } = null!;
        string SearchCriteria { get; set; } = null!;
        [Parameter]
        public bool ShowGlobalButtons { get; set; } = true;
        [Parameter]
        public EventCallback<IDataObject> SelectedItemChanged { get; set; }

        /// <summary>
        /// Sets the local parameter value first, then raises the callback so a parent bound to
        /// SelectedItem receives the new item.
        /// </summary>
        private async Task OnSelectedSceneChanged(IDataObject item)
        {
            SelectedItem = item;

            await SelectedItemChanged.InvokeAsync(SelectedItem);
        }

        /// <summary>
        /// Sends an update command carrying the scene held in StateService, and does nothing when
        /// no scene is selected there.
        /// </summary>
        private async Task UpdateScene()
        {
            if (stateService.SelectedScene is not null)
            {
                await apiService.SendCommandAsync(ApiCommandHelpers.Scene(ApiCommand.Create()).Update(stateService.SelectedScene));
            }
        }

        /// <summary>
        /// A double-click both selects the item and applies it, following the same path as the
        /// Select button.
        /// </summary>
        private async Task ItemDoubleClicked(IDataObject item)
        {
            SelectedItem = item;
            await SelectScene();
        }

        /// <summary>
        /// Only Scene DTOs are applied; any other selected object, or null, leaves both the scene
        /// and the open dialog unchanged.
        /// </summary>
        private async Task SelectScene()
        {
            if (SelectedItem is Infinity.Shared.Dtos.Scene scene)
            {
                await apiService.SetScene(scene);
                dialogService.CloseTopDialog();
            }
        }

        /// <summary>
        /// Opens CloneSceneDialog with the current selection passed as its Scene parameter, and
        /// only when a Scene is selected.
        /// </summary>
        private void CloneScene()
        {
            if (SelectedItem is Infinity.Shared.Dtos.Scene)
            {
                dialogService.ShowDialog(typeof(CloneSceneDialog), "Scene", SelectedItem);
            }
        }

        private void DeleteScene()
        {
            if (SelectedItem is Infinity.Shared.Dtos.Scene selectedScene)
            {
                // Nothing is removed until the user confirms. The scene is captured before the
                // prompt, so the handler still has its Id and Name after SelectedItem is cleared.
                dialogService.ShowAreYouSure($"Delete {selectedScene.Name}?", async () =>
                {
                    // The selection, and any StateService scene with the same Id, are cleared
                    // before the remove command so that no view keeps pointing at the deleted
                    // scene. Scenes are matched by Id, not by reference.
                    SelectedItem = null;
                    if (stateService is not null)
                    {
                        if (stateService.VisualSelectedScene?.Id == selectedScene.Id)
                        {
                            stateService.VisualSelectedScene = null;
                        }
                        if (stateService.SelectedScene?.Id == selectedScene.Id)
                        {
                            stateService.SelectedScene = null;
                        }
                    }

                    await apiService.SendCommandAsync(ApiCommandHelpers.Scene(ApiCommand.Create(), selectedScene.Id).Remove());
                    // Runs after the awaited remove command has been sent.
                    dataService.ProcessGlobalStateChange();
                });
            }
        }

        protected override void OnInitialized()
        {
            if (ShowGlobalButtons)
            {
                // UpdateState checks CanAddScene each time it is invoked, rather than fixing the
                // result when the button is created.
                globalButtons =
                [
                    new ContextButton
                    {
                        Text = localizer[Resource.add],
                        DataId = "scenesAdd",
                        UpdateState = (button, items) => button.IsEnabled = userService.CanAddScene(),
                        Action = (x) =>
                        {
                            dialogService.ShowDialog(typeof(AddSceneDialog));
                        }
                    }
                ];
            }

            // Edit, Delete and Clone are disabled when the selected item's Name is "Live Backup".
            // With no selection the name comparison yields null and passes, so only the permission
            // check applies. Select has no UpdateState.
            contextButtons = new Dictionary<Type, List<ContextButton>>
            {
                {
                    typeof(Infinity.Shared.Dtos.Scene),
                    new List<ContextButton>
                    {
                        new ContextButton
                        {
                           Text = localizer[Resource.edit],
                           DataId = "scenesEdit",
                           UpdateState = (button, item) => button.IsEnabled = userService.CanEditScene() && ((INamed)SelectedItem)?.Name != "Live Backup",
                           Action = (x) => dialogService.ShowDialog(typeof(EditSceneDialog), "SelectedScene", SelectedItem)
                        },
                        new ContextButton
                        {
                            Text = localizer[Resource.select],
                            DataId = "scenesSelect",
                            Action = async (x) => { await SelectScene();}
                        },
                        new ContextButton
                        {
                            Text = localizer[Resource.delete],
                            DataId = "scenesDelete",
                            UpdateState = (button, items) => button.IsEnabled = userService.CanDeleteScene() && ((INamed)SelectedItem)?.Name != "Live Backup",
                            Colour = "dashboard-button-cancel",
                            Action = (x) => DeleteScene()
                        },
                        new ContextButton
                        {
                            Text = "clone",
                            DataId = "scenesClone",
                            UpdateState = (button, items) => button.IsEnabled = userService.CanAddScene() && ((INamed)SelectedItem)?.Name != "Live Backup",
                            Action = (x) => CloneScene()
                        }
                    }
                },
            };
        }

        /// <summary>
        /// The framework injects these properties before OnInitialized runs, so the button lambdas
        /// and handlers can use them.
        /// </summary>
        [Inject] IStringLocalizer<Resource> localizer { get; set; } = null!;
        [Inject] private UserService userService { get; set; } = null!;
        [Inject] private DialogService dialogService { get; set; } = null!;
        [Inject] private ApiService apiService { get; set; } = null!;
        [Inject] private StateService stateService { get; set; } = null!;
        [Inject] private DataService dataService { get; set; } = null!;
    }
}
