/*
 * Applies commands received from the API to the client's in-memory model in dataService.Data, then
 * tells the UI through DataService and StateService that something changed. ProcessCommand is the
 * entry point. It records the command in a bounded history and shows a dialog for error responses;
 * otherwise it routes the command by CommandString to a handler, then may ask ApiService for a
 * data refresh and raises state-change notifications. Collections of scene members go through
 * HandleOperator and its Add, Remove, Update, Adopt and Release helpers, which match an item by Id
 * plus a scene-id parameter. The other collections go through the WithoutScene variants, which
 * match by Id alone. Adopt and Release add or remove references on the item the command names: id
 * lists, zone members, or scene-local JSON clones of global items.
 */
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Tools;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Infinity.Client.Services;

/// <summary>
/// Its own state is only the command history and the Authorized flag. Everything else a handler
/// changes lives in dataService.Data, dataService's pin lists, or stateService, which are shared
/// with the rest of the client.
/// </summary>
public class CommandPipelineService
{
    private DataService dataService;
    private DialogService dialogService;
    private StateService stateService;
    /// <summary>
    /// ApiService is resolved from this provider at each call that needs it rather than in the
    /// constructor; GetRequiredService throws if ApiService is not registered.
    /// </summary>
    private IServiceProvider serviceProvider;
    /// <summary>
    /// Only HandleSecurity uses this, to create a scope from which IJSRuntime is obtained for the
    /// cookie call.
    /// </summary>
    private IServiceScopeFactory serviceScopeFactory;
    private NavigationManager navigationManager;
    /// <summary>
    /// Commands whose CommandString is in this list skip the final UpdateState in ProcessCommand.
    /// It holds only CommandStrings.DataService, which is separate from the System command with Id
    /// "DataService" handled by SetDataServiceParameters.
    /// </summary>
    private readonly List<CommandStrings> ignoreCommands = new List<CommandStrings> { CommandStrings.DataService };

    /// <summary>
    /// Most recent commands, oldest first; ProcessCommand keeps at most 100 entries.
    /// </summary>
    public List<ICommand> CommandHistory { get; private set; }
    /// <summary>
    /// Set to true only by a successful login in HandleSecurity; nothing in this class sets it back
    /// to false.
    /// </summary>
    public bool Authorized { get; set; } = false;

    /// <summary>
    /// All collaborators come from dependency injection; the history starts empty, so
    /// ProcessCommand can add to it at once.
    /// </summary>
    public CommandPipelineService(DataService dataService, DialogService dialogService, StateService stateService, IServiceProvider provider, IServiceScopeFactory factory, NavigationManager navigationManager)
    {
        this.dataService = dataService;
        this.dialogService = dialogService;
        this.stateService = stateService;
        this.serviceProvider = provider;
        this.serviceScopeFactory = factory;
        this.navigationManager = navigationManager;
        CommandHistory = new List<ICommand>();
    }

    /// <summary>
    /// Entry point for every incoming command. Steps in order: record history, then either report
    /// an error or dispatch to a handler, then request a refresh if the command asks for one, then
    /// notify the UI. A handler may change the command on the way, as HandleSecurity does by
    /// setting RequiresDataRefresh, and later steps see that change because they run afterwards in
    /// the same call.
    /// </summary>
    public async Task ProcessCommand(ApiCommand command)
    {
        // Every command is recorded, including error responses and ignored ones, before any
        // handling happens.
        CommandHistory.Add(command);
        // Trims from the front, so the list acts as a window: when the 101st command arrives the
        // count reaches 101, the oldest entry is removed and 100 remain.
        if (CommandHistory.Count > 100)
        {
            CommandHistory.RemoveAt(0);
        }

        // Handle Api Error responses
        if (command.HasError)
        {
            // Display a dialog with the message parameter
            string errorMessage = command.HasError ? command.GetParameter<string>("ERROR") : "";
            // Error responses are only reported; nothing is applied to the model. The refresh and
            // UpdateState steps further down still run for them.
            dialogService.ShowMessageBox("Api Error", errorMessage);

            // If this is LOGIN error, there is nothing more to do - send user to login page
            if (command.CommandString == CommandStrings.Security)
            {
                // forceLoad true makes NavigationManager do a full page load of the login route
                // instead of routing inside the running app.
                navigationManager.NavigateTo("./login", true);
            }
        }
        else
        {
            // Collections whose items belong to scenes (intercoms, ports, groups, IFBs, party
            // lines, virtual ports, keys, sources, destinations, GPIO functions) use
            // HandleOperator, which matches by Id and scene id. The others use
            // HandleOperatorWithoutScene, which matches by Id only. Scene, System, UserGroup and
            // Security have dedicated handlers. A CommandString not listed here changes nothing
            // but still reaches the refresh and UpdateState steps.
            switch (command.CommandString)
            {
                case CommandStrings.Intercom:
                    HandleOperator(command, dataService.Data.Intercoms);
                    break;
                case CommandStrings.GpiPort:
                    HandleOperator(command, dataService.Data.GpiPorts);
                    break;
                case CommandStrings.GpoPort:
                    HandleOperator(command, dataService.Data.GpoPorts);
                    break;
                case CommandStrings.GpiFunction:
                    HandleOperator(command, dataService.Data.GpiFunctions);
                    break;
                case CommandStrings.GpoFunction:
                    HandleOperator(command, dataService.Data.GpoFunctions);
                    break;
                case CommandStrings.Group:
                    HandleOperator(command, dataService.Data.Groups);
                    break;
                case CommandStrings.Ifb:
                    HandleOperator(command, dataService.Data.Ifbs);
                    break;
                case CommandStrings.PartyLine:
                    HandleOperator(command, dataService.Data.PartyLines);
                    break;
                case CommandStrings.VirtualPort:
                    HandleOperator(command, dataService.Data.VirtualPorts);
                    break;
                case CommandStrings.Key:
                    HandleOperator(command, dataService.Data.Keys);
                    break;
                case CommandStrings.Source:
                    HandleOperator(command, dataService.Data.Sources);
                    break;
                case CommandStrings.Destination:
                    HandleOperator(command, dataService.Data.Destinations);
                    break;
                case CommandStrings.ExpansionPanel:
                    HandleOperatorWithoutScene(command, dataService.Data.ExpansionPanels);
                    break;
                case CommandStrings.Zone:
                    HandleOperatorWithoutScene(command, dataService.Data.Zones);
                    break;
                case CommandStrings.Scene:
                    // Awaited because a change to the currently shown scene can make HandleScene
                    // call ApiService.SetScene.
                    await HandleScene(command);
                    break;
                case CommandStrings.Node:
                    HandleOperatorWithoutScene(command, dataService.Data.Nodes);
                    break;
                case CommandStrings.Renderer:
                    HandleOperatorWithoutScene(command, dataService.Data.Renderers);
                    break;
                case CommandStrings.GpiFixedFunction:
                    HandleOperatorWithoutScene(command, dataService.Data.GpiFixedFunctions);
                    break;
                case CommandStrings.GpoFixedFunction:
                    HandleOperatorWithoutScene(command, dataService.Data.GpoFixedFunctions);
                    break;
                case CommandStrings.System:
                    HandleSystemMessage(command);
                    break;
                case CommandStrings.SapSource:
                    HandleOperatorWithoutScene(command, dataService.Data.SapSources);
                    break;
                case CommandStrings.Firmware:
                    HandleOperatorWithoutScene(command, dataService.Data.Firmwares);
                    break;
                case CommandStrings.User:
                    HandleOperatorWithoutScene(command, dataService.Data.Users);
                    break;
                case CommandStrings.UserGroup:
                    // Passes the field explicitly; HandleUserGroup's parameter shadows the field
                    // with the same instance.
                    HandleUserGroup(dataService, command);
                    break;
                case CommandStrings.Security:
                    // Awaited before the RequiresDataRefresh check below, so a login that sets
                    // that flag triggers the refresh within this same call.
                    await HandleSecurity(command);
                    break;
                case CommandStrings.ManualAdvert:
                    HandleOperatorWithoutScene(command, dataService.Data.ManualAdverts);
                    break;
                case CommandStrings.WebLink:
                    HandleOperatorWithoutScene(command, dataService.Data.WebLinks);
                    break;
                case CommandStrings.CustomColour:
                    HandleOperatorWithoutScene(command, dataService.Data.CustomColours);
                    break;
            }
        }
        // Set by the sender, or by HandleSecurity on login. When set, ApiService.SendHash is
        // called with the arguments null and false.
        if (command.RequiresDataRefresh)
        {
            var apiService = serviceProvider.GetRequiredService<ApiService>();
            if (apiService != null)
            {
                await apiService.SendHash(null, false);
            }
        }
        // Skipped only for CommandStrings.DataService; every other command, error responses
        // included, ends by notifying both services.
        if (!ignoreCommands.Contains(command.CommandString))
        {
            UpdateState();
        }
    }


    /// <summary>
    /// Records whether the current user is an admin before the group change is applied, so that a
    /// change that takes away admin rights can be detected afterwards.
    /// </summary>
    private void HandleUserGroup(DataService dataService, ApiCommand command)
    {


        var apiService = serviceProvider.GetRequiredService<ApiService>();
        // Read before HandleOperatorWithoutScene runs, while the group lists still hold their old
        // contents.
        var isAdmin = apiService.IsAdmin();
        apiService.IsSuper();
        // Applies the add, remove, adopt, release or update to dataService.Data.UserGroups, then
        // raises a global state change so anything that depends on group membership is recomputed.
        this.HandleOperatorWithoutScene(command, dataService.Data.UserGroups);
        dataService.ProcessGlobalStateChange();
        // Only a change from admin to non-admin moves the UI: the current tab switches to
        // ApplicationTabs.System. Gaining admin rights leaves the tab as it is.
        if (isAdmin && !apiService.IsAdmin())
        {
            stateService.CurrentApplicationTab = ApplicationTabs.System;
        }

    }

