/*
 * Dialog body for an intercom that picks where its container is provisioned and starts or stops
 * that container. `OnInitialized` builds a server list with a placeholder "Offline" entry first,
 * then the servers from `DataService`, and preselects the entry whose `Host` matches
 * `Data.DockerInstance`. Clicking a tile writes `DockerInstance` and `ProvisionOnDocker` into
 * `Data`; the settings icon on the selected real server opens `ContainerAdvancedDialog`, whose OK
 * callback stores the chosen image and CPU core in `Data`. After the first render, the container
 * status is read once. If the intercom has a container id, a 5 second timer keeps polling the same
 * endpoint. Start and Stop post to the API, and `isContainerRunning` and `isStatusConfirmed`
 * choose between the buttons and a spinner. `Dispose` stops the timer.
 */
using Infinity.Client.Components.Buttons;
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Net.Http.Json;

namespace Infinity.Client.Components.Devices
{
    public class EditIntercomContainerDialog : ComponentBase, IDisposable
    {
        /// <summary>
        /// Raw SVG for the settings icon on the selected tile. It is inserted with
        /// `AddMarkupContent`, so the string is written into the DOM as markup, not as text.
        /// </summary>
        private const string SettingsIconMarkup = "<svg class=\"h-[20px] w-[20px]\" viewBox=\"0 0 128 128\" fill=\"white\"><path d=\"M64,112.2A48.3,48.3,0,0,0,74.76,111l11.78,10.78a61.91,61.91,0,0,0,16.21-9.37L99.3,96.8a48.13,48.13,0,0,0,10.78-18.63l15.22-4.81a62.58,62.58,0,0,0,0-18.71l-15.22-4.81A48.13,48.13,0,0,0,99.3,31.2l3.45-15.59A61.91,61.91,0,0,0,86.54,6.24L74.76,17a48,48,0,0,0-21.52,0L41.46,6.24a61.91,61.91,0,0,0-16.21,9.37L28.7,31.2A48.13,48.13,0,0,0,17.92,49.83L2.7,54.64a62.57,62.57,0,0,0,0,18.71l15.22,4.81A48.13,48.13,0,0,0,28.7,96.8l-3.45,15.59a61.91,61.91,0,0,0,16.21,9.37L53.24,111A48.3,48.3,0,0,0,64,112.2ZM42,64A22,22,0,1,1,64,86,22,22,0,0,1,42,64Z\"></path>\n                                        <path d=\"M86.54,123.76a2,2,0,0,1-1.35-.52l-11-10.08a50.2,50.2,0,0,1-20.34,0l-11,10.08a2,2,0,0,1-2.08.39A63.83,63.83,0,0,1,24,113.94a2,2,0,0,1-.7-2l3.22-14.57A50.48,50.48,0,0,1,16.33,79.76L2.1,75.26A2,2,0,0,1,.73,73.66a64.57,64.57,0,0,1,0-19.31A2,2,0,0,1,2.1,52.74l14.23-4.5A50.5,50.5,0,0,1,26.52,30.62L23.3,16a2,2,0,0,1,.7-2A63.83,63.83,0,0,1,40.73,4.38a2,2,0,0,1,2.08.39l11,10.08a50.2,50.2,0,0,1,20.34,0l11-10.08a2,2,0,0,1,2.08-.39A63.83,63.83,0,0,1,104,14.06a2,2,0,0,1,.7,2l-3.22,14.57a50.48,50.48,0,0,1,10.19,17.62l14.23,4.5a2,2,0,0,1,1.38,1.61,64.58,64.58,0,0,1,0,19.310,2,2,0,0,1-1.37,1.61l-14.23,4.5a50.49,50.49,0,0,1-10.19,17.62L104.7,112a2,2,0,0,1-.7,2,63.83,63.83,0,0,1-16.73,9.67A2,2,0,0,1,86.54,123.76ZM27.48,111.59A59.83,59.83,0,0,0,41,119.43l10.85-9.93a2,2,0,0,1,1.790-.47,46.26,46.26,0,0,0,20.63,0,2,2,0,0,1,1.8.47L87,119.43a59.83,59.83,0,0,0,13.56-7.84L97.35,97.23a2,2,0,0,1,.49-1.79,46.4,46.4,0,0,0,10.33-17.86,2,2,0,0,1,1.31-1.32l14-4.43a60.56,60.56,0,0,0,0-15.66l-14-4.43a2,2,0,0,1-1.31-1.32A46.4,46.4,0,0,0,97.84,32.56a2,2,0,0,1-.49-1.79l3.17-14.36A59.83,59.83,0,0,0,87,8.57L76.11,18.5a2,2,0,0,1-1.8.47,46.26,46.26,0,0,0-20.63,0,2,2,0,0,1-1.79-.47L41,8.57a59.83,59.83,0,0,0-13.56,7.84l3.17,14.36a2,2,0,0,1-.49,1.79A46.41,46.41,0,0,0,19.84,50.42a2,2,0,0,1-1.31,1.32l-14,4.43a60.56,60.56,0,0,0,0,15.66l14,4.43a2,2,0,0,1,1.31,1.32A46.42,46.42,0,0,0,30.16,95.44a2,2,0,0,1,.49,1.79ZM64,88A24,24,0,1,1,88,64,24,24,0,0,1,64,88ZM64,44A20,20,0,1,0,84,64,20,20,0,0,0,64,44Z\"></path></svg>";

