/*
 * Logs exceptions from faulted tasks that nobody observed, using a handler attached to the
 * process-wide TaskScheduler event when the service is constructed.
 */
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace Infinity.Server.Services.UnobservedError
{
    public class UnobservedErrorService
    {
        public ILogger<UnobservedErrorService> Log { get; }

        public UnobservedErrorService(ILogger<UnobservedErrorService> log)
        {
            Log = log;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        }

        private void TaskScheduler_UnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
        {
            Log.LogError("Unobserved task exception: " + e.Exception.Message);
            // Marking it observed stops the runtime from treating it as unhandled.
            e.SetObserved();
        }
    }
}
