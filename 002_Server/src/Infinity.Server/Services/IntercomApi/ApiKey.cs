using Infinity.Shared.Dtos;
using Infinity.CodeGen;
using System.Collections.Generic;
using System.Linq;
using System;
using Infinity.Server.Services;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using System.Net;

namespace Infinity.Server.Services.IntercomApi
{
    [DataContract]
    [GenerateEqualityMethod]
    public partial class ApiKey
    {
        /// <summary>
        /// Background colour name {"darkred", "red", "green", "yellow", "blue", "darkblue", "purple", "lightblue", "white", "grey", "black", "orange" and "darkgreen"}
        /// </summary>
        [JsonPropertyName("bgcolor")]
        public string BackgroundColour { get; set; } = string.Empty;
        /// <summary>
        /// Key display colour name {"darkred", "red", "green", "yellow", "blue", "darkblue", "purple", "lightblue", "white", "grey", "black", "orange" and "darkgreen"}
        /// </summary>
        [JsonPropertyName("fgcolor")]
        public string ForegroundColour { get; set; } = string.Empty;
        /// <summary>
        /// Key type {"direct", "emergency", "conf"}
        /// </summary>
        [JsonPropertyName("type")]
        public string Type { get; set; } = string.Empty;
        /// <summary>        
        /// If "type" = "direct": Direct Peer Number for any supported Infinity Peer
        /// If "type" = "conf": Conference number from 1-5 for direct connection to the Conferencing server.
        /// If "type" = "emergency": The Peer ID of any Panel designated in the Network Setup as a Site Emergency key.
        /// </summary>
        [JsonPropertyName("id")]
        public string ID { get; set; } = string.Empty;
        /// <summary>
        /// Key label
        /// </summary>
        [JsonPropertyName("label")]
        public string Label { get; set; } = string.Empty;
        /// <summary>
        /// TALK sets all available TALK priority options and assigns them within this node. Role value ranges from 0 to 4 where TALK= 0, T2 = 1, T3 = 2, T4 = 3, and Blocked = 4.
        /// </summary>
        [JsonPropertyName("t")]
        public int T { get; set; }
        /// <summary>
        /// LISTEN sets all available LISTEN priority options and assigns them within this node.
        /// </summary>
        [JsonPropertyName("l")]
        public int L { get; set; }
        /// <summary>
        /// Flow mode selector for talk keys. Defines the TALK behaviour of the key when pressed. If disabled, "vox_auto" = 0.
        /// </summary>
        [JsonPropertyName("latchListenDisabled")]
        public int LatchListenDisabled { get; set; }
        /// <summary>
        /// Flow mode selector for listen keys. Defines the LISTEN behaviour of the key when pressed. If disabled, “vox_auto” = 0.
        /// </summary>
        [JsonPropertyName("latchTalkDisabled")]
        public int LatchTalkDisabled { get; set; }
        /// <summary>
        /// TALK/LISTEN flow mode. Values are defined as 0-3. 0 = Latch, 1 = Press-to-talk/Press-to-listen, 2 = Vox (Hands free operation). 3 = "Vox Auto" or "Auto PTT" (as seen below).
        /// </summary>
        [JsonPropertyName("voxAuto")]
        public int VoxAuto { get; set; }
        /// <summary>
        /// Designates whether the key calls another panel in ISO Mode. Default = 1.
        /// </summary>
        [JsonPropertyName("activateIso")]
        public int ActiveISO { get; set; }
        /// <summary>
        /// Designates whether the key is a ReplyToLast key. Default = 0.
        /// </summary>
        [JsonPropertyName("replytolast")]
        public int? ReplyToLast { get; set; }
        #region convert

        /// <summary>
        /// Convert a device to a collection of API keys
        /// </summary>
        /// <param name="device">The device to convert to API keys</param>
        /// <returns>The device API keys</returns>
        internal static Dictionary<string, ApiKey> FromDevice(IDevice device, DataService dataService)
        {
            // Only the device is checked for null here; a null data service fails on first use
            // below.
            ArgumentNullException.ThrowIfNull(device, nameof(device));
            var newKeys = new Dictionary<string, ApiKey>();

            var keys = dataService.Data.Keys.GetKeysByIntercom(device.Id, null);
            if (keys is not null && keys.Any())
            {
                foreach (var key in keys)
                {
                    // A key without an index has no dictionary slot, and one without an assignment
                    // has nothing to point at, so both are left out.
                    if (key.Index is not null && !string.IsNullOrEmpty(key.AssignmentId))
                    {
                        var newKey = CreateApiKey(key);

                        // A source key is sent by its multicast address and may borrow the source
                        // name as its label. Every other type sends its assignment ID unchanged.
                        if (key.Type == KeyTypes.Source)
                        {
                            UseSource(dataService, key, newKey);

                        }
                        else
                        {
                            newKey.ID = key.AssignmentId ?? string.Empty;
                        }
                        // Dictionary keys are the index as decimal text, e.g. index 3 gives "3".
                        // When two keys share an index, the first one kept wins and later ones are
                        // dropped.
                        if (!newKeys.ContainsKey(key.Index.Value.ToString()))
                        {
                            newKeys.Add(key.Index.Value.ToString(), newKey);
                        }
                    }
                }
            }
            // The result is empty, not null, when the intercom has no usable keys.
            return newKeys;
        }

        /// <summary>
        /// Creates API key data using source
        /// </summary>
        /// <param name="dataService">The application data service</param>
        /// <param name="key">The source key</param>
        /// <param name="newKey">The API key to update</param>
        private static void UseSource(DataService dataService, Key key, ApiKey newKey)
        {
            // CreateApiKey leaves ID empty, so a source without a multicast address yields a key
            // with an empty ID.
            UseSourceChannel(dataService, key, newKey);
            UseSourceLabel(dataService, key, newKey);

        }

