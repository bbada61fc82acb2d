/*
 * Keeps the server's whole configuration in one in-memory Data object and persists it to a single
 * file made of two version bytes followed by JSON. Saves write a temp file and then rotate it into
 * place, keeping the previous file as a backup, and a semaphore stops saves from overlapping.
 * LoadAsync tries a leftover temp file, then the main file, then the backup, and falls back to a
 * blank database. Every load path runs CleanData, which resets runtime flags, drops duplicate and
 * orphaned records and adds config-driven entries, and most paths then save the cleaned result. A
 * separate ingest timer sets IsIngestComplete after a delay, saves, and announces the change
 * through the command pipeline.
 */
using Infinity.Server.DataUpgrade;
using Infinity.Server.Services.CommandPipeline;
using Infinity.Server.Services.Environment;
using Infinity.Server.Services.IntercomApi;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using SharpCompress;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Infinity.Server.Services;
public class DataService
{
    /// <summary>
    /// The live database. Load paths replace the whole object rather than copying into it, so any
    /// reference taken before LoadAsync keeps pointing at the old instance.
    /// </summary>
    public Data Data { get; set; } = new Data();

    private readonly IServiceProvider provider;
    private readonly IConfiguration configuration;
    private readonly EnvironmentService environmentService;
    /// <summary>
    /// Delay in milliseconds before ingest is marked complete. It is read from Panels:IngestPeriod
    /// with a default of 60000 and stays 0 when no configuration is supplied.
    /// </summary>
    private readonly int ingestPeriod;
    private readonly ILogger<DataService> logger;

    private static readonly byte DATA_COMPATIBILITY_VERSION_MAJOR = 1;
    private static readonly byte DATA_COMPATIBILITY_VERSION_MINOR = 0;
    /// <summary>
    /// Two-byte header written at the start of every saved file. On load only the major byte is
    /// compared, so a file with a different minor byte is still accepted.
    /// </summary>
    private static readonly byte[] DATA_COMPATIBILITY_VERSION = [DATA_COMPATIBILITY_VERSION_MAJOR, DATA_COMPATIBILITY_VERSION_MINOR];

    /// <summary>
    /// Stays empty when no configuration is supplied, in which case SaveAsync writes nothing and
    /// returns false.
    /// </summary>
    private readonly string dbFilePath = string.Empty;
    /// <summary>
    /// Default options, used only when reading. SaveAsync writes through the source-generated
    /// DataSourceGen context instead.
    /// </summary>
    private readonly JsonSerializerOptions jsonSerializerOptions = new();

    /// <summary>
    /// Lets only one save run at a time, so two callers cannot write the same temp file or rotate
    /// the files concurrently.
    /// </summary>
    private readonly SemaphoreSlim saveSemaphore = new SemaphoreSlim(1, 1);

    /// <summary>
    /// Resolves the logger from the provider and, when configuration is present, prepares the
    /// database folder. A fresh install is detected as a main file that is missing or empty with no
    /// temp file beside it. Only in that case is a 2x2 migration tried and the result saved, so
    /// LoadAsync later finds a file to read.
    /// </summary>
    public DataService(IServiceProvider provider, IConfiguration configuration, EnvironmentService environmentService)
    {
        this.configuration = configuration;
        this.environmentService = environmentService;
        this.provider = provider;
        logger = provider.GetRequiredService<ILogger<DataService>>();

        if (configuration != null)
        {
            ingestPeriod = configuration.GetValue("Panels:IngestPeriod", 60000);
            dbFilePath = environmentService.DatabasePath;
            EnsurePathExists();

            if (!string.IsNullOrEmpty(dbFilePath))
            {
                if ((!File.Exists(dbFilePath) || new FileInfo(dbFilePath).Length == 0) && !File.Exists(dbFilePath + ".temp"))
                {
                    AttemptMigrationFrom2x2(environmentService);
                    // Wait blocks the constructor until the first file is written, because a
                    // constructor cannot await.
                    SaveAsync().Wait();
                }
            }
        }
    }

    /// <summary>
    /// If the migrator returns null, Data is still the empty instance from the field initializer,
    /// and that empty database is what the constructor saves.
    /// </summary>
    private void AttemptMigrationFrom2x2(EnvironmentService environmentService)
    {
        var migratedData = DataMigrator.Migrate2x2Database(environmentService.IsLinux);
        if (migratedData is not null)
            Data = migratedData;
    }

    /// <summary>
    /// Fire-and-forget. It waits 20 seconds when a debugger is attached and otherwise waits
    /// ingestPeriod milliseconds, then marks ingest complete, saves, and announces it. The returned
    /// task is discarded, so callers are not told when or whether it finishes.
    /// </summary>
    public void StartIngestTimer(IServiceProvider provider)
    {
        _ = Task.Factory.StartNew(async () =>
        {
            if (System.Diagnostics.Debugger.IsAttached)
                await Task.Delay(20000);
            else
                await Task.Delay(ingestPeriod);

            // Set before saving so the stored file records completion, and the parameterless
            // StartIngestTimer will not start the timer again on a later load.
            Data.IsIngestComplete = true;
            await SaveAsync();
            RaiseIngestCompleteMessage(provider);
        });
    }

    /// <summary>
    /// Enqueues an update command for the DataService system carrying the new flag, with this
    /// service as the sender. If no CommandPipelineService is registered, GetService returns null
    /// and nothing is sent.
    /// </summary>
    private void RaiseIngestCompleteMessage(IServiceProvider provider)
    {
        provider.GetService<CommandPipelineService>()?.EnqueueCommand(ApiCommand.Create().System("DataService").Update().AddParameter("IsIngestComplete", Data.IsIngestComplete), this);
    }

    /// <summary>
    /// Creates the directory part of dbFilePath if it is missing. A bare file name has no directory
    /// part and is left alone.
    /// </summary>
    private void EnsurePathExists()
    {
        var path = Path.GetDirectoryName(dbFilePath);
        if (!string.IsNullOrEmpty(path))
        {
            if (!Directory.Exists(path))
                _ = Directory.CreateDirectory(path);
        }
    }

