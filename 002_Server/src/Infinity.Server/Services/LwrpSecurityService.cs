/*
 * Resolves the password for a device by device type. It starts from a configured default for that
 * type and replaces it with the password stored on the matching intercom, expansion panel or node
 * record, when that record exists and its password is non-empty. Configuration supplies the
 * defaults and DataService supplies the per-device records. The result is null when neither source
 * gives a value or the type has no case.
 */
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.WebUtilities;

namespace Infinity.Server.Services
{
    public class LwrpSecurityService
    {
        Microsoft.Extensions.Configuration.IConfiguration configuration;

        DataService dataService;
        public LwrpSecurityService(Microsoft.Extensions.Configuration.IConfiguration configuration, DataService dataService)
        {
            this.configuration = configuration;
            this.dataService = dataService;
        }

        /// <summary>
        /// Returns the per-device password if one is set, else the type's configured default. A
        /// null deviceId skips the lookup, so the default is returned. Example: a Node whose
        /// LwrpPassword is empty yields the value of Nodes:DefaultPassword.
        /// </summary>
        public string? GetLwrpPassword(LwrpSecurityDeviceType panelSecurityDeviceType, string? deviceId)
        {
            string? panelPassword = null;

            // Any enum value without a case leaves panelPassword null.
            switch (panelSecurityDeviceType)
            {
                case LwrpSecurityDeviceType.Panel:
                    panelPassword = configuration.GetValue<string>("Panels:DefaultPassword");

                    if (deviceId != null)
                    {
                        var intercom = dataService.Data.Intercoms.GetIntercom(deviceId, null);

                        if (intercom != null)
                        {
                            // An empty stored password does not clear the default, so a record
                            // only overrides it when it actually holds a password.
                            if (!string.IsNullOrEmpty(intercom.WebPassword))
                            {
                                panelPassword = intercom.WebPassword;
                            }
                        }

                    }
                    break;

                case LwrpSecurityDeviceType.ExpansionPanel:
                    panelPassword = configuration.GetValue<string>("Expansions:DefaultPassword");

                    if (deviceId != null)
                    {
                        var expPanel = dataService.Data.ExpansionPanels.GetExpansionPanel(deviceId);

                        if (expPanel != null)
                        {
                            if (!string.IsNullOrEmpty(expPanel.WebPassword))
                            {
                                panelPassword = expPanel.WebPassword;
                            }
                        }

                    }
                    break;

                case LwrpSecurityDeviceType.Node:
                    panelPassword = configuration.GetValue<string>("Nodes:DefaultPassword");

                    if (deviceId != null)
                    {
                        var node = dataService.Data.Nodes.GetNode(deviceId);

                        if (node != null)
                        {
                            if (!string.IsNullOrEmpty(node.LwrpPassword))
                            {
                                panelPassword = node.LwrpPassword;
                            }
                        }

                    }
                    break;
            }

            return panelPassword;
        }
    }
}
