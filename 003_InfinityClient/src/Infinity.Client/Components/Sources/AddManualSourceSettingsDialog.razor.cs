/*
 * Renders the Manual tab of the add-input dialog as a form over the Source object in Data,
 * inherited from SourceDialogBase, and shows the form only once Data is set. The Name and SDP
 * fields write straight into Data through change binders. The channel and multicast fields display
 * the channelInput and multicastAddress members and pass each keystroke to OnChannelChanged and
 * OnAddressChanged. The channel row follows IsMulticastInRange for the current
 * Data.MulticastAddress, and the VOX toggle decides whether the threshold, delay, tally and gating
 * rows appear. Every callback is created with this component as receiver, so each handled event
 * re-renders this form.
 */
using Infinity.Client.Components.Buttons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Net.NetworkInformation;

namespace Infinity.Client.Components.Sources
{
    /// <summary>
    /// Data, IsMulticastInRange, channelInput, multicastAddress and the three handlers used below
    /// are all inherited from SourceDialogBase. This class adds only the markup and the injected
    /// localizer.
    /// </summary>
    public class AddManualSourceSettingsDialog : SourceDialogBase
    {
        /// <summary>
        /// The sequence numbers passed to the builder are fixed per markup position and rise in
        /// source order, which lets the renderer match the same rows across renders. Any added or
        /// moved call needs its own unique number in this method.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "flex flex-grid w-full h-full p-3");
            // While Data is null only the empty outer div is produced. AddSourceDialog creates a
            // Source during its initialization and passes it in.
            if (((global::Infinity.Client.Components.Sources.SourceDialogBase)this).Data != null)
            {
                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "class", "flex flex-col gap-1 w-full");
                __builder.OpenElement(4, "div");
                __builder.AddAttribute(5, "class", "flex flex-row");
                __builder.OpenElement(6, "label");
                __builder.AddAttribute(7, "class", "min-w-[180px] text-right pr-4");
                __builder.AddAttribute(8, "for", "name");
                // The Name label is the only localized text in this form and is looked up by the
                // Resource.name key. All other labels are fixed English strings.
                __builder.AddContent(9, ((global::Microsoft.Extensions.Localization.IStringLocalizer)this.localizer)[global::Infinity.Client.ResourceFiles.Resource.name]);
                __builder.CloseElement();
                __builder.AddMarkupContent(10, "\n                ");
                __builder.OpenElement(11, "input");
                __builder.AddAttribute(12, "type", "text");
                __builder.AddAttribute(13, "class", "w-full text-dashboard-input");
                __builder.AddAttribute(14, "id", "name");
                __builder.AddAttribute(15, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(((global::Infinity.Client.Components.Sources.SourceDialogBase)this).Data.Name, null));
                // This binds on change rather than on input, so Data.Name updates when the field
                // is committed (blur or Enter), not on each keystroke. SetUpdatesAttributeName
                // tells the renderer that this event has already updated the value attribute in
                // the browser.
                __builder.AddAttribute(16, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => ((global::Infinity.Client.Components.Sources.SourceDialogBase)this).Data.Name = __value, ((global::Infinity.Client.Components.Sources.SourceDialogBase)this).Data.Name, null));
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
                __builder.CloseElement();
                // This is re-evaluated on every render. When Data.MulticastAddress passes
                // IsMulticastInRange, an editable channel field appears; otherwise a static
                // out-of-range label replaces it, so the row tracks whatever address the multicast
                // field produced.
                if (global::Infinity.Client.Components.Sources.SourceDialogBase.IsMulticastInRange(((global::Infinity.Client.Components.Sources.SourceDialogBase)this).Data.MulticastAddress))
                {
                    __builder.OpenElement(17, "div");
                    __builder.AddAttribute(18, "class", "flex flex-row");
                    __builder.AddMarkupContent(19, "<label class=\"min-w-[180px] text-right pr-4\" for=\"channel\">Channel</label>\n                    ");
                    __builder.OpenElement(20, "input");
                    __builder.AddAttribute(21, "type", "text");
                    __builder.AddAttribute(22, "class", "w-full text-dashboard-input");
                    __builder.AddAttribute(23, "id", "channel");
                    // The field shows channelInput, not a Data property. Every keystroke goes to
                    // OnChannelChanged, so any write into Data happens inside that handler.
                    __builder.AddAttribute(24, "value", ((global::Infinity.Client.Components.Sources.AddManualSourceSettingsDialog)this).channelInput);
                    __builder.AddAttribute(25, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, new Action<ChangeEventArgs>(((global::Infinity.Client.Components.Sources.AddManualSourceSettingsDialog)this).OnChannelChanged)));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                else
                {
                    // The out-of-range case is static markup with no input, so the channel cannot
                    // be edited until the multicast address is back in range.
                    __builder.AddMarkupContent(26, "<div class=\"flex flex-row\"><label class=\"min-w-[180px] text-right pr-4\" for=\"channel\">Channel</label>\n                    <label type=\"text\" class=\"w-full text-white\" id=\"channel\">Out of channel range</label></div>");
                }
                __builder.OpenElement(27, "div");
                __builder.AddAttribute(28, "class", "flex flex-row");
                __builder.AddMarkupContent(29, "<label class=\"min-w-[180px] text-right pr-4\" for=\"name\">Multicast</label>\n                ");
                __builder.OpenElement(30, "input");
                __builder.AddAttribute(31, "type", "text");
                __builder.AddAttribute(32, "class", "w-full text-dashboard-input");
                __builder.AddAttribute(33, "id", "name");
                // This follows the same pattern as the channel field: the box shows
                // multicastAddress and each keystroke runs OnAddressChanged. That handler runs
                // before the re-render that recomputes the channel row above.
                __builder.AddAttribute(34, "value", ((global::Infinity.Client.Components.Sources.AddManualSourceSettingsDialog)this).multicastAddress);
                __builder.AddAttribute(35, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, new Action<ChangeEventArgs>(((global::Infinity.Client.Components.Sources.AddManualSourceSettingsDialog)this).OnAddressChanged)));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(36, "\n            ");
                __builder.OpenElement(37, "div");
                __builder.AddAttribute(38, "class", "flex flex-row");
                __builder.AddMarkupContent(39, "<label class=\"min-w-[180px] text-right pr-4\" for=\"password\">SDP (optional)</label>\n                ");
                __builder.OpenElement(40, "textarea");
                __builder.AddAttribute(41, "type", "text");
                __builder.AddAttribute(42, "class", "w-full text-dashboard-input h-[200px] multi");
                __builder.AddAttribute(43, "id", "channel");
                // One textarea has two handlers. Oninput passes each keystroke's text to
                // DecodeSDP, or null when the event carries no value. The onchange binder below
                // stores the text in Data.SDP only when the field is committed, so DecodeSDP sees
                // text that Data.SDP does not hold yet.
                __builder.AddAttribute(44, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, new Action<ChangeEventArgs>((e) => ((global::Infinity.Client.Components.Sources.AddManualSourceSettingsDialog)this).DecodeSDP(e.Value?.ToString()))));
                __builder.AddAttribute(45, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(((global::Infinity.Client.Components.Sources.SourceDialogBase)this).Data.SDP, null));
                __builder.AddAttribute(46, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => ((global::Infinity.Client.Components.Sources.SourceDialogBase)this).Data.SDP = __value, ((global::Infinity.Client.Components.Sources.SourceDialogBase)this).Data.SDP, null));
                // As with the Name field, this keeps the renderer from re-sending a value the
                // browser already holds after a change event.
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(47, "\n\n            ");
                __builder.OpenElement(48, "div");
                __builder.AddAttribute(49, "class", "flex flex-row");
                __builder.AddMarkupContent(50, "<label class=\"min-w-[180px] text-right pr-4\" for=\"password\">VOX Signal Detection</label>\n                ");
                // Value plus a ValueChanged callback writing Data.VoxOn form a two-way binding.
                // Because the receiver is this component, a toggle re-renders the form and shows
                // or hides the VOX rows below.
                __builder.OpenComponent<global::Infinity.Client.Components.Buttons.ToggleButton>(51);
                __builder.AddComponentParameter(52, "AutoToggle", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                __builder.AddComponentParameter(53, "Value", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(((global::Infinity.Client.Components.Sources.SourceDialogBase)this).Data.VoxOn));
                __builder.AddComponentParameter(54, "ValueChanged", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<System.Boolean>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Boolean>((object)this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback((object)this, __value => ((global::Infinity.Client.Components.Sources.SourceDialogBase)this).Data.VoxOn = __value, ((global::Infinity.Client.Components.Sources.SourceDialogBase)this).Data.VoxOn))));
                __builder.CloseComponent();
                __builder.CloseElement();
                // When VOX is off, the threshold, delay, tally and gating rows are left out of the
                // markup, but their values stay in Data unchanged.
                if (((global::Infinity.Client.Components.Sources.SourceDialogBase)this).Data.VoxOn)
                {
                    __builder.OpenElement(55, "div");
                    __builder.AddAttribute(56, "class", "flex flex-row");
                    __builder.AddMarkupContent(57, "<label class=\"min-w-[180px] text-right pr-4\" for=\"password\">VOX Threshold</label>\n                    ");
                    __builder.OpenComponent<global::Infinity.Client.Components.MultiSelector<int?>>(58);
                    // The threshold choices run from -64 to -24 dB. The default of -48 that
                    // AddSourceDialog sets is one of these entries.
                    __builder.AddComponentParameter(59, "Values", new global::System.Collections.Generic.List<int?>
            {    new global::System.Nullable<int>(-64),    new global::System.Nullable<int>(-60),    new global::System.Nullable<int>(-54),    new global::System.Nullable<int>(-48),    new global::System.Nullable<int>(-32),    new global::System.Nullable<int>(-24)});
                    __builder.AddComponentParameter(60, "ValueSuffix", "dB");
                    __builder.AddComponentParameter(61, "Value", ((global::Infinity.Client.Components.Sources.SourceDialogBase)this).Data.VoxThreshold);
                    // The callback is a plain assignment, so whatever int? value MultiSelector
                    // reports is stored in Data.VoxThreshold as is.
                    __builder.AddComponentParameter(62, "ValueChanged", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int?>((object)this, __value => ((global::Infinity.Client.Components.Sources.SourceDialogBase)this).Data.VoxThreshold = __value));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(63, "\n                ");
                    __builder.OpenElement(64, "div");
                    __builder.AddAttribute(65, "class", "flex flex-row");
                    __builder.AddMarkupContent(66, "<label class=\"min-w-[180px] text-right pr-4\" for=\"password\">VOX Delay</label>\n                    ");
                    __builder.OpenComponent<global::Infinity.Client.Components.MultiSelector<float?>>(67);
                    // The delay choices run from 0.25 to 2 seconds. The default VoxDelay of 1 that
                    // AddSourceDialog sets matches the 1.0 entry.
                    __builder.AddComponentParameter(68, "Values", new global::System.Collections.Generic.List<float?>
            {    new global::System.Nullable<float>(0.25f),    new global::System.Nullable<float>(0.50f),    new global::System.Nullable<float>(1.0f),    new global::System.Nullable<float>(1.50f),    new global::System.Nullable<float>(2.0f)});
                    __builder.AddComponentParameter(69, "ValueSuffix", "s");
                    __builder.AddComponentParameter(70, "Value", ((global::Infinity.Client.Components.Sources.SourceDialogBase)this).Data.VoxDelay);
                    __builder.AddComponentParameter(71, "ValueChanged", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<float?>((object)this, __value => ((global::Infinity.Client.Components.Sources.SourceDialogBase)this).Data.VoxDelay = __value));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(72, "\n                ");
                    __builder.OpenElement(73, "div");
                    __builder.AddAttribute(74, "class", "flex flex-row");
                    __builder.AddMarkupContent(75, "<label class=\"min-w-[180px] text-right pr-4\" for=\"password\">VOX Presence Tally</label>\n                    ");
                    // The presence tally binds Data.VoxIndicaton under that spelling.
                    // AddSourceDialog starts it at true.
                    __builder.OpenComponent<global::Infinity.Client.Components.Buttons.ToggleButton>(76);
                    __builder.AddComponentParameter(77, "AutoToggle", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                    __builder.AddComponentParameter(78, "Value", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(((global::Infinity.Client.Components.Sources.SourceDialogBase)this).Data.VoxIndicaton));
                    __builder.AddComponentParameter(79, "ValueChanged", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<System.Boolean>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Boolean>((object)this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback((object)this, __value => ((global::Infinity.Client.Components.Sources.SourceDialogBase)this).Data.VoxIndicaton = __value, ((global::Infinity.Client.Components.Sources.SourceDialogBase)this).Data.VoxIndicaton))));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(80, "\n                ");
                    __builder.OpenElement(81, "div");
                    __builder.AddAttribute(82, "class", "flex flex-row");
                    __builder.AddMarkupContent(83, "<label class=\"min-w-[180px] text-right pr-4\" for=\"password\">VOX Gating</label>\n                    ");
                    // Gating binds Data.VoxGating two-way. AddSourceDialog starts it at false.
                    __builder.OpenComponent<global::Infinity.Client.Components.Buttons.ToggleButton>(84);
                    __builder.AddComponentParameter(85, "AutoToggle", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                    __builder.AddComponentParameter(86, "Value", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(((global::Infinity.Client.Components.Sources.SourceDialogBase)this).Data.VoxGating));
                    __builder.AddComponentParameter(87, "ValueChanged", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<System.Boolean>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Boolean>((object)this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback((object)this, __value => ((global::Infinity.Client.Components.Sources.SourceDialogBase)this).Data.VoxGating = __value, ((global::Infinity.Client.Components.Sources.SourceDialogBase)this).Data.VoxGating))));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            // This closes the outer div opened first, which is emitted whether or not Data is set.
            __builder.CloseElement();
        }
        #pragma warning restore 1998
        /// <summary>
        /// The localizer is supplied by dependency injection before the first render. The null!
        /// initializer only silences the nullable warning until then.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private IStringLocalizer<Infinity.Client.ResourceFiles.Resource> localizer { get; set; } = null!;
    }
}
