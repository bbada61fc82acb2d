/*
 * Renders an editing form for a manual destination and writes every edit straight into the bound
 * `Data` object. The form has rows for name, channel, multicast address, SDP text and SAP toggle.
 * The channel and multicast fields are linked, so editing one recomputes the other through the
 * `ToLivewireChannel` and `ToLivewireAddress` extensions. Pasting SDP text fills in the multicast
 * address from its `c=IN IP4` line, and the name from its `s=` line when no name is set yet. The
 * private fields `channelInput` and `multicastAddress` hold what the two linked inputs show, and
 * are seeded from `Data` in `OnInitialized`.
 */
using Infinity.Client.Components.Buttons;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Net;
using System.Text;

namespace Infinity.Client.Components.Destinations
{

    /// <summary>
    /// Hand-written render tree in place of Razor markup; each sequence number is a fixed constant
    /// so Blazor's diffing can match elements between renders, and the numbers must stay unique and
    /// in order.
    /// </summary>
    public class AddManualDestinationSettingsDialog : ComponentBase
    {

        [Inject]
        private IStringLocalizer<ResourceFiles.Resource> localizer { get; set; }

        [Parameter]
        public Shared.Dtos.Destination Data { get; set; }

        /// <summary>
        /// SDP connection-line prefix matched case-insensitively in DecodeSDP; its length (8) also
        /// sets where address parsing starts.
        /// </summary>
        private const string C_IN_STRING = "c=IN IP4";

        /// <summary>
        /// SDP session-name prefix, also matched case-insensitively, so a line starting with "s="
        /// qualifies.
        /// </summary>
        private const string S_STRING = "S=";

        /// <summary>
        /// Value shown in the channel input; it is kept apart from Data.Channel so the box can be
        /// refreshed when the address changes.
        /// </summary>
        private int? channelInput;

        /// <summary>
        /// Value shown in the multicast input; it is updated by channel edits and SDP decoding, not
        /// by typing in the box itself.
        /// </summary>
        private string multicastAddress;

        /// <summary>
        /// Nothing but the outer div is rendered until Data is set.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex flex-grid w-full h-full p-3");
            if (Data != null)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "flex flex-col gap-1 w-full");

