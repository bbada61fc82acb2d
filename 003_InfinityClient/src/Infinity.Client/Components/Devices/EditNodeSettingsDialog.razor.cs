/*
 * Renders a settings form for one node and writes most edits straight into the `Node` passed in as
 * `Data`, so the caller's object holds the changes without any explicit save step in this
 * component. `OnInitialized` copies the node's key and text colours into the colour parameters and
 * into the preview fields. The two `ColourSelector`s are bound to the preview fields, and their
 * `ColourChanged` callbacks run the handlers that push the chosen colour back into the node. The
 * password field's visibility is kept in a single string that both the input type and the toggle
 * label read on each render.
 */
using Infinity.Client.Components.Buttons;
using Infinity.Client.ResourceFiles;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System;
using System.Linq.Expressions;

namespace Infinity.Client.Components.Devices;

public class EditNodeSettingsDialog : ComponentBase
{
    [Parameter]
    public Shared.Dtos.Node Data { get; set; }

    /// <summary>
    /// Overwritten from `Data` in `OnInitialized` and again on every key-colour change, so after
    /// the first render it follows the node rather than whatever value the parent passed.
    /// </summary>
    [Parameter]
    public string backgroundColour { get; set; }

    [Parameter]
    public string foregroundColour { get; set; }

    [Inject]
    private IStringLocalizer<Resource> localizer { get; set; }

    /// <summary>
    /// Two-way bound to the key-colour `ColourSelector`'s `Value`, so it can change without
    /// touching `Data`; only `OnBackgroundColourChanged` copies a colour into the node.
    /// </summary>
    public string previewBackgroundColour { get; set; }

    public string previewForegroundColour { get; set; }

    /// <summary>
    /// Used directly as the password input's `type` attribute, so it must stay either "password"
    /// (masked) or "text" (visible).
    /// </summary>
    private string passwordInputType = "password";

    /// <summary>
    /// Returns the label text for the toggle, which names the action a click performs: "show" while
    /// the password is masked, "hide" while it is visible.
    /// </summary>
    private string GetPasswordInputIcon()
    {
        return passwordInputType == "password" ? "show" : "hide";
    }

    /// <summary>
    /// Flips between the two input types; the re-render after the click event applies the new
    /// `type` and the new label together.
    /// </summary>
    private void TogglePasswordVisibility()
    {
        passwordInputType = passwordInputType == "password" ? "text" : "password";
    }

    /// <summary>
    /// Both branches store the value in the text-colour parameter, the node and the preview, so a
    /// null or empty colour also clears all three rather than being ignored.
    /// </summary>
    private void OnForegroundColourChanged(string value)
    {
        if (Data is not null)
        {
            if (!string.IsNullOrEmpty(value))
            {
                foregroundColour = Data.ForegroundColour = value;
                previewForegroundColour = value;
            }
            else
            {
                foregroundColour = previewForegroundColour = Data.ForegroundColour = value;
            }
        }

        // Runs even when `Data` is null, so the form still re-renders after the callback.
        StateHasChanged();
    }

    private void OnBackgroundColourChanged(string value)
    {
        if (Data is not null)
        {
            if (!string.IsNullOrEmpty(value))
            {
                backgroundColour = Data.BackgroundColour = value;
                previewBackgroundColour = value;
            }
            else
            {
                backgroundColour = previewBackgroundColour = Data.BackgroundColour = value;
            }
        }

        StateHasChanged();
    }

    /// <summary>
    /// Seeds the previews from the node so both selectors open on the node's current colours; with
    /// a null `Data` nothing is seeded and the previews stay null.
    /// </summary>
    protected override void OnInitialized()
    {
        if (Data is not null)
        {
            backgroundColour = Data.BackgroundColour;
            foregroundColour = Data.ForegroundColour;

            previewBackgroundColour = backgroundColour;
            previewForegroundColour = foregroundColour;

            base.OnInitialized();
        }
    }

    /// <summary>
    /// The integer passed to each builder call is a sequence number that Blazor's diffing uses to
    /// match frames between renders, so each must stay a unique, fixed literal in this method
    /// rather than a computed value.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex flex-grid w-full h-full p-3");

