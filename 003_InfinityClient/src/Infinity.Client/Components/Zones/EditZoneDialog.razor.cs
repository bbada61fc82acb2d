/*
 * Shows an update dialog for renaming a zone, but only when StateService holds exactly one
 * selected zone; otherwise nothing is rendered. The name input is bound directly to that zone
 * object, so edits change the object held in state. Add reads that same object back and sends it
 * to the server as a zone update command.
 */
using Infinity.Client.Components.Dialogs;
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Infinity.Client.ResourceFiles;
using Infinity.Shared;
using Infinity.Shared.Helpers;

namespace Infinity.Client.Components.Zones;

public class EditZoneDialog : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Zero or several selected zones give null, which leaves the render tree empty.
        var selectedZone = stateService.SelectedZone?.OfType<Shared.Dtos.Zone>().ToList() is List<Shared.Dtos.Zone> { Count: 1 } zones
            ? zones.First()
            : null;
        if (selectedZone is null)
        {
            return;
        }

        builder.OpenComponent<UpdateCancelDialog>(0);
        builder.AddComponentParameter(1, "OnAddClick", EventCallback.Factory.Create<Task>(this, Add));
        builder.AddComponentParameter(2, "Title", $"{localizer[Resource.editzone]}");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(4, "div");
            content.AddAttribute(5, "class", "flex flex-col gap-1 w-full p-2");

            content.OpenElement(6, "div");
            content.AddAttribute(7, "class", "flex flex-row");

            content.OpenElement(8, "label");
            content.AddAttribute(9, "class", "min-w-[180px] text-right pr-4");
            content.AddAttribute(10, "for", "name");
            content.AddContent(11, (string)localizer[Resource.name]);
            content.CloseElement();

            content.AddMarkupContent(12, "\n                ");

            content.OpenElement(13, "input");
            content.AddAttribute(14, "type", "text");
            content.AddAttribute(15, "class", "w-full text-dashboard-input");
            content.AddAttribute(16, "id", "name");
            content.AddAttribute(17, "autofocus");
            content.AddAttribute(18, "value", BindConverter.FormatValue(selectedZone.Name));
            // The binder assigns the new text on the change event, when the input commits, not on
            // each keystroke; SetUpdatesAttributeName tells the renderer that this event updates
            // value, which keeps the rendered attribute in sync.
            content.AddAttribute(19, "onchange",
                EventCallback.Factory.CreateBinder(this, value => selectedZone.Name = value, selectedZone.Name));
            content.SetUpdatesAttributeName("value");
            content.CloseElement();

            content.CloseElement();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    [Inject]
    private IStringLocalizer<Resource> localizer { get; set; } = default!;

    [Inject]
    private ApiService apiService { get; set; } = default!;

    [Inject]
    private StateService stateService { get; set; } = default!;

    private async Task Add()
    {
        // Checks the one-zone condition again at click time, so no command is sent if the
        // selection has changed to none or several zones. The zone's own Id addresses the update,
        // and the edited object is the payload.
        if (stateService.SelectedZone?.OfType<Shared.Dtos.Zone>().ToList() is List<Shared.Dtos.Zone> { Count: 1 } zones &&
            zones.First() is Shared.Dtos.Zone zone)
        {
            await apiService.SendCommandAsync(
                ApiCommand.Create()
                    .Zone(zone.Id)
                    .Update(zone)
            );
        }
        return;
    }
}