        /// <summary>
        /// Edited in place by tile clicks and by the advanced dialog's OK callback; the caller
        /// holding this reference sees the changes.
        /// </summary>
        [Parameter]
        public Shared.Dtos.Intercom? Data { get; set; }

        [Inject]
        private DataService dataService { get; set; }
        [Inject]
        private DialogService dialogService { get; set; }
        [Inject]
        private HttpClient Http { get; set; }

        /// <summary>
        /// Set from the advanced dialog's OK callback together with `selectedCpuCore`.
        /// </summary>
        private Shared.Dtos.DockerImage dockerImage;
        private int? selectedCpuCore;
        /// <summary>
        /// Compared by reference while rendering, so it must be one of the instances held in
        /// `dockerServers`. It stays null when no entry's `Host` equals `Data.DockerInstance`.
        /// </summary>
        private DockerServer? selectedDockerServer { get; set; }

        /// <summary>
        /// Index 0 is the "Offline" placeholder, created with only a `Name`. The rest come from the
        /// shared data service.
        /// </summary>
        private List<DockerServer> dockerServers;
        /// <summary>
        /// Null until `StartStatusCheck` runs, and set back to null by `StopStatusCheck`.
        /// </summary>
        private System.Timers.Timer statusTimer;

        private bool isContainerRunning;
        /// <summary>
        /// Stays false until the first successful status read. Until then, the controls area shows
        /// the spinner instead of the buttons.
        /// </summary>
        private bool isStatusConfirmed;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "p-1");

