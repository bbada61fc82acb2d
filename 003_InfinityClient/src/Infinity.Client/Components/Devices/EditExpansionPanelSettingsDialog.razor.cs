/*
 * Renders a settings form for one expansion panel by building the render tree by hand, and writes
 * every edit straight into the `Data` object the parent passes in. Name, web username and web
 * password are bound inputs, so each keystroke updates the DTO. Address, id and firmware are shown
 * read-only. Two toggles, for not rendering and for the web UI proxy, appear only for panels that
 * are not manual. The only local state is `passwordInputType`: the reveal span flips it, and it
 * drives both the password input's type and the span's label.
 */
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Components.Buttons;

namespace Infinity.Client.Components.Devices
{
    public class EditExpansionPanelSettingsDialog : ComponentBase
    {
        /// <summary>
        /// Edited in place: the binders and toggle callbacks assign to this object's properties, so
        /// the caller holding the same reference sees the changes. When it is null, only the two
        /// outer divs are rendered.
        /// </summary>
        [Parameter]
        public Shared.Dtos.ExpansionPanel? Data { get; set; }

        [Inject]
        private IStringLocalizer<Resource> localizer { get; set; }

        /// <summary>
        /// Holds the HTML input type for the password field: "password" masks the text and "text"
        /// shows it. Every new instance of the component starts masked.
        /// </summary>
        private string passwordInputType = "password";

        /// <summary>
        /// Blazor's diff matches frames by these sequence numbers, so each call site keeps a
        /// constant number across renders. Renumbering while editing changes how existing elements
        /// are matched on the next render.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex flex-grid w-full h-full p-3");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flex flex-col gap-1 w-full");

