/*
 * Handles firmware commands. Add, Update, Remove and Query go straight to CommandProcessorHelpers
 * over dataService.Data.Firmwares. AddUpdate registers an archive that already sits in the
 * environment's files folder. It extracts the archive into a sibling "<name>.Extraction" folder,
 * reads the version from the first line of info.txt, and detects a beltpack image by the presence
 * of beltpack.dtb. It then issues a Firmware Add or Update command through the pipeline, addressed
 * by the archive's full path, and errors are recorded on the command.
 */
#pragma warning disable
using System; 
using System.Threading.Tasks;
using System.IO;
using Infinity.CodeGen;
using Infinity.Shared;
using Infinity.Shared.Helpers;
using Infinity.Shared.Dtos;
using Newtonsoft.Json;
using SharpCompress.Readers;
using SharpCompress.Common;

using DataService = Infinity.Server.Services.DataService;
#pragma warning restore

namespace Infinity.Server.Services.CommandPipeline.CommandProcessors
{
    public class FirmwareCommandProcessor : ICommandProcessor
    {
        private DataService dataService;
        private Server.Services.InfinityApi.InfinityApiService apiService;
        private CommandPipelineService commandPipelineService;
        private Server.Services.Environment.EnvironmentService environmentService;
        private Server.Services.Security.SecurityService securityService;

        public FirmwareCommandProcessor(DataService dataService, Server.Services.InfinityApi.InfinityApiService apiService, CommandPipelineService commandPipelineService, Server.Services.Environment.EnvironmentService environmentService, Server.Services.Security.SecurityService securityService)
        {
            this.dataService = dataService;
            this.apiService = apiService;
            this.commandPipelineService = commandPipelineService;
            this.environmentService = environmentService;
            this.securityService = securityService;
            CommandString = CommandStrings.Firmware;
        }

        [Infinity.Shared.Dtos.Attributes.Ignore]
        public CommandStrings CommandString { get; }

        /// <summary>
        /// Operators other than the five listed are ignored without an error.
        /// </summary>
        public async Task ProcessCommandAsync(ICommand command)
        {
            var id = command.Id;

            switch (command.CommandOperator)
            {
                case CommandOperators.Add:
                    await CommandProcessorHelpers.PerformAdd(dataService.Data.Firmwares, command, commandPipelineService, dataService, securityService);
                    break;
                case CommandOperators.Update:
                    CommandProcessorHelpers.PerformUpdate(dataService.Data.Firmwares, id, command);
                    break;
                case CommandOperators.Remove:
                    await CommandProcessorHelpers.PerformRemove(dataService.Data.Firmwares, id, null, command, commandPipelineService, dataService, securityService);
                    break;
                case CommandOperators.Query:
                    await CommandProcessorHelpers.PerformQueryAsync<Firmware>(dataService.Data.Firmwares, id, null, apiService, command.Origin);
                    break;
                case CommandOperators.AddUpdate:
                    await PerformAddUpdate(command);
                    break;
            }
        }

