/*
 * Handles commands addressed to CommandStrings.System, choosing an action by the command's Id and
 * working against the shared in-memory model held by DataService. Most actions turn into further
 * ApiCommands sent back through CommandPipelineService with this processor as origin, so every
 * change travels the same path as client edits. Scene application copies each scene member onto
 * its live counterpart, an item with the same Id and an empty SceneId, and marks it with
 * LastSceneAction; unsetting a scene later finds live items by that mark. Firmware, device-id
 * renaming, bulk removal, API upload, dialogs and shutdown are handled alongside.
 */
using Infinity.Server.Controllers;
using Infinity.Server.Services.Audio;
using Infinity.Server.Services.Environment;
using Infinity.Server.Services.InfinityApi;
using Infinity.Server.Services.IntercomApi;
using Infinity.Server.Services.LivewireAdvertisement;
using Infinity.Server.Services.Transactions;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Dtos.Attributes;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.SignalR;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net.Http.Json;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Infinity.Server.Services.CommandPipeline.CommandProcessors;
namespace Infinity.Server.Services.CommandPipeline.CommandProcessors
{
	/// <summary>
	/// Class <c>SystemCommandProcessor</c> Handles system and operation commands.
	/// </summary>
	public class SystemCommandProcessor : ICommandProcessor
	{
		#region Fields
		/// <summary>
		/// Injected services are held for the processor's lifetime; _dataService.Data is the shared
		/// model that every handler reads and mutates, and _commandPipelineService is the route for
		/// almost all changes.
		/// </summary>
		EnvironmentService _environmentService;
		TransactionService _transactionService;
		IntercomApiService _intercomApiService;
		InfinityApiService _infinityApiService;
		DataService _dataService;
		CommandPipelineService _commandPipelineService;
		PanelSecurityService _panelSecurityService;
		PanelNetworkingService _panelNetworkingService;
		IHostApplicationLifetime _applicationLifetime;
		ILivewireAdvertisementService _livewireAdvertisementService;
		LivewireAudioService _livewireAudioService;

		/// <summary>
		/// Scene name used to recognise the automatic snapshot taken before the first scene is
		/// applied; applying a scene with this name never triggers a new snapshot.
		/// </summary>
		private const string LIVE_BACKUP = "Live Backup";
		#endregion

		#region Constructors
		public SystemCommandProcessor(
			EnvironmentService environmentService,
			TransactionService transactionService,
			IntercomApiService intercomApiService,
			InfinityApiService infinityApiService,
            DataService dataService,
			CommandPipelineService commandPipelineService,
			PanelSecurityService panelSecurityService,
			PanelNetworkingService panelNetworkingService,
			IHostApplicationLifetime applicationLifetime,
			ILivewireAdvertisementService livewireAdvertisementService,
			LivewireAudioService livewireAudioService
		)
		{
			_environmentService = environmentService;
			_transactionService = transactionService;
			_intercomApiService = intercomApiService;
			_infinityApiService = infinityApiService;
            _dataService = dataService;
			_commandPipelineService = commandPipelineService;
			_panelSecurityService = panelSecurityService;
			_panelNetworkingService = panelNetworkingService;
			_applicationLifetime = applicationLifetime;
			_livewireAdvertisementService = livewireAdvertisementService;
			_livewireAudioService = livewireAudioService;

			// The value is fixed at construction, so each instance reports the same System command
			// string.
			CommandString = CommandStrings.System;
		}
		#endregion


		#region Properties
		[Ignore]
		public CommandStrings CommandString { get; }
		#endregion

		#region Public Methods
		/// <summary>
		/// <c>ProcessCommandAsync</c> processes a system or operation command. 
		/// </summary>
		public async Task ProcessCommandAsync(ICommand command)
		{
			// A null or empty Id does nothing, and an Id that matches no case below is silently
			// ignored.
			if (!String.IsNullOrEmpty(command.Id))
			{
				switch (command.Id)
				{
					// "NONE" is accepted explicitly as a no-op.
					case "NONE":
						break;
					case "ApiCache":
						// The as-cast yields null when Meta is not an ApiD, and CacheIntercomApi
						// then throws ArgumentException.
						CacheIntercomApi(command.Meta as ApiD);
						break;

					case "DataService":
						await HandleDataServiceAsync(command);
						break;
					case "NUKE":
						// Runs synchronously; each removal inside is blocked on before the next
						// starts, so this returns only after every removal has gone through the
						// pipeline.
						PerformNuke(command);
						break;
					case "UNSETSCENE":
						// Both scene cases read the same "SCENE" parameter; a missing or empty
						// value skips the action without any reply.
						string sceneid = command.GetParameter<string>("SCENE");
						if (!string.IsNullOrEmpty(sceneid))
						{
							await UnsetScene(sceneid);
						}
						break;
					case "SETSCENE":
						string sceneId = command.GetParameter<string>("SCENE");
						if (!string.IsNullOrEmpty(sceneId))
						{							
							await SetScene(sceneId);
						}
						break;
					case "UPLOADAPI":
						await PerformUploadApi();
						break;
					case "DIALOG":
						await PerformShowDialog(command);
						break;
					case "CHANGEDEVICEID":
						await PerformChangeDeviceId(command);
						break;
					case "DEVICESCENES":
						await GetDeviceScenes(command);
						break;
					// "SOURCESCENES" shares the same handler, so it returns scenes for whichever
					// DEVICETYPE the command carries, not only sources.
					case "SOURCESCENES":
						await GetDeviceScenes(command);
						break;
					case "SETFIRMWARE":
						await SetFirmware(command);
						break;
					case "SHUTDOWN":
						// Not awaited work: the shutdown steps run in order and then the host is
						// asked to stop.
						PerformShutdown();
						break;
				}
			}
		}

        #endregion

        #region Private Methods


        private async Task PerformUploadApi()
        {
            // Passes true to UploadApisAsync, the same argument used after an ingest completes in
            // HandleDataServiceUpdateAsync.
            await _intercomApiService.UploadApisAsync(true);
        }

        private async Task PerformShowDialog(ICommand command)
        {
            // Re-broadcasts the DIALOG text as a System Add command to every connected client; a
            // missing parameter is passed on as whatever GetParameter returns.
            await _infinityApiService.BroadcastAsync(ApiCommand.Create().System().Add()
                .AddParameter("DIALOG", command.GetParameter<String>("DIALOG")));
        }
        private async Task PerformChangeDeviceId(ICommand command)
        {
            string oldId = command.GetParameter<String>("OLDID");
            string newId = command.GetParameter<String>("NEWID");

            // The rename runs only when both ids are present; ChangeDeviceID repeats this check
            // for its own callers.
            if (!string.IsNullOrEmpty(oldId) && !string.IsNullOrEmpty(newId))
            {
                await ChangeDeviceID(oldId, newId);
            }
        }

        private void PerformNuke(ICommand command)
        {
            // Each collection is copied with ToList before iterating, so removals executed through
            // the pipeline cannot change the list being walked; scene members are removed with
            // their own SceneId, so both live items and scene copies are targeted.
            _dataService.Data.Groups.ToList().ForEach(x => NukeSceneItem(command, x).GetAwaiter().GetResult());
            _dataService.Data.Ifbs.ToList().ForEach(x => NukeSceneItem(command, x).GetAwaiter().GetResult());
            _dataService.Data.PartyLines.ToList().ForEach(x => NukeSceneItem(command, x).GetAwaiter().GetResult());
            // Intercoms, sources, destinations and GPI/GPO ports are removed only when IsManual is
            // set; groups, IFBs, party lines and keys are removed regardless.
            _dataService.Data.Intercoms.ToList()
                .Where(x => x.IsManual)
                .ToList()
                .ForEach(x => NukeSceneItem(command, x).GetAwaiter().GetResult());
            // Expansion panels and nodes go through NukeItem, which removes by Id without a scene
            // id because these types are handled as IDataObject rather than ISceneMember.
            _dataService.Data.ExpansionPanels.ToList()
                .Where(x => x.IsManual)
                .ToList()
                .ForEach(x => NukeItem(command, x).GetAwaiter().GetResult());
            _dataService.Data.Nodes.ToList()
                .Where(x => x.IsManual)
                .ToList()
                .ForEach(x => NukeItem(command, x).GetAwaiter().GetResult());
            _dataService.Data.Sources.ToList()
                .Where(x => x.IsManual)
                .ToList()
                .ForEach(x => NukeSceneItem(command, x).GetAwaiter().GetResult());
            _dataService.Data.Destinations.ToList()
                .Where(x => x.IsManual)
                .ToList()
                .ForEach(x => NukeSceneItem(command, x).GetAwaiter().GetResult());
            _dataService.Data.GpiPorts.ToList()
                .Where(x => x.IsManual)
                .ToList()
                .ForEach(x => NukeSceneItem(command, x).GetAwaiter().GetResult());
            _dataService.Data.GpoPorts.ToList()
                .Where(x => x.IsManual)
                .ToList()
                .ForEach(x => NukeSceneItem(command, x).GetAwaiter().GetResult());
            // Keys are removed last and all of them, scene and live alike.
            _dataService.Data.Keys
                .ToList()
                .ForEach(x => NukeSceneItem(command, x).GetAwaiter().GetResult());
        }