    /// <summary>
    /// Writes Data to dbFilePath.temp as the version bytes followed by JSON. It then renames the
    /// current main file to .backup, moves the temp file over the main file, and deletes any temp
    /// file still left. Returns true only when every step finishes; an empty path or any failure
    /// returns false, with the error logged rather than thrown. A temp file left by an interruption
    /// is what TryRecoverFromTempFile looks for on the next load.
    /// </summary>
    public async Task<bool> SaveAsync()
    {
        // Released in the finally block, so a failed save cannot leave later saves waiting.
        await saveSemaphore.WaitAsync();
        try
        {
            if (!string.IsNullOrEmpty(dbFilePath))
            {
                string tempFilePath = dbFilePath + ".temp"; // Temporary file path
                // OpenOrCreate keeps the bytes of an existing temp file, so writing starts at
                // offset 0 and the length is trimmed afterwards.
                using (FileStream dbFileStream = new(tempFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    if (dbFileStream != null)
                    {
                        dbFileStream.Seek(0, SeekOrigin.Begin);
                        dbFileStream.Write(DATA_COMPATIBILITY_VERSION);

                        using MemoryStream memoryStream = new();
                        // Serialized into memory first so the JSON length is known before it is
                        // copied behind the header.
                        await JsonSerializer.SerializeAsync(memoryStream, Data, DataSourceGen.Default.Data);

                        memoryStream.Seek(0, SeekOrigin.Begin);
                        memoryStream.CopyTo(dbFileStream);
                        // Trims bytes left over from a longer earlier temp file. If the old temp
                        // held 500 bytes and the new JSON is 300 bytes, the file is cut to 2 + 300
                        // = 302 bytes.
                        dbFileStream.SetLength(DATA_COMPATIBILITY_VERSION.Length + memoryStream.Length);
                        // Closed before the moves below, which could otherwise fail while this
                        // stream still holds the file.
                        dbFileStream.Close();

                        try
                        {
                            string backupFilePath = dbFilePath + ".backup";

                            // The order matters. The old main file becomes the backup before the
                            // temp file replaces it, so after each step a complete copy exists
                            // under the temp, main or backup name.
                            Retry(() =>
                            {
                                if (File.Exists(dbFilePath))
                                {
                                    logger.LogDebug("Creating backup of existing database file.");
                                    File.Move(dbFilePath, backupFilePath, overwrite: true);
                                }
                            }, "Failed to create backup file");

                            Retry(() =>
                            {
                                logger.LogDebug("Replacing main database file with the temp file.");
                                File.Move(tempFilePath, dbFilePath, overwrite: true);
                            }, "Failed to replace main database file with temp file");

                            // A successful move above already removed the temp name, so this step
                            // usually finds nothing to delete.
                            Retry(() =>
                            {
                                if (File.Exists(tempFilePath))
                                {
                                    logger.LogDebug("Deleting temp database file.");
                                    File.Delete(tempFilePath);
                                }
                            }, "Failed to delete temp database file");

                            return true;
                        }
                        catch (Exception ex)
                        {
                            // A Retry that runs out of attempts rethrows and lands here. The files
                            // stay as the last completed step left them, which the load path can
                            // recover from.
                            logger.LogCritical("Failed to complete database save operation: {message}", ex.Message);
                            return false;
                        }
                    }
                }
            }
            // Reached when dbFilePath is empty, so nothing was written.
            return false;
        }
        catch (Exception ex)
        {
            logger.LogCritical(ex, "Failed to save database.");
            return false;
        }
        finally
        {
            saveSemaphore.Release();
        }
    }

    /// <summary>
    /// Runs the action up to maxAttempts times, sleeping one second between failures with
    /// Thread.Sleep. That blocks the calling thread, and inside SaveAsync the save semaphore is
    /// held meanwhile. Earlier failures are logged as warnings; the last one is logged and
    /// rethrown. With the default of 3, a persistent failure surfaces after about two seconds of
    /// waiting.
    /// </summary>
    private void Retry(Action action, string errorMessage, int maxAttempts = 3)
    {
        for (int attempt = 1; attempt <= maxAttempts; attempt++)
        {
            try
            {
                action();
                break;
            }
            catch (Exception ex)
            {
                if (attempt == maxAttempts)
                {
                    logger.LogCritical("{ErrorMessage} after {Attempts} attempts: {Exception}", errorMessage, maxAttempts, ex);
                    throw;
                }

                logger.LogWarning("{ErrorMessage}, attempt {Attempt} of {MaxAttempts}: {Exception}", errorMessage, attempt, maxAttempts, ex);
                Thread.Sleep(1000);
            }
        }
    }

    /// <summary>
    /// Returns false only when the file system check fails. Every other path ends with a database
    /// in Data, even if it is a new blank one. StartIngestTimer() reads flags from the loaded Data,
    /// so it only makes sense after this completes.
    /// </summary>
    public async Task<bool> LoadAsync()
    {
        // Step 0: Check if the file system is ready
        if (!IsFileSystemReady())
        {
            logger.LogCritical("File system is not ready. Aborting database load.");
            return false; // File system is not ready
        }

        // Step 1: Check for Temp File (indicates a save might have been interrupted)
        bool tempRecoveryResult = await TryRecoverFromTempFile();
        if (tempRecoveryResult)
            return true; // Successfully recovered from the temp file

        // Step 2: Attempt to load the main database file (with retries)
        bool mainLoadSuccess = await TryLoadDatabaseWithRetries(retryCount: 3);
        if (mainLoadSuccess)
            return true; // Successfully loaded main database

        // Step 3: Attempt to load from the backup database file
        bool backupLoadSuccess = await TryLoadBackupDatabase();
        if (backupLoadSuccess)
            return true; // Successfully loaded from backup

        // Step 4: If all recovery options fail, create a blank database
        logger.LogCritical("No valid database or backup file could be loaded. A Blank database has been created.");
        // Assigned before CleanData because several cleaning steps read the Data property rather
        // than their argument. If this new Data has no users, CleanData adds the default admin
        // user and group.
        Data = new Data();
        CleanData(Data, configuration);
        await SaveAsync();

        return true; // New database created and saved
    }

    /// <summary>
    /// Starts the timer only for a database whose ingest has not finished and which is not waiting
    /// for configuration. It uses the provider captured in the constructor.
    /// </summary>
    public void StartIngestTimer()
    {
        if (!Data.IsIngestComplete && !Data.IsConfigRequired)
        {
            logger.LogInformation("Starting ingest timer as data load is not complete.");
            StartIngestTimer(provider);
        }
    }

    /// <summary>
    /// Attempts to recover data from a temp file in case of interrupted saves.
    /// </summary>
    private async Task<bool> TryRecoverFromTempFile()
    {
        string tempFilePath = dbFilePath + ".temp";

        if (!File.Exists(tempFilePath))
            return false;

        try
        {
            logger.LogWarning("Detected temp file: {TempFilePath}. Attempting recovery.", tempFilePath);

            using FileStream tempFileStream = new FileStream(tempFilePath, FileMode.Open, FileAccess.Read);
            if (tempFileStream != null)
            {
                // The temp file is parsed and checked before any file is moved, so a corrupt temp
                // file leaves the main and backup files as they were.
                var loadedData = await DeserializeDatabaseFile(tempFileStream);
                // Closed before the move below so this stream no longer holds the file.
                tempFileStream.Close();

                if (loadedData is not null)
                {
                    logger.LogInformation("Temp file is valid. Recovering database from temp file.");

                    // The same rotation as in SaveAsync: the current main file goes to .backup,
                    // then the temp file becomes the main file.
                    Retry(() =>
                    {
                        if (File.Exists(dbFilePath))
                        {
                            logger.LogDebug("Creating backup of existing database file before recovery.");
                            string backupFilePath = dbFilePath + ".backup";
                            File.Move(dbFilePath, backupFilePath, overwrite: true);
                        }

                        logger.LogDebug("Replacing main database file with the temp file.");
                        File.Move(tempFilePath, dbFilePath, overwrite: true);
                    }, "Failed to recover from temp file");

                    // No save follows on this path, so the file on disk keeps its uncleaned
                    // content until the next SaveAsync.
                    Data = loadedData; // Assign recovered data
                    CleanData(loadedData, configuration);

                    logger.LogInformation("Recovery from temp file successful.");
                    return true;
                }

                logger.LogError("Failed to deserialize temp file. The temp file may be corrupted.");
            }
        }
        catch (Exception ex)
        {
            // Any failure, including a rotation that still fails after three Retry attempts,
            // counts as no recovery, and loading moves on to the main file.
            logger.LogCritical("Unexpected error occurred while recovering from temp file: {Message}", ex.Message);
        }

        // Recovery failed; proceed to other options
        return false;
    }

    /// <summary>
    /// Retries loading the main database file multiple times before failing.
    /// </summary>
    private async Task<bool> TryLoadDatabaseWithRetries(int retryCount)
    {
        // A false result from TryLoadDatabase, meaning content that did not parse to data or a
        // file that could not be opened, uses up an attempt with no wait. An exception, such as
        // the FileNotFoundException that OpenDbFile throws for a missing file, uses up an attempt
        // and then waits one second. With retryCount 3 and a missing main file, that gives three
        // attempts, two one-second waits, and then false.
        while (retryCount > 0)
        {
            try
            {
                logger.LogInformation("Attempting to load the database from the file: {FilePath}", dbFilePath);

                bool success = await TryLoadDatabase();
                if (success)
                    return true;

                retryCount--; // Retry count decremented if loading fails
            }
            catch (Exception ex)
            {
                retryCount--; // Retry count decremented if loading fails
                logger.LogWarning("Failed to load the database file. Retries remaining: {Retries}. Exception: {Message}", retryCount, ex.Message);

                if (retryCount == 0)
                {
                    logger.LogCritical("All retry attempts to load the database file have failed.");
                    break;
                }

                await Task.Delay(1000); // Wait before retrying
            }
        }

        return false; // Database file could not be loaded after retries
    }

    /// <summary>
    /// Checks if the file system is ready for accessing database files.
    /// </summary>
    private bool IsFileSystemReady()
    {
        // Creates the database folder if needed, then writes, reads back and deletes
        // fs_ready_check.tmp in it. Any I/O exception counts as not ready, and so does a
        // dbFilePath without a directory part.
        try
        {
            // Validate the directory for dbFilePath exists and can be accessed.
            var dbDirectory = Path.GetDirectoryName(dbFilePath);
            if (string.IsNullOrEmpty(dbDirectory))
            {
                logger.LogError("Database directory path is null or empty.");
                return false;
            }

            if (!Directory.Exists(dbDirectory))
            {
                logger.LogWarning("Database directory does not exist. Creating it: {DirectoryPath}", dbDirectory);
                Directory.CreateDirectory(dbDirectory);
            }

            // Test writing and reading to a file in the dbDirectory to ensure file I/O is operational.
            var testFilePath = Path.Combine(dbDirectory, "fs_ready_check.tmp");

            File.WriteAllText(testFilePath, "Test");
            var testContent = File.ReadAllText(testFilePath);
            if (testContent != "Test")
            {
                logger.LogError("File system readiness check failed: Read content does not match written content.");
                return false;
            }

            // Cleanup the temporary test file.
            File.Delete(testFilePath);

            logger.LogInformation("File system is ready.");
            return true;
        }
        catch (Exception ex)
        {
            logger.LogError("File system readiness check failed: {Message}", ex.Message);
            return false;
        }

    }

    /// <summary>
    /// On success the cleaned data is saved at once, which rotates the file just read into .backup
    /// and writes a fresh main file. Exceptions from OpenDbFile or from the JSON parser are not
    /// caught here and reach TryLoadDatabaseWithRetries.
    /// </summary>
    private async Task<bool> TryLoadDatabase()
    {
        using FileStream? dbFileStream = OpenDbFile();
        if (dbFileStream != null)
        {
            dbFileStream.Seek(0, SeekOrigin.Begin);
            var loadedData = await DeserializeDatabaseFile(dbFileStream);
            dbFileStream.Close();

            if (loadedData is not null)
            {
                logger.LogInformation("Database loaded successfully from the main file.");
                Data = loadedData;
                CleanData(loadedData, configuration);
                await SaveAsync();
                return true;
            }
            else
            {
                logger.LogError("Database deserialization returned null. The database file may be empty or corrupted.");
                // A null result also covers a file whose first byte matches neither known format.
                return false; // Null inside deserialization means the database may be empty or corrupted.
            }
        }
        return false; // DB File could not be opened.
    }

    /// <summary>
    /// The last file-based option. A successful load is cleaned and saved, and that save moves the
    /// current main file, if there is one, over the backup just read before writing the recovered
    /// data as the new main file.
    /// </summary>
    private async Task<bool> TryLoadBackupDatabase()
    {
        try
        {
            string backupFilePath = dbFilePath + ".backup";
            if (!File.Exists(backupFilePath))
            {
                logger.LogWarning("Backup file does not exist: {BackupFilePath}", backupFilePath);
                return false; // No backup file exists.
            }

            logger.LogWarning("Attempting to load the database from the backup file: {BackupFilePath}", backupFilePath);

            using FileStream backupFileStream = new FileStream(backupFilePath, FileMode.Open, FileAccess.Read);
            if (backupFileStream != null)
            {
                var loadedData = await DeserializeDatabaseFile(backupFileStream);
                backupFileStream.Close();

                if (loadedData is not null)
                {
                    logger.LogInformation("Database successfully loaded from the backup file.");
                    Data = loadedData;

                    CleanData(loadedData, configuration);
                    await SaveAsync();

                    return true;
                }
                else
                {
                    logger.LogError("Backup database deserialization returned null. The backup file may be corrupted.");
                    return false; // Null inside deserialization means the database may be empty or corrupted.
                }
            }
        }
        catch (Exception ex)
        {
            logger.LogCritical("Unexpected error occurred while loading the backup database: {Message}", ex.Message);
        }

        // Recovery from backup failed.
        return false;
    }

    /// <summary>
    /// Throws for an empty path or a missing file, so the caller's retry loop sees an exception.
    /// Returns null only when access is denied, which TryLoadDatabase reports as false.
    /// </summary>
    private FileStream? OpenDbFile()
    {
        if (string.IsNullOrEmpty(dbFilePath))
            throw new ArgumentException(nameof(dbFilePath));

        if (!File.Exists(dbFilePath))
            throw new FileNotFoundException(dbFilePath);

        try
        {
            return new FileStream(dbFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
        }
        catch (UnauthorizedAccessException accessMissing)
        {
            logger.LogCritical("Access to database file requires a higher user privillage: {message}", accessMissing.Message);
        }
        return null;
    }

    /// <summary>
    /// Normalizes a freshly loaded database before use. The offline resets, web-port nulling and
    /// scene item removal act on the Data property rather than the data argument, so callers assign
    /// Data first, as every load path here does. Duplicates are removed before the orphan checks so
    /// that lookups by id see one record per id. Web links, the All zone and the admin user are
    /// added after the removals.
    /// </summary>
    public void CleanData(Data? data, IConfiguration configuration)
    {
        if (data is not null)
        {
            data.EnableRendererAdverts = false;
            SetIntercomsOffline(); // Sets intercoms to offline state, which is used on startup to prevent issues with the server and devices.
            NullifyZeroWebApiPorts(); // Intercoms with zero web api port configuration are overwritten with null.
            SetExpansionsOffline(); // Sets expansions to offline state, which is used on startup to prevent issues with the server and devices.
            SetAllNodesOffline(data); // Sets nodes to offline state, which is used on startup to prevent issues with the server and devices.
            RemoveDuplicateNodes(data); // Remove Duplicate Nodes Fix
            RemoveDuplicateIntercoms(data); // Remove Duplicate Intercoms Fix
            RemoveDuplicateExpansionss(data); // Remove Duplicate Expansions Fix
            RemovePanelErrors(data); // Removes Panel Error State data, which is used on startup to prevent issues with the server and devices.
            RemovePanelFirmwareUpdating(data); // Removes Panel Firmware Updating data, which is used on startup to prevent issues with the server and devices.
            RemoveSourcesWithNoNode(data); // Removes Sources that have invalid node configuration.
            RemoveDestinationsWithNoNode(data); // Removes Destinations that have invalid node configuration.
            RemoveGpiPortsWithNoNode(data); // Removes GpiPorts that have invalid node configuration.
            RemoveGpiFixedFunctionsWithNoNode(data); // Removes GpiFixedFunctions that have invalid node configuration.
            RemoveGpiFunctionsWithNoNode(data); // Removes GpiFunctions that have invalid node configuration.
            RemoveGpoPortsWithNoNode(data); // Removes GpoPorts that have invalid node configuration.
            RemoveGpoFixedFunctionsWithNoNode(data); // Removes GpoFixedFunctions that have invalid node configuration.
            RemoveGpoFunctionsWithNoNode(data); // Removes GpoFunctions that have invalid node configuration.
            RemoveLastSceneActionFromAllSceneObjects(data); // Removes last scene action from all objects with scene actions.
            ResetUserLockout(data); // Resets user lockout state, which is used on startup to prevent issues with the server and devices.
            RemovKeysWithNoIntercom(data); // Removes Keys that have invalid intercom configuration.
            RemovKeyAssignmentsWithNoIntercom(data); // Removes Key Assignments that have invalid assignment configuration.
            RemoveInvalidGroupMembers(data); // Removes group members that have invalid configuration.
            RemoveInvalidPartyLineMembers(data); // Removes Party Line Members that have invalid configuration.
            RemoveInvalidIfbMembers(data); // Removes IFB Members that have invalid configuration.
            RemoveInvalidVirtualPortMembers(data); // Removes Virtual Port Members that have invalid configuration.
            CovnertNodeWebAddressesToWebLinks(data); // Converts Node Web Addresses to Web Links.
            RemoveSceneExpansionPanels(data); // Removes expansion configurations from scene objects.
            ChangeZeroLwrpPortsTo93(data); // Changes 0 LWRP Ports to 93.
            data?.EnsureAllZone(); // Creates the virtual zone 'All', if it does not exist.
            RemoveAllAdminAndSuperUserAssignments(data); // Removes all admin and SuperUser assignments.
            ClearIntercomContainerData(data); // Clears the Docker Instance and ID for all intercoms using Docker.
            EnsureWebLinks(data, configuration); // Reads the WWW configuration section and adds any new WebLinks.
            ForceSDPGeneration(data); // Forces the SDP to be encoded for Destinations that are using the old encoding method.
            RemoveSceneItemsWithoutScene(); // Removes scene items that have lost the scene they were associated with.

            FixBlankUsernames(data); // Fixes blank usernames by assigning a unique username.

            // An admin user and group are created only when the database has no users. The
            // environment's defaults are used, with admin as the fallback for a null name or
            // password.
            if (data is null || data.Users.Count == 0)
                data?.EnsureAdminUserAndGroup(environmentService.DefaultAdminUser ?? "admin", environmentService.DefaultAdminPassword ?? "admin");
        }
    }

    /// <summary>
    /// Re-encodes a destination's SDP only when the stored text equals what the obsolete encoder
    /// produces for it. Destinations whose SDP differs from that output are left unchanged. The
    /// obsolete-member warning is suppressed only around this comparison.
    /// </summary>
    private static void ForceSDPGeneration(Data data)
    {
        if (data is not null)
        {
#pragma warning disable CS0612 // Type or member is obsolete
            foreach (var destination in data.Destinations)
            {
                if (destination.SDP == destination.OldEncodeSDP())
                {
                    destination.EncodeSDP();
                }
            }
#pragma warning restore CS0612 // Type or member is obsolete
        }
    }

    /// <summary>
    /// Rebuilds the config-created web links on every run. Links flagged WasConfigCreated are
    /// removed first, then one link is added per child of the WWW section. PREVIEW defaults to
    /// false and the colours may be null. Each rebuilt link gets a fresh id from Data.GenerateId.
    /// </summary>
    private static void EnsureWebLinks(Data data, IConfiguration configuration)
    {
        if (data is not null)
        {
            data.WebLinks.RemoveAll(x => x.WasConfigCreated);

            var webLinksSection = configuration.GetSection("WWW");
            if (webLinksSection.Exists())
            {
                var webLinkConfigs = webLinksSection.GetChildren();
                foreach (var webLinkConfig in webLinkConfigs)
                {
                    var name = webLinkConfig["Name"];
                    var address = webLinkConfig["URL"];
                    var showPreviewInKeys = webLinkConfig.GetValue<bool>("PREVIEW", false);
                    var foregroundColour = webLinkConfig["FOREGROUNDCOLOUR"];
                    var backgroundColour = webLinkConfig["BACKGROUNDCOLOUR"];

                    // A child needs a non-blank Name and a non-empty URL; any other child is
                    // skipped without a log entry.
                    if (!string.IsNullOrWhiteSpace(name) && !string.IsNullOrEmpty(address))
                    {
                        data.WebLinks.Add(new()
                        {
                            Name = name,
                            Address = address,
                            Id = Data.GenerateId(),
                            ShowPreviewInKeys = showPreviewInKeys,
                            BackgroundColour = backgroundColour,
                            ForegroundColour = foregroundColour,
                            WasConfigCreated = true
                        });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears the container id, the instance and the provisioning flag on every intercom.
    /// </summary>
    private static void ClearIntercomContainerData(Data data)
    {
        if (data is not null && data.Intercoms is not null)
        {
            foreach (var i in data.Intercoms)
            {
                i.DockerContainerId = null;
                i.DockerInstance = null;
                i.ProvisionOnDocker = false;
            }
        }
    }

    /// <summary>
    /// Keeps the last node for each Id, with groups in the order each Id first appears. For
    /// example, [A(first), B, A(second)] becomes [A(second), B].
    /// </summary>
    private static void RemoveDuplicateNodes(Data data)
    {
        if (data is not null && data.Nodes is not null)
        {
            var uniqueSources = data.Nodes.GroupBy(node => node.Id)
                               .Select(g => g.Last())
                               .ToList();
            data.Nodes.Clear();
            data.Nodes.AddRange(uniqueSources);
        }
    }
    /// <summary>
    /// Duplicates are keyed on Id together with SceneId, so one intercom id may appear once for
    /// each SceneId value.
    /// </summary>
    private static void RemoveDuplicateIntercoms(Data data)
    {
        if (data is not null && data.Intercoms is not null)
        {
            var uniqueSources = data.Intercoms.GroupBy(x => new { x.Id, x.SceneId })
                               .Select(g => g.Last())
                               .ToList();
            data.Intercoms.Clear();
            data.Intercoms.AddRange(uniqueSources);
        }
    }
    /// <summary>
    /// Keyed on Id alone; the last entry wins.
    /// </summary>
    private static void RemoveDuplicateExpansionss(Data data)
    {
        if (data is not null && data.ExpansionPanels is not null)
        {
            var uniqueSources = data.ExpansionPanels.GroupBy(x => new { x.Id })
                               .Select(g => g.Last())
                               .ToList();
            data.ExpansionPanels.Clear();
            data.ExpansionPanels.AddRange(uniqueSources);
        }
    }

    /// <summary>
    /// Blank usernames become temp0, temp1 and so on, in list order. The counter only advances when
    /// a name is replaced.
    /// </summary>
    private static void FixBlankUsernames(Data data)
    {
        int tempIdx = 0;
        if (data?.Users is not null && data.Users.Count > 0)
        {
            foreach (var user in data.Users)
            {
                if (string.IsNullOrEmpty(user.Username))
                {
                    user.Username = "temp" + tempIdx++.ToString();
                }
            }
        }
    }

    /// <summary>
    /// Empties every per-object assignment list on groups flagged admin or super, leaving the
    /// groups and their flags in place.
    /// </summary>
    private static void RemoveAllAdminAndSuperUserAssignments(Data data)
    {
        var admins = data is not null ? data.UserGroups.Where(x => x.IsAdmin || x.IsSuper) : null;
        if (admins is not null)
            foreach (var admin in admins)
            {
                admin.Intercoms.Clear();
                admin.Nodes.Clear();
                admin.Groups.Clear();
                admin.Ifbs.Clear();
                admin.Partylines.Clear();
                admin.VirtualPorts.Clear();
                admin.Sources.Clear();
                admin.Destinations.Clear();
                admin.GpiPorts.Clear();
                admin.GpoPorts.Clear();
                admin.Scenes.Clear();
                admin.Zones.Clear();
            }
    }

    /// <summary>
    /// A port of 0 is replaced by 93; any other value is kept.
    /// </summary>
    private static void ChangeZeroLwrpPortsTo93(Data data)
    {
        foreach (var node in data.Nodes)
        {
            if (node.LwrpPort == 0)
                node.LwrpPort = 93;
        }
    }

    /// <summary>
    /// Removes scene copies whose SceneId names no existing scene. Records with an empty SceneId
    /// are never touched. This acts on the Data property, not on a parameter.
    /// </summary>
    public void RemoveSceneItemsWithoutScene()
    {
        Data.Intercoms.RemoveAll(x => !string.IsNullOrEmpty(x.SceneId) && !Data.Scenes.Any(y => y.Id == x.SceneId));
        Data.Destinations.RemoveAll(x => !string.IsNullOrEmpty(x.SceneId) && !Data.Scenes.Any(y => y.Id == x.SceneId));
        Data.GpiPorts.RemoveAll(x => !string.IsNullOrEmpty(x.SceneId) && !Data.Scenes.Any(y => y.Id == x.SceneId));
        Data.GpiFunctions.RemoveAll(x => !string.IsNullOrEmpty(x.SceneId) && !Data.Scenes.Any(y => y.Id == x.SceneId));
        Data.GpiFixedFunctions.RemoveAll(x => !string.IsNullOrEmpty(x.SceneId) && !Data.Scenes.Any(y => y.Id == x.SceneId));
        Data.GpoPorts.RemoveAll(x => !string.IsNullOrEmpty(x.SceneId) && !Data.Scenes.Any(y => y.Id == x.SceneId));
        Data.GpoFunctions.RemoveAll(x => !string.IsNullOrEmpty(x.SceneId) && !Data.Scenes.Any(y => y.Id == x.SceneId));
        Data.GpoFixedFunctions.RemoveAll(x => !string.IsNullOrEmpty(x.SceneId) && !Data.Scenes.Any(y => y.Id == x.SceneId));
        Data.Groups.RemoveAll(x => !string.IsNullOrEmpty(x.SceneId) && !Data.Scenes.Any(y => y.Id == x.SceneId));
        Data.Ifbs.RemoveAll(x => !string.IsNullOrEmpty(x.SceneId) && !Data.Scenes.Any(y => y.Id == x.SceneId));
        Data.Keys.RemoveAll(x => !string.IsNullOrEmpty(x.SceneId) && !Data.Scenes.Any(y => y.Id == x.SceneId));
        Data.PartyLines.RemoveAll(x => !string.IsNullOrEmpty(x.SceneId) && !Data.Scenes.Any(y => y.Id == x.SceneId));
        Data.Sources.RemoveAll(x => !string.IsNullOrEmpty(x.SceneId) && !Data.Scenes.Any(y => y.Id == x.SceneId));
        Data.VirtualPorts.RemoveAll(x => !string.IsNullOrEmpty(x.SceneId) && !Data.Scenes.Any(y => y.Id == x.SceneId));
    }

    private static void RemoveSceneExpansionPanels(Data data)
    {
        // Expansion configurations in VisualIntercom scenes was not supported.
        // This means that whatever was saved from a VisualIntercom was including the Expansion Panels,
        // but then a client would end up failing to change panels leaving their config state small and then panels 
        // would require a hard power down to get their config number back to 1.
        // We are removing these bad states here.
        if (data is not null)
            data.Intercoms.Where(x => !string.IsNullOrEmpty(x.SceneId)).ForEach(x => x.ExpansionPanels.Clear());
    }

    /// <summary>
    /// Moves nodes of Type -2 whose IpAddress contains neither an IPv4-like nor an IPv6-like
    /// sequence into WebLinks, keeping the node's Id, name and colours. The patterns are not
    /// anchored, so a match anywhere in the string keeps the entry as a node.
    /// </summary>
    private static void CovnertNodeWebAddressesToWebLinks(Data data)
    {
        if (data is not null)
        {
            var ipV4Pattern = @"(\d{1,3}\.){3}\d{1,3}";
            var ipV6Pattern = @"([0-9a-fA-F:]+:+)+[0-9a-fA-F]+";

            // ToArray takes a snapshot so the loop below can remove entries from data.Nodes while
            // it iterates.
            var nodes = data is not null ? data.Nodes.Where(x => !string.IsNullOrEmpty(x.IpAddress) && x.Type == -2 && !Regex.IsMatch(x.IpAddress, ipV4Pattern) && !Regex.IsMatch(x.IpAddress, ipV6Pattern)).ToArray() : null;
            if (nodes is not null)
            {
                foreach (var node in nodes)
                {
                    data.Nodes.Remove(node);
                    data.WebLinks.Add(new WebLink()
                    {
                        Address = node.IpAddress,
                        BackgroundColour = node.BackgroundColour,
                        ForegroundColour = node.ForegroundColour,
                        Name = node.Name,
                        Id = node.Id
                    });
                }
            }
        }
    }

    /// <summary>
    /// Strips member ids that no longer match any intercom, virtual port, source or destination.
    /// Member lists that are null are skipped.
    /// </summary>
    private static void RemoveInvalidGroupMembers(Data data)
    {
        data?.Groups.ForEach(x =>
        {
            x.Intercoms?.RemoveAll(id => !data.Intercoms.Any(i => i.Id == id));
            x.VirtualPorts?.RemoveAll(id => !data.VirtualPorts.Any(i => i.Id == id));
            x.Sources?.RemoveAll(id => !data.Sources.Any(i => i.Id == id));
            x.Destinations?.RemoveAll(id => !data.Destinations.Any(i => i.Id == id));
        });
    }

    /// <summary>
    /// The same pruning as for groups, applied to party line member lists.
    /// </summary>
    private static void RemoveInvalidPartyLineMembers(Data data)
    {
        data?.PartyLines.ForEach(x =>
        {
            x.Intercoms?.RemoveAll(id => !data.Intercoms.Any(i => i.Id == id));
            x.VirtualPorts?.RemoveAll(id => !data.VirtualPorts.Any(i => i.Id == id));
            x.Sources?.RemoveAll(id => !data.Sources.Any(i => i.Id == id));
            x.Destinations?.RemoveAll(id => !data.Destinations.Any(i => i.Id == id));
        });
    }

    /// <summary>
    /// A virtual port keeps its Source and Destination only if a source or destination with that id
    /// exists; otherwise the reference is set to null.
    /// </summary>
    private static void RemoveInvalidVirtualPortMembers(Data data)
    {
        data?.VirtualPorts.ForEach(x =>
        {
            if (!data.Sources.Any(source => source.Id == x.Source))
                x.Source = null;
            if (!data.Destinations.Any(destination => destination.Id == x.Destination))
                x.Destination = null;
        });
    }

    /// <summary>
    /// Intercoms maps each level key to a list of intercom ids, and each non-empty list loses the
    /// ids that match no intercom. Only the lists change, not the dictionary, so iterating it is
    /// unaffected. Program and reverse sources are set to null when no source has that id.
    /// </summary>
    private static void RemoveInvalidIfbMembers(Data data)
    {
        data?.Ifbs.ForEach(x =>
        {
            x.Intercoms.ForEach(level => {
                if (level.Value.Count > 0)
                    x.Intercoms[level.Key]?.RemoveAll(id => !data.Intercoms.Any(i => i.Id == id));
            });

            if(!data.Sources.Any(source => source.Id == x.ProgramSource))
                x.ProgramSource = null;
            if (!data.Sources.Any(source => source.Id == x.ReverseSource))
                x.ReverseSource = null;
        });
    }

    /// <summary>
    /// Clears failed login counts and lockouts for every user on each load.
    /// </summary>
    private static void ResetUserLockout(Data? data)
    {
        data?.Users.ForEach(x =>
        {
            x.LoginAttempts = 0;
            x.IsLockedOut = false;
        });
    }

    /// <summary>
    /// Clears the last scene action from all scene members.
    /// </summary>
    private static void RemoveLastSceneActionFromAllSceneObjects(Data? data)
    {
        if (data is not null)
        {
            // Finds, by reflection, every property of Data whose type has a generic base type
            // whose first type argument implements ISceneMember. LastSceneAction is then cleared
            // only on members with a non-empty SceneId.
            var properties = data.GetType().GetProperties();

            var q1 = properties.Where(x => x.PropertyType.BaseType is not null && x.PropertyType.BaseType.IsGenericType);
            var q2 = q1.Where(x => x.PropertyType.BaseType is not null && x.PropertyType.BaseType.GenericTypeArguments is not null && x.PropertyType.BaseType.GenericTypeArguments.Length > 0 && typeof(ISceneMember).IsAssignableFrom(x.PropertyType.BaseType.GenericTypeArguments[0]));

            if (q2 is not null && q2.Any())
            {
                foreach (var propInfo in q2)
                {
                    // Each property is read as a sequence of ISceneMember so one loop can handle
                    // every matching collection.
                    var value = (IEnumerable<ISceneMember>?)propInfo.GetValue(data, null);
                    if (value is not null)
                    {
                        var sceneMembers = value.Where(x => !string.IsNullOrEmpty(x.SceneId));
                        if (sceneMembers is not null)
                        {
                            sceneMembers.ForEach(x => x.LastSceneAction = null);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes sources not flagged temp or manual whose Node matches no node, intercom or expansion
    /// panel. The source's SceneId is passed to the intercom lookup.
    /// </summary>
    private static void RemoveSourcesWithNoNode(Data data)
    {
        if (data is not null && data.Sources is not null)
            data.Sources.RemoveAll(x => !x.IsTemp && !x.IsManual && CheckNode(data, x.Node, x.SceneId));
    }

    /// <summary>
    /// The same rule as for sources, applied to destinations.
    /// </summary>
    private static void RemoveDestinationsWithNoNode(Data data)
    {
        if (data is not null && data.Destinations is not null)
            data.Destinations.RemoveAll(x => !x.IsTemp && !x.IsManual && CheckNode(data, x.Node, x.SceneId));
    }

    /// <summary>
    /// Removes keys whose IntercomId matches no node, intercom or expansion panel, passing the
    /// key's SceneId to the intercom lookup.
    /// </summary>
    private static void RemovKeysWithNoIntercom(Data data)
    {
        if (data is not null && data.GpiPorts is not null)
            data.Keys.RemoveAll(x => CheckNode(data, x.IntercomId, x.SceneId));
    }

    private static void RemovKeyAssignmentsWithNoIntercom(Data data)
    {
        if (data is not null && data.GpiPorts is not null)
            data.Keys.Where(x => x.Type == KeyTypes.Source).ToList().RemoveAll(x => CheckNode(data, x.AssignmentId, x.SceneId));
    }

    /// <summary>
    /// GPI ports are matched by Node together with their SceneId.
    /// </summary>
    private static void RemoveGpiPortsWithNoNode(Data data)
    {
        if (data is not null && data.GpiPorts is not null)
            data.GpiPorts.RemoveAll(x => CheckNode(data, x.Node, x.SceneId));
    }
    /// <summary>
    /// Fixed functions pass no scene id to CheckNode.
    /// </summary>
    private static void RemoveGpiFixedFunctionsWithNoNode(Data data)
    {
        if (data is not null && data.GpiPorts is not null)
            data.GpiFixedFunctions.RemoveAll(x => CheckNode(data, x.IntercomId));
    }
    private static void RemoveGpiFunctionsWithNoNode(Data data)
    {
        if (data is not null && data.GpiPorts is not null)
            data.GpiFunctions.RemoveAll(x => CheckNode(data, x.IntercomId, x.SceneId));
    }

    /// <summary>
    /// GPO ports are matched by Node together with their SceneId.
    /// </summary>
    private static void RemoveGpoPortsWithNoNode(Data data)
    {
        if (data is not null && data.GpoPorts is not null)
            data.GpoPorts.RemoveAll(x => CheckNode(data, x.Node, x.SceneId));
    }
    /// <summary>
    /// Fixed functions pass no scene id to CheckNode.
    /// </summary>
    private static void RemoveGpoFixedFunctionsWithNoNode(Data data)
    {
        if (data is not null && data.GpoPorts is not null)
            data.GpoFixedFunctions.RemoveAll(x => CheckNode(data, x.IntercomId));
    }
    private static void RemoveGpoFunctionsWithNoNode(Data data)
    {
        if (data is not null && data.GpoPorts is not null)
            data.GpoFunctions.RemoveAll(x => CheckNode(data, x.IntercomId, x.SceneId));
    }

    /// <summary>
    /// Returns true when the id matches nothing: no node, no intercom looked up with sceneId, and
    /// no expansion panel. Callers pass it to RemoveAll, so true means remove. An id that matches
    /// any one of the three keeps the record.
    /// </summary>
    private static bool CheckNode(Data data, string nodeId, string? sceneId = null)
    {
        var node = data.Nodes.GetNode(nodeId);
        var intercom = data.Intercoms.GetIntercom(nodeId, sceneId);
        var expansion = data.ExpansionPanels.GetExpansionPanel(nodeId);

        return node is null && intercom is null && expansion is null;
    }

    /// <summary>
    /// Clears the error flag and the last error text on every intercom, so errors recorded before
    /// the restart do not carry over.
    /// </summary>
    private static void RemovePanelErrors(Data data)
    {
        if (data is not null && data.Intercoms is not null)
        {
            foreach (var i in data.Intercoms)
            {
                i.IsErrorState = false;
                i.LastError = null;
            }
        }
    }

    /// <summary>
    /// Clears the firmware-updating flag on every intercom.
    /// </summary>
    private static void RemovePanelFirmwareUpdating(Data data)
    {
        if (data is not null && data.Intercoms is not null)
        {
            foreach (var i in data.Intercoms)
            {
                i.IsFirmwareUpdating = false;
            }
        }
    }

    /// <summary>
    /// Drops firmware entries whose Id, treated here as a file path, no longer exists on disk.
    /// </summary>
    private void RemoveFirmwareIfFilesMissing()
    {
        Data.Firmwares.RemoveAll(x => !File.Exists(x.Id));
    }

    /// <summary>
    /// Unlike the intercom and expansion resets, this acts on the data argument and leaves error
    /// flags alone.
    /// </summary>
    private static void SetAllNodesOffline(Data data)
    {
        if (data is not null)
        {
            foreach (var n in data.Nodes)
            {
                n.IsUnAuthorized = false;
                n.IsOnline = false;
            }
        }
    }

    /// <summary>
    /// Acts on the Data property and clears the error, authorization and online flags.
    /// </summary>
    private void SetExpansionsOffline()
    {
        foreach (var n in Data.ExpansionPanels)
        {
            n.IsErrorState = false;
            n.IsUnAuthorized = false;
            n.IsOnline = false;
        }
    }

    private void SetIntercomsOffline()
    {
        foreach (var n in Data.Intercoms)
        {
            n.IsErrorState = false;
            n.IsUnAuthorized = false;
            n.IsOnline = false;
        }
    }

    /// <summary>
    /// Treats a WebPort of 0 as unset by replacing it with null. Any other value, including null,
    /// is kept.
    /// </summary>
    private void NullifyZeroWebApiPorts()
    {
        foreach (var ic in Data.Intercoms)
        {
            if (ic.WebPort is 0)
                ic.WebPort = null;
        }
    }

    /// <summary>
    /// Fills ApiCache for every live intercom and every expansion panel by building an ApiD through
    /// ApiD.FromIntercom with the Panels:FilterCus setting. Changed is set to false on each entry
    /// before it is recorded. It reads the current Data, so it belongs after loading.
    /// </summary>
    public void PregenerateApiCache()
    {
        var intercomsToUpdate = Data.Intercoms.GetLiveIntercoms();
        if (intercomsToUpdate is not null && intercomsToUpdate.Any())
        {
            foreach (var intercom in intercomsToUpdate)
            {
                if (intercom is not null)
                {
                    var api = (ApiD?)ApiD.FromIntercom(intercom, this, configuration.GetValue<bool>("Panels:FilterCus"));
                    if (api is not null)
                    {
                        api.Changed = false;
                        ApiCache.RecordApi(api);
                    }
                }
            }
        }

        ExpansionPanelList? expansionsToUpdate = Data.ExpansionPanels;
        if (expansionsToUpdate is not null && expansionsToUpdate.Any())
        {
            foreach (var exp in expansionsToUpdate)
            {
                if (exp is not null)
                {
                    var api = (ApiD?)ApiD.FromIntercom(exp, this, configuration.GetValue<bool>("Panels:FilterCus"));
                    if (api is not null)
                    {
                        api.Changed = false;
                        ApiCache.RecordApi(api);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads the first two bytes to choose a format. A header-less JSON file is parsed from its
    /// start. A file whose first byte equals the major version is parsed from just after the
    /// two-byte header, where the read leaves the stream. Any other first byte, or a null stream,
    /// returns null; JSON errors propagate to the caller.
    /// </summary>
    private async Task<Data?> DeserializeDatabaseFile(FileStream? dbFileStream)
    {
        Data? loadedData = null;
        if (dbFileStream is not null)
        {
            byte[] prefix = new byte[DATA_COMPATIBILITY_VERSION.Length];
            dbFileStream.Read(prefix, 0, DATA_COMPATIBILITY_VERSION.Length);

            // Check for JSON file
            if (prefix[0] == 0x7B && prefix[1] == 0x0A)
            {
                // The header-less format has no version bytes, so the stream is rewound to byte 0
                // before parsing.
                dbFileStream.Seek(0, SeekOrigin.Begin);
                loadedData = await JsonSerializer.DeserializeAsync<Data>(dbFileStream, jsonSerializerOptions);
            }
            // Check for databrase compatible file
            else if (prefix[0] == DATA_COMPATIBILITY_VERSION_MAJOR)
            {
                // No seek here: the stream already sits after the two version bytes.
                loadedData = await JsonSerializer.DeserializeAsync<Data>(dbFileStream, jsonSerializerOptions);
            }
        }

        return loadedData;
    }
}
