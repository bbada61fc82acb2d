/*
 * Relays requests from the server to the built-in web servers of intercom panels. Each action
 * looks up the device in DataService, gets that device's credentials from PanelSecurityService,
 * and sends an HTTP GET with those credentials and a five-second timeout. The log actions download
 * the panel's logs.tgz archive, which passes between helpers as a Base64 string. GetLogStructure
 * turns the archive's entry list into a nested JSON tree, and GetLogFile returns the text of one
 * entry. Get forwards the body returned by a panel's /api/s endpoint.
 */
using Docker.DotNet;
using Docker.DotNet.Models;
using Infinity.Server.Services;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Mvc;
using SharpCompress.Readers;
using System.Net;
using System.Text;
using System.Text.Json;

namespace Infinity.Server.Controllers
{
    [Route("/[controller]")]
    [ApiController]
    public class PanelController : Controller
    {
        private DataService _dataService;
        private readonly PanelSecurityService _panelSecurityService;

        public PanelController(DataService dataService, PanelSecurityService panelSecurityService)
        {
            _dataService = dataService;
            _panelSecurityService = panelSecurityService;
        }

        // GET /<PanelController>/getIntercom/{id}
        [HttpGet("getIntercom/{id}")]
        public ActionResult<Shared.Dtos.Intercom> GetIntercom(string id)
        {
            var intercom = _dataService.Data.Intercoms.GetIntercom(id);
            return intercom != null ? Ok(intercom) : NotFound($"Intercom with ID {id} was not found.");
        }

