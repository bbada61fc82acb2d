/*
 * Shows an edit dialog for one node with a tab control inside it. A settings tab always hosts
 * EditNodeSettingsDialog with Data, and admins also get an LWRP tab that views the node's address
 * and LWRP port. Pressing update sends a single update command for the node through ApiService,
 * while cancel runs a handler that does nothing in this component.
 */
using Infinity.Client.Components.Dialogs;
using Infinity.Client.Components.Lwrp;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using System.Threading.Tasks;

namespace Infinity.Client.Components.Devices;

public class EditNodeDialog : ComponentBase
{
    [Parameter]
    public Shared.Dtos.Node Data { get; set; } = null!;

    [Inject]
    private ApiService apiService { get; set; } = null!;

    [Inject]
    private IStringLocalizer<Resource> localizer { get; set; } = null!;

    /// <summary>
    /// Passed to EditDialog as OnCancelClick but performs no action here, so any edits already made
    /// to Data stay in place.
    /// </summary>
    private void OnCancelClick()
    {
    }

    /// <summary>
    /// Starts from ApiCommand.Create(), targets the node with Data.Id, wraps the result as an
    /// update carrying the whole Data object, and awaits the send. Nothing is sent when Data is
    /// null.
    /// </summary>
    private async Task OnUpdateClickAsync()
    {
        if (Data is not null)
        {
            await apiService.SendCommandAsync(
                    ApiCommandHelpers.Update(
                        ApiCommandHelpers.Node(ApiCommand.Create(), Data.Id),
                        Data));
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditDialog>(0);
        builder.AddComponentParameter(1, "Title", localizer[Resource.editnode].Value);
        builder.AddComponentParameter(2, "OnCancelClick", EventCallback.Factory.Create<Task>(this, OnCancelClick));
        builder.AddComponentParameter(3, "OnUpdateClick", EventCallback.Factory.Create<Task>(this, OnUpdateClickAsync));
        // The ChildContent nests three render fragments: the dialog body, then the tab control,
        // then each tab page's content.
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(dialogContent =>
        {
            dialogContent.OpenComponent<TabControl>(5);
            dialogContent.AddAttribute(6, "ChildContent", (RenderFragment)(tabs =>
            {
                tabs.OpenComponent<TabPage>(7);
                tabs.AddComponentParameter(8, "Title", localizer[Resource.settings].Value);
                tabs.AddAttribute(9, "ChildContent", (RenderFragment)(page =>
                {
                    page.OpenComponent<EditNodeSettingsDialog>(10);
                    page.AddComponentParameter(11, "Data", Data);
                    page.CloseComponent();
                }));
                tabs.CloseComponent();

                // The LWRP tab is added only for admins and needs Data for the address and port.
                // Otherwise the settings tab is the only tab.
                if (apiService.IsAdmin() && Data is not null)
                {
                    tabs.OpenComponent<TabPage>(12);
                    tabs.AddComponentParameter(13, "Title", "LWRP");
                    tabs.AddAttribute(14, "ChildContent", (RenderFragment)(page =>
                    {
                        page.OpenComponent<LwrpViewer>(15);
                        page.AddComponentParameter(16, "IpAddress", Data.IpAddress);
                        page.AddComponentParameter(17, "Port", Data.LwrpPort);
                        page.CloseComponent();
                    }));
                    tabs.CloseComponent();
                }
            }));
            dialogContent.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
