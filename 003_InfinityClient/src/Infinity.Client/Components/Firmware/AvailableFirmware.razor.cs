/*
 * Shows the firmware list as a searchable JSON table and uploads firmware files chosen in the
 * browser. A one-second timer rebuilds the table data from the data service's firmware collection.
 * Picking files raises the dashboard's static browser-change event. OnBrowserChanged then streams
 * each file to the API in chunks, shows progress bars for them, and registers or removes the
 * firmware by file name. The Delete action on each row asks for confirmation before it sends a
 * remove command by Id. Dispose must run to stop the timer and detach the static and data-service
 * event handlers.
 */
using System.Text.Json;

using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;

using Microsoft.AspNetCore.Components;

namespace Infinity.Client.Components.Firmware
{
    public class AvailableFirmware : ComponentBase, IDisposable
    {
        [Inject] private ApiService apiService { get; set; }

        [Inject] private DialogService dialogService { get; set; }

        [Inject] private DataService dataService { get; set; }
        /// <summary>
        /// Serialized form of the flattened firmware rows, rebuilt on every timer tick.
        /// </summary>
        private string json;
        /// <summary>
        /// Parsed form of json. Its root element is passed to the table as the row source, and it
        /// stays null until the first tick.
        /// </summary>
        private JsonDocument? jsonDocument;
        private System.Threading.Timer? refreshTimer;

        /// <summary>
        /// One entry per file in the current selection, in file order. OnBrowserChanged addresses
        /// entries by index and clears the whole list when it finishes.
        /// </summary>
        public List<ActiveUpload> ActiveUploads { get; set; } = [];


        /// <summary>
        /// Id and IsBeltpack stay in each row so Delete and the row header can read them, but the
        /// table does not show them as columns.
        /// </summary>
        private List<string> hiddenColumns = ["Id", "IsBeltpack"];

        private List<string> excludedSearchColumns = [];

        /// <summary>
        /// Timer callback, fired at once and then every second. Failures are logged rather than
        /// allowed to escape the timer thread.
        /// </summary>
        private async void SetJson(object? state)
        {
            try
            {
                // With no data loaded this yields an empty list, which serializes to an empty JSON
                // array, so the table simply shows no rows.
                var firmwareList = dataService.Data?.Firmwares ?? [];
                // Each firmware becomes a dictionary whose keys are the table's column headers,
                // including the spaced "File Name" key.
                var flatList = firmwareList.Select(fw => new Dictionary<string, object?>
                {
                    ["IsBeltpack"] = fw.IsBeltpack,
                    ["Version"] = fw.Version,
                    ["File Name"] = fw.FileName,
                    ["Id"] = fw.Id
                }).ToList();
                json = JsonSerializer.Serialize(flatList);
                jsonDocument = JsonDocument.Parse(json);
                StateHasChanged();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"Error in SetJson: {ex.Message}");
            }
        }

