/*
 * Converts between channel numbers and multicast addresses. 239.192.x.y is channel x*256+y,
 * 239.193.x.y is the negative of that, and any other address is channel 0.
 */
using System;
using System.Net;

namespace Infinity.Shared.Helpers
{
    public static class IPAddressExtensions
    {
        public static int ToLivewireChannel(this IPAddress ipAddress)
        {
            var channelNumber = 0;
            var toByte = ipAddress.GetAddressBytes();

            if (toByte[0] != 239)
            {
                return 0;
            }

            switch (toByte[1])
            {
                case 192:
                    channelNumber = (toByte[2] * 256) + toByte[3];
                    break;
                case 193:
                    channelNumber = -((toByte[2] * 256) + toByte[3]);
                    break;
                default:
                    break;
            }
            return channelNumber;
        }

        public static IPAddress ToLivewireAddress(this int channelNumber)
        {
            var firstByte = Math.DivRem(Math.Abs(channelNumber), 256, out var endBytes);
            return IPAddress.Parse(string.Format(channelNumber > 0 ? "239.192.{0}.{1}" : "239.193.{0}.{1}", firstByte, endBytes));
        }
    }
}
