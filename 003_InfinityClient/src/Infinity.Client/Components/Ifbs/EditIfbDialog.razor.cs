/*
 * Renders an edit dialog for one Ifb object, letting the user change its name, four dim levels and
 * two colours, then send the result to the server. Each child control writes straight back into
 * the Ifb instance passed in as a parameter, so edits change that shared object before anything is
 * sent. The name field's validity is tracked in IsInputFieldValid, which in turn enables or
 * disables the dialog's confirm button. When that button is pressed, Add sends an update command
 * built from the edited object through ApiService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Infinity.Client.Components.Dialogs;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Infinity.Client.Components.Ifbs
{
    public class EditIfbDialog : ComponentBase
    {
        [Parameter]
        public Infinity.Shared.Dtos.Ifb? Ifb { get; set; }

        [Inject]
        private DataService dataService { get; set; }

        [Inject]
        private TailwindColourService tailwindColourService { get; set; }

        [Inject]
        private IStringLocalizer<Resource> localizer { get; set; }

        [Inject]
        private ApiService apiService { get; set; }


        /// <summary>
        /// Starts false, so the confirm button stays disabled until the InputField reports, through
        /// IsValidatedChanged, that the name passes validation.
        /// </summary>
        private bool IsInputFieldValid { get; set; }


        protected override void OnInitialized()
        {
            base.OnInitialized();
        }

        /// <summary>
        /// Renders nothing while Ifb is null. The sequence numbers are fixed literals that Blazor
        /// uses to diff frames between renders, so they must stay unique and unchanged when markup
        /// is inserted or moved.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Ifb == null)
            {
                return;
            }

            builder.OpenComponent<UpdateCancelDialog>(0);
            builder.AddComponentParameter(1, "IsButton1Enabled", IsInputFieldValid);
            // The callback is bound to this component, so Blazor re-renders it after Add
            // completes.
            builder.AddComponentParameter(2, "OnAddClick", EventCallback.Factory.Create<Task>(this, Add));
            builder.AddComponentParameter(3, "Title", $"{localizer[Resource.edit]} {localizer[Resource.ifb]}");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(5, "div");
                content.AddAttribute(6, "class", "flex flex-col gap-1 w-full p-2");

                content.OpenComponent<InputField>(7);
                content.AddComponentParameter(8, "AutoFocus", true);
                content.AddComponentParameter(9, "Label", (string)localizer[Resource.name]);
                content.AddComponentParameter(10, "class", "w-full");
                // Runs alongside the NOT_EMPTY template rule and rejects names already used by
                // another Ifb.
                content.AddComponentParameter(11, "ExtraValidation", new Func<string, (bool, string)>(ValidateGroupName));
                content.AddComponentParameter(12, "ValidationRules", new List<(string, string)> { ValidationTemplates.NOT_EMPTY });
                content.AddComponentParameter(13, "Value", Ifb.Name);
                // Assigns each keystroke's value to the shared Ifb object; the callback's receiver
                // is this component, so the dialog re-renders and the button state can follow.
                content.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Ifb.Name = value));
                content.AddComponentParameter(15, "IsValidated", IsInputFieldValid);
                // Two-way binding of validity: the InputField pushes its result here, and the next
                // render forwards it to IsButton1Enabled.
                content.AddComponentParameter(16, "IsValidatedChanged", EventCallback.Factory.Create<bool>(this, value => IsInputFieldValid = value));
                content.CloseComponent();
                content.AddMarkupContent(17, "\n\n            ");

                content.OpenElement(18, "div");
                content.AddAttribute(19, "class", "flex flex-row mt-3");
                content.AddMarkupContent(20, "<label class=\"min-w-[180px] text-right pr-4\" for=\"name\">Dim level 1</label>\n                ");
                content.OpenComponent<DimLevel>(21);
                // Each DimLevel is bound to a nullable int, so clearing a level stores null rather
                // than zero.
                content.AddComponentParameter(22, "Value", Ifb.Proirity1Dim);
                content.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => Ifb.Proirity1Dim = value));
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(24, "\n            ");

                content.OpenElement(25, "div");
                content.AddAttribute(26, "class", "flex flex-row");
                content.AddMarkupContent(27, "<label class=\"min-w-[180px] text-right pr-4\" for=\"name\">Dim level 2</label>\n                ");
                content.OpenComponent<DimLevel>(28);
                content.AddComponentParameter(29, "Value", Ifb.Proirity2Dim);
                content.AddComponentParameter(30, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => Ifb.Proirity2Dim = value));
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(31, "\n            ");

                content.OpenElement(32, "div");
                content.AddAttribute(33, "class", "flex flex-row");
                content.AddMarkupContent(34, "<label class=\"min-w-[180px] text-right pr-4\" for=\"name\">Dim level 3</label>\n                ");
                content.OpenComponent<DimLevel>(35);
                content.AddComponentParameter(36, "Value", Ifb.Proirity3Dim);
                content.AddComponentParameter(37, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => Ifb.Proirity3Dim = value));
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(38, "\n            ");

                content.OpenElement(39, "div");
                content.AddAttribute(40, "class", "flex flex-row");
                content.AddMarkupContent(41, "<label class=\"min-w-[180px] text-right pr-4\" for=\"name\">Dim level 4</label>\n                ");
                content.OpenComponent<DimLevel>(42);
                content.AddComponentParameter(43, "Value", Ifb.Proirity4Dim);
                content.AddComponentParameter(44, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => Ifb.Proirity4Dim = value));
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(45, "\n            ");

                content.OpenElement(46, "div");
                content.AddAttribute(47, "class", "flex flex-row");
                content.OpenElement(48, "label");
                content.AddAttribute(49, "class", "min-w-[180px] text-right pr-4");
                content.AddAttribute(50, "for", "name");
                content.AddContent(51, (string)localizer[Resource.keycolour]);
                content.CloseElement();
                content.AddMarkupContent(52, "\n                ");
                content.OpenComponent<ColourSelector>(53);
                content.AddComponentParameter(54, "Value", Ifb.BackgroundColour);
                content.AddComponentParameter(55, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Ifb.BackgroundColour = value));
                // Supplies an expression that identifies the bound property, alongside the Value
                // and ValueChanged pair.
                content.AddComponentParameter(56, "ValueExpression", (Expression<Func<string>>)(() => Ifb.BackgroundColour));
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(57, "\n            ");

                content.OpenElement(58, "div");
                content.AddAttribute(59, "class", "flex flex-row");
                content.OpenElement(60, "label");
                content.AddAttribute(61, "class", "min-w-[180px] text-right pr-4");
                content.AddAttribute(62, "for", "name");
                content.AddContent(63, (string)localizer[Resource.textcolour]);
                content.CloseElement();
                content.AddMarkupContent(64, "\n                ");
                content.OpenComponent<ColourSelector>(65);
                content.AddComponentParameter(66, "Value", Ifb.ForegroundColour);
                content.AddComponentParameter(67, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Ifb.ForegroundColour = value));
                content.AddComponentParameter(68, "ValueExpression", (Expression<Func<string>>)(() => Ifb.ForegroundColour));
                content.CloseComponent();
                content.CloseElement();

                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Returns true when no other Ifb in the cached data has exactly this name; the Ifb being
        /// edited is skipped by Id, so keeping its current name is valid. For example, with cached
        /// Ifbs a named "X" and b named "Y", editing a and entering "X" passes, while entering "Y"
        /// matches b and fails with "Ifb name used". The comparison is ordinal and case-sensitive.
        /// </summary>
        private (bool outcome, string message) ValidateGroupName(string ifbName)
        {
            return (!dataService.Data.Ifbs.Any(x => x.Id != Ifb.Id && x.Name == ifbName), "Ifb name used");
        }

        /// <summary>
        /// Sends the whole edited object as an update addressed by its Id; it does nothing if Ifb
        /// has been cleared. No local state is reset here.
        /// </summary>
        private async Task Add()
        {
            if (Ifb != null)
            {
                await apiService.SendCommandAsync(ApiCommand.Create().Ifb(Ifb.Id).Update(Ifb));
            }
        }
    }
}
