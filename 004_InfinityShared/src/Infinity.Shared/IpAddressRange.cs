/*
 * Represents inclusive ranges of IP addresses and tests membership by comparing raw address bytes.
 * Parse reads a separated list whose entries are either "low-high" or a single address, and turns
 * a single address into a one-address range.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;

namespace Infinity.Shared
{
    public class IpAddressRange
    {
        readonly AddressFamily addressFamily;
        readonly byte[] lowerBytes;
        readonly byte[] upperBytes;

        public IpAddressRange(IPAddress lowerInclusive, IPAddress upperInclusive)
        {
            // The address family is taken from the lower bound only, and IsInRange rejects any
            // address of a different family.
            this.addressFamily = lowerInclusive.AddressFamily;
            this.lowerBytes = lowerInclusive.GetAddressBytes();
            this.upperBytes = upperInclusive.GetAddressBytes();
        }

        public static List<IpAddressRange>? Parse(string? range, string rangeSeparator = ",", string boundSeparator = "-")
        {
            // Null or empty input gives null, while input that has no valid entries gives an empty
            // list.
            if (string.IsNullOrEmpty(range))
            {
                return null;
            }

            List<IpAddressRange> result = new List<IpAddressRange>();

            var ranges = range.Split(rangeSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

            if (ranges.Length > 0)
            {
                foreach (var item in ranges)
                {
                    var items = item.Split(boundSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

                    if (items.Length == 2)
                    {
                        // An entry whose bounds do not parse as addresses is skipped silently.
                        if (System.Net.IPAddress.TryParse(items[0].Trim(), out var ipAddress1) && System.Net.IPAddress.TryParse(items[1].Trim(), out var ipAddress2))
                        {
                            result.Add(new Infinity.Shared.IpAddressRange(ipAddress1, ipAddress2));
                        }
                    }
                    else if (items.Length == 1)
                    {
                        if (System.Net.IPAddress.TryParse(items[0].Trim(), out var ipAddress))
                        {
                            result.Add(new Infinity.Shared.IpAddressRange(ipAddress, ipAddress));
                        }
                    }
                    else
                    {
                        // An entry that splits into more than two parts throws, and so does an
                        // entry of only "-", which yields zero parts.
                        throw new Exception($"There are {items.Length} items in this address range");
                    }
                }
            }
            return result;
        }

        public bool IsInRange(IPAddress address)
        {
            if (address.AddressFamily != this.addressFamily)
            {
                return false;
            }

            var addressBytes = address.GetAddressBytes();

            // The flags record whether the bytes so far still equal the lower or upper bound. Once
            // both are false, the address lies strictly inside the range and the loop stops.
            bool lowerBoundary = true, upperBoundary = true;

            for (var i = 0; i < this.lowerBytes.Length &&
                (lowerBoundary || upperBoundary); i++)
            {
                if ((lowerBoundary && addressBytes[i] < lowerBytes[i]) ||
                    (upperBoundary && addressBytes[i] > upperBytes[i]))
                {
                    return false;
                }

                lowerBoundary &= (addressBytes[i] == lowerBytes[i]);
                upperBoundary &= (addressBytes[i] == upperBytes[i]);
            }

            return true;
        }
    }
}
