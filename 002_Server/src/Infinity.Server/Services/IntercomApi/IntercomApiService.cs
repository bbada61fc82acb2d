/*
 * Builds intercom API payloads from the device model, caches them per device ID, and pushes
 * changed ones to the devices over HTTP. GenerateNewApis rebuilds the payload for every online,
 * non-manual device that already has a cache entry, and flags the entry Changed when it differs
 * from the cached one. UploadApisAsync then walks the cache and sends the payloads of eligible
 * devices concurrently, using per-device credentials and port. A failed send puts the intercom
 * into an error state and queues commands to publish that change, while HTTP clients are shared
 * through a static cache keyed by credentials.
 */
using Infinity.Server.Services.CommandPipeline;
using Infinity.Server.Services.LivewireAdvertisement;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Json;
using System.Net.NetworkInformation;

namespace Infinity.Server.Services.IntercomApi
{
    /// <summary>
    /// One HttpClient per credential pair is kept for the life of the process, so repeated uploads
    /// with the same username and password reuse the same handler and connection pool.
    /// </summary>
    public static class HttpClientFactory
    {
        private static readonly ConcurrentDictionary<string, HttpClient> clients = new ConcurrentDictionary<string, HttpClient>();

        public static void ClearClients()
        {
            if (clients != null)
            {
                // After clearing, the next GetClient call for any credentials builds a fresh
                // client and handler.
                clients.Clear();
            }
        }

        public static HttpClient GetClient(string username, string password)
        {
            // The key joins username and password, so a changed password for the same user
            // produces a separate client instead of reusing one built with the old credentials.
            var key = $"{username}:{password}";
            // Under concurrent first calls for the same key, the factory may run more than once,
            // but only one resulting client is stored and returned to every caller.
            return clients.GetOrAdd(key, _ =>
            {
                var handler = new HttpClientHandler
                {
                    Credentials = new System.Net.NetworkCredential(username, password)
                };
                // The timeout constant is read as milliseconds.
                return new HttpClient(handler)
                {
                    Timeout = TimeSpan.FromMilliseconds(ApiClient.INTERCOM_API_TIMEOUT)
                };
            });
        }
    }

    public class IntercomApiService
    {
        #region Constructor and Dependencies

        private readonly DataService DataService;
        private readonly IServiceProvider ApplicationContext;
        private readonly PanelSecurityService PanelSecurityService;
        private readonly PanelNetworkingService PanelNetworkingService;
        private readonly ILogger<IntercomApiService> log;
        private readonly IConfiguration config;
        // ReSharper disable once ConvertToPrimaryConstructor

        public IntercomApiService(DataService dataService, IServiceProvider provider, PanelSecurityService panelSecurityService, PanelNetworkingService panelNetworkingService, 
            ILogger<IntercomApiService> log, IConfiguration configuration)
        {
            DataService = dataService;
            ApplicationContext = provider;
            PanelSecurityService = panelSecurityService;
            this.PanelNetworkingService = panelNetworkingService;
            this.log = log;
            this.config = configuration;
        }
        #endregion

        #region Interface
        /// <summary>
        /// (Re)Generates API objects for devices.
        /// </summary>
        /// <param name="command">The input command.</param>
        /// <returns>True if successful; false otherwise.</returns>
        public bool GenerateNewApis(ICommand command)
        {
            List<IDevice> devices = new();
            // get all devices
            devices.AddRange(this.DataService.Data.Intercoms.GetLiveIntercoms() as IEnumerable<IDevice>);
            devices.AddRange(this.DataService.Data.ExpansionPanels as IEnumerable<IDevice>);
            // Manual and offline devices are dropped before any comparison, so they never get a
            // regenerated payload here.
            devices.RemoveAll(x => x.IsManual || !x.IsOnline);

            // Check: is this a voip grouping update?
            if (command.CommandString == CommandStrings.Intercom && command.CommandOperator == CommandOperators.GroupUpdate)
            {
                // Go fast stripes on this one:
                Intercom groupingIntercom = this.DataService.Data.Intercoms.GetIntercom(command.Id);
                // Only a device whose payload is already cached can take the narrow path; a
                // missing intercom or cache entry leaves the full device list in place.
                if (groupingIntercom != null && !string.IsNullOrEmpty(groupingIntercom.Id) && ApiCache.DeviceApis.TryGetValue(groupingIntercom.Id, out ApiD proposedApi))
                {
                    // Ensure the name gets updated 1st.
                    var proposedName = proposedApi.Main.Label;
                    var commandName = command.GetParameter<string>("Name");
                    // With a cached label of "Studio A" and a Name parameter of "Studio A", only
                    // the device named by command.Id stays in the list; a different name keeps all
                    // devices for the full comparison.
                    if (proposedName == commandName)
                    {
                        devices.RemoveAll(x => x.Id != command.Id);
                    }
                }
            }

            // unAuth intercoms shouldn't get updated automatically.
            // manual beltpacks will always appear offline.
            Parallel.ForEach(devices, device =>
            {
                // Devices with no cache entry are skipped, so this method only replaces existing
                // entries and never adds new ones; iterations run in parallel, each writing only
                // its own device's slot.
                if (device != null && !string.IsNullOrEmpty(device.Id) && ApiCache.DeviceApis.TryGetValue(device.Id, out ApiD currentApi))
                {
                    ApiDSub oldApi = currentApi as ApiDSub;

                    // We need to have the old one to put the new one inside.
                    ApiDSub newApi = ApiD.FromIntercom(device, this.DataService, config.GetValue<Boolean>("Panels:FilterCus"));                    
                    // This relies on the payload's value-based Equals, so an unchanged device
                    // leaves both the cached object and its Changed flag untouched.
                    var isEqual = oldApi.Equals(newApi);
                    if (!isEqual)
                    {
                        log.LogInformation("API change detected {id} {ipAddress}", device.Id, device.IpAddress);

                        // Changed is what UploadApisAsync checks to decide which devices need a
                        // push when it is not uploading to all panels.
                        newApi.Changed = true;
                        ApiCache.DeviceApis[device.Id] = (ApiD)newApi;
                    }                    
                }
            });

            // Returns true in every path that completes; an exception in any iteration propagates
            // from Parallel.ForEach as an AggregateException.
            return true;
        }

