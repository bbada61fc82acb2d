/*
 * Renders a full-screen login form directly through BuildRenderTree rather than Razor markup. At
 * initialization the username is loaded from the "user" cookie. The inputs write their values back
 * into Username and Password through change binders. Clicking Login, or pressing Enter in the
 * password box, calls OnLogin. OnLogin passes both values to the parent's OnLoginClick and then
 * remembers a non-empty username in the cookie. A Cancel button, shown only when ShowCancel is
 * true, raises OnCloseClick.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Infinity.Client.Components.Security
{
    public class UserLogin : ComponentBase
    {
        /// <summary>
        /// Cookie store, read once in OnInitializedAsync and written after each login attempt that
        /// has a non-empty username.
        /// </summary>
        [Inject]
        private ICookie cookie { get; set; }

        [Parameter]
        public string Username { get; set; }
        [Parameter]
        public EventCallback<string> UsernameChanged { get; set; }
        [Parameter]
        public string Password { get; set; }
        [Parameter]
        public EventCallback<string> PasswordChanged { get; set; }
        [Parameter]
        public bool ShowCancel { get; set; } = true;
        [Parameter]
        public EventCallback<LoginEventArgs> OnLoginClick { get; set; }
        [Parameter]
        public EventCallback<Task> OnCloseClick { get; set; }
        protected override async Task OnInitializedAsync()
        {
            // Runs after parameters are set, so the cookie value replaces any Username the parent
            // passed in.
            Username = await cookie.GetValue("user", string.Empty);
        }

        public async Task OnLogin()
        {
            // The parent's handler is awaited first, so if it throws, the cookie write below never
            // happens.
            await OnLoginClick.InvokeAsync(new LoginEventArgs { Username = Username, Password = Password });
            // A null or empty username leaves the previously remembered cookie value untouched.
            if (!string.IsNullOrEmpty(Username))
            {
                await cookie.SetValue("user", Username);
            }
        }

        public void OnClose()
        {
            // The returned task is not awaited, so this method returns before the parent's close
            // handler finishes.
            OnCloseClick.InvokeAsync();
        }

        public async Task KeyDown(KeyboardEventArgs e)
        {
            // Code names the physical key, so both the main Enter key and the keypad Enter key
            // submit.
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                await OnLogin();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Shared by the username and password inputs so both render with identical styling.
            const string inputClass = "shadow appearance-none border rounded w-full py-2 px-3 text-gray-700 leading-tight focus:outline-none focus:shadow-outline";

            // Sequence numbers are fixed literals per source position; Blazor's diff matches
            // frames by them between renders, so they must stay constant and unique.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "fixed w-full h-full top-0 left-0 flex items-center justify-center bg-dashboard-background");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "w-full max-w-sm");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "bg-dashboard-item rounded shadow-md p-8");
            // Markup content is inserted as raw HTML, not as escaped text.
            builder.AddMarkupContent(6, "<img src=\"LogoBlack2.png\" height=\"100px\">\n            ");

            // Username field
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "mb-4");
            builder.AddMarkupContent(9, "<label class=\"block text-gray-700 text-sm font-bold mb-2\" for=\"username\">\n                    Username:\n                </label>\n                ");
            builder.OpenElement(10, "input");
            builder.AddAttribute(11, "class", inputClass);
            builder.AddAttribute(12, "id", "username");
            builder.AddAttribute(13, "type", "text");
            builder.AddAttribute(14, "value", BindConverter.FormatValue(Username));
            // The binder assigns Username on the change event, which the browser raises when the
            // edit is committed, not on each keystroke.
            builder.AddAttribute(15, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => Username = value, Username));
            // Marks the value attribute as updated by the preceding onchange handler, so the
            // renderer keeps the DOM value and the field in sync.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(16, "\n            ");

            // Password field
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "mb-4");
            builder.AddMarkupContent(19, "<label class=\"block text-gray-700 text-sm font-bold mb-2\" for=\"password\">\n                    Password:\n                </label>\n                ");
            builder.OpenElement(20, "input");
            builder.AddAttribute(21, "class", inputClass);
            // Focus starts on the password box, since the username may already be filled from the
            // cookie.
            builder.AddAttribute(22, "autofocus");
            builder.AddAttribute(23, "id", "password");
            builder.AddAttribute(24, "type", "password");
            // Only the password input handles keydown, so Enter in the username box does not log
            // in.
            builder.AddAttribute(25, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyDown));
            builder.AddAttribute(26, "value", BindConverter.FormatValue(Password));
            builder.AddAttribute(27, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => Password = value, Password));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(28, "\n            ");

            // Buttons
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "flex items-center justify-between");
            builder.OpenElement(31, "button");
            builder.AddAttribute(32, "class", "bg-blue-500 hover:bg-blue-700 text-white font-bold py-2 px-4 rounded focus:outline-none focus:shadow-outline");
            builder.AddAttribute(33, "type", "button");
            builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnLogin));
            builder.AddMarkupContent(35, "\n                    Login\n                ");
            builder.CloseElement();
            // The numbers 36–39 stay fixed inside the conditional, so toggling ShowCancel only
            // adds or removes the button's frames.
            if (ShowCancel)
            {
                builder.OpenElement(36, "button");
                builder.AddAttribute(37, "class", "inline-block align-baseline font-bold text-sm text-blue-500 hover:text-blue-800");
                builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
                builder.AddMarkupContent(39, "\n                        Cancel\n                    ");
                builder.CloseElement();
            }
            // Closes the button row; the three closes below end the card, the width wrapper and
            // the overlay, in reverse of their opening order.
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
