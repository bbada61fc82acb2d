/*
 * Lists Docker containers from the server in a JSON table, offers Start, Stop or Delete per row,
 * and refreshes every five seconds. After the first render, LoadContainers fetches the list,
 * flattens each container into a dictionary keyed by column header, reparses that as a
 * JsonDocument for the table, and starts the timer once. Each timer tick and each successful row
 * action calls LoadContainers again. The disposed flag is shared by the load, the timer and
 * Dispose so that nothing reschedules or pops a dialog after the component is torn down.
 * hasShownError allows at most one error dialog until a load succeeds again.
 */
using System.Timers;
using System.Net.Http.Json;
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Text.Json;
using Timer = System.Timers.Timer;

namespace Infinity.Client.Components.Debug;

public partial class DockerContainers : ComponentBase, IDisposable
{
    [Inject] private DialogService dialogService { get; set; }

    [Inject] private HttpClient Http { get; set; }

    public DockerContainers()
    {
        containers = new List<DockerContainer>();

        // The ID column is only hidden from view; each row still carries it, because the row
        // actions read "Container ID" from the row to know which container to act on.
        containersHiddenColumns = new List<string>() { "Container ID" };
        containersExcludedSearchColumns = new List<string>();
    }

    private List<DockerContainer> containers;
    /// <summary>
    /// Rebuilt on every load. It stays null until the first load finishes, so the table first gets
    /// a null Element.
    /// </summary>
    private JsonDocument containersJsonDocument;
    private List<string> containersHiddenColumns;
    private List<string> containersExcludedSearchColumns;
    private Timer? statusTimer;
    private bool disposed;
    /// <summary>
    /// Set after the first failed load and cleared by the next successful one, so a server that
    /// keeps failing shows one dialog, not one per timer tick.
    /// </summary>
    private bool hasShownError;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "dashboard-background text-white p-4 flex-grow");
        __builder.AddMarkupContent(2, "<h1 class=\"text-2xl font-bold mb-4\">Container Maintenance</h1>\n    ");
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "p-2 overflow-auto h-[calc(100%_-_30px)]");
        __builder.OpenComponent<Infinity.Client.Components.Json.Table>(5);
        __builder.AddComponentParameter(6, "OrderByName", false);
        __builder.AddComponentParameter(7, "Element", containersJsonDocument?.RootElement);
        __builder.AddComponentParameter(8, "HiddenColumns", containersHiddenColumns);
        __builder.AddComponentParameter(9, "ExcludedSearchColumns", containersExcludedSearchColumns);
        // A row whose State is exactly "running" gets only Stop; any other State string gets Start
        // and Delete. A row with no State or no "Container ID" property gets no buttons.
        __builder.AddAttribute(10, "RowActions", (RenderFragment<JsonElement>)((row) => (__builder2) =>
        {
            if (row.TryGetProperty("State", out JsonElement state))
            {
                if (state.GetString() == "running")
                {
                    if (row.TryGetProperty("Container ID", out JsonElement containerId))
                    {
                        __builder2.OpenComponent<Infinity.Client.Components.Buttons.DashboardButton>(11);
                        __builder2.AddComponentParameter(12, "Text", "Stop");
                        __builder2.AddComponentParameter(13, "ForegroundColour", "dashboard-button-cancel");
                        // The ID string is read only when the button is clicked. A JSON null ID
                        // gives a null string, which the action methods return on without calling
                        // the server.
                        __builder2.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create(this, () => StopContainer(containerId.GetString())));
                        __builder2.CloseComponent();
                    }
                }
                else
                {
                    if (row.TryGetProperty("Container ID", out JsonElement containerId))
                    {
                        __builder2.OpenElement(15, "div");
                        __builder2.AddAttribute(16, "class", "flex space-x-2");
                        __builder2.OpenComponent<Infinity.Client.Components.Buttons.DashboardButton>(17);
                        __builder2.AddComponentParameter(18, "Text", "Start");
                        __builder2.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create(this, () => StartContainer(containerId.GetString())));
                        __builder2.CloseComponent();
                        __builder2.AddMarkupContent(20, "\n                                    ");
                        __builder2.OpenComponent<Infinity.Client.Components.Buttons.DashboardButton>(21);
                        __builder2.AddComponentParameter(22, "Text", "Delete");
                        __builder2.AddComponentParameter(23, "ForegroundColour", "dashboard-button-cancel");
                        __builder2.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create(this, () => DeleteContainer(containerId.GetString())));
                        __builder2.CloseComponent();
                        __builder2.CloseElement();
                    }
                }
            }
        }));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// Loading waits until after the first render, so the page draws before the request.
    /// StateHasChanged is needed because finishing OnAfterRenderAsync does not re-render by itself.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await LoadContainers();
            StateHasChanged();
        }
    }

    private async Task LoadContainers()
    {
        try
        {
            var response = await Http.GetAsync("api/docker/GetContainerDtos");
            // A 404 means there are no containers and becomes an empty list. Any other failing
            // status throws from EnsureSuccessStatusCode and goes to the catch below. A JSON null
            // body also ends up as an empty list.
            var fetchedContainers = response.StatusCode == System.Net.HttpStatusCode.NotFound ? null : await response.EnsureSuccessStatusCode().Content.ReadFromJsonAsync<List<DockerContainer>>(); // no containers answers 404
            containers = fetchedContainers ?? new List<DockerContainer>();

            UpdateContainersJsonDocument();
            // Runs after every successful load, but it only creates the timer the first time.
            StartStatusCheck();

            hasShownError = false;
        }
        catch (Exception ex)
        {
            // Failures after Dispose are dropped silently, as are repeat failures while
            // hasShownError is set.
            if (!disposed && !hasShownError)
            {
                hasShownError = true;
                dialogService.ShowMessageBox("Error", ex.Message);
            }
        }
    }

    private void UpdateContainersJsonDocument()
    {
        // Keys become the column headers. "Host" joins two fields, so Host "h1" with HostName
        // "box" shows as "h1 (box)".
        var anonymousContainers = containers.Select(c => new Dictionary<string, object>
        {
            { "Host", c.Host + " (" + c.HostName + ")" },
            { "Image Tag", c.ImageTag }, 
            { "Image Repository", c.ImageRepository },
            { "Name", c.Name },
            { "State", c.State },
            { "Status", c.Status },
            { "Container ID", c.Id }
        }).ToList();

        var json = JsonSerializer.Serialize(anonymousContainers);
        containersJsonDocument = JsonDocument.Parse(json);
    }

    /// <summary>
    /// On a success status it reloads the list. On a failure status it shows a fixed message. An
    /// exception shows its own message. The EventCallback wrapper re-renders once the task
    /// completes.
    /// </summary>
    private async Task StartContainer(string containerId)
    {
        try
        {
            if (string.IsNullOrEmpty(containerId))
                return;

            var response = await Http.PostAsync($"api/docker/StartContainer?containerId={containerId}", null);
            if (response.IsSuccessStatusCode)
            {
                await LoadContainers();
                return;
            }
            
            dialogService.ShowMessageBox("Start container", "Failed to start container");
        }
        catch (Exception ex)
        {
            dialogService.ShowMessageBox("Error", ex.Message);
        }
    }

    /// <summary>
    /// Same flow as StartContainer, posting to StopContainer instead.
    /// </summary>
    private async Task StopContainer(string containerId)
    {
        try
        {
            if (string.IsNullOrEmpty(containerId))
                return;

            var response = await Http.PostAsync($"api/docker/StopContainer?containerId={containerId}", null);
            if (response.IsSuccessStatusCode)
            {
                await LoadContainers();
                return;
            }
            
            dialogService.ShowMessageBox("Stop container", "Failed to stop container");
        }
        catch (Exception ex)
        {
            dialogService.ShowMessageBox("Error", ex.Message);
        }
    }
    
    /// <summary>
    /// Same flow as StartContainer, but it sends an HTTP DELETE instead of a POST.
    /// </summary>
    private async Task DeleteContainer(string containerId)
    {
        try
        {
            if (string.IsNullOrEmpty(containerId))
                return;

            // Delete by id
            var response = await Http.DeleteAsync($"api/docker/DeleteContainer?containerId={containerId}");
            if (response.IsSuccessStatusCode)
            {
                await LoadContainers();
                return;
            }
            
            dialogService.ShowMessageBox("Delete container", "Failed to delete container");
        }
        catch (Exception ex)
        {
            dialogService.ShowMessageBox("Error", ex.Message);
        }
    }

    private void StartStatusCheck()
    {
        // Checked first so a load that finishes after Dispose cannot create a new timer.
        if (disposed) return;
        if (statusTimer != null) return; // Timer already running
            
        // Timer uses AutoReset true by default, so Elapsed repeats every 5000 ms until the timer
        // is stopped.
        statusTimer = new Timer(5000); // Check every 5 seconds
        statusTimer.Elapsed += OnTimerElapsed;
        statusTimer.Start();
    }

    /// <summary>
    /// The handler is async void because it is an event handler. It runs off the render thread,
    /// which is why CheckContainerStatus goes through InvokeAsync.
    /// </summary>
    private async void OnTimerElapsed(object sender, ElapsedEventArgs e)
    {
        // Catches ticks that were already queued when Dispose ran.
        if (disposed) return;
        await CheckContainerStatus();
    }

    private async Task CheckContainerStatus()
    {
        await LoadContainers();
        // StateHasChanged must be marshalled onto the renderer's context because the timer thread
        // is not on it.
        await InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        // The flag is set before the timer is stopped, so an in-flight tick that resumes later
        // neither shows a dialog nor restarts the timer.
        disposed = true;
        StopStatusCheck();
    }

    private void StopStatusCheck()
    {
        if (statusTimer != null)
        {
            // Unhooked before stopping so a tick racing with disposal does not reach the handler.
            // The field is then nulled to match the "no timer" check in StartStatusCheck.
            statusTimer.Elapsed -= OnTimerElapsed;
            statusTimer.Stop();
            statusTimer.Dispose();
            statusTimer = null;
        }
    }
}