    /// <summary>
    /// Scene commands need extra steps around the generic handling. A change to the scene now on
    /// screen reloads it. A removal clears the scene's data through ApiService.RemoveSceneData.
    /// Adopt and release notify DataService. An add first drops any existing scene with the same
    /// id. After these steps the command goes through HandleOperatorWithoutScene like the other
    /// collections.
    /// </summary>
    private async Task HandleScene(ApiCommand command)
    {
        // Runs only when the command carries CHANGED as true and some scene is selected; otherwise
        // the reload branch is skipped and only the operator handling below applies.
        if (command.GetParameter<bool>("CHANGED") && stateService.SelectedScene != null)
        {
            // got the currently used scene
            if (stateService.VisualSelectedScene?.Id == command.Id)
            {
                // The three scene fields are cleared before SetScene, so the scene is selected
                // again from scratch rather than treated as already loaded. If the scene is no
                // longer in the Scenes collection, the fields stay null.
                stateService.CurrentlyLoadedScene = null;
                stateService.SelectedScene = null;
                stateService.VisualSelectedScene = null;
                var scene = dataService.Data.Scenes.GetScene(command.Id);
                if (scene != null)
                {
                    //select the scene again to reload it
                    var apiService = this.serviceProvider.GetRequiredService<ApiService>();
                    // Looks the scene up again from dataService.Data after the fields are cleared
                    // and hands it to ApiService.SetScene, which is awaited.
                    await apiService.SetScene(scene);
                }

            }
        }
        if (command.CommandOperator == CommandOperators.Remove)
        {
            // Static helper on ApiService that takes the model and the scene id; it runs before
            // the generic Remove below.
            ApiService.RemoveSceneData(dataService.Data, command.Id);
        }
        if (command.CommandOperator == CommandOperators.Adopt || command.CommandOperator == CommandOperators.Release)
        {
            // Adopt and Release both raise this notification before the generic adopt or release
            // logic runs.
            dataService.SceneAdoptReleased();
        }
        if (command.CommandOperator == CommandOperators.Add)
        {
            // Removes an existing scene with this id before AddWithoutScene appends the new one. A
            // scene with the same id is therefore replaced, not duplicated, whatever
            // RemoveExisting matches.
            var scene = dataService.Data.Scenes.GetScene(command.Id);
            if (scene != null)
            {
                dataService.Data.Scenes.Remove(scene);
            }
        }
        // Runs for every scene command, after the scene-specific steps above, and ends with
        // dataService.ProcessStateChange.
        HandleOperatorWithoutScene(command, dataService.Data.Scenes);
    }

    /// <summary>
    /// Acts only on a successful login response. The Id is compared in lower case, so "Login" and
    /// "LOGIN" also match. Other Security commands, and any command that has an error, change
    /// nothing here; error responses never reach this method, because ProcessCommand handles them
    /// first.
    /// </summary>
    private async Task HandleSecurity(ApiCommand command)
    {
        // if this is the login command
        if (!string.IsNullOrEmpty(command.Id) && command.Id.ToLower() == "login" && !command.HasError)
        {
            // User has logged in
            var apiService = this.serviceProvider.GetRequiredService<ApiService>();
            // Setting this flag makes ProcessCommand call SendHash once this method returns.
            command.RequiresDataRefresh = true;
            //Store current user
            apiService.CurrentUser = new User();
            // A new User replaces any previous CurrentUser and is filled from the command's
            // parameters.
            apiService.CurrentUser.From(command);
            // Assigned after From, so the USERID parameter takes precedence over any Id that From
            // copied.
            apiService.CurrentUser.Id = command.GetParameter<string>("USERID");
            // IJSRuntime is taken from a newly created scope rather than from the root provider
            // held in serviceProvider.
            var scope = serviceScopeFactory.CreateScope();
            IJSRuntime jsInterop = scope.ServiceProvider.GetRequiredService<IJSRuntime>();

            // Calls a page-side JavaScript function, window.setCookie, with the cookie name, the
            // connection id and the value "session". The call is awaited, so the steps below run
            // only after the JavaScript call completes.
            await jsInterop.InvokeVoidAsync("window.setCookie", "Infinity.Dashboard.ConnectionId", apiService.CurrentUser.ConnectionId, "session");
            // The flag is set only after the cookie call has returned, followed by a global model
            // update and a UI notification.
            this.Authorized = true;
            this.dataService.ProcessGlobalStateChange();
            this.stateService.StateChanged();
        }
    }


    /// <summary>
    /// Send an update to the Client
    /// </summary>
    public void UpdateState()
    {

        // DataService is notified first, then StateService. The null-conditional guards only the
        // dataService field, so stateService must be set.
        dataService?.StateChanged();
        stateService.StateChanged();

    }

    /// <summary>
    /// Dispatches on the command Id. An Id not listed here is ignored, and ProcessCommand still
    /// runs its refresh and UpdateState steps.
    /// </summary>
    private void HandleSystemMessage(ICommand command)
    {
        switch (command.Id)
        {
            case "Dialog":
                ShowDialog(command);
                break;
            case "#BEGIN":
                // #BEGIN and #END bracket a hashing phase; only the IsHashing flag changes, and
                // nothing else is done here.
                dataService.IsHashing = true;
                break;
            case "#END":
                dataService.IsHashing = false;
                break;
            case "DEVICESCENES":
                SetDeviceScenes(command);
                break;
            case "DataService":
                SetDataServiceParameters(command);
                break;
            case "STARTBATCH":
                // STARTBATCH and STOPBATCH bracket a group of commands; see HandleStartBatch and
                // HandleStopBatch.
                HandleStartBatch();
                break;
            case "STOPBATCH":
                HandleStopBatch();
                break;
            case "UNSETSCENE":
                // Tells StateService that unsetting the scene has finished; no model data changes
                // here.
                stateService.UnsetSceneComplete();
                break;


        }
    }

    /// <summary>
    /// Sets the batch flag on both services together, so they agree that a batch is in progress.
    /// </summary>
    private void HandleStartBatch()
    {
        stateService.IsBatchUpdate = true;
        dataService.IsBatchUpdate = true;
    }

    /// <summary>
    /// Clears both flags first, then raises one global data change and one UI notification covering
    /// everything that was applied while the batch was open.
    /// </summary>
    private void HandleStopBatch()
    {

        stateService.IsBatchUpdate = false;
        dataService.IsBatchUpdate = false;
        dataService.ProcessGlobalStateChange();
        stateService.StateChanged();
    }

    /// <summary>
    /// Both flags are ORed with their current values, so they latch. For example, a message with
    /// IsIngestComplete true followed by one with false leaves the flag true. Each message that
    /// finds IsInitialDataComplete true rebuilds the GPIO pins and notifies the UI, including
    /// repeat messages after the first.
    /// </summary>
    private void SetDataServiceParameters(ICommand command)
    {
        dataService.Data.IsIngestComplete = command.GetParameter<bool>("IsIngestComplete") || dataService.Data.IsIngestComplete;
        dataService.Data.IsInitialDataComplete = command.GetParameter<bool>("IsInitialDataComplete") || dataService.Data.IsInitialDataComplete;
        if (dataService.Data.IsInitialDataComplete)
        {
            // Pins are created only once initial data is marked complete; the port collections
            // they are built from are presumably filled by then.
            dataService.CreateGpioPins();
            UpdateState();
        }
    }

    private void SetDeviceScenes(ICommand command)
    {
        // The membership list is cleared even when SCENES is missing, so a message without the
        // parameter leaves the list empty.
        this.stateService.DeviceSceneMembership.Clear();
        var strScenes = command.GetParameter<string>("SCENES");
        if (strScenes != null)
        {
            // Comma-separated ids are added as they are, without trimming. "A,B" gives two
            // entries, and an empty string gives one empty entry.
            var scenes = strScenes.Split(",");
            if (scenes != null && scenes.Length > 0)
            {
                this.stateService.DeviceSceneMembership.AddRange(scenes);
            }
        }
        // StateService is notified directly, in addition to the UpdateState that ProcessCommand
        // runs later.
        this.stateService.StateChanged();
    }

    /// <summary>
    /// Reads the lowercase "dialog" parameter; an empty or missing message shows nothing.
    /// </summary>
    private void ShowDialog(ICommand command)
    {
        var message = command.GetParameter<string>("dialog");
        if (!string.IsNullOrEmpty(message))
        {
            dialogService.ShowMessageBox("Api Message", message);
        }
    }

    /// <summary>
    /// Same dispatch as HandleOperator, but for collections whose items are matched by Id alone.
    /// Add and AddUpdate are handled the same way. An unknown operator changes nothing, yet
    /// ProcessStateChange still runs for every command passed in.
    /// </summary>
    private void HandleOperatorWithoutScene<T>(ApiCommand command, IList<T> collection) where T : IDataObject
    {
        switch (command.CommandOperator)
        {
            case CommandOperators.Add:
            case CommandOperators.AddUpdate:
                AddWithoutScene(command, collection);
                break;
            case CommandOperators.Remove:
                RemoveWithoutScene(command, collection);
                break;
            case CommandOperators.Adopt:
                AdoptWithoutScene(command, collection);
                break;
            case CommandOperators.Release:
                ReleaseWithoutScene(command, collection);
                break;
            case CommandOperators.Update:
                UpdateWithoutScene(command, collection);
                break;
        }
        dataService.ProcessStateChange(command);

    }

    /// <summary>
    /// Builds a fresh T from the command and replaces any matching item. The replacement goes to
    /// the end of the list, not into the old item's position. GPIO pins are created only when
    /// nothing was replaced, so an update to an existing port does not add pins a second time.
    /// </summary>
    public void AddWithoutScene<T>(ApiCommand command, IList<T> collection) where T : IDataObject
    {
        // Requires T to have a public parameterless constructor; otherwise Activator throws.
        var item = Activator.CreateInstance<T>();
        if (item != null)
        {
            item.From(command);
            // Removal happens before the add, so the list holds at most one item with this key
            // afterwards. See RemoveExisting for how scene members are matched.
            var exists = RemoveExisting(collection, item);
            collection.Add(item);
            if (!exists)
            {
                if (item is GpiPort gpiPort)
                {
                    dataService.AddGpiPins(gpiPort);
                }
                if (item is GpoPort gpoPort)
                {
                    dataService.AddGpoPins(gpoPort);
                }
            }

            // For renderers, CULIST is a JSON object keyed by RendererCUTypes. It is parsed and
            // stored on the renderer found by id in the Renderers collection after the add above,
            // replacing its CuList. A missing or empty CULIST leaves CuList as From set it.
            if (command.CommandString == CommandStrings.Renderer)
            {
                if (!string.IsNullOrEmpty(command.Id))
                {
                    var renderer = dataService.Data.Renderers.GetRenderer(command.Id);
                    if (renderer != null)
                    {
                        // The null-conditional makes a stored null value give a null string, which
                        // the empty check below then skips.
                        var culist = command.Parameters["CULIST"]?.ToString();
                        if (!string.IsNullOrEmpty(culist))
                        {
                            // JsonSerializer throws on malformed JSON; nothing here catches it, so
                            // the exception propagates out of ProcessCommand.
                            var list = JsonSerializer.Deserialize<Dictionary<RendererCUTypes, List<string>>>(culist);
                            if (list != null)
                            {
                                renderer.CuList = list;
                            }
                        }
                    }
                }

            }

        }
    }

    /// <summary>
    /// Removes the first item whose Id equals the command's Id; an empty Id or no match changes
    /// nothing.
    /// </summary>
    public void RemoveWithoutScene<T>(ApiCommand command, IList<T> collection) where T : IDataObject
    {
        if (!string.IsNullOrEmpty(command.Id))
        {
            // Matches on Id only, so if several items share an Id, only the first in list order is
            // removed.
            var found = collection.FirstOrDefault(x => x.Id == command.Id);
            if (found != null)
            {
                collection.Remove(found);
                // Only GPI pins are cleared here; RemoveGpiPins itself does nothing unless the
                // command is a GpiPort command.
                RemoveGpiPins(command, found);
            }
        }
    }

