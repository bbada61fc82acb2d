/*
 * Renders a dialog for creating or editing one user and sends the result to the API. The User
 * parameter sets the mode. A null or empty Id means a new user: the title and first button change,
 * and a password becomes required. The password and its confirmation are kept only in component
 * fields. SaveClicked hashes them into the User with a fresh salt. OnInitialized copies the user's
 * lock state into isUserBlocked so the toggle edits a copy, and SaveClicked writes that copy back
 * only to clear a lock.
 */
using Infinity.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Infinity.Client.ResourceFiles;
using Infinity.Shared.Dtos;
using Infinity.Shared;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Infinity.Client.Components.Dialogs;
using Infinity.Client.Components.Buttons;
using Infinity.Shared.Tools;

namespace Infinity.Client.Components.Users {
    public class AddUserDialog : Microsoft.AspNetCore.Components.ComponentBase {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<TwoButtonDialog>(0);
            // The title is the localized add or edit word followed by "User", chosen by IsNewUser
            // on every render.
            __builder.AddComponentParameter(1, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>($"{localizer[IsNewUser() ? Resource.add : Resource.edit]} User")
);
            __builder.AddComponentParameter(2, "Button1Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>($"{localizer[ IsNewUser() ? Resource.add : Resource.update]}")
);
            __builder.AddComponentParameter(3, "Button2Text", "Cancel");
            // The first button is enabled only when the two password fields match; a new user also
            // needs a non-empty password. Example: a new user with both fields empty gets false,
            // so Add is disabled. An existing user with both fields empty gets true, which saves
            // without changing the password. A new user with "abc" and "abc" gets true.
            __builder.AddComponentParameter(4, "IsButton1Enabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>((!IsNewUser() || !string.IsNullOrEmpty(password)) && password == confirmPassword)
);
            // TwoButtonDialog decides when SaveClicked runs; this component only supplies the
            // callback.
            __builder.AddComponentParameter(5, "OnButton1Click", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Threading.Tasks.Task>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Threading.Tasks.Task>(this, new System.Func<System.Threading.Tasks.Task>(this.SaveClicked))
));
            __builder.AddAttribute(6, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                // With a null User the dialog body is left empty, but the dialog and its buttons
                // still render.
                if(this.User != null) {
                __builder2.OpenElement(7, "div");
                __builder2.AddAttribute(8, "class", "p-5 rounded-lg grow flex grow flex-row min-w-[400px]");
                __builder2.OpenElement(9, "div");
                __builder2.AddAttribute(10, "class", "grow");
                __builder2.OpenElement(11, "div");
                __builder2.AddAttribute(12, "class", "mt-4");
                __builder2.AddMarkupContent(13, "<label class=\"block font-medium mb-2\">Name:</label>\r\n                    ");
                __builder2.OpenElement(14, "input");
                __builder2.AddAttribute(15, "class", "p-2 rounded-lg text-dashboard-input w-full");
                __builder2.AddAttribute(16, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(this.User.FullName));
                // Binding with onchange writes FullName straight into the User object when the
                // input's value is committed, not on each keystroke.
                __builder2.AddAttribute(17, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter(__value => this.User.FullName = __value, this.User.FullName), default));
                __builder2.SetUpdatesAttributeName("value");
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(18, "\r\n                ");
                __builder2.OpenElement(19, "div");
                __builder2.AddAttribute(20, "class", "mt-4");
                __builder2.AddMarkupContent(21, "<label class=\"block font-medium mb-2\">Username:</label>\r\n                    ");
                __builder2.OpenElement(22, "input");
                __builder2.AddAttribute(23, "class", "p-2 rounded-lg text-dashboard-input w-full");
                __builder2.AddAttribute(24, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(this.User.Username));
                __builder2.AddAttribute(25, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter(__value => this.User.Username = __value, this.User.Username), default));
                __builder2.SetUpdatesAttributeName("value");
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(26, "\r\n\r\n                ");
                __builder2.OpenElement(27, "div");
                __builder2.AddAttribute(28, "class", "mt-4");
                __builder2.AddMarkupContent(29, "<label class=\"block font-medium mb-2\">Password:</label>\r\n                    ");
                __builder2.OpenElement(30, "div");
                __builder2.AddAttribute(31, "class", "relative");
                __builder2.OpenElement(32, "input");
                // Both password inputs read the same passwordInputType, so clicking either
                // show/hide span reveals or masks both fields together.
                __builder2.AddAttribute(33, "type", passwordInputType);
                __builder2.AddAttribute(34, "class", "p-2 rounded-lg text-dashboard-input w-full pr-10");
                __builder2.AddAttribute(35, "placeholder", "New password");
                __builder2.AddAttribute(36, "autocomplete", "new-password");
                __builder2.AddAttribute(37, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(password));
                // Binding with oninput updates password on every keystroke, so the button state
                // and the mismatch label change while the user types.
                __builder2.AddAttribute(38, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter(__value => password = __value, password), default));
                __builder2.SetUpdatesAttributeName("value");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(39, "\r\n                        ");
                __builder2.OpenElement(40, "span");
                __builder2.AddAttribute(41, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Action(this.TogglePasswordVisibility)));
                __builder2.AddAttribute(42, "class", "absolute inset-y-0 right-0 p-1 m-1 text-xs flex items-center cursor-pointer border rounded");
                __builder2.AddAttribute(43, "style", "color: fieldtext");
                __builder2.AddContent(44, GetPasswordInputIcon());
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(45, "\r\n\r\n                ");
                __builder2.OpenElement(46, "div");
                __builder2.AddAttribute(47, "class", "mt-4");
                __builder2.AddMarkupContent(48, "<label class=\"block font-medium mb-2\">Confirm Password:</label>\r\n                    ");
                __builder2.OpenElement(49, "div");
                __builder2.AddAttribute(50, "class", "relative");
                __builder2.OpenElement(51, "input");
                __builder2.AddAttribute(52, "type", passwordInputType);
                __builder2.AddAttribute(53, "class", "p-2 rounded-lg text-dashboard-input w-full pr-10");
                __builder2.AddAttribute(54, "placeholder", "New password");
                __builder2.AddAttribute(55, "autocomplete", "new-password");
                __builder2.AddAttribute(56, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(confirmPassword));
                __builder2.AddAttribute(57, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter(__value => confirmPassword = __value, confirmPassword), default));
                __builder2.SetUpdatesAttributeName("value");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(58, "\r\n                        ");
                __builder2.OpenElement(59, "span");
                __builder2.AddAttribute(60, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Action(this.TogglePasswordVisibility)));
                __builder2.AddAttribute(61, "class", "absolute inset-y-0 right-0 p-1 m-1 text-xs flex items-center cursor-pointer border rounded");
                __builder2.AddAttribute(62, "style", "color: fieldtext");
                __builder2.AddContent(63, GetPasswordInputIcon());
                __builder2.CloseElement();
                __builder2.CloseElement();