        // GET /<PanelController>/getLogFile/{id}
        // ?path={path}
        [HttpGet("getLogFile/{id}")]
        public async Task<ActionResult> GetLogFile(string id, [FromQuery] string path)
        {
            // Collapses doubled slashes so a path like var//log/app.log matches the archive key
            // var/log/app.log. Replace works on pairs that do not overlap, so three slashes in a
            // row become two.
            path = path.Replace("//", "/");

            var intercom = _dataService.Data.Intercoms.GetIntercom(id);
            if (intercom == null)
            {
                return NotFound($"Intercom with ID {id} was not found.");
            }

            // Credentials are taken from the Panel category, keyed by the Id of the intercom that
            // was found.
            string username = _panelSecurityService.GetDeviceCredentials(PanelSecurityDeviceType.Panel, intercom.Id).username;
            string password = _panelSecurityService.GetDeviceCredentials(PanelSecurityDeviceType.Panel, intercom.Id).password;
            var apiUrl = $"http://{intercom.IpAddress}:{intercom.WebPort}/logs.tgz";

            string tgzBase64Data = await PerformWebRequestBinary(apiUrl, username, password);
            // PerformWebRequestBinary returns the archive as Base64, so it is decoded here back to
            // the raw bytes.
            var compressedBytes = Convert.FromBase64String(tgzBase64Data);

            // ReaderFactory.OpenReader detects the archive format from the stream, and the entries
            // are then read one by one in a single forward pass.
            using (var memoryStream = new MemoryStream(compressedBytes))
            using (var reader = ReaderFactory.OpenReader(memoryStream))
            {
                if (reader != null)
                {
                    while (reader.MoveToNextEntry())
                    {
                        // Only a file entry whose full key equals the requested path, ignoring
                        // case, is returned. Directory entries never match, and the first match
                        // ends the scan.
                        if (reader.Entry != null && !string.IsNullOrEmpty(reader.Entry.Key) && !reader.Entry.IsDirectory && reader.Entry.Key.Equals(path, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Create a new MemoryStream to hold the entry's contents
                            using (var entryStream = reader.OpenEntryStream())
                            using (var outputStream = new MemoryStream())
                            {
                                entryStream.CopyTo(outputStream);

                                // Convert the entry contents to a string
                                string entryContent = Encoding.UTF8.GetString(outputStream.ToArray());

                                // Return the content of the file to the client
                                return Ok(entryContent);
                            }
                        }
                    }
                }
            }

            // Reached when no entry matched, which includes an archive with no entries.
            return NotFound($"File {path} not found in the archive.");
        }

        // GET /<PanelController>/getLogStructure/{id}
        [HttpGet("getLogStructure/{id}")]
        public async Task<ActionResult<string>> GetLogStructure(string id)
        {
            var intercom = _dataService.Data.Intercoms.GetIntercom(id);
            if (intercom != null)
            {
                string username = _panelSecurityService.GetDeviceCredentials(PanelSecurityDeviceType.Panel, intercom.Id).username;
                string password = _panelSecurityService.GetDeviceCredentials(PanelSecurityDeviceType.Panel, intercom.Id).password;
                var apiUrl = $"http://{intercom.IpAddress}:{intercom.WebPort}/logs.tgz";

                string tgzBase64Data = await PerformWebRequestBinary(apiUrl, username, password);

                return Ok(ExtractFileStructureFromTgzBase64(tgzBase64Data));
            }
            return NotFound($"Intercom with ID {id} was not found.");
        }

        // Splitter and JsonSerializerOptions can be kept as static variables
        private static readonly char[] splitter = new char[] { '/' };
        private static readonly JsonSerializerOptions jsonOptions = new() { WriteIndented = true };

        [NonAction]
        public string ExtractFileStructureFromTgzBase64(string tgzBase64Data)
        {
            var compressedBytes = Convert.FromBase64String(tgzBase64Data);
            // In the tree, directory names carry a trailing slash and map to child dictionaries,
            // and file names map to null. This way a file and a directory with the same name never
            // share a key.
            var fileStructure = new Dictionary<string, object>();

            using (var memoryStream = new MemoryStream(compressedBytes))
            using (var reader = ReaderFactory.OpenReader(memoryStream))
            {
                while (reader.MoveToNextEntry())
                {
                    if (!string.IsNullOrEmpty(reader.Entry.Key))
                    {
                        // Example: the entry var/log/app.log splits into var, log and app.log. The
                        // first two steps create or reuse the var/ and log/ dictionaries, and the
                        // last step stores app.log with null, giving {"var/": {"log/": {"app.log":
                        // null}}}. RemoveEmptyEntries drops the empty segment that a leading or
                        // trailing slash would leave.
                        var pathSegments = reader.Entry.Key.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                        var currentLevel = fileStructure; // Use descriptive names for clarity

                        for (int i = 0; i < pathSegments.Length; i++)
                        {
                            if (i == pathSegments.Length - 1) // Check if we've reached the last segment (file or directory)
                            {
                                // A directory entry such as var/log/ adds an empty dictionary only
                                // when none exists yet, so children already added under it by
                                // earlier entries are kept.
                                if (reader.Entry.IsDirectory)
                                {
                                    if (!currentLevel.ContainsKey(pathSegments[i] + "/"))
                                    {
                                        currentLevel[pathSegments[i] + "/"] = new Dictionary<string, object>();
                                    }
                                }
                                else
                                {
                                    currentLevel[pathSegments[i]] = null; // Files are represented as null
                                }
                            }
                            else
                            {
                                // For intermediate directories
                                if (!currentLevel.ContainsKey(pathSegments[i] + "/"))
                                {
                                    currentLevel[pathSegments[i] + "/"] = new Dictionary<string, object>();
                                }
                                // The cast holds because only dictionaries are ever stored under
                                // keys that end in a slash.
                                currentLevel = (Dictionary<string, object>)currentLevel[pathSegments[i] + "/"];
                            }
                        }
                    }
                }
            }

            var jsonStructure = JsonSerializer.Serialize(fileStructure, jsonOptions);

            return jsonStructure;
        }

        // GET /<PanelController>/get/{id}
        [HttpGet("get/{id}")]
        public async Task<ActionResult<string>> Get(string id, PanelSecurityService panelSecurityService, DataService dataService)
        {
            var device = dataService.Data.GetDeviceByIdScene(id);
            if (device == null)
            {
                return NotFound($"Device with ID {id} was not found.");
            }
            // Expansion panels use their own credential category, and every other device found
            // uses the Panel one. Here the credentials are keyed by the route id.
            var panelDeviceType = device is Shared.Dtos.ExpansionPanel ? PanelSecurityDeviceType.ExpansionPanel : PanelSecurityDeviceType.Panel;
            var (username, password) = panelSecurityService.GetDeviceCredentials(panelDeviceType, id);

            if (device is IHasWebApi panel)
            {
                // Devices that expose a web API are queried at /api/s on their WebPort. Any other
                // device type gets an empty 200 response below.
                var apiUrl = $"http://{device.IpAddress}:{panel.WebPort}/api/s";

                var result = await PerformWebRequest(apiUrl, username, password);
                // An empty body is treated as failure and answered with status 500; a non-empty
                // body is returned unchanged.
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }
                return StatusCode((int)HttpStatusCode.InternalServerError);
            }
            return Ok();
        }

        private static async Task<string> PerformWebRequestBinary(string url, string username, string password)
        {
            // The handler carries the credentials so HttpClient can answer the panel's
            // authentication challenge. Disposing the client at the end of the method also
            // disposes this handler.
            var handler = new HttpClientHandler()
            {
                Credentials = new NetworkCredential(username, password)
            };

            using var httpClient = new HttpClient(handler)
            {
                Timeout = TimeSpan.FromSeconds(5)
            };

            // GetByteArrayAsync throws on a status that is not a success, and going past the
            // five-second timeout throws too. In both cases the caller gets an exception, not a
            // string.
            var compressedBytes = await httpClient.GetByteArrayAsync(url);
            var tgzBase64Data = Convert.ToBase64String(compressedBytes);
            return tgzBase64Data;
        }

        private static async Task<string> PerformWebRequest(string url, string username, string password)
        {
            var handler = new HttpClientHandler()
            {
                Credentials = new NetworkCredential(username, password)
            };

            using var httpClient = new HttpClient(handler)
            {
                Timeout = TimeSpan.FromSeconds(5)
            };

            // Unlike the binary helper, this reads the body whatever the status code is, so the
            // text of a response that is not a success is returned as well.
            var response = await httpClient.GetAsync(url);
            string responseContent = await response.Content.ReadAsStringAsync();
            return responseContent;
        }
    }
}