    /// <summary>
    /// Deletes every pin whose GpiPortId and SceneId both equal the removed port's, so a global
    /// port and its scene copies keep separate pin sets.
    /// </summary>
    private void RemoveGpiPins<T>(ApiCommand command, T item) where T : IDataObject
    {
        if (command.CommandString == CommandStrings.GpiPort)
        {
            var port = item as GpiPort;
            if (port != null)
            {
                dataService.GpiPins.RemoveAll(x => x.GpiPortId == port.Id && x.SceneId == port.SceneId);
            }
        }
    }

    /// <summary>
    /// Same as RemoveGpiPins, for GPO pins and GpoPort commands.
    /// </summary>
    private void RemoveGpoPins<T>(ApiCommand command, T item) where T : IDataObject
    {
        if (command.CommandString == CommandStrings.GpoPort)
        {
            var port = item as GpoPort;
            if (port != null)
            {
                dataService.GpoPins.RemoveAll(x => x.GpoPortId == port.Id && x.SceneId == port.SceneId);
            }
        }
    }

    /// <summary>
    /// Re-applies the command to the first item with the same Id. A missing item or empty Id leaves
    /// the collection unchanged; no new item is created.
    /// </summary>
    public static void UpdateWithoutScene<T>(ApiCommand command, IList<T> collection) where T : IDataObject
    {
        if (!string.IsNullOrEmpty(command.Id))
        {
            var found = collection.FirstOrDefault(x => x.Id == command.Id);
            found?.From(command);
        }
    }

    /// <summary>
    /// Finds the target item by Id and then checks each membership parameter in a fixed order. One
    /// command can therefore adopt several kinds of member at once, for example both a Source and a
    /// Destination. A missing target does nothing.
    /// </summary>
    public void AdoptWithoutScene<T>(ApiCommand command, IList<T> collection) where T : IDataObject
    {
        if (!string.IsNullOrEmpty(command.Id))
        {
            var adoptee = collection.FirstOrDefault(x => x.Id == command.Id);
            if (adoptee != null)
            {
                // The boolean argument's meaning is defined by ContainsParameter; the same value
                // is used for every parameter check in this class.
                if (command.ContainsParameter("Source", true))
                {
                    AdoptSourceWithoutScene(adoptee, command);
                }
                if (command.ContainsParameter("Destination", true))
                {
                    AdoptDestinationWithoutScene(adoptee, command);
                }
                if (command.ContainsParameter("Intercom", true))
                {
                    AdoptIntercomWithoutScene(adoptee, command);
                }
                if (command.ContainsParameter("ExpansionPanel", true))
                {
                    AdoptExpansionPanelWithoutScene(adoptee, command);
                }
                if (command.ContainsParameter("Group", true))
                {
                    AdoptGroupWithoutScene(adoptee, command);
                }
                if (command.ContainsParameter("Ifb", true))
                {
                    AdoptIfbWithoutScene(adoptee, command);
                }
                if (command.ContainsParameter("PartyLine", true))
                {
                    AdoptPartyLineWithoutScene(adoptee, command);
                }
                if (command.ContainsParameter("VirtualPort", true))
                {
                    AdoptVirtualPortWithoutScene(adoptee, command);
                }
                if (command.ContainsParameter("Node", true))
                {
                    AdoptNodeWithoutScene(adoptee, command);
                }
                if (command.ContainsParameter("GpiPort", true))
                {
                    AdoptGpiPortWithoutScene(adoptee, command);
                }
                if (command.ContainsParameter("GpoPort", true))
                {
                    AdoptGpoPortWithoutScene(adoptee, command);
                }
                if (command.ContainsParameter("Zone", true))
                {
                    AdoptZoneWithoutScene(adoptee, command);
                }
                if (command.ContainsParameter("Scene", true))
                {
                    AdoptSceneWithoutScene(adoptee, command);
                }
                if (command.ContainsParameter("User", true))
                {
                    AdoptUserWithoutScene(adoptee, command);
                }
                // Zone membership changes raise a global state change on top of the
                // ProcessStateChange done by the caller.
                if (command.CommandString == CommandStrings.Zone)
                {
                    dataService.ProcessGlobalStateChange();
                }
            }
        }
    }

    /// <summary>
    /// Only UserGroup items take user members. The Users list is created if it is null, and an id
    /// already present is not added again.
    /// </summary>
    public void AdoptUserWithoutScene<T>(T item, ApiCommand command) where T : IDataObject
    {
        var userId = command.GetParameter<string>("User");
        if (!string.IsNullOrEmpty(userId))
        {
            if (item is UserGroup group)
            {
                group.Users ??= new List<string>();
                if (group.Users.FirstOrDefault(x => x == userId) == null)
                {
                    group.Users.Add(userId);
                }
            }
        }
    }

    /// <summary>
    /// UserGroup gets the scene id in Scenes. Zone gets a ZoneMember tagged CommandStrings.Scene.
    /// In both cases the id is added once only.
    /// </summary>
    public void AdoptSceneWithoutScene<T>(T item, ApiCommand command) where T : IDataObject
    {
        var sceneId = command.GetParameter<string>("Scene");
        if (!string.IsNullOrEmpty(sceneId))
        {
            if (item is UserGroup group)
            {
                group.Scenes ??= new List<string>();
                if (group.Scenes.FirstOrDefault(x => x == sceneId) == null)
                {
                    group.Scenes.Add(sceneId);
                }
            }
            else if (item is Zone zone)
            {
                // Zone members are matched by both type tag and id, so the same id string can
                // appear once as a Scene member and once as another kind.
                zone.Members ??= new List<ZoneMember>();
                if (zone.Members.FirstOrDefault(x => x.CommandString == CommandStrings.Scene && x.MemberId == sceneId) == null)
                {
                    zone.Members.Add(new ZoneMember() { CommandString = CommandStrings.Scene, MemberId = sceneId });
                }
            }
        }
    }

    /// <summary>
    /// Zone gets a nested Zone member and UserGroup gets the id in Zones, each added only if not
    /// already present.
    /// </summary>
    public void AdoptZoneWithoutScene<T>(T item, ApiCommand command) where T : IDataObject
    {
        var zoneId = command.GetParameter<string>("Zone");
        if (!string.IsNullOrEmpty(zoneId))
        {
            if (item is Zone zone)
            {
                zone.Members ??= new List<ZoneMember>();
                if (zone.Members.FirstOrDefault(x => x.CommandString == CommandStrings.Zone && x.MemberId == zoneId) == null)
                {
                    zone.Members.Add(new ZoneMember() { CommandString = CommandStrings.Zone, MemberId = zoneId });
                }
            }
            else if (item is UserGroup group)
            {
                group.Zones ??= new List<string>();
                if (group.Zones.FirstOrDefault(x => x == zoneId) == null)
                {
                    group.Zones.Add(zoneId);
                }
            }
        }
    }

    /// <summary>
    /// Adopting into a Scene does not store an id on the scene. It puts a scene-local clone of the
    /// global intercom into the shared Intercoms collection; the clone's SceneId marks which scene
    /// it belongs to.
    /// </summary>
    public void AdoptIntercomWithoutScene<T>(T item, ApiCommand command) where T : IDataObject
    {
        var intercomId = command.GetParameter<string>("Intercom");
        if (!string.IsNullOrEmpty(intercomId))
        {
            if (item is Zone zone)
            {
                zone.Members ??= new List<ZoneMember>();
                if (zone.Members.FirstOrDefault(x => x.CommandString == CommandStrings.Intercom && x.MemberId == intercomId) == null)
                {
                    zone.Members.Add(new ZoneMember() { CommandString = CommandStrings.Intercom, MemberId = intercomId });
                }
            }
            else if (item is Scene scene)
            {
                // Looks the intercom up with a null scene id, the form this file uses for global
                // copies; scene-local copies are looked up with scene.Id in the Release methods.
                var intercom = dataService.Data.Intercoms.GetIntercom(intercomId, null);
                if (intercom != null)
                {
                    // A JSON round trip, so the clone shares no references with the global object.
                    // Changing its SceneId therefore leaves the global copy alone, and the two
                    // coexist in one list because RemoveExisting compares SceneId.
                    var clone = DeepCopyByJsonSerializer.DeepCopyByJson(intercom);
                    if (clone != null)
                    {
                        clone.SceneId = scene.Id;
                        dataService.Data.Intercoms.Add(clone);
                    }
                    else
                    {
                        // The error is attached to the command. ProcessCommand checked HasError
                        // before dispatch, so this error does not produce the dialog in the
                        // current call.
                        command.AddError($"Can't add intercom {intercom} to scene {scene} because it won't clone.");
                    }
                }
                else
                {
                    command.AddError($"Can't add intercom {intercom} to scene {scene} because the intercom isn't a member.");
                }
            }
            else if (item is UserGroup group)
            {
                group.Intercoms ??= new List<string>();
                if (group.Intercoms.FirstOrDefault(x => x == intercomId) == null)
                {
                    group.Intercoms.Add(intercomId);
                }
            }
        }
    }

    /// <summary>
    /// Nodes can be members of zones and of user groups, but not of scenes, so there is no Scene
    /// branch here.
    /// </summary>
    public void AdoptNodeWithoutScene<T>(T item, ApiCommand command) where T : IDataObject
    {
        var nodeId = command.GetParameter<string>("Node");
        if (!string.IsNullOrEmpty(nodeId))
        {
            if (item is Zone zone)
            {
                zone.Members ??= new List<ZoneMember>();
                if (zone.Members.FirstOrDefault(x => x.CommandString == CommandStrings.Node && x.MemberId == nodeId) == null)
                {
                    zone.Members.Add(new ZoneMember() { CommandString = CommandStrings.Node, MemberId = nodeId });
                }
            }
            else if (item is UserGroup group)
            {
                group.Nodes ??= new List<string>();
                if (group.Nodes.FirstOrDefault(x => x == nodeId) == null)
                {
                    group.Nodes.Add(nodeId);
                }
            }
        }
    }

