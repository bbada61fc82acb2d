/*
 * Lists the firmware suited to the device currently selected in StateService and writes the user's
 * choice back to StateService.SelectedFirmware. OnInitialized fills the list before the first
 * render: Bodypack intercoms get beltpack firmware, the other listed intercom types get
 * non-beltpack firmware, and the entry whose Version matches the device's current firmware is
 * preselected. Each render highlights the entry equal to the shared selection.
 */
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Infinity.Client.Components.Devices;

public class EditIntercomFirmwareDialog : ComponentBase
{
    [Inject] StateService stateService { get; set; }
    [Inject] ApiService apiService { get; set; }
    [Inject] DialogService dialogService { get; set; }
    [Inject] DataService dataService { get; set; }
    private List<Shared.Dtos.Firmware> firmwares = new List<Shared.Dtos.Firmware>();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The list stays empty when no intercom is selected, its type is not handled, or no
        // firmware matches, and then only the message is shown.
        if (firmwares.Any())
        {
            builder.OpenComponent<FlowList>(0);
            builder.AddComponentParameter(1, "Class", "p-3");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(listBuilder =>
            {
                foreach (Shared.Dtos.Firmware firmware in firmwares)
                {
                    listBuilder.OpenElement(3, "div");
                    listBuilder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, s => FirmwareClicked(firmware, s)));
                    listBuilder.OpenComponent<DtoVisualizer>(5);
                    listBuilder.AddComponentParameter(6, "data", firmware);
                    // Highlighting uses reference equality with the shared selection, which
                    // OnInitialized sets from this same list.
                    listBuilder.AddComponentParameter(7, "IsSelected", stateService.SelectedFirmware == firmware);
                    listBuilder.CloseComponent();
                    listBuilder.CloseElement();
                }
            }));
            builder.CloseComponent();
            return;
        }

        builder.AddMarkupContent(8, "<p>There is no firmware availalbe for this device type.</p>");
    }

    private void FirmwareClicked(IDataObject context, MouseEventArgs e)
    {
        stateService.SelectedFirmware = context;
    }

    protected override void OnInitialized()
    {
        // Only the first selected device is used; a device that is not an Intercom gives null and
        // leaves the list empty.
        Shared.Dtos.Intercom selectedPanel = stateService.SelectedDevice?.FirstOrDefault() as Shared.Dtos.Intercom;
        if (selectedPanel != null)
        {
            // Type is stored as an int, so each case casts the enum value for the comparison.
            switch (selectedPanel.Type)
            {
                case (int)Models.Enums.DeviceTypes.Commander:
                case (int)Models.Enums.DeviceTypes.Wallstation:
                case (int)Models.Enums.DeviceTypes.TabletStation:
                case (int)Models.Enums.DeviceTypes.PortableStation:
                case (int)Models.Enums.DeviceTypes.RIOCores:
                    firmwares = dataService.Data.Firmwares.Where(x=>!x.IsBeltpack).ToList();
                    // FirstOrDefault gives null when no version matches, which clears any earlier
                    // selection.
                    stateService.SelectedFirmware = firmwares.FirstOrDefault(x => x.Version == selectedPanel.Firmware);
                    break;
                case (int)Models.Enums.DeviceTypes.Bodypack:
                    firmwares = dataService.Data.Firmwares.Where(x => x.IsBeltpack).ToList();
                    stateService.SelectedFirmware = firmwares.FirstOrDefault(x => x.Version == selectedPanel.Firmware);
                    break;
                // Other types leave firmwares empty and SelectedFirmware as it was.
                default:
                    break;
            }
        }

        base.OnInitialized();
    }
}
