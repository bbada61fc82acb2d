/*
 * Deletes old .log files from one directory on a thread-pool timer; Start arms the timer and each
 * tick runs CleanupOldLogFiles.
 */
using System.IO;
using System.Threading;

namespace Infinity.Server
{
    public static class LogFileCleanup
    {
        /// <summary>
        /// Held in a static field so the timer stays referenced and keeps firing.
        /// </summary>
        private static Timer? cleanupTimer;

        public static void Start(string logDirectory, int retentionDays, int intervalInHours)
        {
            var intervalInMilliseconds = TimeSpan.FromHours(intervalInHours).TotalMilliseconds;

            // A due time of zero runs the first cleanup immediately; an intervalInHours of 0 gives
            // a zero period, which makes the timer fire only once.
            cleanupTimer = new Timer(_ => CleanupOldLogFiles(logDirectory, retentionDays), null, TimeSpan.Zero, TimeSpan.FromMilliseconds(intervalInMilliseconds));

        }

        private static void CleanupOldLogFiles(string logDirectory, int retentionDays)
        {
            // Any exception, such as a locked file, ends this pass for the remaining files until
            // the next tick.
            try
            {
                // Only the top level of the directory is searched.
                var logFiles = Directory.GetFiles(logDirectory, "*.log");
                foreach (var file in logFiles)
                {
                    var fileInfo = new FileInfo(file);
                    // Age comes from creation time: with retentionDays 7, a file created eight
                    // days ago is deleted and one created six days ago is kept.
                    if (fileInfo.CreationTimeUtc < DateTime.UtcNow.AddDays(-retentionDays))
                    {
                        fileInfo.Delete();
                    }
                }
            }
            catch (Exception ex)
            {
                // Log any errors during cleanup
                Console.WriteLine($"Error during log file cleanup: {ex.Message}");
            }
        }
    }
}