    /// <summary>
    /// Same three-way pattern as the intercom case: a zone member entry, a scene-local clone in
    /// GpiPorts, or an id in the user group's GpiPorts list.
    /// </summary>
    public void AdoptGpiPortWithoutScene<T>(T item, ApiCommand command) where T : IDataObject
    {
        var gpiPortId = command.GetParameter<string>("GpiPort");
        if (!string.IsNullOrEmpty(gpiPortId))
        {
            if (item is Zone zone)
            {
                zone.Members ??= new List<ZoneMember>();
                if (zone.Members.FirstOrDefault(x => x.CommandString == CommandStrings.GpiPort && x.MemberId == gpiPortId) == null)
                {
                    zone.Members.Add(new ZoneMember() { CommandString = CommandStrings.GpiPort, MemberId = gpiPortId });
                }
            }
            else if (item is Scene scene)
            {
                var gpiPort = dataService.Data.GpiPorts.GetGpiPort(gpiPortId, null);
                if (gpiPort != null)
                {
                    var clone = DeepCopyByJsonSerializer.DeepCopyByJson(gpiPort);
                    if (clone != null)
                    {
                        clone.SceneId = scene.Id;
                        dataService.Data.GpiPorts.Add(clone);
                    }
                    else
                    {
                        command.AddError($"Can't add gpiPort {gpiPort} to scene {scene} because it won't clone.");
                    }
                }
                else
                {
                    command.AddError($"Can't add gpiPort {gpiPort} to scene {scene} because the gpiPort isn't a member.");
                }
            }
            else if (item is UserGroup group && !group.GpiPorts.Contains(gpiPortId))
            {
                // Appended only when absent, so repeating the same adopt leaves one entry.
                group.GpiPorts.Add(gpiPortId);
            }
        }
    }
    /// <summary>
    /// GPO counterpart of AdoptGpiPortWithoutScene, working on GpoPorts and zone members tagged
    /// GpoPort.
    /// </summary>
    public void AdoptGpoPortWithoutScene<T>(T item, ApiCommand command) where T : IDataObject
    {
        var gpoPortId = command.GetParameter<string>("GpoPort");
        if (!string.IsNullOrEmpty(gpoPortId))
        {
            if (item is Zone zone)
            {
                zone.Members ??= new List<ZoneMember>();
                if (zone.Members.FirstOrDefault(x => x.CommandString == CommandStrings.GpoPort && x.MemberId == gpoPortId) == null)
                {
                    zone.Members.Add(new ZoneMember() { CommandString = CommandStrings.GpoPort, MemberId = gpoPortId });
                }
            }
            else if (item is Scene scene)
            {
                var gpoPort = dataService.Data.GpoPorts.GetGpoPort(gpoPortId, null);
                if (gpoPort != null)
                {
                    var clone = DeepCopyByJsonSerializer.DeepCopyByJson(gpoPort);
                    if (clone != null)
                    {
                        clone.SceneId = scene.Id;
                        dataService.Data.GpoPorts.Add(clone);
                    }
                    else
                    {
                        command.AddError($"Can't add gpoPort {gpoPort} to scene {scene} because it won't clone.");
                    }
                }
                else
                {
                    command.AddError($"Can't add gpoPort {gpoPort} to scene {scene} because the gpoPort isn't a member.");
                }
            }
            else if (item is UserGroup group && !group.GpoPorts.Contains(gpoPortId))
            {
                group.GpoPorts.Add(gpoPortId);
            }
        }
    }
    /// <summary>
    /// Expansion panels are adopted only into zones; for any other item type the command is ignored
    /// here.
    /// </summary>
    public void AdoptExpansionPanelWithoutScene<T>(T item, ApiCommand command) where T : IDataObject
    {
        var expansionPanelId = command.GetParameter<string>("ExpansionPanel");
        if (!string.IsNullOrEmpty(expansionPanelId))
        {
            if (item is Zone zone)
            {
                zone.Members ??= new List<ZoneMember>();
                if (zone.Members.FirstOrDefault(x => x.CommandString == CommandStrings.ExpansionPanel && x.MemberId == expansionPanelId) == null)
                {
                    zone.Members.Add(new ZoneMember() { CommandString = CommandStrings.ExpansionPanel, MemberId = expansionPanelId });
                }
            }
        }
    }



    /// <summary>
    /// For a Scene, the global group is cloned into Groups with the scene's id; for a UserGroup,
    /// the id goes into its Groups list.
    /// </summary>
    public void AdoptGroupWithoutScene<T>(T item, ApiCommand command) where T : IDataObject
    {
        var groupId = command.GetParameter<string>("Group");
        if (!string.IsNullOrEmpty(groupId))
        {
            if (item is Zone zone)
            {
                zone.Members ??= new List<ZoneMember>();
                if (zone.Members.FirstOrDefault(x => x.CommandString == CommandStrings.Group && x.MemberId == groupId) == null)
                {
                    zone.Members.Add(new ZoneMember() { CommandString = CommandStrings.Group, MemberId = groupId });
                }
            }
            else if (item is Scene scene)
            {
                var group = dataService.Data.Groups.GetGroup(groupId, null);
                if (group != null)
                {
                    var clone = DeepCopyByJsonSerializer.DeepCopyByJson(group);
                    if (clone != null)
                    {
                        clone.SceneId = scene.Id;
                        dataService.Data.Groups.Add(clone);
                    }
                    else
                    {
                        command.AddError($"Can't add group {group} to scene {scene} because it won't clone.");
                    }
                }
                else
                {
                    command.AddError($"Can't add group {group} to scene {scene} because the group isn't a member.");
                }
            }
            else if (item is UserGroup usergroups)
            {
                usergroups.Groups ??= new List<string>();
                if (usergroups.Groups.FirstOrDefault(x => x == groupId) == null)
                {
                    usergroups.Groups.Add(groupId);
                }
            }
        }
    }

    /// <summary>
    /// Same pattern for party lines; a UserGroup stores the id in its Partylines list.
    /// </summary>
    public void AdoptPartyLineWithoutScene<T>(T item, ApiCommand command) where T : IDataObject
    {
        var partyLineId = command.GetParameter<string>("PartyLine");
        if (!string.IsNullOrEmpty(partyLineId))
        {
            if (item is Zone zone)
            {
                zone.Members ??= new List<ZoneMember>();
                if (zone.Members.FirstOrDefault(x => x.CommandString == CommandStrings.PartyLine && x.MemberId == partyLineId) == null)
                {
                    zone.Members.Add(new ZoneMember() { CommandString = CommandStrings.PartyLine, MemberId = partyLineId });
                }
            }
            else if (item is Scene scene)
            {
                var PartyLine = dataService.Data.PartyLines.GetPartyLine(partyLineId, null);
                if (PartyLine != null)
                {
                    var clone = DeepCopyByJsonSerializer.DeepCopyByJson(PartyLine);
                    if (clone != null)
                    {
                        clone.SceneId = scene.Id;
                        dataService.Data.PartyLines.Add(clone);
                    }
                    else
                    {
                        command.AddError($"Can't add partyLine {PartyLine} to scene {scene} because it won't clone.");
                    }
                }
                else
                {
                    command.AddError($"Can't add partyLine {PartyLine} to scene {scene} because the partyLine isn't a member.");
                }
            }
            else if (item is UserGroup partyline)
            {
                partyline.Partylines ??= new List<string>();
                if (partyline.Partylines.FirstOrDefault(x => x == partyLineId) == null)
                {
                    partyline.Partylines.Add(partyLineId);
                }
            }
        }
    }

    /// <summary>
    /// Same pattern for IFBs. In the UserGroup branch the variable is named ifb but holds the user
    /// group.
    /// </summary>
    public void AdoptIfbWithoutScene<T>(T item, ApiCommand command) where T : IDataObject
    {
        var ifbId = command.GetParameter<string>("Ifb");
        if (!string.IsNullOrEmpty(ifbId))
        {
            if (item is Zone zone)
            {
                zone.Members ??= new List<ZoneMember>();
                if (zone.Members.FirstOrDefault(x => x.CommandString == CommandStrings.Ifb && x.MemberId == ifbId) == null)
                {
                    zone.Members.Add(new ZoneMember() { CommandString = CommandStrings.Ifb, MemberId = ifbId });
                }
            }
            else if (item is Scene scene)
            {
                var ifb = dataService.Data.Ifbs.GetIfb(ifbId, null);
                if (ifb != null)
                {
                    var clone = DeepCopyByJsonSerializer.DeepCopyByJson(ifb);
                    if (clone != null)
                    {
                        clone.SceneId = scene.Id;
                        dataService.Data.Ifbs.Add(clone);
                    }
                    else
                    {
                        command.AddError($"Can't add ifb {ifb} to scene {scene} because it won't clone.");
                    }
                }
                else
                {
                    command.AddError($"Can't add ifb {ifb} to scene {scene} because the ifb isn't a member.");
                }
            }
            else if (item is UserGroup ifb)
            {
                ifb.Ifbs ??= new List<string>();
                if (ifb.Ifbs.FirstOrDefault(x => x == ifbId) == null)
                {
                    ifb.Ifbs.Add(ifbId);
                }
            }
        }
    }

    /// <summary>
    /// Same pattern for virtual ports; a UserGroup stores the id in its VirtualPorts list.
    /// </summary>
    public void AdoptVirtualPortWithoutScene<T>(T item, ApiCommand command) where T : IDataObject
    {
        var virtualPortId = command.GetParameter<string>("VirtualPort");
        if (!string.IsNullOrEmpty(virtualPortId))
        {
            if (item is Zone zone)
            {
                zone.Members ??= new List<ZoneMember>();
                if (zone.Members.FirstOrDefault(x => x.CommandString == CommandStrings.VirtualPort && x.MemberId == virtualPortId) == null)
                {
                    zone.Members.Add(new ZoneMember() { CommandString = CommandStrings.VirtualPort, MemberId = virtualPortId });
                }
            }
            else if (item is Scene scene)
            {
                var virtualPort = dataService.Data.VirtualPorts.GetVirtualPort(virtualPortId, null);
                if (virtualPort != null)
                {
                    var clone = DeepCopyByJsonSerializer.DeepCopyByJson(virtualPort);
                    if (clone != null)
                    {
                        clone.SceneId = scene.Id;
                        dataService.Data.VirtualPorts.Add(clone);
                    }
                    else
                    {
                        command.AddError($"Can't add virtualPort {virtualPort} to scene {scene} because it won't clone.");
                    }
                }
                else
                {
                    command.AddError($"Can't add virtualPort {virtualPort} to scene {scene} because the virtualPort isn't a member.");
                }
            }
            else if (item is UserGroup virtualPort)
            {
                virtualPort.VirtualPorts ??= new List<string>();
                if (virtualPort.VirtualPorts.FirstOrDefault(x => x == virtualPortId) == null)
                {
                    virtualPort.VirtualPorts.Add(virtualPortId);
                }
            }
        }
    }

