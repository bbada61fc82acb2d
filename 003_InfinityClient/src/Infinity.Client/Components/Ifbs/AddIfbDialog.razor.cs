/*
 * Builds a dialog for creating one Ifb: a name field, four dim-level pickers and two colour
 * pickers, all wrapped in a KeyBehaviour so that Enter acts like the Add button. Each child
 * control writes its value back into a field of this component through a callback. Those callbacks
 * re-render the dialog, so the Add button's enabled state follows IsInputFieldValid as the name is
 * validated. Add runs only when the name is valid. It copies the dim levels and colours onto the
 * prepared Ifb, records its id in the state service and sends an add command through the API
 * service.
 */
using System.Linq.Expressions;

using Infinity.Client.Components.Dialogs;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Infinity.Client.Components.Ifbs;
/// <summary>
/// The dialog is built in BuildRenderTree instead of markup. Each sequence number is a fixed
/// literal tied to one call site, so the renderer can match frames between renders.
/// </summary>
public class AddIfbDialog : ComponentBase
{
    [Inject]
    private StateService stateService { get; set; } = default!;

    [Inject]
    private DataService dataService { get; set; } = default!;

    [Inject]
    private IStringLocalizer<Resource> localizer { get; set; } = default!;

    [Inject]
    private ApiService apiService { get; set; } = default!;

    /// <summary>
    /// Working values that the dialog edits instead of Ifb itself, seeded from DataConfig defaults;
    /// Add copies them across.
    /// </summary>
    private string backgroundColour { get; set; } = DataConfig.Ifb_BackgroundColour_Default;
    private string foregroundColour { get; set; } = DataConfig.Ifb_ForegroundColour_Default;
    /// <summary>
    /// A null value matches no tile in DimLevel, so no level is shown as selected.
    /// </summary>
    public int? Proirity1Dim { get; set; } = DataConfig.Ifb_Proirity1Dim_Default;
    public int? Proirity2Dim { get; set; } = DataConfig.Ifb_Proirity2Dim_Default;
    public int? Proirity3Dim { get; set; } = DataConfig.Ifb_Proirity3Dim_Default;
    public int? Proirity4Dim { get; set; } = DataConfig.Ifb_Proirity4Dim_Default;

    /// <summary>
    /// Starts false, so the Add button stays disabled until the name field reports a passing
    /// validation through IsValidatedChanged.
    /// </summary>
    private bool IsInputFieldValid { get; set; } = false;
    /// <summary>
    /// Created once per dialog instance with a new id and IsManual set. The name field writes Name
    /// into it on every change, while the other settings wait for Add.
    /// </summary>
    private Shared.Dtos.Ifb? Ifb = new Shared.Dtos.Ifb
    {
        Id = Data.GenerateId(),
        IsManual = true,
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // OnEnter calls the same Add as the button, so pressing Enter with an invalid name does
        // nothing.
        builder.OpenComponent<KeyBehaviour>(0);
        builder.AddComponentParameter(1, "OnEnter", EventCallback.Factory.Create(this, Add));
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(dialogBuilder =>
        {
            dialogBuilder.OpenComponent<AddCancelDialog>(3);
            // Read at render time. The IsValidatedChanged callback below has this component as
            // receiver, so the dialog re-renders after each validation change and the button state
            // is refreshed.
            dialogBuilder.AddComponentParameter(4, "IsButton1Enabled", IsInputFieldValid);
            dialogBuilder.AddComponentParameter(5, "OnAddClick", EventCallback.Factory.Create<Task>(this, Add));
            dialogBuilder.AddComponentParameter(6, "Title", $"{localizer[Resource.add]} {localizer[Resource.ifb]}");
            dialogBuilder.AddAttribute(7, "ChildContent", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.OpenElement(8, "div");
                contentBuilder.AddAttribute(9, "class", "flex flex-col gap-1 w-full p-2");

                contentBuilder.OpenComponent<InputField>(10);
                contentBuilder.AddComponentParameter(11, "Id", "ifbName");
                contentBuilder.AddComponentParameter(12, "AutoFocus", true);
                contentBuilder.AddComponentParameter(13, "Label", (string)localizer[Resource.name]);
                contentBuilder.AddComponentParameter(14, "class", "w-full");
                // ValidateIfbName runs alongside the NOT_EMPTY rule, so a name that is empty and a
                // name that is already taken both fail.
                contentBuilder.AddComponentParameter(15, "ExtraValidation", new Func<string, (bool, string)>(ValidateIfbName));
                contentBuilder.AddComponentParameter(16, "ValidationRules", new List<(string, string)> { ValidationTemplates.NOT_EMPTY });
                // Ifb is never reassigned after its initialiser, so the null-forgiving operator
                // holds here and in Add.
                contentBuilder.AddComponentParameter(17, "Value", Ifb!.Name);
                contentBuilder.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Ifb!.Name = value));
                contentBuilder.AddComponentParameter(19, "IsValidated", IsInputFieldValid);
                contentBuilder.AddComponentParameter(20, "IsValidatedChanged", EventCallback.Factory.Create<bool>(this, value => IsInputFieldValid = value));
                contentBuilder.CloseComponent();

                contentBuilder.OpenElement(22, "div");
                contentBuilder.AddAttribute(23, "class", "flex flex-row place-items-center mt-3");
                contentBuilder.AddMarkupContent(24, "<label class=\"min-w-[180px] text-right pr-4\" for=\"name\">Dim level 1</label>");
                // Each label and DimLevel pair binds one of the four priority dim fields; these
                // labels are fixed text, not localised strings.
                contentBuilder.OpenComponent<DimLevel>(25);
                contentBuilder.AddComponentParameter(26, "Value", Proirity1Dim);
                contentBuilder.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => Proirity1Dim = value));
                contentBuilder.CloseComponent();
                contentBuilder.CloseElement();

