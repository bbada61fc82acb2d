/*
 * Handles expansion-panel commands by adding, updating, removing and querying entries in
 * dataService.Data.ExpansionPanels. Most follow-on work is done by sending more commands through
 * commandPipelineService instead of editing other collections directly. Examples are releasing the
 * panel from intercoms, renaming node references, dropping renderers, manual adverts and LWRP
 * connections. After the operator runs, the panel's API is cached in ApiCache.DeviceApis if it is
 * not there yet. The panel's IP-exclusion flag is then recomputed and copied onto the command's
 * parameters.
 */
#pragma warning disable
using System; 
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Reflection;
using Infinity.CodeGen;
using Infinity.Shared;
using Infinity.Shared.Helpers;
using Infinity.Shared.Dtos;
using Newtonsoft.Json;

using DataService = Infinity.Server.Services.DataService;
#pragma warning restore

namespace Infinity.Server.Services.CommandPipeline.CommandProcessors
{
    public class ExpansionPanelCommandProcessor : ICommandProcessor
    {
        /// <summary>
        /// These injected services are assigned only in the constructor; no other code here
        /// replaces them.
        /// </summary>
        private DataService dataService;
        private Server.Services.InfinityApi.InfinityApiService apiService;
        private CommandPipelineService commandPipelineService;
        private Server.Services.Renderers.RendererService rendererService;
        private Server.Services.Security.SecurityService securityService;
        private Server.Services.LivewireAdvertisement.ILivewireAdvertisementService livewireAdvertisementService;
        private Microsoft.Extensions.Configuration.IConfiguration configuration;

        public ExpansionPanelCommandProcessor(DataService dataService, Server.Services.InfinityApi.InfinityApiService apiService, CommandPipelineService commandPipelineService, Server.Services.Renderers.RendererService rendererService, Server.Services.Security.SecurityService securityService, Server.Services.LivewireAdvertisement.ILivewireAdvertisementService livewireAdvertisementService, Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            this.dataService = dataService;
            this.apiService = apiService;
            this.commandPipelineService = commandPipelineService;
            this.rendererService = rendererService;
            this.securityService = securityService;
            this.livewireAdvertisementService = livewireAdvertisementService;
            this.configuration = configuration;
            // CommandString has no setter, so this value is fixed for the life of the processor.
            CommandString = CommandStrings.ExpansionPanel;
        }

        [Infinity.Shared.Dtos.Attributes.Ignore]
        public CommandStrings CommandString { get; }

        public async Task ProcessCommandAsync(ICommand command)
        {
            var id = command.Id;
            // The IP address is read before the operator runs, so Remove still has the address the
            // panel had before its record was deleted.
            var ipAddress = string.IsNullOrEmpty(id) ? null : dataService.Data.ExpansionPanels.GetExpansionPanel(id)?.IpAddress;
            string sceneId = command.GetParameter<string>("SCENEID");

            // This lookup runs before the switch. For Add it is null unless the id already
            // existed, and after Remove it still holds the removed object, so the code after the
            // switch works on that object.
            var targetExpansion = dataService.Data.ExpansionPanels.GetExpansionPanel(id);

            switch (command.CommandOperator)
            {
                case CommandOperators.Add: await PerformAddAsync(command); break;
                case CommandOperators.Update: await PerformUpdate(command, id, targetExpansion); break;
                case CommandOperators.Remove:
                    // An id with no matching panel makes Remove do nothing here, and no reply is
                    // sent from this method.
                    if (targetExpansion != null)
                    {
                        await PerformRemove(dataService, commandPipelineService, securityService, command, id, ipAddress, targetExpansion.LwrpPort);
                    }
                    break;
                case CommandOperators.Query: await CommandProcessorHelpers.PerformQueryAsync<ExpansionPanel>(dataService.Data.ExpansionPanels, id, sceneId, apiService, command.Origin); break;
            }

            // This uses the id captured before the switch, so an id generated inside
            // PerformAddAsync is not seen by this step.
            if (!string.IsNullOrEmpty(id))
            {
                CacheApi(dataService, id, sceneId);
            }

            if (targetExpansion != null)
            {
                // The flag is true only when the panel has an IP address and CheckIPExclusions
                // returns false for it. A null or empty address leaves the flag false.
                targetExpansion.IsIpExcluded = !string.IsNullOrEmpty(targetExpansion.IpAddress) && !livewireAdvertisementService.CheckIPExclusions(System.Net.IPAddress.Parse(targetExpansion.IpAddress));
                // The flag is written straight into the parameters so that it travels with the
                // command after processing.
                command.Parameters["IsIpExcluded"] = targetExpansion.IsIpExcluded;
            }

        }