    /// <summary>
    /// List-based items (Group, PartyLine, Ifb) append the destination id once. A VirtualPort holds
    /// a single destination, so it is overwritten. Zones, Scenes and UserGroups follow the same
    /// patterns as the other Adopt*WithoutScene methods.
    /// </summary>
    public void AdoptDestinationWithoutScene<T>(T item, ApiCommand command) where T : IDataObject
    {
        // group, partyline, ifb, virtualport, zone, scene, usergroup
        var destinationId = command.GetParameter<string>("Destination");
        if (!string.IsNullOrEmpty(destinationId))
        {
            if (item is Group group)
            {
                group.Destinations ??= new List<string>();
                if (!group.Destinations.Contains(destinationId))
                {
                    group.Destinations.Add(destinationId);
                }
            }
            else if (item is PartyLine partyLine)
            {
                partyLine.Destinations ??= new List<string>();
                if (!partyLine.Destinations.Contains(destinationId))
                {
                    partyLine.Destinations.Add(destinationId);
                }
            }
            else if (item is Ifb ifb)
            {
                ifb.Destinations ??= new List<string>();
                if (!ifb.Destinations.Contains(destinationId))
                {
                    ifb.Destinations.Add(destinationId);
                }
            }
            else if (item is VirtualPort virtualPort)
            {
                // Replaces whatever destination was set before; adopting "D2" after "D1" leaves
                // only "D2".
                virtualPort.Destination = destinationId;
            }
            else if (item is Zone zone)
            {
                zone.Members ??= new List<ZoneMember>();
                if (zone.Members.FirstOrDefault(x => x.CommandString == CommandStrings.Destination && x.MemberId == destinationId) == null)
                {
                    zone.Members.Add(new ZoneMember() { CommandString = CommandStrings.Destination, MemberId = destinationId });
                }
            }
            else if (item is Scene scene)
            {
                var destination = dataService.Data.Destinations.GetDestination(destinationId, null);
                if (destination != null)
                {
                    var clone = DeepCopyByJsonSerializer.DeepCopyByJson(destination);
                    if (clone != null)
                    {
                        clone.SceneId = scene.Id;
                        dataService.Data.Destinations.Add(clone);
                    }
                    else
                    {
                        command.AddError($"Can't add destination {destination} to scene {scene} because it won't clone.");
                    }
                }
                else
                {
                    command.AddError($"Can't add destination {destination} to scene {scene} because the destination isn't a member.");
                }
            }
            else if (item is UserGroup usergroup && !usergroup.Destinations.Contains(destinationId))
            {
                usergroup.Destinations.Add(destinationId);
            }
        }

    }

    /// <summary>
    /// Same as AdoptDestinationWithoutScene, but for sources, and with no Ifb branch.
    /// </summary>
    public void AdoptSourceWithoutScene<T>(T item, ApiCommand command) where T : IDataObject
    {
        // group, partyline, virtualport, zone, scene, usergroup
        var sourceId = command.GetParameter<string>("Source");
        if (!string.IsNullOrEmpty(sourceId))
        {
            if (item is Group group)
            {
                group.Sources ??= new List<string>();
                if (!group.Sources.Contains(sourceId))
                {
                    group.Sources.Add(sourceId);
                }
            }
            else if (item is PartyLine partyline)
            {
                partyline.Sources ??= new List<string>();
                if (!partyline.Sources.Contains(sourceId))
                {
                    partyline.Sources.Add(sourceId);
                }
            }
            else if (item is VirtualPort virtualPort)
            {
                // Single-valued, so a new source replaces the old one.
                virtualPort.Source = sourceId;
            }
            else if (item is Zone zone)
            {
                zone.Members ??= new List<ZoneMember>();
                if (zone.Members.FirstOrDefault(x => x.CommandString == CommandStrings.Source && x.MemberId == sourceId) == null)
                {
                    zone.Members.Add(new ZoneMember() { CommandString = CommandStrings.Source, MemberId = sourceId });
                }
            }
            else if (item is Scene scene)
            {
                var source = dataService.Data.Sources.GetSource(sourceId, null);
                if (source != null)
                {
                    var clone = DeepCopyByJsonSerializer.DeepCopyByJson(source);
                    if (clone != null)
                    {
                        clone.SceneId = scene.Id;
                        dataService.Data.Sources.Add(clone);
                    }
                    else
                    {
                        command.AddError($"Can't add source {source} to scene {scene} because it won't clone.");
                    }
                }
                else
                {
                    command.AddError($"Can't add source {source} to scene {scene} because the source isn't a member.");
                }
            }
            else if (item is UserGroup usergroup && !usergroup.Sources.Contains(sourceId))
            {
                usergroup.Sources.Add(sourceId);
            }
        }

    }

    /// <summary>
    /// Mirror of AdoptWithoutScene: finds the item by Id alone and undoes membership for each
    /// parameter present, in the same order, raising a global change for zone commands.
    /// </summary>
    public void ReleaseWithoutScene<T>(ApiCommand command, IList<T> collection) where T : IDataObject
    {
        if (!string.IsNullOrEmpty(command.Id))
        {
            var release = collection.FirstOrDefault(x => x.Id == command.Id);
            if (release != null)
            {
                if (command.ContainsParameter("Source", true))
                {
                    ReleaseSourceWithoutScene(release, command);
                }
                if (command.ContainsParameter("Destination", true))
                {
                    ReleaseDestinationWithoutScene(release, command);
                }
                if (command.ContainsParameter("Intercom", true))
                {
                    ReleaseIntercomWithoutScene(release, command);
                }
                if (command.ContainsParameter("ExpansionPanel", true))
                {
                    ReleaseExpansionPanelWithoutScene(release, command);
                }
                if (command.ContainsParameter("Group", true))
                {
                    ReleaseGroupWithoutScene(release, command);
                }
                if (command.ContainsParameter("Ifb", true))
                {
                    ReleaseIfbWithoutScene(release, command);
                }
                if (command.ContainsParameter("PartyLine", true))
                {
                    ReleasePartyLineWithoutScene(release, command);
                }
                if (command.ContainsParameter("VirtualPort", true))
                {
                    ReleaseVirtualPortWithoutScene(release, command);
                }
                if (command.ContainsParameter("Node", true))
                {
                    ReleaseNodeWithoutScene(release, command);
                }
                if (command.ContainsParameter("GpiPort", true))
                {
                    ReleaseGpiPortWithoutScene(release, command);
                }
                if (command.ContainsParameter("GpoPort", true))
                {
                    ReleaseGpoPortWithoutScene(release, command);
                }
                if (command.ContainsParameter("Zone", true))
                {
                    ReleaseZoneWithoutScene(release, command);
                }
                if (command.ContainsParameter("Scene", true))
                {
                    ReleaseSceneWithoutScene(release, command);
                }
                if (command.ContainsParameter("User", true))
                {
                    ReleaseUserWithoutScene(release, command);
                }
                if (command.CommandString == CommandStrings.Zone)
                {
                    dataService.ProcessGlobalStateChange();
                }
            }
        }
    }

    /// <summary>
    /// Removes the user id from a UserGroup's Users; an absent id changes nothing.
    /// </summary>
    public void ReleaseUserWithoutScene<T>(T item, ApiCommand command) where T : IDataObject
    {
        var userId = command.GetParameter<string>("User");
        if (!string.IsNullOrEmpty(userId))
        {
            if (item is UserGroup group)
            {
                group.Users ??= new List<string>();
                var found = group.Users.FirstOrDefault(x => x == userId);
                if (found != null)
                {
                    group.Users.Remove(found);
                }
            }
        }
    }

    /// <summary>
    /// Removes the scene id from a UserGroup, or the matching Scene-tagged member from a Zone.
    /// Nothing happens if it is absent.
    /// </summary>
    public void ReleaseSceneWithoutScene<T>(T item, ApiCommand command) where T : IDataObject
    {
        var sceneId = command.GetParameter<string>("Scene");
        if (!string.IsNullOrEmpty(sceneId))
        {
            if (item is UserGroup group)
            {
                group.Scenes ??= new List<string>();
                if (group.Scenes.FirstOrDefault(x => x == sceneId) != null)
                {
                    group.Scenes.Remove(sceneId);
                }
            }
            else if (item is Zone zone)
            {
                zone.Members ??= new List<ZoneMember>();
                var found = zone.Members.FirstOrDefault(x => x.CommandString == CommandStrings.Scene && x.MemberId == sceneId);
                if (found != null)
                {
                    zone.Members.Remove(found);
                }
            }
        }
    }

    /// <summary>
    /// Removes a nested Zone member from a Zone, or the zone id from a UserGroup's Zones.
    /// </summary>
    public void ReleaseZoneWithoutScene<T>(T item, ApiCommand command) where T : IDataObject
    {
        var zoneId = command.GetParameter<string>("Zone");
        if (!string.IsNullOrEmpty(zoneId))
        {
            if (item is Zone zone)
            {
                zone.Members ??= new List<ZoneMember>();
                var found = zone.Members.FirstOrDefault(x => x.CommandString == CommandStrings.Zone && x.MemberId == zoneId);
                if (found != null)
                {
                    zone.Members.Remove(found);
                }
            }
            else if (item is UserGroup group)
            {
                group.Zones ??= new List<string>();
                if (group.Zones.FirstOrDefault(x => x == zoneId) != null)
                {
                    group.Zones.Remove(zoneId);
                }
            }
        }
    }

    /// <summary>
    /// Removes the destination reference from whichever kind of item is named. A VirtualPort's
    /// single destination is set to null. For a Scene, the scene-local copy is deleted from the
    /// shared Destinations collection.
    /// </summary>
    public void ReleaseDestinationWithoutScene<T>(T item, ApiCommand command) where T : IDataObject
    {
        var destinationId = command.GetParameter<string>("Destination");
        if (!string.IsNullOrEmpty(destinationId))
        {
            if (item is Group group)
            {
                group.Destinations ??= new List<string>();
                // List.Remove returns false when the id is not present, so releasing a non-member
                // is a quiet no-op for lists.
                group.Destinations.Remove(destinationId);
            }
            else if (item is PartyLine partyline)
            {
                partyline.Destinations ??= new List<string>();
                partyline.Destinations.Remove(destinationId);
            }
            else if (item is Ifb ifb)
            {
                ifb.Destinations ??= new List<string>();
                ifb.Destinations.Remove(destinationId);
            }
            else if (item is VirtualPort virtualPort)
            {
                virtualPort.Destination = null;
            }
            else if (item is Zone zone)
            {
                zone.Members ??= new List<ZoneMember>();
                var found = zone.Members.FirstOrDefault(x => x.CommandString == CommandStrings.Destination && x.MemberId == destinationId);
                if (found != null)
                {
                    zone.Members.Remove(found);
                }
            }
            else if (item is Scene scene)
            {
                // Looked up with scene.Id, so only this scene's local copy is removed; the global
                // destination and other scenes' copies stay.
                var destination = dataService.Data.Destinations.GetDestination(destinationId, scene.Id);
                if (destination != null)
                {
                    dataService.Data.Destinations.Remove(destination);
                }
                else
                {
                    command.AddError($"Can't remove destination {destinationId} from scene {scene} because the destination isn't a member.");
                }
            }
            else if (item is UserGroup usergroup)
            {
                usergroup.Destinations.Remove(destinationId);
            }
        }
    }

