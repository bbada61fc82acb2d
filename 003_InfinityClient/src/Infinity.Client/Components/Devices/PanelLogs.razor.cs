/*
 * Shows a panel's log folder structure and opens single log files in a text dialog. At
 * initialization LoadDataAsync requests the structure for Id and keeps it both as raw text in json
 * and as a parsed JsonDocument. OnFileClick fetches one file by its path and shows the text in a
 * TextDialog. DownloadJson saves the current json text through the JavaScript downloadFile
 * function.
 */
using System.Net.Http.Json;
using System.Text.Json;

using Infinity.Client.Components.Dialogs;
using Infinity.Client.Services;

using Microsoft.AspNetCore.Components;

using Microsoft.JSInterop;

namespace Infinity.Client.Components.Devices;

public partial class PanelLogs
{
    [Inject]
    private DialogService dialogService { get; set; }
    [Inject]
    private IJSRuntime jsRuntime { get; set; }
    [Inject]
    private HttpClient Http { get; set; }

    private string json = string.Empty;

    [Parameter]
    public string Id { get; set; } = string.Empty;

    private JsonDocument? jsonDocument;

    private async Task OnFileClick(string path)
    {
        // The path is placed in the query string exactly as it is given.
        var result = await this.Http.GetAsync($"panel/getLogFile/{this.Id}?path={path}");

        // A failed response shows nothing to the user, and no dialog opens.
        if (result.IsSuccessStatusCode)
        {
            var content = await result.Content.ReadAsStringAsync();

            // Arguments come as name and value pairs: the path becomes the title, the file content
            // becomes the text, and the size limits are set to 1000 by 500.
            this.dialogService.ShowDialog(typeof(TextDialog), "Title", path, "Text", content, "MaxWidth", 1000, "MaxHeight", 500
            );
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // Without an Id the structure is never requested.
        if (!string.IsNullOrEmpty(this.Id))
        {
            await this.LoadDataAsync();
        }
    }

    private async Task DownloadJson()
    {
        await this.jsRuntime.InvokeVoidAsync("downloadFile", new object[] { this.json, "application/json", "data.json" });

    }

    private async Task LoadDataAsync()
    {
        try
        {
            var result = await this.Http.GetAsync($"panel/getLogStructure/{this.Id}");

            if (result.IsSuccessStatusCode)
            {
                this.json = await result.Content.ReadAsStringAsync();
                // A body that is not valid JSON throws here and is caught below, so json is left
                // holding the raw body.
                this.jsonDocument = JsonDocument.Parse(this.json);
            }
            else
            {
                this.json = $"Error: Unable to load data {result.StatusCode}";
            }
        }
        catch (Exception ex)
        {
            // Network and parse errors are caught alike and end up as text in json.
            this.json = $"Exception: {ex.Message}";
        }
    }
}