        /// <summary>
        /// An API is built only when none is cached for this id, so later commands on the same
        /// panel reuse the existing entry. GetValue&lt;bool&gt; gives false when "Panels:FilterCus"
        /// is not configured.
        /// </summary>
        private void CacheApi(DataService dataService, string id, string sceneId)
        {
            if (!Server.Services.IntercomApi.ApiCache.DeviceApis.ContainsKey(id))
            {
                var intercom = dataService.Data.ExpansionPanels.GetExpansionPanel(id);
                if (intercom != null)
                {
                    var api = Server.Services.IntercomApi.ApiD.FromIntercom(intercom, dataService, configuration.GetValue<bool>("Panels:FilterCus"));
                    // A freshly built API is marked Changed, as PerformUpdate also does when a
                    // panel comes online.
                    api.Changed = true;
                    Server.Services.IntercomApi.ApiCache.DeviceApis[id] = api;
                }
            }
        }

        /// <summary>
        /// Removal runs in a fixed order: detach from intercoms, drop the matching manual advert,
        /// then delete the panel record and its LWRP connection. The address and port come from the
        /// caller because they were read before the record goes away.
        /// </summary>
        private async Task PerformRemove(DataService dataService, CommandPipelineService commandPipelineService, Server.Services.Security.SecurityService securityService, ICommand command, string id, string ipAddress, int? lwrpPort)
        {
            await DetatchExpansionsFromPanels(dataService, commandPipelineService, id);
            await RemoveManualAdverts(dataService, commandPipelineService, ipAddress, lwrpPort);
            await RemoveLwrpConnection(dataService, commandPipelineService, securityService, command, id, ipAddress, lwrpPort);
        }

