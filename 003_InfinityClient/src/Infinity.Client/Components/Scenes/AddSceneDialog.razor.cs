using Infinity.Client.Components.Dialogs;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Infinity.Client.Components.Scenes
{
    /// <summary>
    /// Control for adding a scene dialog.
    /// </summary>
    public class AddSceneDialog : ComponentBase
    {
        /// <summary>
        /// The localizer.
        /// </summary>
        [Inject]
        private IStringLocalizer<Resource> localizer { get; set; }

        /// <summary>
        /// The data service.
        /// </summary>
        [Inject]
        private DataService dataService { get; set; }

        /// <summary>
        /// The API service.
        /// </summary>
        [Inject]
        private ApiService apiService { get; set; }

        /// <summary>
        /// The new scene.
        /// </summary>
        Infinity.Shared.Dtos.Scene scene = new Infinity.Shared.Dtos.Scene() { Id = Data.GenerateId(), IsManual = true };

        /// <summary>
        /// Gets or sets a value indicating whether the input field is valid.
        /// </summary>
        private bool IsInputFieldValid { get; set; }

        /// <summary>
        /// Builds the dialog with the scene name input.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AddCancelDialog>(0);
            builder.AddComponentParameter(1, "OnAddClick", EventCallback.Factory.Create<Task>(this, Add));
            builder.AddComponentParameter(2, "AutoCloseOnUpdate", false);
            builder.AddComponentParameter(3, "Title", $"{localizer[Resource.add]} {localizer[Resource.scene]}");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(5, "div");
                content.AddAttribute(6, "class", "flex flex-col gap-1 w-full p-2");
                content.OpenElement(7, "div");
                content.AddAttribute(8, "class", "flex flex-row");
                content.OpenComponent<InputField>(9);
                content.AddComponentParameter(10, "Id", "groupName");
                content.AddComponentParameter(11, "AutoFocus", true);
                content.AddComponentParameter(12, "Label", localizer[Resource.name].Value);
                content.AddComponentParameter(13, "class", "w-full");
                content.AddComponentParameter(14, "ExtraValidation", (Func<string, (bool, string)>)ValidateSceneName);
                content.AddComponentParameter(15, "ValidationRules", new List<(string, string)>() { ValidationTemplates.NOT_EMPTY });
                content.AddComponentParameter(16, "Value", scene.Name);
                content.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<string>(this, value => scene.Name = value));
                content.AddComponentParameter(18, "IsValidated", IsInputFieldValid);
                content.AddComponentParameter(19, "IsValidatedChanged", EventCallback.Factory.Create<bool>(this, value => IsInputFieldValid = value));
                content.CloseComponent();
                content.CloseElement();
                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Validates the name of the scene.
        /// </summary>
        /// <param name="sceneName">Name of the scene.</param>
        /// <returns>`True` if the name is valid, `False` and a `string` containing a message if it is not.</returns>
        private (bool, string) ValidateSceneName(string sceneName)
        {
            return (!dataService.Data.Scenes.Any(x => x.Name == sceneName), "Scene name used");
        }

        private void Add()
        {
            if (!IsInputFieldValid)
            {
                return;
            }

            Task.Run(async () => 
            {
                await apiService.SendCommandAsync(ApiCommandHelpers.Add(ApiCommandHelpers.Scene(ApiCommand.Create(), scene.Id), scene));
            });
        }
    }
}