        /// <summary>
        /// Copying Dashboard from the old payload means the new one carries whatever value the old
        /// one held for that field.
        /// </summary>
        public static void EnsureUntrackedEquality(ApiDSub oldApi, ApiDSub newApi)
        {
            // These are untracked fields. They are changed on the intercom directly and cannot be saved to the panel.
            newApi.Main.Dashboard = oldApi.Main.Dashboard;
        }

        public static void EnsureAudioEquality(ApiDSub oldApi, ApiDSub newApi)
        {
            // This is done for parsing reasons.  Get rid of it afterwards.
            if (newApi.Main.Audio != null && newApi.Main.Audio.ProgramSource != null)
            {
                // A program source with neither a label nor a channel is treated as absent, and
                // nulling it on both payloads puts an empty source and a missing one into the same
                // form.
                if (String.IsNullOrEmpty(newApi.Main.Audio.ProgramSource.Label) && String.IsNullOrEmpty(newApi.Main.Audio.ProgramSource.LivewireChannel))
                {
                    newApi.Main.Audio.ProgramSource = null;
                }
            }

            if (oldApi.Main.Audio != null && oldApi.Main.Audio.ProgramSource != null)
            {
                if (String.IsNullOrEmpty(oldApi.Main.Audio.ProgramSource.Label) && String.IsNullOrEmpty(oldApi.Main.Audio.ProgramSource.LivewireChannel))
                {
                    oldApi.Main.Audio.ProgramSource = null;
                }
            }
        }

        public async Task UploadApisAsync(bool allPanels)
        {            
            Stopwatch sw = Stopwatch.StartNew();
            var tasks = new List<Task>();
            // With an empty cache no upload tasks are created, so the method only logs a warning
            // and finishes.
            if (!ApiCache.DeviceApis.IsEmpty)
            {
                foreach (var api in ApiCache.DeviceApis)
                {
                    var deviceId = api.Key;
                    var targetDevice = GetDevice(api, deviceId);
                    if (targetDevice != null)
                    {
                        // LastError is cleared for every device found in the cache, including
                        // those that end up not being uploaded; a failed upload may set it again
                        // through HandleErrorReason.
                        targetDevice.LastError = string.Empty;
                    }
                    var newApi = api.Value;
                    // && binds tighter than ||, so this reads (ID non-empty and Changed) or
                    // allPanels, followed by the eligibility check: with allPanels true and
                    // Changed false an eligible device is still uploaded, while with allPanels
                    // false only changed entries go out.
                    if (targetDevice != null && (!string.IsNullOrEmpty(deviceId) && newApi.Changed || allPanels) && IsUploadElligable(targetDevice))
                    {
                        // Uploads are started without being awaited, so all eligible devices are
                        // pushed concurrently and awaited together below.
                        tasks.Add(ProcessDeviceTask(api, targetDevice, newApi));
                    }
                }
            }
            else
            {
                this.log.LogWarning("ApiCache empty.");
            }

            await Task.WhenAll(tasks);
            sw.Stop();
        }