    /// <summary>
    /// Source counterpart of ReleaseDestinationWithoutScene; a VirtualPort's source is cleared to
    /// null.
    /// </summary>
    public void ReleaseSourceWithoutScene<T>(T item, ApiCommand command) where T : IDataObject
    {
        var sourceId = command.GetParameter<string>("Source");
        if (!string.IsNullOrEmpty(sourceId))
        {
            // group, partyline, virtualport, zone, scene, usergroup
            if (item is Group group)
            {
                group.Sources ??= new List<string>();
                group.Sources.Remove(sourceId);
            }
            else if (item is PartyLine partyline)
            {
                partyline.Sources ??= new List<string>();
                partyline.Sources.Remove(sourceId);
            }
            else if (item is VirtualPort virtualPort)
            {
                virtualPort.Source = null;
            }
            else if (item is Zone zone)
            {
                zone.Members ??= new List<ZoneMember>();
                var found = zone.Members.FirstOrDefault(x => x.CommandString == CommandStrings.Source && x.MemberId == sourceId);
                if (found != null)
                {
                    zone.Members.Remove(found);
                }
            }
            else if (item is Scene scene)
            {
                // Looked up with the scene's id, so only that scene's local copy of the source is
                // deleted.
                var source = dataService.Data.Sources.GetSource(sourceId, scene.Id);
                if (source != null)
                {
                    dataService.Data.Sources.Remove(source);
                }
                else
                {
                    command.AddError($"Can't remove source {sourceId} from scene {scene} because the source isn't a member.");
                }
            }
            else if (item is UserGroup usergroup)
            {
                usergroup.Sources.Remove(sourceId);
            }
        }
    }


    /// <summary>
    /// Unlike the other zone branches, a zone release of an intercom that is not a member adds an
    /// error to the command.
    /// </summary>
    public void ReleaseIntercomWithoutScene<T>(T item, ApiCommand command) where T : IDataObject
    {
        var intercomId = command.GetParameter<string>("Intercom");
        if (!string.IsNullOrEmpty(intercomId))
        {
            if (item is Zone zone)
            {
                zone.Members ??= new List<ZoneMember>();
                var found = zone.Members.FirstOrDefault(x => x.CommandString == CommandStrings.Intercom && x.MemberId == intercomId);
                if (found != null)
                {
                    zone.Members.Remove(found);
                }
                else
                {
                    command.AddError($"Can't remove intercom {intercomId} from zone {zone.Id} because the intercom isn't a member.");
                }
            }
            else if (item is Scene scene)
            {
                var intercom = dataService.Data.Intercoms.GetIntercom(intercomId, scene.Id);
                if (intercom != null)
                {
                    dataService.Data.Intercoms.Remove(intercom);
                }
                else
                {
                    command.AddError($"Can't remove intercom {intercomId} from scene {scene} because the intercom isn't a member.");
                }
            }
            else if (item is UserGroup usergroup)
            {
                usergroup.Intercoms.Remove(intercomId);
            }
        }
    }

    /// <summary>
    /// Nodes are released from zones or user groups only.
    /// </summary>
    public void ReleaseNodeWithoutScene<T>(T item, ApiCommand command) where T : IDataObject
    {
        var nodeId = command.GetParameter<string>("Node");
        if (!string.IsNullOrEmpty(nodeId))
        {
            if (item is Zone zone)
            {
                zone.Members ??= new List<ZoneMember>();
                var found = zone.Members.FirstOrDefault(x => x.CommandString == CommandStrings.Node && x.MemberId == nodeId);
                if (found != null)
                {
                    zone.Members.Remove(found);
                }
            }
            else if (item is UserGroup group)
            {
                group.Nodes.Remove(nodeId);
            }
        }
    }

    /// <summary>
    /// For a Scene, the scene-local GPI port copy is removed from GpiPorts. Its pins in
    /// dataService.GpiPins are not touched here.
    /// </summary>
    public void ReleaseGpiPortWithoutScene<T>(T item, ApiCommand command) where T : IDataObject
    {
        var gpiPortId = command.GetParameter<string>("GpiPort");
        if (!string.IsNullOrEmpty(gpiPortId))
        {
            // UserGroup, Scene, Zone
            if (item is Zone zone)
            {
                zone.Members ??= new List<ZoneMember>();
                var found = zone.Members.FirstOrDefault(x => x.CommandString == CommandStrings.GpiPort && x.MemberId == gpiPortId);
                if (found != null)
                {
                    zone.Members.Remove(found);
                }
            }
            else if (item is Scene scene)
            {
                var gpiPort = dataService.Data.GpiPorts.GetGpiPort(gpiPortId, scene.Id);
                if (gpiPort != null)
                {
                    dataService.Data.GpiPorts.Remove(gpiPort);
                }
                else
                {
                    command.AddError($"Can't remove gpi port {gpiPortId} from scene {scene} because the gpi port isn't a member.");
                }
            }
            else if (item is UserGroup usergroup)
            {
                usergroup.GpiPorts.Remove(gpiPortId);
            }
        }
    }

    /// <summary>
    /// GPO counterpart of ReleaseGpiPortWithoutScene.
    /// </summary>
    public void ReleaseGpoPortWithoutScene<T>(T item, ApiCommand command) where T : IDataObject
    {
        var gpoPortId = command.GetParameter<string>("GpoPort");
        if (!string.IsNullOrEmpty(gpoPortId))
        {
            if (item is Zone zone)
            {
                zone.Members ??= new List<ZoneMember>();
                var found = zone.Members.FirstOrDefault(x => x.CommandString == CommandStrings.GpoPort && x.MemberId == gpoPortId);
                if (found != null)
                {
                    zone.Members.Remove(found);
                }
            }
            else if (item is Scene scene)
            {
                var gpoPort = dataService.Data.GpoPorts.GetGpoPort(gpoPortId, scene.Id);
                if (gpoPort != null)
                {
                    dataService.Data.GpoPorts.Remove(gpoPort);
                }
                else
                {
                    command.AddError($"Can't remove gpo port {gpoPortId} from scene {scene} because the gpo port isn't a member.");
                }
            }
            else if (item is UserGroup usergroup)
            {
                usergroup.GpoPorts.Remove(gpoPortId);
            }
        }
    }

    /// <summary>
    /// Only zones hold expansion panel members in this path.
    /// </summary>
    public void ReleaseExpansionPanelWithoutScene<T>(T item, ApiCommand command) where T : IDataObject
    {
        var expansionPanelId = command.GetParameter<string>("ExpansionPanel");
        if (!string.IsNullOrEmpty(expansionPanelId))
        {
            if (item is Zone zone)
            {
                zone.Members ??= new List<ZoneMember>();
                var found = zone.Members.FirstOrDefault(x => x.CommandString == CommandStrings.ExpansionPanel && x.MemberId == expansionPanelId);
                if (found != null)
                {
                    zone.Members.Remove(found);
                }
            }
        }
    }



    /// <summary>
    /// Removes the group from a zone, the scene-local copy from Groups, or the id from a UserGroup.
    /// </summary>
    public void ReleaseGroupWithoutScene<T>(T item, ApiCommand command) where T : IDataObject
    {
        var groupId = command.GetParameter<string>("Group");
        if (!string.IsNullOrEmpty(groupId))
        {
            if (item is Zone zone)
            {
                zone.Members ??= new List<ZoneMember>();
                var found = zone.Members.FirstOrDefault(x => x.CommandString == CommandStrings.Group && x.MemberId == groupId);
                if (found != null)
                {
                    zone.Members.Remove(found);
                }
            }
            else if (item is Scene scene)
            {
                var group = dataService.Data.Groups.GetGroup(groupId, scene.Id);
                if (group != null)
                {
                    dataService.Data.Groups.Remove(group);
                }
                else
                {
                    command.AddError($"Can't remove group {groupId} from scene {scene} because the group isn't a member.");
                }
            }
            else if (item is UserGroup usergroups)
            {
                usergroups.Groups.Remove(groupId);
            }
        }
    }

    /// <summary>
    /// Same pattern for party lines; a UserGroup keeps the ids in Partylines.
    /// </summary>
    public void ReleasePartyLineWithoutScene<T>(T item, ApiCommand command) where T : IDataObject
    {
        var partyLineId = command.GetParameter<string>("PartyLine");
        if (!string.IsNullOrEmpty(partyLineId))
        {
            if (item is Zone zone)
            {
                zone.Members ??= new List<ZoneMember>();
                var found = zone.Members.FirstOrDefault(x => x.CommandString == CommandStrings.PartyLine && x.MemberId == partyLineId);
                if (found != null)
                {
                    zone.Members.Remove(found);
                }
            }
            else if (item is Scene scene)
            {
                var PartyLine = dataService.Data.PartyLines.GetPartyLine(partyLineId, scene.Id);
                if (PartyLine != null)
                {
                    dataService.Data.PartyLines.Remove(PartyLine);
                }
                else
                {
                    command.AddError($"Can't remove partyLine {partyLineId} from scene {scene} because the partyLine isn't a member.");
                }
            }
            else if (item is UserGroup partyline)
            {
                partyline.Partylines.Remove(partyLineId);

            }
        }
    }

    /// <summary>
    /// Same pattern for IFBs. In the UserGroup branch the variable named ifb holds the user group.
    /// </summary>
    public void ReleaseIfbWithoutScene<T>(T item, ApiCommand command) where T : IDataObject
    {
        var ifbId = command.GetParameter<string>("Ifb");
        if (!string.IsNullOrEmpty(ifbId))
        {
            if (item is Zone zone)
            {
                zone.Members ??= new List<ZoneMember>();
                var found = zone.Members.FirstOrDefault(x => x.CommandString == CommandStrings.Ifb && x.MemberId == ifbId);
                if (found != null)
                {
                    zone.Members.Remove(found);
                }
            }
            else if (item is Scene scene)
            {
                var ifb = dataService.Data.Ifbs.GetIfb(ifbId, scene.Id);
                if (ifb != null)
                {
                    dataService.Data.Ifbs.Remove(ifb);
                }
                else
                {
                    command.AddError($"Can't remove ifb {ifbId} from scene {scene} because the ifb isn't a member.");
                }
            }
            else if (item is UserGroup ifb)
            {
                ifb.Ifbs.Remove(ifbId);
            }
        }
    }

