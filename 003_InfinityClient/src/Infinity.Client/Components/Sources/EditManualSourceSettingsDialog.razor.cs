/*
 * Renders the settings form for a manually defined source as a hand-built Blazor render tree,
 * drawing its fields from the inherited Data object. Name, SDP, the VOX toggles and the VOX
 * selectors write straight into Data through event callbacks. The channel and multicast inputs
 * instead show the channelInput and multicastAddress fields and send keystrokes to
 * OnChannelChanged and OnAddressChanged. SDP text goes to DecodeSDP as it is typed. The channel
 * input appears only when IsMulticastInRange accepts Data.MulticastAddress, and the four VOX
 * detail rows appear only while VoxOn is set.
 */
using Infinity.Client.Components.Buttons;
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;
using Microsoft.Extensions.Localization;
using ResourceFiles = Infinity.Client.ResourceFiles;

namespace Infinity.Client.Components.Sources
{
    public class EditManualSourceSettingsDialog : SourceDialogBase
    {
        /// <summary>
        /// Only the name label is localized; every other label in this form is a literal string in
        /// the markup.
        /// </summary>
        [Inject] private IStringLocalizer<ResourceFiles.Resource> localizer { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are tied to positions in this method, not to the output, and
            // Blazor's diff relies on them staying constant; each branch below therefore has its
            // own range, and any new row needs numbers not used elsewhere.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex flex-grid w-full h-full p-3");
            // With no Data, only the empty outer div is rendered, so every Data access below sits
            // inside this check.
            if (Data != null)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "flex flex-col gap-1 w-full");

                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "flex flex-row");
                builder.OpenElement(6, "label");
                builder.AddAttribute(7, "class", "min-w-[180px] text-right pr-4");
                builder.AddAttribute(8, "for", "name");
                // The localizer indexer returns a LocalizedString; the cast takes its text for the
                // label.
                builder.AddContent(9, (string)localizer[ResourceFiles.Resource.name]);
                builder.CloseElement();
                builder.AddMarkupContent(10, "\n                ");
                builder.OpenElement(11, "input");
                builder.AddAttribute(12, "type", "text");
                builder.AddAttribute(13, "class", "w-full text-dashboard-input");
                builder.AddAttribute(14, "id", "name");
                // FormatValue with a CreateBinder on oninput is the expanded form of a bind on the
                // input event, so Data.Name is set on every keystroke rather than on blur.
                builder.AddAttribute(15, "value", BindConverter.FormatValue(Data.Name));
                builder.AddAttribute(16, "oninput", EventCallback.Factory.CreateBinder(this, value => Data.Name = value, Data.Name));
                // Marks the value attribute as updated by the event, so the renderer does not push
                // a stale value back over what the user is typing.
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                // When IsMulticastInRange rejects the current address, the channel cannot be
                // edited and a fixed "Out of channel range" text takes its place; the two branches
                // use separate sequence numbers (17 to 25 against 26) so the diff can tell them
                // apart.
                if (IsMulticastInRange(Data.MulticastAddress))
                {
                    builder.OpenElement(17, "div");
                    builder.AddAttribute(18, "class", "flex flex-row");
                    builder.AddMarkupContent(19, "<label class=\"min-w-[180px] text-right pr-4\" for=\"channel\">Channel</label>\n                    ");
                    builder.OpenElement(20, "input");
                    builder.AddAttribute(21, "type", "text");
                    builder.AddAttribute(22, "class", "w-full text-dashboard-input");
                    builder.AddAttribute(23, "id", "channel");
                    // The value comes from channelInput, not Data, and there is no binder, so the
                    // box shows whatever that field holds at the render after OnChannelChanged
                    // runs.
                    builder.AddAttribute(24, "value", channelInput);
                    builder.AddAttribute(25, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChannelChanged));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(26, "<div class=\"flex flex-row\"><label class=\"min-w-[180px] text-right pr-4\" for=\"channel\">Channel</label>\n                    <label type=\"text\" class=\"w-full text-white\" id=\"channel\">Out of channel range</label></div>");
                }

                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "flex flex-row");
                builder.AddMarkupContent(29, "<label class=\"min-w-[180px] text-right pr-4\" for=\"name\">Multicast</label>\n                ");
                builder.OpenElement(30, "input");
                builder.AddAttribute(31, "type", "text");
                builder.AddAttribute(32, "class", "w-full text-dashboard-input");
                builder.AddAttribute(33, "id", "name");
                // The multicast text is read from multicastAddress and changed only through
                // OnAddressChanged; the channel row above tests Data.MulticastAddress, not this
                // field.
                builder.AddAttribute(34, "value", multicastAddress);
                builder.AddAttribute(35, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnAddressChanged));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(36, "\n            ");

                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "flex flex-row");
                builder.AddMarkupContent(39, "<label class=\"min-w-[180px] text-right pr-4\" for=\"password\">SDP (optional)</label>\n                ");
                builder.OpenElement(40, "textarea");
                builder.AddAttribute(41, "type", "text");
                builder.AddAttribute(42, "class", "w-full text-dashboard-input h-[200px] multi");
                builder.AddAttribute(43, "id", "channel");
                builder.AddAttribute(44, "placeholder", "<Paste SDP>");
                // Two handlers share this textarea: oninput hands the raw text, or null, to
                // DecodeSDP on every keystroke or paste, while the onchange binder stores the text
                // in Data.SDP only when the change event fires, normally when the textarea loses
                // focus.
                builder.AddAttribute(45, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => DecodeSDP(e.Value?.ToString())));
                builder.AddAttribute(46, "value", BindConverter.FormatValue(Data.SDP));
                builder.AddAttribute(47, "onchange", EventCallback.Factory.CreateBinder(this, value => Data.SDP = value, Data.SDP));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(48, "\n\n            ");

                builder.OpenElement(49, "div");
                builder.AddAttribute(50, "class", "flex flex-row");
                builder.AddMarkupContent(51, "<label class=\"min-w-[180px] text-right pr-4\" for=\"password\">VOX Signal Detection</label>\n                ");
                // The toggle's ValueChanged writes VoxOn; the render that follows the event
                // re-evaluates the VoxOn check below, adding or removing the VOX detail rows.
                builder.OpenComponent<ToggleButton>(52);
                builder.AddComponentParameter(53, "AutoToggle", true);
                builder.AddComponentParameter(54, "Value", Data.VoxOn);
                builder.AddComponentParameter(55, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Data.VoxOn = value));
                builder.CloseComponent();
                builder.CloseElement();

                // Threshold, delay, tally and gating are only offered while VOX detection is on;
                // nothing here clears their values in Data when it is switched off.
                if (Data.VoxOn)
                {
                    builder.OpenElement(56, "div");
                    builder.AddAttribute(57, "class", "flex flex-row");
                    builder.AddMarkupContent(58, "<label class=\"min-w-[180px] text-right pr-4\" for=\"password\">VOX Threshold</label>\n                    ");
                    builder.OpenComponent<MultiSelector<int?>>(59);
                    // A new list of fixed choices is built on every render; its items are nullable
                    // to match the int? type of Data.VoxThreshold.
                    builder.AddComponentParameter(60, "Values", new List<int?> { -64, -60, -54, -48, -32, -24 });
                    builder.AddComponentParameter(61, "ValueSuffix", "dB");
                    builder.AddComponentParameter(62, "Value", Data.VoxThreshold);
                    builder.AddComponentParameter(63, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => Data.VoxThreshold = value));
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.AddMarkupContent(64, "\n                ");

                    builder.OpenElement(65, "div");
                    builder.AddAttribute(66, "class", "flex flex-row");
                    builder.AddMarkupContent(67, "<label class=\"min-w-[180px] text-right pr-4\" for=\"password\">VOX Delay</label>\n                    ");
                    builder.OpenComponent<MultiSelector<float?>>(68);
                    // Delay choices in seconds, nullable to match the float? type of
                    // Data.VoxDelay.
                    builder.AddComponentParameter(69, "Values", new List<float?> { 0.25f, 0.5f, 1f, 1.5f, 2f });
                    builder.AddComponentParameter(70, "ValueSuffix", "s");
                    builder.AddComponentParameter(71, "Value", Data.VoxDelay);
                    builder.AddComponentParameter(72, "ValueChanged", EventCallback.Factory.Create<float?>(this, value => Data.VoxDelay = value));
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.AddMarkupContent(73, "\n                ");

                    builder.OpenElement(74, "div");
                    builder.AddAttribute(75, "class", "flex flex-row");
                    builder.AddMarkupContent(76, "<label class=\"min-w-[180px] text-right pr-4\" for=\"password\">VOX Presence Tally</label>\n                    ");
                    builder.OpenComponent<ToggleButton>(77);
                    builder.AddComponentParameter(78, "AutoToggle", true);
                    builder.AddComponentParameter(79, "Value", Data.VoxIndicaton);
                    builder.AddComponentParameter(80, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Data.VoxIndicaton = value));
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.AddMarkupContent(81, "\n                ");

                    builder.OpenElement(82, "div");
                    builder.AddAttribute(83, "class", "flex flex-row");
                    builder.AddMarkupContent(84, "<label class=\"min-w-[180px] text-right pr-4\" for=\"password\">VOX Gating</label>\n                    ");
                    builder.OpenComponent<ToggleButton>(85);
                    builder.AddComponentParameter(86, "AutoToggle", true);
                    builder.AddComponentParameter(87, "Value", Data.VoxGating);
                    builder.AddComponentParameter(88, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Data.VoxGating = value));
                    builder.CloseComponent();
                    builder.CloseElement();
                }

                // Closes the inner column opened for Data; the last CloseElement closes the outer
                // div, which is emitted whether or not Data is set.
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