        /// <summary>
        /// Reads the row's Id, which must be a JSON string. Any other kind makes GetString throw,
        /// and the outer catch logs the error. A missing or empty Id shows no dialog.
        /// </summary>
        private void DeleteFirmware(JsonElement row)
        {
            try
            {
                if (row.TryGetProperty("Id", out var idElement))
                {
                    var id = idElement.GetString();
                    if (!string.IsNullOrEmpty(id))
                    {
                        // The first callback confirms and the second cancels. Both close the
                        // confirmation dialog.
                        dialogService.ShowAreYouSure(
                            "Are you sure you want to delete this firmware?",
                            async () =>
                            {
                                try
                                {
                                    await apiService.SendCommandAsync(ApiCommandHelpers.Remove(ApiCommandHelpers.Firmware(ApiCommand.Create(), id)));
                                }
                                catch (Exception ex)
                                {
                                    Console.Error.WriteLine($"Error in DeleteFirmware command: {ex.Message}");
                                }
                                // Runs whether or not the remove command succeeded, so a failure
                                // only appears in the log.
                                dialogService.CloseTopDialog();
                            },
                            () => dialogService.CloseTopDialog()
                        );
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"Error in DeleteFirmware: {ex.Message}");
            }
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "dashboard-background text-white p-4 flex-grow flex flex-col");
            __builder.AddMarkupContent(2, "<h1 class=\"text-2xl font-bold mb-4\">Firmware</h1>\n    ");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "mb-4 flex flex-col gap-2");
            __builder.AddMarkupContent(5, "<p class=\"text-xs text-gray-300\">Click the Add button to upload new firmware.</p>\n        ");
            __builder.OpenComponent<Infinity.Client.Components.Buttons.DashboardButton>(6);
            __builder.AddComponentParameter(7, "Text", "ADD");
            __builder.AddComponentParameter(8, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () =>
            {
                dialogService.ShowDialog(typeof(FileSelectDialog));
            })));
            __builder.CloseComponent();
            if (ActiveUploads.Any()) {
                foreach (var activeUpload in ActiveUploads) {
                    float uploadedBytes = activeUpload.UploadedBytes;
                    float bytes = activeUpload.Bytes;
                    // Percentage of the file sent so far. For example, 250,000 of 1,000,000 bytes
                    // gives 25, which is rendered as "25" both in the bar width and the label.
                    double progress = ((uploadedBytes / bytes) * 100);
                    __builder.OpenElement(9, "div");
                    __builder.AddAttribute(10, "class", "flex flex-row self-center text-xs m-1");
                    __builder.AddMarkupContent(11, "\n                    Uploading: ");
                    __builder.AddContent(12, activeUpload.Name);
                    __builder.AddMarkupContent(13, " -\n                    ");
                    __builder.OpenElement(14, "div");
                    __builder.AddAttribute(15, "class", "bg-gray-200 rounded-full dark:bg-gray-700 w-[100px] relative");
                    __builder.OpenElement(16, "div");
                    __builder.AddAttribute(17, "class", "absolute bg-blue-600 text-xs font-medium text-blue-100 text-center p-0.5 leading-none rounded-full h-full");
                    __builder.AddAttribute(18, "style", "width: " + progress.ToString("0") + "%");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(19, "\n                        ");
                    __builder.OpenElement(20, "div");
                    __builder.AddAttribute(21, "class", "absolute text-xs font-medium text-white mix-blend-difference text-center");
                    __builder.AddAttribute(22, "style", "width: 100%");
                    __builder.AddContent(23, progress.ToString("0"));
                    __builder.AddContent(24, "%");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(25, "\n    ");
            __builder.OpenElement(26, "div");
            __builder.AddAttribute(27, "class", "flex-grow p-2 overflow-auto");
            __builder.OpenComponent<Infinity.Client.Components.Json.Table>(28);
            __builder.AddComponentParameter(29, "OrderByName", false);
            // Null until the first timer tick, so the table starts without data.
            __builder.AddComponentParameter(30, "Element", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<JsonElement?>(jsonDocument?.RootElement));
            __builder.AddComponentParameter(31, "HiddenColumns", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IEnumerable<string>?>(hiddenColumns));
            __builder.AddComponentParameter(32, "ExcludedSearchColumns", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IEnumerable<string>?>(excludedSearchColumns));
            __builder.AddAttribute(33, "RowHeader", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.RenderFragment<JsonElement>>(row => __builder3 =>
            {
                // Rebuilds a Firmware DTO from the row's raw JSON so that DtoVisualizer can draw
                // it as the row header.
                var rowObj = JsonSerializer.Deserialize<Infinity.Shared.Dtos.Firmware>(row.GetRawText());
                __builder3.OpenComponent<DtoVisualizer>(34);
                __builder3.AddComponentParameter(35, "Data", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Infinity.Shared.Dtos.IDataObject?>(rowObj));
                __builder3.CloseComponent();
            }));
            __builder.AddAttribute(36, "RowActions", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.RenderFragment<JsonElement>>(row => __builder3 =>
            {
                __builder3.OpenComponent<Infinity.Client.Components.Buttons.DashboardButton>(37);
                __builder3.AddComponentParameter(38, "Text", "Delete");
                __builder3.AddComponentParameter(39, "ForegroundColour", "dashboard-button-cancel");
                __builder3.AddComponentParameter(40, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () =>
                {
                    // Each button captures its own row, so Delete acts on the row it was rendered
                    // for.
                    DeleteFirmware(row);
                })));
                __builder3.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // A due time of zero fills the table immediately, and a one-second period keeps it in
            // step with dataService changes.
            refreshTimer = new Timer(SetJson, null, TimeSpan.Zero, TimeSpan.FromSeconds(1));
            // The dashboard event is static, so it would keep this component reachable until
            // Dispose detaches the handler.
            Pages.Dashboard.OnBrowserChanged += OnBrowserChanged;
            dataService.StateChange += StateHasChanged;
        }

        public void Dispose()
        {
            refreshTimer?.Dispose();
            Pages.Dashboard.OnBrowserChanged -= OnBrowserChanged;
            dataService.StateChange -= StateHasChanged;
        }

        /// <summary>
        /// Handles a file selection raised by the dashboard, the same event that FileSelectDialog
        /// uses to close itself.
        /// </summary>
        private async void OnBrowserChanged(object? sender, Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs args)
        {
            // Accepts at most 100 files from one selection.
            IReadOnlyList<Microsoft.AspNetCore.Components.Forms.IBrowserFile> files = args.GetMultipleFiles(100);
            // The index of the first new entry. It advances once per file, on both success and
            // failure, so ActiveUploads[startIndex] always matches the file being sent.
            int startIndex = ActiveUploads.Count;
            foreach (var file in files)
            {
                var activeUpload = new ActiveUpload
                {
                    Name = file.Name,
                    Bytes = file.Size
                };
                ActiveUploads.Add(activeUpload);
            }
            // Re-renders every 500 ms through InvokeAsync so the progress bars move while the
            // upload loop is awaiting. It is disposed in the finally block.
            using var uiTimer = new Timer(_ => InvokeAsync(StateHasChanged), null, 500, 500);
            try
            {
                // One pooled buffer of at least 500,000 bytes is reused for every read of every
                // file and returned in the finally block.
                var buffer = System.Buffers.ArrayPool<byte>.Shared.Rent(500000);
                try
                {
                    foreach (var file in files)
                    {
                        try
                        {
                            // Raising the size limit lets large files stream; the framework's
                            // default limit would make them throw.
                            using var stream = file.OpenReadStream(maxAllowedSize: long.MaxValue);
                            while (true)
                            {
                                var read = await stream.ReadAsync(buffer);
                                if (read <= 0) break;
                                // The offset is the running count of bytes already sent for this
                                // file. For example, if each read returns 500,000 bytes, a
                                // 1,200,000-byte file is sent at offsets 0, 500,000 and 1,000,000.
                                long offset = ActiveUploads[startIndex].UploadedBytes;
                                // Copies only the bytes just read, because the next ReadAsync
                                // overwrites the shared buffer.
                                byte[] chunk = buffer.AsMemory(0, read).ToArray();
                                await apiService.UploadFirmwareChunk(file.Name, offset, chunk);
                                ActiveUploads[startIndex].UploadedBytes += read;
                            }
                            startIndex++;
                        }
                        catch
                        {
                            // Any failure while reading or sending a chunk makes the server remove
                            // the firmware under this file name, and the add/update command is
                            // skipped.
                            await apiService.SendCommandAsync(ApiCommandHelpers.Remove(ApiCommandHelpers.Firmware(ApiCommand.Create(), file.Name)));
                            startIndex++;
                            continue;
                        }
                        // Reached only after every chunk of the file was sent, and registers the
                        // firmware under its file name.
                        await apiService.SendCommandAsync(ApiCommandHelpers.AddUpdate(ApiCommandHelpers.Firmware(ApiCommand.Create(), file.Name)));
                    }
                }
                finally
                {
                    System.Buffers.ArrayPool<byte>.Shared.Return(buffer);
                }
            }
            finally
            {
                uiTimer.Dispose();
                // Clearing removes the progress bars, and the final StateHasChanged renders that
                // change.
                ActiveUploads.Clear();
                StateHasChanged();
            }
        }
        /// <summary>
        /// Progress record for one file. Bytes is the full file size and UploadedBytes is the count
        /// sent so far.
        /// </summary>
        public class ActiveUpload
        {
            public long Bytes { get; set; }
            public long UploadedBytes { get; set; }
            public string Name { get; set; }
        }
    }
}
