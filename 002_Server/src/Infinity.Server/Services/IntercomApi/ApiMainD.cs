/*
 * Builds the object sent through the intercom API for one device, carrying its ID, name, type,
 * reply-key flag, keys, dashboard, expansion panels and audio. FromDevice is the entry point: it
 * fills the keys from ApiKey.FromDevice and the dashboard from GetDashboard. For an Intercom it
 * also adds expansion panels from ApiExpansionPanel.FromIntercom and the program source from
 * GetAudio. Every helper reads from the same DataService passed in by the caller. GetNodeRecords
 * stands apart and collects the address part of every GPI trigger and GPO output.
 */
using Infinity.CodeGen;
using Infinity.Shared.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Infinity.Server.Services.IntercomApi
{
    [DataContract]
    [GenerateEqualityMethod]
    public partial class ApiMainD
    {
        /// <summary>
        /// Has a 'ReplyToLast' key. Only Infinity peers have this capability. Nothing for a UCP or Toolbox
        /// </summary>
        [JsonPropertyName("hasReplyKey")]
        public int HasReplyKey { get; set; }
        /// <summary>
        /// Peer type.Only in main results but missing from Toolbox. <see cref="Infinity.Shared.Dtos.Intercom.IntercomTypes"/>
        /// </summary>
        [JsonPropertyName("type")]
        public int Type { get; set; }
        /// <summary>
        /// Dashboard information
        /// </summary>
        [JsonPropertyName("dashboard")]
        public ApiDashboard Dashboard { get; set; }= new ApiDashboard();
        /// <summary>
        /// Intercom ID
        /// </summary>
        [JsonPropertyName("id")]
        public string ID { get; set; } = string.Empty;
        /// <summary>
        /// Intercom name
        /// </summary>
        [JsonPropertyName("label")]
        public string Label { get; set; } = string.Empty;
        /// <summary>
        /// Collection of the main user keys
        /// </summary>
        [JsonPropertyName("keys")]
        public Dictionary<string, ApiKey> Keys { get; set; } = new Dictionary<string, ApiKey>();
        /// <summary>
        /// Collection of expansion panels
        /// </summary>
        [JsonPropertyName("panels")]
        public List<ApiExpansionPanel> ExpansionPanels { get; set; } = new List<ApiExpansionPanel>();
        /// <summary>
        /// Audio properties
        /// </summary>
        [JsonPropertyName("audio")]
        public Audio Audio { get; set; }
        /// <summary>
        /// Returns a new dashboard on each call, with the site ID taken from the data and the
        /// version set to the fixed string "3.0".
        /// </summary>
        public static ApiDashboard GetDashboard(DataService dataService)
        {
            var dashboard = new ApiDashboard
            {
                SiteID = dataService.Data.SiteId,
                DahsboardVersion = "3.0"
            };
            return dashboard;
        }
        /// <summary>
        /// HasReplyKey is 1 only when the device implements IHasKeys and reports true, so any
        /// device without that interface gets 0. The keys dictionary is indexed by the key position
        /// written as a string.
        /// </summary>
        public static ApiMainD FromDevice(IDevice device, DataService dataService)
        {
            var apiDevice = new ApiMainD
            {
                ID = device.Id,
                Label = device.Name,
                HasReplyKey = (device as IHasKeys)?.HasReplyKey == true ? 1 : 0,
                Type = device.Type,
                Keys = ApiKey.FromDevice(device, dataService),
                Dashboard = GetDashboard(dataService),
            };

            // Only an Intercom gets expansion panels and a program source lookup. An
            // ExpansionPanel gets an Audio with no program source, and any other device type
            // leaves Audio at the property's default.
            if (device is Intercom intercom)
            {
                apiDevice.ExpansionPanels = ApiExpansionPanel.FromIntercom(intercom, dataService);
                apiDevice.Audio = GetAudio(device, dataService);
            }
            if (device is ExpansionPanel)
            {
                apiDevice.Audio = new Audio { ProgramSource = null };
            }
            return apiDevice;
        }
        /// <summary>
        /// Looks up the intercom's program source ID within the intercom's scene and copies that
        /// source's name and channel into the result. A null device, a device that is not an
        /// Intercom, an empty program source or an ID with no matching source all return an Audio
        /// whose ProgramSource is null, never null itself.
        /// </summary>
        public static Audio GetAudio(IDevice? device, DataService dataService)
        {
            if (device is not null)
            {
                if (device is Intercom intercom)
                {
                    if (!string.IsNullOrEmpty(intercom.ProgramSource))
                    {
                        var source = dataService.Data.Sources.GetSource(intercom.ProgramSource, intercom.SceneId);
                        if (source is not null)
                        {
                            return new Audio
                            {
                                ProgramSource = new ApiProgramSource
                                {
                                    Label = source.Name ?? "",
                                    LivewireChannel = source.Channel.ToString() ?? "",
                                }
                            };
                        }
                    }
                }

            }
            return new Audio { ProgramSource = null };
        }

        public static List<NodeRecord> GetNodeRecords(DataService dataService)
        {
            var records = new List<NodeRecord>();

            if (dataService.Data.GpiFunctions.Any())
            {
                foreach (var gpi in dataService.Data.GpiFunctions)
                {
                    // A null function or a null trigger still adds a record, with a null
                    // IpAddress, rather than being skipped.
                    records.Add(new NodeRecord { IpAddress = gpi?.Trigger?.Split("/", StringSplitOptions.None)[0] });
                }
            }
            if (dataService.Data.GpoFunctions.Any())
            {
                foreach (var gpo in dataService.Data.GpoFunctions)
                {
                    records.Add(new NodeRecord { IpAddress = gpo?.Out?.Split("/", StringSplitOptions.None)[0] });
                }
            }
            return records;
        }
    }
}
