/*
 * Lays out the main dashboard: a drop-target container holding status banners, the application
 * bar, the body of the tab StateService marks as current, and an overlay when API transactions
 * stall. Two things trigger re-renders: StateService's StateChange event, and a 500 ms timer that
 * polls ApiService's outstanding transactions and re-renders only when the overlay should appear
 * or disappear. OnInitialized starts both, and Dispose releases both.
 */
using Infinity.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Infinity.Shared.Dtos;

namespace Infinity.Client.Components.DashboardLayout
{
    public class DashboardLayout : ComponentBase, IDisposable
    {
        [Inject] private ApiService apiService { get; set; }
        
        [Inject] private DataService dataService { get; set; }

        [Inject] private NavigationManager navigationManager { get; set; } = null!;

        [Inject] private HttpClient httpClient { get; set; } = null!;

        [Inject] private ConfigService configService { get; set; } = null!;
        
        [Inject] private IStringLocalizer<ResourceFiles.Resource> localizer { get; set; }
        
        [Parameter]
        public Data Database { get; set; }

        [Inject] private DragDropService dragDropService { get; set; }

        [Inject] private StateService stateService {get;set; }

        private System.Threading.Timer? checkTimer;
        /// <summary>
        /// Written only by the timer callback and read while rendering.
        /// </summary>
        private bool showUpdateOverlay = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // While the server restarts, only the notice is rendered, and the method returns
            // before the outer div is opened, so no app bar, tab body or overlay appears.
            if (stateService.IsServerRestarting)
            {
                builder.AddMarkupContent(0, "<div class=\"w-screen h-full flex flex-col bg-dashboard-background\">The server is currently restarting, we'll redirect you to the login page when it's done.</div>");
                return;
            }

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "w-screen h-screen flex flex-col bg-dashboard-titlebar");
            // A plain string attribute becomes inline JavaScript; cancelling dragover is what lets
            // the browser accept a drop, so without it the ondrop handler would never fire.
            builder.AddAttribute(3, "ondragover", "event.preventDefault();");
            builder.AddAttribute(4, "dropzone", "can-drop");
            // The drag event arguments are discarded; OnDrop only tells DragDropService that a
            // drop happened.
            builder.AddAttribute(5, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, OnDrop));

            // Both banners need ingest to be incomplete, and IsMigrating picks which one shows;
            // once IsIngestComplete is true, neither is rendered.
            if (!dataService.Data.IsIngestComplete && !dataService.Data.IsMigrating)
            {
                builder.AddMarkupContent(6, "<div class=\"bg-blue-300 text-white\">Initial network scan is not yet complete, changes will not be uploaded to panels and admin features are disabled.</div>");
            }

            if (!dataService.Data.IsIngestComplete && dataService.Data.IsMigrating)
            {
                builder.AddMarkupContent(7, "<div class=\"bg-green-300 text-white\">We're busy upgrading your previous install, changes will not be uploaded to panels and admin features are disabled.</div>");
            }

            builder.OpenComponent<ApplicationBar.ApplicationBar>(8);
            builder.AddComponentParameter(9, "Database", Database);
            builder.CloseComponent();

            // A tab value without a case renders only the app bar. The System body subtracts 30px
            // from its height to leave room for the bar.
            switch (stateService.CurrentApplicationTab)
            {
                case ApplicationTabs.System:
                    builder.OpenElement(10, "div");
                    builder.AddAttribute(11, "class", "flex flex-row h-[calc(100%_-_30px)]");
                    builder.OpenComponent<DashboardLayoutLeft>(12);
                    builder.CloseComponent();
                    builder.OpenComponent<DashboardLayoutRight>(13);
                    builder.CloseComponent();
                    builder.CloseElement();
                    break;
                case ApplicationTabs.Zones:
                    builder.OpenElement(14, "div");
                    builder.AddAttribute(15, "class", "h-full w-full");
                    builder.OpenComponent<ZonesLayout>(16);
                    builder.CloseComponent();
                    builder.CloseElement();
                    break;
                case ApplicationTabs.Admin:
                    builder.OpenElement(17, "div");
                    builder.AddAttribute(18, "class", "h-full w-full");
                    builder.OpenComponent<AdminLayout>(19);
                    builder.AddComponentParameter(20, "Database", Database);
                    builder.CloseComponent();
                    builder.CloseElement();
                    break;
                case ApplicationTabs.Settings:
                    builder.OpenElement(21, "div");
                    builder.AddAttribute(22, "class", "h-full w-full");
                    builder.OpenComponent<SettingsLayout>(23);
                    builder.CloseComponent();
                    builder.CloseElement();
                    break;
            }

            // It is rendered last and absolutely positioned, so it covers the tab body instead of
            // pushing it down.
            if (showUpdateOverlay)
            {
                builder.AddMarkupContent(24, "<div class=\"absolute w-full h-full bg-black bg-opacity-25 flex items-center justify-center min-h-screen\"><div class=\"bg-white p-10 rounded-lg shadow-lg\"><h1 class=\"text-gray-800 text-xl font-semibold\">Device configuration is being updated</h1></div></div>");
            }

            builder.CloseElement();
        }
        
        protected override void OnInitialized()
        {
            // Dispose removes this handler so the service stops re-rendering a removed component.
            stateService.StateChange += StateHasChanged;
            StartTimer();
        }

        /// <summary>
        /// The zero due time runs the first check at once; later checks run every 500 ms on a
        /// thread-pool thread.
        /// </summary>
        private void StartTimer()
        {
            // start a timer for every 500ms to check for outstanding API transactions
            checkTimer = new System.Threading.Timer(CheckTransactions, null, 0, 500);
        }
        
        private void CheckTransactions(object? state)
        {
            var now = DateTime.UtcNow;
            // Each value is a transaction's start time. For example, a transaction started at
            // 12:00:00.0 and checked at 12:00:02.5 is 2.5 s old, which is over 2, so the overlay
            // shows; an empty collection hides it.
            bool shouldShowOverlay = apiService.OutstandingTransactions.Any(kvp => (now - kvp.Value).TotalSeconds > 2);

            // Update the overlay state only if it changes to minimize re-renders
            if (shouldShowOverlay != showUpdateOverlay)
            {
                showUpdateOverlay = shouldShowOverlay;
                // The timer thread is outside the renderer's context, so the re-render is
                // marshalled through InvokeAsync.
                InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Disposing the timer stops further CheckTransactions calls after the component is
        /// removed.
        /// </summary>
        void IDisposable.Dispose()
        {
            stateService.StateChange -= StateHasChanged;
            checkTimer?.Dispose();
        }

        
        public async Task OnDrop() => await dragDropService.Dropped();
    }
}
