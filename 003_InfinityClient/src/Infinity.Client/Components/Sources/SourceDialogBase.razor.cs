/*
 * Shared base for source edit dialogs that keeps a source's multicast address and channel number
 * consistent. Editing either one recomputes the other through the ToLivewireChannel and
 * ToLivewireAddress extensions, and pasting an SDP fills in the name and address. Edits are
 * written straight into the bound Data object and into the input fields channelInput and
 * multicastAddress. Nothing happens while Data is null.
 */
using Microsoft.AspNetCore.Components;
using Infinity.Shared.Dtos;
using Infinity.Shared.Tools;
using Infinity.Shared.Helpers;
using System.Net;

namespace Infinity.Client.Components.Sources
{
    public abstract class SourceDialogBase : ComponentBase
    {
        [Parameter] public Shared.Dtos.Source? Data { get; set; }

        protected int? channelInput;
        protected string? multicastAddress;

        protected static bool IsMulticastInRange(string multicastAddress)
        {
            // Try to parse the IP address
            if (System.Net.IPAddress.TryParse(multicastAddress, out System.Net.IPAddress address))
            {
                // Get the bytes of the IP address
                byte[] ipBytes = address.GetAddressBytes();

                // Check if the first byte is 239 and the second byte is 192 or 193
                if (ipBytes[0] == 239 && (ipBytes[1] == 192 || ipBytes[1] == 193))
                {
                    return true;
                }
            }
            else if (string.IsNullOrEmpty(multicastAddress) == true)
            {
                // Ignore the multicast address for now - allows Planet Audio/NDI sources to
                // not have addresses set while others do
                return true;
            }

            return false;
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            channelInput = Data?.Channel;
            multicastAddress = Data?.MulticastAddress;
        }

        protected void OnAddressChanged(ChangeEventArgs e)
        {
            if (Data != null)
            {
                Data.MulticastAddress = e.Value?.ToString();

                // Only an in-range address yields a channel; any other address, including an empty
                // one, leaves the channel unset.
                if (IsMulticastInRange(Data.MulticastAddress) == true && IPAddress.TryParse(Data.MulticastAddress, out var address) == true)
                {
                    Data.Channel = channelInput = address.ToLivewireChannel();
                }
                else
                {
                    Data.Channel = null;
                }
            }
        }

        protected void OnChannelChanged(ChangeEventArgs e)
        {
            if (Data != null)
            {
                // Non-numeric input is ignored, so both the source and the fields stay unchanged.
                if (int.TryParse(e.Value?.ToString(), out var channel) == true)
                {
                    Data.Channel = channelInput = channel;
                    Data.MulticastAddress = multicastAddress = channel.ToLivewireAddress().ToString();
                }
            }
        }

        protected void DecodeSDP(string sdp)
        {
            if (Data != null)
            {
                if (string.IsNullOrEmpty(sdp) == false)
                {
                    var decoder = new SdpDecoder(sdp);

                    multicastAddress = decoder.Connection.Address;
                    Data.Name = decoder.SessionName;

                    // Routing through OnAddressChanged stores the decoded address on the source
                    // and derives its channel exactly as for a typed address.
                    OnAddressChanged(new ChangeEventArgs { Value = multicastAddress });
                }
            }
        }
    }
}
