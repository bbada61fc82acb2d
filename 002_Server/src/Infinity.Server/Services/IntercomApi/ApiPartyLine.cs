using Infinity.CodeGen;
using Infinity.Shared.Dtos;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Infinity.Server.Services.IntercomApi
{
    [DataContract]
    [GenerateEqualityMethod]
    public partial class ApiPartyLine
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
        /// Partyline name
        /// </summary>
        [JsonPropertyName("name")]
        public string Label { get; set; } = string.Empty;
        /// <summary>
        /// The LWP number of each Infinity peer that makes up the PL group.
        /// </summary>
        [JsonPropertyName("listen_lwp")]
        public Dictionary<string, string> ListenLWP { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Roles for each of the peer numbers that may include Block, Listen or Talk.
        /// </summary>
        [JsonPropertyName("our_role")]
        public ApiRole OurRole { get; set; }
        /// <summary>
        /// The B-Leg Virtual Port list
        /// </summary>
        [JsonPropertyName("vp_list")]
        public List<string> VirtualPorts { get; set; } = new List<string>();
    }

}