    /// <summary>
    /// Same pattern for virtual ports. The UserGroup branch's variable is named usegroup.
    /// </summary>
    public void ReleaseVirtualPortWithoutScene<T>(T item, ApiCommand command) where T : IDataObject
    {
        var virtualPortId = command.GetParameter<string>("VirtualPort");
        if (!string.IsNullOrEmpty(virtualPortId))
        {
            // UserGroup, Scene, Zone
            if (item is Zone zone)
            {
                zone.Members ??= new List<ZoneMember>();
                var found = zone.Members.FirstOrDefault(x => x.CommandString == CommandStrings.VirtualPort && x.MemberId == virtualPortId);
                if (found != null)
                {
                    zone.Members.Remove(found);
                }
            }
            else if (item is Scene scene)
            {
                var virtualPort = dataService.Data.VirtualPorts.GetVirtualPort(virtualPortId, scene.Id);
                if (virtualPort != null)
                {
                    dataService.Data.VirtualPorts.Remove(virtualPort);
                }
                else
                {
                    command.AddError($"Can't remove virtualPort {virtualPortId} from scene {scene} because the virtualPort isn't a member.");
                }
            }
            else if (item is UserGroup usegroup)
            {
                usegroup.VirtualPorts.Remove(virtualPortId);
            }
        }
    }


    /// <summary>
    /// Dispatcher for scene-member collections. The constraint lets helpers read SceneId and match
    /// an item by Id and scene together, so a global item and its scene-local copies are told
    /// apart. ProcessStateChange runs after every command, whatever the operator.
    /// </summary>
    private void HandleOperator<T>(ApiCommand command, IList<T> collection) where T : IDataObject, ISceneMember
    {
        switch (command.CommandOperator)
        {
            case CommandOperators.Add:
            case CommandOperators.AddUpdate:
                Add(command, collection);
                break;
            case CommandOperators.Remove:
                Remove(command, collection);
                break;
            case CommandOperators.Adopt:
                Adopt(command, collection);
                break;
            case CommandOperators.Release:
                Release(command, collection);
                break;
            case CommandOperators.Update:
                // Update is static and takes DataService as an argument instead of reading the
                // field.
                Update(command, collection, this.dataService);
                break;
        }
        dataService.ProcessStateChange(command);

    }

    /// <summary>
    /// Same replace-then-append as AddWithoutScene, without the null check or the renderer
    /// handling. GPIO pins are created only when no item with the same key was replaced.
    /// </summary>
    public void Add<T>(ApiCommand command, IList<T> collection) where T : IDataObject
    {
        T item = Activator.CreateInstance<T>();
        item.From(command);
        var exists = RemoveExisting(collection, item);
        if (!exists)
        {
            if (item is GpiPort gpiPort)
            {
                dataService.AddGpiPins(gpiPort);
            }
            if (item is GpoPort gpoPort)
            {
                dataService.AddGpoPins(gpoPort);
            }
        }
        // The item is appended after pin creation, so AddGpiPins runs before the port is in the
        // collection.
        collection.Add(item);
    }

    /// <summary>
    /// Uses the same matching rule as RemoveExisting but only reports whether a match exists; it
    /// removes nothing.
    /// </summary>
    private static bool CheckExists<T>(IList<T> collection, T item) where T : IDataObject
    {
        return collection.Any(x =>
        {
            if (x.Id == item.Id)
            {
                if (x is ISceneMember)
                {
                    // Only match scene members if they are members of the same sceneId
                    var y = x as ISceneMember;
                    var z = item as ISceneMember;
                    if (y != null && z != null)
                    {
                        return y.SceneId == z.SceneId;
                    }
                    return false;
                }
                else
                {
                    return true;
                }
            }
            return false;
        });
    }

    /// <summary>
    /// Finds the first item with the same Id. For scene members it also requires equal SceneId, so
    /// a global change does not replace local copies. Example: Sources holds S1 with SceneId null
    /// and S1 with SceneId "A". An incoming S1 for "A" removes only the second one; an incoming
    /// global S1 removes only the first.
    /// </summary>
    private static bool RemoveExisting<T>(IList<T> collection, T item) where T : IDataObject
    {
        // Use FirstOrDefault instead of Find, because the id could be a global and can be in multiple Scenes 
        var found = collection.FirstOrDefault(x =>
        {
            if (x.Id == item.Id)
            {
                if (x is ISceneMember)
                {
                    // Only remove scene members if they are members of the same sceneId (Prevent Local Copies from being removed when a global changes)
                    var y = x as ISceneMember;
                    var z = item as ISceneMember;
                    if (y != null && z != null)
                    {
                        return y.SceneId == z.SceneId;
                    }
                    // A scene member is matched only when both objects expose ISceneMember; if the
                    // incoming item does not, nothing is removed.
                    return false;
                }
                else
                {
                    return true;
                }
            }
            return false;
        });
        if (found != null)
        {
            // Returns whether the list actually removed the item; callers use this to tell a
            // replacement from a first add.
            return collection.Remove(found);
        }
        return false;
    }

    /// <summary>
    /// Removes only the item whose Id and scene id both match, then drops its pins. When SCENEID
    /// gives null, only items whose SceneId is also null match, that is, the global entry.
    /// </summary>
    public void Remove<T>(ApiCommand command, IList<T> collection) where T : IDataObject, ISceneMember
    {
        var id = command.Id;
        var sceneId = command.GetParameter<string>("SCENEID");
        if (!string.IsNullOrEmpty(id))
        {
            var found = collection.FirstOrDefault(x => ((IDataObject)x).Id == command.Id && x.SceneId == sceneId);
            if (found != null)
            {
                collection.Remove(found);
                // Each pin helper checks the command type itself, so calling both is harmless for
                // non-port collections.
                RemoveGpiPins(command, found);
                RemoveGpoPins(command, found);
            }
        }
    }

    /// <summary>
    /// For Intercom, Node and ExpansionPanel, the stored IsOnline is compared with the incoming
    /// value before From overwrites it. A difference raises a global state change. Example: stored
    /// true and incoming false means the online state flipped, and ProcessGlobalStateChange runs
    /// once. After that, the item is refreshed from the command.
    /// </summary>
    public static void Update<T>(ApiCommand command, IList<T> collection, DataService dataService) where T : IDataObject, ISceneMember
    {
        var id = command.Id;
        var sceneId = command.GetParameter<string>("SCENEID");
        if (!string.IsNullOrEmpty(id))
        {
            // Matched on both Id and SCENEID, so an update to a global item leaves scene-local
            // copies as they are.
            var found = collection.FirstOrDefault(x => ((IDataObject)x).Id == command.Id && x.SceneId == sceneId);
            if (found is Intercom intercom)
            {
                if (intercom.IsOnline != command.GetParameter<bool>("IsOnline"))
                {
                    dataService.ProcessGlobalStateChange();
                }
            }
            else if (found is Node node)
            {
                if (node.IsOnline != command.GetParameter<bool>("IsOnline"))
                {
                    dataService.ProcessGlobalStateChange();
                }

            }
            else if (found is ExpansionPanel expansionPanel)
            {
                if (expansionPanel.IsOnline != command.GetParameter<bool>("IsOnline"))
                {
                    dataService.ProcessGlobalStateChange();
                }
            }
            // A command with no match updates nothing and raises no global change.
            found?.From(command);
        }
    }
    /// <summary>
    /// Scene-aware adopt: finds the item by Id and SCENEID, then applies each membership parameter
    /// present. ProgramSource and ReverseSource are passed to helpers that affect only IFBs.
    /// </summary>
    public void Adopt<T>(ApiCommand command, IList<T> collection) where T : IDataObject, ISceneMember
    {
        var id = command.Id;
        var sceneId = command.GetParameter<string>("SCENEID");
        if (!string.IsNullOrEmpty(id))
        {
            var adoptee = collection.FirstOrDefault(x => ((IDataObject)x).Id == command.Id && x.SceneId == sceneId);
            if (adoptee != null)
            {
                if (command.ContainsParameter("Source", true))
                {
                    AdoptSource(adoptee, command);
                }
                if (command.ContainsParameter("Destination", true))
                {
                    AdoptDestination(adoptee, command);
                }
                if (command.ContainsParameter("Intercom", true))
                {
                    AdoptIntercom(adoptee, command);
                }
                if (command.ContainsParameter("VirtualPort", true))
                {
                    AdoptVirtualPort(adoptee, command);
                }

                if (command.ContainsParameter("ExpansionPanel", true))
                {
                    AdoptExpansionPanel(adoptee, command);
                }
                if (command.ContainsParameter("ProgramSource", true))
                {
                    AdoptProgramSource(adoptee, command);
                }
                if (command.ContainsParameter("ReverseSource", true))
                {
                    AdoptReverseSource(adoptee, command);
                }


            }
        }
    }


    /// <summary>
    /// Sets the IFB's program source only when the parameter is non-empty; items of any other type
    /// are left alone.
    /// </summary>
    public static void AdoptProgramSource<T>(T item, ApiCommand command) where T : IDataObject
    {
        if (item is Ifb ifb)
        {
            string? newProgramSource = command.GetParameter<string>("ProgramSource");
            if (!string.IsNullOrEmpty(newProgramSource))
                ifb.ProgramSource = newProgramSource;
        }
    }

    /// <summary>
    /// ReverseSource counterpart of AdoptProgramSource.
    /// </summary>
    public static void AdoptReverseSource<T>(T item, ApiCommand command) where T : IDataObject
    {
        if (item is Ifb ifb)
        {
            string? newReverseSource = command.GetParameter<string>("ReverseSource");
            if (!string.IsNullOrEmpty(newReverseSource))
                ifb.ReverseSource = newReverseSource;
        }
    }

    /// <summary>
    /// Adds the expansion panel id to an intercom's ExpansionPanels once only; other item types are
    /// ignored.
    /// </summary>
    public static void AdoptExpansionPanel<T>(T item, ApiCommand command) where T : IDataObject
    {
        string? expansionPanelId = command.GetParameter<string>("ExpansionPanel");
        if (!string.IsNullOrEmpty(expansionPanelId) && item is Intercom intercom && !intercom.ExpansionPanels.Contains(expansionPanelId))
        {

            intercom.ExpansionPanels.Add(expansionPanelId);
        }
    }

    /// <summary>
    /// Adds a virtual port id to a Group or PartyLine. The local variable is named expansionPanelId
    /// but holds the VirtualPort parameter.
    /// </summary>
    public void AdoptVirtualPort<T>(T item, ApiCommand command) where T : IDataObject, ISceneMember
    {
        string? expansionPanelId = command.GetParameter<string>("VirtualPort");
        if (!string.IsNullOrEmpty(expansionPanelId))
        {
            if (item is Group group)
            {
                group.VirtualPorts ??= new List<string>();
                if (!group.VirtualPorts.Contains(expansionPanelId))
                {
                    // Inserted at index 0, so the newest member comes first. This differs from the
                    // WithoutScene adopts, which append.
                    group.VirtualPorts.Insert(0, expansionPanelId);
                }
            }
            else if (item is PartyLine partyline)
            {
                partyline.VirtualPorts ??= new List<string>();
                if (!partyline.VirtualPorts.Contains(expansionPanelId))
                {
                    partyline.VirtualPorts.Insert(0, expansionPanelId);
                };
            }
        }
    }

