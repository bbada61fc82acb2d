/*
 * Holds the most recent 5000 log events in memory as a Serilog sink; the queue is static, so every
 * instance writes to and reads from the same buffer.
 */
using Serilog.Core;
using Serilog.Events;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System;

namespace Infinity.Server
{
    public class InMemoryLogSink : ILogEventSink, IDisposable
    {
        private static readonly ConcurrentQueue<LogEvent> _logEvents = new ConcurrentQueue<LogEvent>();
        private const int MaxLogCount = 5000;

        public void Emit(LogEvent logEvent)
        {
            _logEvents.Enqueue(logEvent);
            // Trims oldest first: the 5001st event pushes out the earliest one.
            while (_logEvents.Count > MaxLogCount)
            {
                _logEvents.TryDequeue(out _);
            }
        }

        public IEnumerable<LogEvent> GetLogEvents()
        {
            // Returns the live queue; enumerating a ConcurrentQueue walks a snapshot, so
            // concurrent Emit calls do not break a reader.
            return _logEvents;
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
