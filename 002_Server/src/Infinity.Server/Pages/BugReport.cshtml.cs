/*
 * Page model that builds a diagnostic ZIP from a posted form. OnPost can query each intercom with
 * an empty SceneId and each expansion panel on three HTTP endpoints, using per-device credentials
 * from PanelSecurityService. It can also serialize the whole DataService.Data and read log files
 * under AppDataPath. Whatever was gathered, plus the form text, is written to BugReport.zip in
 * FilesPath. A TempData marker set after writing is what OnGetCheckFileReady polls. A failed
 * device request becomes "Error: ..." text in the archive and does not stop the report.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.Json;
using Infinity.Server.Services;
using Infinity.Server.Services.Environment;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace Infinity.Server.Pages
{
    public class BugReportModel : PageModel
    {
        private DataService DataService;
        private IHttpClientFactory HttpClientFactory;
        private PanelSecurityService PanelSecurityService;
        private EnvironmentService EnvironmentService;

        public BugReportModel(DataService dataService, IHttpClientFactory httpClientFactory, 
            PanelSecurityService panelSecurityService, EnvironmentService environmentService)
        {
            DataService = dataService;
            HttpClientFactory = httpClientFactory;
            this.PanelSecurityService = panelSecurityService;
            this.EnvironmentService = environmentService;
        }

        /// <summary>
        /// The four text fields are written into BugReport.txt; the three flags choose which
        /// sections are gathered.
        /// </summary>
        [BindProperty]
        public string Name { get; set; }
        [BindProperty]
        public string Company { get; set; }
        [BindProperty]
        public string Email { get; set; }
        [BindProperty]
        public string Description { get; set; }
        [BindProperty]
        public bool IncludePanelApis { get; set; }
        [BindProperty]
        public bool IncludeLogs { get; set; }
        [BindProperty]
        public bool IncludeDatabase { get; set; }
        /// <summary>
        /// Holds the full path of the archive once OnPost has written it.
        /// </summary>
        public string ZipFilePath { get; private set; }

        public IActionResult OnPost()
        {
            // An invalid form writes each validation error to the console and re-renders the page
            // without building an archive.
            if (!ModelState.IsValid)
            {
                foreach (var state in ViewData.ModelState.Values)
                {
                    foreach (var error in state.Errors)
                    {
                        Console.WriteLine(error.ErrorMessage);
                    }
                }

                return Page();
            }

            // One map per endpoint, keyed by device. They stay empty when IncludePanelApis is off,
            // which adds no device entries to the archive.
            Dictionary<IDevice, string> apis = new Dictionary<IDevice, string>();
            Dictionary<IDevice, string> devs = new Dictionary<IDevice, string>();
            Dictionary<IDevice, string> imds = new Dictionary<IDevice, string>();

            if (IncludePanelApis)
            {
                // Intercoms with a SceneId are left out, while every expansion panel is queried.
                var intercoms = DataService.Data.Intercoms.Where(x => string.IsNullOrEmpty(x.SceneId)).ToList();
                var exPanels = DataService.Data.ExpansionPanels;

                var apiTasks = new List<Task<KeyValuePair<IDevice, string>>>();
                var devTasks = new List<Task<KeyValuePair<IDevice, string>>>();
                var imdTasks = new List<Task<KeyValuePair<IDevice, string>>>();
                foreach (var item in intercoms)
                {
                    var host = item.IpAddress + (item.WebPort.HasValue ? ":" + item.WebPort : "");
                    // All three requests for every device start at once rather than one device at
                    // a time.
                    apiTasks.Add(PerformWebRequestWithTimeout(item, "http://" + host + "/api/s"));
                    devTasks.Add(PerformWebRequestWithTimeout(item, "http://" + host + "/api/dev"));
                    imdTasks.Add(PerformWebRequestWithTimeout(item, "http://" + host + "/api/imd"));
                }

                foreach (var item in exPanels)
                {
                    var host = item.IpAddress + (item.WebPort.HasValue ? ":" + item.WebPort : "");
                    apiTasks.Add(PerformWebRequestWithTimeout(item, "http://" + host + "/api/s"));
                    devTasks.Add(PerformWebRequestWithTimeout(item, "http://" + host + "/api/dev"));
                    imdTasks.Add(PerformWebRequestWithTimeout(item, "http://" + host + "/api/imd"));
                }

                // Blocks the request thread until every request finishes. Each request is bounded
                // by the 5-second client timeout, and the wrapper turns failures into results, so
                // these waits do not throw for network errors.
                Task.WhenAll(apiTasks).Wait();
                Task.WhenAll(devTasks).Wait();
                Task.WhenAll(imdTasks).Wait();

                foreach (var task in apiTasks)
                {
                    var result = task.Result;
                    apis.Add(result.Key, result.Value);
                }
                foreach (var task in devTasks)
                {
                    var result = task.Result;
                    devs.Add(result.Key, result.Value);
                }
                foreach (var task in imdTasks)
                {
                    var result = task.Result;
                    imds.Add(result.Key, result.Value);
                }
            }
            
            string databaseJson = null;
            if (IncludeDatabase)
            {
                // The whole data model is serialized with default System.Text.Json options.
                databaseJson = JsonSerializer.Serialize(DataService.Data); // Serialize database to JSON
            }

            Dictionary<string, string> logs = null;
            if (IncludeLogs)
            {
                var logPath = EnvironmentService.AppDataPath;
                // Log files are searched under the app data folder, not a dedicated log folder.
                logs = ReadLogFiles(logPath); // Read log files
            }

            var logsPath = Path.Combine(EnvironmentService.FilesPath, "BugReport.zip");

            // The name is fixed and FileMode.Create truncates, so each post replaces the previous
            // archive.
            ZipFilePath = Path.Combine(EnvironmentService.FilesPath, "BugReport.zip");

            CreateZipArchive(ZipFilePath, apis, devs, imds, logs, databaseJson); // Create ZIP archive

            // The marker lets the polling handler report that the file exists; the JSON reply
            // gives the client the name to download.
            TempData["ZipFileName"] = "BugReport.zip";
            return new JsonResult(new { success = true, filename = "BugReport.zip" });
        }

        /// <summary>
        /// Device entries are named with the key's ToString(), for example api_{device}.txt. They
        /// are written in this order: api, dev and imd entries, then logs, db.dat and
        /// BugReport.txt.
        /// </summary>
        public void CreateZipArchive(string filePath, Dictionary<IDevice, string> apis, Dictionary<IDevice, string> dev, 
            Dictionary<IDevice, string> imd, Dictionary<string, string> logs, string databaseJson)
        {
            using (var fileStream = new FileStream(filePath, FileMode.Create))
            {
                // The archive is disposed inside the file stream's using block, so the ZIP central
                // directory is written before the file is closed.
                using (var archive = new ZipArchive(fileStream, ZipArchiveMode.Create, true))
                {
                    foreach (var api in apis)
                    {
                        var entryName = $"api_{api.Key}.txt";
                        var entry = archive.CreateEntry(entryName);
                        // Each entry's writer is disposed before the next CreateEntry, because an
                        // archive in Create mode allows only one open entry stream at a time.
                        using (var entryStream = entry.Open())
                        using (var writer = new StreamWriter(entryStream))
                        {
                            writer.Write(api.Value);
                        }
                    }

                    foreach (var api in dev)
                    {
                        var entryName = $"dev_{api.Key}.txt";
                        var entry = archive.CreateEntry(entryName);
                        using (var entryStream = entry.Open())
                        using (var writer = new StreamWriter(entryStream))
                        {
                            writer.Write(api.Value);
                        }
                    }

                    foreach (var api in imd)
                    {
                        var entryName = $"imd_{api.Key}.txt";
                        var entry = archive.CreateEntry(entryName);
                        using (var entryStream = entry.Open())
                        using (var writer = new StreamWriter(entryStream))
                        {
                            writer.Write(api.Value);
                        }
                    }

                    if (logs != null)
                    {
                        foreach (var log in logs)
                        {
                            // Log entries use the bare file name, so the archive has no folder
                            // structure.
                            var entry = archive.CreateEntry(log.Key);
                            using (var entryStream = entry.Open())
                            using (var writer = new StreamWriter(entryStream))
                            {
                                writer.Write(log.Value);
                            }
                        }
                    }

                    if (databaseJson != null)
                    {
                        // The database goes in as db.dat, although its content is JSON text.
                        var dbEntry = archive.CreateEntry("db.dat");
                        using (var dbEntryStream = dbEntry.Open())
                        using (var dbWriter = new StreamWriter(dbEntryStream))
                        {
                            dbWriter.Write(databaseJson);
                        }
                    }

                    // BugReport.txt is always written, even when every include flag is off.
                    var txtEntryName = "BugReport.txt";
                    var txtEntry = archive.CreateEntry(txtEntryName);
                    using (var entryStream = txtEntry.Open())
                    using (var writer = new StreamWriter(entryStream))
                    {
                        writer.WriteLine("Bug Report Information:");
                        writer.WriteLine("Name: " + Name);
                        writer.WriteLine("Email: " + Email);
                        writer.WriteLine("Company: " + Company);
                        // The description starts on its own line after a CRLF.
                        writer.WriteLine("Description: \r\n" + Description);
                    }
                }
            }
        }

        /// <summary>
        /// Recursively collects files whose name contains "log" into a map of file name to content.
        /// It returns an empty map when the folder does not exist. Files with the same name in
        /// different subfolders overwrite each other, and the last one read wins. Files that cannot
        /// be read are skipped.
        /// </summary>
        public Dictionary<string, string> ReadLogFiles(string logPath)
        {
            var logContents = new Dictionary<string, string>();

            if (Directory.Exists(logPath))
            {
                var logFiles = Directory.GetFiles(logPath, "*log*", SearchOption.AllDirectories);

                foreach (var logFile in logFiles)
                {
                    try
                    {
                        // FileShare.ReadWrite lets files that another writer still holds open be
                        // read.
                        using (var stream = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (var reader = new StreamReader(stream))
                        {
                            var content = reader.ReadToEnd();
                            logContents[Path.GetFileName(logFile)] = content;
                        }
                    }
                    catch
                    {
                        // Ignore any errors and proceed with the next file
                    }
                }
            }

            return logContents;
        }

        /// <summary>
        /// Reading TempData through the indexer marks the entry for removal, so after one true
        /// answer later polls report false until another post sets it.
        /// </summary>
        public IActionResult OnGetCheckFileReady()
        {
            if (TempData["ZipFileName"] != null)
            {
                return new JsonResult(new { ready = true });
            }
            else
            {
                return new JsonResult(new { ready = false });
            }
        }


        /// <summary>
        /// Never throws. Any failure, whether in the credential lookup, the connection or the
        /// timeout, becomes an "Error: message" value paired with its device, so every queried
        /// device gets an entry.
        /// </summary>
        private async Task<KeyValuePair<IDevice, string>> PerformWebRequestWithTimeout(IDevice device, string url)
        {
            try
            {
                var (username, password) = PanelSecurityService.GetDeviceCredentials(PanelSecurityDeviceType.Panel, device.Id);

                var response = await PerformWebRequest(url, username, password);

                return new KeyValuePair<IDevice, string>(device, response);
            }
            catch (Exception e)
            {
                return new KeyValuePair<IDevice, string>(device, "Error: " + e.Message);
            }
        }

        /// <summary>
        /// Credentials go through HttpClientHandler as a NetworkCredential. A timeout surfaces as
        /// an exception caught by the caller. The body is returned whatever the HTTP status, so a
        /// panel's error page ends up in the archive as text.
        /// </summary>
        private async Task<string> PerformWebRequest(string url, string username, string password)
        {
            // Create an HttpClient instance
            var client = HttpClientFactory.CreateClient();

            // Set up Basic authentication credentials
            var handler = new HttpClientHandler
            {
                Credentials = new System.Net.NetworkCredential(username, password)
            };

            // Create an HttpClient instance with the handler
            using var httpClient = new HttpClient(handler);

            // Set the timeout to 5 seconds
            httpClient.Timeout = TimeSpan.FromSeconds(5);

            // Make the web request and read the response
            var response = await httpClient.GetAsync(url).Result.Content.ReadAsStringAsync();
            return response;
        }
    }
}
