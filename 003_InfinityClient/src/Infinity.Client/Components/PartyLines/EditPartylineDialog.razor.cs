/*
 * Renders an edit dialog for an existing party line passed in as a parameter, with a name field
 * and key and text colour pickers inside an update/cancel dialog. Every field writes straight into
 * the passed PartyLine object, so its values change as the user types rather than when update is
 * clicked. Add sends an update command built from that same object. Nothing is rendered while the
 * parameter is null.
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

public class EditPartylineDialog : ComponentBase
{
    [Parameter] public Shared.Dtos.PartyLine PartyLine { get; set; }
    [Inject] private DataService dataService { get; set; }
    [Inject] private TailwindColourService tailwindColourService { get; set; } = null!;
    [Inject] private IStringLocalizer<Resource> localizer { get; set; } = null!;
    [Inject] private ApiService apiService { get; set; } = null!;

    /// <summary>
    /// Set only through the input field's IsValidatedChanged callback; its value drives
    /// IsButton1Enabled on the dialog.
    /// </summary>
    private bool IsInputFieldValid { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With no PartyLine supplied the component renders nothing, which also keeps the lambdas
        // below from reading a null parameter.
        if (PartyLine is not null)
        {
            builder.OpenComponent<UpdateCancelDialog>(0);
            builder.AddComponentParameter(1, "IsButton1Enabled", IsInputFieldValid);
            builder.AddComponentParameter(2, "OnAddClick", EventCallback.Factory.Create<Task>(this, Add));
            builder.AddComponentParameter(3, "Title", $"{localizer[Resource.edit]} {localizer[Resource.partyline]}");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(5, "div");
                content.AddAttribute(6, "class", "flex flex-col gap-1 w-full p-2");

                content.OpenComponent<InputField>(7);
                content.AddComponentParameter(8, "AutoFocus", true);
                content.AddComponentParameter(9, "Label", (string)localizer[Resource.name]);
                content.AddComponentParameter(10, "class", "w-full");
                // Same validation shape as the add dialog, except that the set of names checked
                // leaves out this party line's own Id.
                content.AddComponentParameter(11, "ExtraValidation", new Func<string, (bool, string)>(ValidatePartyLineName));
                content.AddComponentParameter(12, "ValidationRules", new List<(string, string)> { ValidationTemplates.NOT_EMPTY });
                content.AddComponentParameter(13, "Value", PartyLine.Name);
                // Writes into the parameter object itself, not a copy, so the new name is already
                // on that object before the update command is sent.
                content.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<string>(this, value => PartyLine.Name = value));
                content.AddComponentParameter(15, "IsValidated", IsInputFieldValid);
                content.AddComponentParameter(16, "IsValidatedChanged", EventCallback.Factory.Create<bool>(this, value => IsInputFieldValid = value));
                content.CloseComponent();
                content.AddMarkupContent(17, "\n\n            ");

                content.OpenElement(18, "div");
                content.AddAttribute(19, "class", "flex flex-row");
                content.OpenElement(20, "label");
                content.AddAttribute(21, "class", "min-w-[180px] text-right pr-4");
                content.AddAttribute(22, "for", "name");
                content.AddContent(23, (string)localizer[Resource.keycolour]);
                content.CloseElement();
                content.AddMarkupContent(24, "\n                ");
                content.OpenComponent<ColourSelector>(25);
                // The key colour is stored as BackgroundColour on the DTO, matching the add
                // dialog, which copies its key colour field into BackgroundColour.
                content.AddComponentParameter(26, "Value", PartyLine.BackgroundColour);
                content.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<string>(this, value => PartyLine.BackgroundColour = value));
                content.AddComponentParameter(28, "ValueExpression", (Expression<Func<string>>)(() => PartyLine.BackgroundColour));
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(29, "\n            ");

                content.OpenElement(30, "div");
                content.AddAttribute(31, "class", "flex flex-row");
                content.OpenElement(32, "label");
                content.AddAttribute(33, "class", "min-w-[180px] text-right pr-4");
                content.AddAttribute(34, "for", "name");
                content.AddContent(35, (string)localizer[Resource.textcolour]);
                content.CloseElement();
                content.AddMarkupContent(36, "\n                ");
                content.OpenComponent<ColourSelector>(37);
                content.AddComponentParameter(38, "Value", PartyLine.ForegroundColour);
                content.AddComponentParameter(39, "ValueChanged", EventCallback.Factory.Create<string>(this, value => PartyLine.ForegroundColour = value));
                content.AddComponentParameter(40, "ValueExpression", (Expression<Func<string>>)(() => PartyLine.ForegroundColour));
                content.CloseComponent();
                content.CloseElement();

                content.CloseElement();
            }));
            builder.CloseComponent();
        }
    }

    protected override void OnInitialized()
    {
        base.OnInitialized();
    }

    /// <summary>
    /// Skipping the entry with the same Id lets the user keep the current name. Editing "Comms" and
    /// leaving it as "Comms" passes, while renaming it to another line's exact name fails with the
    /// fixed message. The comparison is ordinal and case-sensitive.
    /// </summary>
    private (bool, string) ValidatePartyLineName(string partyLineName)
    {
        var IsValid = !dataService.Data.PartyLines.Any(x => x.Id != PartyLine.Id && x.Name == partyLineName);
        return (IsValid, "Partyline name used");
    }
    /// <summary>
    /// Sends an update built by chaining ApiCommandHelpers calls on a fresh ApiCommand with this
    /// party line's Id, carrying the already-edited object. Enabling the update button is left to
    /// IsButton1Enabled.
    /// </summary>
    private async Task Add()
    {
        if(PartyLine is not null)
        {
            await apiService.SendCommandAsync(ApiCommandHelpers.Update(ApiCommandHelpers.PartyLine(ApiCommand.Create(), PartyLine.Id), PartyLine));
        }
    }
}