                contentBuilder.OpenElement(29, "div");
                contentBuilder.AddAttribute(30, "class", "flex flex-row place-items-center");
                contentBuilder.AddMarkupContent(31, "<label class=\"min-w-[180px] text-right pr-4\" for=\"name\">Dim level 2</label>");
                contentBuilder.OpenComponent<DimLevel>(32);
                contentBuilder.AddComponentParameter(33, "Value", Proirity2Dim);
                contentBuilder.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => Proirity2Dim = value));
                contentBuilder.CloseComponent();
                contentBuilder.CloseElement();

                contentBuilder.OpenElement(36, "div");
                contentBuilder.AddAttribute(37, "class", "flex flex-row place-items-center");
                contentBuilder.AddMarkupContent(38, "<label class=\"min-w-[180px] text-right pr-4\" for=\"name\">Dim level 3</label>");
                contentBuilder.OpenComponent<DimLevel>(39);
                contentBuilder.AddComponentParameter(40, "Value", Proirity3Dim);
                contentBuilder.AddComponentParameter(41, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => Proirity3Dim = value));
                contentBuilder.CloseComponent();
                contentBuilder.CloseElement();

                contentBuilder.OpenElement(43, "div");
                contentBuilder.AddAttribute(44, "class", "flex flex-row place-items-center");
                contentBuilder.AddMarkupContent(45, "<label class=\"min-w-[180px] text-right pr-4\" for=\"name\">Dim level 4</label>");
                contentBuilder.OpenComponent<DimLevel>(46);
                contentBuilder.AddComponentParameter(47, "Value", Proirity4Dim);
                contentBuilder.AddComponentParameter(48, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => Proirity4Dim = value));
                contentBuilder.CloseComponent();
                contentBuilder.CloseElement();

                contentBuilder.OpenElement(50, "div");
                contentBuilder.AddAttribute(51, "class", "flex flex-row place-items-center");
                contentBuilder.OpenElement(52, "label");
                contentBuilder.AddAttribute(53, "class", "min-w-[180px] text-right pr-4");
                contentBuilder.AddAttribute(54, "for", "name");
                // Unlike the dim labels, the colour labels come from the localizer.
                contentBuilder.AddContent(55, (string)localizer[Resource.keycolour]);
                contentBuilder.CloseElement();
                contentBuilder.OpenComponent<ColourSelector>(57);
                contentBuilder.AddComponentParameter(58, "Value", backgroundColour);
                contentBuilder.AddComponentParameter(59, "ValueChanged", EventCallback.Factory.Create<string>(this, value => backgroundColour = value));
                // Passed together with Value and ValueChanged, the same three parameters that
                // @bind-Value produces, naming backgroundColour as the bound field.
                contentBuilder.AddComponentParameter(60, "ValueExpression", (Expression<Func<string>>)(() => backgroundColour));
                contentBuilder.CloseComponent();
                contentBuilder.CloseElement();

                contentBuilder.OpenElement(62, "div");
                contentBuilder.AddAttribute(63, "class", "flex flex-row place-items-center");
                contentBuilder.OpenElement(64, "label");
                contentBuilder.AddAttribute(65, "class", "min-w-[180px] text-right pr-4");
                contentBuilder.AddAttribute(66, "for", "name");
                contentBuilder.AddContent(67, (string)localizer[Resource.textcolour]);
                contentBuilder.CloseElement();
                contentBuilder.OpenComponent<ColourSelector>(69);
                contentBuilder.AddComponentParameter(70, "Value", foregroundColour);
                contentBuilder.AddComponentParameter(71, "ValueChanged", EventCallback.Factory.Create<string>(this, value => foregroundColour = value));
                contentBuilder.AddComponentParameter(72, "ValueExpression", (Expression<Func<string>>)(() => foregroundColour));
                contentBuilder.CloseComponent();
                contentBuilder.CloseElement();

                contentBuilder.CloseElement();
            }));
            dialogBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    (bool, string) ValidateIfbName(string ifbName)
    {
        // Returns (isValid, message), where isValid is true only when no Ifb already in
        // dataService has exactly this name. The string compare is ordinal and case-sensitive, so
        // with an existing "Lobby" the name "lobby" passes and "Lobby" fails with "Ifb name used".
        return (!dataService.Data.Ifbs.Any(x => x.Name == ifbName), "Ifb name used");
    }

    /// <summary>
    /// Does nothing unless the name has passed validation. Otherwise it copies the working colours
    /// and dim levels onto Ifb, then sends the add command built from a new ApiCommand, the Ifb id
    /// and the Ifb itself.
    /// </summary>
    private async Task Add()
    {
        if (Ifb is not null && IsInputFieldValid)
        {
            Ifb.BackgroundColour = backgroundColour;
            Ifb.ForegroundColour = foregroundColour;
            Ifb.Proirity1Dim = Proirity1Dim;
            Ifb.Proirity2Dim = Proirity2Dim;
            Ifb.Proirity3Dim = Proirity3Dim;
            Ifb.Proirity4Dim = Proirity4Dim;

            // Stored before the send is awaited, so the id is already set in the shared state
            // while the command is in flight.
            stateService.CurrentAddItemId = Ifb.Id;
            await apiService.SendCommandAsync(ApiCommandHelpers.Add(ApiCommandHelpers.Ifb(ApiCommand.Create(), Ifb.Id), Ifb));
        }
    }
}
