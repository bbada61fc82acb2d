/*
 * Lets the user pick data objects as virtual port sources and adopt dropped sources or
 * destinations into the selected virtual port. It rerenders whenever DataService or StateService
 * raises its change events, and it unsubscribes on disposal. A drop is handled by the type of the
 * dragged item: a Source or Destination with an Id sends an Adopt command for the selected
 * VirtualPort. Any other drop, or a drop while no VirtualPort is selected, shows a message box.
 */
using System;
using System.Threading.Tasks;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Infinity.Client.Components.Devices.VirtualPortKeys;

public partial class VirtualPortKeys
{
    [Parameter]
    public Data Database { get; set; }

    [Inject]
    private DialogService dialogService { get; set; }

    [Inject]
    private ApiService apiService { get; set; }

    [Inject]
    private DragDropService dragDropService { get; set; }

    [Inject]
    private StateService stateService { get; set; }

    [Inject]
    private DataService dataService { get; set; }

    protected override void OnInitialized()
    {
        // Either event rerenders the component, so changes made elsewhere show up here.
        this.dataService.StateChange += this.StateHasChanged;
        this.stateService.SelectedDeviceChanged += this.StateHasChanged;
    }

    /// <summary>
    /// The same delegates are removed here, so the services stop calling this component once it is
    /// gone.
    /// </summary>
    void IDisposable.Dispose()
    {
        this.dataService.StateChange -= this.StateHasChanged;
        this.stateService.SelectedDeviceChanged -= this.StateHasChanged;
    }

    public void OnClick(IDataObject context, MouseEventArgs e)
    {
        // Only the primary button (value 0) changes the selection, and other buttons are ignored.
        if (e.Button == 0)
        {
            this.stateService.SelectedVirtualPortSource = context;
        }
    }

    private async Task OnDrop(DragEventArgs e)
    {
        // The drag is marked as handled before any checks, whatever the outcome.
        this.dragDropService.Handled();

        if (this.stateService.SelectedVirtualPort is Shared.Dtos.VirtualPort virtualPort)
        {
            if (this.dragDropService.DraggedItem is Shared.Dtos.Source source)
            {
                if (!string.IsNullOrEmpty(source.Id))
                {
                    await this.apiService.SendCommandAsync(
                        ApiCommand.Create()
                            .VirtualPort(virtualPort.Id)
                            .Adopt(
                                "Source",
                                source.Id));
                }

                // Returning here also covers a Source with an empty Id, so no message box is shown
                // for it.
                return;
            }
        }

        // The selected port is tested again because the first pattern variable is only in scope
        // inside its if block.
        if (this.stateService.SelectedVirtualPort is Shared.Dtos.VirtualPort virtualPort2)
        {
            if (this.dragDropService.DraggedItem is Shared.Dtos.Destination destination)
            {
                if (!string.IsNullOrEmpty(destination.Id))
                {
                    await this.apiService.SendCommandAsync(
                        ApiCommand.Create()
                            .VirtualPort(virtualPort2.Id)
                            .Adopt(
                                "Destination",
                                destination.Id));
                }

                return;
            }
        }
        // Reached when no VirtualPort is selected or when the dragged item is neither a Source nor
        // a Destination.
        this.dialogService.ShowMessageBox("Drag drop", "Only sources and destinations can be dropped here");
    }
}
