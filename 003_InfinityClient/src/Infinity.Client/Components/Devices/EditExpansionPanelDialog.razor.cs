/*
 * Builds the 800 by 600 edit dialog for one expansion panel, with tabs for its settings, firmware,
 * LWRP view and renderers, and sends the changes to the server on update. OnInitialized clears the
 * firmware selection held in StateService before the first render. The firmware tab's child is
 * created in that render, so it starts from the panel's own version rather than a choice left from
 * an earlier dialog. On update the panel DTO is sent first, then a separate firmware command only
 * if the shared selection names a different version.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Linq;
using Infinity.Client.Components.Dialogs;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Infinity.Shared;
using Infinity.Shared.Helpers;
using Microsoft.Extensions.Localization;
using Infinity.Client.Components.Lwrp;

namespace Infinity.Client.Components.Devices;

public class EditExpansionPanelDialog : ComponentBase
{
    [Inject]
    private DataService dataService { get; set; }

    [Inject]
    private StateService stateService { get; set; }

    [Inject]
    private ApiService apiService { get; set; }

    [Inject]
    private IStringLocalizer<Resource> localizer { get; set; }

    [Parameter]
    public Shared.Dtos.ExpansionPanel Data { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "w-[800px] h-[600px]");
        __builder.OpenComponent<EditDialog>(2);
        __builder.AddComponentParameter(3, "Class", (object)"w-full h-full");
        __builder.AddComponentParameter(4, "Title", (object)(string)localizer[Resource.expansion]);
        // OnCancelClick is empty, so cancelling changes nothing in this component.
        __builder.AddComponentParameter(5, "OnCancelClick", (object)EventCallback.Factory.Create<Task>((object) this, new Action(OnCancelClick)));
        __builder.AddComponentParameter(6, "OnUpdateClick", (object)EventCallback.Factory.Create<Task>((object) this, new Func<Task>(OnUpdateClickAsync)));
        __builder.AddAttribute(7, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<TabControl>(8);
            __builder2.AddAttribute(9, "ChildContent", (RenderFragment)(__builder3 =>
            {
                __builder3.OpenComponent<TabPage>(10);
                __builder3.AddComponentParameter(11, "Title", (object)(string)localizer[Resource.settings]);
                __builder3.AddAttribute(12, "ChildContent", (RenderFragment)(__builder4 =>
                {
                    __builder4.OpenComponent<EditExpansionPanelSettingsDialog>(13);
                    __builder4.AddComponentParameter(14, nameof(Data), (object)Data);
                    __builder4.CloseComponent();
                }));
                __builder3.CloseComponent();
                // The firmware tab needs both a non-empty global firmware list and a firmware
                // string on the panel. The LWRP and renderer tabs sit inside the same condition,
                // so they never appear for a panel without firmware, even for an admin.
                if (Enumerable.Any(dataService.Data.Firmwares))
                {
                    string data = Data?.Firmware;
                    if (!string.IsNullOrEmpty(data))
                    {
                        __builder3.OpenComponent<TabPage>(15);
                        __builder3.AddComponentParameter(16, "Title", (object)(string)localizer[Resource.firmware]);
                        __builder3.AddAttribute(17, "ChildContent", (RenderFragment)(__builder4 =>
                        {
                            __builder4.OpenComponent<EditExpansionPanelFirmwareDialog>(18);
                            __builder4.CloseComponent();
                        }));
                        __builder3.CloseComponent();
                        if (apiService.IsAdmin() && Data != null)
                        {
                            __builder3.OpenComponent<TabPage>(19);
                            __builder3.AddComponentParameter(20, "Title", (object)"LWRP");
                            __builder3.AddAttribute(21, "ChildContent", (RenderFragment)(__builder4 =>
                            {
                                __builder4.OpenComponent<LwrpViewer>(22);
                                __builder4.AddComponentParameter(23, "IpAddress", (object)Data.IpAddress);
                                __builder4.CloseComponent();
                            }));
                            __builder3.CloseComponent();
                        }
                        if (apiService.IsAdmin())
                        {
                            __builder3.OpenComponent<TabPage>(24);
                            __builder3.AddComponentParameter(25, "Title", (object)"Renderer");
                            __builder3.AddAttribute(26, "ChildContent", (RenderFragment)(__builder4 =>
                            {
                                __builder4.OpenComponent<DeviceRenderersDialog>(27);
                                __builder4.AddComponentParameter(28, "Device", (object)(Shared.Dtos.IDevice)Data);
                                __builder4.CloseComponent();
                            }));
                            __builder3.CloseComponent();
                        }
                    }
                }
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
        __builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // This runs before the child firmware tab's own OnInitialized, which then picks the
        // version matching this panel.
        stateService.SelectedFirmware = null;
        base.OnInitialized();
    }

    private void OnCancelClick()
    {
    }

    /// <summary>
    /// Nothing is sent when Data is null. The two commands are awaited in turn, so the firmware
    /// change is only requested after the update call returns.
    /// </summary>
    private async Task OnUpdateClickAsync()
    {
        if (Data != null)
        {
            // The command is built by chaining helpers: a new command, aimed at this panel's id,
            // carrying the whole Data object as the update.
            await apiService.SendCommandAsync(ApiCommandHelpers.Update(ApiCommandHelpers.ExpansionPanel(ApiCommand.Create(), Data.Id), Data));
            Shared.Dtos.Firmware dataObject = stateService.SelectedFirmware as Shared.Dtos.Firmware;
            // Example: a panel with Firmware "1.2" and a selection with Version "1.3" also sends
            // SETFIRMWARE; selecting "1.2" again, or nothing, sends only the update above.
            if (dataObject != null && Data.Firmware != dataObject.Version)
                await apiService.SendCommandAsync(ApiCommandHelpers.AddParameters(ApiCommandHelpers.System(ApiCommand.Create(), "SETFIRMWARE"), "EXPANSIONPANEL", Data.Id, "VERSION", dataObject?.Version));
        }
    }
}