        private async Task ProcessDeviceTask(KeyValuePair<string, ApiD> api, IDevice targetDevice, ApiD newApi)
        {
            // Docker-provisioned intercoms without an IP address are skipped entirely, leaving
            // their error state untouched.
            if (targetDevice is Intercom intercom && intercom.ProvisionOnDocker && string.IsNullOrEmpty(intercom.IpAddress))
            {
                // Dead docker intercoms should not get set to an error state.
                return;
            }

            string error;
            try
            {
                // A Main.Type of 3 selects expansion-panel credentials and port, and every other
                // type uses the panel ones, matching the lookup in GetDevice.
                var securityDeviceType = (api.Value.Main.Type == 3) ? PanelSecurityDeviceType.ExpansionPanel : PanelSecurityDeviceType.Panel; // repset
                var (username, password) = this.PanelSecurityService.GetDeviceCredentials(securityDeviceType, targetDevice.Id);
                var networkingDeviceType = (api.Value.Main.Type == 3) ? PanelNetworkingDeviceType.ExpansionPanel : PanelNetworkingDeviceType.Panel; // repset
                var port = PanelNetworkingService.GetDeviceCredentials(networkingDeviceType, targetDevice.Id);
                // A successful put returns at once; a failure reply or a thrown exception falls
                // through to the error handling below.
                var (success, errorMessage) = await ApiClient.PutAsync(targetDevice, newApi, username, password, port, log);
                if (!success)
                {
                    error = errorMessage;
                }
                else
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }

            // An empty failure message is replaced, so the recorded error is never blank.
            if (string.IsNullOrEmpty(error))
            {
                error = "Empty Reply";
            }

            if (!string.IsNullOrEmpty(error))
            {
                HandleErrorReason(targetDevice, $"Failed in pushing api to {targetDevice.IpAddress}: {error}");
            }
        }

        private static bool IsUploadElligable(IDevice targetDevice)
        {
            // A device qualifies only when it is online, reports valid firmware, is authorized,
            // not manual and not already in error; a device that does not implement IHasFirmware
            // never qualifies.
            return targetDevice.IsOnline
                && targetDevice is IHasFirmware fwDevice
                && fwDevice.IsFirmwareValid
                && !targetDevice.IsUnAuthorized
                && !targetDevice.IsManual
                && !targetDevice.IsErrorState;
        }

        private void HandleErrorReason(IDevice targetDevice, String errorReason)
        {
            // The device is looked up among intercoms only, so if its ID is not found there,
            // nothing is recorded.
            Intercom intercom = this.DataService.Data.Intercoms.GetIntercom(targetDevice.Id);
            if (intercom != null)
            {
                // Only an online intercom is changed; marking it offline means a repeated failure
                // enqueues nothing more until it is online again, and IsErrorState keeps
                // IsUploadElligable from selecting it.
                if (intercom.IsOnline && !String.IsNullOrEmpty(errorReason))
                {
                    intercom.LastError = RemoveNewLines(errorReason);
                    intercom.IsErrorState = true;
                    intercom.IsOnline = false;
                    var pipeline = this.ApplicationContext.GetRequiredService<CommandPipelineService>();
                    // Queues an update command carrying the modified intercom, so the new error
                    // state goes through the command pipeline.
                    pipeline.EnqueueCommand(
                        ApiCommandHelpers.Update(ApiCommandHelpers.Intercom(ApiCommand.Create(), targetDevice.Id), intercom)
                        , this);

                    if (targetDevice is ILwrpSource lwrpTarget)
                    {
                        // For a device that is an LWRP source, a remove command for its address
                        // and LWRP port is queued as well, with the error text attached as an
                        // ERROR parameter.
                        pipeline.EnqueueCommand(
                            ApiCommandHelpers.AddParameter(ApiCommandHelpers.Remove(ApiCommandHelpers.Lwrp(ApiCommand.Create(), targetDevice.IpAddress, lwrpTarget.LwrpPort)), "ERROR", errorReason)
                            , this);
                    }

                    this.ApplicationContext.GetRequiredService<ILivewireAdvertisementService>();
                }
            }
        }

        private IDevice GetDevice(KeyValuePair<string, ApiD> api, string deviceId)
        {
            IDevice targetDevice;
            // Entries of type 3 are resolved among expansion panels and all others among
            // intercoms; either lookup may return null, which callers treat as no device.
            if (api.Value.Main.Type != 3) // repset
            {
                targetDevice = this.DataService.Data.Intercoms.GetIntercom(deviceId);
            }
            else
            {
                targetDevice = this.DataService.Data.ExpansionPanels.GetExpansionPanel(deviceId);
            }

            return targetDevice;
        }
        #endregion

        #region Private Methods

        private static String RemoveNewLines(String input)
        {
            // \r\n is removed before \n so both kinds of line break vanish, turning "a\r\nb\nc"
            // into "abc"; a lone \r is left in place.
            var first = input.Replace("\r\n", "");
            var last = first.Replace("\n", "");
            return last;
        }
        #endregion
    }
}