        private async Task DetatchExpansionsFromPanels(DataService dataService, CommandPipelineService commandPipelineService, string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                // ToArray takes a snapshot, so the release commands below do not enumerate the
                // live collection. Only intercoms with a null or empty SceneId that list this id
                // are released, one awaited command each.
                var panels = dataService.Data.Intercoms.ToArray().Where(x => string.IsNullOrEmpty(x.SceneId) && x.ExpansionPanels.Contains(id)).ToList();

                foreach (var panel in panels)
                {
                    await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Intercom(panel.Id).Release("ExpansionPanel", id), this);
                }
            }
        }

        private async Task RemoveLwrpConnection(DataService dataService, CommandPipelineService commandPipelineService, Server.Services.Security.SecurityService securityService, ICommand command, string id, string ipAddress, int? lwrpPort)
        {
            // The LWRP connection is removed only if the helper reports the panel was removed. The
            // removal is enqueued, not executed, so it runs later in the pipeline.
            var isRemoved = await CommandProcessorHelpers.PerformRemove(dataService.Data.ExpansionPanels, id, null, command, commandPipelineService, dataService, securityService);
            if (isRemoved)
            {
                commandPipelineService.EnqueueCommand(ApiCommand.Create().Lwrp(ipAddress, lwrpPort).Remove(), this);
            }
        }

        private async Task RemoveManualAdverts(DataService dataService, CommandPipelineService commandPipelineService, string ipAddress, int? lwrpPort)
        {
            // Only the first manual advert with the same IP address and LWRP port is removed.
            var row = dataService.Data.ManualAdverts.ToList().FirstOrDefault(x => x.IpAddress == ipAddress && x.LwrpPort == lwrpPort)?.Id;

            if (row != null)
            {
                await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().ManualAdvert(row).Remove(), this);
            }
        }

        private async Task PerformUpdate(ICommand command, string id, ExpansionPanel targetExpansion)
        {
            if (targetExpansion != null)
            {
                // These values are captured before PerformUpdate because the comparisons below
                // read targetExpansion after the update has been applied to it.
                var originalName = targetExpansion.Name;
                var originalWebUserName = targetExpansion.WebUsername;
                var originalWebPassword = targetExpansion.WebPassword;
                var originalIsOnline = targetExpansion.IsOnline;

                CommandProcessorHelpers.PerformUpdate(dataService.Data.ExpansionPanels, id, command);

                if(targetExpansion.Id != null)
                {
                    // The cached API is marked Changed only on a transition to online. For
                    // example, false to true flags it, while true to false or true to true does
                    // not.
                    if (targetExpansion.IsOnline && originalIsOnline != targetExpansion.IsOnline && Server.Services.IntercomApi.ApiCache.DeviceApis.TryGetValue(targetExpansion.Id, out var panelApi))
                    {
                        panelApi.Changed = true;
                    }

                    // A change of web username or password clears IsUnAuthorized through a nested
                    // Update command, then removes the LWRP connection for the panel's current
                    // address and port.
                    if (originalWebPassword != targetExpansion.WebPassword || originalWebUserName != targetExpansion.WebUsername)
                    {
                        await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().ExpansionPanel(targetExpansion.Id).Update().AddParameter("IsUnAuthorized", false), this);
                        await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Lwrp(targetExpansion.IpAddress, targetExpansion.LwrpPort).Remove(), this);
                    }
                }

                // Renames are propagated whether or not the panel has an Id.
                await FixPanelNodeItems(targetExpansion, originalName);

                // When the panel is set to DoNotRender, each renderer whose DeviceId equals this
                // id is removed by its own awaited command.
                if (targetExpansion.DoNotRender)
                {
                    var renderers = dataService.Data.Renderers.Where(x => x.DeviceId == id).ToArray();

                    if (renderers != null && renderers.Length > 0)
                    {
                        foreach (var renderer in renderers)
                        {
                            await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Renderer(renderer.Id).Remove(), this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Propagation happens only when the name actually changed. References are matched by the
        /// old name and rewritten, in order, for sources, destinations, GPI functions and GPO
        /// functions.
        /// </summary>
        private async Task FixPanelNodeItems(ExpansionPanel targetExpansion, string originalName)
        {
            if (targetExpansion != null)
            {
                if (targetExpansion.Name != originalName)
                {
                    await FixSources(targetExpansion, originalName);
                    await FixDestinations(targetExpansion, originalName);
                    await FixGpiFunctions(targetExpansion, originalName);
                    await FixGpoFunctions(targetExpansion, originalName);
                }
            }
        }

        /// <summary>
        /// GPO functions are matched on Node equal to the old name, and their Node is set to the
        /// new name.
        /// </summary>
        private async Task FixGpoFunctions(ExpansionPanel targetExpansion, string originalName)
        {
            if (targetExpansion != null)
            {
                foreach (var function in dataService.Data.GpoFunctions)
                {
                    if (function.Node == originalName)
                    {
                        await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().GpoFunction(function.Id).Update().AddParameter("Node", targetExpansion.Name), this);
                    }
                }
            }
        }

        /// <summary>
        /// GPI functions keep the panel's name in IntercomId, so that field is compared with the
        /// old name and updated.
        /// </summary>
        private async Task FixGpiFunctions(ExpansionPanel targetExpansion, string originalName)
        {
            if (targetExpansion != null)
            {
                foreach (var function in dataService.Data.GpiFunctions)
                {
                    if (function.IntercomId == originalName)
                    {
                        await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().GpiFunction(function.Id).Update().AddParameter("IntercomId", targetExpansion.Name), this);
                    }
                }
            }
        }

        /// <summary>
        /// Destinations are matched on Node, and one awaited Update command is sent per matching
        /// destination.
        /// </summary>
        private async Task FixDestinations(ExpansionPanel targetExpansion, string originalName)
        {
            if (targetExpansion != null)
            {
                foreach (var destination in dataService.Data.Destinations)
                {
                    if (destination.Node == originalName)
                    {
                        await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Destination(destination.Id).Update().AddParameter("Node", targetExpansion.Name), this);
                    }
                }
            }
        }

        /// <summary>
        /// Sources are matched on Node equal to the old name, and their Node is set to the new
        /// name.
        /// </summary>
        private async Task FixSources(ExpansionPanel targetExpansion, string originalName)
        {
            if (targetExpansion != null)
            {
                foreach (var source in dataService.Data.Sources)
                {
                    if (source.Node == originalName)
                    {
                        await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Source(source.Id).Update().AddParameter("Node", targetExpansion.Name), this);
                    }
                }
            }
        }

        private async Task PerformAddAsync(ICommand command)
        {
            if (string.IsNullOrEmpty(command.Id))
            {
                // A generated id is written back to the command, so the add paths and any reply
                // use it.
                command.Id = Data.GenerateId();
            }
            var isManual = command.GetParameter<bool>("IsManual");

            if (isManual == true)
            {
                await AddManualExpansionPanelAsync(command);
            }
            else
            {
                await AddRealExpansionPanelAsync(command);
            }
        }

        /// <summary>
        /// A manual panel is built from the command's own parameters. A failed ErrorCheck or a
        /// duplicate id replies with the error, while a successful add sends no reply from here.
        /// </summary>
        private async Task AddManualExpansionPanelAsync(ICommand command)
        {
            ExpansionPanel newExpansion = new ExpansionPanel(command) { Id = command.Id };

            if (!string.IsNullOrEmpty(newExpansion.Id))
            {
                if (newExpansion.ErrorCheck(command))
                {
                    command.HasError = true;
                    await apiService.ReplyAsync(command, command.Origin);
                }
                else if (dataService.Data.ExpansionPanels.IdExists(newExpansion.Id))
                {
                    command.AddError($"ID {newExpansion.Id} has already been used");
                    await apiService.ReplyAsync(command, command.Origin);
                }
                else
                {
                    dataService.Data.ExpansionPanels.Add(newExpansion);
                }
            }
        }

        /// <summary>
        /// An IpAddress parameter is required. Creation happens only when command.Meta is an ApiD
        /// whose Main.Type is 3; any other Meta or type adds nothing and records no error.
        /// </summary>
        private async Task AddRealExpansionPanelAsync(ICommand command)
        {
            var ipAddress = command.GetParameter<string>("IpAddress");

            if (!string.IsNullOrEmpty(ipAddress))
            {
                if (command.Meta is Server.Services.IntercomApi.ApiD apiD)
                {
                    switch (apiD.Main.Type)
                    {
                        case 3: await CreateExpansionPanelAsync(apiD, ipAddress, command); break;
                    }
                }
            }
            else
            {
                // A missing address is recorded on the command, but no reply is sent from this
                // method.
                command.AddError("Missing IpAddress");
            }
        }

        private async Task CreateExpansionPanelAsync(Server.Services.IntercomApi.ApiD expansionPanelApiMap, string ipAddress, ICommand command)
        {
            var id = command.Id;

            if (!string.IsNullOrEmpty(id))
            {
                // A duplicate id is rejected with an immediate reply, and no new panel is built.
                if (dataService.Data.ExpansionPanels.IdExists(id))
                {
                    command.AddError($"Intercom id {id} has already been used");
                    await apiService.ReplyAsync(command, command.Origin);
                }
                else
                {
                    // The panel is built from the discovered API map with the given address, and
                    // the command's id then replaces whatever id the map produced.
                    var newExpansion = expansionPanelApiMap.ToDataExpansion(null, ipAddress);
                    newExpansion.Id = id;
                    if (!string.IsNullOrEmpty(newExpansion.Id))
                    {
                        var existingIntercom = dataService.Data.ExpansionPanels.GetExpansionPanel(newExpansion.Id);

                        // If a panel with this id is found, it is brought online with the new
                        // address and budget instead of adding a second record.
                        if (existingIntercom != null)
                        {
                            existingIntercom.IsOnline = true;
                            existingIntercom.IpAddress = ipAddress;
                            // The render budget is the type's base budget minus the renderers the
                            // device already reports. For example, a base of 8 with 3 renderers
                            // gives 5.
                            existingIntercom.RenderBudget = rendererService.GetBaseRenderBudget(existingIntercom.Type) - expansionPanelApiMap.Renderers.Count;
                            // The keys are upper-cased, so the command parameters are stored as
                            // ISONLINE and RENDERBUDGET.
                            command.Parameters.AddOrUpdate("IsOnline".ToUpper(), existingIntercom.IsOnline);
                            command.Parameters.AddOrUpdate("RenderBudget".ToUpper(), existingIntercom.RenderBudget);
                            command.Id = newExpansion.Id;
                        }
                        else
                        {
                            // To(command) runs before IsOnline, IpAddress and RenderBudget are
                            // assigned, so it sees the values from the API map. IsOnline and
                            // RenderBudget are written to the parameters explicitly afterwards.
                            newExpansion.To(command);
                            command.Id = newExpansion.Id;
                            newExpansion.IsOnline = true;
                            newExpansion.IpAddress = ipAddress;
                            newExpansion.RenderBudget = rendererService.GetBaseRenderBudget(newExpansion.Type) - expansionPanelApiMap.Renderers.Count;
                            command.Parameters.AddOrUpdate("IsOnline".ToUpper(), newExpansion.IsOnline);
                            command.Parameters.AddOrUpdate("RenderBudget".ToUpper(), newExpansion.RenderBudget);
                            dataService.Data.ExpansionPanels.Add(newExpansion);
                        }
                    }
                }
            }
        }
    }
}