            // The provisioning list appears only for virtual audio or video intercoms. After
            // `OnInitialized` the list holds at least the placeholder, so the null and count
            // checks matter only if rendering happens without that setup.
            if (Data != null && (Data.Type == IntercomType.VirtualAudio || Data.Type == IntercomType.VirtualVideo)
                && dockerServers != null && dockerServers.Count > 0)
            {
                builder.AddMarkupContent(2, "<h2>Provision on container</h2>");
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "h-[80px] mb-2");
                builder.OpenComponent<FlowList>(5);
                builder.AddComponentParameter(6, "Class", "cursor-pointer select-none text-center");
                builder.AddAttribute(7, "ChildContent", new RenderFragment(listBuilder =>
                {
                    foreach (var server in dockerServers)
                    {
                        // The highlighted tile is the one whose instance is the current selection.
                        // It is positioned relative so the settings icon below can be placed
                        // absolutely in its corner.
                        if (selectedDockerServer == server)
                        {
                            listBuilder.OpenElement(8, "div");
                            listBuilder.AddAttribute(9, "class", "relative bg-dashboard-item-highlight text-dashboard-item-highlight-foreground rounded-md m-1 w-dashboard-icon-width h-[70px]");
                            listBuilder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => SetSelectedInstance(server)));
                            listBuilder.OpenComponent<FlowList>(11);
                            listBuilder.AddComponentParameter(12, "class", "h-full w-full flex items-center");
                            listBuilder.AddAttribute(13, "ChildContent", new RenderFragment(itemBuilder =>
                            {
                                itemBuilder.OpenElement(14, "div");
                                itemBuilder.AddAttribute(15, "class", "h-full w-full justify-center items-center");
                                itemBuilder.AddContent(16, server.Name);
                                itemBuilder.CloseElement();
                            }));
                            listBuilder.CloseComponent();

                            // The settings icon is offered only for a real server, never for the
                            // "Offline" placeholder.
                            if (selectedDockerServer != null && selectedDockerServer.Name != "Offline")
                            {
                                listBuilder.OpenElement(17, "div");
                                listBuilder.AddAttribute(18, "class", "absolute bottom-1 right-1 p-1 cursor-pointer");
                                listBuilder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnContainerAdvancedClick));
                                listBuilder.AddMarkupContent(20, SettingsIconMarkup);
                                listBuilder.CloseElement();
                            }

                            listBuilder.CloseElement();
                        }
                        else
                        {
                            listBuilder.OpenElement(21, "div");
                            listBuilder.AddAttribute(22, "class", "bg-dashboard-item text-white rounded-md m-1 w-dashboard-icon-width h-[70px] justify-center");
                            listBuilder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => SetSelectedInstance(server)));
                            listBuilder.OpenComponent<FlowList>(24);
                            listBuilder.AddComponentParameter(25, "class", "h-full w-full flex items-center");
                            listBuilder.AddAttribute(26, "ChildContent", new RenderFragment(itemBuilder =>
                            {
                                itemBuilder.OpenElement(27, "div");
                                itemBuilder.AddAttribute(28, "class", "h-full w-full justify-center items-center");
                                itemBuilder.AddContent(29, server.Name);
                                itemBuilder.CloseElement();
                            }));
                            listBuilder.CloseComponent();
                            listBuilder.CloseElement();
                        }
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            // Container controls appear only once `Data` carries a container id.
            if (!string.IsNullOrEmpty(Data?.DockerContainerId))
            {
                builder.AddMarkupContent(30, "<h2 class=\"mt-2\">Container controls</h2>");

                // Buttons need both an online intercom and a confirmed status. Otherwise the
                // spinner stays, including while every status read keeps failing.
                if (Data != null && Data.IsOnline && isStatusConfirmed)
                {
                    builder.OpenComponent<DashboardButton>(31);
                    builder.AddComponentParameter(32, "Class", "m-1");
                    builder.AddComponentParameter(33, "Text", "Start");
                    // Start is enabled only while the container is not running, and Stop only
                    // while it is.
                    builder.AddComponentParameter(34, "IsEnabled", !isContainerRunning);
                    builder.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create(this, StartContainer));
                    builder.CloseComponent();

                    builder.OpenComponent<DashboardButton>(37);
                    builder.AddComponentParameter(38, "Class", "m-1");
                    builder.AddComponentParameter(39, "Text", "Stop");
                    builder.AddComponentParameter(40, "IsEnabled", isContainerRunning);
                    builder.AddComponentParameter(41, "OnClick", EventCallback.Factory.Create(this, StopContainer));
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenElement(42, "div");
                    builder.AddAttribute(43, "class", "flex flex-row");
                    builder.AddMarkupContent(44, "<p class=\"mt-1 mr-1\">Determining container status..</p>");
                    builder.OpenElement(45, "div");
                    builder.OpenElement(46, "svg");
                    builder.AddAttribute(47, "class", "animate-spin  h-5 w-5 text-white");
                    builder.AddAttribute(48, "fill", "none");
                    builder.AddAttribute(49, "viewBox", "0 0 24 24");
                    builder.AddMarkupContent(50, "<circle class=\"opacity-25\" cx=\"12\" cy=\"12\" r=\"10\" stroke=\"currentColor\" stroke-width=\"4\"></circle>");
                    builder.OpenElement(51, "path");
                    builder.AddAttribute(52, "class", "opacity-75");
                    builder.AddAttribute(53, "fill", "currentColor");
                    builder.AddAttribute(54, "d", "M4 12a8 8 0 018-8V0C5.373 0 0 5.373 0 12h4zm2 5.291A7.962 7.962 0 014 12H0c0 3.042 1.135 5.824 3 7.938l3-2.647z");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Picking "Offline" sets `DockerInstance` to null and `ProvisionOnDocker` to false.
        /// Picking a server with `Host` "h1" sets `DockerInstance` to "h1" and `ProvisionOnDocker`
        /// to true. This method neither starts nor stops polling.
        /// </summary>
        private void SetSelectedInstance(DockerServer dockerServer)
        {
            selectedDockerServer = dockerServer;
            if(Data != null)
            {
                Data.DockerInstance = dockerServer.Name == "Offline" ? null : dockerServer.Host;
                Data.ProvisionOnDocker = selectedDockerServer.Name != "Offline";
            }
        }

        /// <summary>
        /// The placeholder goes first so it is the first tile. `FirstOrDefault` on `Host` chooses
        /// the initial selection, and if nothing matches, no tile is highlighted.
        /// </summary>
        protected override void OnInitialized()
        {
            dockerServers = new List<DockerServer>();
            dockerServers.Add(new DockerServer() { Name = "Offline" });
            dockerServers.AddRange(dataService.Data.DockerServers);

            selectedDockerServer = dockerServers.FirstOrDefault(x => x.Host == Data?.DockerInstance);

            base.OnInitialized();
        }

        /// <summary>
        /// On the first render only, polling starts when a container id exists. A status read then
        /// runs at once so the result does not wait for the first 5 second tick.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                if (!string.IsNullOrEmpty(Data?.DockerContainerId))
                {
                    StartStatusCheck();
                }

                await CheckContainerStatus();
            }

            await base.OnAfterRenderAsync(firstRender);
        }

        private void StartStatusCheck()
        {
            // The timer auto-resets, so `Elapsed` fires repeatedly on a thread-pool thread until
            // `StopStatusCheck`. The handler awaits `CheckContainerStatus`, which marshals its
            // re-render through `InvokeAsync`.
            statusTimer = new System.Timers.Timer(5000); // 5000 milliseconds = 5 seconds
            statusTimer.Elapsed += async (sender, e) => await CheckContainerStatus();
            statusTimer.Start();
        }

        /// <summary>
        /// Runs only with a selected server, a `Data` object and a container id. The request
        /// carries just the container id as a query value and posts no body.
        /// </summary>
        private async Task StartContainer()
        {
            if (selectedDockerServer != null && Data != null && !string.IsNullOrEmpty(Data.DockerContainerId))
            {
                try
                {
                    var response = await this.Http.PostAsync($"api/docker/StartContainer?containerId={Data.DockerContainerId}", null);
                    // On success, the running flag flips locally without re-reading the status. On
                    // a non-success code, the reason phrase is shown instead and the flag keeps
                    // its value.
                    if (response.IsSuccessStatusCode)
                    {
                        isContainerRunning = true;
                    }
                    else
                    {
                        dialogService.ShowMessageBox("Start Container", $"Failed to start container: {response.ReasonPhrase}");
                    }
                }
                catch (Exception ex)
                {
                    dialogService.ShowMessageBox("Start Container", $"Failed to start container: {ex.Message}");
                }

                // A re-render is requested whether the call succeeded, failed or threw, so the
                // button states always reflect `isContainerRunning`.
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Mirrors `StartContainer` against the stop endpoint; success clears the running flag.
        /// </summary>
        private async Task StopContainer()
        {
            if (selectedDockerServer != null && Data != null && !string.IsNullOrEmpty(Data.DockerContainerId))
            {
                try
                {
                    var response = await this.Http.PostAsync($"api/docker/StopContainer?containerId={Data.DockerContainerId}", null);
                    if (response.IsSuccessStatusCode)
                    {
                        isContainerRunning = false;
                    }
                    else
                    {
                        dialogService.ShowMessageBox("Stop Container", $"Failed to stop container: {response.ReasonPhrase}");
                    }
                }
                catch (Exception ex)
                {
                    dialogService.ShowMessageBox("Stop Container", $"Failed to stop container: {ex.Message}");
                }

                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Skipped when no server or the "Offline" placeholder is selected. The endpoint's body is
        /// read as a JSON boolean into `isContainerRunning`.
        /// </summary>
        private async Task CheckContainerStatus()
        {
            if (selectedDockerServer != null && selectedDockerServer.Name != "Offline" && Data != null)
            {
                try
                {
                    const string isContainerStarted = "api/docker/IsContainerStarted";
                    var started = await Http.GetFromJsonAsync<bool>($"{isContainerStarted}?containerId={Data.DockerContainerId}");
                    isContainerRunning = started;
                    isStatusConfirmed = true;
                }
                catch (Exception ex)
                {
                    dialogService.ShowMessageBox("Check Container", $"Failed to read container status: {ex.Message}");
                }

                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Safe to call repeatedly: the null check and reset mean a second call does nothing.
        /// `Dispose` relies on this so the timer cannot fire after the component is removed.
        /// </summary>
        private void StopStatusCheck()
        {
            if (statusTimer != null)
            {
                statusTimer.Stop();
                statusTimer.Dispose();
                statusTimer = null;
            }
        }

        public void Dispose()
        {
            StopStatusCheck();
        }

        /// <summary>
        /// Runs on every parameter update. It stops polling only when a timer exists while no
        /// server is selected; on the first call the timer is still null.
        /// </summary>
        protected override void OnParametersSet()
        {
            if (selectedDockerServer == null && statusTimer != null)
            {
                StopStatusCheck();
            }
        }

        /// <summary>
        /// Reachable only from the icon drawn for a selected non-placeholder server, so
        /// `selectedDockerServer` is set when its `Id` is read here. Parameters are passed to the
        /// dialog as alternating name and value arguments.
        /// </summary>
        protected void OnContainerAdvancedClick()
        {
            dialogService.ShowDialog(typeof(ContainerAdvancedDialog), "Data", Data, "IsEdit", true, "HostId", selectedDockerServer.Id, "OkClick", (object sender) =>
            {
                var dialog = sender as ContainerAdvancedDialog;
                if(dialog != null)
                {
                    // Nothing is stored unless the dialog returns a `DockerImage`. In that case
                    // the image, the CPU core (which may be null) and the image's `ImageID` are
                    // all written together.
                    if(dialog.SelectedImage is Shared.Dtos.DockerImage dockerImage)
                    {
                        this.dockerImage = dockerImage;
                        selectedCpuCore = dialog.SelectedCPU;

                        if (Data != null)
                        {
                            Data.DockerImageId = dockerImage.ImageID;
                            Data.DockerCoreIndex = selectedCpuCore;
                        }
                    }
                }
            });
        }
    }
}