        private async Task NukeItem<T>(ICommand command, T x) where T : ICommandStringMappable, IDataObject
        {
            // The removal carries the original command's Origin rather than this processor, so the
            // pipeline sees it as coming from the requester.
            await _commandPipelineService.ExecuteCommandAsync(
                ApiCommand.Create().CommandString(x.CommandString).ID(x.Id).Remove(), command.Origin);
        }
        private async Task NukeSceneItem<T>(ICommand command, T x) where T : ICommandStringMappable, ISceneMember
        {
            // Remove(x.SceneId) scopes the removal to the item's scene; a live item passes its
            // empty SceneId.
            await _commandPipelineService.ExecuteCommandAsync(
                ApiCommand.Create().CommandString(x.CommandString).ID(x.Id).Remove(x.SceneId), command.Origin);
        }
        private void PerformShutdown()
        {
            // The batch file is launched before services are torn down, so a restart helper can
            // already be running when the application stops.
            StartBatch();
            // Audio and the client API are disposed and advertisement listeners stopped before
            // StopApplication, so no new traffic arrives while the host winds down.
            _livewireAudioService.Dispose();
            _infinityApiService.Dispose();
            _livewireAdvertisementService.StopListeners();
            _applicationLifetime.StopApplication();
        }
        private void StartBatch()
        {
            // On Linux no restart script is launched and shutdown continues straight to disposal.
            if (_environmentService.IsLinux)
            {
                return;
            }
            // The script is expected next to the application binaries in the base directory.
            string batchFile = "StartService.bat";
            string currentService = AppDomain.CurrentDomain.BaseDirectory;
            string scriptPath = System.IO.Path.Combine(currentService, batchFile);
            // Output and error are redirected and no window is created, but the streams are never
            // read.
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = scriptPath,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true
            };

            // Start the batch file
            try
            {
                // The using block disposes the Process handle straight away; the script keeps
                // running on its own and is not waited for.
                using (Process process = Process.Start(startInfo))
                {
                }
            }
            catch (Exception e)
            {
                // A missing script or start failure is only written to the console and does not
                // stop the shutdown sequence.
                Console.WriteLine("Failed to start batch file: " + e.Message);
            }
        }