        /// <summary>
        /// command.Id holds the archive's file name inside FilesPath. An empty Id or an empty
        /// FilesPath makes this method return without doing anything or recording an error.
        /// </summary>
        private async Task PerformAddUpdate(ICommand command)
        {
            // Any exception not handled further in is caught here, and its full text is added to
            // the command as an error.
            try
            {
                const string EXTRACTTXTFILE = "info.txt";

                if (!string.IsNullOrEmpty(command.Id))
                {
                    var firmwareFile = command.Id;
                    var folder = environmentService.FilesPath;

                    if (!string.IsNullOrEmpty(folder))
                    {
                        // The files folder is created if missing, so the extraction folder below
                        // always has a parent.
                        if (!System.IO.Directory.Exists(folder))
                        {
                            System.IO.Directory.CreateDirectory(folder);
                        }

                        // With FilesPath "/data/files" and Id "fw.tar", the archive is
                        // "/data/files/fw.tar" and it extracts to "/data/files/fw.tar.Extraction".
                        var extractFolder = $"{folder}{System.IO.Path.DirectorySeparatorChar}{firmwareFile}.Extraction";
                        var path = $"{folder}{System.IO.Path.DirectorySeparatorChar}{firmwareFile}";

                        // Both resolved paths must lie under the files folder. For example, Id
                        // "../x" resolves to "/data/x", fails the check, and returns before
                        // anything is deleted or created.
                        if (!IsWithinFolder(folder, path) || !IsWithinFolder(folder, extractFolder))
                        {
                            command.AddError($"invalid firmware file name {firmwareFile}.");
                            return;
                        }

                        // An earlier extraction is deleted first, so leftover info.txt or
                        // beltpack.dtb files cannot influence this run.
                        if (System.IO.Directory.Exists(extractFolder))
                        {
                            System.IO.Directory.Delete(extractFolder, true);
                        }

                        // The extraction folder is created even when the archive turns out to be
                        // missing.
                        System.IO.Directory.CreateDirectory(extractFolder);

                        if (File.Exists(path))
                        {
                            try
                            {
                                using (Stream fileSteam = File.OpenRead(path))
                                {
                                    // ReaderFactory picks the archive format from the stream.
                                    // Directory entries are skipped, and files are written with
                                    // their relative paths, overwriting existing ones.
                                    var reader = ReaderFactory.OpenReader(fileSteam);
                                    while (reader.MoveToNextEntry())
                                    {
                                        if (!reader.Entry.IsDirectory)
                                        {
                                            reader.WriteEntryToDirectory(extractFolder, new ExtractionOptions()
                                            {
                                                ExtractFullPath = true,
                                                Overwrite = true
                                            });
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failed extraction is recorded but processing goes on, so the
                                // firmware is still added or updated, possibly with version
                                // "unknown".
                                command.AddError($"can't extract firmware information. {ex.Message}");
                            }

                            // Only the top level of the extraction folder is checked for these two
                            // files.
                            var beltpackFile = $"{extractFolder}{System.IO.Path.DirectorySeparatorChar}beltpack.dtb";
                            var textFile = $"{extractFolder}{System.IO.Path.DirectorySeparatorChar}{EXTRACTTXTFILE}";
                            var isBeltpack = File.Exists(beltpackFile);
                            var version = "unknown";

                            if (File.Exists(textFile))
                            {
                                var lines = File.ReadAllLines(textFile);
                                // Only the first line of info.txt is used as the version.
                                version = lines[0];
                            }

                            // The existing record is looked up by the full archive path, the same
                            // value the follow-up Add or Update command is addressed to.
                            var dataFirmware = dataService.Data.Firmwares.GetFirmware(path);

                            if (dataFirmware == null)
                            {
                                var firmware = new Firmware()
                                {
                                    FileName = firmwareFile
                                };
                                // Both branches set Id to the file name from the command and mark
                                // the firmware as manual.
                                firmware.Id = command.Id;
                                firmware.IsManual = true;
                                firmware.Version = version;
                                firmware.IsBeltpack = isBeltpack;

                                await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Firmware(path).Add(firmware), this);
                            }
                            else
                            {
                                dataFirmware.FileName = firmwareFile;
                                dataFirmware.Id = command.Id;
                                dataFirmware.IsManual = true;
                                dataFirmware.Version = version;
                                dataFirmware.IsBeltpack = isBeltpack;

                                await commandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Firmware(path).Update(dataFirmware), this);
                            }
                        }
                        else
                        {
                            command.AddError($"file {firmwareFile} doesn't exist.");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                command.AddError(e.ToString());
            }
        }

        /// <summary>
        /// Both paths are resolved with GetFullPath before comparing. A trailing separator is
        /// appended to the root, so "/data/files2" is not treated as inside "/data/files". The
        /// comparison is ordinal and therefore case-sensitive.
        /// </summary>
        private static bool IsWithinFolder(string folder, string candidate)
        {
            var root = Path.GetFullPath(folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar))
            {
                root += Path.DirectorySeparatorChar;
            }
            var full = Path.GetFullPath(candidate);
            return full.StartsWith(root, StringComparison.Ordinal);
        }
    }
}
