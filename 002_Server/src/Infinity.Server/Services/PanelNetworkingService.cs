/*
 * Resolves the web port for a panel or expansion panel: the configured default from
 * Panels:DefaultWebPort, replaced by the WebPort of the matching DataService record when one is
 * found.
 */
using Infinity.Shared;
using Infinity.Shared.Dtos;
using System.Linq;
using Microsoft.AspNetCore.WebUtilities;

namespace Infinity.Server.Services
{
    public class PanelNetworkingService
    {
        Microsoft.Extensions.Configuration.IConfiguration configuration;

        DataService dataService;
        public PanelNetworkingService(Microsoft.Extensions.Configuration.IConfiguration configuration, DataService dataService)
        {
            this.configuration = configuration;
            this.dataService = dataService;
        }

        /// <summary>
        /// Returns null for device types without a case, and also when the configuration key is
        /// absent and no record matches.
        /// </summary>
        public int? GetDeviceCredentials(PanelNetworkingDeviceType panelNetworkingDeviceType, string? deviceId)
        {
            int? panelPort = null;

            switch (panelNetworkingDeviceType)
            {
                case PanelNetworkingDeviceType.Panel:
                    panelPort = configuration.GetValue<int?>("Panels:DefaultWebPort");

                    if (deviceId != null)
                    {
                        // Only intercoms with an empty SceneId are considered, and the first match
                        // by Id wins; the search runs over a snapshot array.
                        var intercom = dataService.Data.Intercoms.ToArray().FirstOrDefault(x => x.Id == deviceId && string.IsNullOrEmpty(x.SceneId));

                        if (intercom != null)
                        {
                            // Unlike the password lookups, the record's WebPort replaces the
                            // default without any emptiness check.
                            panelPort = intercom.WebPort;
                        }

                    }
                    break;

                case PanelNetworkingDeviceType.ExpansionPanel:
                    panelPort = configuration.GetValue<int?>("Panels:DefaultWebPort");

                    if (deviceId != null)
                    {
                        var expPanel = dataService.Data.ExpansionPanels.ToArray().FirstOrDefault(x => x.Id == deviceId);

                        if (expPanel != null)
                        {
                            panelPort = expPanel.WebPort;
                        }

                    }
                    break;

            }

            return panelPort;
        }
    }
}
