/*
 * Resolves a username/password pair for a device by type, covering panels, expansion panels, nodes
 * and web links. Each case first loads the type's defaults from configuration, with web links
 * defaulting to empty strings. If a deviceId is given, it then searches a snapshot of the matching
 * DataService collection by Id. It takes both credentials from the record when either of them is
 * non-empty. Callers get the defaults whenever the id is null or unmatched, or the record's
 * credentials are both empty.
 */
using Infinity.Shared;
using Infinity.Shared.Dtos;
using System.Linq;
using Microsoft.AspNetCore.WebUtilities;

namespace Infinity.Server.Services
{
    public class PanelSecurityService
    {
        Microsoft.Extensions.Configuration.IConfiguration configuration;

        DataService dataService;
        public PanelSecurityService(Microsoft.Extensions.Configuration.IConfiguration configuration, DataService dataService)
        {
            this.configuration = configuration;
            this.dataService = dataService;
        }
        /// <summary>
        /// The pair is taken as a unit: a record with only a username set returns that username
        /// together with its empty password, not the configured default password. Example:
        /// WebUsername "admin" and WebPassword "" yields ("admin", "") even if
        /// Panels:DefaultPassword is set.
        /// </summary>
        public (string username, string password) GetDeviceCredentials(PanelSecurityDeviceType panelSecurityDeviceType, string? deviceId = null)
        {
            // Both values stay null for a type with no case, and configuration lookups return null
            // for a missing key, so either returned string can be null.
            string? panelUsername = null;
            string? panelPassword = null;

            switch (panelSecurityDeviceType)
            {
                case PanelSecurityDeviceType.Panel:
                    panelUsername = configuration.GetValue<string>("Panels:DefaultUsername");
                    panelPassword = configuration.GetValue<string>("Panels:DefaultPassword");

                    if (deviceId != null)
                    {
                        // Intercoms bound to a scene (non-empty SceneId) are skipped, so only the
                        // standalone intercom with this Id supplies credentials.
                        var intercom = dataService.Data.Intercoms.ToArray().FirstOrDefault(x => x.Id == deviceId && string.IsNullOrEmpty(x.SceneId));

                        if(intercom !=null)
                        {
                            if (!string.IsNullOrEmpty(intercom.WebUsername) || !string.IsNullOrEmpty(intercom.WebPassword))
                            {
                                panelUsername = intercom.WebUsername;
                                panelPassword = intercom.WebPassword;
                            }
                        }
                     
                    }
                    break;

                case PanelSecurityDeviceType.ExpansionPanel:
                    panelUsername = configuration.GetValue<string>("Expansions:DefaultUsername");
                    panelPassword = configuration.GetValue<string>("Expansions:DefaultPassword");

                    if (deviceId != null)
                    {
                        var expPanel = dataService.Data.ExpansionPanels.ToArray().FirstOrDefault(x => x.Id == deviceId);

                        if (expPanel != null)
                        {
                            if (!string.IsNullOrEmpty(expPanel.WebUsername) || !string.IsNullOrEmpty(expPanel.WebPassword))
                            {
                                panelUsername = expPanel.WebUsername;
                                panelPassword = expPanel.WebPassword;
                            }
                        }

                    }
                    break;

                case PanelSecurityDeviceType.Node:
                    panelUsername = configuration.GetValue<string>("Nodes:DefaultUsername");
                    panelPassword = configuration.GetValue<string>("Nodes:DefaultPassword");

                    if (deviceId != null)
                    {
                        var node = dataService.Data.Nodes.ToArray().FirstOrDefault(x => x.Id == deviceId);

                        if (node != null)
                        {
                            if (!string.IsNullOrEmpty(node.LwrpUsername) || !string.IsNullOrEmpty(node.LwrpPassword))
                            {
                                panelUsername = node.LwrpUsername;
                                panelPassword = node.LwrpPassword;
                            }
                        }

                    }
                    break;

                case PanelSecurityDeviceType.WebLink:
                    // Web links have no configured defaults; without a matching record that has
                    // credentials, both values are empty strings.
                    panelUsername = "";
                    panelPassword = "";

                    if (deviceId != null)
                    {
                        var webLink = dataService.Data.WebLinks.ToArray().FirstOrDefault(x => x.Id == deviceId);

                        if (webLink != null)
                        {
                            if (!string.IsNullOrEmpty(webLink.Username) || !string.IsNullOrEmpty(webLink.Password))
                            {
                                panelUsername = webLink.Username;
                                panelPassword = webLink.Password;
                            }
                        }

                    }
                    break;
            }
            return (panelUsername, panelPassword);
        }



    }
}
