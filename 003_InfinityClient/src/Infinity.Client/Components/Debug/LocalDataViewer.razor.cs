/*
 * Shows a snapshot of DataService.Data as indented JSON in two tabs: an interactive tree built
 * from the parsed JsonDocument, and the raw text in a pre block. SetJson creates both the string
 * and the document from one serialization, on initialization and again on each Refresh click, so
 * both tabs always show the same snapshot. Download hands the current string to the JavaScript
 * function "downloadFile" with the type application/json and the name data.json.
 */
using System.Text.Json;
using Infinity.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Infinity.Client.Components.Debug;

public partial class LocalDataViewer : ComponentBase
{
    /// <summary>
    /// Holds the last snapshot text. It is not updated between Refresh clicks even if
    /// DataService.Data changes.
    /// </summary>
    private string json { get; set; }
    private JsonDocument jsonDocument;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "p-2 overflow-auto h-[calc(100%_-_30px)]");
        __builder.OpenComponent<Infinity.Client.Components.TabControl>(2);
        // The Download and Refresh buttons are passed to the TabControl as its TabBoxItem content,
        // apart from the tab pages.
        __builder.AddAttribute(3, "TabBoxItem", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenElement(4, "div");
            __builder2.AddAttribute(5, "class", "flex flex-row gap-1");
            __builder2.OpenComponent<Infinity.Client.Components.Buttons.DashboardButton>(6);
            __builder2.AddComponentParameter(7, "BackgroundColour", "cyan-700");
            __builder2.AddComponentParameter(8, "BorderColour", "cyan-700");
            __builder2.AddComponentParameter(9, "ForegroundColour", "dashboard-text");
            __builder2.AddComponentParameter(10, "Text", "Download");
            __builder2.AddComponentParameter(11, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, DownloadJson));
            __builder2.AddComponentParameter(12, "DataId", "sceneSnapshot");
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(13, "\n                ");
            __builder2.OpenComponent<Infinity.Client.Components.Buttons.DashboardButton>(14);
            __builder2.AddComponentParameter(15, "BackgroundColour", "cyan-700");
            __builder2.AddComponentParameter(16, "BorderColour", "cyan-700");
            __builder2.AddComponentParameter(17, "ForegroundColour", "dashboard-text");
            __builder2.AddComponentParameter(18, "Text", "Refresh");
            // Refresh re-snapshots the data. The EventCallback re-renders afterwards, so both tabs
            // update.
            __builder2.AddComponentParameter(19, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, SetJson));
            __builder2.AddComponentParameter(20, "DataId", "sceneSnapshot");
            __builder2.CloseComponent();
            __builder2.CloseElement();
        }
        ));
        __builder.AddAttribute(21, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenComponent<TabPage>(22);
            __builder2.AddComponentParameter(23, "Title", "Interactive");
            __builder2.AddAttribute(24, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                // OnInitialized fills jsonDocument before the first render, so this guard only
                // matters if SetJson failed.
                if (jsonDocument is not null) {
                    __builder3.OpenComponent<Infinity.Client.Components.Json.TreeNode>(25);
                    __builder3.AddComponentParameter(26, "Element", new JsonElement?(jsonDocument.RootElement));
                    __builder3.CloseComponent();
                }
            }
            ));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(27, "\n            ");
            __builder2.OpenComponent<TabPage>(28);
            __builder2.AddComponentParameter(29, "Title", "JSON");
            __builder2.AddAttribute(30, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.OpenElement(31, "pre");
                __builder3.AddContent(32, json);
                __builder3.CloseElement();
            }
            ));
            __builder2.CloseComponent();
        }
        ));
        __builder.CloseComponent();
        __builder.CloseElement();
    }

    [Inject] private IJSRuntime jsRuntime { get; set; }

    [Inject] private DataService dataService { get; set; } = default!;

    /// <summary>
    /// Serializes and then parses the same string so the tree and the raw text cannot drift apart.
    /// A serialization error propagates to the caller uncaught.
    /// </summary>
    private void SetJson()
    {
        var options = new JsonSerializerOptions
        {
            WriteIndented = true
        };

        json = JsonSerializer.Serialize(dataService.Data, options);
        jsonDocument = JsonDocument.Parse(json);
    }
    
    private async Task DownloadJson()
    {
        // Sends the string from the last SetJson call, so changes made after the last Refresh are
        // not in the file.
        await jsRuntime.InvokeVoidAsync("downloadFile", json, "application/json", $"data.json");
    }

    protected override void OnInitialized()
    {
        // Set JSON
        SetJson();
        base.OnInitialized();
    }
}