    /// <summary>
    /// Groups and party lines keep a flat list, newest first. An IFB keeps intercoms grouped by
    /// priority.
    /// </summary>
    public void AdoptIntercom<T>(T item, ApiCommand command) where T : IDataObject, ISceneMember
    {
        var intercomId = command.GetParameter<string>("Intercom");
        if (!string.IsNullOrEmpty(intercomId))
        {
            if (item is Group group)
            {
                group.Intercoms ??= new List<string>();
                if (!group.Intercoms.Contains(intercomId))
                {
                    group.Intercoms.Insert(0, intercomId);
                }
            }
            else if (item is PartyLine partyline)
            {
                partyline.Intercoms ??= new List<string>();
                if (!partyline.Intercoms.Contains(intercomId))
                {
                    partyline.Intercoms.Insert(0, intercomId);
                }
            }
            else if (item is Ifb ifb)
            {
                // The priority comes from the PRIORITY parameter and becomes a dictionary key; an
                // empty list is created for a new priority.
                var prio = command.GetParameter<int>("PRIORITY");
                ifb.Intercoms ??= new Dictionary<int, List<string>>();
                if (!ifb.Intercoms.ContainsKey(prio))
                {
                    ifb.Intercoms.Add(prio, new List<string>());
                }

                // The id is inserted at the front of that priority's list if it is not already
                // there. Example: PRIORITY 2 and intercom "I1" with Intercoms[2] = ["I0"] gives
                // ["I1", "I0"]. The same id under another priority is not checked.
                if (ifb.Intercoms.TryGetValue(prio, out var intercoms) && intercoms is not null && !intercoms.Contains(intercomId))
                {
                    ifb.Intercoms[prio].Insert(0, intercomId);
                }

            }
        }
    }

    /// <summary>
    /// Destination ids are put at the front of Group, PartyLine and Ifb lists once only; a
    /// VirtualPort's single destination is replaced.
    /// </summary>
    public void AdoptDestination<T>(T item, ApiCommand command) where T : IDataObject, ISceneMember
    {
        var destinationId = command.GetParameter<string>("Destination");
        if (!string.IsNullOrEmpty(destinationId))
        {
            if (item is Group group)
            {
                group.Destinations ??= new List<string>();
                if (!group.Destinations.Contains(destinationId))
                {
                    group.Destinations.Insert(0, destinationId);
                }
            }
            else if (item is PartyLine partyline)
            {
                partyline.Destinations ??= new List<string>();
                if (!partyline.Destinations.Contains(destinationId))
                {
                    partyline.Destinations.Insert(0, destinationId);
                }
            }
            else if (item is Ifb ifb)
            {
                ifb.Destinations ??= new List<string>();
                if (!ifb.Destinations.Contains(destinationId))
                {
                    ifb.Destinations.Insert(0, destinationId);
                }
            }
            else if (item is VirtualPort virtualPort)
            {
                virtualPort.Destination = destinationId;
            }
        }
    }

    /// <summary>
    /// Source ids are put at the front of Group and PartyLine lists; a VirtualPort's single source
    /// is replaced. An Ifb source is set through AdoptProgramSource or AdoptReverseSource.
    /// </summary>
    public void AdoptSource<T>(T item, ApiCommand command) where T : IDataObject, ISceneMember
    {
        var sourceId = command.GetParameter<string>("Source");
        if (!string.IsNullOrEmpty(sourceId))
        {
            if (item is Group group)
            {
                group.Sources ??= new List<string>();
                if (!group.Sources.Contains(sourceId))
                {
                    group.Sources.Insert(0, sourceId);
                }
            }
            else if (item is PartyLine partyline)
            {
                partyline.Sources ??= new List<string>();
                if (!partyline.Sources.Contains(sourceId))
                {
                    partyline.Sources.Insert(0, sourceId);
                }
            }
            else if (item is VirtualPort virtualPort)
            {
                virtualPort.Source = sourceId;
            }
        }
    }

    /// <summary>
    /// Scene-aware release. The item is matched by Id and the "SceneId" parameter, not "SCENEID" as
    /// in Remove, Update and Adopt. ProgramSource and ReverseSource are checked only when the item
    /// is an Ifb.
    /// </summary>
    public void Release<T>(ApiCommand command, IList<T> collection) where T : IDataObject, ISceneMember
    {
        var id = command.Id;
        var scene = command.GetParameter<string>("SceneId");
        if (!string.IsNullOrEmpty(id))
        {
            var release = collection.FirstOrDefault(x => ((IDataObject)x).Id == command.Id && x.SceneId == scene);
            if (release != null)
            {
                if (command.ContainsParameter("Source", true))
                {
                    ReleaseSource(release, command);
                }
                if (command.ContainsParameter("Destination", true))
                {
                    ReleaseDestination(release, command);
                }
                if (command.ContainsParameter("Intercom", true))
                {
                    ReleaseIntercom(release, command);
                }
                if (command.ContainsParameter("VirtualPort", true))
                {
                    ReleaseVirtualPort(release, command);
                }
                if (command.ContainsParameter("ExpansionPanel", true))
                {
                    ReleaseExpansionPanel(release, command);
                }
                if (release is Ifb)
                {
                    if (command.ContainsParameter("ProgramSource", true))
                    {
                        ReleaseProgramSource(release, command);
                    }
                    if (command.ContainsParameter("ReverseSource", true))
                    {
                        ReleaseReverseSource(release, command);
                    }
                }

            }
        }
    }

    /// <summary>
    /// Clears the IFB's program source whenever the parameter is non-empty, whatever id it names.
    /// </summary>
    public static void ReleaseProgramSource<T>(T item, ApiCommand command) where T : IDataObject
    {
        if (item is Ifb ifb && !string.IsNullOrEmpty(command.GetParameter<string>("ProgramSource")))
        {
            ifb.ProgramSource = null;
        }
    }

    /// <summary>
    /// Same as ReleaseProgramSource, for the reverse source.
    /// </summary>
    public static void ReleaseReverseSource<T>(T item, ApiCommand command) where T : IDataObject
    {
        if (item is Ifb ifb && !string.IsNullOrEmpty(command.GetParameter<string>("ReverseSource")))
        {
            ifb.ReverseSource = null;
        }
    }


    /// <summary>
    /// Removes the expansion panel id from an intercom's ExpansionPanels when present; other types
    /// are ignored.
    /// </summary>
    public static void ReleaseExpansionPanel<T>(T item, ApiCommand command) where T : IDataObject
    {
        string? expansionPanelId = command.GetParameter<string>("ExpansionPanel");
        if (!string.IsNullOrEmpty(expansionPanelId) && item is Intercom intercom && intercom.ExpansionPanels.Contains(expansionPanelId))
        {
            intercom.ExpansionPanels.Remove(expansionPanelId);
        }
    }

    /// <summary>
    /// Removes the destination from Group, PartyLine or Ifb lists; a VirtualPort's single
    /// destination is set to null whatever its current value.
    /// </summary>
    public void ReleaseDestination<T>(T item, ApiCommand command) where T : IDataObject, ISceneMember
    {
        var destinationId = command.GetParameter<string>("Destination");
        if (!string.IsNullOrEmpty(destinationId))
        {
            if (item is Group group)
            {
                group.Destinations ??= new List<string>();
                group.Destinations.Remove(destinationId);
            }
            else if (item is PartyLine partyline)
            {
                partyline.Destinations ??= new List<string>();
                partyline.Destinations.Remove(destinationId);
            }
            else if (item is Ifb ifb)
            {
                ifb.Destinations ??= new List<string>();
                ifb.Destinations.Remove(destinationId);
            }
            else if (item is VirtualPort virtualPort)
            {
                virtualPort.Destination = null;
            }
        }
    }

    /// <summary>
    /// For Group and PartyLine the id leaves the source list. A VirtualPort's source is cleared.
    /// For an Ifb, only a source slot holding this id is cleared.
    /// </summary>
    public void ReleaseSource<T>(T item, ApiCommand command) where T : IDataObject, ISceneMember
    {
        var sourceId = command.GetParameter<string>("Source");
        if (!string.IsNullOrEmpty(sourceId))
        {
            if (item is Group group)
            {
                group.Sources ??= new List<string>();
                group.Sources.Remove(sourceId);
            }
            else if (item is PartyLine partyline)
            {
                partyline.Sources ??= new List<string>();
                partyline.Sources.Remove(sourceId);
            }
            else if (item is VirtualPort virtualPort)
            {
                virtualPort.Source = null;
            }
            else if (item is Ifb ifb)
            {
                // Clears each slot only when it equals the released id. Example: ProgramSource
                // "S1" and ReverseSource "S2", releasing "S1", leaves ProgramSource null and
                // ReverseSource "S2".
                ifb.ProgramSource = ifb.ProgramSource == sourceId ? null : ifb.ProgramSource;
                ifb.ReverseSource = ifb.ReverseSource == sourceId ? null : ifb.ReverseSource;
            }
        }
    }


    /// <summary>
    /// Removes the intercom id from a Group's or PartyLine's list. For an Ifb, it is removed from
    /// the first priority list that contains it.
    /// </summary>
    public void ReleaseIntercom<T>(T item, ApiCommand command) where T : IDataObject, ISceneMember
    {
        var intercomId = command.GetParameter<string>("Intercom");
        if (!string.IsNullOrEmpty(intercomId))
        {
            if (item is Group group)
            {
                group.Intercoms ??= new List<string>();
                group.Intercoms.Remove(intercomId);
            }
            if (item is Ifb ifb)
            {
                // Takes the key of the first priority list containing the id. If no list contains
                // it, FirstOrDefault gives 0, so the removal runs only for a positive key.
                var key = ifb.Intercoms.Where(x => x.Value.Contains(intercomId)).Select(x => x.Key).FirstOrDefault();
                if (key > 0)
                {
                    ifb.Intercoms[key].Remove(intercomId);
                }
            }
            else if (item is PartyLine partyline)
            {
                partyline.Intercoms ??= new List<string>();
                partyline.Intercoms.Remove(intercomId);
            }
        }
    }

    /// <summary>
    /// Removes a virtual port id from a Group's or PartyLine's list; other item types are ignored.
    /// </summary>
    public void ReleaseVirtualPort<T>(T item, ApiCommand command) where T : IDataObject, ISceneMember
    {
        var virtualPortId = command.GetParameter<string>("VirtualPort");
        if (!string.IsNullOrEmpty(virtualPortId))
        {
            if (item is Group group)
            {
                group.VirtualPorts ??= new List<string>();
                group.VirtualPorts.Remove(virtualPortId);
            }
            else if (item is PartyLine partyline)
            {
                partyline.VirtualPorts ??= new List<string>();
                partyline.VirtualPorts.Remove(virtualPortId);
            }
        }
    }

}
