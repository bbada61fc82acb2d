namespace Infinity.Server
{
    public static class ApplicationConstants
    {
        private const string RendererNamePrefix = "R:";

        /// <summary>
        /// Minutes a login token lives, and a locked-out user waits.
        /// </summary>
        public static int GetLoginTokenTimeout() => 30;

        public static Version GetMinumumFirmwareVersion() => new Version(8, 7, 2);

        /// <summary>
        /// Renderer sources and destinations carry this prefix, so that reading them back from a device skips them.
        /// </summary>
        public static string GetRendererNamePrefix() => RendererNamePrefix;

        public static string GetRendererName(string destinationName) => RendererNamePrefix + destinationName;
    }
}
