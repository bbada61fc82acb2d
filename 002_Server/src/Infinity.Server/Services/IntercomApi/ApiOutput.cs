using Infinity.Shared.Dtos;
using Infinity.CodeGen;
using Infinity.Server.Services;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Infinity.Server.Services.IntercomApi
{
    [DataContract]
    [GenerateEqualityMethod]
    public partial class ApiOutput
    {
        /// <summary>
        /// The card/slot/port Id combination
        /// </summary>
        [JsonPropertyName("rtpa")]
        public string RTPA { get; set; } = string.Empty;
        /// <summary>
        /// Port label
        /// </summary>
        [JsonPropertyName("label")]
        public string Label { get; set; } = string.Empty;
    }
}
