/*
 * Renders the settings form for one intercom passed in as Data, building its markup by hand in
 * BuildRenderTree. The name, web username and web password inputs write straight into Data on
 * every keystroke. Type, address, ports, id and firmware are shown read-only, and non-manual
 * intercoms also get three toggles that write back into Data. The two colour pickers are bound to
 * preview fields, and only their ColourChanged callbacks commit a colour to Data and to the colour
 * fields. OnInitialized seeds those preview fields from Data before the first render, and the
 * colour handlers then keep Data, the colour fields and the previews in step.
 */
using Infinity.Client.Components.Buttons;
using Infinity.Client.ResourceFiles;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System;
using System.Linq.Expressions;

namespace Infinity.Client.Components.Devices;

/// <summary>
/// Editing body for a single intercom with no save or cancel action of its own; it only changes
/// Data's properties and its own colour fields.
/// </summary>
public class EditIntercomSettingsDialog : ComponentBase
{
    /// <summary>
    /// Utility CSS classes shared by the localized labels and the text inputs. The hard-coded label
    /// markup further down repeats the LabelClass string inline, so changing this constant does not
    /// restyle those rows.
    /// </summary>
    private const string LabelClass = "min-w-[180px] text-right pr-4";
    private const string InputClass = "w-full text-dashboard-input";

    /// <summary>
    /// The intercom being edited. Inputs and toggles assign to its properties directly, and nothing
    /// in this component saves them.
    /// </summary>
    [Parameter]
    public Shared.Dtos.Intercom Data { get; set; }

    /// <summary>
    /// Replaced by Data.BackgroundColour in OnInitialized, which runs after parameters are set, so
    /// a value passed in by the parent is overwritten on first initialization. After that it
    /// follows the committed key colour.
    /// </summary>
    [Parameter]
    public string backgroundColour { get; set; }

    /// <summary>
    /// Replaced by Data.ForegroundColour in OnInitialized and updated by OnForegroundColourChanged,
    /// in the same way as backgroundColour.
    /// </summary>
    [Parameter]
    public string foregroundColour { get; set; }

    /// <summary>
    /// Colour the key-colour picker currently shows. Its ValueChanged callback updates only this
    /// field, so it can differ from Data until ColourChanged commits it.
    /// </summary>
    public string previewBackgroundColour { get; set; }

    /// <summary>
    /// Text-colour counterpart of previewBackgroundColour.
    /// </summary>
    public string previewForegroundColour { get; set; }

    [Inject]
    private IStringLocalizer<Resource> localizer { get; set; } = null!;

    /// <summary>
    /// Current HTML type of the password input: "password" masks the text and "text" reveals it. It
    /// starts masked and only TogglePasswordVisibility changes it.
    /// </summary>
    string passwordInputType = "password";

    /// <summary>
    /// Caption for the toggle span: "show" while the input is masked and "hide" while it is
    /// revealed, so the caption names what a click will do.
    /// </summary>
    private string GetPasswordInputIcon()
    {
        if (passwordInputType == "password")
        {
            return "show";
        }
        else
        {
            return "hide";
        }
    }

    /// <summary>
    /// Runs from the span's click EventCallback, which targets this component, so Blazor re-renders
    /// afterwards and the input type and caption change together.
    /// </summary>
    void TogglePasswordVisibility()
    {
        passwordInputType = passwordInputType == "password" ? "text" : "password";
    }

