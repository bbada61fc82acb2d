namespace Infinity.Server.Services.LivewireAdvertisement
{
    /// <summary>
    /// Tracks one advert: when it was last received and how many times. Count starts at zero.
    /// </summary>
    public class AdvertRecord
    {
        #region accessor variables

        /// <summary>
        /// last time we received this advert
        /// </summary>
        public DateTime LastSeen { get; set; }

        /// <summary>
        /// Total number of this advert we have had since the application started
        /// </summary>
        public int Count { get; set; } = 0;

        #endregion accessor variables
    }
}
