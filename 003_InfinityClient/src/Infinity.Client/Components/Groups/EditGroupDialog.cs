/*
 * Edits an existing group passed in by the parent: the name and both colours are bound straight
 * onto that Group object, and confirming sends an update command for its id through ApiService.
 * Because the inputs write into the parameter itself, the caller's Group already holds the changed
 * values while the user is typing, before any command goes out. The name input reports validity
 * into IsInputFieldValid, which enables the dialog's confirm button. Nothing renders at all while
 * Group is null.
 */
using Infinity.Client.Components.Dialogs;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;

using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Infinity.Client.Components;

namespace Infinity.Client.Components.Groups {
    public class EditGroupDialog : ComponentBase {
        /// <summary>
        /// Supplied by the parent and changed in place; every field in the dialog reads from and
        /// writes to this instance.
        /// </summary>
        [Parameter] public Shared.Dtos.Group Group { get; set; }
        [Inject] private DataService dataService { get; set; }
        [Inject] private TailwindColourService tailwindColourService { get; set; }
        [Inject] private IStringLocalizer<Resource> localizer { get; set; }
        [Inject] private ApiService apiService { get; set; }

        /// <summary>
        /// Starts false, so the confirm button stays off until the name input first reports a valid
        /// state through IsValidatedChanged.
        /// </summary>
        private bool IsInputFieldValid { get; set; }

        /// <summary>
        /// Skips the group being edited when looking for clashes, so keeping the current name is
        /// allowed. Editing group A named "Hall" and leaving it as "Hall" passes, while typing the
        /// name of another group B fails. The match is exact and case-sensitive.
        /// </summary>
        private (bool isValid, string errorMessage) ValidateGroupName(string groupName) {
            return (!dataService.Data.Groups.Any(x => x.Id != Group.Id && x.Name == groupName), "Group name used");
        }

        /// <summary>
        /// Sends an update whenever Group is set; this method does not look at IsInputFieldValid,
        /// so the only gate on validity is the IsButton1Enabled value handed to the dialog.
        /// </summary>
        private async Task Add() {
            // The command is built from a new ApiCommand, passed with the group id through
            // ApiCommandHelpers.Group and then with the edited group through
            // ApiCommandHelpers.Update.
            if (Group != null)
                await apiService.SendCommandAsync(ApiCommandHelpers.Update(ApiCommandHelpers.Group(ApiCommand.Create(), Group.Id), Group));
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
            // With no Group the component renders nothing, which also keeps the later reads of
            // Group.Name and the colour properties from hitting a null reference.
            if (Group != null) {
                // Unlike the add dialog there is no KeyBehaviour wrapper here, so this component
                // does not wire the Enter key to Add.
                __builder.OpenComponent(0, typeof(UpdateCancelDialog));
                // The confirm button follows IsInputFieldValid on every render.
                __builder.AddComponentParameter(1, "IsButton1Enabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(IsInputFieldValid));
                __builder.AddComponentParameter(2, "OnAddClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Threading.Tasks.Task>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Threading.Tasks.Task>(this, new System.Func<System.Threading.Tasks.Task>(this.Add))));
                __builder.AddComponentParameter(3, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>($"{localizer[Resource.edit]} {localizer[Resource.group]}"));
                __builder.AddAttribute(4, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.OpenElement(5, "div");
                    __builder2.AddAttribute(6, "class", "flex flex-col gap-1 w-full p-2");
                    __builder2.OpenComponent(7, typeof(Components.InputField));
                    __builder2.AddComponentParameter(8, "Id", "groupName");
                    __builder2.AddComponentParameter(9, "AutoFocus", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                    __builder2.AddComponentParameter(10, "Label", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(localizer[Resource.name]));
                    __builder2.AddComponentParameter(11, "class", "w-full");
                    // Uses the same NOT_EMPTY rule as the add dialog, plus a uniqueness check that
                    // ignores this group's own id.
                    __builder2.AddComponentParameter(12, "ExtraValidation", (System.Func<string, (bool, string)>)(groupName => ValidateGroupName(groupName)));
                    __builder2.AddComponentParameter(13, "ValidationRules", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.List<(System.String RuleType, System.String Message)>>(new List<(string RuleType, string Message)> { ValidationTemplates.NOT_EMPTY }));
                    __builder2.AddComponentParameter(14, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(Group.Name));
                    // Two-way binding writes each change straight into Group.Name on the parameter
                    // object, so the parent's group has the new name before the update is sent.
                    __builder2.AddComponentParameter(15, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.String>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Group.Name = __value, Group.Name))));
                    __builder2.AddComponentParameter(16, "IsValidated", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(IsInputFieldValid));
                    // This is the only place IsInputFieldValid is set.
                    __builder2.AddComponentParameter(17, "IsValidatedChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Boolean>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Boolean>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => IsInputFieldValid = __value, IsInputFieldValid))));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(18, "\n\n            ");
                    __builder2.OpenElement(19, "div");
                    __builder2.AddAttribute(20, "class", "flex flex-row mt-3");
                    __builder2.OpenElement(21, "label");
                    __builder2.AddAttribute(22, "class", "min-w-[180px] text-right pr-4");
                    __builder2.AddAttribute(23, "for", "name");
                    __builder2.AddContent(24, localizer[Resource.keycolour]);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(25, "\n                ");
                    __builder2.OpenComponent(26, typeof(Components.ColourSelector));
                    __builder2.AddComponentParameter(27, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(Group.BackgroundColour));
                    // The colour selectors bind directly to Group.BackgroundColour and
                    // Group.ForegroundColour, so a pick changes the group at once; unlike the add
                    // dialog, no DataType parameter is passed here.
                    __builder2.AddComponentParameter(28, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.String>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Group.BackgroundColour = __value, Group.BackgroundColour))));
                    __builder2.AddComponentParameter(29, "ValueExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.String>>>(() => Group.BackgroundColour));
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(30, "\n            ");
                    __builder2.OpenElement(31, "div");
                    __builder2.AddAttribute(32, "class", "flex flex-row");
                    __builder2.OpenElement(33, "label");
                    __builder2.AddAttribute(34, "class", "min-w-[180px] text-right pr-4");
                    __builder2.AddAttribute(35, "for", "name");
                    __builder2.AddContent(36, localizer[Resource.textcolour]);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(37, "\n                ");
                    __builder2.OpenComponent(38, typeof(Components.ColourSelector));
                    __builder2.AddComponentParameter(39, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(Group.ForegroundColour));
                    // The text colour selector is bound the same way, to Group.ForegroundColour.
                    __builder2.AddComponentParameter(40, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.String>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Group.ForegroundColour = __value, Group.ForegroundColour))));
                    __builder2.AddComponentParameter(41, "ValueExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.String>>>(() => Group.ForegroundColour));
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }));
                __builder.CloseComponent();
            }
        }
    }
}
