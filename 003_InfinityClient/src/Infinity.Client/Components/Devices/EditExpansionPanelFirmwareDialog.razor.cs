/*
 * Lists the firmware versions a selected expansion panel can take and records the user's pick in
 * StateService, where the edit dialog reads it on update. OnInitialized fills the list from the
 * first selected device when it is an expansion panel, leaving out beltpack firmware. It
 * preselects the entry whose Version equals the panel's current firmware. Each click replaces the
 * shared selection, and the list re-renders to highlight it.
 */
using Infinity.Shared.Dtos;
using Infinity.Client.Components.Dialogs;
using Infinity.Client.Services;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;
using System.Linq;

namespace Infinity.Client.Components.Devices;

public class EditExpansionPanelFirmwareDialog : ComponentBase
{
    private List<Shared.Dtos.Firmware> firmwares = [];

    [Inject]
    private StateService stateService { get; set; }

    [Inject]
    private ApiService apiService { get; set; }

    [Inject]
    private DialogService dialogService { get; set; }

    [Inject]
    private DataService dataService { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The check is on the global firmware list, not the filtered one, so an empty FlowList
        // renders when every firmware is for beltpacks or no panel is selected.
        if (Enumerable.Any(dataService.Data.Firmwares))
        {
            __builder.OpenComponent<FlowList>(0);
            __builder.AddComponentParameter(1, "Class", (object)"p-3");
            __builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 =>
            {
                using (List<Shared.Dtos.Firmware>.Enumerator enumerator = firmwares.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        Shared.Dtos.Firmware firmware = enumerator.Current;
                        __builder2.OpenElement(3, "div");
                        // Each lambda captures its own iteration variable, so a click passes that
                        // row's firmware.
                        __builder2.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>((object) this, (Action<MouseEventArgs>) (s => FirmwareClicked(firmware, s))));
                        __builder2.OpenComponent<DtoVisualizer>(5);
                        __builder2.AddComponentParameter(6, "data", (object)firmware);
                        __builder2.AddComponentParameter(7, "IsSelected", (object)(stateService.SelectedFirmware == firmware));
                        __builder2.CloseComponent();
                        __builder2.CloseElement();
                    }
                }
            }));
            __builder.CloseComponent();
        }
    }

    private void FirmwareClicked(IDataObject context, MouseEventArgs e)
    {
        stateService.SelectedFirmware = context;
    }

    protected override void OnInitialized()
    {
        Shared.Dtos.ExpansionPanel selectedPanel = stateService.SelectedDevice?.FirstOrDefault() as Shared.Dtos.ExpansionPanel;
        if (selectedPanel != null)
        {
            firmwares = Enumerable.ToList(Enumerable.Where(dataService.Data.Firmwares, x => !x.IsBeltpack));
            // With no match the selection stays null, and the edit dialog then sends no firmware
            // command.
            stateService.SelectedFirmware = Enumerable.FirstOrDefault(firmwares, x => x.Version == selectedPanel.Firmware);
        }
        base.OnInitialized();
    }
}
