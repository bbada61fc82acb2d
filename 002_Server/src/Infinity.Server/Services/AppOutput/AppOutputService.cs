/*
 * Appends a readable record of each transaction to a log file set in configuration and copies the
 * same text to the logger. The constructor reads the path and a size limit, splits the path into
 * directory, base name and extension, and then opens the file for append. The split comes first
 * because rotation later builds new names from those parts. WriteTransactionLog writes a
 * transaction and its commands, flushes, then checks the size. Past the limit, the file is closed,
 * renamed to a numbered name and reopened fresh at the original path. With no path set, nothing is
 * written to the file or the logger.
 */
using Infinity.Server.Services.LivewireAdvertisement;
using Infinity.Server.Transactions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Infinity.Server.Services.AppOutput;

public class AppOutputService
{
    readonly IConfiguration configuration;
    ILogger<ILivewireAdvertisementService> log;

    public AppOutputService(IConfiguration configuration, ILogger<ILivewireAdvertisementService> log)
    {
        this.configuration = configuration;
        this.log = log;
        // A missing key gives an empty path, which leaves both ExtractFileInfo and
        // OpenTransactionFile doing nothing.
        currentFileLocation = this.configuration.GetValue<string>("Database:TransactionLogPath", string.Empty);
        // Limit in bytes, compared with the file stream's length after each transaction; defaults
        // to 10,000,000.
        transactionLogMaxLength = this.configuration.GetValue<int>("Database:TransactionLogMaxLength", 10000000);

        ExtractFileInfo();
        OpenTransactionFile();
    }

    private void OpenTransactionFile()
    {
        if (!string.IsNullOrEmpty(currentFileLocation))
        {
            try
            {
                // Append mode keeps earlier entries across restarts and puts every write at the
                // end of the file.
                fileStream = new FileStream(currentFileLocation, FileMode.Append);
                writer = new StreamWriter(fileStream);
                // Banner that marks in the file where each new opening of the log begins,
                // including after a rotation.
                writer.WriteLine($"\r\n\r\nLog started\r\n\r\n");
            }
            catch (Exception e)
            {
                log.LogError("Open transaction file error {message}", e.Message);
                
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    Console.WriteLine(e.Message);
            }
            
            // After a failed open, writer stays null, so WriteTransactionLog writes nothing.
            if(fileStream != null)
                useTransactionLogging = true;
        }
    }

    private void ExtractFileInfo()
    {
        if (!string.IsNullOrEmpty(currentFileLocation))
        {
            if (!File.Exists(currentFileLocation))
            {
                File.Create(currentFileLocation).Dispose();
            }

            var info = new FileInfo(currentFileLocation);

            if (info != null)
            {
                currentFilePath = info.DirectoryName;
                currentFileExtension = info.Extension;

                if (!string.IsNullOrEmpty(info.Name))
                {
                    // The extension is cut off the name, so "tx.log" gives base name "tx" and
                    // extension ".log"; rotation later puts "(n)" between them.
                    if (!string.IsNullOrEmpty(currentFileExtension))
                        currentFileName = info.Name?[..^currentFileExtension.Length];
                    else currentFileName = info.Name;
                }
            }
        }
    }

    /// <summary>
    /// Writes the header, the commit state and each command with its elapsed time and any ERROR
    /// parameter, first to the file and then to the logger, and finally may rotate the file. Any
    /// exception is logged and swallowed, so a logging failure does not reach the caller.
    /// </summary>
    public async Task WriteTransactionLog(Transaction transaction)
    {
        try
        {
            if (useTransactionLogging && writer != null)
            {
                await writer.WriteLineAsync($"\r\nTransaction: {DateTime.Now.ToLongDateString()} {DateTime.Now.ToLongTimeString()} {transaction.ID}");
                await writer.WriteLineAsync($"\tIsCommited: {transaction.IsCommitted} IsRolledBack: {transaction.IsRolledBack}");
                await writer.WriteLineAsync("\tCommands:");
                
                foreach (var c in transaction.Commands)
                {
                    // CompleteAction is read as ticks of 100 ns, so 25,000 ticks prints as 2.5ms.
                    await writer.WriteLineAsync($"\t\t({TimeSpan.FromTicks(c.CommandPerformanceMetrics.CompleteAction).TotalMilliseconds}ms) {c}");
                    if (c.HasError)
                    {
                        await writer.WriteLineAsync("\t\tERROR: " +  c.GetParameter<string>("ERROR"));
                    }
                }
                
                // Pushes the buffered text into the file before the size check, which may close
                // the stream.
                writer.Flush();

                log.LogInformation("\r\n\r\nTransaction: {dateString} {timeString} {id}", DateTime.Now.ToLongDateString(), DateTime.Now.ToLongTimeString(), transaction.ID);
                log.LogInformation("\tIsCommited: {committed} IsRolledBack: {rolledback}", transaction.IsCommitted, transaction.IsRolledBack);
                log.LogInformation("\tCommands:");

                foreach (var c in transaction.Commands)
                {
                    log.LogInformation("\t\t({totalMilliseconds}ms) {command}", TimeSpan.FromTicks(c.CommandPerformanceMetrics.CompleteAction).TotalMilliseconds, c);
                    if (c.HasError)
                    {
                        log.LogInformation("\t\tERROR: {error}", c.GetParameter<string>("ERROR"));
                    }
                }

                TidyTransactionFiles();
            }
        }
        catch (Exception e)
        {
            log.LogError("WriteTransactionLog error {error}", e.Message);
        }
    }

    /// <summary>
    /// Rotates once the stream is longer than the limit, or at once when force is true.
    /// </summary>
    private void TidyTransactionFiles(bool force = false)
    {
        if (fileStream != null && (fileStream.Length > transactionLogMaxLength | force))
        {
            fileStream.Close();

            if (!string.IsNullOrEmpty(currentFilePath) && !string.IsNullOrEmpty(currentFileLocation))
            {
                // The new number starts past the count of all files with this extension in the
                // directory, then steps up until a name is free. With tx.log and tx(1).log present
                // the count is 2, so tx(3).log is tried first, then tx(4).log if that exists.
                var files = Directory.GetFiles(currentFilePath, "*" + currentFileExtension);
                var fileIndex = 0;

                if (files != null)
                    fileIndex = files.Length;

                var newFileLocation = Path.Combine(currentFilePath, $"{currentFileName}({fileIndex + 1}){currentFileExtension}");
                while (File.Exists(newFileLocation))
                    newFileLocation = Path.Combine(currentFilePath, $"{currentFileName}({++fileIndex + 1}){currentFileExtension}");
                // The full file is moved aside, and OpenTransactionFile then recreates the
                // original path, so the writer keeps using the configured name.
                File.Move(currentFileLocation, newFileLocation);
                OpenTransactionFile();
            }
        }
    }
    
    /// <summary>
    /// Full configured path; the three parts below come from ExtractFileInfo and are read only when
    /// building rotated names.
    /// </summary>
    string currentFileLocation;
    string? currentFileName;
    string? currentFileExtension;
    string? currentFilePath;

    private FileStream? fileStream;
    private StreamWriter? writer;
    private bool useTransactionLogging = true; 
    readonly int transactionLogMaxLength = 10000000;
}
