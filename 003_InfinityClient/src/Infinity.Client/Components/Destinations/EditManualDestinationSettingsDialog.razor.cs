/*
 * Edits a destination's name, channel, multicast address, SDP and SAP flag, writing each change
 * directly onto the Data parameter. Channel and multicast address are kept in step: editing one
 * derives the other through the extension helpers, and the channel box is editable only when the
 * address is blank or inside the allowed range. Input arriving on the SDP text area is scanned for
 * a session name and a connection address, which fill in the name and the address/channel pair.
 * Save downloads the SDP through a JavaScript function. Two private fields mirror the values shown
 * in the channel and address inputs.
 */
using Infinity.Client.Components.Buttons;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Infinity.Client.Components.Destinations
{
    public class EditManualDestinationSettingsDialog : ComponentBase
    {
        /// <summary>
        /// Both prefixes are matched case-insensitively at the start of SDP lines. The address scan
        /// starts one character past C_IN_STRING to skip the space that follows it.
        /// </summary>
        const string C_IN_STRING = "c=IN IP4";
        const string S_STRING = "S=";

        /// <summary>
        /// These fields feed the input values, so whenever one field derives the other, the derived
        /// value must also be written here to appear on the next render.
        /// </summary>
        private int? channelInput;
        private string? multicastAddress;

        [Parameter]
        public Shared.Dtos.Destination? Data { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; } = default!;
        [Inject]
        private ApiService apiService { get; set; } = default!;
        [Inject]
        private IStringLocalizer<Resource> localizer { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex flex-grid w-full h-full p-3");
            if (Data != null)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "flex flex-col gap-1 w-full");

                // Name
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "flex flex-row");
                builder.OpenElement(6, "label");
                builder.AddAttribute(7, "class", "min-w-[180px] text-right pr-4");
                builder.AddAttribute(8, "for", "name");
                builder.AddContent(9, (string)localizer[Resource.name]);
                builder.CloseElement();
                builder.OpenElement(11, "input");
                builder.AddAttribute(12, "type", "text");
                builder.AddAttribute(13, "class", "w-full text-dashboard-input");
                builder.AddAttribute(14, "id", "name");
                builder.AddAttribute(15, "value", BindConverter.FormatValue(Data.Name));
                // The binder writes Name into Data on every input event, not only when Save is
                // pressed.
                builder.AddAttribute(16, "oninput", EventCallback.Factory.CreateBinder(this, value => Data.Name = value, Data.Name));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                // Channel
                if (IsMulticastInRange(Data.MulticastAddress))
                {
                    builder.OpenElement(17, "div");
                    builder.AddAttribute(18, "class", "flex flex-row");
                    builder.AddMarkupContent(19, "<label class=\"min-w-[180px] text-right pr-4\" for=\"channel\">Channel</label>");
                    builder.OpenElement(20, "input");
                    builder.AddAttribute(21, "type", "text");
                    builder.AddAttribute(22, "class", "w-full text-dashboard-input");
                    builder.AddAttribute(23, "id", "channel");
                    // This is one-way: the value comes from channelInput and typing goes through
                    // OnChannelChanged, which only accepts integers.
                    builder.AddAttribute(24, "value", channelInput);
                    builder.AddAttribute(25, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChannelChanged));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    // An out-of-range address replaces the channel input with read-only text.
                    builder.AddMarkupContent(26, "<div class=\"flex flex-row\"><label class=\"min-w-[180px] text-right pr-4\" for=\"channel\">Channel</label><label type=\"text\" class=\"w-full text-white\" id=\"channel\">Out of channel range</label></div>");
                }

                // Multicast
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "flex flex-row");
                builder.AddMarkupContent(29, "<label class=\"min-w-[180px] text-right pr-4\" for=\"name\">Multicast</label>");
                builder.OpenElement(30, "input");
                builder.AddAttribute(31, "type", "text");
                builder.AddAttribute(32, "class", "w-full text-dashboard-input");
                builder.AddAttribute(33, "id", "name");
                builder.AddAttribute(34, "value", multicastAddress);
                builder.AddAttribute(35, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnAddressChanged));
                builder.CloseElement();
                builder.CloseElement();

                // SDP
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "flex flex-row");
                builder.AddMarkupContent(39, "<label class=\"min-w-[180px] text-right pr-4\" for=\"password\">SDP (optional)</label>");
                builder.OpenElement(40, "textarea");
                builder.AddAttribute(41, "readonly");
                builder.AddAttribute(42, "type", "text");
                builder.AddAttribute(43, "class", "w-full text-dashboard-input h-[200px] multi");
                builder.AddAttribute(44, "id", "channel");
                // Input events pass the text to DecodeSDP, which may update the name, address and
                // channel. The onchange binder below also stores the text in Data.SDP.
                builder.AddAttribute(45, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => DecodeSDP(e.Value?.ToString())));
                builder.AddAttribute(46, "value", BindConverter.FormatValue(Data.SDP));
                builder.AddAttribute(47, "onchange", EventCallback.Factory.CreateBinder(this, value => Data.SDP = value, Data.SDP));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                // Save
                builder.OpenElement(49, "div");
                builder.AddAttribute(50, "class", "w-full flex justify-end");
                builder.OpenComponent<DashboardButton>(51);
                builder.AddComponentParameter(52, "Text", "Save");
                // Save only downloads the SDP as a file and does nothing when SDP is null.
                builder.AddComponentParameter(53, "OnClick", EventCallback.Factory.Create(this, SaveSdpAsFile));
                builder.CloseComponent();
                builder.CloseElement();

                // SAP
                builder.OpenElement(55, "div");
                builder.AddAttribute(56, "class", "flex flex-row");
                builder.AddMarkupContent(57, "<label class=\"min-w-[180px] text-right pr-4\" for=\"password\">SAP Advertisement</label>");
                builder.OpenComponent<ToggleButton>(58);
                builder.AddComponentParameter(59, "AutoToggle", true);
                builder.AddComponentParameter(60, "Value", Data.SapEnabled);
                // AutoToggle lets the button flip itself, and this callback copies the new state
                // into SapEnabled.
                builder.AddComponentParameter(61, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Data.SapEnabled = value));
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Checks if the given multicast address is in the range 239.192.0.0 - 239.193.255.255
        /// </summary>
        /// <param name="multicastAddress">The multicast address to check.</param>
        /// <returns>True if the address is within the range, false otherwise.</returns>
        private bool IsMulticastInRange(string? multicastAddress)
        {
            if (IPAddress.TryParse(multicastAddress, out var ipAddress))
            {
                var bytes = ipAddress.GetAddressBytes();
                if (bytes[0] == 239 && (bytes[1] == 192 || bytes[1] == 193)) 
                { 
                    // All ok
                    return true; 
                }
            }
            else if (string.IsNullOrEmpty(multicastAddress))
            {
                // Let's not warn if blank for a new destination
                return true;
            }
            return false;
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Both fields stay null when no Data is supplied.
            channelInput = Data?.Channel;
            multicastAddress = Data?.MulticastAddress;
            // When a destination has a channel but no address, the address is derived from the
            // channel. If Channel is also null, the parse in OnChannelChanged fails and nothing
            // changes.
            if (string.IsNullOrEmpty(multicastAddress))
            {
                OnChannelChanged(new ChangeEventArgs { Value = Data?.Channel
                });
            }
        }

        private async Task SaveSdpAsFile()
        {
            if (Data?.SDP != null)
            {
                // Calls a JavaScript function named saveAsFile with the file name Name + ".sdp"; a
                // null Name gives just ".sdp".
                await JSRuntime.InvokeVoidAsync("saveAsFile", Data.Name + ".sdp", Data.SDP);
            }
        }

        /// <summary>
        /// Stores the raw text first. A parsable in-range address then sets both Data.Channel and
        /// channelInput. Anything else clears the channel, including blank text, which passes the
        /// range check but fails to parse. This method does not update the multicastAddress field,
        /// so DecodeSDP copies it afterwards.
        /// </summary>
        private void OnAddressChanged(ChangeEventArgs e)
        {
            if (Data != null)
            {
                Data.MulticastAddress = e.Value?.ToString();

                if (IsMulticastInRange(Data.MulticastAddress) && IPAddress.TryParse(Data.MulticastAddress, out var ipAddress))
                {
                    Data.Channel = channelInput = ipAddress.ToLivewireChannel();
                }
                else
                {
                    Data.Channel = null;
                }
            }
        }

        /// <summary>
        /// Text that is not an integer is ignored, leaving channel and address unchanged. A valid
        /// number sets the channel and derives the address, updating both the Data properties and
        /// the mirror fields.
        /// </summary>
        private void OnChannelChanged(ChangeEventArgs e)
        {
            if (Data != null)
            {
                if (int.TryParse(e.Value?.ToString(), out var channel))
                {
                    Data.Channel = channelInput = channel;
                    Data.MulticastAddress = multicastAddress = channel.ToLivewireAddress().ToString();
                }
            }
        }

        private void DecodeSDP(string? sdp)
        {
            if ((Data != null) && (sdp != null))
            {
                Data.SDP = sdp;

                // Splitting on '\n' leaves a trailing '\r' on CRLF lines. The prefix checks are
                // unaffected, the address scan stops before it, and Trim removes it from the name.
                var lines = sdp.Split('\n');
                if (lines != null && lines.Any())
                {
                    // Takes the first line beginning "s=" in any letter case, and likewise the
                    // first "c=IN IP4" line below.
                    var sessionName = lines.Where(x => x.ToLower().StartsWith(S_STRING.ToLower())).FirstOrDefault();
                    var address = lines.Where(x => x.ToLower().StartsWith(C_IN_STRING.ToLower())).FirstOrDefault();
                    if (!string.IsNullOrEmpty(address))
                    {
                        // Remove C,
                        // EG parse for multicast "c=IN IP4 239.193.28.139/10"
                        var ipaddress = new StringBuilder();
                        for (int cnt = C_IN_STRING.Length + 1; cnt < address.Length; cnt++)
                        {
                            var c = address[cnt];
                            if (c == '.' || char.IsNumber(c))
                            {
                                ipaddress.Append(c);
                                continue;
                            }
                            break;
                        }
                        if (ipaddress.Length > 0)
                        {
                            // Reuses OnAddressChanged so the channel is derived or cleared exactly
                            // as when typing an address, then mirrors the stored address into the
                            // input field.
                            OnAddressChanged(new ChangeEventArgs { Value = ipaddress.ToString() });
                            multicastAddress = Data.MulticastAddress;
                        }
                    }

                    // The name is taken from the SDP only when Name is still empty, and the line
                    // must be longer than three characters. "s=A" is skipped, while "s=AB" gives
                    // "AB" after the prefix is cut off and the rest trimmed.
                    if (!string.IsNullOrEmpty(sessionName) 
                        && string.IsNullOrEmpty(Data.Name) 
                        && sessionName.Length > S_STRING.Length + 1)
                    {
                        Data.Name = sessionName.Substring(S_STRING.Length, sessionName.Length - S_STRING.Length)?.Trim();
                    }
                }
            }
        }
    }
}
