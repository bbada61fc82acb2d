/*
 * Runs one TCP conversation with an LWRP device. One task receives socket bytes into a pipe, a
 * second splits them into LF-terminated lines and hands each decoded line to LwrpLineProcessor,
 * and a third sends VER at intervals. PipeClientAsync starts these three tasks, sends an initial
 * VER, and when any of them finishes it cancels their shared token and awaits all three, logging
 * their failures. Outgoing text goes through SendString, which appends CRLF, masks LOGIN arguments
 * in the log and pauses LwrpSendDelay after each write. Received lines and unsuppressed sent lines
 * are recorded in a bounded queue exposed as Last100Messages.
 */
using Infinity.Server.Services.CommandPipeline;
using Infinity.Server.Services.Docker;
using Infinity.Server.Services.Lwrp.LwrpLineProcessors;
using Infinity.Shared;
using System.Buffers;
using System.IO.Pipelines;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Infinity.Server.Services.Lwrp
{
    public class LwrpConnection
    {
        /// <summary>
        /// LWRP lines end in CR LF. SendString appends this to outgoing text, and the reader splits
        /// incoming bytes on the LF.
        /// </summary>
        private const string LWRP_LINE_TERMINATOR = "\r\n";

        private readonly Socket socket;
        private readonly IPAddress address;
        private readonly int port;
        private readonly DataService dataService;
        private readonly LwrpLineProcessor lwrpCommandHandler;
        private readonly ILogger<LwrpService> log;

        public IPAddress IPAddress => this.address;
        public int Port => this.port;
        public TimeSpan PingRoundTrip { get; set; }
        public Socket Socket => this.socket;
        public int LwrpSendDelay { get; set; } = 100;
        public List<string> Last100Messages => last100Messages.GetItems();
        public int PingFrequencyDelay { get; set; } = 5000;
        public int PingTimeout { get; set; } = 5000;

        /// <summary>
        /// This makes the first wait of the periodic VER loop 60 s instead of 10 s. Only
        /// SendPeriodicVerCommand reads it and clears it.
        /// </summary>
        private bool firstPing = true;
        /// <summary>
        /// Recent traffic, with "&gt;&gt;" before sent lines and "&lt;&lt;" before received lines.
        /// It is built with a capacity of 500, and how it bounds itself is up to
        /// FixedSizeConcurrentQueue.
        /// </summary>
        private readonly FixedSizeConcurrentQueue<string> last100Messages = new FixedSizeConcurrentQueue<string>(500);

        public LwrpConnection(Socket socket, IPAddress ipAddress, int port, CommandPipelineService commandPipelineService, DataService dataService, IConfiguration configuration, PanelSecurityService panelSecurityService, LwrpSecurityService lwrpSecurityService, PanelNetworkingService panelNetworkingService, ILogger<LwrpService> log, DockerService dockerService)
        {
            // The line processor is built before the connected check and is given this instance,
            // so its handlers can reach back into the connection.
            lwrpCommandHandler = new LwrpLineProcessor(commandPipelineService, dataService, this, panelNetworkingService, lwrpSecurityService, panelSecurityService, log, dockerService);
            if (!socket.Connected)
            {
                throw new Exception("can't use this socket, it's not connected.");
            }

            this.socket = socket;
            this.address = ipAddress;
            this.port = port;
            this.dataService = dataService;


            // GetValue<int> without a default returns 0 for a missing key, which replaces the
            // initializer values of 100 and 5000. With 0, Task.Delay(0) in SendString adds no
            // pause.
            LwrpSendDelay = configuration.GetValue<int>("Networking:LwrpSendDelay");
            PingFrequencyDelay = configuration.GetValue<int>("Networking:PingFrequency");
            PingTimeout = configuration.GetValue<int>("Networking:PingTimeout");

            this.log = log;

        }

        /// <summary>
        /// Closing the socket makes socket.Connected false, and the loops in FillPipeAsync,
        /// ReadPipeAsync and SendPeriodicVerCommand test that flag.
        /// </summary>
        public void Close()
        {
            socket.Close();
        }

        /// <summary>
        /// Sends a string to the LWRP socket.
        /// </summary>
        public async Task SendString(string data, bool supressLog = false)
        {
            // Trim removes any CR, LF or spaces at the ends first, so exactly one terminator ends
            // up appended. For example, "VER\r\n" becomes "VER", which is then sent as "VER\r\n".
            data = data.Trim();

            if (!data.EndsWith(LWRP_LINE_TERMINATOR))
            {
                data += LWRP_LINE_TERMINATOR;
            }

            // This is the text without its terminator, and it is used only for logging and the
            // traffic queue.
            string logCommand = data.Remove(data.Length - LWRP_LINE_TERMINATOR.Length);

            // Any command beginning "LOGIN " is logged and queued as "LOGIN ********", so its
            // argument never reaches the log.
            if (logCommand.StartsWith("LOGIN "))
            {
                logCommand = "LOGIN ********";
            }

            if (!supressLog)
            {
                log.LogInformation("LWRP > {address}:{port} {logCommand}", address, port, logCommand);
                // EncodeForDebug makes spaces and control characters visible in the stored entry.
                last100Messages.Enqueue(">>" + EncodeForDebug(logCommand));
            }

            // The whole line is encoded as UTF-8 and handed to one SendAsync call. The delay that
            // follows holds the caller for LwrpSendDelay ms, which spaces out consecutive commands
            // sent by the same caller.
            await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(data)), SocketFlags.None);
            await Task.Delay(LwrpSendDelay);
        }

        private string EncodeForDebug(string input)
        {
            StringBuilder sb = new StringBuilder();

            foreach (char c in input)
            {
                switch (c)
                {
                    case '\r':
                        sb.Append("\\r");
                        break;
                    case '\n':
                        sb.Append("\\n");
                        break;
                    case '\t':
                        sb.Append("\\t");
                        break;
                    case ' ':
                        sb.Append("[space]");
                        break;
                    case '\\':
                        sb.Append("\\\\");
                        break;
                    case '\"':
                        sb.Append("\\\"");
                        break;
                    case '\'':
                        sb.Append("\\'");
                        break;
                    case '\0':
                        sb.Append("\\0");
                        break;
                    case '\a':
                        sb.Append("\\a");
                        break;
                    case '\b':
                        sb.Append("\\b");
                        break;
                    case '\f':
                        sb.Append("\\f");
                        break;
                    case '\v':
                        sb.Append("\\v");
                        break;
                    default:
                        if (char.IsControl(c) || char.IsSurrogate(c))
                        {
                            // For non-printable characters, display their Unicode escape sequence
                            sb.AppendFormat("\\u{0:X4}", (int)c);
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Waits 60 s the first time and 10 s after that, then sends VER with logging suppressed.
        /// When the token is cancelled, Task.Delay throws TaskCanceledException, the catch logs it,
        /// and the loop condition then exits. So this task normally completes rather than faults,
        /// and it also completes when the socket disconnects.
        /// </summary>
        private async Task SendPeriodicVerCommand(CancellationToken token)
        {
            while (socket.Connected && !token.IsCancellationRequested)
            {
                try
                {
                    if (firstPing)
                    {
                        await Task.Delay(60000, token);
                        // This is cleared only after the full 60 s wait has finished. A
                        // cancellation during that wait leaves it true.
                        firstPing = false;
                    }
                    else
                    {
                        await Task.Delay(10000, token);
                    }

                    // Until dataService reports ingest complete, the loop keeps waiting and sends
                    // nothing.
                    if (dataService.Data.IsIngestComplete)
                    {
                        await SendString("VER", true);
                    }
                }
                catch (Exception e)
                {
                    log.LogError(e, "LWRP connection {ip}:{port}, error sending periodic VER command.", IPAddress, Port);
                }
            }
        }

        /// <summary>
        /// Sends one logged VER as soon as the pipe tasks have started.
        /// </summary>
        private async Task RequestAllData()
        {
            await SendString("VER", false);
        }

        public async Task PipeClientAsync()
        {
            var pipe = new Pipe();

            var cts = new CancellationTokenSource();

            // All three tasks share cts.Token. They are started before the first VER is sent, so
            // the reader is already running when the reply arrives.
            var writing = FillPipeAsync(socket, pipe.Writer, cts.Token);
            var reading = ReadPipeAsync(socket, pipe.Reader, cts.Token);
            var periodicCommand = SendPeriodicVerCommand(cts.Token);

            await RequestAllData();

            // WhenAny returns whichever task finishes first, whether it succeeded or faulted, and
            // does not throw itself.
            var task = await Task.WhenAny(reading, writing, periodicCommand);

            // Cancelling interrupts the pending ReceiveAsync, ReadAsync and Task.Delay calls in
            // the other two tasks so they can finish.
            cts.Cancel();

            try
            {
                // Awaiting the task that already finished rethrows its exception, if it had one.
                await task;
            }
            catch (Exception e)
            {
                log.LogError(e, "LWRP connection {ip}:{port} failed.", IPAddress, Port);
            }

            try
            {
                await reading;
            }
            catch (OperationCanceledException _)
            {
                // Normal cancellation, ignore
            }
            catch (Exception e)
            {
                log.LogError(e, "LWRP connection failed {ip}:{port}, error during reading task.", IPAddress, Port);
            }

            try
            {
                await writing;
            }
            catch (OperationCanceledException _)
            {
                // Normal cancellation, ignore
            }
            catch (Exception e)
            {
                log.LogError(e, "LWRP connection failed {ip}:{port}, error during writing task.", IPAddress, Port);
            }

            try
            {
                await periodicCommand;
            }
            catch (OperationCanceledException _)
            {
                // Normal cancellation, ignore
            }
            catch (Exception e)
            {
                log.LogError(e, "LWRP connection failed {ip}:{port}, error during periodic command task.", IPAddress, Port);
            }
        }

        /// <summary>
        /// Receives from the socket straight into pipe memory. Any receive error, including
        /// cancellation, is logged as a warning and leaves bytesRead at 0. That ends the loop just
        /// as a remote close does.
        /// </summary>
        async Task FillPipeAsync(Socket socket, PipeWriter writer, CancellationToken token)
        {
            while (socket.Connected && !token.IsCancellationRequested)
            {
                // GetMemory takes 5120 as a minimum size, so the block it returns may be larger.
                Memory<byte> memory = writer.GetMemory(5120);


                int bytesRead = 0;
                try
                {
                    bytesRead = await socket.ReceiveAsync(memory, SocketFlags.None, token);
                }
                catch (Exception e)
                {
                    log.LogWarning(e, "failed in fill pipe operation for remote endpoint {remoteEndPoint}", IPAddress);
                }


                if (bytesRead == 0)
                {
                    break;
                }

                writer.Advance(bytesRead);

                // FlushAsync makes the bytes visible to ReadPipeAsync and can wait while the
                // reader is behind. IsCompleted means the reader has completed, so nothing more
                // will be consumed.
                FlushResult flushResult = await writer.FlushAsync(token);

                if (flushResult.IsCompleted)
                {
                    break;
                }
            }

            // Completing the writer lets the reader receive IsCompleted once it has drained the
            // remaining data.
            writer.Complete();
        }

        async Task ReadPipeAsync(Socket socket, PipeReader reader, CancellationToken token)
        {
            try
            {
                while (socket.Connected && !token.IsCancellationRequested)
                {
                    ReadResult result;

                    try
                    {
                        result = await reader.ReadAsync(token);
                    }
                    catch (OperationCanceledException)
                    {
                        log.LogError("LWRP connection {ip}:{port} Reading task was canceled.", IPAddress, Port);
                        // Returning here still runs the finally block, so the reader is completed.
                        return;
                    }

                    ReadOnlySequence<byte> buffer = result.Buffer;
                    SequencePosition? position;

                    // Pulls out every complete LF-terminated line in the buffer. For example, "VER
                    // a\r\nERR 1" yields the line "VER a\r", and "ERR 1" is kept until more bytes
                    // arrive. Lines are awaited one at a time, so a slow handler delays parsing of
                    // the lines after it.
                    do
                    {
                        position = buffer.PositionOf((byte)'\n');

                        if (position != null)
                        {
                            ReadOnlySequence<byte> line = buffer.Slice(0, position.Value);
                            await ProcessLineAsync(line);
                            // GetPosition(1, position) moves one byte past the LF, so the
                            // separator is not included in the next line.
                            buffer = buffer.Slice(buffer.GetPosition(1, position.Value));
                        }
                    } while (position != null);

                    // Marks the extracted lines as consumed and the partial tail as examined. This
                    // makes the next ReadAsync wait for new bytes instead of returning the same
                    // data again.
                    reader.AdvanceTo(buffer.Start, buffer.End);

                    // After the writer completes, any trailing bytes with no LF are not passed to
                    // ProcessLineAsync.
                    if (result.IsCompleted)
                    {
                        break;
                    }
                }


            }
            catch (Exception e)
            {
                log.LogError(e, "LWRP Connection {ip}:{port} unexpected error during reading from pipe.", IPAddress, Port);
            }
            finally
            {
                reader.Complete();
            }
        }

        /// <summary>
        /// If decoding fails, the error is logged and data stays null, so the line is skipped. A
        /// bare CRLF also ends up empty after trimming and is skipped.
        /// </summary>
        async Task ProcessLineAsync(ReadOnlySequence<byte> line)
        {
            string data = null;

            try
            {
                data = SegmentsToString(line);
            }
            catch (Exception e)
            {
                log.LogError(e, "LWRP Connection {ip}:{port} failed to convert segments to string", IPAddress, Port);
            }

            // Process and handle line
            if (!string.IsNullOrEmpty(data))
            {
                LogError(data);
                // The received text is stored as it is, not passed through EncodeForDebug.
                last100Messages.Enqueue("<<" + data);
                // Handle LWRP+ command here
                await lwrpCommandHandler.HandleLwrpCommandAsync(data);
            }
        }

        /// <summary>
        /// Skips any line containing "VER ". Lines starting with "ERR" are logged as warnings and
        /// all other lines at debug level.
        /// </summary>
        private void LogError(string command)
        {
            if (!command.Contains("VER "))
            {
                if (command.StartsWith("ERR"))
                {
                    log.LogWarning("LWRP < {address}:{port} {command}", address, port, command);
                }
                else
                {
                    log.LogDebug("LWRP < {address}:{port} {command}", address, port, command);
                }
            }
        }

        /// <summary>
        /// Copies a possibly multi-segment sequence into one contiguous array. This way, a UTF-8
        /// character whose bytes span two segments decodes intact.
        /// </summary>
        static string SegmentsToString(ReadOnlySequence<byte> data)
        {
            byte[] bytes = new byte[data.Length];
            int offset = 0;
            foreach (ReadOnlyMemory<byte> segment in data)
            {
                segment.Span.CopyTo(bytes.AsSpan(offset));
                offset += segment.Length;
            }
            return ProcessString(bytes);
        }

        static string ProcessString(byte[] data)
        {
            // Trim removes whitespace at the ends, then the Replace calls drop any CR or LF left
            // inside. For example, the line "VER a\r" becomes "VER a".
            return Encoding.UTF8.GetString(data).Trim().Replace("\r", string.Empty).Replace("\n", string.Empty);
        }
    }
}