        // With no node only the empty outer padding `div` is rendered.
        if (Data is not null)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flex flex-col gap-1 w-full");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "flex flex-row");
            builder.OpenElement(6, "label");
            builder.AddAttribute(7, "class", "min-w-[180px] text-right pr-4");
            builder.AddAttribute(8, "for", "nodeUsername");
            builder.AddContent(9, localizer[Resource.username]);
            builder.CloseElement();
            builder.AddMarkupContent(10, "\n                ");
            builder.OpenElement(11, "input");
            builder.AddAttribute(12, "type", "text");
            builder.AddAttribute(13, "class", "w-full text-dashboard-input");
            builder.AddAttribute(14, "id", "nodeUsername");
            // "new-password" asks the browser not to fill these fields with saved login data.
            builder.AddAttribute(15, "autocomplete", "new-password");
            builder.AddAttribute(16, "value", BindConverter.FormatValue(Data.LwrpUsername));
            // Binding on `oninput` writes every keystroke into `Data.LwrpUsername` immediately
            // instead of waiting for the field to lose focus.
            builder.AddAttribute(17, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => Data.LwrpUsername = value, Data.LwrpUsername));
            // Tells the renderer that the browser itself changes `value`, so the diff compares
            // against the user's typed text rather than forcing the old value back.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(18, "\n            ");

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "flex flex-row");
            builder.OpenElement(21, "label");
            builder.AddAttribute(22, "class", "min-w-[180px] text-right pr-4");
            builder.AddAttribute(23, "for", "nodePassword");
            builder.AddContent(24, localizer[Resource.password]);
            builder.CloseElement();
            builder.AddMarkupContent(25, "\n                ");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "relative w-full");
            builder.OpenElement(28, "input");
            // Switching this between "password" and "text" is the only thing that masks or reveals
            // the typed password.
            builder.AddAttribute(29, "type", passwordInputType);
            builder.AddAttribute(30, "class", "w-full text-dashboard-input");
            builder.AddAttribute(31, "id", "nodePassword");
            builder.AddAttribute(32, "autocomplete", "new-password");
            builder.AddAttribute(33, "value", BindConverter.FormatValue(Data.LwrpPassword));
            builder.AddAttribute(34, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => Data.LwrpPassword = value, Data.LwrpPassword));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(35, "\n                    ");
            builder.OpenElement(36, "span");
            builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePasswordVisibility));
            builder.AddAttribute(38, "class", "absolute inset-y-0 right-0 p-1 m-1 text-xs flex items-center cursor-pointer border rounded");
            builder.AddAttribute(39, "style", "color: fieldtext");
            builder.AddContent(40, GetPasswordInputIcon());
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(41, "\n            ");

            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "flex flex-row");
            builder.OpenElement(44, "label");
            builder.AddAttribute(45, "class", "min-w-[180px] text-right pr-4");
            builder.AddAttribute(46, "for", "id");
            builder.AddContent(47, localizer[Resource.id]);
            builder.CloseElement();
            builder.AddMarkupContent(48, "\n                ");
            builder.OpenElement(49, "label");
            builder.AddAttribute(50, "class", "w-full");
            builder.AddAttribute(51, "id", "id");
            // Id and IP are shown as read-only labels; only username, password, proxy and colours
            // can be edited.
            builder.AddContent(52, Data.Id);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(53, "\n            ");

            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "flex flex-row");
            builder.AddMarkupContent(56, "<label class=\"min-w-[180px] text-right pr-4\" for=\"id\">IP</label>\n                ");
            builder.OpenElement(57, "label");
            builder.AddAttribute(58, "class", "w-full");
            builder.AddAttribute(59, "id", "id");
            builder.AddContent(60, Data.IpAddress);
            builder.CloseElement();
            builder.CloseElement();

            // The proxy toggle appears only for nodes that are not manual, so `UseProxy` on manual
            // nodes cannot be changed from this form.
            if (Data is not null && !Data.IsManual)
            {
                builder.OpenElement(61, "div");
                builder.AddAttribute(62, "class", "flex flex-row");
                builder.AddMarkupContent(63, "<label class=\"min-w-[180px] text-right pr-4\" for=\"useproxy\">WEB UI proxy</label>\n                    ");
                builder.OpenComponent<ToggleButton>(64);
                builder.AddComponentParameter(65, "AutoToggle", true);
                builder.AddComponentParameter(66, "Value", Data.UseProxy);
                // Each change from the toggle goes straight into `Data.UseProxy`.
                builder.AddComponentParameter(67, "ValueChanged", EventCallback.Factory.Create<bool>(this, (bool value) => Data.UseProxy = value));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "flex flex-row items-center");
            builder.OpenElement(70, "label");
            builder.AddAttribute(71, "class", "min-w-[180px] text-right pr-4");
            builder.AddAttribute(72, "for", "name");
            builder.AddContent(73, localizer[Resource.keycolour]);
            builder.CloseElement();
            builder.AddMarkupContent(74, "\n                ");
            builder.OpenComponent<ColourSelector>(75);
            // `ColourChanged` writes the chosen colour into the node through the handler, while
            // `ValueChanged` below updates only the preview; which of the two the selector raises
            // decides whether `Data` changes.
            builder.AddComponentParameter(76, "ColourChanged", EventCallback.Factory.Create<string>(this, OnBackgroundColourChanged));
            builder.AddComponentParameter(77, "Value", previewBackgroundColour);
            builder.AddComponentParameter(78, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => previewBackgroundColour = value));
            // Supplies the bound property as an expression, as Blazor's `@bind-Value` pattern does
            // alongside `Value` and `ValueChanged`.
            builder.AddComponentParameter(79, "ValueExpression", (Expression<Func<string>>)(() => previewBackgroundColour));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(80, "\n            ");

            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "flex flex-row items-center");
            builder.OpenElement(83, "label");
            builder.AddAttribute(84, "class", "min-w-[180px] text-right pr-4");
            builder.AddAttribute(85, "for", "name");
            builder.AddContent(86, localizer[Resource.textcolour]);
            builder.CloseElement();
            builder.AddMarkupContent(87, "\n                ");
            builder.OpenComponent<ColourSelector>(88);
            // Same split as the key colour: `OnForegroundColourChanged` updates the node, and the
            // `ValueChanged` binding updates only the preview.
            builder.AddComponentParameter(89, "ColourChanged", EventCallback.Factory.Create<string>(this, OnForegroundColourChanged));
            builder.AddComponentParameter(90, "Value", previewForegroundColour);
            builder.AddComponentParameter(91, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => previewForegroundColour = value));
            builder.AddComponentParameter(92, "ValueExpression", (Expression<Func<string>>)(() => previewForegroundColour));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
