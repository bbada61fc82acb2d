/*
 * Presents a dialog for creating a new group: the user types a name and picks key and text
 * colours, and submitting sends an add command through ApiService. A Group object is created with
 * a fresh id when the component is constructed, and the name input writes straight into it. The
 * two colours sit in separate fields and are copied onto the group only when Add runs. Validity
 * flows from the name input into IsInputFieldValid, which both enables the dialog's add button and
 * gates Add itself, so Enter and the button share one check.
 */
using Infinity.Client.Components.Dialogs;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;

using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Infinity.Client.Components.Groups {
    public class AddGroupDialog : ComponentBase {
        [Inject] private IStringLocalizer<Resource> localizer { get; set; }
        [Inject] private StateService stateService { get; set; }
        [Inject] private DataService dataService { get; set; }
        [Inject] private ApiService apiService { get; set; }
        /// <summary>
        /// Built once per dialog instance, so its Id stays the same across re-renders and is the
        /// same id later stored in StateService and sent in the command.
        /// </summary>
        private Shared.Dtos.Group Group;

        public AddGroupDialog() {
            // IsManual is fixed to true for groups created here; the dialog never shows or changes
            // it.
            Group = new Shared.Dtos.Group {
                Id = Data.GenerateId(),
                IsManual = true
            };
        }

        /// <summary>
        /// Starts false, so the add button is off and Add does nothing until the name input reports
        /// a valid value through IsValidatedChanged.
        /// </summary>
        private bool IsInputFieldValid { get; set; }
        /// <summary>
        /// Colour choices are held here rather than on Group until Add copies them over; if the
        /// user never picks one it stays null, and null is what the group then carries.
        /// </summary>
        private string backgroundColour { get; set; }
        private string foregroundColour { get; set; }

        /// <summary>
        /// Reports a clash when any existing group already has exactly this name; the comparison is
        /// ordinal and case-sensitive, so with a group named "Lights" the name "lights" passes and
        /// "Lights" fails. The message is returned in both cases and matters only when isValid is
        /// false.
        /// </summary>
        private (bool isValid, string errorMessage) ValidateGroupName(string groupName) {
            return (!dataService.Data.Groups.Any(x => x.Name == groupName), "Group name used");
        }

        private async Task Add() {
            // The validity check is needed here, not only on the button, because the Enter key
            // path from KeyBehaviour reaches Add without going through IsButton1Enabled.
            if (Group != null && IsInputFieldValid) {
                Group.BackgroundColour = backgroundColour;
                Group.ForegroundColour = foregroundColour;

                // Recorded before the command is awaited, so the id is already in StateService
                // when the send starts and stays set even if the send throws.
                stateService.CurrentAddItemId = Group.Id;

                // The command is assembled inside out: a new ApiCommand is passed with the id
                // through ApiCommandHelpers.Group, and the result is passed with the whole group
                // through ApiCommandHelpers.Add.
                await apiService.SendCommandAsync(ApiCommandHelpers.Add(ApiCommandHelpers.Group(ApiCommand.Create(), Group.Id), Group));
            }
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
            // KeyBehaviour wraps the whole dialog and gets Add as its OnEnter callback, so
            // pressing Enter submits the same way as the add button.
            __builder.OpenComponent(0, typeof(KeyBehaviour));
            __builder.AddComponentParameter(1, "OnEnter", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, new System.Func<System.Threading.Tasks.Task>(this.Add))));
            __builder.AddAttribute(2, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent(3, typeof(AddCancelDialog));
                // The add button follows IsInputFieldValid on each render, so it turns on or off
                // as the name input reports its state.
                __builder2.AddComponentParameter(4, "IsButton1Enabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(IsInputFieldValid));
                __builder2.AddComponentParameter(5, "OnAddClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Threading.Tasks.Task>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Threading.Tasks.Task>(this, new System.Func<System.Threading.Tasks.Task>(this.Add))));
                __builder2.AddComponentParameter(6, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>($"{localizer[Resource.add]} {localizer[Resource.group]}"));
                __builder2.AddAttribute(7, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenElement(8, "div");
                    __builder3.AddAttribute(9, "class", "flex flex-col gap-1 w-full p-2");
                    __builder3.OpenComponent(10, typeof(Components.InputField));
                    __builder3.AddComponentParameter(11, "Id", "groupName");
                    __builder3.AddComponentParameter(12, "AutoFocus", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                    __builder3.AddComponentParameter(13, "Label", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(localizer[Resource.name]));
                    __builder3.AddComponentParameter(14, "class", "w-full");
                    // Uniqueness is supplied as an extra check alongside the NOT_EMPTY rule below,
                    // so a name must be both non-empty and unused.
                    __builder3.AddComponentParameter(15, "ExtraValidation", (System.Func<string, (bool, string)>)(groupName => ValidateGroupName(groupName)));
                    __builder3.AddComponentParameter(16, "ValidationRules", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.List<(System.String RuleType, System.String Message)>>(new List<(string RuleType, string Message)> { ValidationTemplates.NOT_EMPTY }));
                    __builder3.AddComponentParameter(17, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(Group.Name));
                    // Two-way binding: each change from the input writes into Group.Name, which is
                    // the value Add later sends.
                    __builder3.AddComponentParameter(18, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.String>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Group.Name = __value, Group.Name))));
                    __builder3.AddComponentParameter(19, "IsValidated", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(IsInputFieldValid));
                    // This callback is the only place IsInputFieldValid is set, so the input field
                    // is the sole source of the validity that drives the button and Add.
                    __builder3.AddComponentParameter(20, "IsValidatedChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Boolean>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Boolean>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => IsInputFieldValid = __value, IsInputFieldValid))));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(21, "\n\n            ");
                    __builder3.OpenElement(22, "div");
                    __builder3.AddAttribute(23, "class", "flex flex-row mt-3");
                    __builder3.OpenElement(24, "label");
                    __builder3.AddAttribute(25, "class", "min-w-[180px] text-right pr-4");
                    __builder3.AddAttribute(26, "for", "name");
                    __builder3.AddContent(27, localizer[Resource.keycolour]);
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(28, "\n                ");
                    __builder3.OpenComponent(29, typeof(Components.ColourSelector));
                    __builder3.AddComponentParameter(30, "DataType", "backgroundColour");
                    __builder3.AddComponentParameter(31, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(backgroundColour));
                    // Selections land in backgroundColour, not in Group, until Add copies them;
                    // the ValueExpression below points at the same field.
                    __builder3.AddComponentParameter(32, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.String>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => backgroundColour = __value, backgroundColour))));
                    __builder3.AddComponentParameter(33, "ValueExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.String>>>(() => backgroundColour));
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(34, "\n            ");
                    __builder3.OpenElement(35, "div");
                    __builder3.AddAttribute(36, "class", "flex flex-row");
                    __builder3.OpenElement(37, "label");
                    __builder3.AddAttribute(38, "class", "min-w-[180px] text-right pr-4");
                    __builder3.AddAttribute(39, "for", "name");
                    __builder3.AddContent(40, localizer[Resource.textcolour]);
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(41, "\n                ");
                    __builder3.OpenComponent(42, typeof(Components.ColourSelector));
                    __builder3.AddComponentParameter(43, "DataType", "foregroundColour");
                    __builder3.AddComponentParameter(44, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(foregroundColour));
                    // The text colour selector mirrors the key colour one but is bound to
                    // foregroundColour instead.
                    __builder3.AddComponentParameter(45, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.String>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => foregroundColour = __value, foregroundColour))));
                    __builder3.AddComponentParameter(46, "ValueExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.String>>>(() => foregroundColour));
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }
    }
}