        private async Task SetFirmware(ICommand command)
        {
            string versionNumber = command.GetParameter<string>("Version");
            // Without a "Version" parameter neither device type is touched.
            if (!string.IsNullOrEmpty(versionNumber))
            {
                // The intercom and expansion panel are each looked up from their own parameter, so
                // one command can update one of each, either, or neither.
                await SetIntercomFirmware(command, versionNumber);

				await SetExpansionFirmware(command, versionNumber);
            }
        }
		private async Task SetExpansionFirmware(ICommand command, string versionNumber)
		{
			// Reads the "ExpansionPanel" parameter; empty means no expansion panel is targeted.
			String id = command.GetParameter<string>("ExpansionPanel");
			if (!string.IsNullOrEmpty(id))
			{
				ExpansionPanel? targetExpansionPanel = _dataService.Data.ExpansionPanels.GetExpansionPanel(id);
                // Passes the fixed type value 1 to FindFirmware instead of a type read from the
                // panel.
                Firmware? targetFirmware = FindFirmware(versionNumber, 1);
				// A missing panel, missing firmware match or empty IpAddress ends the request
				// without any reply.
				if (targetExpansionPanel != null && targetFirmware != null && !string.IsNullOrEmpty(targetExpansionPanel.IpAddress))
				{
					// Unlike intercoms, an expansion panel in error state but offline is not
					// updated.
					if (targetExpansionPanel.IsOnline)
					{
						// The IsFirmwareUpdating flag keeps a second request from starting another
						// install while one is in progress.
						if (!targetExpansionPanel.IsFirmwareUpdating)
						{
							// Clients are told the panel is updating, with the error flag cleared,
							// before the install begins.
							ApiCommand updateCommand = ApiCommand.Create()
								.ExpansionPanel(targetExpansionPanel.Id).Update()
								.AddParameter("IsFirmwareUpdating", true)
								.AddParameter("IsErrorState", false);
							await _infinityApiService.BroadcastAsync(updateCommand);

							(string username, string password) = _panelSecurityService.GetDeviceCredentials(PanelSecurityDeviceType.ExpansionPanel, targetExpansionPanel.Id);
							// The networking service supplies an optional port; null makes
							// FirmwareInstall use the address without a port.
							int? port = _panelNetworkingService.GetDeviceCredentials(PanelNetworkingDeviceType.ExpansionPanel, targetExpansionPanel.Id);
							// The flag is set on the model object directly as well as broadcast,
							// so a repeated command sees it immediately.
							targetExpansionPanel.IsFirmwareUpdating = true;
							// The install runs on the thread pool and is not awaited; its boolean
							// result is discarded, and nothing here resets IsFirmwareUpdating
							// afterwards.
							Task.Run(() => FirmwareInstall(targetExpansionPanel.IpAddress, username, password, port, targetFirmware));
						}
					}
				}
			}
		}
        private async Task SetIntercomFirmware(ICommand command, string versionNumber)
        {
			// Reads the "Intercom" parameter; an empty value skips the intercom part.
			String id = command.GetParameter<String>("Intercom");
            if (!String.IsNullOrEmpty(id))
            {
                Intercom? targetIntercom = _dataService.Data.Intercoms.GetIntercom(id);
                // When no intercom is found the type value 1 is used, but the null check on the
                // next line stops the update anyway.
                Firmware? targetFirmware = FindFirmware(versionNumber, targetIntercom == null ? 1 : targetIntercom.Type);

                if (targetFirmware != null && targetIntercom != null && !string.IsNullOrEmpty(targetIntercom.IpAddress))
                {
					// An intercom may be updated while online or while in error state, so a failed
					// previous update can be retried.
					if (targetIntercom.IsOnline || targetIntercom.IsErrorState)
                    {
                        if (!targetIntercom.IsFirmwareUpdating)
                        {
                            // Broadcast first so every client shows the updating state and a
                            // cleared error before credentials are fetched and the install starts.
                            ApiCommand updateCommand = ApiCommand.Create()
                                .Intercom(targetIntercom.Id).Update()
                                .AddParameter("IsFirmwareUpdating", true)
                                .AddParameter("IsErrorState", false);
                            await _infinityApiService.BroadcastAsync(updateCommand);

                            (string username, string password) = _panelSecurityService.GetDeviceCredentials(PanelSecurityDeviceType.Panel, targetIntercom.Id);
                            int? port = _panelNetworkingService.GetDeviceCredentials(PanelNetworkingDeviceType.Panel, targetIntercom.Id);
							// Set on the model before the background task starts; the task is not
							// awaited and its result is discarded.
							targetIntercom.IsFirmwareUpdating = true;
                            Task.Run(() => FirmwareInstall(targetIntercom.IpAddress, username, password, port, targetFirmware));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Three steps against the device's web API: read current firmware info, upload the file,
        /// then switch the active bank. A null response from the first step returns false without
        /// uploading.
        /// </summary>
        private static async Task<bool> FirmwareInstall(string ipAddress, string username, string password, int? port, Firmware targetFirmware)
        {
			// For port 8080 the segment is ":8080"; with no port the URL has no port segment.
			string portPath = port.HasValue ? $":{port}" : string.Empty;
			string url = "http://" + ipAddress + portPath + "/api/firmware";

			// The firmware read also serves as a reachability and credentials check before any
			// upload.
			ApiFirmware? apiFw = await ApiClient.GetFirmwareAsync<ApiFirmware>(ipAddress, username, password, port);
            if (apiFw != null)
            {
                NameValueCollection nvc = new NameValueCollection
                {
                    {"FIRMWARE", targetFirmware.FileName}
                };

                // Uploads the firmware file identified by targetFirmware.Id under the form field
                // "file", with FIRMWARE holding the file name; this call is not awaited and
                // returns no status here.
                ApiClient.HttpUploadFile(url, targetFirmware.Id, "FIRMWARE", "file", nvc, username, password);

                // Selects the other bank: a current bank of "0" becomes "1", and any other value,
                // "1" included, becomes "0".
                ApiFirmwareCurrentBankOnly apiCurrentBank = new ApiFirmwareCurrentBankOnly()
                {
                    CurrentBank = apiFw.CurrentBank == "0" ? "1" : "0"
                };

                // The method's result is the success of this bank switch alone.
                bool success = await ApiClient.PutAsync(ipAddress, "/firmware", apiCurrentBank, username, password, port);
                return success;
            }
            return false;
        }
		/// <summary>
		/// Picks the first firmware in list order whose Version equals versionNumber exactly and
		/// whose IsBeltpack matches the device kind; any type not listed returns null.
		/// </summary>
		private Firmware? FindFirmware(String versionNumber, int intercomType)
		{
			Firmware? targetFirmware = null;
			switch (intercomType)
			{
				// All panel-like types share non-beltpack firmware.
				case IntercomTypes.Panel:
				case IntercomTypes.DesktopPanel: 
				case IntercomTypes.ExpansionPanel: 
				case IntercomTypes.VirtualPanel: 
				case IntercomTypes.CommentaryPanel: 
					targetFirmware = _dataService.Data.Firmwares.Where(x => x.Version == versionNumber && !x.IsBeltpack).FirstOrDefault();
					break;
				// Beltpacks only accept firmware entries marked IsBeltpack.
				case IntercomTypes.Beltpack:
					targetFirmware = _dataService.Data.Firmwares.Where(x => x.Version == versionNumber && x.IsBeltpack).FirstOrDefault();
					break;
			}
			return targetFirmware;
		}

        /// <summary>
        /// Collects the distinct scene ids of every stored copy of one device and replies to the
        /// requester only; with no match the SCENES parameter is an empty string.
        /// </summary>
        private async Task GetDeviceScenes(ICommand command)
        {
            string deviceID = command.GetParameter<string>("DEVICE");
			string deviceType = command.GetParameter<string>("DEVICETYPE");
			// Both DEVICE and DEVICETYPE are required; otherwise no reply is sent at all.
			if (!string.IsNullOrEmpty(deviceID) && !string.IsNullOrEmpty(deviceType))
			{
                // Scene ids are kept in first-seen order without duplicates; records with scenes
                // "A", "B", "A" yield "A,B".
                List<string> sceneIds = new List<string>();    

                // DEVICETYPE must be exactly "Intercom", "VirtualPort", "Source" or "Destination";
                // other values produce an empty list.
                if (deviceType == "Intercom")
                {
                    List<Intercom> items = _dataService.Data.Intercoms.Where(x => x.Id == deviceID).ToList();
                    
                    foreach (Intercom item in items)
                    {
                        string? scene = item.SceneId;

                        if (!string.IsNullOrEmpty(scene) && !sceneIds.Contains(scene))
                        {
                            sceneIds.Add(scene);
                        }    
                    }


                }
				if (deviceType == "VirtualPort")
				{
                    List<VirtualPort> items = _dataService.Data.VirtualPorts.Where(x => x.Id == deviceID).ToList();

                    foreach (VirtualPort item in items)
                    {
                        string? scene = item.SceneId;

                        if (!string.IsNullOrEmpty(scene) && !sceneIds.Contains(scene))
                        {
                            sceneIds.Add(scene);
                        }
                    }
                }
				if (deviceType == "Source")
				{
                    List<Source> items = _dataService.Data.Sources.Where(x => x.Id == deviceID).ToList();

                    foreach (Source item in items)
                    {
                        string? scene = item.SceneId;

                        if (!string.IsNullOrEmpty(scene) && !sceneIds.Contains(scene))
                        {
                            sceneIds.Add(scene);
                        }
                    }
                }
                if (deviceType == "Destination")
                {
                    List<Destination> items = _dataService.Data.Destinations.Where(x => x.Id == deviceID).ToList();

                    foreach (Destination item in items)
                    {
                        string? scene = item.SceneId;

                        if (!string.IsNullOrEmpty(scene) && !sceneIds.Contains(scene))
                        {
                            sceneIds.Add(scene);
                        }
                    }
                }
				

				// Ids are comma-separated with no spaces.
				string sceneIdsList = string.Join(',', sceneIds);

				// Suppressing broadcast keeps the request from being echoed to every client; the
				// result goes only to the origin via ReplyAsync.
				command.SupressBroadcast = true;
				await _infinityApiService.ReplyAsync(ApiCommand.Create().System("DEVICESCENES").AddParameter("SCENES", sceneIdsList), command.Origin);
			}
		}


        /// <summary>
        /// Renames a device id in place across the model and rewrites every reference to it, then
        /// pushes the whole data set to all clients. Changes are made directly on model objects,
        /// not through the command pipeline.
        /// </summary>
        private async Task ChangeDeviceID(string oldId, string newId)
        {
            if (!string.IsNullOrEmpty(oldId) && !string.IsNullOrEmpty(newId)) 
            {
                // Get the inetrcom that has the relevant old ID and change it
                Intercom? intercom = _dataService.Data.Intercoms.GetIntercom(oldId);
                // Every intercom with the old id is renamed, which covers scene copies that share
                // the live item's id.
                if (intercom != null) 
                {
                    // List.ForEach visits each element once; entries already set to newId are not
                    // matched again.
                    _dataService.Data.Intercoms.ForEach(x =>
                    {
                        if (x.Id == oldId)
                        {
                            x.Id = newId;
                        }
                    });
                }

                // Get the ExpansionPanel that has the relevant old ID and change it
                ExpansionPanel? expansionPanel = _dataService.Data.ExpansionPanels.GetExpansionPanel(oldId);
                // Only the single expansion panel returned by the lookup is renamed, and the same
                // holds for nodes below.
                if (expansionPanel != null)
                {
                    expansionPanel.Id = newId;
                }

                    // Get the Node that has the relevant old ID and change it
                    Node? node = _dataService.Data.Nodes.GetNode(oldId);
                if (node != null)
                {
                    node.Id = newId;
                }

                // Get the Virtual Port that has the relevant old ID and change it
                VirtualPort? vp = _dataService.Data.VirtualPorts.GetVirtualPort(oldId);
                // As with intercoms, every virtual port record carrying the old id is renamed,
                // scene copies included.
                if (vp != null)
                {
                    _dataService.Data.VirtualPorts.ForEach(x =>
                    {
                        if (x.Id == oldId)
                        {
                            x.Id = newId;
                        }
                    });
                }


                // Sources, destinations, GPI/GPO ports and GPI/GPO functions refer to their host
                // by Node, so those references are rewritten whether or not a node was found
                // above.
                _dataService.Data.Sources.ForEach(x =>
                {
                    if (x.Node == oldId)
                    {
                        x.Node = newId;
                    }
                });

                _dataService.Data.Destinations.ForEach(x =>
                {
                    if (x.Node == oldId)
                    {
                        x.Node = newId;
                    }
                });

                _dataService.Data.GpiPorts.ForEach(x =>
                {
                    if (x.Node == oldId)
                    {
                        x.Node = newId;
                    }
                });

                _dataService.Data.GpoPorts.ForEach(x => {
                    if (x.Node == oldId)
                    {
                        x.Node = newId;
                    }
                });

                _dataService.Data.GpiFunctions.ForEach(x => {
                    if (x.Node == oldId)
                    {
                        x.Node = newId;
                    }
                });

                _dataService.Data.GpoFunctions.ForEach(x => {
                    if (x.Node == oldId)
                    {
                        x.Node = newId;
                    }
                });

                // Keys and fixed GPI/GPO functions refer to their device by IntercomId.
                _dataService.Data.Keys.ForEach(x => {
                    if (x.IntercomId == oldId)
                    {
                        x.IntercomId = newId;
                    }
                });

                _dataService.Data.GpiFixedFunctions.ForEach(x => {
                    if (x.IntercomId == oldId)
                    {
                        x.IntercomId = newId;

                    }
                });

                _dataService.Data.GpoFixedFunctions.ForEach(x => {
                    if (x.IntercomId == oldId)
                    {
                        x.IntercomId = newId;
                    }
                });

                // Lists that are null are skipped; a group that contained the old id ends up with
                // the new id moved to the end of its Intercoms list.
                _dataService.Data.Groups.ForEach(x =>
                {
                    if (!(x.Intercoms is null))
                    {
                        if (x.Intercoms.Contains(oldId))
                        {
                            // Remove drops only the first occurrence of the old id, so a list
                            // holding it twice keeps one copy.
                            x.Intercoms.Remove(oldId);
                            x.Intercoms.Add(newId);
                        }
                    }
                });

                _dataService.Data.PartyLines.ForEach(x =>
                {
                    if (!(x.Intercoms is null))
                    {
                        if (x.Intercoms.Contains(oldId))
                        {
                            x.Intercoms.Remove(oldId);
                            x.Intercoms.Add(newId);
                        }
                    }
                });


                // IFB membership is keyed by priority; only keys 0 through 4 are visited, so
                // entries under other keys keep the old id.
                for (int i = 0; i < 5; i++)
                {
                    _dataService.Data.Ifbs.ForEach(x =>
                    {
                        if (x.Intercoms != null)
                        {
                            // TryGetValue skips priorities an IFB has no entry for.
                            if (x.Intercoms.TryGetValue(i, out var val))
                            {
                                if (val.Contains(oldId))
                                {
                                    x.Intercoms[i].Remove(oldId);
                                    x.Intercoms[i].Add(newId);
                                }
                            }
                        }
                        
                    });
                }

                // Clients is checked for null so a rename can still complete when no client hub is
                // attached.
                if (_infinityApiService.Clients != null)
                {
                    // The full data set is sent to all clients under the "#" method name so every
                    // view reloads the renamed ids.
                    await _infinityApiService.Clients.All.SendAsync("#", _dataService.Data);

                }
            }

        }



        private async Task HandleDataServiceAsync(ICommand command)
        {
            // Only Update operations are handled; any other operator on a DataService command does
            // nothing.
            switch (command.CommandOperator)
            {
                case CommandOperators.Update:
                    await HandleDataServiceUpdateAsync(command);
                    break;
            }
        }

        /// <summary>
        /// Regenerates and uploads the intercom APIs once an ingest is flagged complete.
        /// </summary>
        private async Task HandleDataServiceUpdateAsync(ICommand command)
        {
            string? isComplete = command.GetParameter<String>("IsIngestComplete");
            // Any non-empty IsIngestComplete value triggers the regeneration, since the string is
            // not parsed.
            if (!string.IsNullOrEmpty(isComplete))
            {
                // APIs are generated before the upload so the upload sends the fresh set.
                _intercomApiService.GenerateNewApis(command);
                await _intercomApiService.UploadApisAsync(true);
            }
        }

        private static void CacheIntercomApi(ApiD? intercomApi)
        {
            // A missing or wrongly typed Meta ends the command with an exception instead of
            // caching nothing.
            if (intercomApi == null)
            {
                throw new ArgumentException(null, nameof(intercomApi));
            }
            ApiCache.RecordApi(intercomApi);
        }

        /// <summary>
        /// Applies a scene by copying its members onto their live counterparts, optionally
        /// snapshotting the current state first. Unknown or empty scene ids do nothing.
        /// </summary>
        protected async Task SetScene(string sceneId) 
        {
            // Applying scene
            if (!String.IsNullOrEmpty(sceneId))
            {
                Scene? targetScene = _dataService.Data.Scenes.GetScene(sceneId);

                if (targetScene != null)
                {
					// The stopwatch is started and stopped but its elapsed time is not read.
					Stopwatch sw = Stopwatch.StartNew();

					// check if there are any scenes already set
					// if not we create a live scene
					List<string> activeScenes = _dataService.Data.GetActiveSceneIds();
					// The snapshot is taken only when no scene is active, so applying a second
					// scene on top of another does not overwrite the backup, and applying the
					// backup itself never snapshots.
					if (activeScenes.Count == 0 && targetScene.Name != LIVE_BACKUP)
					{
                        // A fresh id is generated, but an existing backup's id is reused below so
                        // the backup keeps a stable id across applications.
                        string backupSceneId = Infinity.Shared.Dtos.Data.GenerateId();
                        // Check for the existing scene and remove it if found.
                        Scene? existingScene = _dataService.Data.Scenes.Where(x => x.Name == LIVE_BACKUP).FirstOrDefault();
						// The old backup is removed first so its members do not mix with the new
						// snapshot added under the same id.
						if (existingScene != null)
						{
							backupSceneId = existingScene.Id;
							await _commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Scene(backupSceneId).Remove(), this);
						}
						// SNAPSHOT true asks the Scene add handler to capture the present state
						// under the Live Backup name.
						await _commandPipelineService.ExecuteCommandAsync(ApiCommand.Create()
							.Scene(backupSceneId)
							.Add().AddParameters(("SNAPSHOT", true),
                            ("Name", LIVE_BACKUP))
							, this);
					}

					// Batch the scene's changes in the current transaction
					if (_transactionService.CurrentTransaction != null)
					{
						// With a transaction in progress, the many commands produced below are
						// flagged for batching; with none, each command goes through on its own.
						_transactionService.CurrentTransaction.ShouldBatch = true;
					}

					// Zones containing this scene restrict which members are applied; when the
					// result is empty every scene member is applied.
					IEnumerable<Zone> zoneMembership = _dataService.Data.Zones.GetZoneMembership(targetScene);

					// Destinations and intercoms go first so devices exist before virtual ports,
					// keys, groups, IFBs and party lines that refer to them; GPI/GPO ports and
					// functions come last.
					await ApplySceneToList(sceneId, _dataService.Data.Destinations, zoneMembership);
                    await ApplySceneToList(sceneId, _dataService.Data.Intercoms, zoneMembership);
                    await ApplySceneToVirtualPorts(sceneId, zoneMembership);
                    await ApplySceneKeysToList(sceneId, _dataService.Data.Keys);
                    await ApplySceneToGroups(sceneId, zoneMembership);
                    await ApplySceneToIfbs(sceneId, zoneMembership);
                    await ApplySceneToPartyLines(sceneId, zoneMembership);
                    await ApplySceneToList(sceneId, _dataService.Data.Sources, zoneMembership);
					await ApplySceneToList(sceneId, _dataService.Data.GpiPorts, zoneMembership);
					await ApplySceneToList(sceneId, _dataService.Data.GpoPorts, zoneMembership);
					await ApplySceneGpiKeysToList(sceneId, _dataService.Data.GpiFunctions, zoneMembership);
					await ApplySceneGpoKeysToList(sceneId, _dataService.Data.GpoFunctions, zoneMembership);

					sw.Stop();
				}
            }
        }

		protected async Task ApplySceneToIfbs(string sceneId, IEnumerable<Zone> zoneMembership)
		{
			// Get a list of everything that's in the scene
			List<Ifb> sceneItems = _dataService.Data.Ifbs.Where(x => x.SceneId == sceneId).ToList();
			// Each IFB copy in the scene is applied in turn; the live item is found by the shared
			// Id.
			foreach (Ifb newValue in sceneItems)
			{
                // When zones are in force, an IFB is skipped unless some zone lists a member with
                // the same command string and Id; with no zones this check is bypassed.
                if (zoneMembership.Any())
                {
					if (newValue as ICommandStringMappable != null)
					{
						if (!zoneMembership.Any(x => x.Members.Any(b => b.CommandString == ((ICommandStringMappable)newValue).CommandString && b.MemberId == newValue.Id)))
						{
							continue;
						}
					}
				}

				// Check if there's an existing matching item
				string? id = newValue.Id;
				// The live IFB lookup decides between Update and Add below.
				Ifb? existingItem = _dataService.Data.Ifbs.GetIfb(id);

				// Prep New Item to a Clean Version
				Ifb updatedItem = new Ifb()
				{
					BackgroundColour = newValue.BackgroundColour,
					ForegroundColour = newValue.ForegroundColour,
					IsManual = newValue.IsManual,
					Id = id,
					LastSceneAction = sceneId,
					Meta = newValue.Meta,
					Name = newValue.Name,
					ProgramSource = newValue.ProgramSource,
					Proirity1Dim = newValue.Proirity1Dim,
					Proirity2Dim = newValue.Proirity2Dim,
					Proirity3Dim = newValue.Proirity3Dim,
					Proirity4Dim = newValue.Proirity4Dim,
					ReverseSource = newValue.ReverseSource,
					SceneId = null,
					Destinations = new List<string>(),
					Intercoms = new Dictionary<int, List<string>>()
				};

				// For an existing IFB, its current destinations and intercoms are removed first,
				// then its base fields are updated with empty member lists, so the scene's members
				// below replace rather than merge with the old ones.
				if (existingItem != null)
				{
					await ActionSubItemCommands(id, existingItem.Destinations, "Destination", CommandStrings.Ifb, CommandOperators.Remove, zoneMembership);

					// Intercom membership is passed as priority/list pairs so each removal carries
					// its PRIORITY.
					await ActionSubIntercomsCommands(id, existingItem.Intercoms?.ToList(), CommandOperators.Remove);
					await SendCommand(existingItem, updatedItem, sceneId, updatedItem.CommandString, CommandOperators.Update);
				}
				else
				{
					// A missing live IFB is added from the cleaned copy; SendCommand receives null
					// as the old value, so no outside-scene values are carried over.
					await SendCommand(existingItem, updatedItem, sceneId, updatedItem.CommandString, CommandOperators.Add);
				}

				// Members are added after the base item exists, in the order destinations then
				// prioritised intercoms.
				await ActionSubItemCommands(id, newValue.Destinations, "Destination", CommandStrings.Ifb, CommandOperators.Add, zoneMembership);
				await ActionSubIntercomsCommands(id, newValue.Intercoms?.ToList(), CommandOperators.Add);

			}
		}

		/// <summary>
		/// Applies scene virtual ports by sending a cleaned copy of each: Update when a live port
		/// with the same Id exists, otherwise Add. Zone filtering follows the same rule as the
		/// other collections.
		/// </summary>
		protected async Task ApplySceneToVirtualPorts(string sceneId, IEnumerable<Zone> zoneMembership)
		{

			// Get a list of everything that's in the scene
			List<VirtualPort> sceneItems = _dataService.Data.VirtualPorts.Where(x => x.SceneId == sceneId).ToList();

			// With zones in force, ports not listed as a zone member are skipped.
			foreach (VirtualPort newValue in sceneItems)
			{
				if (zoneMembership.Any())
				{
					if (newValue as ICommandStringMappable != null)
					{
						if (!zoneMembership.Any(x => x.Members.Any(b => b.CommandString == ((ICommandStringMappable)newValue).CommandString && b.MemberId == newValue.Id)))
						{
							continue;
						}
					}
				}



				// Check if there's an existing matching item
				string? id = newValue.Id;
				// Lookup by Id only; the result decides Update versus Add and provides the old
				// values SendCommand copies across.
				VirtualPort? targetItem = _dataService.Data.VirtualPorts.GetVirtualPort(id);

				// Prep New Item to a Clean Version
				VirtualPort itemToApply = new VirtualPort
				{
					Destination = newValue.Destination,
					Source = newValue.Source,
					Type = newValue.Type,
					BackgroundColour = newValue.BackgroundColour,
					ForegroundColour = newValue.ForegroundColour,
					IsManual = newValue.IsManual,
					Id = id,
					LastSceneAction = sceneId,
					Meta = newValue.Meta,
					Name = newValue.Name,
					SceneId = null
				};

				// No property comparison is made here, so an Update is sent even when nothing
				// differs.
				if (targetItem != null)
				{
					await SendCommand(targetItem, itemToApply, sceneId, itemToApply.CommandString, CommandOperators.Update);
				}
				else
				{
					await SendCommand(targetItem, itemToApply, sceneId, itemToApply.CommandString, CommandOperators.Add);
				}

			}



		}

		/// <summary>
		/// Applies scene groups: existing live groups lose all their current members and get their
		/// base fields updated, missing ones are added, then the scene's members are attached.
		/// </summary>
		protected async Task ApplySceneToGroups(string sceneId, IEnumerable<Zone> zoneMembership)
		{
			// Get a list of everything that's in the scene
			List<Group> sceneItems = _dataService.Data.Groups.Where(x => x.SceneId == sceneId).ToList();


			// With zones in force, groups not listed as a zone member are skipped.
			foreach (Group newValue in sceneItems)
			{
				if (zoneMembership.Any())
				{
					if (newValue as ICommandStringMappable != null)
					{
						if (!zoneMembership.Any(x => x.Members.Any(b => b.CommandString == ((ICommandStringMappable)newValue).CommandString && b.MemberId == newValue.Id)))
						{
							continue;
						}
					}
				}



				// Check if there's an existing matching item
				string? id = newValue.Id;
				// The cleaned copy below starts with empty member lists, so membership is only
				// carried by the sub-item commands.
				Group? existingItem = _dataService.Data.Groups.GetGroup(id);

				// Prep New Item to a Clean Version
				Group updatedItem = new Group
				{
					GetVolume = newValue.GetVolume,
					L = newValue.L,
					T = newValue.T,
					BackgroundColour = newValue.BackgroundColour,
					ForegroundColour = newValue.ForegroundColour,
					IsManual = newValue.IsManual,
					Id = id,
					LastSceneAction = sceneId,
					Meta = newValue.Meta,
					Name = newValue.Name,
					SceneId = null,
					Destinations = new List<string>(),
					Intercoms = new List<string>(),
					Sources = new List<string>(),
					VirtualPorts = new List<string>()
				};

				// Removals run before the Update so the group is emptied while still holding its
				// old membership references.
				if (existingItem != null)
				{
					await ActionSubItemCommands(id, existingItem.Destinations, "Destination", CommandStrings.Group, CommandOperators.Remove, zoneMembership);
					await ActionSubItemCommands(id, existingItem.Sources, "Source", CommandStrings.Group, CommandOperators.Remove, zoneMembership);
					await ActionSubItemCommands(id, existingItem.VirtualPorts, "VirtualPort", CommandStrings.Group, CommandOperators.Remove, zoneMembership);
					await ActionSubItemCommands(id, existingItem.Intercoms, "Intercom", CommandStrings.Group, CommandOperators.Remove, zoneMembership);

					await SendCommand(existingItem, updatedItem, sceneId, updatedItem.CommandString, CommandOperators.Update);
				}
				else
				{
					await SendCommand(existingItem, updatedItem, sceneId, updatedItem.CommandString, CommandOperators.Add);
				}

				// Members are re-added in the order destinations, sources, virtual ports,
				// intercoms; each member is still subject to zone filtering in
				// ActionSubItemCommands.
				await ActionSubItemCommands(id, newValue.Destinations, "Destination", CommandStrings.Group, CommandOperators.Add, zoneMembership);
				await ActionSubItemCommands(id, newValue.Sources, "Source", CommandStrings.Group, CommandOperators.Add, zoneMembership);
				await ActionSubItemCommands(id, newValue.VirtualPorts, "VirtualPort", CommandStrings.Group, CommandOperators.Add, zoneMembership);
				// Intercoms are passed as a copy, the same as ActionSubItemCommands does for every
				// list.
				await ActionSubItemCommands(id, newValue.Intercoms?.ToList(), "Intercom", CommandStrings.Group, CommandOperators.Add, zoneMembership);
			}
		}	
		/// <summary>
		/// Applies scene party lines with the same sequence as groups: filter by zone, remove old
		/// members, update or add the base item, then add the scene's members.
		/// </summary>
		protected async Task ApplySceneToPartyLines(string sceneId, IEnumerable<Zone> zoneMembership)
		{
			// Get a list of everything that's in the scene
			List<PartyLine> sceneItems = _dataService.Data.PartyLines.Where(x => x.SceneId == sceneId).ToList();

			foreach (PartyLine newValue in sceneItems)
			{
				if (zoneMembership.Any())
				{
					if (newValue as ICommandStringMappable != null)
					{
						if (!zoneMembership.Any(x => x.Members.Any(b => b.CommandString == ((ICommandStringMappable)newValue).CommandString && b.MemberId == newValue.Id)))
						{
							continue;
						}
					}
				}
				// Check if there's an existing matching item
				string? id = newValue.Id;
				PartyLine? existingItem = _dataService.Data.PartyLines.GetPartyLine(id);

				// Prep New Item to a Clean Version
				PartyLine updatedItem = new PartyLine
				{
					GetVolume = newValue.GetVolume,
					L = newValue.L,
					T = newValue.T,
					BackgroundColour = newValue.BackgroundColour,
					ForegroundColour = newValue.ForegroundColour,
					IsManual = newValue.IsManual,
					Id = id,
					LastSceneAction = sceneId,
					Meta = newValue.Meta,
					Name = newValue.Name,
					SceneId = null,
					Destinations = new List<string>(),
					Intercoms = new List<string>(),
					Sources = new List<string>(),
					VirtualPorts = new List<string>()
				};

				// Old members are removed per kind before the base Update; a new party line skips
				// removal.
				if (existingItem != null)
				{
					await ActionSubItemCommands(id, existingItem.Destinations, "Destination", CommandStrings.PartyLine, CommandOperators.Remove, zoneMembership);
					await ActionSubItemCommands(id, existingItem.Sources, "Source", CommandStrings.PartyLine, CommandOperators.Remove, zoneMembership);
					await ActionSubItemCommands(id, existingItem.VirtualPorts, "VirtualPort", CommandStrings.PartyLine, CommandOperators.Remove, zoneMembership);
					await ActionSubItemCommands(id, existingItem.Intercoms, "Intercom", CommandStrings.PartyLine, CommandOperators.Remove, zoneMembership);
					await SendCommand(existingItem, updatedItem, sceneId, updatedItem.CommandString, CommandOperators.Update);
				}
				else
				{
					await SendCommand(existingItem, updatedItem, sceneId, updatedItem.CommandString, CommandOperators.Add);
				}

				await ActionSubItemCommands(id, newValue.Destinations, "Destination", CommandStrings.PartyLine, CommandOperators.Add, zoneMembership);
				await ActionSubItemCommands(id, newValue.Sources, "Source", CommandStrings.PartyLine, CommandOperators.Add, zoneMembership);
				await ActionSubItemCommands(id, newValue.VirtualPorts, "VirtualPort", CommandStrings.PartyLine, CommandOperators.Add, zoneMembership);
				await ActionSubItemCommands(id, newValue.Intercoms?.ToList(), "Intercom", CommandStrings.PartyLine, CommandOperators.Add, zoneMembership);
			}
		}

        /// <summary>
        /// Sends one command per listed member id, adding it to or removing it from the parent item
        /// identified by id, with the member passed under the itemType parameter name.
        /// </summary>
        private async Task ActionSubItemCommands(string id, List<string>? items, string itemType, CommandStrings commandString, CommandOperators op, IEnumerable<Zone> zoneMembership)
        {
            // Working on a copy keeps the loop stable if executed commands change the original
            // member list.
            items = items?.ToList();

            // Null or empty lists send nothing.
            if (items != null && items.Count > 0)
            {
                foreach (string item in items)
                {
					// Looks up the member object so its zone membership can be checked; a lookup
					// that returns null bypasses the zone filter and the command is still sent.
					IDataObject? newValue = _dataService.Data.GetObjectByCommandStringId(item, CommandHelpers.StringToCommandString(itemType));
					// When zones are in force, members not listed in any zone are skipped.
					if (zoneMembership.Any())
					{
						if (newValue as ICommandStringMappable != null)
						{
							if (!zoneMembership.Any(x => x.Members.Any(b => b.CommandString == ((ICommandStringMappable)newValue).CommandString && b.MemberId == newValue.Id)))
							{
								continue;
							}
						}
					}

					// Example: id "G1", itemType "Source", item "S1" with Add sends a Group/G1 Add
					// command carrying Source=S1.
					await _commandPipelineService.ExecuteCommandAsync(
                        ApiCommand.Create()
                            .CommandString(commandString)
                            .ID(id)
                            .Operator(op)
                            .AddParameter(itemType, item), this);
                }
            }
        }


		/// <summary>
		/// Sends one IFB command per intercom per priority; {1: ["A", "B"]} produces two commands,
		/// each with PRIORITY 1.
		/// </summary>
		private async Task ActionSubIntercomsCommands(string ifbId, List<KeyValuePair<int,List<string>>>? intercoms, CommandOperators op)
		{
			// Null or empty maps send nothing.
			if (intercoms != null && intercoms.Count > 0)
			{
                foreach (KeyValuePair<int, List<string>> keyval in intercoms)
				{
					// Each priority's list is copied before iteration so executed commands can
					// change the original without breaking the loop.
					foreach (string item in keyval.Value.ToList())
					{
                        await _commandPipelineService.ExecuteCommandAsync(
                            ApiCommand.Create().Ifb(ifbId).Operator(op).AddParameters(("Intercom", item), ("PRIORITY", keyval.Key)), this
                        );
                    }
				}

			}
		}


		/// <summary>
		/// Applies every scene copy in a flat collection to its live counterpart, subject to zone
		/// filtering.
		/// </summary>
		protected async Task ApplySceneToList(string sceneId, IEnumerable<ISceneMember> list, IEnumerable<Zone> zoneMembership)
        {
            // Null or empty collections are skipped entirely.
            if (list != null && list.Any())
            {
                // Materialised as an array so commands that change the collection do not affect
                // the walk.
                var sceneItems = ExtractSceneItemsFromList(sceneId, list);

                foreach (ISceneMember newValue in sceneItems)
                {
					// With zones in force, items not listed as a member of any zone are skipped;
					// items that are not ICommandStringMappable bypass the filter.
					if (zoneMembership.Any())
					{
						if (newValue as ICommandStringMappable != null)
						{
							if (!zoneMembership.Any(x => x.Members.Any(b => b.CommandString == ((ICommandStringMappable)newValue as ICommandStringMappable)?.CommandString && b.MemberId == newValue.Id)))
							{
								continue;
							}
						}
					}

					// Each item is applied independently, so one item's outcome does not affect
					// the next.
					await ApplySceneToItem(list, newValue);
                }
            }

        }

        /// <summary>
        /// Updates the live counterpart only when a compared property differs, or adds a live copy
        /// when none exists; items lacking an Id or command string mapping are ignored.
        /// </summary>
        private async Task ApplySceneToItem(IEnumerable<ISceneMember> list, ISceneMember newValue)
        {
            // Cast to Data Object to get the ID
            var newValueWithId = newValue as IDataObject;

            // Cast to Command String Mapable
            var newCommandString = newValue as ICommandStringMappable;

            // If Both are Valid, we can move on
            if (newValueWithId != null && newCommandString != null)
            {
                // The live counterpart is the item with the same Id and an empty SceneId; scene
                // copies are never chosen here.
                var existingObject = list.FirstOrDefault(e => e.Id == newValue.Id && String.IsNullOrEmpty(e.SceneId));

                // A counterpart that is not an IDataObject falls to the else branch and is sent as
                // an Add.
                if (existingObject is IDataObject existingObjectWithId)
                {
                    //get the properties of the existing item 
                    IEnumerable<PropertyInfo>? properties = GetPropertiesToCheckForChanges(existingObject);

                    // AreOldAndNewEqual returns true when a difference is found, so an Update is
                    // sent only for changed items; identical items send nothing.
                    if (AreOldAndNewEqual(existingObjectWithId, newValueWithId, properties))
                    {
                        await SendCommand(existingObjectWithId, newValueWithId, newValue.SceneId, newCommandString.CommandString, CommandOperators.Update);
                    }

					// LastSceneAction is set on the live item even when no Update was sent, so
					// UnsetScene can still find items this scene touched without changing.
					if (existingObject != null)
					{
						existingObject.LastSceneAction = newValue.SceneId;
					}
				}
                else
                {
                    // No live counterpart exists, so the scene copy is added with no old value to
                    // take outside-scene fields from.
                    await SendCommand(null, newValueWithId, newValue.SceneId, newCommandString.CommandString, CommandOperators.Add);
                }
            }
        }

        /// <summary>
        /// Returns the readable, non-indexed public properties that count as scene content, leaving
        /// out runtime state, device connection, credential and scene bookkeeping fields; the
        /// filter is evaluated lazily when the result is enumerated.
        /// </summary>
        private static IEnumerable<PropertyInfo>? GetPropertiesToCheckForChanges(ISceneMember existingObject)
        {
            if (existingObject == null)
            {
                return null;
            }
            // Reflection works on the runtime type, so properties of the concrete class are
            // included, not just those of ISceneMember.
            var properties = existingObject.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p =>
                {
                    return p.Name != "SceneId" &&
                            p.Name != "LastError" &&
                            p.Name != "IsErrorState" &&
                            p.Name != "Meta" &&
                            p.Name != "IsLink" &&
                            p.Name != "ManualAdvertisement" &&
                            p.Name != "DockerInstance" &&
                            p.Name != "DockerContainerId" &&
                            p.Name != "IsOnline" &&
                            p.Name != "Firmware" &&
                            p.Name != "DockerContainerId" &&
                            p.Name != "DockerCoreIndex" &&
                            p.Name != "DockerImageId" &&
                            p.Name != "DockerInstance" &&
                            p.Name != "HasReplyKey" &&
                            p.Name != "IsFirmwareUpdating" &&
                            p.Name != "IsFirmwareValid" &&
                            p.Name != "IsUnAuthorized" &&
                            p.Name != "Type" &&
                            p.Name != "UseProxy" &&
                            p.Name != "ProvisionOnDocker" &&
                            p.Name != "LivewireVersionNumber" &&
                            p.Name != "LastSceneAction" &&
                            p.Name != "LastLivewireAdvert" &&
                            p.Name != "IpAddress" &&
                            p.Name != "IsIpExcluded" &&
                            p.Name != "WebUsername" &&
                            p.Name != "WebPassword" &&
                            p.Name != "WebPort" &&
                            p.Name != "LwrpUsername" &&
                            p.Name != "LwrpPassword" &&
                            p.Name != "LwrpPort" &&
                             p.CanRead && p.GetIndexParameters().Length == 0; // Check if it has no indexed parameters
                });
            // A null object yields null, which AreOldAndNewEqual treats as nothing to compare.
            return properties;
        }

        /// <summary>
        /// Exact SceneId match; items with another or no scene are excluded.
        /// </summary>
        private static ISceneMember[] ExtractSceneItemsFromList(string sceneId, IEnumerable<ISceneMember> list)
        {
            return list.Where(x => x.SceneId == sceneId).ToArray();
        }

        /// <summary>
        /// Builds and executes one command that writes newValue onto the live item, keeping device
        /// values that scenes do not carry. newValue itself is modified in place before
        /// serialisation.
        /// </summary>
        private async Task SendCommand(IDataObject? oldValue, IDataObject newValue, string sceneId, CommandStrings commandString, CommandOperators commandOperator)
        {
            // Id comes from the new value; the operator decides between Add and Update.
            var command = new ApiCommand
            {
                CommandOperator = commandOperator,
                CommandString = commandString,
                Id = newValue.Id
            };

			// Some properties in the DB exist somewhere for data, but are not applied in the scene
            TransposeOutsideSceneValues(oldValue, newValue);


			// DoNotRender is taken from the existing intercom so applying a scene leaves that flag
			// as it was on the live device.
			if (newValue is Intercom newIntercom && oldValue is Intercom oldIntercom)
			{
				newIntercom.DoNotRender = oldIntercom.DoNotRender;
			}

			if (newValue is ExpansionPanel newExpansionPanel && oldValue is ExpansionPanel oldExpansionPanel)
			{
				newExpansionPanel.DoNotRender = oldExpansionPanel.DoNotRender;
			}

			// The object's fields are written into the command's parameters, and SceneId is then
			// cleared so the command targets the live item rather than a scene copy.
			newValue.To(command);
            command.SceneId(null);

			// Check if the supplied object is a scene member. If so, set the LastSceneAction
			if (newValue is ISceneMember member)
			{
				// Scene members carry LastSceneAction so UnsetScene can later find what this scene
				// changed.
				command.Parameters["LastSceneAction"] = sceneId;
			}

			// Executed with this processor as origin, so these commands do not reuse the original
			// requester's origin.
			await _commandPipelineService.ExecuteCommandAsync(command, this);
        }

        /// <summary>
        /// Copies interface-defined values from the old live object onto the new one, so fields
        /// owned by the device rather than the scene survive scene application. With no old value
        /// nothing is copied.
        /// </summary>
        private static void TransposeOutsideSceneValues(IDataObject? oldValue, IDataObject newValue)
        {
            // IDevice properties are copied when both objects are devices.
            if (newValue is IDevice)
            {
                if (oldValue is IDevice oldIDevice)
                {
                    TransposeInterfaceValues(newValue, oldIDevice);
                }
            }
            // ILwrpSource properties are copied when both objects implement it.
            if (newValue is ILwrpSource)
            {
                if (oldValue is ILwrpSource oldIDevice)
                {
                    TransposeInterfaceValues(newValue, oldIDevice);
                }
            }
            // When the new value is an ILwrpSource and the old value exposes IHasWebApi, the
            // IHasWebApi properties are copied.
            if (newValue is ILwrpSource)
            {
                if (oldValue is IHasWebApi oldIDevice)
                {
                    TransposeInterfaceValues(newValue, oldIDevice);
                }
            }
        }

		/// <summary>
		/// Copies each writable property defined by T from the old object to the new one through
		/// reflection.
		/// </summary>
		private static void TransposeInterfaceValues<T>(IDataObject newValue, T oldIDevice)
		{
			// typeof(T) is the interface type chosen by the caller, so only that interface's
			// properties are copied, not every property of the object.
			Type type = typeof(T);
			PropertyInfo[] properties = type.GetProperties();
			foreach (PropertyInfo property in properties)
			{
				object? val = property.GetValue(oldIDevice);
				// Read-only properties are skipped; values are read before the check, so a
				// throwing getter still throws.
				if (property.CanWrite)
				{
					property.SetValue(newValue, val);
				}
			}
		}


		/// <summary>
		/// Replaces the live keys of each intercom that appears in the scene with that scene's
		/// keys; the list argument only decides whether anything runs.
		/// </summary>
		private async Task ApplySceneKeysToList(string sceneId, IEnumerable<ISceneMember> list)
		{
			if (list != null && list.Any())
			{

                // An intercom is included when a copy of it exists in the scene.
                IEnumerable<Intercom>? possibleIntercoms = _dataService.Data.Intercoms.Where(x => x.SceneId == sceneId);

                if (possibleIntercoms != null && possibleIntercoms.Any())
                {
                    // Removal happens first, so an intercom ends up with only the scene's keys,
                    // each tagged with this scene as LastSceneAction.
                    foreach (Intercom intercom in possibleIntercoms)
                    {
                        // Remove all existing Keys from the device excluding scenes
                        await RemoveAllKeys(intercom);

						// Create new keys per the scene
						await CreateNewKeys(sceneId, intercom);
                    }
                }

				


			}
		}
		/// <summary>
		/// For each intercom in the scene, clears its live GPI functions and then applies the
		/// scene's GPI functions.
		/// </summary>
		private async Task ApplySceneGpiKeysToList(string sceneId, IEnumerable<ISceneMember> list, IEnumerable<Zone> zoneMembership)
		{
			if (list != null && list.Any())
			{
				IEnumerable<Intercom>? possibleIntercoms = _dataService.Data.Intercoms.Where(x => x.SceneId == sceneId);

				if (possibleIntercoms != null && possibleIntercoms.Any())
				{
					// ApplySceneToList runs once per scene intercom over the whole GPI function
					// list, so with three intercoms the list is applied three times, each after
					// one intercom's live functions were removed.
					foreach (Intercom intercom in possibleIntercoms)
					{
						// Remove all existing Keys from the device excluding scenes
						await RemoveAllGpiFunctionKeys(intercom);

                        await ApplySceneToList(sceneId, _dataService.Data.GpiFunctions, zoneMembership);
                    }
				}
			}
		}
		/// <summary>
		/// Same sequence as the GPI version, for GPO functions.
		/// </summary>
		private async Task ApplySceneGpoKeysToList(string sceneId, IEnumerable<ISceneMember> list, IEnumerable<Zone> zoneMembership)
		{
			if (list != null && list.Any())
			{
				IEnumerable<Intercom>? possibleIntercoms = _dataService.Data.Intercoms.Where(x => x.SceneId == sceneId);
				if (possibleIntercoms != null && possibleIntercoms.Any())
				{
					foreach (Intercom intercom in possibleIntercoms)
					{
						// Remove all existing Keys from the device excluding scenes
						await RemoveAllGpoFunctionKeys(intercom);

                        // As with GPI functions, the full scene list is reapplied once per
                        // intercom.
                        await ApplySceneToList(sceneId, _dataService.Data.GpoFunctions, zoneMembership);
                    }
				}
			}
		}

		/// <summary>
		/// Adds a live copy of each scene key belonging to the intercom, with SceneId cleared and
		/// LastSceneAction set to the scene.
		/// </summary>
		private async Task CreateNewKeys(string sceneId, Intercom intercom)
        {
            if (intercom != null)
            {
                // Only keys stored in this scene and bound to this intercom are chosen.
                Key[]? keys = _dataService.Data.Keys.Where(x => x.SceneId == sceneId && x.IntercomId == intercom.Id).ToArray();
                if (keys != null && keys.Length > 0) { 
                    foreach (Key key in keys) 
                    {
						// SceneId is cleared both through the builder and as an explicit
						// parameter, so the Add creates a live key rather than another scene copy.
						await _commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Key(key.Id).Add(key).SceneId(null).AddParameters(("SceneId", null), ("LastSceneAction", sceneId)), this);
					}
                }
            }
        }

		/// <summary>
		/// Removes every live key of the intercom; keys stored in any scene keep their SceneId and
		/// are untouched.
		/// </summary>
		private async Task RemoveAllKeys(Intercom intercom)
		{
			if (intercom != null)
			{
				// Live keys are those with an empty SceneId.
				Key[]? keys = _dataService.Data.Keys.Where(x => string.IsNullOrEmpty(x.SceneId) && x.IntercomId == intercom.Id).ToArray();
				if (keys != null && keys.Length > 0)
				{
					foreach (Key key in keys)
					{
						await _commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Key(key.Id).SceneId(null).Remove(), this);
					}
				}
			}
		}

		/// <summary>
		/// Removes every live GPI function bound to the intercom, leaving scene copies in place.
		/// </summary>
		private async Task RemoveAllGpiFunctionKeys(Intercom intercom)
		{
			if (intercom != null)
			{
				GpiFunction[]? keys = _dataService.Data.GpiFunctions.Where(x => string.IsNullOrEmpty(x.SceneId) && x.IntercomId == intercom.Id).ToArray();
				if (keys != null && keys.Length > 0)
				{
					foreach (GpiFunction key in keys)
					{
						await _commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().GpiFunction(key.Id).SceneId(null).Remove(), this);
					}
				}
			}
		}
		/// <summary>
		/// Removes every live GPO function bound to the intercom, leaving scene copies in place.
		/// </summary>
		private async Task RemoveAllGpoFunctionKeys(Intercom intercom)
		{
			if (intercom != null)
			{
				GpoFunction[]? keys = _dataService.Data.GpoFunctions.Where(x => string.IsNullOrEmpty(x.SceneId) && x.IntercomId == intercom.Id).ToArray();
				if (keys != null && keys.Length > 0)
				{
					foreach (GpoFunction key in keys)
					{
						await _commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().GpoFunction(key.Id).SceneId(null).Remove(), this);
					}
				}
			}
		}

		/// <summary>
		/// Returns true when a difference is found and false when every compared property matches;
		/// a null property set compares nothing and returns false.
		/// </summary>
		private static bool AreOldAndNewEqual(object oldItem, object newItem, IEnumerable<PropertyInfo>? properties = null)
        {
            var oldType = oldItem.GetType();
            var newType = newItem.GetType();

            // Objects of different runtime types always count as different.
            if (oldType != newType)
                return true;

            if (properties != null)
            {
                foreach (var prop in properties)
                {
                    object? oldValue = prop.GetValue(oldItem);
                    object? newValue = prop.GetValue(newItem);

                    // Two nulls count as equal and the property is skipped.
                    if (oldValue != null || newValue != null)
                    {

                        // Exactly one null counts as a difference.
                        if (oldValue == null || newValue == null)
                            return true;

                        // Handle collection properties (like List<>)
                        if (typeof(IList).IsAssignableFrom(prop.PropertyType))
                        {
                            // Lists are compared by count and then element by element in order, so
                            // ["A","B"] against ["B","A"] counts as changed.
                            if (oldValue is IList oldList && newValue is IList newList)
                            {
                                if (oldList.Count != newList.Count)
                                    return true;

                                for (int i = 0; i < oldList.Count; i++)
                                {
                                    if (!Equals(oldList[i], newList[i]))
                                        return true;
                                }

                                continue;
                            }
                        }

                        // Other values use Equals, so reference-type properties without value
                        // equality differ unless they are the same instance.
                        if (!Equals(oldValue, newValue))
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reverses a scene by removing or unmarking the live items whose LastSceneAction names it.
        /// Unknown or empty scene ids do nothing.
        /// </summary>
        private async Task UnsetScene(string sceneId) 
        {
            // Removing scene
            if (!String.IsNullOrEmpty(sceneId))
            {
                Scene? targetScene = _dataService.Data.Scenes.GetScene(sceneId);

                if (targetScene != null)
                {
					Stopwatch sw = Stopwatch.StartNew();

					// Batch the scene's changes in the current transaction
					if (_transactionService.CurrentTransaction != null) {
						// As in SetScene, a current transaction is flagged so the following
						// removals are batched.
						_transactionService.CurrentTransaction.ShouldBatch = true;
					}

					// Intercoms go first; passing true limits removal to manual intercoms, while
					// the others just lose their LastSceneAction mark.
					await RemoveSceneFromList(sceneId, _dataService.Data.Intercoms, true);
                    await RemoveSceneFromList(sceneId, _dataService.Data.VirtualPorts);
                    await RemoveSceneKeysFromList(sceneId);
                    await RemoveSceneFromList(sceneId, _dataService.Data.Groups);
                    await RemoveSceneFromList(sceneId, _dataService.Data.Ifbs);
                    await RemoveSceneFromList(sceneId, _dataService.Data.PartyLines);
                    // Sources, destinations, ports and functions also remove only manual items;
                    // virtual ports, groups, IFBs and party lines are removed whenever they were
                    // touched by this scene.
                    await RemoveSceneFromList(sceneId, _dataService.Data.Sources, true);
                    await RemoveSceneFromList(sceneId, _dataService.Data.Destinations, true);
					await RemoveSceneFromList(sceneId, _dataService.Data.GpiPorts, true);
					await RemoveSceneFromList(sceneId, _dataService.Data.GpoPorts, true);
					await RemoveSceneFromList(sceneId, _dataService.Data.GpiFunctions, true);
					await RemoveSceneFromList(sceneId, _dataService.Data.GpoFunctions, true);

					sw.Stop();
				}
            }
        }

		/// <summary>
		/// For each item last touched by the scene that still has a live counterpart, either sends
		/// a Remove or, when onlyRemoveManual excludes it, clears its LastSceneAction.
		/// </summary>
		private async Task RemoveSceneFromList(string sceneId, IEnumerable<ISceneMember> list, bool onlyRemoveManual = false)
		{
			if (list != null && list.Any())
			{
				// Snapshot as an array because removals executed in the loop can change the
				// collection.
				foreach (var newValue in list.Where(x => x.LastSceneAction == sceneId).ToArray())
				{
					var newValueWithId = newValue as IDataObject;
					var cmd = newValue as ICommandStringMappable;
					if (newValueWithId != null && cmd != null)
					{
						// Items with no live counterpart, meaning an item with the same Id and an
						// empty SceneId, are left alone.
						var existingObject = list.FirstOrDefault(e => e.Id == newValue.Id && String.IsNullOrEmpty(e.SceneId));

						if (existingObject is IDataObject existingObjectWithId)
						{
							// The manual check reads IsManual from the item matched by
							// LastSceneAction, not from the live counterpart.
							if (!onlyRemoveManual || (onlyRemoveManual && newValueWithId.IsManual))
							{
								// The Remove carries no scene id, unlike the removals in
								// PerformNuke.
								await _commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Remove().ID(newValueWithId.Id).CommandString(cmd.CommandString), this);
							}
							else
							{
								// Non-manual items stay in place and lose only their scene mark,
								// so a later UnsetScene of the same scene will not match them
								// again.
								existingObject.LastSceneAction = null;

							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes every live key that the scene created; scene copies of keys are not touched.
		/// </summary>
		private async Task RemoveSceneKeysFromList(string sceneId)
		{
			// Matches keys whose LastSceneAction is this scene and whose SceneId is empty, which
			// is the state CreateNewKeys leaves them in.
			var keysToRemove = _dataService.Data.Keys.Where(x => x.LastSceneAction == sceneId && string.IsNullOrEmpty(x.SceneId)).ToArray();

			foreach (var key in keysToRemove)
			{
				if (key != null)
				{
					// Each removal goes through the pipeline with this processor as origin.
					await _commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Key(key.Id).Remove(), this);
				}
			}
		}
		#endregion
	}
}