                // name row
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "flex flex-row");
                builder.OpenElement(6, "label");
                builder.AddAttribute(7, "class", "min-w-[180px] text-right pr-4");
                builder.AddAttribute(8, "for", "name");
                builder.AddContent(9, (string)localizer[ResourceFiles.Resource.name]);
                builder.CloseElement();
                builder.AddMarkupContent(10, "\n                ");
                builder.OpenElement(11, "input");
                builder.AddAttribute(12, "type", "text");
                builder.AddAttribute(13, "class", "w-full text-dashboard-input");
                builder.AddAttribute(14, "id", "name");
                builder.AddAttribute(15, "value", BindConverter.FormatValue(Data.Name));
                builder.AddAttribute(16, "oninput", EventCallback.Factory.CreateBinder(this, value => { Data.Name = value; }, Data.Name));
                // Tells the renderer the oninput binder updates the value attribute, so the typed
                // text is not overwritten on re-render.
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                // channel row
                if (IsMulticastInRange(Data.MulticastAddress))
                {
                    builder.OpenElement(17, "div");
                    builder.AddAttribute(18, "class", "flex flex-row");
                    builder.AddMarkupContent(19, "<label class=\"min-w-[180px] text-right pr-4\" for=\"channel\">Channel</label>\n                    ");
                    builder.OpenElement(20, "input");
                    builder.AddAttribute(21, "type", "text");
                    builder.AddAttribute(22, "class", "w-full text-dashboard-input");
                    builder.AddAttribute(23, "id", "channel");
                    builder.AddAttribute(24, "value", channelInput);
                    // Channel input is one-way: the handler changes the address and leaves
                    // channelInput as typed.
                    builder.AddAttribute(25, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChannelChanged));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(26,
                        "<div class=\"flex flex-row\"><label class=\"min-w-[180px] text-right pr-4\" for=\"channel\">Channel</label>\n                    " +
                        "<label type=\"text\" class=\"w-full text-white\" id=\"channel\">Out of channel range</label></div>");
                }

                // multicast row
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "flex flex-row");
                builder.AddMarkupContent(29, "<label class=\"min-w-[180px] text-right pr-4\" for=\"name\">Multicast</label>\n                ");
                builder.OpenElement(30, "input");
                builder.AddAttribute(31, "type", "text");
                builder.AddAttribute(32, "class", "w-full text-dashboard-input");
                builder.AddAttribute(33, "id", "name");
                builder.AddAttribute(34, "value", multicastAddress);
                builder.AddAttribute(35, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnAddressChanged));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(36, "\n            ");

                // SDP row
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "flex flex-row");
                builder.AddMarkupContent(39, "<label class=\"min-w-[180px] text-right pr-4\" for=\"password\">SDP (optional)</label>\n                ");
                builder.OpenElement(40, "textarea");
                builder.AddAttribute(41, "type", "text");
                builder.AddAttribute(42, "class", "w-full text-dashboard-input h-[200px] multi");
                builder.AddAttribute(43, "id", "channel");
                // Decoding runs on every keystroke, while the onchange binder below only stores
                // the final text when the field loses focus.
                builder.AddAttribute(44, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => DecodeSDP(e.Value?.ToString())));
                builder.AddAttribute(45, "value", BindConverter.FormatValue(Data.SDP));
                builder.AddAttribute(46, "onchange", EventCallback.Factory.CreateBinder(this, value => { Data.SDP = value; }, Data.SDP));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(47, "\n\n            ");

                // SAP row
                builder.OpenElement(48, "div");
                builder.AddAttribute(49, "class", "flex flex-row");
                builder.AddMarkupContent(50, "<label class=\"min-w-[180px] text-right pr-4\" for=\"password\">SAP Advertisement</label>\n                ");
                builder.OpenComponent<ToggleButton>(51);
                builder.AddComponentParameter(52, "AutoToggle", true);
                builder.AddComponentParameter(53, "Value", Data.SapEnabled);
                builder.AddComponentParameter(54, "ValueChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { Data.SapEnabled = value; }));
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
        }

        private bool IsMulticastInRange(string multicastAddress)
        {
            if (IPAddress.TryParse(multicastAddress, out var address))
            {
                var bytes = address.GetAddressBytes();
                if (bytes[0] == 239 && (bytes[1] == 192 || bytes[1] == 193))
                {
                    return true;
                }
            }
            else if (string.IsNullOrEmpty(multicastAddress))
            {
                return true; // empty is allowed
            }
            return false;
        }

        /// <summary>
        /// Copies the starting channel and address into the display fields once; later changes to
        /// the Data parameter do not refresh them here.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            channelInput = Data?.Channel;
            multicastAddress = Data?.MulticastAddress;
        }

        /// <summary>
        /// Stores the raw text first, then sets Data.Channel only when the address is both parsable
        /// and in range. Empty text passes the range test but fails TryParse, so it clears the
        /// channel.
        /// </summary>
        private void OnAddressChanged(ChangeEventArgs e)
        {
            if (Data != null)
            {
                Data.MulticastAddress = e.Value?.ToString();
                if (IsMulticastInRange(Data.MulticastAddress) 
                    && IPAddress.TryParse(Data.MulticastAddress, out var address)) 
                {               
                    // Also refreshes channelInput so the channel box follows the new address.
                    Data.Channel = channelInput = address.ToLivewireChannel();
                }
                else
                {
                    Data.Channel = null;
                }
            }
        }

        /// <summary>
        /// Text that does not parse as an integer is ignored, leaving the address unchanged.
        /// </summary>
        private void OnChannelChanged(ChangeEventArgs e)
        {
            if (Data != null && int.TryParse(e.Value?.ToString(), out var chanNumber))
            {
                // Keeps Data and the multicast box in step; Data.Channel itself is not written
                // here.
                Data.MulticastAddress = multicastAddress = chanNumber.ToLivewireAddress().ToString();
            }
        }

        /// <summary>
        /// Splits on '\n' only, so a trailing '\r' stays on each line; the address scan below stops
        /// at that character.
        /// </summary>
        private void DecodeSDP(string sdp)
        {
            if (Data != null && sdp != null)
            {
                Data.SDP = sdp;
                var lines = sdp.Split('\n');
                if (lines != null && lines.Any())
                {
                    // Only the first matching line is used for each prefix.
                    var sectionString = lines.FirstOrDefault(x => x.ToLower().StartsWith(S_STRING.ToLower()));
                    var channelString = lines.FirstOrDefault(x => x.ToLower().StartsWith(C_IN_STRING.ToLower()));
                    if (!string.IsNullOrEmpty(channelString))
                    {
                        var address = new StringBuilder();
                        for (int i = C_IN_STRING.Length + 1; i < channelString.Length; i++)
                        {
                            var c = channelString[i];
                            if (char.IsNumber(c) || c == '.')
                            {
                                address.Append(c);
                            }
                            else
                            {
                                break;
                            }
                        }
                        if (address.Length > 0)
                        {
                            // Goes through OnAddressChanged so the channel is recomputed the same
                            // way as for typed input.
                            OnAddressChanged(new ChangeEventArgs { Value = address.ToString() });
                            // Syncs the multicast box, which OnAddressChanged does not update
                            // itself.
                            multicastAddress = Data.MulticastAddress;
                        }
                    }
                    if (!string.IsNullOrEmpty(sectionString))
                    {
                        // Only fills an empty name, so a name the user typed is kept. The line
                        // must be longer than 3 characters, so "s=" followed by one character is
                        // skipped.
                        if (string.IsNullOrEmpty(Data.Name) && sectionString.Length > (S_STRING.Length + 1))
                        {
                            // For "s=Studio A\r" this takes everything after "s=" and trims it to
                            // "Studio A".
                            Data.Name = sectionString.Substring(S_STRING.Length, sectionString.Length - S_STRING.Length)?.Trim();
                        }
                    }
                }
            }
        }

    }
}
