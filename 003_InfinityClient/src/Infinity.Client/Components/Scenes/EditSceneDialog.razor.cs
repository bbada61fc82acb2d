/*
 * Renders an UpdateCancelDialog holding one name InputField bound directly to the selected scene's
 * Name. When the dialog's add callback fires, Update sends an update command carrying the scene's
 * id and the scene object through the API service. Both rendering and Update first check that
 * SelectedScene is a Scene DTO, so any other value produces an empty dialog area and sends
 * nothing.
 */
using Infinity.Client.Components.Dialogs;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Infinity.Client.Components.Scenes
{
    /// <summary>
    /// Control for editing a scene dialog.
    /// </summary>
    public class EditSceneDialog : ComponentBase
    {
        /// <summary>
        /// The dialog service.
        /// </summary>
        [Inject]
        private DialogService dialogService { get; set; }

        /// <summary>
        /// The localizer.
        /// </summary>
        [Inject]
        private IStringLocalizer<Resource> localizer { get; set; }

        /// <summary>
        /// The API service.
        /// </summary>
        [Inject]
        private ApiService apiService { get; set; }

        [Inject]
        private StateService stateService { get; set; }

        /// <summary>
        /// The scene to edit.
        /// </summary>
        [Parameter]
        public IDataObject SelectedScene { get; set; }

        /// <summary>
        /// Builds the dialog with the name input for the selected scene.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // When SelectedScene is null or some other IDataObject, nothing at all is rendered.
            if (SelectedScene is Infinity.Shared.Dtos.Scene selectedScene)
            {
                builder.OpenComponent<UpdateCancelDialog>(0);
                // The dialog's OnAddClick parameter is wired to Update, so its confirm button is
                // what sends the change.
                builder.AddComponentParameter(1, "OnAddClick", EventCallback.Factory.Create<Task>(this, Update));
                builder.AddComponentParameter(2, "Title", $"{localizer[Resource.editscene]}");
                builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(4, "div");
                    content.AddAttribute(5, "class", "flex flex-col gap-1 w-full p-2");
                    content.OpenElement(6, "div");
                    content.AddAttribute(7, "class", "flex flex-row");
                    content.OpenComponent<InputField>(8);
                    content.AddComponentParameter(9, "AutoFocus", true);
                    content.AddComponentParameter(10, "Label", localizer[Resource.name].Value);
                    content.AddComponentParameter(11, "class", "w-full");
                    // Only the not-empty template is applied here, and no ExtraValidation delegate
                    // is passed to the field.
                    content.AddComponentParameter(12, "ValidationRules", new List<(string, string)>() { ValidationTemplates.NOT_EMPTY });
                    content.AddComponentParameter(13, "Value", selectedScene.Name);
                    // Typing writes straight into selectedScene.Name. Update then sends whatever
                    // name the field last reported, without copying it anywhere first.
                    content.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<string>(this, value => selectedScene.Name = value));
                    content.CloseComponent();
                    content.CloseElement();
                    content.CloseElement();
                }));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Called when initialized.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
        }



        /// <summary>
        /// Updates the scene.
        /// </summary>
        private async Task Update()
        {
            // This repeats the type check from BuildRenderTree, so a non-Scene selection sends no
            // command.
            if (SelectedScene is Infinity.Shared.Dtos.Scene scene)
            {
                // The command is built in three steps: create it, tag it with the scene id through
                // the Scene helper, then wrap it as an update whose payload is the scene. The send
                // is awaited, so the callback finishes only after the send completes.
                await apiService.SendCommandAsync(ApiCommandHelpers.Update(ApiCommandHelpers.Scene(ApiCommand.Create(), scene.Id), scene));
            }
        }
    }
}
