/*
 * Saves an edited intercom by comparing its expansion panel ids with the stored intercom of the
 * same id and scene, then sending API commands one at a time. Panels no longer listed are released
 * first. Newly listed panels get their placement updated and are then adopted. Every listed panel
 * is then updated, followed by the intercom itself, and a firmware change is sent last. The
 * firmware choice lives in the shared state service, so it is cleared when the dialog starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;

namespace Infinity.Client.Components.Devices;

public partial class EditIntercomDialog
{
    [Parameter]
    public Shared.Dtos.Intercom Data { get; set; }

    private void OnCancelClick()
    {
    }

    protected override void OnInitialized()
    {
        // Clearing the shared selection stops a firmware picked in an earlier dialog from being
        // applied to this intercom.
        stateService.SelectedFirmware = null;
        base.OnInitialized();
    }

    private async Task OnUpdateClickAsync()
    {
        if (Data != null)
        {
            // Without a stored intercom to compare against, nothing is sent.
            Shared.Dtos.Intercom originalIntercom = dataService.Data.Intercoms.GetIntercom(Data.Id, Data.SceneId);
            if (originalIntercom != null)
            {
                // Both queries are lazy, so they are evaluated against the panel lists each time
                // they are enumerated.
                IEnumerable<string> removedExpansions = originalIntercom.ExpansionPanels.Where(x => !Data.ExpansionPanels.Contains(x));
                IEnumerable<string> newExpansionPanels = Data.ExpansionPanels.Where(x => !originalIntercom.ExpansionPanels.Contains(x));
                if (removedExpansions != null && removedExpansions.Any())
                {
                    foreach (string expansion in removedExpansions)
                    {
                        // Releases run before adoptions, so panels leave this intercom before new
                        // ones join.
                        await apiService.SendCommandAsync(
                            ApiCommand.Create()
                                .Intercom(Data.Id)
                                .Release("ExpansionPanel", expansion));
                    }
                }
                if (newExpansionPanels != null && newExpansionPanels.Any())
                {
                    foreach (string newExpansion in newExpansionPanels)
                    {
                        Shared.Dtos.ExpansionPanel expansionPanel = dataService.Data.ExpansionPanels.GetExpansionPanel(newExpansion);
                        if (expansionPanel != null)
                        {
                            // The panel's stored IsAbove and Order are sent before it is adopted.
                            bool isAbove = expansionPanel.IsAbove;
                            int? order = expansionPanel.Order;
                            await apiService.SendCommandAsync(
                                ApiCommand.Create()
                                    .ExpansionPanel(newExpansion)
                                    .Update()
                                    .AddParameters("IsAbove", isAbove, "Order", order));
                            await apiService.SendCommandAsync(
                                ApiCommand.Create()
                                    .Intercom(Data.Id)
                                    .Adopt("ExpansionPanel", newExpansion));
                        }
                    }
                }
                // This loop covers every listed panel, including ones adopted just above.
                foreach (string id in Data.ExpansionPanels)
                {
                    Shared.Dtos.ExpansionPanel expansionPanel = dataService.Data.ExpansionPanels.GetExpansionPanel(id);
                    if (expansionPanel != null)
                    {
                        await apiService.SendCommandAsync(
                            ApiCommand.Create()
                                .ExpansionPanel(expansionPanel.Id)
                                .Update(expansionPanel));
                    }
                }
                ApiCommand command = ApiCommand.Create()
                    .Intercom(Data.Id)
                    .Update(Data);
                if (dataService.Data.DockerServers.Count > 0)
                {
                    // The Docker server is matched by host. If no host matches, a null
                    // DockerServer id is sent.
                    DockerServer dockerServer = dataService.Data.DockerServers.FirstOrDefault(x => x.Host == Data.DockerInstance);
                    command.AddParameter("DockerServer", dockerServer?.Id);

                    // A core index of -1 is sent as null rather than as -1.
                    if (Data.DockerCoreIndex == -1)
                    {
                        command.Parameters["DockerCoreIndex"] = null;
                    }
                    if (Data.DockerImageId != null)
                    {
                        command.AddParameter("DockerImageId", Data.DockerImageId);
                    }
                }
                await apiService.SendCommandAsync(command);
                Shared.Dtos.Firmware firmware = stateService.SelectedFirmware as Shared.Dtos.Firmware;
                // For example, a selected version "2.1" against a current "2.0" sends SETFIRMWARE.
                // A matching version or no selection sends nothing.
                if (firmware != null && Data.Firmware != firmware.Version)
                {
                    await apiService.SendCommandAsync(
                            ApiCommand.Create()
                                .System("SETFIRMWARE")
                                .AddParameters("INTERCOM", Data.Id, "VERSION", firmware?.Version));
                }
            }
        }
    }
}
