/*
 * Shows a database management page with counters built from DataService's data, Save and Load
 * buttons, and a tab control that shows the server's database JSON both as a tree and as raw text.
 * SetJson fetches that JSON, keeps the raw string for the raw tab and for download, and parses it
 * for the tree; it runs on initialisation and on Refresh. Load goes through JavaScript: a file
 * dialog gets a reference to this component and calls UploadJsonFromJs with the file's text, which
 * is posted to the server before the view reloads.
 */
using Infinity.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System.Net.Http.Json;
using System.Text.Json;
using Infinity.Client.Components.Buttons;
using Infinity.Client.Components.Json;
using Infinity.Shared;
using Infinity.Shared.Helpers;

namespace Infinity.Client.Components.Debug
{
    public class ServerDataViewer : ComponentBase
    {
        [Inject]
        private IJSRuntime jsRuntime { get; set; }

        [Inject]
        private DialogService dialogService { get; set; }

        [Inject]
        private ApiService apiService { get; set; }
        
        [Inject]
        private HttpClient Http { get; set; }
        
        [Inject]
        DataService dataService { get; set; }
        
        /// <summary>
        /// Raw text of the last fetched database; it is null until a fetch succeeds.
        /// </summary>
        string json { get; set; }
        
        /// <summary>
        /// While this is null, the Interactive tab renders an empty area.
        /// </summary>
        JsonDocument jsonDocument; 
        
