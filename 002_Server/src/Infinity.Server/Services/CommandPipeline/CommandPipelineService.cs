/*
 * Runs commands one at a time on a background loop, or directly through ExecuteCommandAsync.
 * Callers put commands on a concurrent queue and signal an auto-reset event. The loop started by
 * Start takes each command, opens a transaction, checks authorization and hands the command to
 * every matching command processor. When the queue has drained, or certain intercom and ingest
 * conditions hold, it saves data and regenerates renderers and intercom APIs. It then commits,
 * broadcasts, replies and logs, and completes any waiter registered under the command Id.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using Infinity.Server.Services;
using Infinity.Server.Services.CommandPipeline.CommandProcessors;
using Infinity.Server.Services.InfinityApi;
using Infinity.Server.Services.IntercomApi;
using Infinity.Server.Services.LivewireAdvertisement;
using Infinity.Server.Services.Renderers;
using Infinity.Server.Services.Security;
using Infinity.Server.Services.Transactions;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Transaction = Infinity.Server.Transactions.Transaction;

namespace Infinity.Server.Services.CommandPipeline
{
    public class CommandPipelineService
    {
        /// <summary>
        /// Waiters from EnqueueAndWaitForCompletionAsync, keyed by command Id, so at most one
        /// caller waits on a given Id at a time; entries are removed when the loop completes or
        /// fails that command.
        /// </summary>
        private readonly ConcurrentDictionary<string, TaskCompletionSource<ICommand>> commandCompletionSources;
        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly CancellationToken cancellationToken;
        private readonly IServiceProvider provider;
        private readonly DataService dataService;
        private readonly TransactionService transactionService;
        private readonly RendererService rendererService;
        private readonly IntercomApiService intercomApiService;
        private readonly SecurityService securityService;
        private readonly ILogger<ILivewireAdvertisementService> log;
        private readonly Stopwatch saveDebounce;
        /// <summary>
        /// Commands with these strings, or with an operator in nonUpdatingCommandOperators, are
        /// never treated as persistent by IsPersistentCommand, so they trigger no save or
        /// renderer/API work.
        /// </summary>
        private readonly List<CommandStrings> nonUpdatingCommandStrings;
        /// <summary>
        /// Filled lazily from the service provider on first dispatch rather than in the
        /// constructor; it stays empty, and is queried again on each dispatch, if no processors are
        /// registered.
        /// </summary>
        private List<ICommandProcessor> commandProcessors;
        private readonly List<CommandOperators> nonUpdatingCommandOperators;
        /// <summary>
        /// Auto-reset, so each Set wakes the waiting loop once; a Set that arrives while the loop
        /// is busy leaves the event signalled and the next wait returns at once, which is harmless
        /// because the loop checks the queue again.
        /// </summary>
        private readonly EventWaitHandle eventWaitHandle;

        private ConcurrentQueue<ICommand> Commands { get; set; }

        public CommandPipelineService(IServiceProvider provider, DataService dataService, TransactionService transactionService,
            RendererService rendererService, IntercomApiService intercomApiService, SecurityService securityService,
            ILogger<ILivewireAdvertisementService> log)
        {
            this.provider = provider;
            this.dataService = dataService;
            this.transactionService = transactionService;
            this.rendererService = rendererService;
            this.intercomApiService = intercomApiService;
            this.securityService = securityService;
            this.log = log;
            commandCompletionSources = new ConcurrentDictionary<string, TaskCompletionSource<ICommand>>();
            cancellationTokenSource = new CancellationTokenSource();
            cancellationToken = cancellationTokenSource.Token;
            saveDebounce = new Stopwatch();
            nonUpdatingCommandStrings = new List<CommandStrings> { CommandStrings.Request };
            nonUpdatingCommandOperators = new List<CommandOperators> { CommandOperators.Query };
            commandProcessors = new List<ICommandProcessor>();
            eventWaitHandle = new AutoResetEvent(false);
            Commands = new ConcurrentQueue<ICommand>();
        }

        public void Start()
        {
            // The loop runs on a thread-pool task that is not awaited or stored, so its lifetime
            // is governed only by the cancellation token.
            Task.Run(() => ProcessCommandsAsync(eventWaitHandle, cancellationToken));
        }
        public void Stop()
        {
            // The loop checks the token only between commands, or after waking from its idle wait
            // of at most 100 ms, so a command already running is finished first.
            cancellationTokenSource.Cancel();
        }

        public bool IsEmpty => Commands.IsEmpty;

        public void EnqueueCommand(ICommand command, object origin)
        {
            if (origin != null)
            {
                // Origin records the caller's type name, which is later used as the reply target
                // and compared with "LwrpLineProcessor" in IsHardwareAffectingCommand.
                command.Origin = origin.GetType().Name;
            }

            Commands.Enqueue(command);

            // Wakes the processing loop without waiting out its 100 ms timeout.
            eventWaitHandle.Set();
        }

        /// <summary>
        /// Runs a command straight away on the caller's task, bypassing the queue. It opens no
        /// transaction of its own, does no save or renderer/API work, and does not broadcast or
        /// reply. Unlike the queue path, it adds no error when authorization fails.
        /// </summary>
        public async Task ExecuteCommandAsync(ICommand command, object origin)
        {
            CommandPerformanceMetrics commandPerformanceMetrics = new CommandPerformanceMetrics();
            Stopwatch stopwatch = Stopwatch.StartNew();

            // A string origin leaves any Origin already on the command untouched, while any other
            // object replaces it with its type name.
            if (origin != null && origin is not string)
            {
                command.Origin = origin.GetType().Name;
            }

            InfinityApiService connectionManager = provider.GetRequiredService<InfinityApiService>();
            command.CurrentUser = connectionManager.User;

            // The command is registered with the transaction service instead of starting a new
            // transaction, so it joins whatever transaction is current.
            transactionService.RegisterCommand(command);

            if (securityService.IsAuthorized(command))
            {
                await RunCommandAsync(command, commandPerformanceMetrics);
            }

            // Set whether or not the command ran; IsPersistentCommand rejects commands carrying
            // this flag.
            command.IsTransactionCommand = true;

            stopwatch.Stop();
            // Overwrites the value RunCommandAsync stored, so the metric covers user lookup,
            // registration and authorization as well as processor time.
            commandPerformanceMetrics.CommandExecution = stopwatch.ElapsedMilliseconds;

            command.CommandPerformanceMetrics = commandPerformanceMetrics;
        }

        /// <summary>
        /// Queues the command and returns it once the loop has processed it. The result is the same
        /// command instance, carrying any errors and metrics; if processing throws, the exception
        /// surfaces here.
        /// </summary>
        public async Task<ICommand> EnqueueAndWaitForCompletionAsync(ICommand command, object origin)
        {
            var completionSource = new TaskCompletionSource<ICommand>();
            if (string.IsNullOrEmpty(command.Id))
            {
                // An Id is needed up front because the completion source is keyed by it.
                command.Id = Data.GenerateId();
            }
            // If another caller is already waiting on this Id, wait until that command finishes
            // and then retry the add. When the entry disappears between TryAdd and TryGetValue,
            // the loop simply retries at once.
            while (!commandCompletionSources.TryAdd(command.Id, completionSource))
            {
                if (commandCompletionSources.TryGetValue(command.Id, out var pending))
                {
                    // WhenAny on a single task waits for it to finish without rethrowing its
                    // exception, so a failed earlier command does not fail this caller.
                    await Task.WhenAny(pending.Task);
                }
            }

            EnqueueCommand(command, origin);

            var data = await completionSource.Task;
            return data;
        }

        private async Task ProcessCommandsAsync(EventWaitHandle eventWaitHandle, CancellationToken stoppingToken)
        {
            InfinityApiService connectionManager = provider.GetRequiredService<InfinityApiService>();

            // saveDebounce is started here and not read anywhere in this class.
            saveDebounce.Start();
            while (!stoppingToken.IsCancellationRequested)
            {
                if (Commands.IsEmpty)
                {
                    // The timeout bounds how long an idle loop takes to notice cancellation; the
                    // continue re-checks both the token and the queue.
                    eventWaitHandle.WaitOne(TimeSpan.FromMilliseconds(100));
                    continue;
                }

                var command = GetCommandAsync();

                // Commands are processed strictly one after another, so processors, saves and
                // transactions never overlap within this loop.
                await ProcessCommandAsync(connectionManager, command);
            }
        }

        private async Task ProcessCommandAsync(InfinityApiService connectionManager, ICommand command)
        {
            try
            {
                if (connectionManager != null && command != null)
                {
                    CommandPerformanceMetrics commandPerformanceMetrics = new CommandPerformanceMetrics();
                    Stopwatch commandStopwatch = Stopwatch.StartNew();
                    Stopwatch transactionStart = Stopwatch.StartNew();
                    // Starting the transaction also clears every device API Changed flag, so flags
                    // seen later in this method reflect only this command.
                    var transaction = StartTransaction(command, commandPerformanceMetrics);

                    transactionStart.Stop();

                    if (securityService.IsAuthorized(command))
                    {
                        try
                        {

                            // Must run before the processors, because it compares the stored
                            // intercom state with the requested one; the added parameter later
                            // forces renderer and API work in PerformRendererAndApiWork.
                            if (IsIntercomCommingOnlineCommand(command))
                            {
                                command.Parameters.Add("IsPanelCommingOnline", true);
                            }

                            await RunCommandAsync(command, commandPerformanceMetrics);
                            // Follow-up work is normally deferred until the queue is empty, so a
                            // burst of commands saves and regenerates once at the end. It also
                            // runs for an intercom whose API changed during this command, for
                            // Intercom Complete, and for the DataService System command that
                            // reports ingest complete. For example, with three queued commands,
                            // only the third normally sees an empty queue.
                            if (this.Commands.IsEmpty
                                || IsInitialPushRequired(command)
                                || (command.CommandString == CommandStrings.Intercom
                                     && command.CommandOperator == CommandOperators.Complete)
                                || (command.CommandString == CommandStrings.System
                                     && command.Id == typeof(DataService).Name 
                                     && command.GetParameter<bool>("IsIngestComplete")))
                            {
                                if (IsPersistentCommand(command))
                                {
                                    // The queue is checked again before each save, so a command
                                    // enqueued while renderer or API work runs suppresses the
                                    // second save and leaves saving to a later command.
                                    if (Commands.IsEmpty)
                                    {
                                        await SaveData(command, commandPerformanceMetrics);
                                    }
                                    await PerformRendererAndApiWork(command, commandPerformanceMetrics);
                                    if (Commands.IsEmpty)
                                    {
                                        await SaveData(command, commandPerformanceMetrics);
                                    }
                                }
                            }

                            if (command != null && !command.HasError)
                            {
                                // Commit only happens when processing left no error; an exception
                                // thrown above skips it, because the catch adds an error instead.
                                CommitTransaction(command);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Processor failures are recorded on the command rather than rethrown,
                            // so broadcast, reply, logging and waiter completion below still run.
                            command.AddError(ex.Message);
                        }
                    }
                    else
                    {
                        command.AddError("Unauthorized");
                    }

                    if (command != null)
                    {
                        commandStopwatch.Stop();
                        commandPerformanceMetrics.CompleteAction = commandStopwatch.ElapsedMilliseconds;
                        // Records how many commands were still waiting once this one finished.
                        commandPerformanceMetrics.QueueLength = Commands.Count;
                        command.CommandPerformanceMetrics = commandPerformanceMetrics;
                    }

                    // Runs for every command, including failed and unauthorized ones, unless the
                    // command suppresses broadcasting.
                    await BroadcastApiChanges(connectionManager, command);

                    await ReplyToRequest(connectionManager, command);

                    LogCommand(command, transaction);

                    // Completes the waiter only after broadcast, reply and logging, so a caller of
                    // EnqueueAndWaitForCompletionAsync sees the command's final state.
                    if (command != null && !String.IsNullOrEmpty(command.Id)
                        && this.commandCompletionSources.TryRemove(command.Id, out var completionSource))
                    {
                        completionSource.SetResult(command);
                    }
                }
            }
            catch (Exception ex)
            {
                log.LogError("Command processing failed {message}", ex.Message);
                // On an unexpected failure the waiter gets the exception instead of a result, so
                // EnqueueAndWaitForCompletionAsync does not hang on it.
                if (command != null && !String.IsNullOrEmpty(command.Id)
                    && this.commandCompletionSources.TryRemove(command.Id, out var failedSource))
                {
                    failedSource.TrySetException(ex);
                }
            }
        }




        /// <summary>
        /// True when this Intercom command's Id has a cached device API whose Changed flag is set.
        /// Because the flags are cleared when the transaction starts, this means the command itself
        /// changed that API.
        /// </summary>
        private static bool IsInitialPushRequired(ICommand command) => command != null
                                                                && !String.IsNullOrEmpty(command.Id)
                                                                && command.CommandString == CommandStrings.Intercom
                                                                && ApiCache.DeviceApis.ContainsKey(command.Id)
                                                                && ApiCache.DeviceApis[command.Id].Changed;


        private void LogCommand(ICommand command, Transaction transaction)
        {
            // Logs every command the transaction collected, not just the one that started it,
            // taking the error text from the "ERROR" parameter.
            transaction.Commands.ToList().ForEach(x =>
            {
                if (x != null)
                {
                    if (x.HasError == true)
                    {
                        var error = x.GetParameter<string>("ERROR");
                        log.LogError("{command} produce error {error}", x?.ToString(), error);
                    }
                    else
                    {
                        log.LogInformation("{command} done!", x);
                    }
                }
            });
        }

        /// <summary>
        /// Renderers are regenerated before APIs are generated and uploaded. Any exception is
        /// logged and swallowed without marking the command as errored, so the transaction can
        /// still commit.
        /// </summary>
        private async Task PerformRendererAndApiWork(ICommand command, CommandPerformanceMetrics commandPerformanceMetrics)
        {
            if (command != null)
            {
                try
                {
                    bool? panelCameOnline = command.GetParameter<bool>("IsPanelCommingOnline");
                    // A panel coming online forces this work even when IsHardwareAffectingCommand
                    // would reject the command.
                    if (IsHardwareAffectingCommand(command) || (panelCameOnline != null && panelCameOnline == true))
                    {
                        await PerformRendererWork(command, commandPerformanceMetrics);
                        await PerformApiWork(command, commandPerformanceMetrics);
                    }
                }
                catch (Exception ex)
                {
                    // Handle exception
                    log.LogError("Error occurred while performing renderer and API work for command {commandString}: {message}", command.CommandString, ex.Message);
                }
            }
        }

        /// <summary>
        /// True only for an Intercom Update whose IsOnline parameter is true while the stored
        /// intercom with this Id exists and is currently offline.
        /// </summary>
        private bool IsIntercomCommingOnlineCommand(ICommand command)
        {
            if (command.CommandString == CommandStrings.Intercom
                && command.CommandOperator == CommandOperators.Update
                && command.ContainsParameter("IsOnline", true))
            {
                var intercom = dataService.Data.Intercoms.GetIntercom(command.Id, null);
                if (intercom != null
                    && !intercom.IsOnline && command.GetParameter<bool>("IsOnline"))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsApiWorkEligible(ICommand command)
        {
            // Group 1
            if (command.CommandString == CommandStrings.Device
                || command.CommandString == CommandStrings.Output
                || command.CommandString == CommandStrings.Input
                || command.CommandString == CommandStrings.Scene
                || command.CommandString == CommandStrings.Event
                || command.CommandString == CommandStrings.Schedule
                || command.CommandString == CommandStrings.Macro
                || command.CommandString == CommandStrings.Timer)
            {
                // Exclude Command:Create
                if ((command.CommandString != CommandStrings.Command || command.CommandOperator != CommandOperators.Add)

                    // Exclude Complete:Create
                    && (command.CommandString != CommandStrings.Complete || command.CommandOperator != CommandOperators.Add)

                    // Exclude Return:Create
                    && (command.CommandString != CommandStrings.Return || command.CommandOperator != CommandOperators.Add)

                    // Exclude PopTransaction:Create
                    && (command.CommandString != CommandStrings.PopTransaction || command.CommandOperator != CommandOperators.Add))
                {

                    return command.CommandString == CommandStrings.Request
                           && (command.CommandString != CommandStrings.Intercom || command.Parameters.ContainsKey("IsOnline") == false || command.GetParameter<bool>("IsOnline"));
                }
            }
            // Group 2
            return true;
        }

        /// <summary>
        /// APIs are regenerated for eligible commands, but uploaded only if the API cache reports a
        /// change.
        /// </summary>
        private async Task PerformApiWork(ICommand command, CommandPerformanceMetrics commandPerformanceMetrics)
        {
            if (IsApiWorkEligible(command))
            {
                GenerateNewApis(command, commandPerformanceMetrics);
                if (DetectApiChanges(commandPerformanceMetrics))
                {
                    await UploadNewApis(command, commandPerformanceMetrics);
                }
            }
        }

        private static bool IsRendererWorkEligible(ICommand command)
        {
            // Group 1
            if (command.CommandString == CommandStrings.System
                || command.CommandString == CommandStrings.Device
                || command.CommandString == CommandStrings.Output
                || command.CommandString == CommandStrings.Input
                || command.CommandString == CommandStrings.Scene
                || command.CommandString == CommandStrings.Event
                || command.CommandString == CommandStrings.Schedule
                || command.CommandString == CommandStrings.Macro
                || command.CommandString == CommandStrings.Timer
                || command.CommandString == CommandStrings.Request
                || command.CommandString == CommandStrings.Database)
            {
                // Exclude Command:Create
                if ((command.CommandString != CommandStrings.Command || command.CommandOperator != CommandOperators.Add)

                    // Exclude Complete:Create
                    && (command.CommandString != CommandStrings.Complete || command.CommandOperator != CommandOperators.Add)

                    // Exclude Return:Create
                    && (command.CommandString != CommandStrings.Return || command.CommandOperator != CommandOperators.Add)

                    // Exclude PopTransaction:Create
                    && (command.CommandString != CommandStrings.PopTransaction || command.CommandOperator != CommandOperators.Add))

                {
                    return command.CommandString == CommandStrings.Database && command.CommandOperator == CommandOperators.Complete && command.Id == "*";
                }
            }
            // Group 2
            return true;
        }
        private async Task PerformRendererWork(ICommand command, CommandPerformanceMetrics commandPerformanceMetrics)
        {
            if (IsRendererWorkEligible(command))
            {
                await GenerateRenderers(command, commandPerformanceMetrics);
            }
        }

        /// <summary>
        /// Rejects commands whose Origin is "LwrpLineProcessor" and Verify commands. Commands for
        /// which ContainsScene is true are also rejected, except a System command whose Id is
        /// "setscene" in any letter case.
        /// </summary>
        private static bool IsHardwareAffectingCommand(ICommand command) => command.Origin != "LwrpLineProcessor" && command.CommandString != CommandStrings.Verify && (command.ContainsScene() == false || (command.CommandString == CommandStrings.System && command?.Id?.ToLower() == "setscene"));

        private async Task RunCommandAsync(ICommand command, CommandPerformanceMetrics commandPerformanceMetrics)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            // A command that already carries an error, or a null command, skips the processors,
            // but the elapsed time is still recorded.
            if (command?.HasError == false)
            {
                await DeferToCommandProcessorsAsync(command);
            }
            stopwatch.Stop();
            commandPerformanceMetrics.CommandExecution = stopwatch.ElapsedMilliseconds;
        }

        private async Task DeferToCommandProcessorsAsync(ICommand command)
        {
            if (commandProcessors.Count == 0)
            {
                commandProcessors = new List<ICommandProcessor>();
                commandProcessors.AddRange(provider.GetServices<ICommandProcessor>());
            }
            if (commandProcessors != null)
            {
                // Every processor registered for the command's string runs, one after another in
                // the order the provider returned them, all on the same command instance.
                foreach (var commandProcessor in commandProcessors)
                {
                    if (commandProcessor.CommandString == command.CommandString)
                    {
                        await commandProcessor.ProcessCommandAsync(command);
                    }
                }
            }
        }

        /// <summary>
        /// Runs synchronously despite its name; it returns null only when the queue was empty at
        /// the check.
        /// </summary>
        private ICommand? GetCommandAsync()
        {
            ICommand? command = null;
            if (Commands.IsEmpty == false)
            {
                SpinWait spinWait = new SpinWait();

                // The loop is the only consumer, so after a non-empty check the dequeue is
                // expected to succeed; the spin simply retries until it does.
                while (!Commands.TryDequeue(out command))
                {
                    spinWait.SpinOnce();
                }
            }
            if (command?.CommandOperator == CommandOperators.Add
                && String.IsNullOrEmpty(command.Id))
            {
                // Add commands queued without an Id get one before their transaction starts;
                // commands sent through EnqueueAndWaitForCompletionAsync already have one.
                command.Id = Data.GenerateId();
            }
            return command;
        }


        private async Task SaveData(ICommand command, CommandPerformanceMetrics commandPerformanceMetrics)
        {
            Stopwatch databaseStopwatch = Stopwatch.StartNew();
            if (command != null && command.HasError == false)
            {
                // Errored commands are not saved, but the timing is still recorded; when both
                // saves run, the second overwrites this metric.
                await dataService.SaveAsync();
            }
            databaseStopwatch.Stop();
            commandPerformanceMetrics.DatabaseUpdate = databaseStopwatch.ElapsedMilliseconds;
        }

        private static async Task ReplyToRequest(InfinityApiService connectionManager, ICommand command)
        {
            // Request commands and errored commands are answered, addressed to the command's
            // Origin; the two checks are independent of each other.
            if (command != null && command.CommandString == CommandStrings.Request)
            {
                await connectionManager.ReplyAsync(command, command.Origin);
            }
            if (command != null && command.HasError == true)
            {
                await connectionManager.ReplyAsync(command, command.Origin);
            }
        }

        private async Task BroadcastApiChanges(InfinityApiService connectionManager, ICommand command)
        {
            if (command != null && command.SupressBroadcast == false)
            {
                await transactionService.BroadcastTransactionAsync(command, connectionManager);
            }
        }

        private async Task UploadNewApis(ICommand command, CommandPerformanceMetrics commandPerformanceMetrics)
        {
            Stopwatch uploadApiStopwatch = Stopwatch.StartNew();
            if (command != null && command.HasError == false)
            {
                // Runs only for commands without errors; the elapsed time is recorded either way.
                await intercomApiService.UploadApisAsync(false);
            }
            uploadApiStopwatch.Stop();
            commandPerformanceMetrics.PanelApiUploads = uploadApiStopwatch.ElapsedMilliseconds;
        }

        private static bool DetectApiChanges(CommandPerformanceMetrics commandPerformanceMetrics)
        {
            Stopwatch apiChangeCheckStopwatch = Stopwatch.StartNew();
            // The answer comes from the shared API cache, not from this command alone.
            bool anythingChanged = ApiCache.AnythingChanged();
            apiChangeCheckStopwatch.Stop();
            commandPerformanceMetrics.PanelApiChangeCheck = apiChangeCheckStopwatch.ElapsedMilliseconds;
            return anythingChanged;
        }

        private void GenerateNewApis(ICommand command, CommandPerformanceMetrics commandPerformanceMetrics)
        {
            Stopwatch apiGenerationStopwatch = Stopwatch.StartNew();
            if (command != null && command.HasError == false)
            {
                intercomApiService.GenerateNewApis(command);
            }
            apiGenerationStopwatch.Stop();
            commandPerformanceMetrics.PanelApiGeneration = apiGenerationStopwatch.ElapsedMilliseconds;
        }

        private bool IsPersistentCommand(ICommand command)
        {
            // The System "FirstCommand" is always persistent. Anything else needs ingest to be
            // complete, an operator other than Query, a string other than Request, and no
            // IsTransactionCommand flag. For example, a Device Update after ingest qualifies,
            // while any command before ingest does not.
            return (command.CommandString == CommandStrings.System && command.Id == "FirstCommand") ||
                   (dataService.Data.IsIngestComplete && this.nonUpdatingCommandOperators.Contains(command.CommandOperator) == false &&
                   this.nonUpdatingCommandStrings.Contains(command.CommandString) == false &&
                   command.IsTransactionCommand == false);
        }

        private async Task GenerateRenderers(ICommand command, CommandPerformanceMetrics commandPerformanceMetrics)
        {
            Stopwatch generateRenderersStopwatch = Stopwatch.StartNew();
            if (command != null && command.HasError == false)
            {
                // Regenerates every renderer, not just those the command touched.
                await rendererService.GenerateAllRenderersAsync();
            }
            generateRenderersStopwatch.Stop();
            commandPerformanceMetrics.RendererValidation = generateRenderersStopwatch.ElapsedMilliseconds;
        }

        private void CommitTransaction(ICommand command)
        {
            if (command != null && command.HasError == false)
            {
                transactionService.Commit();
            }
        }

        private Transaction StartTransaction(ICommand command, CommandPerformanceMetrics commandPerformanceMetrics)
        {
            Stopwatch transactionStopwatch = Stopwatch.StartNew();
            // The transaction is opened before the change flags are reset, and the timing recorded
            // below covers both steps.
            var transaction = transactionService.StartTransaction(command);
            ResetChangeTracker();
            transactionStopwatch.Stop();
            commandPerformanceMetrics.TransactionStart = transactionStopwatch.ElapsedMilliseconds;
            return transaction;
        }

        private static void ResetChangeTracker()
        {
            foreach (var api in ApiCache.DeviceApis)
            {
                // Cleared at the start of each command so that IsInitialPushRequired can read a
                // set flag as a change made by the current command.
                api.Value.Changed = false;
            }
        }
    }
}
