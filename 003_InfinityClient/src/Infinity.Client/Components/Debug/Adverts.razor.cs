/*
 * Polls the advert endpoint once a second from a timer and reshapes each record into a display row
 * with Id, SOURCE, LAST SEEN and COUNT keys. It puts rows built from the locally held manual
 * adverts ahead of those records and hands the result to a Table as one JsonDocument. Manual rows
 * carry "static" in LAST SEEN, and the row-action fragment checks for that value to offer a Delete
 * button. Delete asks for confirmation and then sends a remove command through the API service.
 * The timer starts in OnInitialized and is disposed in Dispose.
 */
using Infinity.Client.Components.Buttons;
using Infinity.Client.Components.Json;
using Infinity.Client.Components.ManualAdverts;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Text.Json;

namespace Infinity.Client.Components.Debug
{
    public class Adverts : ComponentBase, IDisposable
    {
        [Inject]
        private ApiService apiService { get; set; } = default!;
        [Inject]
        private DataService dataService { get; set; } = default!;
        [Inject]
        private DialogService dialogService { get; set; } = default!;
        [Inject]
        private HttpClient Http { get; set; } = default!;

        /// <summary>
        /// Holds the raw response text from the latest poll; it is only an intermediate step before
        /// the rows are rebuilt.
        /// </summary>
        private string? json { get; set; }
        /// <summary>
        /// Replaced on every successful poll and stays null until the first poll succeeds, so the
        /// table first receives a null Element.
        /// </summary>
        private JsonDocument? jsonDocument;
        private System.Threading.Timer? timer;

        /// <summary>
        /// Id stays in each row's data so DeleteManualAdvert can read it, but this list keeps it
        /// out of the visible columns.
        /// </summary>
        private List<string> hiddenColumns = new List<string>
    {
        "Id",
    };