        /// <summary>
        /// Intercom counts skip manual entries and entries tied to a scene: an intercom with
        /// IsManual false, an empty SceneId and Type Panel counts here, but the same intercom with
        /// a SceneId does not. VirtualPanels adds commentary panels and virtual panels together.
        /// </summary>
        int MainPanels => dataService.Data.Intercoms.Count(x => !x.IsManual && string.IsNullOrEmpty(x.SceneId) && x.Type ==  Shared.Dtos.IntercomTypes.Panel);
        int VirtualPanels => dataService.Data.Intercoms.Count(x => !x.IsManual && string.IsNullOrEmpty(x.SceneId) && (x.Type == Shared.Dtos.IntercomTypes.CommentaryPanel || x.Type == Shared.Dtos.IntercomTypes.VirtualPanel));
        int Beltpacks => dataService.Data.Intercoms.Count(x => !x.IsManual && string.IsNullOrEmpty(x.SceneId) && x.Type == Shared.Dtos.IntercomTypes.Beltpack);
        /// <summary>
        /// Expansion panels come from their own collection and are filtered only on IsManual, not
        /// on scene.
        /// </summary>
        int ExpansionPanels => dataService.Data.ExpansionPanels.Count(x => !x.IsManual && x.Type == Shared.Dtos.IntercomTypes.ExpansionPanel);
        int DesktopPanels => dataService.Data.Intercoms.Count(x => !x.IsManual && string.IsNullOrEmpty(x.SceneId) && x.Type == Shared.Dtos.IntercomTypes.DesktopPanel);
        int GroupsCount => dataService.Data.Groups.Count(x => string.IsNullOrEmpty(x.SceneId));
        int IfbsCount => dataService.Data.Ifbs.Count(x => string.IsNullOrEmpty(x.SceneId));
        int PartyLinesCount => dataService.Data.PartyLines.Count(x => string.IsNullOrEmpty(x.SceneId));
        int VirtualPortsCount => dataService.Data.VirtualPorts.Count(x => string.IsNullOrEmpty(x.SceneId));
        /// <summary>
        /// Zones and scenes are counted without any filter.
        /// </summary>
        int ZoneCount => dataService.Data.Zones.Count();
        int Inputs => dataService.Data.Sources.Where(x => string.IsNullOrEmpty(x.SceneId)).Count();
        int Outputs => dataService.Data.Destinations.Where(x => string.IsNullOrEmpty(x.SceneId)).Count();
        int Scenes => dataService.Data.Scenes.Count;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The counters are recomputed on every render, so they follow DataService's current
            // data.
            var stats = new (string Label, int Value)[]
            {
                ("Main Panels", MainPanels),
                ("Desktop Panels", DesktopPanels),
                ("Virtual Panels", VirtualPanels),
                ("Beltpacks", Beltpacks),
                ("Expansion Panels", ExpansionPanels),
                ("Groups", GroupsCount),
                ("IFBs", IfbsCount),
                ("Party Lines", PartyLinesCount),
                ("Virtual Ports", VirtualPortsCount),
                ("Scenes", Scenes),
                ("Zones", ZoneCount),
                ("Inputs", Inputs),
                ("Outputs", Outputs)
            };

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dashboard-background text-white p-4 flex flex-col h-full");
            builder.AddMarkupContent(2, "<h1 class=\"text-2xl font-bold mb-1\">Database Management</h1>");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "mb-4");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "flex space-x-4 overflow-x-auto");
            // Each iteration reuses sequence numbers 7 to 14, which Blazor allows for content
            // repeated by a loop.
            foreach (var stat in stats)
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "bg-gray-800 rounded p-4 flex-shrink-0 min-w-[150px]");
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "text-sm text-gray-400");
                builder.AddContent(11, stat.Label);
                builder.CloseElement();
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "text-2xl font-bold");
                builder.AddContent(14, stat.Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "mb-4 flex flex-row gap-2");
            // Save downloads whatever JSON was fetched last.
            AddButton(builder, 17, "Save", DownloadJson, "sceneSnapshot");
            AddButton(builder, 18, "Load", TriggerFileUpload, "uploadSnapshot");
            builder.CloseElement();

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "h-[calc(100%-220px)] w-full overflow-auto");
            builder.OpenComponent<TabControl>(21);
            builder.AddComponentParameter(22, "class", "h-full");
            // TabBoxItem fills the tab control's header area; here it holds a Refresh button that
            // fetches the JSON again.
            builder.AddAttribute(23, "TabBoxItem", (RenderFragment)(tabBox =>
            {
                tabBox.OpenElement(24, "div");
                tabBox.AddAttribute(25, "class", "flex flex-row gap-1");
                AddButton(tabBox, 26, "Refresh", SetJson, "sceneSnapshot");
                tabBox.CloseElement();
            }));
            builder.AddAttribute(27, "ChildContent", (RenderFragment)(tabs =>
            {
                tabs.OpenComponent<TabPage>(28);
                tabs.AddComponentParameter(29, "Title", "Interactive");
                tabs.AddAttribute(30, "ChildContent", (RenderFragment)(page =>
                {
                    page.OpenElement(31, "div");
                    page.AddAttribute(32, "class", "h-full flex flex-col");
                    page.OpenElement(33, "div");
                    page.AddAttribute(34, "class", "flex-grow overflow-auto mt-2");
                    if (jsonDocument != null)
                    {
                        page.OpenComponent<TreeNode>(35);
                        page.AddComponentParameter(36, "Element", (JsonElement?)jsonDocument.RootElement);
                        page.CloseComponent();
                    }
                    page.CloseElement();
                    page.CloseElement();
                }));
                tabs.CloseComponent();

                tabs.OpenComponent<TabPage>(37);
                tabs.AddComponentParameter(38, "Title", "JSON");
                tabs.AddAttribute(39, "ChildContent", (RenderFragment)(page =>
                {
                    page.OpenElement(40, "div");
                    page.AddAttribute(41, "class", "h-full flex flex-col");
                    page.OpenElement(42, "div");
                    page.AddAttribute(43, "class", "p-2");
                    page.OpenElement(44, "pre");
                    page.AddAttribute(45, "class", "flex-grow overflow-auto");
                    page.AddContent(46, json);
                    page.CloseElement();
                    page.CloseElement();
                    page.CloseElement();
                }));
                tabs.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        private void AddButton(RenderTreeBuilder builder, int sequence, string text, Func<Task> onClick, string dataId)
        {
            // The region gives each button its own sequence-number space, so the 0 to 6 used
            // inside cannot collide with the caller's numbers.
            builder.OpenRegion(sequence);
            builder.OpenComponent<DashboardButton>(0);
            builder.AddComponentParameter(1, "BackgroundColour", "cyan-700");
            builder.AddComponentParameter(2, "BorderColour", "cyan-700");
            builder.AddComponentParameter(3, "ForegroundColour", "dashboard-text");
            builder.AddComponentParameter(4, "Text", text);
            builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create(this, onClick));
            builder.AddComponentParameter(6, "DataId", dataId);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// The string is stored before parsing, so invalid JSON from the server updates json while
        /// Parse throws and jsonDocument keeps the previous document.
        /// </summary>
        async Task SetJson()
        {
            // The relative path resolves against the HttpClient's base address.
            json = await Http.GetStringAsync($"Database");
            jsonDocument = JsonDocument.Parse(json);
            StateHasChanged();
        }
        
        /// <summary>
        /// Being async void, this returns to Blazor at the first await, so the first render runs
        /// with jsonDocument null; the StateHasChanged inside SetJson re-renders once the data
        /// arrives. Failures are only written to the console.
        /// </summary>
        protected override async void OnInitialized()
        {
            try
            {
                await SetJson();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to load JSON: " + ex.Message);
            }
            base.OnInitialized();
        }

        private async Task DownloadJson()
        {
            // Passes the text to the page's downloadFile function as data.json with a JSON content
            // type.
            await jsRuntime.InvokeVoidAsync("downloadFile", json , "application/json", "data.json");
        }
        
        [JSInvokable]
        public async Task UploadJsonFromJs(string jsonContent)
        {
            try
            {
                // Parsing first means a file that is not valid JSON throws and is logged before
                // any request is sent.
                var response = await Http.PostAsJsonAsync($"Database", JsonDocument.Parse(jsonContent).RootElement);
                
                if (response.IsSuccessStatusCode)
                {
                    // Only a successful post triggers SendHash and a reload; a rejected upload
                    // leaves the view unchanged and logs the server's response body.
                    await apiService.SendHash();
                    await SetJson();
                }
                else
                {
                    Console.WriteLine("Error uploading JSON: " + await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to upload JSON: " + ex.Message);
            }
        }

        private async Task TriggerFileUpload()
        {
            // This reference is what lets showFileDialog call UploadJsonFromJs on this instance.
            var dotnetHelper = DotNetObjectReference.Create(this);
            await jsRuntime.InvokeVoidAsync("showFileDialog", dotnetHelper);
        }
        
        /// <summary>
        /// Hands DialogService's are-you-sure prompt a callback that sends the system NUKE command
        /// through ApiService.
        /// </summary>
        void Nuke()
        {
            dialogService.ShowAreYouSure("This will wipe out all user created data, are you sure you want to do this?", async () =>
            {
               await apiService.SendCommandAsync(ApiCommand.Create().System("NUKE"));
            });
        }
    }
}