        /// <summary>
        /// Uses the source label if required
        /// </summary>
        /// <param name="dataService">The application data service</param>
        /// <param name="key">The source key</param>
        /// <param name="newKey">The updated API key</param>
        private static void UseSourceLabel(DataService dataService, Key key, ApiKey newKey)
        {
            // A label already stored on the key always takes precedence over the source name.
            if (string.IsNullOrEmpty(newKey.Label) && !string.IsNullOrEmpty(key.AssignmentId))
            {
                var source = dataService.Data.Sources.GetSource(key.AssignmentId, null);

                if (source is not null && !string.IsNullOrEmpty(source.Name))
                {
                    newKey.Label = source.Name;
                }
            }
        }

        /// <summary>
        /// Convert an API key to a dto key
        /// </summary>
        /// <param name="key">The API key to convert</param>
        /// <param name="index">The index of the key</param>
        /// <param name="intercomId">The intercom ID associated to this key</param>
        /// <param name="data">The source data</param>
        /// <returns>The dto key</returns>
        internal static Key ToDtoKey(ApiKey key, int index, string? intercomId, Data data)
        {
            // This reverses FromDevice for source keys. The incoming ID is a channel number or a
            // multicast address, and it is mapped back to the stored source Id. When no source
            // matches, the raw ID is kept as the assignment.
            var keyType = Key.KeyTypeFromString(key.Type);
            var assignmentId = key.ID;

            if (keyType == KeyTypes.Source)
            {
                // Integer text is tried first, so "12" is treated as channel 12 and never reaches
                // the address branch. Only sources outside any scene match, and the first match
                // wins.
                if (int.TryParse(assignmentId, out var channel))
                {
                    var source = data.Sources.ToArray().FirstOrDefault(x =>
                    {
                        if (string.IsNullOrEmpty(x.SceneId))
                            return x.Channel == channel;
                        return false;

                    });
                    if (source is not null && !string.IsNullOrEmpty(source.Id))
                    {
                        assignmentId = source.Id;
                    }
                }
                else
                {
                    if (IPAddress.TryParse(assignmentId, out var multicast))
                    {

                        var source = data.Sources.ToArray().FirstOrDefault(x =>
                        {
                            if (string.IsNullOrEmpty(x.SceneId))
                                return x.MulticastAddress == assignmentId;
                            return false;
                        });
                        if (source is not null && !string.IsNullOrEmpty(source.Id))
                        {
                            assignmentId = source.Id;
                        }
                    }
                }
            }

            // A new Id is generated on every call, so converting the same API key twice gives two
            // distinct keys. The integer flags become true only when they equal 1, and a null
            // ReplyToLast becomes false.
            var newKey = new Key
            {
                ActiveIso = key.ActiveISO == 1,
                AssignmentId = assignmentId,
                BackgroundColour = key.BackgroundColour,
                ForegroundColour = key.ForegroundColour,
                Id = Data.GenerateId(),
                Index = index,
                IntercomId = intercomId,
                IsManual = false,
                Label = key.Label,
                LastSceneAction = null,
                Type = keyType,
                L = (RoleTL)key.L,
                T = (RoleTL)key.T,
                LatchListenDisabled = key.LatchListenDisabled == 1,
                LatchTalkDisabled = key.LatchTalkDisabled == 1,
                SceneId = null,
                VoxAuto = key.VoxAuto,
                ReplyToLast = key.ReplyToLast == 1
            };

            return newKey;
        }

        /// <summary>
        /// Converts using source channel if required
        /// </summary>
        /// <param name="dataService">The application data service</param>
        /// <param name="key">The source key</param>
        /// <param name="newKey">The updated API key</param>
        private static void UseSourceChannel(DataService dataService, Key key, ApiKey newKey)
        {
            if (!string.IsNullOrEmpty(key.AssignmentId))
            {
                var source = dataService.Data.Sources.GetSource(key.AssignmentId, null);

                if (source is not null && !string.IsNullOrEmpty(source.MulticastAddress))
                {
                    var id = source.MulticastAddress;
                    if (!string.IsNullOrEmpty(id))
                    {
                        newKey.ID = id;

                    }
                }
            }
        }

        /// <summary>
        /// Creates a new API key with defaults
        /// </summary>
        /// <param name="key">The source key</param>
        /// <returns>The new API key</returns>
        private static ApiKey CreateApiKey(Key key)
        {
            // ID is left empty for the caller to fill. ReplyToLast is either 1 or null, never 0,
            // while the other missing flags and roles become 0.
            return new ApiKey
            {
                ActiveISO = (key.ActiveIso ?? false) ? 1 : 0,
                BackgroundColour = key.BackgroundColour ?? string.Empty,
                ForegroundColour = key.ForegroundColour ?? string.Empty,
                L = key.L.HasValue ? (int)key.L.Value : 0,
                T = key.T.HasValue ? (int)key.T.Value : 0,
                Label = key.Label ?? string.Empty,
                LatchListenDisabled = (key.LatchListenDisabled ?? false) ? 1 : 0,
                LatchTalkDisabled = (key.LatchTalkDisabled ?? false) ? 1 : 0,
                Type = Key.KeyTypeToString(key.Type) ?? string.Empty,
                VoxAuto = key.VoxAuto ?? 0,
                ReplyToLast = key.ReplyToLast == true ? 1 : null,
            };
        }

        #endregion
    }
}
