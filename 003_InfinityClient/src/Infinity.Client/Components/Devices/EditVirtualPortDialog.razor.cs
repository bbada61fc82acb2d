/*
 * Shows an edit dialog for a virtual port: the name and the two colours are written straight into
 * the `VirtualPort` held in `Data`, and the dialog's add/update button sends that object to the
 * server. Nothing is rendered unless `Data` is a `VirtualPort`. Colours follow the same route as
 * the node settings form: `OnInitialized` seeds the parameters and previews from the object, the
 * selectors bind to the previews, and their `ColourChanged` callbacks copy the colour into the
 * object. Because edits mutate `Data` in place, `Add` sends whatever the fields hold at the moment
 * of the click.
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
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Infinity.Client.Components.Devices;

public class EditVirtualPortDialog : ComponentBase
{
    [Parameter]
    public IDataObject Data { get; set; }

    [Inject]
    private IStringLocalizer<Resource> localizer { get; set; }

    [Inject]
    private ApiService apiService { get; set; }

    [Parameter]
    public string backgroundColour { get; set; }

    [Parameter]
    public string foregroundColour { get; set; }

    /// <summary>
    /// Bound to the key-colour selector; a colour reaches the port only through
    /// `OnBackgroundColourChanged`.
    /// </summary>
    public string previewBackgroundColour { get; set; }

    public string previewForegroundColour { get; set; }

    [Inject]
    private StateService stateService { get; set; }

    /// <summary>
    /// Wired to the dialog's `OnAddClick`; it sends an update command addressed by the port's own
    /// `Id`, carrying the whole edited object, and does nothing when `Data` is not a `VirtualPort`.
    /// </summary>
    private async Task Add()
    {
        if (Data is VirtualPort virtualPort)
        {
            await apiService.SendCommandAsync(ApiCommand.Create().VirtualPort(virtualPort.Id).Update(virtualPort));
        }
    }

    /// <summary>
    /// Colour changes apply only when `Data` implements `IColoured`; for any other object the value
    /// is dropped and only a re-render happens.
    /// </summary>
    private void OnForegroundColourChanged(string value)
    {
        if (Data is not null)
        {
            if (Data is IColoured coloured)
            {
                // Both branches end with the same value in the parameter, the object and the
                // preview, so an empty or null colour clears the text colour too.
                if (!string.IsNullOrEmpty(value))
                {
                    foregroundColour = coloured.ForegroundColour = value;
                    previewForegroundColour = value;
                }
                else
                {
                    foregroundColour = previewForegroundColour = coloured.ForegroundColour = value;
                }
            }
        }

        // Called whether or not the colour was applied, so the dialog re-renders in both cases.
        StateHasChanged();
    }

    private void OnBackgroundColourChanged(string value)
    {
        if (Data is not null)
        {
            if (Data is IColoured coloured)
            {
                // Same handling as the text colour: a non-empty or empty value is written to the
                // parameter, the `IColoured` object and the preview.
                if (!string.IsNullOrEmpty(value))
                {
                    backgroundColour = coloured.BackgroundColour = value;
                    previewBackgroundColour = value;
                }
                else
                {
                    backgroundColour = previewBackgroundColour = coloured.BackgroundColour = value;
                }
            }
        }

        StateHasChanged();
    }

    /// <summary>
    /// Previews are seeded only for objects that implement `IColoured`; otherwise they stay null
    /// and the selectors open without a colour.
    /// </summary>
    protected override void OnInitialized()
    {
        if (Data is not null)
        {
            if (Data is IColoured coloured)
            {
                backgroundColour = coloured.BackgroundColour;
                foregroundColour = coloured.ForegroundColour;

                previewBackgroundColour = backgroundColour;
                previewForegroundColour = foregroundColour;

                base.OnInitialized();
            }
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A pattern cast: any `Data` that is not a `VirtualPort`, including null, leaves the
        // render tree empty.
        var selectedVirtualPort = Data as VirtualPort;
        if (selectedVirtualPort is not null)
        {
            builder.OpenComponent<UpdateCancelDialog>(0);
            // `EventCallback.Factory.Create<Task>` lets the dialog await `Add`, so the command is
            // sent inside the click handling.
            builder.AddComponentParameter(1, "OnAddClick", EventCallback.Factory.Create<Task>(this, Add));
            builder.AddComponentParameter(2, "Title", "Edit virtual port");
            // Form content is passed as the dialog's `ChildContent`; its sequence numbers carry on
            // from the outer builder's and must stay fixed literals.
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.OpenElement(4, "div");
                childBuilder.AddAttribute(5, "class", "flex flex-col gap-1 w-full p-2");

                childBuilder.OpenElement(6, "div");
                childBuilder.AddAttribute(7, "class", "flex flex-row");
                childBuilder.OpenElement(8, "label");
                childBuilder.AddAttribute(9, "class", "min-w-[180px] text-right pr-4");
                childBuilder.AddAttribute(10, "for", "name");
                childBuilder.AddContent(11, localizer[Resource.name]);
                childBuilder.CloseElement();
                childBuilder.AddMarkupContent(12, "\n                ");
                childBuilder.OpenElement(13, "input");
                childBuilder.AddAttribute(14, "type", "text");
                childBuilder.AddAttribute(15, "class", "w-full text-dashboard-input");
                childBuilder.AddAttribute(16, "id", "name");
                // Focuses the name field when the dialog opens.
                childBuilder.AddAttribute(17, "autofocus");
                childBuilder.AddAttribute(18, "value", BindConverter.FormatValue(selectedVirtualPort.Name));
                // Binding on `onchange` updates `Name` only when the field commits (for example on
                // blur), not on every keystroke.
                childBuilder.AddAttribute(19, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => selectedVirtualPort.Name = value, selectedVirtualPort.Name));
                childBuilder.SetUpdatesAttributeName("value");
                childBuilder.CloseElement();
                childBuilder.CloseElement();
                childBuilder.AddMarkupContent(20, "\n            ");

                childBuilder.OpenElement(21, "div");
                childBuilder.AddAttribute(22, "class", "flex flex-row items-center");
                childBuilder.OpenElement(23, "label");
                childBuilder.AddAttribute(24, "class", "min-w-[180px] text-right pr-4");
                childBuilder.AddAttribute(25, "for", "name");
                childBuilder.AddContent(26, localizer[Resource.keycolour]);
                childBuilder.CloseElement();
                childBuilder.AddMarkupContent(27, "\n                ");
                childBuilder.OpenComponent<ColourSelector>(28);
                // `ColourChanged` updates the port through the handler, while `ValueChanged` below
                // moves only the preview.
                childBuilder.AddComponentParameter(29, "ColourChanged", EventCallback.Factory.Create<string>(this, OnBackgroundColourChanged));
                childBuilder.AddComponentParameter(30, "Value", previewBackgroundColour);
                childBuilder.AddComponentParameter(31, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => previewBackgroundColour = value));
                childBuilder.AddComponentParameter(32, "ValueExpression", (Expression<Func<string>>)(() => previewBackgroundColour));
                childBuilder.CloseComponent();
                childBuilder.CloseElement();
                childBuilder.AddMarkupContent(33, "\n            ");

                childBuilder.OpenElement(34, "div");
                childBuilder.AddAttribute(35, "class", "flex flex-row items-center");
                childBuilder.OpenElement(36, "label");
                childBuilder.AddAttribute(37, "class", "min-w-[180px] text-right pr-4");
                childBuilder.AddAttribute(38, "for", "name");
                childBuilder.AddContent(39, localizer[Resource.textcolour]);
                childBuilder.CloseElement();
                childBuilder.AddMarkupContent(40, "\n                ");
                childBuilder.OpenComponent<ColourSelector>(41);
                // The text colour is wired the same way, through `OnForegroundColourChanged` for
                // the port and `ValueChanged` for the preview.
                childBuilder.AddComponentParameter(42, "ColourChanged", EventCallback.Factory.Create<string>(this, OnForegroundColourChanged));
                childBuilder.AddComponentParameter(43, "Value", previewForegroundColour);
                childBuilder.AddComponentParameter(44, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => previewForegroundColour = value));
                childBuilder.AddComponentParameter(45, "ValueExpression", (Expression<Func<string>>)(() => previewForegroundColour));
                childBuilder.CloseComponent();
                childBuilder.CloseElement();

                childBuilder.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
