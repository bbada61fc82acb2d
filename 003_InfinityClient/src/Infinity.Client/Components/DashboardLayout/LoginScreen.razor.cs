/*
 * Shows the login form without a cancel button and, when the user submits, sends a security login
 * command with the entered username and password through ApiService.
 */
using Infinity.Client.Components.Security;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Infinity.Client.Components.DashboardLayout
{
    public class LoginScreen : ComponentBase
    {
        [Inject]
        private ApiService apiService { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<UserLogin>(0);
            builder.AddComponentParameter(1, "ShowCancel", false);
            builder.AddComponentParameter(2, "OnLoginClick", EventCallback.Factory.Create<LoginEventArgs>(this, OnLogin));
            builder.CloseComponent();
        }

        /// <summary>
        /// A null event or an empty username or password sends nothing and reports nothing back;
        /// otherwise the command is built fluently and awaited.
        /// </summary>
        private async Task OnLogin(LoginEventArgs loginDetails)
        {
           // Verify the login event.
			if (loginDetails != null && !string.IsNullOrEmpty(loginDetails.Username) &&
                    !string.IsNullOrEmpty(loginDetails.Password))
            {
                await apiService.SendCommandAsync(ApiCommand.Create()
                .Security().Login().Username(loginDetails.Username).Password(loginDetails.Password));
            }
        }
    }
}