            // A null `Data` skips every field, leaving an empty form.
            if (Data != null)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "flex flex-row");
                builder.OpenElement(6, "label");
                builder.AddAttribute(7, "class", "min-w-[180px] text-right pr-4");
                builder.AddAttribute(8, "for", "name");
                builder.AddContent(9, localizer[Resource.name].Value);
                builder.CloseElement();
                builder.OpenElement(11, "input");
                builder.AddAttribute(12, "type", "text");
                builder.AddAttribute(13, "class", "w-full text-dashboard-input");
                builder.AddAttribute(14, "id", "name");
                // `FormatValue` turns the current value into the attribute string. The binder on
                // oninput writes each keystroke back into `Data.Name`, passing the current value
                // as the binder's existing value.
                builder.AddAttribute(15, "value", BindConverter.FormatValue(Data.Name));
                builder.AddAttribute(16, "oninput", EventCallback.Factory.CreateBinder(this, value => Data.Name = value, Data.Name));
                // Tells the renderer that the browser changes "value" through the oninput handler,
                // so it updates its own copy of the attribute rather than treating the user's
                // typing as stale.
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "flex flex-row");
                builder.OpenElement(20, "label");
                builder.AddAttribute(21, "class", "min-w-[180px] text-right pr-4");
                builder.AddAttribute(22, "for", "expansionUsername");
                builder.AddContent(23, localizer[Resource.username].Value);
                builder.CloseElement();
                builder.OpenElement(25, "input");
                builder.AddAttribute(26, "type", "text");
                builder.AddAttribute(27, "class", "w-full text-dashboard-input");
                builder.AddAttribute(28, "id", "expansionUsername");
                // "new-password" asks the browser not to fill in saved credentials for this field.
                builder.AddAttribute(29, "autocomplete", "new-password");
                builder.AddAttribute(30, "value", BindConverter.FormatValue(Data.WebUsername));
                builder.AddAttribute(31, "oninput", EventCallback.Factory.CreateBinder(this, value => Data.WebUsername = value, Data.WebUsername));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "flex flex-row");
                builder.OpenElement(35, "label");
                builder.AddAttribute(36, "class", "min-w-[180px] text-right pr-4");
                builder.AddAttribute(37, "for", "expansionPassword");
                builder.AddContent(38, localizer[Resource.password].Value);
                builder.CloseElement();
                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "relative w-full");
                builder.OpenElement(42, "input");
                // The type comes from the toggle state. After `TogglePasswordVisibility` runs, the
                // re-render swaps this attribute between "password" and "text" without touching
                // the bound value.
                builder.AddAttribute(43, "type", passwordInputType);
                builder.AddAttribute(44, "class", "w-full text-dashboard-input");
                builder.AddAttribute(45, "id", "expansionPassword");
                builder.AddAttribute(46, "autocomplete", "new-password");
                builder.AddAttribute(47, "value", BindConverter.FormatValue(Data.WebPassword));
                builder.AddAttribute(48, "oninput", EventCallback.Factory.CreateBinder(this, value => Data.WebPassword = value, Data.WebPassword));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.OpenElement(50, "span");
                // An `EventCallback` created with `this` as receiver re-renders this component
                // after the handler, which is what refreshes both the input type and the span
                // text.
                builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePasswordVisibility));
                builder.AddAttribute(52, "class", "absolute inset-y-0 right-0 p-1 m-1 text-xs flex items-center cursor-pointer border rounded");
                builder.AddAttribute(53, "style", "color: fieldtext");
                // The span text names the action the click will perform, not the current state.
                builder.AddContent(54, GetPasswordInputIcon());
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(55, "div");
                builder.AddAttribute(56, "class", "flex flex-row");
                // This label is fixed markup and is not taken from the localizer, unlike the rows
                // above.
                builder.AddMarkupContent(57, "<label class=\"min-w-[180px] text-right pr-4\" for=\"address\">Address</label>");
                builder.OpenElement(58, "label");
                builder.AddAttribute(59, "class", "w-full");
                builder.AddAttribute(60, "id", "address");
                // The address is displayed as text only; nothing in this form changes it.
                builder.AddContent(61, Data.IpAddress);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(62, "div");
                builder.AddAttribute(63, "class", "flex flex-row");
                builder.OpenElement(64, "label");
                builder.AddAttribute(65, "class", "min-w-[180px] text-right pr-4");
                builder.AddAttribute(66, "for", "id");
                builder.AddContent(67, localizer[Resource.id].Value);
                builder.CloseElement();
                builder.OpenElement(69, "label");
                builder.AddAttribute(70, "class", "w-full");
                builder.AddAttribute(71, "id", "id");
                builder.AddContent(72, Data.Id);
                builder.CloseElement();
                builder.CloseElement();
            }

            // When `Data` is null, `Data?.Firmware` yields null and the row is skipped, so the
            // later `Data.Firmware` is reached only with a non-null `Data`. An empty firmware
            // string also hides the row.
            if (!string.IsNullOrEmpty(Data?.Firmware))
            {
                builder.OpenElement(73, "div");
                builder.AddAttribute(74, "class", "flex flex-row");
                builder.OpenElement(75, "label");
                builder.AddAttribute(76, "class", "min-w-[180px] text-right pr-4");
                builder.AddAttribute(77, "for", "firmware");
                builder.AddContent(78, localizer[Resource.firmware].Value);
                builder.CloseElement();
                builder.OpenElement(80, "label");
                builder.AddAttribute(81, "class", "w-full");
                builder.AddAttribute(82, "id", "firmware");
                builder.AddContent(83, Data.Firmware);
                builder.CloseElement();
                builder.CloseElement();
            }

            // Manual panels get neither toggle; both toggles write their new value straight into
            // `Data`.
            if (Data != null && !Data.IsManual)
            {
                builder.OpenElement(84, "div");
                builder.AddAttribute(85, "class", "flex flex-row");
                builder.AddMarkupContent(86, "<label class=\"min-w-[180px] text-right pr-4\" for=\"donotrender\">Do not render</label>");
                builder.OpenComponent<ToggleButton>(87);
                // With `AutoToggle` set, the button flips its own state on click. `ValueChanged`
                // then copies the new bool into the DTO.
                builder.AddComponentParameter(88, "AutoToggle", true);
                builder.AddComponentParameter(89, "Value", Data.DoNotRender);
                builder.AddComponentParameter(90, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Data.DoNotRender = value));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(92, "div");
                builder.AddAttribute(93, "class", "flex flex-row");
                builder.AddMarkupContent(94, "<label class=\"min-w-[180px] text-right pr-4\" for=\"useproxy\">WEB UI proxy</label>");
                builder.OpenComponent<ToggleButton>(95);
                builder.AddComponentParameter(96, "AutoToggle", true);
                builder.AddComponentParameter(97, "Value", Data.UseProxy);
                builder.AddComponentParameter(98, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Data.UseProxy = value));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        private string GetPasswordInputIcon()
        {
            // The label is "show" while the text is masked and "hide" while it is visible.
            return passwordInputType == "password" ? "show" : "hide";
        }

        private void TogglePasswordVisibility()
        {
            // Each call flips between the two types: "password" becomes "text", and anything else
            // becomes "password".
            passwordInputType = passwordInputType == "password" ? "text" : "password";
        }
    }
}
