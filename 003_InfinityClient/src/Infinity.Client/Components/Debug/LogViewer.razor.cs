/*
 * Lists server log files and shows either the live log or one chosen file in an iframe hosted by
 * LogHost.html. OnInitializedAsync fetches the file names, and until they arrive the page shows a
 * loading message. Clicking a name sets selectedFile, and the re-render points the iframe at the
 * escaped GetLog URL for that file. "Live" clears selectedFile so the iframe gets no file
 * parameter. Delete asks for confirmation through DialogService, then calls DeleteLog and reloads
 * the list.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Net.Http.Json;
using Infinity.Client.Services;

namespace Infinity.Client.Components.Debug;

[Route("/logviewer")]
public partial class LogViewer : ComponentBase
{
    /// <summary>
    /// Null means not yet loaded. An empty array renders "No static logs available." instead.
    /// </summary>
    private string[]? logFiles;
    private bool isLoadingLogContent;
    private string? selectedFile;
    
    [Inject] 
    private DialogService dialogService { get; set; }

    /// <summary>
    /// The HttpClient instance used to make HTTP requests.
    /// </summary>
    [Inject] 
    private HttpClient Http { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "flex flex-col h-full");
        __builder.AddMarkupContent(2, "<div class=\"p-4\"><h1 class=\"text-2xl font-bold\">Log File Viewer</h1></div>\n    ");
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "flex-grow");
        if (logFiles == null)
        {
            __builder.AddMarkupContent(5, "<p>Loading logs...</p>");
        }
        else
        {
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "class", "flex h-full ml-1");
            __builder.OpenElement(8, "ul");
            __builder.AddAttribute(9, "class", "w-[200px] min-w-[200px] h-full space-y-2");
            __builder.OpenElement(10, "li");
            __builder.OpenElement(11, "span");
            __builder.AddAttribute(12, "class", "cursor-pointer underline text-blue-500 font-bold");
            __builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SwitchToLiveLogs));
            __builder.AddMarkupContent(14, "\n                            Live\n                        ");
            __builder.CloseElement();
            __builder.CloseElement();
            // The "Live" entry is always listed first, whether or not any files exist.
            if (logFiles.Any())
            {
                foreach (var file in logFiles)
                {
                    __builder.OpenElement(15, "li");
                    __builder.AddAttribute(16, "class", "flex justify-between items-center");
                    __builder.OpenElement(17, "span");
                    __builder.AddAttribute(18, "class", "cursor-pointer underline hover:text-blue-500");
                    // Each foreach iteration has its own file variable, so every link and delete
                    // button binds to its own name.
                    __builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadLogContent(file)));
                    __builder.AddContent(20, file);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(21, "\n                                ");
                    __builder.OpenElement(22, "button");
                    __builder.AddAttribute(23, "class", "ml-2 p-1 bg-red-500 text-white rounded mr-1");
                    __builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteLogFile(file)));
                    __builder.AddMarkupContent(25, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"h-5 w-5\" fill=\"none\" viewBox=\"0 0 24 24\" stroke=\"currentColor\" stroke-width=\"2\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M19 7l-.867 12.142A2 2 0 0116.138 21H7.862a2 2 0 01-1.995-1.858L5 7m5 4v6m4-6v6M1 7h22M9 4h6\"></path></svg>");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
            else
            {
                __builder.AddMarkupContent(26, "<li>No static logs available.</li>");
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(27, "\n\n                ");
            __builder.OpenElement(28, "div");
            __builder.AddAttribute(29, "class", "flex flex-grow border-l-2 pl-4 h-full overflow-hidden");
            // The wait message takes precedence over both iframe branches.
            if (isLoadingLogContent)
            {
                __builder.AddMarkupContent(30, "<p>Please wait while your log file is downloaded...</p>");
            }
            else if (!string.IsNullOrEmpty(selectedFile))
            {
                __builder.OpenElement(31, "iframe");
                __builder.AddAttribute(32, "class", "w-full h-full bg-dashboard-background");
                // A new GUID on every render changes src each time, so the iframe reloads on each
                // re-render. For "app log.txt" the src is ./LogHost.html?guid=<new
                // guid>&file=api/log/GetLog/app%20log.txt.
                __builder.AddAttribute(33, "src", "./LogHost.html?guid=" + Guid.NewGuid() + "&file=" + GetLogUrl(selectedFile));
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(34, "iframe");
                __builder.AddAttribute(35, "class", "w-full h-full bg-dashboard-background");
                __builder.AddAttribute(36, "src", "./LogHost.html?guid=" + Guid.NewGuid());
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// Initializes the component by loading the list of log files.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadLogFiles();
    }

    /// <summary>
    /// Asynchronously loads the list of log files from the server and updates the component state accordingly.
    /// </summary>
    private async Task LoadLogFiles()
    {
        // GetFromJsonAsync throws on a non-success status. Here that leaves logFiles null, so the
        // page stays on "Loading logs...".
        var files = await Http.GetFromJsonAsync<string[]>("api/log/EnumerateLogs");
        logFiles = files;
    }

    /// <summary>
    /// Selects a log file to display and updates the component state accordingly.
    /// </summary>
    /// <param name="fileName">The name of the log file to display.</param>
    private void LoadLogContent(string fileName)
    {
        selectedFile = fileName;
        // Re-rendering swaps the iframe src to the new file's URL.
        StateHasChanged();
    }

    /// <summary>
    /// Switches the selected file to live logs.
    /// </summary>
    private void SwitchToLiveLogs()
    {
        selectedFile = null;
        StateHasChanged();
    }
    
    private string GetLogUrl(string? fileName)
    {
        // EscapeDataString also encodes "/", so "a/b.log" becomes a single segment, "a%2Fb.log".
        // It throws on null, but it is only called when selectedFile is non-empty.
        return $"api/log/GetLog/{Uri.EscapeDataString(fileName)}";
    }

    /// <summary>
    /// Deletes a specific log file from the server.
    /// </summary>
    /// <param name="fileName">The name of the log file to delete.</param>
    private void DeleteLogFile(string fileName)
    {
        // The request runs only inside the callback handed to ShowAreYouSure. That callback is not
        // an EventCallback of this component, so StateHasChanged is called explicitly after the
        // reload. On a failing status the list is left as is and only a console line is written.
        dialogService.ShowAreYouSure("Are you sure you want to delete this log file?",  async () =>
        {
            var escapedFileName = Uri.EscapeDataString(fileName);
            var deleteFileResponseMessage = await Http.DeleteAsync($"api/log/DeleteLog/{escapedFileName}");
            if (deleteFileResponseMessage.IsSuccessStatusCode)
            {
                await LoadLogFiles();
                StateHasChanged();
            }
            else
            {
                Console.WriteLine("Error deleting the file.");
            }
        });
    }
}