// The mismatch label appears whenever the two values differ, including while the confirmation is
// only partly typed.
if(password != confirmPassword) {
                __builder2.AddMarkupContent(64, "<label class=\"text-red-700\">Passwords must match</label>");
}
                __builder2.CloseElement();

// The lock toggle is shown only for an existing user who is currently locked out. SaveClicked acts
// on isUserBlocked only when User.IsLockedOut is true.
if(!IsNewUser() && this.User.IsLockedOut) {
                __builder2.OpenElement(65, "div");
                __builder2.AddAttribute(66, "class", "mt-4");
                __builder2.AddMarkupContent(67, "<label class=\"block font-medium mb-2\">Is Locked</label>\r\n                        ");
                __builder2.OpenComponent<ToggleButton>(68);
                __builder2.AddComponentParameter(69, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(isUserBlocked)
);
                __builder2.AddComponentParameter(70, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Boolean>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Boolean>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => isUserBlocked = __value, isUserBlocked))
));
                __builder2.CloseComponent();
                __builder2.CloseElement();
}
                __builder2.CloseElement();
                __builder2.CloseElement();
                }

            }
            ));
            __builder.CloseComponent();
        }

        [Inject] Microsoft.Extensions.Localization.IStringLocalizer<Resource> localizer { get; set; }
        [Parameter] public Shared.Dtos.User User { get; set; } = new Infinity.Shared.Dtos.User();
        [Inject] ApiService apiService { get; set; }
        
        /// <summary>
        /// Holds the pending lock state edited by the toggle, separate from User.IsLockedOut until
        /// SaveClicked applies it.
        /// </summary>
        private bool isUserBlocked { get; set; }

        


        private string password = "";
        
        private string passwordInputType = "password";
        private string confirmPassword = "";

        /// <summary>
        /// Runs once when the component is first initialized, so isUserBlocked starts from the lock
        /// state of the User given at that point.
        /// </summary>
        protected override void OnInitialized()
        {
            if(User != null)
            {
                isUserBlocked = User.IsLockedOut;
            }
            base.OnInitialized();
        }

        /// <summary>
        /// Gives the label for the visibility span: "show" while the fields are masked and "hide"
        /// while they show plain text.
        /// </summary>
        private string GetPasswordInputIcon()
        {
            return passwordInputType == "password" ? "show" : "hide";
        }
        
        private void TogglePasswordVisibility()
        {
            passwordInputType = passwordInputType == "password" ? "text" : "password";
        }

        private bool IsNewUser()
        {
            // A null User also counts as new, because the null-conditional yields null and
            // IsNullOrEmpty returns true.
            return string.IsNullOrEmpty(User?.Id);
        }

        private async Task SaveClicked()
        {
            if(User == null) return;
            
            // Repeats the button's match rule: on a mismatch it only writes to the console and
            // returns, so nothing is sent.
            if (password != confirmPassword)
            {
                Console.WriteLine("Passwords do not match.");
                return;
            }


            // A salt is made on every save but stored only together with a new hash. An empty
            // password or the exact text "****" leaves User.Password and User.Salt as they were.
            var salt = PasswordHashing.GenerateSalt();
            if (!string.IsNullOrEmpty(password) && password != "****")
            {
                User.Password = PasswordHashing.Hash(password, salt);
                User.Salt = salt;
            }

            // This only clears a lock. If the user was locked and the toggle is now off,
            // LoginAttempts resets to 0 and IsLockedOut becomes false. If the toggle was left on,
            // both values stay as they are.
            if (User.IsLockedOut && !isUserBlocked)
            {
                User.LoginAttempts = 0;
                User.IsLockedOut = isUserBlocked;
            }
            // A new user is sent as an Add command. An existing one is sent as an Update keyed by
            // User.Id. The call is awaited, so any exception from SendCommandAsync reaches the
            // dialog callback.
            if(IsNewUser())
            {
                await apiService.SendCommandAsync(ApiCommandHelpers.User(ApiCommand.Create()).Add(User));
            } else {
                await apiService.SendCommandAsync(ApiCommandHelpers.User(ApiCommand.Create(), User.Id).Update(User));
            }
        }
    }
}
