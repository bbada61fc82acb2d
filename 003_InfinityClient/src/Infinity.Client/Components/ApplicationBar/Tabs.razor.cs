/*
 * Builds the application bar's tab list from the current user's rights and handles tab clicks,
 * including a logout that must be confirmed. The list is rebuilt whenever the state service or the
 * data service raises StateChange, so a change in rights shows up without a reload. Both
 * subscriptions are removed on dispose. A click on any tab other than Logout only sets the current
 * tab in the shared state.
 */
using Microsoft.AspNetCore.Components;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Helpers;
using Microsoft.JSInterop;

namespace Infinity.Client.Components.ApplicationBar
{
    public partial class Tabs : ComponentBase, IDisposable
    {
        public List<(string, ApplicationTabs)> AvailableTabs { get; set; }

        protected override void OnInitialized()
        {
            stateService.StateChange += StateChange;
            dataService.StateChange += StateChange;

            StateChange();
        }

        /// <summary>
        /// Rebuilds the list from scratch in a fixed order: System first, then Users and Settings
        /// for admins, Zones for admins or users with zones, and Logout last. For example, a
        /// non-admin with zones gets System, Zones, Logout, while an admin gets System, Users,
        /// Zones, Settings, Logout.
        /// </summary>
        private void StateChange()
        {
            AvailableTabs = new List<(string, ApplicationTabs)> { (localizer[Resource.system], ApplicationTabs.System) };

            if (apiService.IsAdmin() == true)
            {
                AvailableTabs.Add((localizer[Resource.users], ApplicationTabs.Admin));
            }

            if (apiService.IsAdmin() == true || userService.HasZones() == true)
            {
                AvailableTabs.Add((localizer[Resource.zones], ApplicationTabs.Zones));
            }

            if (apiService.IsAdmin() == true)
            {
                AvailableTabs.Add((localizer[Resource.settings], ApplicationTabs.Settings));
            }

            AvailableTabs.Add((localizer[Resource.logout], ApplicationTabs.Logout));

            StateHasChanged();
        }

        void IDisposable.Dispose()
        {
            stateService.StateChange -= StateChange;
            dataService.StateChange -= StateChange;
        }

        private void DivClicked(ApplicationTabs tab)
        {
            if (tab == ApplicationTabs.Logout)
            {
                // Runs only after the user confirms. Local data and the current user are cleared
                // before the server is told. The client is then marked unauthorized before the JWT
                // cookie is deleted and the login page opens in the same window.
                Action yesAction = async () =>
                {
                    dataService.Data = new();
                    apiService.CurrentUser = null;

                    // Inform the server that we have logged out. This so that we can then remove 
                    // the cookie as no cookie manipulation can be done in Blazor WASM mode
                    await apiService.SendCommandAsync(ApiCommandHelpers.Logout(ApiCommandHelpers.Security(ApiCommand.Create())));

                    string externalUrl = "./login";

                    commandPipelineService.Authorized = false;
                    await JSRuntime.InvokeVoidAsync("cookieInterop.deleteCookie", "Infinity.Dashboard.jwtToken");
                    await JSRuntime.InvokeVoidAsync("open", externalUrl, "_self");
                };

                var noAction = () => { return; };

                dialogService.ShowAreYouSure("Are you sure you want to log out?", yesAction, noAction);
            }
            else
            {
                stateService.CurrentApplicationTab = tab;
            }

            // Raised for every click, including a Logout click before its dialog has been
            // answered.
            stateService.StateChanged();
        }

        [Inject] private CommandPipelineService commandPipelineService { get; set; }
        [Inject] private UserService userService { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private ApiService apiService { get; set; }
        [Inject] private DialogService dialogService { get; set; }
        [Inject] private Microsoft.Extensions.Localization.IStringLocalizer<Resource> localizer { get; set; }
        [Inject] private DataService dataService { get; set; }
        [Inject] private StateService stateService { get; set; }
    }
}