        /// <summary>
        /// Keeps the COUNT column out of the table's search.
        /// </summary>
        private List<string> excludedSearchColumns = new List<string>
    {
        "COUNT"
    };

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dashboard-background text-white p-4 flex-grow");
            builder.AddMarkupContent(2, "<h1 class=\"text-2xl font-bold mb-4\">Device Discovery</h1>");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "mb-4");
            builder.AddMarkupContent(5, "<p class=\"text-xs text-gray-300 mb-1\">Note: Adding a static advert adds a device whose livewire adverts can't be seen by Dashboard.</p>");
            builder.OpenComponent<DashboardButton>(6);
            builder.AddComponentParameter(7, "Text", "ADD STATIC");
            builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create(this, () => dialogService.ShowDialog(typeof(AddManualAdvertDialog))));
            builder.CloseComponent();
            builder.CloseElement();

            // Only rows whose LAST SEEN is exactly "static" get a Delete button. Manual rows are
            // built with that value, while API rows carry a formatted time or the raw value sent
            // by the API.
            RenderFragment<JsonElement> rowActions = row => rowBuilder =>
            {
                if (row.TryGetProperty("LAST SEEN", out var lastSeen) && lastSeen.GetString() == "static")
                {
                    rowBuilder.OpenComponent<DashboardButton>(18);
                    rowBuilder.AddComponentParameter(19, "Text", "Delete");
                    rowBuilder.AddComponentParameter(20, "ForegroundColour", "dashboard-button-cancel");
                    rowBuilder.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create(this, () => DeleteManualAdvert(row)));
                    rowBuilder.CloseComponent();
                }
            };

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "p-2 overflow-auto h-[calc(100%_-_30px)]");
            builder.OpenComponent<Table>(12);
            builder.AddComponentParameter(13, "OrderByName", false);
            // This is null until the first poll completes, because jsonDocument is only assigned
            // inside SetJson.
            builder.AddComponentParameter(14, "Element", jsonDocument?.RootElement);
            builder.AddComponentParameter(15, "HiddenColumns", hiddenColumns);
            builder.AddComponentParameter(16, "ExcludedSearchColumns", excludedSearchColumns);
            builder.AddComponentParameter(17, "RowActions", rowActions);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Runs as the timer callback and ignores the state argument. Any exception is written to
        /// stderr and leaves the previously built document on screen until the next tick.
        /// </summary>
        private async void SetJson(object? state)
        {
            try
            {
                // Read LwrpAdverts
                json = await Http.GetStringAsync("api/advert");
                // If the body deserializes to null (a JSON null), an empty list is used so the
                // manual rows can still be shown.
                var advertsList = JsonSerializer.Deserialize<List<Dictionary<string, object>>>(json) ?? new List<Dictionary<string, object>>();
                var preparedAdverts = advertsList.Select(item =>
                {
                    var row = new Dictionary<string, object>();
                    // Missing keys become empty strings, so every API row has the same four keys
                    // as the manual rows.
                    row["Id"] = item.ContainsKey("id") ? item["id"] : "";
                    row["SOURCE"] = item.TryGetValue("address", out var val) ? val : "";
                    if (item.TryGetValue("lastSeen", out var lastSeenObj))
                    {
                        // A parsable value is converted to local time and shown in the "f" format
                        // (full date, short time). A value that does not parse is kept unchanged.
                        if (DateTime.TryParse(lastSeenObj?.ToString(), out var dt))
                        {
                            row["LAST SEEN"] = dt.ToLocalTime().ToString("f");
                        }
                        else
                        {
                            row["LAST SEEN"] = lastSeenObj;
                        }
                    }
                    else
                    {
                        row["LAST SEEN"] = "";
                    }
                    row["COUNT"] = item.TryGetValue("count", out var count) ? count : "";
                    return row;
                }).ToList();

                // Add manual adverts from dataService.Data.ManualAdverts
                var manualAdverts = new List<Dictionary<string, object>>();
                if (dataService.Data != null && dataService.Data.ManualAdverts != null)
                {
                    foreach (var manual in dataService.Data.ManualAdverts)
                    {
                        // The port is appended as ":port" only when it has a value. A null
                        // IpAddress with a port yields just ":port".
                        var source = manual.IpAddress ?? "";
                        if (manual.LwrpPort != null)
                        {
                            source += $":{manual.LwrpPort.Value}";
                        }
                        var row = new Dictionary<string, object>
                    {
                        { "SOURCE", source },
                        { "LAST SEEN", "static" },
                        { "COUNT", "static" },
                        { "Id", manual.Id }
                    };
                        manualAdverts.Add(row);
                    }
                }

                // Merge manual first then API adverts (preserving the row ordering)
                var mergedData = manualAdverts.Concat(preparedAdverts).ToList();
                // Serializing and then parsing the merged dictionaries turns them into the
                // JsonDocument form that the Table's Element parameter takes.
                var mergedJson = JsonSerializer.Serialize(mergedData);
                jsonDocument = JsonDocument.Parse(mergedJson);

                // Asks the component to re-render with the new document after each poll.
                StateHasChanged();

            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"Error in SetJson: {e.Message}");
            }
        }

        /// <summary>
        /// Acts only when the row has a non-empty string Id. On Yes it sends the remove command and
        /// closes the dialog even if the command threw. On No it just closes the dialog. The row is
        /// not removed here; the table changes only when a later poll rebuilds it.
        /// </summary>
        private void DeleteManualAdvert(JsonElement row)
        {
            try
            {
                // Retrieve the Id cell from the row
                if (row.TryGetProperty("Id", out var idElement))
                {
                    string? idStr = idElement.GetString();
                    if (!string.IsNullOrEmpty(idStr))
                    {
                        dialogService.ShowAreYouSure(
                            "Are you sure you want to delete this static advert?",
                            async () =>
                            {
                                try
                                {
                                    await apiService.SendCommandAsync(ApiCommand.Create().ManualAdvert(idStr).Remove());
                                }
                                catch (Exception e)
                                {
                                    Console.Error.WriteLine("Error in DeleteManualAdvert command: " + e.Message);
                                }
                                dialogService.CloseTopDialog();
                            },
                            () =>
                            {
                                dialogService.CloseTopDialog();
                            }
                        );
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Error in DeleteManualAdvert: " + e.Message);
            }
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // A due time of 0 runs the first poll immediately, and later polls follow every 1000
            // ms.
            timer = new System.Threading.Timer(SetJson, null, 0, 1000);
        }
        public void Dispose()
        {
            // Stops the polling once the component is removed. Without this call the timer would
            // keep calling SetJson.
            timer?.Dispose();
        }
    }
}