    /// <summary>
    /// Commits a text colour chosen in the picker. Both branches end with Data.ForegroundColour,
    /// foregroundColour and previewForegroundColour all holding value, and an empty or null value
    /// clears all three. Without Data nothing is stored, but StateHasChanged still forces a redraw.
    /// </summary>
    void OnForegroundColourChanged(string value)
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
                Data.ForegroundColour = foregroundColour = previewForegroundColour = value;
            }
        }
        StateHasChanged();
    }

    /// <summary>
    /// Key (background) colour version of OnForegroundColourChanged. For example, committing
    /// "#ff0000" sets Data.BackgroundColour, backgroundColour and previewBackgroundColour to
    /// "#ff0000".
    /// </summary>
    void OnBackgroundColourChanged(string value)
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
                Data.BackgroundColour = backgroundColour = previewBackgroundColour = value;
            }
        }
        StateHasChanged();
    }

    /// <summary>
    /// Copies the stored colours into the colour fields and both previews so the pickers open on
    /// Data's values. If Data is null nothing is set, the previews stay null and base.OnInitialized
    /// is not called.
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
    /// Sequence numbers are fixed literals so Blazor's diff can match each element across renders,
    /// including rows that come and go with the conditions below. They only need to be unique per
    /// call site, so gaps such as 10 or 23 do no harm.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex flex-grid w-full h-full p-3");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex flex-col gap-1 w-full");

        // Every identity and connection row needs Data. When Data is null, only the colour pickers
        // further down are rendered.
        if (Data is not null)
        {
            // Name
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "flex flex-row");
            builder.OpenElement(6, "label");
            builder.AddAttribute(7, "class", LabelClass);
            builder.AddAttribute(8, "for", "name");
            builder.AddContent(9, localizer[Resource.name].Value);
            builder.CloseElement();
            builder.OpenElement(11, "input");
            builder.AddAttribute(12, "type", "text");
            builder.AddAttribute(13, "class", InputClass);
            builder.AddAttribute(14, "id", "name");
            // FormatValue and the oninput binder together give two-way binding that updates
            // Data.Name on every keystroke, not only when the field loses focus.
            builder.AddAttribute(15, "value", BindConverter.FormatValue(Data.Name));
            builder.AddAttribute(16, "oninput", EventCallback.Factory.CreateBinder(this, value => Data.Name = value, Data.Name));
            // Tells the renderer that the oninput handler updates the value attribute, so a
            // re-render does not overwrite text the user is typing.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            // Username
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "flex flex-row");
            builder.OpenElement(19, "label");
            builder.AddAttribute(20, "class", LabelClass);
            builder.AddAttribute(21, "for", "deviceUsername");
            builder.AddContent(22, localizer[Resource.username].Value);
            builder.CloseElement();
            builder.OpenElement(24, "input");
            builder.AddAttribute(25, "type", "text");
            builder.AddAttribute(26, "class", InputClass);
            builder.AddAttribute(27, "name", "deviceUsername");
            // The new-password hint asks the browser not to fill stored login credentials into the
            // device account fields.
            builder.AddAttribute(28, "autocomplete", "new-password");
            builder.AddAttribute(29, "id", "deviceUsername");
            builder.AddAttribute(30, "value", BindConverter.FormatValue(Data.WebUsername));
            builder.AddAttribute(31, "oninput", EventCallback.Factory.CreateBinder(this, value => Data.WebUsername = value, Data.WebUsername));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            // Password
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "flex flex-row");
            builder.OpenElement(35, "label");
            builder.AddAttribute(36, "class", LabelClass);
            builder.AddAttribute(37, "for", "devicePassword");
            builder.AddContent(38, localizer[Resource.password].Value);
            builder.CloseElement();
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "relative w-full");
            builder.OpenElement(42, "input");
            // Switching this attribute between password and text is all the show/hide toggle does.
            // The bound value is unchanged.
            builder.AddAttribute(43, "type", passwordInputType);
            builder.AddAttribute(44, "class", InputClass);
            builder.AddAttribute(45, "name", "devicePassword");
            builder.AddAttribute(46, "autocomplete", "new-password");
            builder.AddAttribute(47, "id", "devicePassword");
            builder.AddAttribute(48, "value", BindConverter.FormatValue(Data.WebPassword));
            builder.AddAttribute(49, "oninput", EventCallback.Factory.CreateBinder(this, value => Data.WebPassword = value, Data.WebPassword));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.OpenElement(51, "span");
            // Clicking the caption flips passwordInputType. The span is positioned absolutely
            // inside the relative wrapper, at the input's right edge.
            builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePasswordVisibility));
            builder.AddAttribute(53, "class", "absolute inset-y-0 right-0 p-1 m-1 text-xs flex items-center cursor-pointer border rounded");
            builder.AddAttribute(54, "style", "color: fieldtext");
            builder.AddContent(55, GetPasswordInputIcon());
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Type
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "flex flex-row mt-3");
            // The Type, Address, port, Do not render and proxy labels are literal English markup
            // rather than localizer strings.
            builder.AddMarkupContent(58, "<label class=\"min-w-[180px] text-right pr-4\" for=\"type\">Type</label>");
            builder.OpenElement(59, "label");
            builder.AddAttribute(60, "class", "w-full");
            builder.AddAttribute(61, "id", "type");
            // IntercomTypes.GetName turns the stored Type into display text. This row is
            // read-only.
            builder.AddContent(62, IntercomTypes.GetName(Data.Type));
            builder.CloseElement();
            builder.CloseElement();

            // Address
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "flex flex-row");
            builder.AddMarkupContent(65, "<label class=\"min-w-[180px] text-right pr-4\" for=\"address\">Address</label>");
            builder.OpenElement(66, "label");
            builder.AddAttribute(67, "class", "w-full");
            builder.AddAttribute(68, "id", "address");
            builder.AddContent(69, Data.IpAddress);
            builder.CloseElement();
            builder.CloseElement();

            // Web port
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "flex flex-row");
            builder.AddMarkupContent(72, "<label class=\"min-w-[180px] text-right pr-4\" for=\"webPort\">Web Port</label>");
            builder.OpenElement(73, "label");
            builder.AddAttribute(74, "class", "w-full");
            builder.AddAttribute(75, "id", "webPort");
            // The ports and Id are rendered only as text content, so this form cannot change them.
            builder.AddContent(76, Data.WebPort);
            builder.CloseElement();
            builder.CloseElement();

            // LWRP port
            builder.OpenElement(77, "div");
            builder.AddAttribute(78, "class", "flex flex-row");
            builder.AddMarkupContent(79, "<label class=\"min-w-[180px] text-right pr-4\" for=\"lwrpPort\">LWRP Port</label>");
            builder.OpenElement(80, "label");
            builder.AddAttribute(81, "class", "w-full");
            builder.AddAttribute(82, "id", "lerpPort");
            builder.AddContent(83, Data.LwrpPort);
            builder.CloseElement();
            builder.CloseElement();

            // Id
            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "flex flex-row");
            builder.OpenElement(86, "label");
            builder.AddAttribute(87, "class", LabelClass);
            builder.AddAttribute(88, "for", "id");
            builder.AddContent(89, localizer[Resource.id].Value);
            builder.CloseElement();
            builder.OpenElement(91, "label");
            builder.AddAttribute(92, "class", "w-full");
            builder.AddAttribute(93, "id", "id");
            builder.AddContent(94, Data.Id);
            builder.CloseElement();
            builder.CloseElement();
        }

        // This block sits outside the Data null check, so the null-conditional guards it. A null
        // Data or an empty firmware string skips the row, and inside the block Data is known to be
        // non-null.
        if (!string.IsNullOrEmpty(Data?.Firmware))
        {
            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "class", "flex flex-row");
            builder.OpenElement(97, "label");
            builder.AddAttribute(98, "class", LabelClass);
            builder.AddAttribute(99, "for", "firmware");
            builder.AddContent(100, localizer[Resource.firmware].Value);
            builder.CloseElement();
            builder.OpenElement(102, "label");
            builder.AddAttribute(103, "class", "w-full");
            builder.AddAttribute(104, "id", "firmware");
            builder.AddContent(105, Data.Firmware);
            builder.CloseElement();
            builder.CloseElement();
        }

        // The three toggles below are shown only for intercoms that are not manual.
        if (Data is not null && !Data.IsManual)
        {
            // Low priority renderer
            builder.OpenElement(106, "div");
            builder.AddAttribute(107, "class", "flex flex-row mt-3");
            builder.OpenElement(108, "label");
            builder.AddAttribute(109, "class", LabelClass);
            builder.AddAttribute(110, "for", "lowpriorityrenderer");
            builder.AddContent(111, localizer[Resource.lowpriorityrenderer].Value);
            builder.CloseElement();
            // AutoToggle is true, and ValueChanged writes the new bool straight into
            // Data.IsLowPriorityRenderer. DoNotRender and UseProxy below use the same pattern.
            builder.OpenComponent<ToggleButton>(113);
            builder.AddComponentParameter(114, "AutoToggle", true);
            builder.AddComponentParameter(115, "Value", Data.IsLowPriorityRenderer);
            builder.AddComponentParameter(116, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Data.IsLowPriorityRenderer = value));
            builder.CloseComponent();
            builder.CloseElement();

            // Do not render
            builder.OpenElement(118, "div");
            builder.AddAttribute(119, "class", "flex flex-row");
            builder.AddMarkupContent(120, "<label class=\"min-w-[180px] text-right pr-4\" for=\"donotrender\">Do not render</label>");
            builder.OpenComponent<ToggleButton>(121);
            builder.AddComponentParameter(122, "AutoToggle", true);
            builder.AddComponentParameter(123, "Value", Data.DoNotRender);
            builder.AddComponentParameter(124, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Data.DoNotRender = value));
            builder.CloseComponent();
            builder.CloseElement();

            // Web UI proxy
            builder.OpenElement(126, "div");
            builder.AddAttribute(127, "class", "flex flex-row");
            builder.AddMarkupContent(128, "<label class=\"min-w-[180px] text-right pr-4\" for=\"useproxy\">WEB UI proxy</label>");
            builder.OpenComponent<ToggleButton>(129);
            builder.AddComponentParameter(130, "AutoToggle", true);
            builder.AddComponentParameter(131, "Value", Data.UseProxy);
            builder.AddComponentParameter(132, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Data.UseProxy = value));
            builder.CloseComponent();
            builder.CloseElement();
        }

        // Key colour
        builder.OpenElement(133, "div");
        builder.AddAttribute(134, "class", "flex flex-row items-center mt-3");
        builder.OpenElement(135, "label");
        builder.AddAttribute(136, "class", LabelClass);
        builder.AddAttribute(137, "for", "name");
        builder.AddContent(138, localizer[Resource.keycolour].Value);
        builder.CloseElement();
        // Value, ValueChanged and ValueExpression bind the picker only to previewBackgroundColour.
        // ColourChanged goes through OnBackgroundColourChanged, which is the only path that writes
        // Data.BackgroundColour.
        builder.OpenComponent<ColourSelector>(140);
        builder.AddComponentParameter(141, "ColourChanged", EventCallback.Factory.Create<string>(this, OnBackgroundColourChanged));
        builder.AddComponentParameter(142, "Value", previewBackgroundColour);
        builder.AddComponentParameter(143, "ValueChanged", EventCallback.Factory.Create<string>(this, value => previewBackgroundColour = value));
        builder.AddComponentParameter(144, "ValueExpression", (Expression<Func<string>>)(() => previewBackgroundColour));
        builder.CloseComponent();
        builder.CloseElement();

        // Text colour
        builder.OpenElement(146, "div");
        builder.AddAttribute(147, "class", "flex flex-row items-center");
        builder.OpenElement(148, "label");
        builder.AddAttribute(149, "class", LabelClass);
        builder.AddAttribute(150, "for", "name");
        builder.AddContent(151, localizer[Resource.textcolour].Value);
        builder.CloseElement();
        // Wired like the key colour picker, but to the foreground fields and
        // OnForegroundColourChanged.
        builder.OpenComponent<ColourSelector>(153);
        builder.AddComponentParameter(154, "ColourChanged", EventCallback.Factory.Create<string>(this, OnForegroundColourChanged));
        builder.AddComponentParameter(155, "Value", previewForegroundColour);
        builder.AddComponentParameter(156, "ValueChanged", EventCallback.Factory.Create<string>(this, value => previewForegroundColour = value));
        builder.AddComponentParameter(157, "ValueExpression", (Expression<Func<string>>)(() => previewForegroundColour));
        builder.CloseComponent();
        builder.CloseElement();

        // Closes the column div and then the outer flex container opened at the top of the method.
        builder.CloseElement();
        builder.CloseElement();
    }
}
