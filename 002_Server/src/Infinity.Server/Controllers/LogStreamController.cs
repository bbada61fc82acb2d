#nullable disable
using Microsoft.AspNetCore.Mvc;
using Serilog.Events;

namespace Infinity.Server.Controllers
{
    /// <summary>
    /// Server-sent events endpoint that streams entries from the in-memory log sink until the
    /// client disconnects.
    /// </summary>
    [Route("[controller]")]
    public class LogStreamController : ControllerBase
    {
        private readonly InMemoryLogSink _logSink;

        public LogStreamController(InMemoryLogSink logSink)
        {
            _logSink = logSink;
        }

        [HttpGet]
        public async Task Get(string minLevel = "Information")
        {
            Response.Headers.Append("Content-Type", "text/event-stream");
            // Parsing ignores case, so "warning" and "Warning" select the same level.
            if (!Enum.TryParse(minLevel, true, out LogEventLevel logLevel))
            {
                logLevel = LogEventLevel.Information; // Default to Information if the level is not recognized
            }

            // Start from the beginning so that logs written before the connection are sent too
            var lastLogSent = DateTimeOffset.MinValue;

            // Polls once a second. Each pass sends only events newer than the last one written.
            while (!Request.HttpContext.RequestAborted.IsCancellationRequested)
            {
                var logEvents = _logSink.GetLogEvents()
                    .Where(x => x.Timestamp > lastLogSent)
                    .OrderBy(x => x.Timestamp)
                    .ToList();

                foreach (var logEvent in logEvents)
                {
                    // LogEventLevel values rise with severity, so anything below the requested
                    // level is dropped.
                    if (logEvent.Level < logLevel)
                    {
                        continue; // Filter by log level
                    }
                    // SSE requires each message to end with a blank line, hence the trailing
                    // "\n\n".
                    string data = $"data: {logEvent.Timestamp:d} {logEvent.Timestamp:t}-{logEvent.Level}-{logEvent.RenderMessage()}\n\n";
                    await Response.WriteAsync(data);
                    await Response.Body.FlushAsync();
                    lastLogSent = logEvent.Timestamp; // Update the last log sent timestamp
                }

                await Task.Delay(1000); // Wait for a second before checking for new logs
            }
        }
    }
}
