using System.Net;
using Infinity.Shared;
using Microsoft.Extensions.Logging;

namespace Infinity.Server.Services.LivewireAdvertisement
{
    /// <summary>
    /// This class holds the "allowed" and "excluded" network ranges that are used to control
    /// which devices' adverts are accepted.
    /// </summary>
    public class LivewireAdvertisementConfiguration
    {
        #region accessors and private variables

        /// <summary>
        /// Adverts arrive on this UDP port, sent to the multicast group below.
        /// </summary>
        public const int ADVERT_PORT = 4001;
        public const string LIVEWIRE_ADVERT_ADDRESS = "239.192.255.3";

        public List<IpAddressRange> AllowedRanges { get; set; }
        public List<IpAddressRange> ExcludedRanges { get; set; }
        public List<string> LivewireNICs { get; set; }
        #endregion accessors and private variables

        #region property setters

        public void SetInterfaces(string[] nics)
        {
            if(nics != null)
            {
                // Copies the array into a new list. A null argument leaves the existing list
                // untouched, which may itself still be null.
                this.LivewireNICs = new(nics);
               
            }
        }

        /// <summary>
        /// Given a set of strings from configuration, set the allowed and excluded ranges
        /// </summary>
        public void SetRanges(string allowedRanges, string excludedRanges)
        {
            AllowedRanges = IpAddressRange.Parse(allowedRanges, ",", "-");
            ExcludedRanges = IpAddressRange.Parse(excludedRanges, ",", "-");
        }

        #endregion property setters

        #region range filtering methods

        /// <summary>
        /// Return true if the specifies IP4address is in the allowed and excluded ranges.  Note that an network IN the
        /// allowed range can be excluded if it matches an address in the excluded range
        /// </summary>
        public bool IsAddressAllowed(string address)
        {
            // A string that does not parse as an address is rejected rather than throwing.
            return IPAddress.TryParse(address, out IPAddress ip) ? IsAddressAllowed(ip) : false;
        }

        /// <summary>
        /// Return true if the specifies IP4address is in the allowed and excluded ranges.  Note that an network IN the
        /// allowed range can be excluded if it matches an address in the excluded range
        /// </summary>
        public bool IsAddressAllowed(IPAddress address)
        {
            // Exclusion always wins, so an address inside both lists is rejected.
            bool toReturn = true;
            // A null allowed list places no restriction. A non-null but empty list rejects every
            // address, because Any() is false.
            if (AllowedRanges != null)
            {
                toReturn &= AllowedRanges.Where(x => x.IsInRange(address)).Any();
            }

            // A null excluded list excludes nothing.
            if (ExcludedRanges != null)
            {
                toReturn &= !ExcludedRanges.Where(x => x.IsInRange(address)).Any();
            }

            return toReturn;
        }

        #endregion range filtering methods

        #region logging

        /// <summary>
        /// Allowed ranges are logged before excluded ones.
        /// </summary>
        public void LogRanges(ILogger log)
        {
            LogAllowedRanges(log);
            LogExcludedRanges(log);
        }

        private void LogExcludedRanges(ILogger log)
        {
            if (ExcludedRanges != null)
            {
                foreach (IpAddressRange x in ExcludedRanges)
                {
                    log.LogInformation("Livewire adverts excluded from {range}", x);
                }
            }
        }

        private void LogAllowedRanges(ILogger log)
        {
            if (AllowedRanges != null)
            {
                foreach (IpAddressRange x in AllowedRanges)
                {
                    log.LogInformation("Livewire adverts allowed from {range}", x);
                }
            }
        }

        #endregion logging
    }
}
