/*
 * Renders a dialog for creating a party line: a required name field checked against every existing
 * party line name, plus key and text colour pickers. Pressing Enter or clicking the dialog's add
 * button runs the same Add method. Name edits go straight into a pending PartyLine DTO whose Id is
 * generated when the component is created, while the two colours live in separate fields until Add
 * copies them in. The input field reports validity into IsInputFieldValid, which enables the add
 * button on the next render and also gates Add itself.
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
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Infinity.Client.Components.PartyLines;

public class AddPartylineDialog : ComponentBase
{
    [Inject] private StateService stateService { get; set; } = null!;
    [Inject] private DataService dataService { get; set; } = null!;
    [Inject] private IStringLocalizer<Resource> localizer { get; set; } = null!;
    [Inject] private ApiService apiService { get; set; } = null!;

    /// <summary>
    /// Created once per dialog instance, so the Id from Data.GenerateId stays fixed for the
    /// dialog's lifetime. It is the same Id later stored in CurrentAddItemId and sent with the
    /// command. IsManual is true on every party line made here.
    /// </summary>
    private Shared.Dtos.PartyLine partyLine = new Shared.Dtos.PartyLine
    {
        Id = Data.GenerateId(),
        IsManual = true,
    };

    /// <summary>
    /// Starts false, so the add button is disabled and Add does nothing until the input field
    /// reports a valid name through IsValidatedChanged.
    /// </summary>
    private bool IsInputFieldValid { get; set; }
    private string backgroundColour { get; set; }
    private string foregroundColour { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals per source position, as Blazor's diffing expects.
        // They must stay constant between renders, so new elements need new numbers rather than
        // shifting existing ones.
        builder.OpenComponent<KeyBehaviour>(0);
        builder.AddComponentParameter(1, "OnEnter", EventCallback.Factory.Create(this, Add));
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<AddCancelDialog>(3);
            dialog.AddComponentParameter(4, "IsButton1Enabled", IsInputFieldValid);
            dialog.AddComponentParameter(5, "OnAddClick", EventCallback.Factory.Create<Task>(this, Add));
            dialog.AddComponentParameter(6, "Title", $"{localizer[Resource.@add]} {localizer[Resource.partyline]}");
            dialog.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(8, "div");
                content.AddAttribute(9, "class", "flex flex-col gap-1 w-full p-2");

                content.OpenComponent<InputField>(10);
                content.AddComponentParameter(11, "Id", "partyName");
                content.AddComponentParameter(12, "AutoFocus", true);
                content.AddComponentParameter(13, "Label", (string)localizer[Resource.name]);
                content.AddComponentParameter(14, "class", "w-full");
                content.AddComponentParameter(15, "ExtraValidation", new Func<string, (bool, string)>(ValidatePartylineName));
                content.AddComponentParameter(16, "ValidationRules", new List<(string, string)> { ValidationTemplates.NOT_EMPTY });
                content.AddComponentParameter(17, "Value", partyLine.Name);
                // Callbacks created with this as receiver re-render this component after they run.
                // That is how a change to IsInputFieldValid reaches IsButton1Enabled above.
                content.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<string>(this, value => partyLine.Name = value));
                content.AddComponentParameter(19, "IsValidated", IsInputFieldValid);
                content.AddComponentParameter(20, "IsValidatedChanged", EventCallback.Factory.Create<bool>(this, value => IsInputFieldValid = value));
                content.CloseComponent();
                content.AddMarkupContent(21, "\n\n            ");

                content.OpenElement(22, "div");
                content.AddAttribute(23, "class", "flex flex-row mt-3");
                content.OpenElement(24, "label");
                content.AddAttribute(25, "class", "min-w-[180px] text-right pr-4");
                content.AddAttribute(26, "for", "name");
                content.AddContent(27, (string)localizer[Resource.keycolour]);
                content.CloseElement();
                content.AddMarkupContent(28, "\n                ");
                content.OpenComponent<ColourSelector>(29);
                content.AddComponentParameter(30, "Value", backgroundColour);
                content.AddComponentParameter(31, "ValueChanged", EventCallback.Factory.Create<string>(this, value => backgroundColour = value));
                // Supplies the expression that @bind-Value would normally pass alongside Value and
                // ValueChanged, here pointing at the backgroundColour field.
                content.AddComponentParameter(32, "ValueExpression", (Expression<Func<string>>)(() => backgroundColour));
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(33, "\n            ");

                content.OpenElement(34, "div");
                content.AddAttribute(35, "class", "flex flex-row");
                content.OpenElement(36, "label");
                content.AddAttribute(37, "class", "min-w-[180px] text-right pr-4");
                content.AddAttribute(38, "for", "name");
                content.AddContent(39, (string)localizer[Resource.textcolour]);
                content.CloseElement();
                content.AddMarkupContent(40, "\n                ");
                content.OpenComponent<ColourSelector>(41);
                content.AddComponentParameter(42, "Value", foregroundColour);
                content.AddComponentParameter(43, "ValueChanged", EventCallback.Factory.Create<string>(this, value => foregroundColour = value));
                content.AddComponentParameter(44, "ValueExpression", (Expression<Func<string>>)(() => foregroundColour));
                content.CloseComponent();
                content.CloseElement();

                content.CloseElement();
            }));
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Returns false with the fixed message when any existing party line already has exactly this
    /// name. The == comparison is ordinal and case-sensitive, so with an existing "Comms", typing
    /// "Comms" fails while "comms" passes. The NOT_EMPTY rule passed alongside covers the empty
    /// case.
    /// </summary>
    private (bool, string) ValidatePartylineName(string partylineName)
    {
        var isValid = !dataService.Data.PartyLines.Any(x => x.Name == partylineName);
        return (isValid, "Partyline name used");
    }

    /// <summary>
    /// The Enter key and the add button both call this method, so the IsInputFieldValid check
    /// applies to both paths. Colours are copied into the DTO only here. CurrentAddItemId is set
    /// before the command is awaited, so it already holds the new Id while the command is being
    /// sent.
    /// </summary>
    private async Task Add()
    {
        if (partyLine is not null && IsInputFieldValid)
        {
            partyLine.BackgroundColour = backgroundColour;
            partyLine.ForegroundColour = foregroundColour;
            stateService.CurrentAddItemId = partyLine.Id;
            await apiService.SendCommandAsync(ApiCommandHelpers.Add(ApiCommandHelpers.PartyLine(ApiCommand.Create(), partyLine.Id), partyLine));
        }
    }
}
